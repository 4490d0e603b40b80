/*
 * Defines an item whose damage hook, added on equip and removed on unequip, counts how many of
 * five states the hit target has: burning, poisoned, wounded, frozen and stunned. When at least
 * two are present, the hook amplifies that hit by 15% per state.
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
    /// 검흔 [잔상] - Rarity 3 - Category F
    /// </summary>
    public static class Item_53_SwordMarkAfterimage
    {
        public const int Id = 53;
        public const string ItemName = "GalvoNix_53_SwordMarkAfterimage";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            var reference = new CustomItemReference();
            reference.name = ItemName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "검흔 [잔상]";
            reference.itemDescription = "적에게 2종류 이상의 상태이상이 동시에 걸려 있을 때, 걸린 상태이상 종류 1개당 해당 적에게 입히는 모든 피해가 15% 증폭됩니다.\n(최대 5종, 75% 증폭)";
            reference.itemLore = "이 순간이 다하도록 베어내리라";
            reference.rarity = Rarity.Legendary;
            reference.prefabKeyword1 = Inscription.Key.skill_poison_increase;
            reference.prefabKeyword2 = Inscription.Key.skill_bleed_enhanced;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            // The stat block stays empty; the whole effect comes from the damage hook.
            reference.extraComponents = new Type[] { typeof(Item_53_Behavior) };

            return reference;
        }
    }

    public class Item_53_Behavior : ItemBehaviorBase
    {
        protected override void OnEquipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (target != null && target.character != null && target.character.status != null)
            {
                CharacterStatus status = target.character.status;
                int condCount = 0;
                if (status.burning) condCount++;
                if (status.poisoned) condCount++;
                if (status.wounded) condCount++;
                if (status.freezed) condCount++;
                if (status.stuned) condCount++;

                // Example: a target that is burning and poisoned gives 0.30, so the multiplier
                // becomes ×1.30, and all five states give 0.75, or ×1.75. A single state gives
                // nothing. Five flags at 0.15 each reach exactly the 0.75 cap, so the Min only
                // comes into play in that case.
                if (condCount >= 2)
                {
                    double bonus = Math.Min(0.75, condCount * 0.15);
                    // The hook multiplies rather than assigns, so the bonus compounds with any
                    // multiplier already on the damage.
                    damage.percentMultiplier *= (1.0 + bonus);
                }
            }
            // Returns false on every path; the effect is carried only through the ref damage.
            return false;
        }
    }
}
