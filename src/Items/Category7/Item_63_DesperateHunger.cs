/*
 * Makes each skill use cost health in exchange for stronger skill damage for a short time. When a
 * skill starts, the owner loses 3% of current health, rounded down with a minimum of 1, through
 * SafeHealthHelper.TakeHealth, and a 3-second window opens. While the window is open,
 * HandleOnGiveDamage multiplies skill-motion damage by 1.30. Create builds the item definition and
 * names Item_63_Behavior as its extra component.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using Characters;
using Characters.Actions;
using Characters.Gear;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Gear.Weapons;
using Characters.Gear.Weapons.Gauges;
using Characters.Operations;
using Characters.Stat;
using Characters.Player;
using CustomItems;
using GameResources;
using Singletons;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category7
{
    public static class Item_63_DesperateHunger
    {
        public const int Id = 63;
        public const string ItemName = "GalvoNix_63_DesperateHunger";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();
            item.name = ItemName;
            // Each call generates a new GUID.
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "절박한 허기";
            item.itemDescription = "스킬을 사용할 때마다 현재 체력의 3%(최소 1, 이 효과로 사망하지 않음)를 소모하는 대신, 해당 스킬의 데미지가 30% 증폭됩니다.";
            item.itemLore = "절대 만족할 수 없다. 내 욕망이 아님에도, 내 것이라 착각하고 있기 때문에.\n이건 당신으로 인한, 당신으로부터 터져 나오는 욕망";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = Inscription.Key.BloodMark;
            item.prefabKeyword2 = Inscription.Key.InnerMark;

            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values();
            item.extraComponents = new System.Type[]
            {
                typeof(Item_63_Behavior)
            };
            return item;
        }
    }

    public class Item_63_Behavior : ItemBehaviorBase
    {
        private const double HealthCostPercent = 0.03;
        private const double DamageAmp = 1.30;
        private const float AmplifiedWindow = 3.0f;

        /// <summary>
        /// Set on every skill start. The damage check only tests it for null, so any skill-motion
        /// hit inside the window is amplified.
        /// </summary>
        private Characters.Actions.Action _amplifiedSkillAction;
        private float _ampExpire;

        protected override void OnEquipped()
        {
            _amplifiedSkillAction = null;
            _ampExpire = 0f;
            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "DesperateHunger_Amp");
            }
            _amplifiedSkillAction = null;
        }

        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null || action.type != Characters.Actions.Action.Type.Skill) return;
            // A dead owner pays nothing and opens no window.
            if (Owner == null || Owner.health == null || Owner.health.dead) return;

            double currentHealth = Owner.health.currentHealth;
            // Example: 250 health gives floor(7.5) = 7. 20 health gives floor(0.6) = 0, which is
            // raised to the minimum of 1.
            double cost = Math.Max(1.0, Math.Floor(currentHealth * HealthCostPercent));

            SafeHealthHelper.TakeHealth(Owner, cost, true);

            _amplifiedSkillAction = action;
            // Based on Time.time, so a new skill start restarts the window at 3 seconds from now
            // instead of adding to it.
            _ampExpire = UnityEngine.Time.time + AmplifiedWindow;

            var sprite = IconLoader.GetSprites(Item_63_DesperateHunger.Id).miniIcon;
            CustomBuffHud.ShowBuff(Owner, "DesperateHunger_Amp", sprite, AmplifiedWindow, 0);
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            // Example: inside the window, a skill hit with percentMultiplier 1.0 leaves with 1.3.
            // A basic attack, or a skill hit after _ampExpire, is not changed.
            if (damage.motionType == Characters.Damage.MotionType.Skill && _amplifiedSkillAction != null && UnityEngine.Time.time <= _ampExpire)
            {
                damage.percentMultiplier *= DamageAmp;
            }
            // Always returns false; the only effect is the change made to damage through the ref
            // parameter.
            return false;
        }
    }
}
