// Stand-in for the game's characters (Characters, Characters.Stat, Characters.Actions,
// Characters.Abilities, Characters.Cooldowns): not the game. A character with summed stats, health
// and shields, status effects, movement, actions and the damage events the mod listens to. Attack
// runs one hit through them in the order the mod expects.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Characters
{
    public interface ITarget
    {
        Character character { get; }
        Transform transform { get; }
    }

    public delegate bool GiveDamageDelegate(ITarget target, ref Damage damage);
    public delegate bool TakeDamageDelegate(ref Damage damage);
    public delegate void GaveDamageDelegate(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt);
    public delegate void TookDamageDelegate(in Damage originalDamage, in Damage tookDamage, double damageDealt);
    public delegate void KilledDelegate(ITarget target, ref Damage damage);
    public delegate void EvadeDelegate(ref Damage damage);

    /// <summary>Handlers run by priority, lowest first; one that returns true cancels the damage.</summary>
    public class PriorityList<T> where T : Delegate
    {
        private readonly List<(int priority, T handler)> _items = new List<(int, T)>();

        public int Count => _items.Count;

        public void Add(int priority, T handler)
        {
            int i = _items.FindLastIndex(x => x.priority <= priority);
            _items.Insert(i + 1, (priority, handler));
        }

        public bool Remove(T handler)
        {
            int i = _items.FindIndex(x => Equals(x.handler, handler));
            if (i < 0) return false;
            _items.RemoveAt(i);
            return true;
        }

        internal T[] Snapshot() => _items.ConvertAll(x => x.handler).ToArray();
    }

    public struct Damage
    {
        public enum MotionType { none, Basic, Skill, Item, Quintessence, basic = Basic, skill = Skill }

        public Character attacker;
        public double @base;
        public double percentMultiplier;
        public double multiplier;
        public double criticalChance;
        public double criticalDamageMultiplier;
        public bool canCritical;
        public bool critical;
        public MotionType motionType;
        public string key;
        private int _guaranteed;

        public Damage(Character attacker, double baseDamage, MotionType motionType, string key = null)
        {
            this.attacker = attacker;
            @base = baseDamage;
            percentMultiplier = 1.0;
            multiplier = 1.0;
            criticalChance = 0.0;
            criticalDamageMultiplier = 1.0;
            canCritical = true;
            critical = false;
            this.motionType = motionType;
            this.key = key;
            _guaranteed = 0;
        }

        /// <summary>The damage this hit deals: base times both multipliers, and the critical bonus.</summary>
        public double amount => @base * percentMultiplier * multiplier * (critical ? 1.0 + criticalDamageMultiplier * 0.5 : 1.0);

        /// <summary>Forces the critical roll: value true makes it critical, false makes it not.</summary>
        public void SetGuaranteedCritical(int priority, bool value) { _guaranteed = value ? 1 : -1; critical = value; }

        /// <summary>Rolls the critical hit unless one was guaranteed.</summary>
        public void Evaluate(bool immuneToCritical)
        {
            if (_guaranteed != 0) { critical = _guaranteed > 0; return; }
            critical = !immuneToCritical && canCritical && UnityEngine.Random.value < criticalChance;
        }
    }

    public class Character : MonoBehaviour, ITarget
    {
        public enum Type { Adventurer, Boss, Normal, Player }
        public enum LookingDirection { Right, Left }

        public Type type = Type.Normal;
        public LookingDirection lookingDirection = LookingDirection.Right;
        public CharacterStat stat;
        public CharacterHealth health;
        public CharacterStatus status;
        public Movements.CharacterMovement movement;
        public List<Actions.Action> actions = new List<Actions.Action>();
        public Abilities.CharacterAbilityManager ability;
        public Player.PlayerComponents playerComponents;

        public readonly PriorityList<GiveDamageDelegate> onGiveDamage = new PriorityList<GiveDamageDelegate>();
        public event GaveDamageDelegate onGaveDamage;
        public event Action<Actions.Action> onStartAction;
        public event Action<Actions.Action> onEndAction;
        public event KilledDelegate onKilled;
        public event EvadeDelegate onEvade;

        public Character character => this;

        protected virtual void Awake()
        {
            stat = new CharacterStat();
            health = new CharacterHealth(this);
            status = new CharacterStatus(this);
            movement = new Movements.CharacterMovement();
            ability = new Abilities.CharacterAbilityManager(this);
        }

        /// <summary>The character's frame: statuses, then each cooldown it holds once, at its
        /// cooldown speed, then the timed abilities, removed when their time runs out.</summary>
        protected virtual void Update()
        {
            float deltaTime = UnityEngine.Time.deltaTime;
            status.Tick(deltaTime);
            var held = new HashSet<Cooldowns.Time>();
            void Run(Cooldowns.Time time, Stat.Kind? speed)
            {
                if (time != null && held.Add(time)) time.Tick(deltaTime * (speed == null ? 1f : (float)stat.GetFinal(speed.Value)));
            }
            foreach (var action in actions)
                Run(action.cooldown?.time, action.type switch
                {
                    Actions.Action.Type.Skill => Stat.Kind.SkillCooldownSpeed,
                    Actions.Action.Type.Dash => Stat.Kind.DashCooldownSpeed,
                    Actions.Action.Type.Swap => Stat.Kind.SwapCooldownSpeed,
                    _ => (Stat.Kind?)null,
                });
            var inventory = playerComponents?.inventory;
            if (inventory != null)
            {
                foreach (var weapon in inventory.weapon.weapons)
                    if (weapon) foreach (var skill in weapon.currentSkills) Run(skill.action?.cooldown?.time, Stat.Kind.SkillCooldownSpeed);
                inventory.weapon.Tick(deltaTime * (float)stat.GetFinal(Stat.Kind.SwapCooldownSpeed));
                foreach (var essence in inventory.quintessence.items) Run(essence.cooldown?.time, Stat.Kind.EssenceCooldownSpeed);
            }
            var timed = new List<Abilities.IAbilityInstance>();
            for (int i = 0; i < ability.Count; i++) timed.Add(ability[i]);
            foreach (var instance in timed)
                if (instance.remainTime > 0 && (instance.remainTime -= deltaTime) <= 0) ability.Remove(instance);
        }

        /// <summary>One hit: critical values from the stats, give-damage handlers, the roll,
        /// the target's handlers and health, then gave-damage and killed events.</summary>
        public double Attack(ITarget target, Damage damage)
        {
            damage.attacker = this;
            damage.criticalChance += stat.GetFinal(Stat.Kind.CriticalChance) - 1.0;
            damage.criticalDamageMultiplier = stat.GetFinal(Stat.Kind.CriticalDamage);
            foreach (var handler in onGiveDamage.Snapshot())
                if (handler(target, ref damage)) return 0;
            var original = damage;
            damage.Evaluate(false);
            var victim = target.character;
            if (victim.health.dead) return 0;
            double dealt = victim.health.TakeDamage(ref damage);
            if (dealt < 0) return 0;
            victim.status.OnHit();
            onGaveDamage?.Invoke(target, original, damage, dealt);
            if (victim.health.dead) onKilled?.Invoke(target, ref damage);
            return dealt;
        }

        /// <summary>A hit the character dodges: the evade event instead of damage.</summary>
        public void Evade(ref Damage damage) => onEvade?.Invoke(ref damage);

        public void StartAction(Actions.Action action) { action.running = true; onStartAction?.Invoke(action); }

        public void EndAction(Actions.Action action) { action.running = false; onEndAction?.Invoke(action); }
    }

    public class CharacterStat
    {
        private readonly List<Stat.Values> _attached = new List<Stat.Values>();

        public void AttachValues(Stat.Values values) { if (values != null) _attached.Add(values); }

        public bool DetachValues(Stat.Values values) => _attached.Remove(values);

        /// <summary>Base plus constants, times one plus the summed percent points, times each
        /// percent factor.</summary>
        public double GetFinal(Stat.Kind kind)
        {
            double constant = Stat.Value.BaseOf(kind), points = 0, factor = 1;
            foreach (var values in _attached)
                foreach (var v in values.values)
                {
                    if (v.kindIndex != kind) continue;
                    switch (v.categoryIndex)
                    {
                        case Stat.Category.Constant: constant += v.value; break;
                        case Stat.Category.Percent: factor *= v.value; break;
                        default: points += v.value; break;
                    }
                }
            return constant * (1 + points) * factor;
        }

        /// <summary>The sum of one category's values for a kind.</summary>
        public double Get(Stat.Category category, Stat.Kind kind)
        {
            double sum = 0;
            foreach (var values in _attached)
                foreach (var v in values.values)
                    if (v.kindIndex == kind && v.categoryIndex == category) sum += v.value;
            return sum;
        }
    }

    public class Shield
    {
        public class Instance
        {
            public object key;
            public double amount;
            public Action onBreak;
        }

        private readonly List<Instance> _instances = new List<Instance>();

        public event Action<Instance> onAdd;
        public event Action<Instance> onUpdate;
        public event Action<Instance> onRemove;

        public double amount { get { double s = 0; foreach (var i in _instances) s += i.amount; return s; } }
        public bool hasAny => _instances.Count > 0;

        public Instance AddOrUpdate(object key, double amount, Action onBreak = null)
        {
            var found = _instances.Find(i => i.key == key);
            if (found != null) { found.amount = amount; found.onBreak = onBreak; onUpdate?.Invoke(found); return found; }
            var made = new Instance { key = key, amount = amount, onBreak = onBreak };
            _instances.Add(made);
            onAdd?.Invoke(made);
            return made;
        }

        public bool Remove(object key)
        {
            var found = _instances.Find(i => i.key == key);
            if (found == null) return false;
            _instances.Remove(found);
            onRemove?.Invoke(found);
            return true;
        }

        /// <summary>Takes damage out of the shields in order and returns what is left over.</summary>
        internal double Consume(double damage)
        {
            foreach (var i in _instances.ToArray())
            {
                if (damage <= 0) break;
                double used = Math.Min(i.amount, damage);
                i.amount -= used;
                damage -= used;
                if (i.amount <= 0) { Remove(i.key); i.onBreak?.Invoke(); }
                else onUpdate?.Invoke(i);
            }
            return damage;
        }
    }

    public class CharacterHealth
    {
        private readonly Character _owner;
        private double _lost;

        public readonly Shield shield = new Shield();
        public readonly PriorityList<TakeDamageDelegate> onTakeDamage = new PriorityList<TakeDamageDelegate>();
        public event TookDamageDelegate onTookDamage;
        public event Action<double, double> onHealed;
        public event Action onChanged;

        public CharacterHealth(Character owner) { _owner = owner; }

        public double maximumHealth => _owner.stat.GetFinal(Stat.Kind.Health);
        public double currentHealth
        {
            get => Math.Max(0, maximumHealth - _lost);
            set { _lost = Math.Max(0, maximumHealth - value); onChanged?.Invoke(); }
        }
        public bool dead => currentHealth <= 0;
        public double percent => maximumHealth > 0 ? currentHealth / maximumHealth : 0;

        /// <summary>Runs the take-damage handlers, then shields, then health. Returns the health
        /// lost, the shield's part left out, or -1 when a handler cancelled the hit.</summary>
        public double TakeDamage(ref Damage damage)
        {
            var original = damage;
            foreach (var handler in onTakeDamage.Snapshot())
                if (handler(ref damage)) return -1;
            double incoming = damage.amount * _owner.stat.GetFinal(Stat.Kind.TakingDamage);
            double rest = shield.Consume(incoming);
            double before = currentHealth;
            currentHealth = before - rest;
            double dealt = before - currentHealth;
            onTookDamage?.Invoke(original, damage, dealt);
            return dealt;
        }

        public void Heal(double amount, bool notify = true)
        {
            double before = currentHealth;
            currentHealth = Math.Min(maximumHealth, before + amount);
            double healed = currentHealth - before;
            if (notify) onHealed?.Invoke(healed, amount - healed);
        }
    }

    /// <summary>The statuses on a character: each applies for a time and ends when it runs out.
    /// The apply and refresh events are raised on the attacker's status, the one who inflicts.</summary>
    public class CharacterStatus : UnityEngine.Object
    {
        public enum Kind { Stun, Freeze, Burn, Wound, Poison, Bleed, Unmoving, StatusAilment, Crowd_Control }

        public const string AttackKeyBleed = "bleed";

        public class ApplyInfo
        {
            public Kind kind;
            public float duration = 4f;
            public ApplyInfo(Kind kind) { this.kind = kind; }
        }

        /// <summary>One status in force: it ends when its time runs out.</summary>
        public class State
        {
            public Character attacker;
            public float remainTime;
        }

        /// <summary>A freeze breaks when its time runs out or after its remaining hits are taken.</summary>
        public class Freeze : State
        {
            public int remainHitStack = 1;
            public void AddRemainHitStack(int count) => remainHitStack += count;
        }

        /// <summary>While value is true, the locked kinds of status cannot be applied.</summary>
        public class Unstoppable
        {
            public bool value;
            public readonly HashSet<Kind> lockedKinds = new HashSet<Kind> { Kind.Crowd_Control, Kind.StatusAilment };
        }

        private readonly Character _owner;

        public CharacterStatus(Character owner) { _owner = owner; }

        public event Action<Character, Character> onApplyBleed, onApplyBurn, onApplyFreeze, onApplyPoison, onApplyStun, onApplyWound, onApplyUnmoving;
        public event Action<Character, Character> onRefreshBurn, onRefreshFreeze, onRefreshPoison, onRefreshStun, onRefreshUnmoving;

        public State burn, poison, stun, wound, unmoving;
        public Freeze freeze;
        public readonly Unstoppable unstoppable = new Unstoppable();

        public bool burning => burn != null;
        public bool freezed => freeze != null;
        public bool poisoned => poison != null;
        public bool stuned => stun != null;
        public bool wounded => wound != null;

        public bool isLockStatus(Kind kind) => unstoppable.lockedKinds.Contains(kind);

        /// <summary>Applies a status: the apply event the first time, the refresh event while it
        /// is in force. Bleed is a burst of damage keyed AttackKeyBleed. An unstoppable character
        /// refuses the locked kinds.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Apply(Character attacker, ApplyInfo applyInfo)
        {
            if (_owner.health.dead) return false;
            if (unstoppable.value && isLockStatus(applyInfo.kind)) return false;
            var events = attacker != null && attacker.status != null ? attacker.status : this;
            Action<Character, Character> e = null;
            switch (applyInfo.kind)
            {
                case Kind.Bleed:
                    e = events.onApplyBleed;
                    if (attacker != null) attacker.Attack(_owner, new Damage(attacker, _owner.health.maximumHealth * 0.1, Damage.MotionType.none, AttackKeyBleed));
                    break;
                case Kind.Burn: e = Set(ref burn, applyInfo) ? events.onRefreshBurn : events.onApplyBurn; break;
                case Kind.Freeze:
                    bool refreshFreeze = freeze != null;
                    if (!refreshFreeze) freeze = new Freeze();
                    freeze.attacker = attacker;
                    freeze.remainTime = applyInfo.duration;
                    e = refreshFreeze ? events.onRefreshFreeze : events.onApplyFreeze;
                    break;
                case Kind.Poison: e = Set(ref poison, applyInfo) ? events.onRefreshPoison : events.onApplyPoison; break;
                case Kind.Stun: e = Set(ref stun, applyInfo) ? events.onRefreshStun : events.onApplyStun; break;
                case Kind.Wound: Set(ref wound, applyInfo); e = events.onApplyWound; break;
                case Kind.Unmoving: e = Set(ref unmoving, applyInfo) ? events.onRefreshUnmoving : events.onApplyUnmoving; break;
            }
            e?.Invoke(attacker, _owner);
            return true;
        }

        private static bool Set(ref State state, ApplyInfo info)
        {
            bool refresh = state != null;
            if (!refresh) state = new State();
            state.remainTime = info.duration;
            return refresh;
        }

        /// <summary>Runs the statuses' clocks: burn and poison deal damage over time, and each
        /// status ends when its time runs out.</summary>
        internal void Tick(float deltaTime)
        {
            if (burn != null) _owner.health.currentHealth -= _owner.health.maximumHealth * 0.02 * deltaTime;
            if (poison != null) _owner.health.currentHealth -= _owner.health.maximumHealth * 0.01 * deltaTime;
            Run(ref burn, deltaTime);
            Run(ref poison, deltaTime);
            Run(ref stun, deltaTime);
            Run(ref wound, deltaTime);
            Run(ref unmoving, deltaTime);
            if (freeze != null && ((freeze.remainTime -= deltaTime) <= 0 || freeze.remainHitStack <= 0)) freeze = null;
        }

        /// <summary>A hit on a frozen character spends one of the freeze's remaining hits.</summary>
        internal void OnHit()
        {
            if (freeze != null && --freeze.remainHitStack <= 0) freeze = null;
        }

        private static void Run(ref State state, float deltaTime)
        {
            if (state != null && (state.remainTime -= deltaTime) <= 0) state = null;
        }
    }
}

