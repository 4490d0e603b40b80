/*
 * Amplifies the owner's next hit by 35% once 1.5 seconds have passed since it last dealt damage,
 * then locks the effect out for 3 seconds. OnUpdate counts the cooldown down; once it has run out
 * and the idle time is met, OnUpdate arms the effect and shows an icon. HandleOnGiveDamage applies
 * the multiplier to an armed hit and starts the cooldown. HandleOnGaveDamage records each dealt
 * hit as the new idle start and also disarms and starts the cooldown, so either hook consumes the
 * charge.
 */
using Characters;
using System;
using System.Collections.Generic;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category1
{
    public static class Item_03_Defilement
    {
        public const int Id = 3;
        public const string ItemName = "GalvoNix_03_Defilement";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            // The guid comes from Guid.NewGuid, so every call to Create yields a different guid.
            CustomItems.CustomItemReference itemRef = new CustomItems.CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "불결함",
                itemDescription = "1.5초 이상 적에게 데미지를 입히지 않은 뒤 가하는 첫 공격의 데미지가 35% 증폭됩니다. (쿨타임: 3초)",
                itemLore = "그대는 이단인가…흙으로도 돌아가지 못하리라",

                rarity = Rarity.Rare,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Brawling,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Glass,
                obtainable = true,
                needUnlock = false,

                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,

                stats = new Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_03_Behavior) }
            };

            return itemRef;
        }
    }

    public class Item_03_Behavior : ItemBehaviorBase
    {
        private const float IdleRequiredTime = 1.5f;
        private const float CooldownDuration = 3f;

        /// <summary>
        /// -999 means the idle time is already met right after equip, so the first update with no
        /// cooldown arms the effect.
        /// </summary>
        private float _lastDamageDealtTime = -999f;
        private float _cooldownTimer;
        private bool _isEmpowered;

        protected override void OnEquipped()
        {
            _lastDamageDealtTime = -999f;
            _cooldownTimer = 0f;
            _isEmpowered = false;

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
                CustomBuffHud.HideBuff(Owner, "Defilement_Ready");
            }

            _isEmpowered = false;
            _cooldownTimer = 0f;
        }

        protected override void OnUpdate()
        {
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;

            // While the cooldown runs, the rest of the update is skipped, including arming.
            if (_cooldownTimer > 0f)
            {
                _cooldownTimer -= dt;
                return;
            }

            // Example: a hit at t=5.0 starts the 3-second cooldown, which ends around t=8.0. Since
            // 8.0 − 5.0 ≥ 1.5, the effect re-arms on that update unless a later hit moved the idle
            // start.
            if (!_isEmpowered && (Time.time - _lastDamageDealtTime) >= IdleRequiredTime)
            {
                _isEmpowered = true;
                var sprites = IconLoader.GetSprites(Item_03_Defilement.Id);
                CustomBuffHud.ShowBuff(Owner, "Defilement_Ready", sprites.miniIcon, 0f);
            }
        }

        private bool HandleOnGiveDamage(Characters.ITarget target, ref Characters.Damage damage)
        {
            if (_isEmpowered)
            {
                // With a multiplier of 1.0 the armed hit ends at 1.35.
                damage.percentMultiplier *= 1.35;
                _isEmpowered = false;
                _cooldownTimer = CooldownDuration;

                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "Defilement_Ready");
                }
            }
            return false;
        }

        private void HandleOnGaveDamage(Characters.ITarget target, in Characters.Damage originalDamage, in Characters.Damage gaveDamage, double damageDealt)
        {
            // Every dealt hit, armed or not, restarts the idle clock.
            _lastDamageDealtTime = Time.time;

            if (_isEmpowered)
            {
                _isEmpowered = false;
                _cooldownTimer = CooldownDuration;

                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "Defilement_Ready");
                }
            }
        }
    }
}
