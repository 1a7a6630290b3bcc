// Stand-in for Monocle, the game's engine: scenes, entities and components run frame by frame,
// with no drawing, sound or input device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Engine
{
    public static float DeltaTime = 1f / 60f;
}

public class Scene
{
    public List<Entity> Entities = new List<Entity>();

    /// <summary>
    /// Each call builds a new Tracker that scans every entity, so any type is found whether or not
    /// it is marked [Tracked], unlike Monocle, whose tracker answers only for tracked types.
    /// </summary>
    public Tracker Tracker => new Tracker(this);

    /// <summary>
    /// The entity joins at once and Added runs now, whereas Monocle queues it until the entity list
    /// next updates; Remove likewise takes effect at once here.
    /// </summary>
    public void Add(Entity entity)
    {
        Entities.Add(entity);
        entity.Added(this);
    }

    public void Remove(Entity entity)
    {
        Entities.Remove(entity);
        entity.Scene = null;
    }

    public virtual void Update()
    {
        // A copy: entities join and leave the scene from inside their updates.
        foreach (Entity entity in Entities.ToArray())
        {
            if (entity.Scene == this)
            {
                entity.Update();
            }
        }
        // Input.Talk is cleared after every frame, so a press set by the host lasts one Update;
        // Monocle's scene does not touch input.
        Celeste.Input.Talk = false;
    }
}

public class Tracker
{
    private Scene scene;

    public Tracker(Scene scene)
    {
        this.scene = scene;
    }

    public T GetEntity<T>() where T : Entity => scene.Entities.OfType<T>().FirstOrDefault();

    public List<Entity> GetEntities<T>() where T : Entity => scene.Entities.Where(e => e is T).ToList();
}

[AttributeUsage(AttributeTargets.Class)]
public class TrackedAttribute : Attribute
{
    public TrackedAttribute(bool inherited = false)
    {
    }
}

public class Entity
{
    public Scene Scene;
    public Vector2 Position;
    public int Depth;
    public Hitbox Collider;
    public List<Component> Components = new List<Component>();

    public Entity(Vector2 position = default)
    {
        Position = position;
    }

    public float X { get => Position.X; set => Position.X = value; }

    public virtual void Added(Scene scene)
    {
        Scene = scene;
    }

    public virtual void Update()
    {
        foreach (Component component in Components.ToArray())
        {
            component.Update();
        }
    }

    public void Add(Component component)
    {
        Components.Add(component);
        component.Entity = this;
    }

    public void Remove(Component component) => Components.Remove(component);

    public T Get<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

    public T SceneAs<T>() where T : Scene => Scene as T;

    public bool CollideRect(Rectangle rect) => Collider != null && Collider.Bounds(Position).Intersects(rect);

    public bool CollideCheck(Entity other) => other.Collider != null && CollideRect(other.Collider.Bounds(other.Position));
}

public class Component
{
    public Entity Entity;

    public virtual void Update()
    {
    }
}

public class Hitbox
{
    private Rectangle box;

    public Hitbox(float width, float height, float x = 0, float y = 0)
    {
        box = new Rectangle((int)x, (int)y, (int)width, (int)height);
    }

    public Rectangle Bounds(Vector2 at) => new Rectangle(box.X + (int)at.X, box.Y + (int)at.Y, box.Width, box.Height);
}

public class StateMachine
{
    public int State;
}

public class Camera
{
    public Vector2 Position;
}

public static class Calc
{
    public static Vector2 Floor(Vector2 value) => new Vector2(MathF.Floor(value.X), MathF.Floor(value.Y));
}

public static class GFX
{
    public static Atlas Game = new Atlas(Path.Combine(AppContext.BaseDirectory, "Graphics", "Atlases", "Gameplay"));
}

public class Atlas
{
    private string root;

    public Atlas(string root)
    {
        this.root = root;
    }

    // The images <key>00.png, <key>01.png, … in order.
    public List<string> GetAtlasSubtextures(string key)
    {
        List<string> frames = new List<string>();
        for (string file; File.Exists(file = Path.Combine(root, key + frames.Count.ToString("00") + ".png"));)
        {
            frames.Add(file);
        }
        return frames;
    }
}

public class Sprite : Component
{
    private record Animation(int Frames, float Delay, string Goto);

    public Vector2 Position;
    public bool FlipY;
    public string CurrentAnimationID = "";
    public Action<string> OnFinish;
    public Action<string> OnLastFrame;
    private Atlas atlas;
    private string path;
    private Dictionary<string, Animation> animations = new Dictionary<string, Animation>();
    private Animation current;
    private int frame;
    private float timer;

    public Sprite(Atlas atlas, string path)
    {
        this.atlas = atlas;
        this.path = path;
    }

    // Without a delay the animation holds its first frame.
    public void Add(string id, string path, float delay = 0f, string into = null)
    {
        animations[id] = new Animation(atlas.GetAtlasSubtextures(this.path + path).Count, delay, into);
    }

    public void AddLoop(string id, string path, float delay) => Add(id, path, delay, id);

    // Nothing is drawn here.
    public void JustifyOrigin(float x, float y)
    {
    }

    public void Play(string id)
    {
        if (CurrentAnimationID != id)
        {
            Start(id);
        }
    }

    private void Start(string id)
    {
        current = animations[id];
        CurrentAnimationID = id;
        frame = 0;
        timer = 0f;
    }

    public override void Update()
    {
        if (current == null || current.Delay <= 0f || (timer += Engine.DeltaTime) < current.Delay)
        {
            return;
        }
        timer -= current.Delay;
        if (++frame < current.Frames)
        {
            return;
        }
        string id = CurrentAnimationID;
        OnLastFrame?.Invoke(id);
        if (CurrentAnimationID != id)
        {
            return;
        }
        if (current.Goto != null)
        {
            Start(current.Goto);
        }
        else
        {
            current = null;
            CurrentAnimationID = "";
            OnFinish?.Invoke(id);
        }
    }
}

public class Coroutine : Component
{
    private Stack<IEnumerator> routines = new Stack<IEnumerator>();
    private float wait;

    public Coroutine(IEnumerator routine)
    {
        routines.Push(routine);
    }

    // One step a frame: a float waits that many seconds, an IEnumerator runs to its end first.
    public override void Update()
    {
        if (wait > 0f)
        {
            wait -= Engine.DeltaTime;
            return;
        }
        IEnumerator routine = routines.Peek();
        if (routine.MoveNext())
        {
            if (routine.Current is float seconds)
            {
                wait = seconds;
            }
            else if (routine.Current is IEnumerator inner)
            {
                routines.Push(inner);
            }
        }
        else
        {
            routines.Pop();
            if (routines.Count == 0)
            {
                Entity.Remove(this);
            }
        }
    }
}
