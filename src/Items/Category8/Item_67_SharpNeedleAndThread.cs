/*
 * Defines an item whose attack bonus follows the current bone currency balance. Create builds the
 * item reference. On equip, Item_67_Behavior subscribes to the bone currency's earn and consume
 * events and recomputes the bonus on each one, adding a step per 10 bones up to 150 bones.
 * Unequipping unsubscribes, detaches the bonus and hides the HUD entry.
 */
using System;
using BepInEx.Logging;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using GameResources;
using Singletons;
using Data;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public static class Item_67_SharpNeedleAndThread
    {
        public const int Id = 67;
        public const string ItemName = "GalvoNix_67_SharpNeedleAndThread";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var reference = new CustomItemReference();
            reference.name = ItemName;
            // A new GUID on every call, so separately built references never share an ID.
            reference.guid = System.Guid.NewGuid().ToString();

            reference.itemName = "날카로운 실과 바늘";
            reference.itemDescription = "현재 보유 중인 뼛조각 10개당 물리공격력 및 마법공격력이 5% 증가합니다.\n(최대 150개, 75% 증가)";
            reference.itemLore = "선택지에서 나오면 기분좋음";

            reference.rarity = Rarity.Rare;
            reference.prefabKeyword1 = Inscription.Key.Rage;
            reference.prefabKeyword2 = Inscription.Key.Swap;
            reference.obtainable = true;
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            reference.extraComponents = new Type[] { typeof(Item_67_Behavior) };
            return reference;
        }
    }

    public class Item_67_Behavior : ItemBehaviorBase
    {
        private const int MaxBones = 150;
        private const int BoneInterval = 10;
        private const double AttackBonusPerStep = 0.05;

        private Stat.Values _currentBonus;
        private int _currentSteps = 0;

        protected override void OnEquipped()
        {
            _currentSteps = 0;
            // If the bone currency is null at equip, no events are subscribed and the bonus is
            // computed only once, here.
            if (Data.GameData.Currency.bone != null)
            {
                Data.GameData.Currency.bone.onEarn += HandleCurrencyEarn;
                Data.GameData.Currency.bone.onConsume += HandleCurrencyConsume;
            }
            UpdateBonus();
        }

        protected override void OnUnequipped()
        {
            if (Data.GameData.Currency.bone != null)
            {
                Data.GameData.Currency.bone.onEarn -= HandleCurrencyEarn;
                Data.GameData.Currency.bone.onConsume -= HandleCurrencyConsume;
            }

            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }
            _currentSteps = 0;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "SharpNeedleAndThread_Buff");
            }
        }

        /// <summary>
        /// The event amount is ignored; the bonus is always recomputed from the full balance.
        /// </summary>
        private void HandleCurrencyEarn(int amount)
        {
            UpdateBonus();
        }

        private void HandleCurrencyConsume(int amount)
        {
            UpdateBonus();
        }

        private void UpdateBonus()
        {
            int currentBones = Data.GameData.Currency.bone != null ? Data.GameData.Currency.bone.balance : 0;
            // Negative balances count as zero and anything above 150 counts as 150 before integer
            // division, e.g. 87 bones give 8 steps and 200 bones give 15.
            int steps = Math.Min(MaxBones, Math.Max(0, currentBones)) / BoneInterval;

            // Skips the rework when the step count is unchanged, e.g. going from 81 to 89 bones;
            // at zero steps no bonus exists, so execution continues and the HUD hide below runs
            // again.
            if (steps == _currentSteps && _currentBonus != null) return;

            _currentSteps = steps;

            if (_currentBonus != null && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_currentBonus);
                _currentBonus = null;
            }

            if (_currentSteps > 0 && Owner != null && Owner.stat != null)
            {
                // E.g. 8 steps give 8 × 0.05 = 0.40 percent points, and the cap of 15 steps gives
                // 0.75.
                double bonus = _currentSteps * AttackBonusPerStep;
                _currentBonus = new Stat.Values(
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, bonus),
                    new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MagicAttackDamage, bonus)
                );

                AttachStatBonus(_currentBonus);

                IconSpriteSet sprites = IconLoader.GetSprites(Item_67_SharpNeedleAndThread.Id);
                // The HUD counter shows the step count, not the bone balance.
                CustomBuffHud.ShowBuff(Owner, "SharpNeedleAndThread_Buff", sprites.miniIcon, 0f, _currentSteps);
            }
            else
            {
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "SharpNeedleAndThread_Buff");
                }
            }
        }
    }
}
