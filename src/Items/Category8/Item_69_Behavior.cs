/*
 * Grants a physical and magic attack bonus that grows with the highest count among the owner's
 * inscriptions, capped at six. Equipping subscribes UpdateStats to the inventory's keyword-count
 * change event and runs it once. UpdateStats scans the inscriptions and rebuilds the stat bonus
 * only when the clamped count changes, then shows or hides the HUD buff. _currentBonus holds the
 * one bonus currently attached, so it can be detached before a replacement is attached and again
 * on unequip, which also removes the subscription.
 */
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using CallaDex.Core;
using UnityEngine;

namespace CallaDex.Items.Category8
{
    /// <summary>
    /// 가장 높은 각인 수 1당 물리/마법 공격력 +15% (최대 6, 최대 +90%)
    /// </summary>
    public class Item_69_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Cap on the counted inscription total, so the bonus tops out at 6 × 0.15 = 0.90.
        /// </summary>
        private const int MaxCount = 6;
        private const double AttackBonusPerCount = 0.15;

        private Stat.Values _currentBonus;
        /// <summary>
        /// Clamped count that the current bonus was built from; it is compared with the fresh count
        /// to skip rebuilds that would change nothing.
        /// </summary>
        private int _currentMaxCount;

        protected override void OnEquipped()
        {
            // Reset so the first UpdateStats call compares against zero; with no bonus attached
            // yet, the skip check still falls through.
            _currentMaxCount = 0;

            if (Owner?.playerComponents?.inventory != null)
            {
                Owner.playerComponents.inventory.onUpdatedKeywordCounts += UpdateStats;
            }

            // Runs once now because the event only fires on later changes.
            UpdateStats();
        }

        protected override void OnUnequipped()
        {
            if (Owner?.playerComponents?.inventory != null)
            {
                Owner.playerComponents.inventory.onUpdatedKeywordCounts -= UpdateStats;
            }

            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                // Detached before the reference is dropped, because afterwards this class would
                // have no reference left to detach it.
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            _currentMaxCount = 0;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "MarkOfTheNeedleKing_Buff");
            }
        }

        private void UpdateStats()
        {
            var inventory = Owner?.playerComponents?.inventory;
            if (inventory == null || inventory.synergy == null || inventory.synergy.inscriptions == null)
                return;

            int maxInscriptionCount = 0;

            foreach (Inscription inscription in inventory.synergy.inscriptions)
            {
                if (inscription != null)
                {
                    // Only the largest single count matters, and counts are not summed. Example:
                    // inscriptions at 2, 5 and 7 give 7, which is then clamped to 6.
                    maxInscriptionCount = System.Math.Max(maxInscriptionCount, inscription.count);
                }
            }

            int newMaxCount = System.Math.Min(MaxCount, maxInscriptionCount);

            // 갯수가 변하지 않았으면 스킵
            if (newMaxCount == _currentMaxCount && _currentBonus != null)
                return;

            _currentMaxCount = newMaxCount;

            // 기존 보너스 해제
            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            // 새로운 보너스 부여
            if (_currentMaxCount > 0 && Owner != null && Owner.stat != null)
            {
                // Example: a top count of 4 gives 4 × 0.15 = 0.60, added as percent points to both
                // attack kinds.
                double bonusValue = _currentMaxCount * AttackBonusPerCount;
                _currentBonus = new Stat.Values(
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, bonusValue),
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MagicAttackDamage, bonusValue)
                );
                AttachStatBonus(_currentBonus);

                // 버프 표시
                IconSpriteSet iconSprites = IconLoader.GetSprites(Item_69_MarkOfTheNeedleKing.Id, isUpgraded: false);
                // The HUD entry carries the clamped count; a count of zero takes the else branch
                // and hides it.
                CustomBuffHud.ShowBuff(Owner, "MarkOfTheNeedleKing_Buff", iconSprites.miniIcon, 0f, _currentMaxCount);
            }
            else if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "MarkOfTheNeedleKing_Buff");
            }
        }
    }
}
