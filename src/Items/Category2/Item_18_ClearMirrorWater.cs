/*
 * Adds 55 percent points of critical damage while equipped and cuts the damage multiplier of
 * non-critical hits to 70%. Create builds the item reference with Item_18_Behavior attached. Awake
 * builds the stat bundle once. OnEquipped attaches it, hooks outgoing damage and shows an icon,
 * and OnUnequipped undoes those steps.
 */
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using System;
using System.Collections.Generic;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_18_ClearMirrorWater
    {
        public const int Id = 18;
        public const string ItemName = "GalvoNix_18_ClearMirrorWater";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            // The guid comes from Guid.NewGuid, so every call to Create yields a different guid.
            CustomItems.CustomItemReference itemRef = new CustomItems.CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "명경지수",
                itemDescription = "치명타 데미지가 55% 증가합니다.\n대신 치명타가 발생하지 않은 공격의 최종 데미지가 30% 감소합니다.",
                itemLore = "명실상부 호흡 고트 에깊",

                rarity = Rarity.Unique,
                prefabKeyword1 = Inscription.Key.BigGun,
                prefabKeyword2 = Inscription.Key.Myth,
                obtainable = true,
                needUnlock = false,

                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,

                stats = new Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_18_Behavior) }
            };

            return itemRef;
        }
    }

    public class Item_18_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Built once in Awake so OnEquipped and OnUnequipped attach and detach the same instance.
        /// </summary>
        private Characters.Stat.Values _critDamageBonus;

        protected override void Awake()
        {
            base.Awake();

            _critDamageBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
            {
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.CriticalDamage, 0.55)
            });
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_critDamageBonus);

            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                var sprites = IconLoader.GetSprites(Item_18_ClearMirrorWater.Id);
                // The icon is shown on equip and hidden only in OnUnequipped; no hit changes it.
                CustomBuffHud.ShowBuff(Owner, "ClearMirrorWater_Active", sprites.miniIcon, 0f);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "ClearMirrorWater_Active");
            }

            DetachStatBonus(_critDamageBonus);
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            // Resolves the crit roll inside the handler so the penalty below can depend on it,
            // then passes the rolled result to SetGuaranteedCritical.
            damage.Evaluate(false);
            damage.SetGuaranteedCritical(0, damage.critical);

            if (!damage.critical)
            {
                // A non-critical hit with multiplier 1.0 ends at 0.70; critical hits keep their
                // multiplier and gain only from the stat bonus.
                damage.percentMultiplier *= 0.70;
            }

            return false;
        }
    }
}
