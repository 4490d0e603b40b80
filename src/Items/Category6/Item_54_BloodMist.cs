/*
 * Defines an item driven by the owner's onApplyBleed event. Each bleed the owner applies to
 * another character adds a stack of +15% physical attack, up to six stacks. It also resets one
 * six-second timer that all stacks share, and when OnUpdate runs that timer out, every stack drops
 * at once. Every tenth bleed heals 2, up to 10 per map, tracked by a budget that map loads reset.
 */
using System;
using Characters;
using GameResources;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category6
{
    /// <summary>
    /// 피안개 - Rarity 3 - Category F
    /// </summary>
    public static class Item_54_BloodMist
    {
        public const int Id = 54;
        public const string ItemName = "GalvoNix_54_BloodMist";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            var reference = new CustomItemReference();
            reference.name = ItemName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "피안개";
            reference.itemDescription = "출혈을 발생시킬 때마다 6초간 물리공격력이 15% 증가합니다. (최대 90%)\n출혈을 10회 발생시킬 때마다 체력을 2 회복합니다. (맵당 최대 10 회복)";
            reference.itemLore = "명실상부 너프전 에깊 고트";
            reference.rarity = Rarity.Legendary;
            reference.prefabKeyword1 = Inscription.Key.skill_bleed_power;
            reference.prefabKeyword2 = Inscription.Key.skill_bleed_proficiency;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            reference.extraComponents = new Type[] { typeof(Item_54_Behavior) };

            return reference;
        }
    }

    public class Item_54_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 6f;
        private const int MaxStacks = 6;
        private const double AttackPerStack = 0.15; // 15%
        private const int HealInterval = 10;
        private const double HealAmount = 2.0;
        private const double MaxHealPerMap = 10.0;

        private Characters.Stat.Values _currentBonus;
        private int _stacks = 0;
        private float _buffTimer = 0f;
        /// <summary>
        /// Counts all bleeds since equip; unlike the heal budget it is not reset on map load, so
        /// progress toward the next heal carries over between maps.
        /// </summary>
        private int _bleedCount = 0;
        /// <summary>
        /// The amount healed on the current map, checked against MaxHealPerMap and reset by
        /// HandleMapLoaded.
        /// </summary>
        private double _healedThisMap = 0.0;

        protected override void OnEquipped()
        {
            _stacks = 0;
            _buffTimer = 0f;
            _bleedCount = 0;
            _healedThisMap = 0.0;

            if (Owner != null && Owner.status != null)
            {
                Owner.status.onApplyBleed += HandleBleedApplied;
            }

            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapLoaded;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null && Owner.status != null)
            {
                Owner.status.onApplyBleed -= HandleBleedApplied;
            }

            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }

            RemoveBonus();
            _bleedCount = 0;
            _healedThisMap = 0.0;
        }

        private void HandleMapLoaded()
        {
            _healedThisMap = 0.0;
        }

        private void HandleBleedApplied(Characters.Character attacker, Characters.Character target)
        {
            // Only bleeds the owner applies to a character other than itself count.
            if (attacker != Owner || target == null || target == Owner) return;

            // 버프 스택 증가 및 지속시간 초기화
            _stacks = Math.Min(MaxStacks, _stacks + 1);
            // Example: at 6 stacks the count stays at 6 but the timer still resets, so continuous
            // bleeding keeps the full +90% active.
            _buffTimer = BuffDuration;
            UpdateBonus();

            var sprites = IconLoader.GetSprites(Item_54_BloodMist.Id);
            CustomBuffHud.ShowBuff(Owner, "BloodMist_Buff", sprites.miniIcon, BuffDuration, _stacks);

            // 출혈 카운터 증가 및 회복 체크
            _bleedCount++;
            // Example: the 10th, 20th, 30th bleed and so on each heal 2; the fifth heal on a map
            // brings the total to 10, and later multiples of 10 are skipped until the next map.
            // The Min below only trims a heal when less than 2 of the budget remains.
            if (_bleedCount % HealInterval == 0 && _healedThisMap < MaxHealPerMap)
            {
                if (Owner != null && Owner.health != null)
                {
                    double remainingAllowed = MaxHealPerMap - _healedThisMap;
                    double healValue = Math.Min(HealAmount, remainingAllowed);
                    Owner.health.Heal(healValue, true);
                    _healedThisMap += healValue;
                }
            }
        }

        private void UpdateBonus()
        {
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                // The old block is detached before a new one is built, so only one block carrying
                // the current total is attached; for example, 3 stacks attach 0.45 physical
                // attack.
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            if (_stacks > 0 && Owner != null && Owner.stat != null)
            {
                _currentBonus = new Characters.Stat.Values(
                    new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.PhysicalAttackDamage, _stacks * AttackPerStack));
                AttachStatBonus(_currentBonus);
            }
        }

        private void RemoveBonus()
        {
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }
            // Stacks and timer are cleared even when no stat was attached, so OnUpdate stops
            // counting down.
            _stacks = 0;
            _buffTimer = 0f;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "BloodMist_Buff");
            }
        }

        protected override void OnUpdate()
        {
            // 버프 타이머 갱신
            if (_stacks > 0)
            {
                float deltaTime = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _buffTimer -= deltaTime;
                if (_buffTimer <= 0f)
                {
                    RemoveBonus();
                }
            }
        }
    }
}
