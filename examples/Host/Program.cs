// Does the mod loader's and the game's part: loads the plug-in as BepInEx would, and with an item
// name equips that item on a stand-in player, runs a few seconds of frames, prints the player's
// stats and buffs, then discards the item and prints them again.
using System;
using System.Linq;
using CallaDex.Core;
using Characters;
using Characters.Player;
using UnityEngine;

new GameObject("BepInEx").AddComponent<CallaDex.Plugin>();
if (args.Length == 0) return;

var player = new GameObject("Player").AddComponent<Character>();
new PlayerComponents(player);
var item = CustomItems.CustomItems.CreateItem(args[0]);
if (item == null) { Console.WriteLine($"No item is registered as {args[0]}"); return; }

player.playerComponents.inventory.item.TryEquip(item);
StandInLoop.Run(3f);
Print("equipped");
player.playerComponents.inventory.item.Discard(item);
StandInLoop.Step(1f / 30f);
Print("discarded");

void Print(string when)
{
    Console.WriteLine($"-- {when} --");
    foreach (Characters.Stat.Kind kind in Enum.GetValues(typeof(Characters.Stat.Kind)))
        Console.WriteLine($"{kind}: {player.stat.GetFinal(kind):0.###}");
    var hud = player.GetComponent<BuffHudView>();
    Console.WriteLine("buffs: " + (hud == null ? "" : string.Join(", ", hud.buffs.Select(b => $"{b.Key} ({b.Value.number})"))));
}
