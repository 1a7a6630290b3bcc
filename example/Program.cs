// Plays Everest's and the game's part: loads the mod and a map of two rooms, then talks to the
// locked door in room "a" without its key, and with it.
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrossoverShareware;
using Microsoft.Xna.Framework;

Everest.Register(new CrossoverSharewareModule());
Level level = new Level { Session = { Level = "a" } };
level.Rooms.Add(new LevelData { Name = "a", Bounds = new Rectangle(0, 0, 320, 184), Entities = { new EntityData { Name = "CrossoverCollab/PMDoor", ID = 1, Position = new Vector2(160, 160), Values = { ["Lock_Enabled"] = true, ["Dialog_ID"] = "Locked", ["Target_Room"] = "b", ["Target_X"] = 40, ["Target_Y"] = 96 } } } });
level.Rooms.Add(new LevelData { Name = "b", Bounds = new Rectangle(320, 0, 320, 184), Entities = { new EntityData { Name = "CrossoverCollab/PMDoor", ID = 2, Position = new Vector2(40, 96), Values = { ["Lock_Enabled"] = true } } } });
level.LoadLevel();
Player player = new Player(new Vector2(150, 160));
level.Add(player);

Input.Talk = true;
level.Update();
Console.WriteLine("Dialog: " + level.Tracker.GetEntity<MiniTextbox>().DialogId);

level.Session.SetFlag("PMKey");
Input.Talk = true;
do
{
    level.Update();
}
while (player.StateMachine.State != Player.StNormal);
Console.WriteLine($"Room {level.Session.Level}, player at {player.Position}");
foreach (string flag in new[] { "PMDoor_a:1", "PMDoor_b:2", "GravityHelper_PlayerInverted" })
{
    Console.WriteLine($"{flag}: {level.Session.GetFlag(flag)}");
}
