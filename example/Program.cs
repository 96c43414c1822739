// The start: does the loader's and the game's part with the stand-ins. The game starts, BepInEx
// loads the plug-in before any world, the world comes up, the local player spawns, frames run, and
// the log and the player's messages are printed as they come.
using BepInEx.Bootstrap;
using UnityEngine;

World.Boot();
Chainloader.Load(typeof(WeaponOils.Plugin));
World.Start();
World.SpawnPlayer();
Frames.RunFor(5f);
System.Console.WriteLine($"{MessageHud.Shown.Count} messages; settings in {BepInEx.Paths.ConfigPath}");
