// Stand-in for the game's gear, inventories, actions and abilities (Characters.Gear.*,
// Characters.Player, Characters.Actions, Characters.Abilities, Characters.Cooldowns): not the
// game. Inventories hold gear and raise their change events; actions run with cooldowns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Characters.Cooldowns
{
    /// <summary>A cooldown with charges: each use spends a stack, which comes back after cooldownTime.</summary>
    public class Time
    {
        public float cooldownTime;
        public float remainTime;
        public int maxStack = 1;
        public int stacks = 1;

        public Time(float cooldownTime) { this.cooldownTime = cooldownTime; }

        public bool canUse => stacks > 0;

        public bool Consume()
        {
            if (stacks <= 0) return false;
            stacks--;
            if (remainTime <= 0) remainTime = cooldownTime;
            return true;
        }

        public void ReduceCooldown(float seconds) => Tick(seconds);

        public void ReduceCooldownPercent(float percent) => Tick(remainTime * percent);

        /// <summary>Advances the cooldown; the owning character's frame calls it.</summary>
        public void Tick(float seconds)
        {
            if (stacks >= maxStack) { remainTime = 0; return; }
            remainTime -= seconds;
            if (remainTime > 1e-5f) return;
            stacks++;
            remainTime = stacks < maxStack ? cooldownTime : 0;
        }
    }
}

namespace Characters.Actions
{
    public class CooldownSerializer
    {
        public Cooldowns.Time time;
        public bool canUse => time == null || time.canUse;
    }

    public class Action : MonoBehaviour
    {
        public enum Type { BasicAttack, JumpAttack, Skill, Dash, Swap, Attack, CustomAttack, Jump }

        public Type type;
        public CooldownSerializer cooldown = new CooldownSerializer();
        public bool running;
    }
}

namespace Characters.Abilities
{
    public interface IAbilityInstance
    {
        float remainTime { get; set; }
    }

    public abstract class Ability
    {
        public float duration;
        public abstract IAbilityInstance CreateInstance(Character owner);
    }

    /// <summary>The abilities a character holds. The owner's frame runs down each instance given
    /// a duration and removes it at zero; one without a duration stays until it is removed.</summary>
    public class CharacterAbilityManager
    {
        private readonly Character _owner;
        private readonly List<IAbilityInstance> _instances = new List<IAbilityInstance>();

        public CharacterAbilityManager(Character owner) { _owner = owner; }

        public int Count => _instances.Count;
        public IAbilityInstance this[int index] => _instances[index];

        public IAbilityInstance Add(Ability ability)
        {
            var instance = ability.CreateInstance(_owner);
            _instances.Add(instance);
            (instance as Shield.Instance)?.Attach();
            return instance;
        }

        public void Remove(IAbilityInstance instance)
        {
            if (_instances.Remove(instance) && instance is IDisposable d) d.Dispose();
        }
    }

    public class Shield : Ability
    {
        public double amount;

        public override IAbilityInstance CreateInstance(Character owner) => new Instance(owner, this);

        public class Instance : IAbilityInstance, IDisposable
        {
            private readonly Character _owner;
            private readonly double _amount;
            public float remainTime { get; set; }

            public Instance(Character owner, Shield ability)
            {
                _owner = owner;
                _amount = ability.amount;
                remainTime = ability.duration;
            }

            /// <summary>Puts up the shield once the instance is in the owner's ability list, so that
            /// the shield's onAdd finds it there.</summary>
            internal void Attach() => _owner.health.shield.AddOrUpdate(this, _amount);

            public void Dispose() => _owner.health.shield.Remove(this);
        }
    }

    public class StackableShield : Shield
    {
        public override IAbilityInstance CreateInstance(Character owner) => new Instance(owner, this);

        public new class Instance : Shield.Instance
        {
            public Instance(Character owner, StackableShield ability) : base(owner, ability) { }
        }
    }

    /// <summary>Gives extra air jumps while held.</summary>
    public class AddAirJumpCount : Ability
    {
        private readonly int _count;

        public AddAirJumpCount(int count) { _count = count; }

        public override IAbilityInstance CreateInstance(Character owner) => new Instance(owner, _count);

        private sealed class Instance : IAbilityInstance, IDisposable
        {
            private readonly Character _owner;
            private readonly int _count;
            public float remainTime { get; set; }

            public Instance(Character owner, int count) { _owner = owner; _count = count; owner.movement.airJumpCount += count; }

            public void Dispose() => _owner.movement.airJumpCount -= _count;
        }
    }
}

