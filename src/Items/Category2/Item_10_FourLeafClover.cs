/*
 * Defines a common item that forces a critical hit after four non-critical hits in a row. The
 * static factory builds the item record and names the behavior type to attach, and the behavior
 * hooks two owner events. The pre-damage hook only reads the pending-crit flag. The post-damage
 * hook does all the counting: it consumes the flag, resets the count on natural crits and arms the
 * flag on the fourth miss. It also updates two HUD entries that it keeps mutually exclusive.
 */
using System;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public static class Item_10_FourLeafClover
    {
        public const int Id = 10;
        public const string ItemName = "GalvoNix_10_FourLeafClover";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            // A fresh GUID on every Create call, so only ItemName stays constant between calls.
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "네잎클로버";
            item.itemDescription = "치명타가 발생하지 않은 공격을 4회 할 때마다 다음 공격이 반드시 치명타로 적중합니다.";
            item.itemLore = "나폴레옹 이야기가 유명하다 진짜인진 모른다";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)19;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)11;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            // Empty stat list: the effect lives entirely in the behavior component listed next.
            item.stats = new Characters.Stat.Values(new Characters.Stat.Value[0]);
            item.extraComponents = new Type[] { typeof(Item_10_Behavior) };
            return item;
        }
    }

    public class Item_10_Behavior : ItemBehaviorBase
    {
        private const int RequiredNonCritHits = 4;
        /// <summary>
        /// Counts consecutive non-critical damage events; each damage event advances it, not each
        /// button press.
        /// </summary>
        private int _nonCritCount = 0;
        private bool _guaranteedNextCrit = false;

        protected override void OnEquipped()
        {
            // Clears any leftover streak and icons before hooking the events.
            ResetState();
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                Owner.onGaveDamage += HandleOnGaveDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                Owner.onGaveDamage -= HandleOnGaveDamage;
                CustomBuffHud.HideBuff(Owner, "FourLeafClover_Stack");
                CustomBuffHud.HideBuff(Owner, "FourLeafClover_Crit");
            }
            ResetState();
        }

        private void ResetState()
        {
            _nonCritCount = 0;
            _guaranteedNextCrit = false;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "FourLeafClover_Stack");
                CustomBuffHud.HideBuff(Owner, "FourLeafClover_Crit");
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (_guaranteedNextCrit)
            {
                damage.SetGuaranteedCritical(0, true);
                damage.critical = true;
            }
            return false;
        }

        private void HandleOnGaveDamage(Characters.ITarget target, in Characters.Damage originalDamage, in Characters.Damage gaveDamage, double damageDealt)
        {
            var sprites = IconLoader.GetSprites(Item_10_FourLeafClover.Id);
            // The armed hit is consumed here whatever its result, and it does not count toward the
            // next streak.
            if (_guaranteedNextCrit)
            {
                _guaranteedNextCrit = false;
                _nonCritCount = 0;
                CustomBuffHud.HideBuff(Owner, "FourLeafClover_Crit");
                return;
            }

            if (gaveDamage.critical)
            {
                // A natural crit breaks the streak and hides the stack icon.
                _nonCritCount = 0;
                CustomBuffHud.HideBuff(Owner, "FourLeafClover_Stack");
            }
            else
            {
                // Trace: three plain hits show stacks 1, 2 and 3. The fourth reaches
                // RequiredNonCritHits, resets the count and swaps the stack icon for the crit
                // icon. The next damage event is then forced critical.
                _nonCritCount++;
                if (_nonCritCount >= RequiredNonCritHits)
                {
                    _guaranteedNextCrit = true;
                    _nonCritCount = 0;
                    CustomBuffHud.HideBuff(Owner, "FourLeafClover_Stack");
                    CustomBuffHud.ShowBuff(Owner, "FourLeafClover_Crit", sprites.miniIcon, 0f, 0);
                }
                else
                {
                    CustomBuffHud.ShowBuff(Owner, "FourLeafClover_Stack", sprites.miniIcon, 0f, _nonCritCount);
                }
            }
        }
    }
}
