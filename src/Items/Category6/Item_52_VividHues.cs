/*
 * Defines an item that reacts when its owner re-applies poison to a target that is already
 * poisoned. The handler listens to the owner's status onRefreshPoison event. It adds 1.5 seconds
 * to the target's remaining poison, at most three times per target per map. On every qualifying
 * refresh it grants or renews a four-second bonus of +25% basic attack speed, with a HUD icon.
 * OnUpdate counts the bonus down and removes both the bonus and the icon at zero, while
 * unequipping removes them at once and clears the per-target counts.
 */
using System;
using System.Collections.Generic;
using Characters;
using GameResources;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category6
{
    /// <summary>
    /// 강렬한 색채 - Rarity 2 - Category F
    /// </summary>
    public static class Item_52_VividHues
    {
        public const int Id = 52;
        public const string ItemName = "GalvoNix_52_VividHues";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            var reference = new CustomItemReference();
            reference.name = ItemName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "강렬한 색채";
            reference.itemDescription = "이미 중독된 적에게 중독을 다시 부여하면 4초간 공격속도가 25% 증가하고, 대상의 중독 지속시간이 1.5초 연장됩니다. (대상당 최대 3회 연장)";
            reference.itemLore = "Impasto";
            reference.rarity = Rarity.Unique;
            reference.prefabKeyword1 = Inscription.Key.skill_poison_increase;
            reference.prefabKeyword2 = Inscription.Key.skill_burn_enhance;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            reference.extraComponents = new Type[] { typeof(Item_52_Behavior) };

            return reference;
        }
    }

    public class Item_52_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Maps a target Character's instance ID to the extensions it has received; cleared on
        /// equip, unequip and map load.
        /// </summary>
        private readonly Dictionary<int, int> _extensionCounts = new Dictionary<int, int>();
        private const float BuffDuration = 4f;
        private const int MaxExtensionsPerTarget = 3;
        private const float ExtensionTime = 1.5f;

        // 공격속도 +25% 보너스
        private Characters.Stat.Values _attackSpeedBonus;
        /// <summary>
        /// Seconds left on the attack speed bonus; it only counts down while _bonusAttached is
        /// true.
        /// </summary>
        private float _buffTimer = 0f;
        /// <summary>
        /// Prevents the same bonus from being attached twice when refreshes arrive while it is
        /// already active.
        /// </summary>
        private bool _bonusAttached = false;

        protected override void Awake()
        {
            base.Awake();
            // Built once here so the same Values instance is both attached and later detached.
            _attackSpeedBonus = new Characters.Stat.Values(
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.BasicAttackSpeed, 0.25));
        }

        protected override void OnEquipped()
        {
            _extensionCounts.Clear();
            if (Owner != null && Owner.status != null)
            {
                Owner.status.onRefreshPoison += HandleRefreshPoison;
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
                Owner.status.onRefreshPoison -= HandleRefreshPoison;
            }

            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }

            RemoveAttackSpeedBuff();
            _extensionCounts.Clear();
        }

        private void HandleMapLoaded()
        {
            _extensionCounts.Clear();
        }

        private void HandleRefreshPoison(Characters.Character attacker, Characters.Character target)
        {
            // Ignores refreshes by anyone other than the owner and refreshes aimed at the owner,
            // and requires an existing poison state to extend.
            if (attacker != Owner || target == null || target == Owner || target.status == null || target.status.poison == null) return;

            int targetId = target.GetInstanceID();
            int currentCount = 0;
            _extensionCounts.TryGetValue(targetId, out currentCount);

            // Example: the fourth refresh on one target finds a count of 3 and adds no time, yet
            // still renews the attack speed bonus below; extensions per target top out at 4.5
            // seconds.
            if (currentCount < MaxExtensionsPerTarget)
            {
                _extensionCounts[targetId] = currentCount + 1;
                // 대상의 남는 중독 시간 연장
                target.status.poison.remainTime += ExtensionTime;
            }

            // 본인 공격속도 버프 적용 (4초 지속)
            ApplyAttackSpeedBuff();
        }

        private void ApplyAttackSpeedBuff()
        {
            // Each refresh resets the countdown to 4 seconds rather than adding to it.
            _buffTimer = BuffDuration;
            if (!_bonusAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_attackSpeedBonus);
                _bonusAttached = true;
            }

            var sprites = IconLoader.GetSprites(Item_52_VividHues.Id);
            // The icon is shown again with the full duration on each refresh, matching the timer
            // reset.
            CustomBuffHud.ShowBuff(Owner, "VividHues_Buff", sprites.miniIcon, BuffDuration, 0);
        }

        private void RemoveAttackSpeedBuff()
        {
            _buffTimer = 0f;
            if (_bonusAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_attackSpeedBonus);
                _bonusAttached = false;
            }

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "VividHues_Buff");
            }
        }

        protected override void OnUpdate()
        {
            if (_bonusAttached)
            {
                // Uses the global chronometer's delta when one exists, so the countdown follows
                // that clock; Unity's frame delta is the fallback.
                float deltaTime = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _buffTimer -= deltaTime;
                if (_buffTimer <= 0f)
                {
                    RemoveAttackSpeedBuff();
                }
            }
        }
    }
}
