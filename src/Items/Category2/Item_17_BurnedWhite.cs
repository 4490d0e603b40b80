/*
 * Stops the owner's hits from ever being critical and instead scales all outgoing damage by an
 * amount derived from final critical chance. Create builds the item reference with
 * Item_17_Behavior as an extra component. The behavior hooks outgoing damage on equip and
 * recomputes the amplification on every hit. It shows the amplification as a whole percent on a
 * HUD icon on equip and then every 0.5 seconds.
 */
using Characters.Gear.Synergy.Inscriptions;
using System;
using System.Collections.Generic;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_17_BurnedWhite
    {
        public const int Id = 17;
        public const string ItemName = "GalvoNix_17_BurnedWhite";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            // The guid comes from Guid.NewGuid, so every call to Create yields a different guid.
            CustomItems.CustomItemReference itemRef = new CustomItems.CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "하얗게 태워버렸군",
                itemDescription = "치명타가 발생하지 않습니다.\n대신 기본 및 아이템·각인으로 얻은 총 치명타 확률 1%당 모든 피해가 0.7% 증폭됩니다. (최대 70% 증폭)",
                itemLore = "거.대 해.바 일할시간이다",

                rarity = Rarity.Legendary,
                prefabKeyword1 = Inscription.Key.LoneSurvivor,
                prefabKeyword2 = Inscription.Key.Bonnie,
                obtainable = true,
                needUnlock = false,

                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,

                stats = new Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_17_Behavior) }
            };

            return itemRef;
        }
    }

    public class Item_17_Behavior : ItemBehaviorBase
    {
        private float _hudUpdateTimer = 0f;

        protected override void OnEquipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }

            UpdateHudDisplay();
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "BurnedWhite_Amp");
            }
        }

        protected override void OnUpdate()
        {
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
            _hudUpdateTimer += dt;

            if (_hudUpdateTimer >= 0.5f)
            {
                _hudUpdateTimer = 0f;
                UpdateHudDisplay();
            }
        }

        private double CalculateAmplification()
        {
            if (Owner == null || Owner.stat == null)
            {
                return 0.0;
            }

            double critChance = Owner.stat.GetFinal(Characters.Stat.Kind.CriticalChance);
            // Only critical chance above 1.0 counts, scaled by 0.7 and capped at 0.7. A final
            // value of 1.3 gives 0.3 × 0.7 = 0.21, anything at or below 1.0 gives 0, and the cap
            // is reached at 2.0.
            double extraCrit = Math.Max(0.0, critChance - 1.0);
            return Math.Min(0.7, extraCrit * 0.7);
        }

        private void UpdateHudDisplay()
        {
            if (Owner == null) return;
            // Converts to a whole percent for the icon, so 0.21 is shown as 21.
            int amp = (int)Math.Round(CalculateAmplification() * 100.0);
            var sprites = IconLoader.GetSprites(Item_17_BurnedWhite.Id);
            CustomBuffHud.ShowBuff(Owner, "BurnedWhite_Amp", sprites.miniIcon, 0f, amp);
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            // Clears the crit on this hit through each of these three fields before the
            // amplification is applied.
            damage.canCritical = false;
            damage.critical = false;
            damage.SetGuaranteedCritical(0, false);

            double amp = CalculateAmplification();
            if (amp > 0.0)
            {
                // With amp 0.21 a percentMultiplier of 1.0 becomes 1.21; a zero amp skips the
                // multiply entirely.
                damage.percentMultiplier *= (1.0 + amp);
            }

            return false;
        }
    }
}
