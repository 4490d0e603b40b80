/*
 * Raises bleed damage against targets that have lost health. Create builds the item definition
 * with Item_49_Behavior as its extra component, and the behavior hooks the owner's onGiveDamage
 * while equipped. For damage whose key matches CharacterStatus.AttackKeyBleed, ignoring case, it
 * measures how much of the target's health is missing. It then multiplies percentMultiplier by 1
 * plus 0.15 for each full 20% missing, with the extra amount capped at 0.60.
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
    public static class Item_49_WholeBloodFlask
    {
        public const int Id = 49;

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "전혈 플라스크";
            item.itemDescription = "출혈이 발생할 때 대상의 잃은 체력 20%당 출혈 데미지가 15% 증폭됩니다.\n(최대 60% 증폭)";
            item.itemLore = "혈귀를 다시 위대하게 해줘";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Inscription.Key.RedSea;
            item.prefabKeyword2 = Inscription.Key.Bloodlust;

            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Characters.Stat.Values();
            item.extraComponents = new Type[]
            {
                typeof(Item_49_Behavior)
            };
            return item;
        }

        public const string ItemName = "GalvoNix_49_WholeBloodFlask";
    }

    public class Item_49_Behavior : ItemBehaviorBase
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

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (string.Equals(damage.key, CharacterStatus.AttackKeyBleed, StringComparison.OrdinalIgnoreCase))
            {
                // Maximum health must be positive because it is the divisor below.
                if (target != null && target.character != null && target.character.health != null && target.character.health.maximumHealth > 0)
                {
                    double maxHealth = target.character.health.maximumHealth;
                    double currentHealth = target.character.health.currentHealth;
                    // Clamped at 0 so that current health above maximum cannot produce a negative
                    // bonus.
                    double missingPercent = Math.Max(0, 1.0 - (currentHealth / maxHealth));
                    
                    // 잃은 체력 20% 단위로 내림 계산 (최대 60%); rounded first so that exactly 20%
                    // missing gives a whole step despite floating-point error.
                    int multiplierCount = (int)Math.Round(missingPercent / 0.20, 9);
                    // Example: 50 of 100 health left gives a missing fraction of 0.5, which is 2
                    // full steps and 0.30, so damage is multiplied by 1.30. With 10 left, 4 steps
                    // reach the 0.60 cap. With 0 left, 5 steps give 0.75, which is capped to 0.60.
                    double extraAmp = Math.Min(0.60, multiplierCount * 0.15);
                    
                    // With less than 20% missing, the step count is 0 and the damage is left
                    // unchanged.
                    if (extraAmp > 0)
                    {
                        damage.percentMultiplier *= (1.0 + extraAmp);
                    }
                }
            }
            return false;
        }
    }
}
