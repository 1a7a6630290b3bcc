using System;
using System.Collections.Generic;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverShareware;
using Celeste.Mod.GravityHelper.Components;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

public class PMDoorTests
{
    // Sets flag, loads room "a" with door 1, leading to (40, 96) in room "b" at (320, 0), and a player
    // in front of it who presses Talk; with arrivalDoor, a locked door 2 stands at that spot in "b".
    private static Level Talk(Dictionary<string, object> values, bool arrivalDoor = false, string flag = "")
    {
        // Registering before LoadLevel puts "CrossoverCollab/PMDoor" into Everest.CustomEntities;
        // registering again in later tests overwrites the same keys.
        Everest.Register(new CrossoverSharewareModule());
        // These writes go into the caller's dictionary, so every door under test leads to (40, 96)
        // in room "b".
        values["Target_Room"] = "b";
        values["Target_X"] = 40;
        values["Target_Y"] = 96;
        Level level = new Level();
        // Room "a" keeps the default Bounds, so its offset is (0, 0) and the door's position stays
        // (160, 160).
        level.Rooms.Add(new LevelData { Name = "a", Entities = { new EntityData { Name = "CrossoverCollab/PMDoor", ID = 1, Position = new Vector2(160, 160), Values = values } } });
        level.Rooms.Add(new LevelData { Name = "b", Bounds = new Rectangle(320, 0, 320, 184) });
        if (arrivalDoor)
        {
            level.Rooms[1].Entities.Add(new EntityData { Name = "CrossoverCollab/PMDoor", ID = 2, Position = new Vector2(40, 96), Values = { ["Lock_Enabled"] = true } });
        }
        level.Session.SetFlag(flag);
        level.Session.Level = "a";
        level.LoadLevel();
        level.Add(new Player(new Vector2(150, 160)));
        // Talk holds for exactly the next Update, because Scene.Update resets it at the end of
        // that frame.
        Input.Talk = true;
        level.Update();
        return level;
    }

    private static void RunUntil(Level level, Func<bool> done)
    {
        // The loop is capped at 1000 frames, about 16.7 s at 1/60 s each, so a sequence that never
        // finishes fails the assert instead of looping forever.
        for (int frame = 0; frame < 1000 && !done(); frame++)
        {
            level.Update();
        }
        Assert.True(done());
    }

    [Fact]
    public void RegisterLoadsTheModuleWithItsOwnTypes()
    {
        CrossoverSharewareModule module = new CrossoverSharewareModule();
        Everest.Register(module);
        Assert.Same(module, CrossoverSharewareModule.Instance);
        Assert.IsType<CrossoverSharewareModuleSettings>(CrossoverSharewareModule.Settings);
        Assert.IsType<CrossoverSharewareModuleSession>(CrossoverSharewareModule.Session);
        Assert.IsType<CrossoverSharewareModuleSaveData>(CrossoverSharewareModule.SaveData);
    }

    [Fact]
    public void LockedDoorWithoutTheKeyShowsItsDialog()
    {
        Level level = Talk(new() { ["Lock_Enabled"] = true, ["Dialog_ID"] = "locked" });
        Assert.Equal("locked", level.Tracker.GetEntity<MiniTextbox>().DialogId);
        // 300 frames are 5 s of play, long enough for a door that is about to open to have moved
        // the player.
        for (int frame = 0; frame < 300; frame++)
        {
            level.Update();
        }
        Assert.Equal("a", level.Session.Level);
        Assert.Equal(Player.StNormal, level.Tracker.GetEntity<Player>().StateMachine.State);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void KeyOpensTheDoorAndTakesThePlayerThrough(bool arrivalDoor, bool flipped)
    {
        Level level = Talk(new() { ["Lock_Enabled"] = true, ["Flipped"] = flipped }, arrivalDoor, "PMKey");
        Player player = level.Tracker.GetEntity<Player>();
        RunUntil(level, () => level.Tracker.GetEntity<SpotlightWipe>() != null);
        // The player started at x 150 and is expected to stand at the door's x 160 before the wipe
        // starts.
        Assert.Equal(160, player.X);
        RunUntil(level, () => level.Session.Level == "b");
        // Room b's origin (320, 0) plus the target (40, 96) gives (360, 96).
        Assert.Equal(new Vector2(360, 96), player.Position);
        // The flag name is "PMDoor_" followed by the door's EntityID key, here "a" + ":" + 1.
        Assert.True(level.Session.GetFlag("PMDoor_a:1"));
        Assert.Equal(flipped, level.Session.GetFlag("GravityHelper_PlayerInverted"));
        if (arrivalDoor)
        {
            MarioDoor.PMDoor exit = level.Tracker.GetEntity<MarioDoor.PMDoor>();
            Assert.Single(exit.Components.OfType<Sprite>());
            Assert.True(level.Session.GetFlag("PMDoor_b:2"));
            Assert.Equal(Player.StDummy, player.StateMachine.State);
            RunUntil(level, () => player.StateMachine.State == Player.StNormal);
            Assert.Equal("Close", exit.Get<Sprite>().CurrentAnimationID);
        }
        Assert.Equal(Player.StNormal, player.StateMachine.State);
    }

    [Theory]
    [InlineData("Transition_From_Right_Side", Player.IntroTypes.WalkInRight)]
    [InlineData("Transition_From_Left_Side", Player.IntroTypes.WalkInLeft)]
    public void TransitionSideGivesTheIntro(string side, Player.IntroTypes intro)
    {
        Level level = Talk(new() { ["Lock_Enabled"] = true, [side] = true }, false, "PMKey");
        // Any intro other than Transition makes TeleportTo replace the player, so the new one is
        // looked up again rather than reusing the player from room "a".
        RunUntil(level, () => level.Session.Level == "b");
        Assert.Equal(intro, level.Tracker.GetEntity<Player>().IntroType);
    }

    [Fact]
    public void UsedDoorLoadsUnlockedAndOpensWithoutTheKey()
    {
        // Only the used-door flag is set and not "PMKey", so opening depends on the door
        // remembering its earlier use.
        Level level = Talk(new() { ["Lock_Enabled"] = true }, false, "PMDoor_a:1");
        Assert.Single(level.Tracker.GetEntity<MarioDoor.PMDoor>().Components.OfType<Sprite>());
        RunUntil(level, () => level.Session.Level == "b");
    }

    [Fact]
    public void FlippedDoorShowsOnlyTheUpsideDownPrompt()
    {
        Level level = Talk(new() { ["Flipped"] = true });
        // Assert.Single also requires that no normal prompt is added next to the upside-down one.
        Assert.IsType<UpsideDownTalkComponentUI>(Assert.Single(level.Tracker.GetEntities<TalkComponent.TalkComponentUI>()));
    }
}