namespace Characters.Gear
{
    public abstract class Gear : MonoBehaviour
    {
        public Rarity rarity;
        public bool destructible = true;
        public Character owner;
    }
}

namespace Characters.Gear.Items
{
    public class Item : Gear
    {
        public Stat.Values stat = new Stat.Values();
        public Abilities.Ability[] abilities = new Abilities.Ability[0];
        public Synergy.Inscriptions.Inscription.Key keyword1, keyword2;
    }
}

namespace Characters.Gear.Weapons
{
    public class SkillInfo
    {
        public Actions.Action action;
    }

    public class Weapon : Gear
    {
        public enum Category { Balance, Power, Speed }

        public Category category;
        public List<SkillInfo> currentSkills = new List<SkillInfo>();
    }
}

namespace Characters.Gear.Weapons.Gauges
{
    // Stand-in namespace for weapon gauges: the mod imports it and calls nothing in it.
    public abstract class Gauge { }
}

namespace Characters.Gear.Quintessences
{
    public class Quintessence : Gear
    {
        public Actions.CooldownSerializer cooldown = new Actions.CooldownSerializer();
        public event System.Action onUse;

        public bool Use()
        {
            if (cooldown.time != null && !cooldown.time.Consume()) return false;
            onUse?.Invoke();
            return true;
        }
    }
}

namespace Characters.Gear.Synergy
{
    public class Synergy
    {
        public readonly Inscriptions.Inscriptions inscriptions = new Inscriptions.Inscriptions();
    }
}

namespace Characters.Gear.Synergy.Inscriptions
{
    public class Inscription
    {
        public enum Key
        {
            None, AdditionalAttackSpeed, Arch, Arms, BasicAttack, Berserk, BigGun, BloodMark, Bloodlust, Bonnie, Boombox,
            Brawling, Cyclops, Dash, DeepNightMark, Dimension, Diversity, Elective, EmbryoOfTheFlame, EnvelopedFire,
            Epilogue, EssenceMastery, Fluctuation, Friend, FrontLine, Furnaceborn, Glass, Gold, HP, Haste, InnerMark,
            Jump, LoneSurvivor, MagicAttack, MagicMastery, Mysterious, Myth, Octopus, Oppression, PoisonedMaw, Prey,
            Prism, Rage, Rapidity, RedSea, Sensory, Shield, Soul, SpeedUp, Swap, SwordMastery, Throne, TimeLimitShield,
            ToolsOfFire, Type, Wisdom, bone, critical, critical_damage, crystal_carry_over, fighter, first, kronos,
            magical_adapt, magical_singular_adapt_, masterpiece, megalith, mokaShock, ooparts_cooldown,
            ooparts_skill_cooltime_reduction, physical_adapt, physical_singular_adapt, player_damage_boost,
            skill_bleed_enhanced, skill_bleed_power, skill_bleed_proficiency, skill_burn_enhance, skill_frost_boost,
            skill_poison_increase, skill_rermistance, skill_retaliation, sorcerer, traveler, traveler2, bone2, sorcerer2,
            magical_singular_adapt_2, 수족관, 샌드위치맨, 후파우, 앨리펀트, 붉은무늬, 보랏빛결정,
            // Callers spell this keyword both ways.
            jump = Jump,
        }

        public Key key;
        public int count;
        public int step;
        public bool active;

        /// <summary>Held keywords per step: each full set raises the step, and step 1 activates the effect.</summary>
        public const int CountPerStep = 2;
    }

    /// <summary>One inscription per key, counted from the keywords of held items.</summary>
    public class Inscriptions : IEnumerable<Inscription>
    {
        private readonly Dictionary<Inscription.Key, Inscription> _byKey = new Dictionary<Inscription.Key, Inscription>();

        public Inscription this[Inscription.Key key]
        {
            get
            {
                if (!_byKey.TryGetValue(key, out var i)) _byKey[key] = i = new Inscription { key = key };
                return i;
            }
        }

