/*
 * Raises gold gain, amplifies the owner's outgoing damage by the rarity of the other items
 * carried, and takes a tenth of the gold balance whenever a map finishes loading with a Collector
 * object present. Equipping registers the gold multiplier keyed by this instance, the damage
 * handler, an item-change handler and a map-loaded handler, then computes the amplification once;
 * unequipping removes each of them. UpdateItemAmplification caches the amplification in
 * _otherItemsAmp, and the damage handler only reads it.
 */
using System;
using Characters;
using Characters.Gear.Items;
using Characters.Player;
using Characters.Gear;
using CallaDex.Core;
using Data.GameData;
using Level.BlackMarket;
using Services;
using Singletons;
using Level;

namespace CallaDex.Items.Category8
{
    public class Item_72_Behavior : ItemBehaviorBase
    {
        private const double GoldGainBonus = 0.3;
        private const double MaxDamageAmp = 0.3;
        private const double MarketTaxRate = 0.1;

        /// <summary>
        /// Amplification fraction from other items, already clamped to 0.3; at 0 the damage handler
        /// leaves damage untouched.
        /// </summary>
        private double _otherItemsAmp;

        protected override void OnEquipped()
        {
            _otherItemsAmp = 0.0;

            // 1. 금화 획득량 30% 증가
            if (Currency.gold?.multiplier != null)
            {
                // Keyed by this instance so that the matching Remove on unequip takes out exactly
                // this entry.
                Currency.gold.multiplier.AddOrUpdate(this, GoldGainBonus);
            }

            // 2. 적에게 가하는 모든 피해 증폭 등록
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }

            // 3. 아이템 변경 시 증폭 수치 재계산
            if (Owner?.playerComponents?.inventory?.item != null)
            {
                Owner.playerComponents.inventory.item.onChanged += UpdateItemAmplification;
            }

            // 4. 맵 진입 시 블랙마켓이 있으면 10% 세금 소모
            if (Singleton<Service>.Instance?.levelManager != null)
            {
                Singleton<Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapLoaded;
            }

            // First computation, because onChanged only reports later changes.
            UpdateItemAmplification();
        }

        protected override void OnUnequipped()
        {
            // 정리
            if (Currency.gold?.multiplier != null)
            {
                Currency.gold.multiplier.Remove(this);
            }

            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "Wealth_Buff");
            }

            if (Owner?.playerComponents?.inventory?.item != null)
            {
                Owner.playerComponents.inventory.item.onChanged -= UpdateItemAmplification;
            }

            if (Singleton<Service>.Instance?.levelManager != null)
            {
                Singleton<Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }

            _otherItemsAmp = 0.0;
        }

        private void HandleMapLoaded()
        {
            // 현재 맵에 블랙마켓(Collector)이 활성화되어 있는지 확인
            if (UnityEngine.Object.FindObjectOfType<Collector>() != null)
            {
                if (Currency.gold != null)
                {
                    // Floors the tax: a balance of 1,234 gives 123, and any balance under 10 gives
                    // 0, which is skipped.
                    int taxAmount = (int)Math.Floor(Currency.gold.balance * MarketTaxRate);
                    if (taxAmount > 0)
                    {
                        Currency.gold.Consume(taxAmount);
                    }
                }
            }
        }

        private void UpdateItemAmplification()
        {
            var itemInventory = Owner?.playerComponents?.inventory?.item;
            if (itemInventory == null || itemInventory.items == null) return;

            double newAmp = 0.0;

            for (int i = 0; i < itemInventory.items.Count; i++)
            {
                Item gear = itemInventory.items[i];
                // Skips empty slots and this item itself, so it never counts its own legendary
                // rarity.
                if (gear == null || gear == this.Item) continue;

                // Rarities not listed add nothing.
                switch (gear.rarity)
                {
                    case Rarity.Common:      newAmp += 0.01; break;
                    case Rarity.Rare:        newAmp += 0.02; break;
                    case Rarity.Unique:      newAmp += 0.03; break;
                    case Rarity.Legendary:   newAmp += 0.05; break;
                }
            }

            // Example: two legendary, one unique and three common items give 0.10 + 0.03 + 0.03 =
            // 0.16; seven legendary items give 0.35, which is clamped to 0.30.
            _otherItemsAmp = System.Math.Min(MaxDamageAmp, newAmp);

            if (_otherItemsAmp > 0.0 && Owner != null)
            {
                // Rounding absorbs floating-point error in the summed fractions, so the HUD shows
                // a whole percent such as 16.
                int ampPercent = (int)Math.Round(_otherItemsAmp * 100);
                IconSpriteSet sprites = IconLoader.GetSprites(Item_72_Wealth.Id, false);
                CustomBuffHud.ShowBuff(Owner, "Wealth_Buff", sprites.miniIcon, 0f, ampPercent);
            }
            else if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Wealth_Buff");
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (_otherItemsAmp > 0.0)
            {
                // Example: with 0.16 cached, the multiplier is scaled by 1.16.
                damage.percentMultiplier *= (1.0 + _otherItemsAmp);
            }
            return false;
        }
    }
}
