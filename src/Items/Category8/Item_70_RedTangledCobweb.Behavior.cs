/*
 * Gives physical and magic attack plus flat maximum health for each empty item slot, counting at
 * most five. Equipping subscribes UpdateStats to the item inventory's change event and runs it
 * once. Each call counts the null entries, and when the clamped count differs from the one last
 * applied it detaches the old stat bonus, attaches a fresh one and updates the HUD buff.
 * Unequipping removes the subscription, the bonus and the buff.
 */
using System;
using Characters;
using Characters.Gear.Items;
using Characters.Player;
using CallaDex.Core;
using UnityEngine;

namespace CallaDex.Items.Category8
{
    /// <summary>
    /// '붉게 얽힌 거미집' 효과 Behavior
    /// 비어있는 아이템 슬롯 1칸당 공격력 +18%, 최대 체력 +10 (최대 5칸 적용)
    /// </summary>
    public class Item_70_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Clamp so the bonus peaks at 5 × 0.18 = 0.90 attack and 5 × 10 = 50 health.
        /// </summary>
        private const int MaxEmptySlots = 5;
        private const double AttackBonusPerSlot = 0.18;
        private const double HealthBonusPerSlot = 10.0;

        private Stat.Values _currentBonus;
        /// <summary>
        /// Clamped empty-slot count behind the attached bonus; -1 means none has been computed yet.
        /// </summary>
        private int _currentEmptySlots;

        protected override void OnEquipped()
        {
            // -1 cannot equal any real count, since a count is never negative.
            _currentEmptySlots = -1; // 초기화

            // 아이템 변경 시 갱신
            if (Owner?.playerComponents?.inventory?.item != null)
            {
                Owner.playerComponents.inventory.item.onChanged += UpdateStats;
            }

            // First evaluation, because onChanged only fires on later inventory changes.
            UpdateStats();
        }

        protected override void OnUnequipped()
        {
            if (Owner?.playerComponents?.inventory?.item != null)
            {
                Owner.playerComponents.inventory.item.onChanged -= UpdateStats;
            }

            // 스탯 보너스 제거
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            _currentEmptySlots = -1;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "RedTangledCobweb_Buff");
            }
        }

        private void UpdateStats()
        {
            var itemInventory = Owner?.playerComponents?.inventory?.item;
            if (itemInventory == null || itemInventory.items == null) return;

            int emptyCount = 0;
            
            // 비어있는 슬롯 개수 확인
            for (int i = 0; i < itemInventory.items.Count; i++)
            {
                // A null entry counts as an empty slot, and the list length is taken as the slot
                // count.
                if (itemInventory.items[i] == null) emptyCount++;
            }

            int newEmptySlots = System.Math.Min(MaxEmptySlots, emptyCount);

            // 현재 보너스와 동일한 슬롯 수이고 이미 보너스가 적용 중이면 스킵
            if (newEmptySlots == _currentEmptySlots && _currentBonus != null)
            {
                // Skipping here avoids detaching and re-attaching an identical bonus on every
                // inventory change.
                return;
            }
            _currentEmptySlots = newEmptySlots;

            // 기존 보너스 해제
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                // The old bonus goes first so the values never stack across updates.
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            // 새로운 보너스 부여
            if (_currentEmptySlots > 0 && Owner != null && Owner.stat != null)
            {
                double attackBonusValue = _currentEmptySlots * AttackBonusPerSlot;
                // Example: 3 empty slots give 3 × 0.18 = 0.54 attack and 30 health; 7 empty slots
                // are clamped to 5.
                double healthBonusValue = _currentEmptySlots * HealthBonusPerSlot;

                _currentBonus = new Stat.Values(
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, attackBonusValue),
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MagicAttackDamage, attackBonusValue),
                    new Stat.Value(Stat.Category.Constant, Stat.Kind.Health, healthBonusValue)
                );

                AttachStatBonus(_currentBonus);

                // 버프 표시
                IconSpriteSet iconSprites = IconLoader.GetSprites(Item_70_RedTangledCobweb.Id, isUpgraded: false);
                CustomBuffHud.ShowBuff(Owner, "RedTangledCobweb_Buff", iconSprites.miniIcon, 0f, _currentEmptySlots);
            }
            else if (Owner != null)
            {
                // Reached when every slot is filled or the owner has no stat component.
                CustomBuffHud.HideBuff(Owner, "RedTangledCobweb_Buff");
            }
        }
    }
}
