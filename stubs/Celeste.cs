// Stand-in for the game, Celeste: a level of rooms loaded from entity data, the player, the talk
// prompt and the few effects the mod uses, with no drawing, sound or input device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

// The host presses Talk for the next frame.
public static class Input
{
    public static bool Talk;
}

public static class Audio
{
    /// <summary>
    /// Writes the event path to the console instead of playing a sound, as the game does.
    /// </summary>
    public static void Play(string path) => Console.WriteLine("Audio: " + path);
}

public class EntityData
{
    public string Name;
    public int ID;
    public Vector2 Position;
    public Dictionary<string, object> Values = new Dictionary<string, object>();

    public string Attr(string key, string defaultValue = "") => Values.TryGetValue(key, out object value) ? value.ToString() : defaultValue;

    public float Float(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;

    public bool Bool(string key, bool defaultValue = false) => Values.TryGetValue(key, out object value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
}

public record struct EntityID(string Level, int ID)
{
    public string Key => Level + ":" + ID;
}

public class Session
{
    public string Level;
    private HashSet<string> flags = new HashSet<string>();

    public bool GetFlag(string flag) => flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true) => _ = setTo ? flags.Add(flag) : flags.Remove(flag);
}

// A room of the map.
public class LevelData
{
    public string Name;
    public Rectangle Bounds;
    public List<EntityData> Entities = new List<EntityData>();
}

public class Level : Scene
{
    public Session Session = new Session();
    public List<LevelData> Rooms = new List<LevelData>();
    public Rectangle Bounds;
    public Camera Camera = new Camera();

    // Builds the room Session.Level through the entity classes the mods registered.
    public void LoadLevel()
    {
        LevelData room = Rooms.Find(r => r.Name == Session.Level);
        Bounds = room.Bounds;
        foreach (EntityData data in room.Entities)
        {
            Add((Entity)Activator.CreateInstance(Mod.Everest.CustomEntities[data.Name], data, new Vector2(Bounds.X, Bounds.Y), new EntityID(room.Name, data.ID)));
        }
    }

    // A Transition keeps the player where it is; any other intro spawns a new one at nearestSpawn.
    public void TeleportTo(Player player, string nextLevel, Player.IntroTypes introType, Vector2? nearestSpawn = null)
    {
        foreach (Entity entity in Entities.FindAll(entity => entity != player))
        {
            Remove(entity);
        }
        Session.Level = nextLevel;
        LoadLevel();
        if (introType != Player.IntroTypes.Transition)
        {
            Remove(player);
            Add(new Player(new Vector2(Bounds.X, Bounds.Y) + (nearestSpawn ?? Vector2.Zero)) { IntroType = introType });
        }
    }
}

public class Player : Entity
{
    public const int StNormal = 0, StDummy = 11;
    public enum IntroTypes { Transition, WalkInRight, WalkInLeft }

    public StateMachine StateMachine = new StateMachine();
    public IntroTypes IntroType;

    public Player(Vector2 position) : base(position)
    {
        Collider = new Hitbox(8f, 11f, -4f, -11f);
    }

    public IEnumerator DummyWalkTo(float x)
    {
        while (X != x)
        {
            X += Math.Clamp(x - X, -64f * Engine.DeltaTime, 64f * Engine.DeltaTime);
            yield return null;
        }
    }
}

public class TalkComponent : Component
{
    public class TalkComponentUI : Entity
    {
        // Nothing is drawn here.
        public TalkComponentUI(TalkComponent handler)
        {
        }
    }

    public bool PlayerMustBeFacing = true;
    public TalkComponentUI UI;
    private Rectangle bounds;
    private Action<Player> onTalk;

    public TalkComponent(Rectangle bounds, Vector2 drawAt, Action<Player> onTalk, object hoverDisplay = null)
    {
        this.bounds = bounds;
        this.onTalk = onTalk;
    }

    /// <summary>
    /// PlayerMustBeFacing is never read here, so the player may face either way; the game's talk
    /// prompt also takes facing into account when it is set.
    /// </summary>
    public override void Update()
    {
        if (UI == null)
        {
            Entity.Scene.Add(UI = new TalkComponentUI(this));
        }
        Player player = Entity.Scene.Tracker.GetEntity<Player>();
        if (Input.Talk && player != null && player.CollideRect(new Rectangle((int)Entity.Position.X + bounds.X, (int)Entity.Position.Y + bounds.Y, bounds.Width, bounds.Height)))
        {
            onTalk(player);
        }
    }
}

public class MiniTextbox : Entity
{
    public string DialogId;

    public MiniTextbox(string dialogId)
    {
        DialogId = dialogId;
    }
}

// Closes on FocusPoint, then calls onComplete and leaves the scene.
public class SpotlightWipe : Entity
{
    public static Vector2 FocusPoint;
    private Action onComplete;
    private float percent;

    /// <summary>
    /// wipeIn is ignored, so every wipe runs the same way, whereas the game's wipe opens or closes
    /// depending on it.
    /// </summary>
    public SpotlightWipe(Scene scene, bool wipeIn, Action onComplete = null)
    {
        this.onComplete = onComplete;
        scene.Add(this);
    }

    public override void Update()
    {
        if ((percent += Engine.DeltaTime / 0.5f) >= 1f)
        {
            Scene.Remove(this);
            onComplete?.Invoke();
        }
    }
}