namespace Characters.Movements
{
    public class CharacterMovement
    {
        public bool isGrounded = true;
        public int currentAirJumpCount;
        public int airJumpCount;
        public float gravityScale = 1f;
        public int dashCount = 1;
    }
}

namespace Characters.Stat
{
    public enum Category { Constant, Percent, PercentPoint, Power, Speed, Balance }

    public enum Kind
    {
        Health, PhysicalAttackDamage, MagicAttackDamage, BasicAttackDamage, SkillAttackDamage, TakingDamage,
        CriticalChance, CriticalDamage, BasicAttackSpeed, SkillAttackSpeed, ChargingSpeed, MovementSpeed,
        SkillCooldownSpeed, DashCooldownSpeed, SwapCooldownSpeed, EssenceCooldownSpeed, DashDistance
    }

    public class Value
    {
        public Category categoryIndex;
        public Kind kindIndex;
        public double value;

        public Value(Category category, Kind kind, double value) { categoryIndex = category; kindIndex = kind; this.value = value; }

        /// <summary>The stand-in's base for each kind: 100 health, 1 otherwise (a critical chance of
        /// 0% is a final value of 1).</summary>
        internal static double BaseOf(Kind kind) => kind == Kind.Health ? 100 : 1;
    }

    public class Values
    {
        public Value[] values;

        public Values(params Value[] values) { this.values = values ?? new Value[0]; }
    }
}
