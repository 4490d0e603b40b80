/*
 * Multiplies outgoing damage by 1.18 when the target is within 4 units of the owner. The behavior
 * registers one pre-damage hook and shows a permanent HUD icon for as long as the item is
 * equipped; unequipping removes both.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_13_CloseCombatTactics
    {
        public const int Id = 13;
        public const string ItemName = "GalvoNix_13_CloseCombatTactics";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "근접 전술 교본";
            item.itemDescription = "자신과 근접한 거리 내의 적에게 입히는 모든 데미지가 18% 증폭됩니다.";
            item.itemLore = "근접 전술 교본이지만 왜 총이 그려져 있는진 모른다";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)22;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)5;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values(new Characters.Stat.Value[0]);
            item.extraComponents = new Type[] { typeof(Item_13_Behavior) };
            return item;
        }
    }

    public class Item_13_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Inclusive upper bound with the same value as the ranged item's lower bound, so at
        /// exactly 4 units both effects apply.
        /// </summary>
        public const float CloseRangeThreshold = 4f;

        protected override void OnEquipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                var sprites = IconLoader.GetSprites(Item_13_CloseCombatTactics.Id);
                // Duration 0 and no countdown: the icon stays until unequip, whether or not an
                // enemy is near.
                CustomBuffHud.ShowBuff(Owner, "CloseCombat_Active", sprites.miniIcon, 0f, 0);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "CloseCombat_Active");
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (target != null && Owner != null)
            {
                // The conversion to Vector2 drops z, so only the x-y plane distance counts.
                float dist = Vector2.Distance(Owner.transform.position, target.transform.position);
                if (dist <= CloseRangeThreshold)
                {
                    // Multiplicative with other factors on percentMultiplier: a multiplier of 1
                    // becomes 1.18, or 1.5104 when the shield item's 1.28 also applies.
                    damage.percentMultiplier *= 1.18;
                }
            }
            return false;
        }
    }
}
