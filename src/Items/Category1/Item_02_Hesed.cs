/*
 * Adds 15% physical and magic attack damage while equipped, plus a further 25% to both whenever
 * their final values are within 1.0 of each other. An icon is shown while that extra bonus is
 * active. Awake builds both stat bundles. OnEquipped attaches the base bundle and checks once, and
 * OnUpdate re-checks every frame. OnUnequipped detaches the extra bundle if it is attached, then
 * the base bundle, and hides the icon.
 */
using Characters;
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public static class Item_02_Hesed
    {
        public const int Id = 2;
        public const string ItemName = "GalvoNix_02_Hesed";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            // The guid comes from Guid.NewGuid, so every call to Create yields a different guid.
            CustomItems.CustomItemReference itemRef = new CustomItems.CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "헤세드",
                itemDescription = "물리공격력과 마법공격력이 각각 15% 증가합니다.\n두 공격력 수치의 차이가 100% 이하일 경우 물리공격력과 마법공격력이 추가로 25% 증가합니다.",
                itemLore = "모든것은 균형을 이룬다",

                rarity = Rarity.Common,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.LoneSurvivor,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Bonnie,
                obtainable = true,
                needUnlock = false,

                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,

                stats = new Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_02_Behavior) }
            };

            return itemRef;
        }
    }

    public class Item_02_Behavior : ItemBehaviorBase
    {
        private Characters.Stat.Values _baseBonus;
        private Characters.Stat.Values _extraBonus;
        /// <summary>
        /// Mirrors whether _extraBonus is attached, so it is added or removed only when the balance
        /// state changes.
        /// </summary>
        private bool _extraBonusAttached;
        /// <summary>
        /// Re-entrancy guard: a call that begins while a check is already running returns at once.
        /// </summary>
        private bool _isChecking;

        protected override void Awake()
        {
            base.Awake();

            _baseBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
            {
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.PhysicalAttackDamage, 0.15),
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MagicAttackDamage, 0.15)
            });

            _extraBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
            {
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.PhysicalAttackDamage, 0.25),
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MagicAttackDamage, 0.25)
            });
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_baseBonus);
            CheckBalanceCondition();
        }

        protected override void OnUnequipped()
        {
            if (_extraBonusAttached)
            {
                DetachStatBonus(_extraBonus);
                _extraBonusAttached = false;
            }

            DetachStatBonus(_baseBonus);

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Hesed_Balance");
            }
        }

        protected override void OnUpdate()
        {
            CheckBalanceCondition();
        }

        private void CheckBalanceCondition()
        {
            // A missing owner or stat object skips the check and leaves the extra bonus in
            // whatever state it had.
            if (_isChecking || Owner == null || Owner.stat == null) return;
            _isChecking = true;

            try
            {
                double phys = Owner.stat.GetFinal(Characters.Stat.Kind.PhysicalAttackDamage);
                double magic = Owner.stat.GetFinal(Characters.Stat.Kind.MagicAttackDamage);
                // Example: final values 2.4 and 1.6 differ by 0.8, so the bonus applies; 3.0 and
                // 1.5 differ by 1.5, so it is removed or withheld.
                bool balanced = Math.Abs(phys - magic) <= 1.0;

                if (balanced && !_extraBonusAttached)
                {
                    // Attaching and detaching happen only on a state change, so the same bundle is
                    // never attached twice.
                    _extraBonusAttached = true;
                    AttachStatBonus(_extraBonus);
                    var sprites = IconLoader.GetSprites(Item_02_Hesed.Id);
                    CustomBuffHud.ShowBuff(Owner, "Hesed_Balance", sprites.miniIcon, 0f);
                }
                else if (!balanced && _extraBonusAttached)
                {
                    _extraBonusAttached = false;
                    DetachStatBonus(_extraBonus);
                    CustomBuffHud.HideBuff(Owner, "Hesed_Balance");
                }
            }
            finally
            {
                // Runs even if a stat call throws, so a failure cannot leave the guard set and
                // block every later check.
                _isChecking = false;
            }
        }
    }
}
