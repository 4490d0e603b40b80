/*
 * Raises critical damage against wounded targets in steps. Every full 10 percent of health the
 * target has lost adds 0.08 to that hit's critical damage multiplier, up to 9 steps. The behavior
 * adds one pre-damage hook and a permanent HUD icon on equip, and removes both on unequip.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_15_GatheringRancor
    {
        public const int Id = 15;
        public const string ItemName = "GalvoNix_15_GatheringRancor";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "맺혀가는 응어리";
            item.itemDescription = "적의 잃은 체력 10%당 해당 적에게 가하는 치명타 데미지가 8% 증가합니다.\n(최대 72% 증가)";
            item.itemLore = "삼켜지기 전에… 베겠다";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)10;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)11;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values(new Characters.Stat.Value[0]);
            item.extraComponents = new Type[] { typeof(Item_15_Behavior) };
            return item;
        }
    }

    public class Item_15_Behavior : ItemBehaviorBase
    {
        protected override void OnEquipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                var sprites = IconLoader.GetSprites(Item_15_GatheringRancor.Id);
                CustomBuffHud.ShowBuff(Owner, "GatheringRancor_Active", sprites.miniIcon, 0f, 0);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "GatheringRancor_Active");
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (target != null && target.character != null && target.character.health != null)
            {
                double percent = target.character.health.percent;
                // Max turns health above full into zero loss. Example: 35% health leaves 0.65
                // lost, 0.65 / 0.10 ≈ 6.5, truncated to 6 steps, for a bonus of 0.48. The quotient
                // is rounded to 9 places first, so that 20% lost gives 2 steps, not 1.99999....
                int step = (int)Math.Round(Math.Max(0.0, 1.0 - percent) / 0.10, 9);
                // A target at 0% gives 10 steps; the cap holds it at 9, so the bonus never exceeds
                // 0.72.
                if (step > 9) step = 9;

                double bonus = step * 0.08;
                // Targets above 90% health get step 0 and the damage is left unchanged.
                if (bonus > 0)
                {
                    // Added to the multiplier, not multiplied into it.
                    damage.criticalDamageMultiplier += bonus;
                }
            }
            return false;
        }
    }
}
