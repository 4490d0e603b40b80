/*
 * Lets a frozen enemy take one more hit before its freeze breaks, at most once per target every 8
 * seconds. Two paths call TryAddFreezeHitStack, which adds one remaining-hit stack to the target's
 * freeze: the owner's status onApplyFreeze event, and an outgoing hit on a target that is already
 * frozen. A dictionary keyed by target instance ID stores when a stack was last added. It is
 * cleared on equip, on unequip and on every map load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Singletons;
using Characters;
using Characters.Gear;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Stat;
using CustomItems;
using GameResources;
using Services;

using CallaDex.Core;

namespace CallaDex.Items.Category6
{
    public static class Item_47_MidwinterNightsNightmare
    {
        public const int Id = 47;

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "한겨울 밤의 악몽";
            item.itemDescription = "빙결 상태의 적을 공격할 때 빙결이 즉시 해제되지 않고 1회 더 유지됩니다.\n(동일 대상 쿨타임: 8초)";
            item.itemLore = "침잠 유지 고트 에깊";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = Inscription.Key.DeepNightMark;
            item.prefabKeyword2 = Inscription.Key.ToolsOfFire;

            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values();
            item.extraComponents = new Type[]
            {
                typeof(Item_47_Behavior)
            };
            return item;
        }

        public const string ItemName = "GalvoNix_47_MidwinterNightsNightmare";
    }

    public class Item_47_Behavior : ItemBehaviorBase
    {
        private const float TargetCooldown = 8f;

        /// <summary>
        /// Maps a target's GetInstanceID to the Time.time when a stack was last added. Entries are
        /// only ever removed by clearing the whole table.
        /// </summary>
        private readonly Dictionary<int, float> _cooldowns = new Dictionary<int, float>();

        protected override void OnEquipped()
        {
            _cooldowns.Clear();
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                if (Owner.status != null)
                {
                    Owner.status.onApplyFreeze += HandleOnApplyFreeze;
                }
            }

            if (Service.Instance?.levelManager != null)
            {
                // Clearing on each map keeps instance IDs from earlier maps out of the cooldown
                // table.
                Service.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapLoaded;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                if (Owner.status != null)
                {
                    Owner.status.onApplyFreeze -= HandleOnApplyFreeze;
                }
            }

            if (Service.Instance?.levelManager != null)
            {
                Service.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }
            _cooldowns.Clear();
        }

        private void HandleMapLoaded()
        {
            _cooldowns.Clear();
        }

        private void HandleOnApplyFreeze(Character attacker, Character target)
        {
            if (target == null || target.status == null || target.status.freeze == null) return;
            // Uses the same per-target cooldown as the damage path, so a freeze being applied and
            // a hit right after it cannot both add a stack within 8 seconds.
            TryAddFreezeHitStack(target);
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            // Only hits on targets whose status reports freezed are counted.
            if (target != null && target.character != null && target.character.status != null && target.character.status.freezed)
            {
                TryAddFreezeHitStack(target.character);
            }
            return false;
        }

        private void TryAddFreezeHitStack(Character target)
        {
            int id = target.GetInstanceID();
            float time = UnityEngine.Time.time;

            // Example: a stack is added at t=10. A hit at t=15 is within 8 seconds and returns. A
            // hit at t=18.5 passes and adds another stack.
            if (_cooldowns.TryGetValue(id, out float lastTime) && (time - lastTime) < TargetCooldown)
            {
                return;
            }

            // The timestamp is written before the freeze check below, so the cooldown starts even
            // when the target has no freeze object.
            _cooldowns[id] = time;

            if (target.status != null && target.status.freeze != null)
            {
                target.status.freeze.AddRemainHitStack(1);
            }
        }
    }
}
