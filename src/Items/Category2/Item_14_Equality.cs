/*
 * Adds 0.25 critical chance to hits on targets at least 4 units away, measured in the x-y plane
 * when the damage is prepared. One pre-damage hook and a permanent HUD icon are added on equip and
 * removed on unequip.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_14_Equality
    {
        public const int Id = 14;
        public const string ItemName = "GalvoNix_14_Equality";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            // A fresh GUID on each Create call; ItemName is the constant identifier.
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "평등";
            item.itemDescription = "일정 거리 이상 떨어진 적을 공격할 때 치명타 확률이 25% 증가합니다.";
            item.itemLore = "그 삶에 마침표를!";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)7;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)19;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values(new Characters.Stat.Value[0]);
            item.extraComponents = new Type[] { typeof(Item_14_Behavior) };
            return item;
        }
    }

    public class Item_14_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Inclusive lower bound equal to the close-range threshold, so a target exactly 4 units
        /// away gets both bonuses.
        /// </summary>
        public const float RangedDistanceThreshold = 4f;

        protected override void OnEquipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                var sprites = IconLoader.GetSprites(Item_14_Equality.Id);
                // Shown for the whole time the item is equipped, not only while a target is far
                // away.
                CustomBuffHud.ShowBuff(Owner, "Equality_Active", sprites.miniIcon, 0f, 0);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "Equality_Active");
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (target != null && Owner != null)
            {
                float dist = Vector2.Distance(Owner.transform.position, target.transform.position);
                if (dist >= RangedDistanceThreshold)
                {
                    // Added to the damage's own chance: 0.25 on top of the base, plus 0.30 more if
                    // the hit also comes from behind with the back-attack item.
                    damage.criticalChance += 0.25;
                }
            }
            return false;
        }
    }
}
