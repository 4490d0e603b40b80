/*
 * Defines an item whose shop purchases heal the owner and bank a shield for the next map. Create
 * builds the item reference and attaches Item_65_Behavior. On equip, that behavior registers
 * itself in a static map keyed by owner, so the shop patch can reach it through
 * NotifyShopPurchase. Each reported purchase heals 5 and increments a counter. The next map-loaded
 * event turns the counter into one shield and resets it, and OnUpdate removes the shield after 15
 * seconds.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using GameResources;
using Singletons;
using Services;
using Level;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public static class Item_65_CannedIceCream
    {
        public const int Id = 65;
        public const string ItemName = "GalvoNix_65_CannedIceCream";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var reference = new CustomItemReference();
            reference.name = ItemName;
            // A new GUID is generated on every call, so references built by separate calls never
            // share one.
            reference.guid = System.Guid.NewGuid().ToString();

            reference.itemName = "아이스크림 통조림";
            reference.itemDescription = "상점(암시장)에서 아이템이나 품목을 구매할 때마다 체력을 5 회복하고, 다음 맵 입장 시 15초간 유지되는 20의 방어막을 얻습니다.";
            reference.itemLore = "솔직히 이거 원해서 먹어본사람 없다";

            reference.rarity = Rarity.Common;
            reference.prefabKeyword1 = Inscription.Key.Rage;
            reference.prefabKeyword2 = Inscription.Key.Friend;
            reference.obtainable = true;
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            // The behavior component is added through extraComponents; the reference itself
            // carries no base stats.
            reference.extraComponents = new Type[] { typeof(Item_65_Behavior) };
            return reference;
        }
    }

    public class Item_65_Behavior : ItemBehaviorBase
    {
        // 구매/획득(구입) 시마다 누적 처리. 다음 맵 입장 시 누적된 수만큼 버프 부여
        private static readonly Dictionary<int, Item_65_Behavior> _instancesByOwner = new Dictionary<int, Item_65_Behavior>();
        private const double HealPerPurchase = 5.0;
        private const float ShieldPerPurchase = 20f;
        private const float ShieldDuration = 15f;

        private int _purchasedCount = 0;
        private float _shieldTimer = 0f;
        private bool _shieldActive = false;

        /// <summary>
        /// Looks up the behavior registered under this character's instance ID; characters with no
        /// registered behavior are ignored.
        /// </summary>
        public static void NotifyShopPurchase(Character character)
        {
            if (character == null) return;
            int id = character.GetInstanceID();
            if (_instancesByOwner.TryGetValue(id, out var behavior) && behavior != null)
            {
                behavior.OnItemPurchased();
            }
        }

        protected override void OnEquipped()
        {
            _purchasedCount = 0;
            _shieldTimer = 0f;
            _shieldActive = false;

            if (Owner != null)
            {
                // Overwrites any earlier entry for the same owner, so only the most recently
                // equipped copy receives purchases.
                _instancesByOwner[Owner.GetInstanceID()] = this;
            }

            if (Singleton<Service>.Instance?.levelManager != null)
            {
                Singleton<Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapLoaded;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                // Only this copy's own entry is removed; one pointing at another copy stays.
                if (_instancesByOwner.TryGetValue(Owner.GetInstanceID(), out var registered) && registered == this)
                {
                    _instancesByOwner.Remove(Owner.GetInstanceID());
                }
                // Called inside the Owner check together with the registry removal; RemoveShield
                // itself also requires a non-null Owner.
                RemoveShield();
            }

            if (Singleton<Service>.Instance?.levelManager != null)
            {
                Singleton<Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }
            _purchasedCount = 0;
        }

        private void OnItemPurchased()
        {
            // Dead owners get no heal, but the purchase still counts toward the next shield.
            if (Owner != null && Owner.health != null && !Owner.health.dead)
            {
                Owner.health.Heal(HealPerPurchase, true);
            }

            _purchasedCount++;

            IconSpriteSet sprites = IconLoader.GetSprites(Item_65_CannedIceCream.Id);
            // The HUD counter shows how many purchases are banked for the next map.
            CustomBuffHud.ShowBuff(Owner, "CannedIceCream_Purchased", sprites.miniIcon, 0f, _purchasedCount);
        }

        private void HandleMapLoaded()
        {
            if (_purchasedCount > 0 && Owner != null && Owner.health != null && !Owner.health.dead)
            {
                // Purchases stack linearly, e.g. three purchases give 3 × 20 = 60 shield, which
                // the HUD shows as 60.
                float totalShield = _purchasedCount * ShieldPerPurchase;

                // Grant shield
                Owner.health.shield.AddOrUpdate(this, totalShield, null);

                // Start timer
                _shieldTimer = ShieldDuration;
                // The shield is registered with this behavior as its key, the same key
                // RemoveShield passes to Remove; a later map with banked purchases calls
                // AddOrUpdate again and restarts the 15-second timer.
                _shieldActive = true;

                // Show HUD buff
                IconSpriteSet sprites = IconLoader.GetSprites(Item_65_CannedIceCream.Id);
                CustomBuffHud.ShowBuff(Owner, "CannedIceCream_Shield", sprites.miniIcon, ShieldDuration, (int)totalShield);
                
                // Hide the purchased state since it's converting into a shield
                CustomBuffHud.HideBuff(Owner, "CannedIceCream_Purchased");

                _purchasedCount = 0; // Reset
            }
        }

        private void RemoveShield()
        {
            // Does nothing unless a shield was granted, so unequipping without one leaves the
            // shield component untouched.
            if (_shieldActive && Owner != null && Owner.health != null && Owner.health.shield != null)
            {
                Owner.health.shield.Remove(this);
                _shieldActive = false;
                _shieldTimer = 0f;
                CustomBuffHud.HideBuff(Owner, "CannedIceCream_Shield");
            }
        }

        protected override void OnUpdate()
        {
            if (_shieldActive)
            {
                // Counts down with the game's global chronometer when present, otherwise with
                // Unity frame time.
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _shieldTimer -= dt;
                if (_shieldTimer <= 0f)
                {
                    RemoveShield();
                }
            }
        }
    }
}
