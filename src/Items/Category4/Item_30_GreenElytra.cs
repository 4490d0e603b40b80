/*
 * Defines a rare item that lowers the owner's gravity scale through an ability and builds up a
 * magic attack bonus from time spent in the air. The behavior accumulates airborne seconds every
 * frame and turns whole seconds into stacks, capped at 4. Each stack is worth 20%. After landing,
 * the accumulated time resets only once the owner has stayed grounded for 2 seconds. Whenever the
 * stack count changes, the old Values object is detached and a new one sized to the count is
 * attached.
 */
using System;
using System.Reflection;
using UnityEngine;
using Characters;
using Characters.Abilities;
using Characters.Stat;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using CustomItems.CustomAbilities;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category4
{
    public static class Item_30_GreenElytra
    {
        public const int Id = 30;
        public const string ItemName = "GalvoNix_30_GreenElytra";

        private static Ability CreateGravityScaleAbility()
        {
            var gravityScale = new CustomItems.CustomAbilities.GravityScale();
            // Looks up the field named amount through reflection, including non-public instance
            // fields.
            var field = typeof(CustomItems.CustomAbilities.GravityScale).GetField("amount", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field != null)
            {
                // Sets the ability's amount to 0.65. If the field is not found, the ability keeps
                // its default value.
                field.SetValue(gravityScale, 0.65f);
            }
            return gravityScale;
        }

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = System.Guid.NewGuid().ToString(),
                
                itemName = "녹빛 겉날개",
                itemDescription = "공중 낙하 중력이 35% 감소합니다.\n" +
                                  "공중에 머무른 시간 1초당 마법공격력이 20% 증가합니다. (최대 80%, 착지 후 2초 뒤 초기화)",
                itemLore = "이걸로는 날지 못해?",
                
                rarity = Rarity.Rare,
                prefabKeyword1 = Inscription.Key.Jump,
                prefabKeyword2 = Inscription.Key.MagicAttack,
                
                obtainable = true, 
                needUnlock = false,
                
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                
                stats = new Values(),
                abilities = new[]
                {
                    CreateGravityScaleAbility()
                },
                extraComponents = new[] { typeof(Item_30_Behavior) }
            };

            return item;
        }
    }

    public class Item_30_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// At 4 stacks the bonus is 0.8, the maximum.
        /// </summary>
        private const int MaxStacks = 4;
        private const float GroundResetDelay = 2.0f;

        private Values _dynamicMagicBonus;
        private int _currentStacks;
        /// <summary>
        /// Total airborne seconds since the last reset. It is not cleared on landing, so it keeps
        /// growing across short hops.
        /// </summary>
        private float _airTimer;
        /// <summary>
        /// Seconds spent grounded since the last landing, counted only while _airTimer is above 0.
        /// </summary>
        private float _groundTimer;

        protected override void OnEquipped()
        {
            _currentStacks = 0;
            _airTimer = 0f;
            _groundTimer = 0f;
            // Clears the stacks and the icon at equip time.
            UpdateStackBonus(0);
        }

        protected override void OnUnequipped()
        {
            ClearBonus();
        }

        protected override void OnUpdate()
        {
            if (Owner == null || Owner.movement == null)
            {
                ClearBonus();
                return;
            }

            float dt = (Chronometer.global != null) ? Chronometer.global.deltaTime : Time.deltaTime;

            if (!Owner.movement.isGrounded)
            {
                // Taking off again before the 2-second delay has passed keeps the accumulated air
                // time. For example, 1.5s in the air, 1s on the ground, then 1s in the air gives
                // 2.5s and 2 stacks.
                _groundTimer = 0f;
                _airTimer += dt;
            }
            else
            {
                if (_airTimer > 0f)
                {
                    _groundTimer += dt;
                    // Only an uninterrupted 2 seconds on the ground clears both timers, which
                    // drops the stacks to 0 on the next check.
                    if (_groundTimer >= GroundResetDelay)
                    {
                        _airTimer = 0f;
                        _groundTimer = 0f;
                    }
                }
            }

            // Truncates the time to whole seconds and clamps it; for example, 2.7 gives 2 and 5.3
            // gives 4.
            int targetStacks = Mathf.Clamp((int)_airTimer, 0, MaxStacks);
            if (targetStacks != _currentStacks)
            {
                UpdateStackBonus(targetStacks);
            }
        }

        private void UpdateStackBonus(int newStacks)
        {
            // The previous object is detached before the new one replaces it, so only one magic
            // bonus is ever attached.
            if (_dynamicMagicBonus != null)
            {
                DetachStatBonus(_dynamicMagicBonus);
                _dynamicMagicBonus = null;
            }

            _currentStacks = newStacks;

            if (_currentStacks > 0)
            {
                // For example, 3 stacks give 0.6.
                double magicAmount = _currentStacks * 0.20;

                _dynamicMagicBonus = new Values(
                    new Value(Category.PercentPoint, Kind.MagicAttackDamage, magicAmount)
                );

                AttachStatBonus(_dynamicMagicBonus);

                var sprites = IconLoader.GetSprites(Item_30_GreenElytra.Id);
                // The icon priority scales with the stack count, from 20 at one stack to 80 at
                // four.
                CustomBuffHud.ShowBuff(
                    Owner,
                    id: "GreenElytra_Magic",
                    icon: sprites.miniIcon,
                    duration: 0f,
                    priority: _currentStacks * 20
                );
            }
            else
            {
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "GreenElytra_Magic");
                }
            }
        }

        private void ClearBonus()
        {
            if (_dynamicMagicBonus != null)
            {
                DetachStatBonus(_dynamicMagicBonus);
                _dynamicMagicBonus = null;
            }
            _currentStacks = 0;
            _airTimer = 0f;
            _groundTimer = 0f;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "GreenElytra_Magic");
            }
        }
    }
}
