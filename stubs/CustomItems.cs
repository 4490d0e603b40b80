// Stand-in for the CustomItems mod (CustomItems, CustomItems.CustomAbilities): not that mod. It
// keeps the registered item definitions and turns one into a game Item on a new GameObject, with
// its stats, abilities, keywords and extra components, as the mod does for the game.
using System;
using System.Collections.Generic;
using Characters;
using Characters.Abilities;
using Characters.Gear.Items;
using Characters.Gear.Synergy.Inscriptions;
using UnityEngine;

namespace CustomItems
{
    public class CustomItemReference : GameResources.ItemReference
    {
        public string itemName;
        public string itemDescription;
        public string itemLore;
        public Sprite miniIcon;
        public Characters.Stat.Values stats = new Characters.Stat.Values();
        public Ability[] abilities = new Ability[0];
        public Type[] extraComponents = new Type[0];

        /// <summary>A new game Item built from this definition, its extra components awake.</summary>
        public Item CreateItem()
        {
            var go = new GameObject(name);
            var item = go.AddComponent<Item>();
            item.rarity = rarity;
            item.stat = stats ?? new Characters.Stat.Values();
            item.abilities = abilities ?? new Ability[0];
            item.keyword1 = prefabKeyword1;
            item.keyword2 = prefabKeyword2;
            foreach (var type in extraComponents ?? new Type[0]) go.AddComponent(type);
            return item;
        }
    }

    public static class CustomItems
    {
        /// <summary>Every definition registered by the mods, read when the game builds its items.</summary>
        public static readonly List<CustomItemReference> Items = new List<CustomItemReference>();

        /// <summary>Builds the item registered under a name, or null when none is.</summary>
        public static Item CreateItem(string name) => Items.Find(r => r.name == name)?.CreateItem();
    }
}

namespace CustomItems.CustomAbilities
{
    /// <summary>Scales the holder's gravity by amount while held.</summary>
    public class GravityScale : Ability
    {
        public float amount = 1f;

        public override IAbilityInstance CreateInstance(Character owner) => new Instance(owner, amount);

        private sealed class Instance : IAbilityInstance, IDisposable
        {
            private readonly Character _owner;
            private readonly float _amount;
            public float remainTime { get; set; }

            public Instance(Character owner, float amount) { _owner = owner; _amount = amount; owner.movement.gravityScale *= amount; }

            public void Dispose() => _owner.movement.gravityScale /= _amount;
        }
    }
}

namespace CustomItems.CustomAbilities
{
    /// <summary>Gives the holder _count more dashes while held.</summary>
    public class ExtraDash : Ability
    {
        private int _count = 1;

        public override IAbilityInstance CreateInstance(Character owner) => new Instance(owner, _count);

        private sealed class Instance : IAbilityInstance, IDisposable
        {
            private readonly Character _owner;
            private readonly int _count;
            public float remainTime { get; set; }

            public Instance(Character owner, int count) { _owner = owner; _count = count; owner.movement.dashCount += count; }

            public void Dispose() => _owner.movement.dashCount -= _count;
        }
    }
}
