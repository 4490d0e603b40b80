/*
 * Stacks a skill cooldown speed bonus each time the owner burns another character, and drops every
 * stack when the timer runs out. Both the burn-apply and burn-refresh events on the owner's status
 * go to HandleBurnApplied. That handler adds a stack up to a cap of 5, resets one shared 5-second
 * timer and rebuilds the stat bonus. OnUpdate counts the timer down while any stacks exist and
 * calls RemoveBonus at zero, which detaches the bonus, zeroes the stacks and timer and hides the
 * HUD entry.
 */
using System;
using UnityEngine;
using Singletons;
using Characters;
using Characters.Gear;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Stat;
using CustomItems;
using GameResources;

using CallaDex.Core;

namespace CallaDex.Items.Category6
{
    public static class Item_50_MillenniumHearth
    {
        public const int Id = 50;

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "만년 화롯불";
            item.itemDescription = "적에게 화상을 부여할 때마다 5초간 스킬 쿨다운 속도가 15% 증가합니다.\n(최대 75% 증가)";
            item.itemLore = "불꽃을 대려간다";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Inscription.Key.EnvelopedFire;
            item.prefabKeyword2 = Inscription.Key.BloodMark;

            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values();
            item.extraComponents = new Type[]
            {
                typeof(Item_50_Behavior)
            };
            return item;
        }

        public const string ItemName = "GalvoNix_50_MillenniumHearth";
    }

    public class Item_50_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 5f;
        private const int MaxStacks = 5;
        private const double CooldownPerStack = 0.15;

        /// <summary>
        /// Holds the Values instance that is currently attached, or null. It is replaced rather
        /// than edited, so a detach always uses the same instance that was attached.
        /// </summary>
        private Values _currentBonus;
        private int _stacks;
        private float _timer;

        protected override void OnEquipped()
        {
            _stacks = 0;
            _timer = 0f;
            if (Owner != null && Owner.status != null)
            {
                Owner.status.onApplyBurn += HandleBurnApplied;
                // Refreshing an existing burn counts the same as applying a new one.
                Owner.status.onRefreshBurn += HandleBurnApplied;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null && Owner.status != null)
            {
                Owner.status.onApplyBurn -= HandleBurnApplied;
                Owner.status.onRefreshBurn -= HandleBurnApplied;
            }
            RemoveBonus();
        }

        private void HandleBurnApplied(Character attacker, Character target)
        {
            // Burns applied by other characters, or applied to the owner itself, add nothing.
            if (attacker != Owner || target == null || target == Owner) return;
            
            _stacks = Math.Min(MaxStacks, _stacks + 1);
            // One timer covers all stacks: each new burn restarts it, and when it runs out every
            // stack is lost at once rather than one at a time.
            _timer = BuffDuration;
            UpdateBonus();

            var sprite = IconLoader.GetSprites(Item_50_MillenniumHearth.Id).miniIcon;
            CustomBuffHud.ShowBuff(Owner, "MillenniumHearth_Buff", sprite, BuffDuration, _stacks);
        }

        private void UpdateBonus()
        {
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                // The old bonus is detached before the new one is attached, so the two never add
                // together.
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            if (_stacks > 0 && Owner != null && Owner.stat != null)
            {
                // Example: 3 stacks give a SkillCooldownSpeed value of 0.45; at the 5-stack cap
                // the value is 0.75.
                _currentBonus = new Values(new Value(Category.PercentPoint, Kind.SkillCooldownSpeed, _stacks * CooldownPerStack));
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
            _stacks = 0;
            _timer = 0f;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "MillenniumHearth_Buff");
            }
        }

        protected override void OnUpdate()
        {
            if (_stacks > 0)
            {
                // Uses the global chronometer's delta when one exists and falls back to Unity's
                // frame delta.
                float deltaTime = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _timer -= deltaTime;
                if (_timer <= 0f)
                {
                    RemoveBonus();
                }
            }
        }
    }
}
