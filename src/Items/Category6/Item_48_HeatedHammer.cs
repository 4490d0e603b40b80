/*
 * Stuns a poisoned enemy after repeated basic-attack hits, with a cooldown for each target. Action
 * start and end events track whether a basic or jump attack is in progress. The onGaveDamage
 * handler counts a hit against a poisoned target when that flag is set or the damage motion is
 * Basic, keeping a count per target instance ID. The sixth counted hit resets the count, sets a
 * cooldown ending 10 seconds later and applies a Stun status from the owner. Both dictionaries are
 * cleared on equip, on unequip and on map load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Singletons;
using Characters;
using Characters.Actions;
using Characters.Gear;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Stat;
using CustomItems;
using GameResources;
using Services;

using CallaDex.Core;

namespace CallaDex.Items.Category6
{
    public static class Item_48_HeatedHammer
    {
        public const int Id = 48;

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "달궈진 망치";
            item.itemDescription = "중독 상태의 적에게 기본공격을 6회 적중시킬 때마다 대상에게 기절을 부여합니다.\n(동일 대상 쿨타임: 10초)";
            item.itemLore = "이거 토르비욘 아니냐?";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Inscription.Key.PoisonedMaw;
            item.prefabKeyword2 = Inscription.Key.Furnaceborn;

            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values();
            item.extraComponents = new Type[]
            {
                typeof(Item_48_Behavior)
            };
            return item;
        }

        public const string ItemName = "GalvoNix_48_HeatedHammer";
    }

    public class Item_48_Behavior : ItemBehaviorBase
    {
        private const int RequiredHits = 6;
        private const float TargetCooldown = 10f;

        /// <summary>
        /// Hits counted so far for each target instance ID; after any update the stored value is
        /// between 0 and 5.
        /// </summary>
        private readonly Dictionary<int, int> _hitCounts = new Dictionary<int, int>();
        /// <summary>
        /// Stores the time at which the target may be counted again, not the time of the last stun.
        /// </summary>
        private readonly Dictionary<int, float> _cooldowns = new Dictionary<int, float>();
        /// <summary>
        /// True from the start of a basic or jump attack until that attack ends or any other action
        /// starts.
        /// </summary>
        private bool _isCurrentActionBasicAttack = false;

        protected override void OnEquipped()
        {
            _hitCounts.Clear();
            _cooldowns.Clear();
            _isCurrentActionBasicAttack = false;
            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
                Owner.onEndAction += HandleEndAction;
                Owner.onGaveDamage += HandleOnGaveDamage;
            }

            if (Service.Instance?.levelManager != null)
            {
                Service.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapLoaded;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                Owner.onEndAction -= HandleEndAction;
                Owner.onGaveDamage -= HandleOnGaveDamage;
            }

            if (Service.Instance?.levelManager != null)
            {
                Service.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }

            _hitCounts.Clear();
            _cooldowns.Clear();
            _isCurrentActionBasicAttack = false;
        }

        private void HandleMapLoaded()
        {
            _hitCounts.Clear();
            _cooldowns.Clear();
        }

        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null) return;
            if (action.type == Characters.Actions.Action.Type.BasicAttack || action.type == Characters.Actions.Action.Type.JumpAttack)
            {
                _isCurrentActionBasicAttack = true;
            }
            else
            {
                // Starting any other action type clears the flag, so hits from a skill that starts
                // mid-attack are not counted through the flag.
                _isCurrentActionBasicAttack = false;
            }
        }

        private void HandleEndAction(Characters.Actions.Action action)
        {
            if (action == null) return;
            if (action.type == Characters.Actions.Action.Type.BasicAttack || action.type == Characters.Actions.Action.Type.JumpAttack)
            {
                // Only the end of a basic or jump attack clears the flag; the end of any other
                // action leaves it unchanged.
                _isCurrentActionBasicAttack = false;
            }
        }

        private void HandleOnGaveDamage(ITarget target, in Characters.Damage originalDamage, in Characters.Damage gaveDamage, double damageDealt)
        {
            // A hit counts when the flag is set or the damage motion type is Basic. It is ignored
            // only when both checks fail.
            if (!_isCurrentActionBasicAttack && gaveDamage.motionType != Characters.Damage.MotionType.Basic) return;
            if (target == null || target.character == null || target.character.status == null || !target.character.status.poisoned) return;

            int id = target.character.GetInstanceID();
            float time = UnityEngine.Time.time;

            if (_cooldowns.TryGetValue(id, out float cooldownEndTime))
            {
                // Hits during the cooldown are dropped and are not saved toward the next stun.
                if (time < cooldownEndTime) return;
            }

            // A target with no entry yet starts from the default value 0.
            _hitCounts.TryGetValue(id, out int hits);
            hits++;

            if (hits >= RequiredHits)
            {
                // Example: hits 1 to 5 are stored. The sixth hit at t=20 resets the count to 0,
                // blocks counting until t=30 and applies the stun.
                _hitCounts[id] = 0;
                _cooldowns[id] = time + TargetCooldown;
                target.character.status.Apply(Owner, new CharacterStatus.ApplyInfo(CharacterStatus.Kind.Stun));
            }
            else
            {
                _hitCounts[id] = hits;
            }
        }
    }
}
