/*
 * Implements a talkable door entity that can be locked behind a session flag and teleports the
 * player into another room. Talking to it puts the player into the dummy state and chains sprite
 * callbacks: the lock's finish runs LockChange, the door's last frames run DoorChange, and
 * DoorChange starts Walk. Walk hands Transition to a spotlight wipe as its completion callback. A
 * session flag built from "PMDoor_" and the door's id key marks a door as unlocked. Added reads
 * that flag, and Transition sets it for both the entered door and any exit door it finds. In the
 * default transition mode, a door overlapping the arriving player plays OpenClose and then returns
 * control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste;

using Microsoft.Xna.Framework;

using Monocle;
using Celeste.Mod.Entities;
using Celeste.Mod.GravityHelper.Components;
using Input = Celeste.Input;
namespace Celeste.Mod.CrossoverShareware
{
    public class MarioDoor
    {
        /// <summary>
        /// Tracking lets Transition list every PMDoor in the new room through Tracker.GetEntities.
        /// </summary>
        [CustomEntity("CrossoverCollab/PMDoor")]
        [Tracked(false)]
        public class PMDoor : Entity
        {

            private TalkComponent talker;
            private String flag;
            private String TProom;
            private float tpX;
            private float tpY;
            private bool lockEnabled;
            private Sprite Door;
            private Sprite Lock;
            private Player player;
            private String dialogID;
            private bool translefts;
            private bool transrights;
            private bool flip;
            private bool red;
            private EntityID id;
            private EntityData entityData;
            private Vector2 offSet;
            private bool _addedUI;

            public PMDoor(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset)
            {
                entityData = data;
                offSet = offset;
                this.id = id;
                flag = data.Attr("Flag", "PMKey");
                TProom = data.Attr("Target_Room", "");
                tpX = data.Float("Target_X", 0);
                tpY = data.Float("Target_Y", 0);
                dialogID = data.Attr("Dialog_ID", "");
                lockEnabled = data.Bool("Lock_Enabled", false);
                translefts = data.Bool("Transition_From_Left_Side", false);
                transrights = data.Bool("Transition_From_Right_Side", false);
                flip = data.Bool("Flipped", false);
                red = data.Bool("Red", false);
                base.Depth = 100;
                // A 48 by 40 box offset by (-24, -40) spans 24 pixels to each side of Position and
                // 40 above it, which matches the door sprite's bottom-centre origin.
                base.Collider = new Hitbox(48f, 40f, -24f, -40f);
                // The talk area covers the same box, and the prompt sits 14 pixels up on flipped
                // doors instead of 26.
                talker = new TalkComponent(new Rectangle(-24, -40, 48, 40), new Vector2(0f, flip ? -14f : -26f), this.Interact, null)
                {
                    PlayerMustBeFacing = false
                };
                base.Add(talker);
                if (red)
                {
                    Door = new Sprite(GFX.Game, "objects/Shareware/Luna/Red/");
                }
                else {
                    Door = new Sprite(GFX.Game, "objects/Shareware/Luna/Door/");
                }
                Door.AddLoop("Idle", "Door", 0.05f);
                // "Close" falls back to the looping "Idle" animation when it ends.
                Door.Add("Close", "Closed", 0.05f, "Idle");
                Door.Add("Open", "Open", 0.05f);
                Door.Add("Opened", "Opened", 0.05f);
                if (flip)
                {
                    Door.FlipY = true;
                }
                base.Add(Door);
                Door.JustifyOrigin(0.5f, 1f);
                Door.Play("Idle");
                if (lockEnabled)
                {
                    Lock = new Sprite(GFX.Game, "objects/Shareware/Luna/Lock/");
                    Lock.Add("Locked", "Locked");
                    Lock.Add("Unlock", "Unlock", 0.1f);
                    if (flip)
                    {
                        Lock.FlipY = true;
                    }
                    base.Add(Lock);
                    Lock.JustifyOrigin(0.3f, 0.25f);
                    // Raises the lock 32 pixels on flipped doors or 20 otherwise, and shifts it 1
                    // pixel left.
                    Lock.Position.Y -= flip ? 32 : 20;
                    Lock.Position.X -= 1;
                    Lock.Play("Locked");
                }  
            }
            public override void Added(Scene scene)
            {
                base.Added(scene);
                // A door unlocked earlier in this session drops its lock, so Interact takes the
                // unlocked path.
                if (base.SceneAs<Level>().Session.GetFlag("PMDoor_" + id.Key))
                {
                    lockEnabled = false;
                    Remove(this.Lock);
                }
            }
            private void Interact(Player player)
            {
                this.player = player;
                if (lockEnabled)
                {
                    if (base.SceneAs<Level>().Session.GetFlag(flag)) {
                        // The dummy state freezes player input while the unlock and open animations run.
                        player.StateMachine.State = Player.StDummy;
                        Audio.Play("event:/CrossoverShareware/Shareware_DoorLock");
                        Lock.Play("Unlock");
                        Lock.OnFinish += LockChange;
                    } else 
                    {
                        // Without the key flag, only a mini textbox appears and the player keeps
                        // control.
                        base.Scene.Add(new MiniTextbox(dialogID));
                    }
                }
                else {
                    player.StateMachine.State = Player.StDummy;
                    // The unlocked path skips the lock animation and waits for the looping Idle
                    // animation to reach its last frame.
                    Door.OnLastFrame += DoorChange;
                }
            }
            private void LockChange(string obj)
            {
                Door.OnLastFrame += DoorChange;
                // Unsubscribing keeps a later finish of the lock sprite from subscribing
                // DoorChange a second time.
                Lock.OnFinish -= LockChange;
            }
            private void DoorChange(string obj)
            {
                // The first last frame of the Idle loop starts "Open", and the next last frame of
                // "Open" starts the walk.
                if (Door.CurrentAnimationID == "Idle")
                {
                    Audio.Play("event:/CrossoverShareware/Shareware_DoorOpen");
                    Door.Play("Open");
                }
                else {
                    this.Add(new Coroutine(Walk()));
                    // Unsubscribing keeps the walk from starting again on later last frames.
                    Door.OnLastFrame -= DoorChange;
                }
            }
            /// <summary>
            /// Plays on the exit door: the door opens, DoorOpened holds it on the "Opened" frames,
            /// and after 0.5 seconds it closes and the player gets normal control back.
            /// </summary>
            public IEnumerator OpenClose()
            {
                // Looks the player up through the tracker because the exit door's player field is
                // only set by Interact.
                Player theplayer = base.SceneAs<Level>().Tracker.GetEntity<Player>();
                theplayer.StateMachine.State = Player.StDummy;
                Audio.Play("event:/CrossoverShareware/Shareware_DoorClose");
                Door.Play("Open");
                Door.OnLastFrame += DoorOpened;
                yield return 0.2f;
                // Restores the depth Transition lowered to -13000, so after 0.2 seconds the door
                // draws behind the player again.
                Depth = 100;
                yield return 0.3f;
                Door.Play("Close");
                theplayer.StateMachine.State = Player.StNormal;
            }
            private void DoorOpened(string obj)
            {
                Door.Play("Opened");
                Door.OnLastFrame -= DoorOpened;
            }
            private void Transition()
            {
                bool exitDoorFound = false;
                // Marks the entered door as unlocked before teleporting, so Added skips its lock
                // if the room is loaded again.
                base.SceneAs<Level>().Session.SetFlag("PMDoor_" + id.Key, true);
                if (transrights)
                {
                    base.SceneAs<Level>().TeleportTo(player, TProom, Player.IntroTypes.WalkInRight, new Vector2(tpX, tpY));
                } 
                else if (translefts)
                {
                    base.SceneAs<Level>().TeleportTo(player, TProom, Player.IntroTypes.WalkInLeft, new Vector2(tpX, tpY));
                }
                else
                {
                    Level level = base.SceneAs<Level>();
                    level.TeleportTo(player, TProom, Player.IntroTypes.Transition, new Vector2(tpX, tpY));
                    // Places the player relative to the level bounds read after the teleport, so
                    // the target is an offset from that room's corner: bounds at (320, 160) with a
                    // target of (40, 80) give (360, 240).
                    player.Position = new Vector2(level.Bounds.X + tpX, level.Bounds.Y + tpY);
                    // The arriving player's gravity inversion follows whether the entered door is
                    // flipped.
                    level.Session.SetFlag("GravityHelper_PlayerInverted", flip);
                    foreach (PMDoor door in level.Tracker.GetEntities<PMDoor>())
                    {
                        
                        // Any door overlapping the arriving player counts as an exit: it loses its
                        // lock for the session and draws in front while it opens.
                        if (door.CollideCheck(player))
                        {
                            exitDoorFound = true;
                            if (door.lockEnabled)
                            {
                                door.Remove(door.Lock);
                                door.lockEnabled = false;
                                level.Session.SetFlag("PMDoor_" + door.id.Key, true);
                            }
                            door.Depth = -13000;
                            door.Add(new Coroutine(door.OpenClose()));
                        }
                    }
                    if (!exitDoorFound)
                    {
                        // With no exit door, the player leaves the dummy state set by Interact
                        // here.
                        player.StateMachine.State = Player.StNormal;
                    }
                }
                

            }

            public IEnumerator Walk()
            {
                // Walks the player horizontally to the door's centre before the wipe starts.
                yield return this.player.DummyWalkTo(this.X);
                // The spotlight centres 16 pixels above the door's bottom-centre point, in screen
                // coordinates relative to the floored camera position.
                SpotlightWipe.FocusPoint = this.Position - Calc.Floor(this.SceneAs<Level>().Camera.Position) - new Vector2(0f, 16f);
                new SpotlightWipe(base.Scene,false, this.Transition);
            }
            public override void Update()
            {
                // For flipped doors, once the talk component has no UI, an upside-down UI replaces
                // it and is added to the scene, and _addedUI stops this check from running again.
                if (!this._addedUI && this.flip)
                {
                    TalkComponent talk = this.Get<TalkComponent>();
                    if (talk.UI is null)
                    {
                        _addedUI = true;
                        var invertedUI = new UpsideDownTalkComponentUI(talk);
                        talk.UI = invertedUI;
                        this.Scene.Add(invertedUI);
                    }
                }
                base.Update();
            }

        }
    }
}
