// Loads the plug-in once, as the mod loader does, and builds stand-in players for the tests.
using System.Linq;
using Characters;
using Characters.Gear.Items;
using Characters.Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CallaDex.Tests
{
    public static class Game
    {
        private static readonly object _lock = new object();
        private static bool _loaded;

        public static void Load()
        {
            lock (_lock)
            {
                if (_loaded) return;
                new GameObject("BepInEx").AddComponent<Plugin>();
                _loaded = true;
            }
        }

        public static Character Player()
        {
            Load();
            var player = new GameObject("Player").AddComponent<Character>();
            new PlayerComponents(player);
            return player;
        }

        public static Character Enemy() => new GameObject("Enemy").AddComponent<Character>();

        /// <summary>A skill action with a cooldown, on a new weapon in the player's first slot.</summary>
        public static Characters.Actions.Action Skill(Character player, float cooldown)
        {
            var skill = new GameObject("Skill").AddComponent<Characters.Actions.Action>();
            skill.type = Characters.Actions.Action.Type.Skill;
            skill.cooldown.time = new Characters.Cooldowns.Time(cooldown);
            var weapon = new GameObject("Skull").AddComponent<Characters.Gear.Weapons.Weapon>();
            weapon.currentSkills.Add(new Characters.Gear.Weapons.SkillInfo { action = skill });
            player.playerComponents.inventory.weapon.Equip(0, weapon);
            return skill;
        }

        /// <summary>Builds the registered item and puts it in the player's inventory, then runs a frame.</summary>
        public static Item Equip(Character player, string name)
        {
            Item item = CustomItems.CustomItems.Items.Single(r => r.name == name).CreateItem();
            player.playerComponents.inventory.item.TryEquip(item);
            StandInLoop.Step(0.1f);
            return item;
        }
    }
}
