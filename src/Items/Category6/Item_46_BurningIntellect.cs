/*
 * Defines a common item that raises magic attack and makes hits on burning targets more likely to
 * be critical. Create builds the definition and names Item_46_Behavior as its extra component. On
 * equip, the behavior attaches a +0.15 magic attack bonus and detaches it on unequip. While
 * equipped, it adds 0.20 to the critical chance of each outgoing damage whose target's status
 * reports burning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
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
    public static class Item_46_BurningIntellect
    {
        public const int Id = 46;

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "타오르는 지성";
            item.itemDescription = "마법공격력이 15% 증가합니다.\n화상 상태의 적에게 가하는 모든 공격의 치명타 확률이 20% 증가합니다.";
            item.itemLore = "피증 고트 에깊";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = Inscription.Key.EnvelopedFire;
            item.prefabKeyword2 = Inscription.Key.EmbryoOfTheFlame;
            
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            // Flat stats stay empty because the behavior supplies the bonus when the item is
            // equipped.
            item.stats = new Characters.Stat.Values();
            item.extraComponents = new Type[]
            {
                typeof(Item_46_Behavior)
            };
            return item;
        }

        public const string ItemName = "GalvoNix_46_BurningIntellect";
    }

    public class Item_46_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Created once in Awake so the same instance can be detached later.
        /// </summary>
        private Values _passiveBonus;

        protected override void Awake()
        {
            base.Awake();
            // 마법공격력 +15%
            _passiveBonus = new Values(new Value(Category.PercentPoint, Kind.MagicAttackDamage, 0.15));
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveBonus);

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

            DetachStatBonus(_passiveBonus);
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            // Targets that have no character or no status are skipped.
            if (target != null && target.character != null && target.character.status != null && target.character.status.burning)
            {
                // The bonus is additive: a hit with 0.10 critical chance against a burning target
                // leaves with 0.30.
                damage.criticalChance += 0.20;
            }
            // Always false; only the ref damage is changed.
            return false;
        }
    }
}