        public IEnumerator<Inscription> GetEnumerator() => _byKey.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Characters.Player
{
    using Characters.Gear.Items;
    using Characters.Gear.Quintessences;
    using Characters.Gear.Weapons;

    /// <summary>What only a player has: the inventory, as a component on the character's object.</summary>
    public class PlayerComponents
    {
        public Inventory inventory;

        public PlayerComponents(Character character)
        {
            character.playerComponents = this;
            character.type = Character.Type.Player;
            inventory = character.gameObject.AddComponent<Inventory>();
        }
    }

    public class Inventory : Component
    {
        public WeaponInventory weapon;
        public ItemInventory item;
        public QuintessenceInventory quintessence;
        public readonly Gear.Synergy.Synergy synergy = new Gear.Synergy.Synergy();
        public event System.Action onUpdatedKeywordCounts;

        private void Awake()
        {
            weapon = gameObject.AddComponent<WeaponInventory>();
            item = gameObject.AddComponent<ItemInventory>();
            quintessence = gameObject.AddComponent<QuintessenceInventory>();
        }

        /// <summary>Recounts the keywords of held items into the inscriptions.</summary>
        public void UpdateKeywordCounts()
        {
            foreach (var i in synergy.inscriptions) i.count = 0;
            foreach (var it in item.items)
            {
                if (it == null) continue;
                if (it.keyword1 != Gear.Synergy.Inscriptions.Inscription.Key.None) synergy.inscriptions[it.keyword1].count++;
                if (it.keyword2 != Gear.Synergy.Inscriptions.Inscription.Key.None) synergy.inscriptions[it.keyword2].count++;
            }
            foreach (var i in synergy.inscriptions)
            {
                i.step = i.count / Gear.Synergy.Inscriptions.Inscription.CountPerStep;
                i.active = i.step > 0;
            }
            onUpdatedKeywordCounts?.Invoke();
        }
    }

    /// <summary>The items a character holds: taking one attaches its stats and abilities to the
    /// holder, discarding it takes them off and destroys the item.</summary>
    public class ItemInventory : Component
    {
        private readonly Dictionary<Item, List<Abilities.IAbilityInstance>> _abilities = new Dictionary<Item, List<Abilities.IAbilityInstance>>();
        public readonly List<Item> items = new List<Item>(new Item[SlotCount]);
        public event System.Action onChanged;

        private Character _owner => GetComponentInParent<Character>();

        public bool TryEquip(Item item)
        {
            int slot = items.IndexOf(null);
            if (item == null || items.Contains(item) || slot < 0) return false;
            item.owner = _owner;
            items[slot] = item;
            _abilities[item] = new List<Abilities.IAbilityInstance>();
            foreach (var ability in item.abilities) _abilities[item].Add(_owner.ability.Add(ability));
            _owner.stat.AttachValues(item.stat);
            Changed();
            return true;
        }

        /// <summary>Drops an item: it leaves the inventory and is destroyed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Discard(Item item)
        {
            int slot = item == null ? -1 : items.IndexOf(item);
            if (slot < 0) return false;
            items[slot] = null;
            var owner = _owner;
            owner.stat.DetachValues(item.stat);
            foreach (var instance in _abilities[item]) owner.ability.Remove(instance);
            _abilities.Remove(item);
            item.owner = null;
            Changed();
            UnityEngine.Object.Destroy(item.gameObject);
            return true;
        }

        private void Changed()
        {
            onChanged?.Invoke();
            _owner.playerComponents?.inventory?.UpdateKeywordCounts();
        }

        /// <summary>The item slots; an empty slot holds null.</summary>
        public const int SlotCount = 9;
    }

    public class WeaponInventory : Component
    {
        private float _swapCooldown;
        private float _swapRemain;

        public readonly Weapon[] weapons = new Weapon[2];
        public int currentIndex;
        public event System.Action onSwap;
        public event Action<Weapon, Weapon> onChanged;

        public Weapon current => weapons[currentIndex];
        public Weapon next => weapons[1 - currentIndex];
        public bool swapReady => _swapRemain <= 0;

        public void Equip(int index, Weapon weapon)
        {
            var old = weapons[index];
            weapons[index] = weapon;
            onChanged?.Invoke(old, weapon);
        }

        /// <summary>Swaps to the other weapon when ready, or always when forced.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool NextWeapon(bool force = false)
        {
            if (next == null || (!force && !swapReady)) return false;
            var old = current;
            currentIndex = 1 - currentIndex;
            _swapRemain = _swapCooldown;
            onSwap?.Invoke();
            onChanged?.Invoke(old, current);
            return true;
        }

        public void SetSwapCooldown(float seconds) { _swapCooldown = seconds; _swapRemain = seconds; }
        public void ResetSwapCooldown() => _swapRemain = 0;
        public void ReduceSwapCooldownPercent(float percent) => _swapRemain -= _swapRemain * percent;
        public void Tick(float seconds) => _swapRemain -= seconds;
    }

    public class QuintessenceInventory : Component
    {
        public readonly List<Quintessence> items = new List<Quintessence>();
        public event System.Action onChanged;

        public void Equip(Quintessence quintessence) { items.Add(quintessence); onChanged?.Invoke(); }
    }
}
