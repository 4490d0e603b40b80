/*
 * Defines an item that speeds up attacks, movement and skill cooldowns for each active
 * inscription. Create builds the item reference. Item_68_Behavior subscribes UpdateStats to the
 * player inventory's keyword-count update event. It counts inscriptions that have a step or are
 * active, caps the count at six, and replaces its stat bonus when the count changes. Unequipping
 * unsubscribes, detaches the bonus and hides the HUD entry.
 */
using System;
using BepInEx.Logging;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Player;
using CustomItems;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public static class Item_68_ImplicitContractRenewal
    {
        public const int Id = 68;
        public const string ItemName = "GalvoNix_68_ImplicitContractRenewal";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var reference = new CustomItemReference();
            reference.name = ItemName;
            reference.guid = System.Guid.NewGuid().ToString();

            reference.itemName = "묵시적 계약 갱신";
            reference.itemDescription = "1단계 이상 효과가 활성화된 서로 다른 각인 1종류당 공격속도, 이동속도, 스킬 쿨다운 속도가 6% 증가합니다.\n(최대 6종, 36% 증가)";
            reference.itemLore = "이게 왜 범용이냐";

            reference.rarity = Rarity.Unique;
            reference.prefabKeyword1 = Inscription.Key.Rapidity;
            reference.prefabKeyword2 = Inscription.Key.Rage;
            reference.obtainable = true;
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            reference.extraComponents = new Type[] { typeof(Item_68_Behavior) };
            return reference;
        }
    }

    public class Item_68_Behavior : ItemBehaviorBase
    {
        private const int MaxActiveKinds = 6;
        private const double SpeedBonusPerKind = 0.06;

        private Stat.Values _currentBonus;
        private int _currentCount = 0;

        protected override void OnEquipped()
        {
            _currentCount = 0;
            // Without a player inventory no subscription is made, and UpdateStats then returns
            // early as well.
            if (Owner?.playerComponents?.inventory != null)
            {
                Owner.playerComponents.inventory.onUpdatedKeywordCounts += UpdateStats;
            }
            // Runs once right away, so inscriptions already active at equip count before any
            // keyword change.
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
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }
            _currentCount = 0;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "ImplicitContractRenewal_Buff");
            }
        }

        private void UpdateStats()
        {
            Inventory playerInventory = Owner?.playerComponents?.inventory;

            // Missing inventory or synergy data leaves the current bonus as it is rather than
            // clearing it.
            if (playerInventory == null || playerInventory.synergy == null || playerInventory.synergy.inscriptions == null) return;

            int activeCount = 0;

            // Each non-null entry that meets the condition adds one, so the result is a count of
            // entries, not a sum of steps.
            foreach (var insc in playerInventory.synergy.inscriptions)
            {
                if (insc != null)
                {
                    // step >= 1 OR active == true means the effect is active
                    if (insc.step >= 1 || insc.active)
                    {
                        activeCount++;
                    }
                }
            }

            // E.g. 8 active inscriptions clamp to 6.
            int clampedCount = Math.Min(MaxActiveKinds, activeCount);
            // An unchanged count with a bonus in place needs no work; a zero count has no bonus,
            // so execution continues and the HUD is hidden again.
            if (clampedCount == _currentCount && _currentBonus != null) return;

            _currentCount = clampedCount;

            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            if (_currentCount > 0 && Owner != null && Owner.stat != null)
            {
                // E.g. 4 active inscriptions give 4 × 0.06 = 0.24 percent points to each of the
                // three speeds, and the cap of 6 gives 0.36.
                double totalBonus = _currentCount * SpeedBonusPerKind;

                _currentBonus = new Stat.Values(
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.BasicAttackSpeed, totalBonus),
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MovementSpeed, totalBonus),
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.SkillCooldownSpeed, totalBonus)
                );

                AttachStatBonus(_currentBonus);

                IconSpriteSet sprites = IconLoader.GetSprites(Item_68_ImplicitContractRenewal.Id);
                CustomBuffHud.ShowBuff(Owner, "ImplicitContractRenewal_Buff", sprites.miniIcon, 0f, _currentCount);
            }
            else
            {
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "ImplicitContractRenewal_Buff");
                }
            }
        }
    }
}
