/*
 * Builds a dash-stacking item. The ability list grants one extra dash, and the behavior attaches a
 * lasting dash-cooldown-speed bonus of 0.35 plus stacks that grow with each dash. Each dash adds a
 * stack, up to 4, and resets a shared 3-second timer. Every stack adds 0.20 basic attack speed
 * through a rebuilt Stat.Values and another 0.08 to the outgoing damage multiplier. OnUpdate
 * drains the timer and clears all stacks together when it runs out, and OnUnequipped removes the
 * hooks, both bonuses and the icon.
 */
using System;
using System.Collections.Generic;
using Characters;
using Characters.Actions;
using Characters.Abilities;
using Characters.Gear.Synergy.Inscriptions;
using GameResources;
using UnityEngine;
using CallaDex.Core;
using CustomItems;
using CustomItems.CustomAbilities;

namespace CallaDex.Items.Category4
{
    public static class Item_35_HauntedShoes
    {
        public const int Id = 35;
        public const string ItemName = "GalvoNix_35_HauntedShoes";

        private static global::Characters.Abilities.Ability CreateExtraDashAbility()
        {
            ExtraDash extraDash = new ExtraDash();
            // Sets the ability's _count field by reflection, searching public and non-public
            // instance fields. If no such field is found, the ability is returned with the count
            // it was constructed with.
            System.Reflection.FieldInfo countField = typeof(ExtraDash).GetField("_count", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (countField != null)
            {
                countField.SetValue(extraDash, 1);
            }
            return extraDash;
        }

        public static CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id);

            CustomItemReference item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "귀신 들린 신발",
                itemDescription = "대시 횟수가 1회 추가되고 대시 쿨다운 속도가 35% 증가합니다.\n대시할 때마다 3초간 공격속도가 20% 증가하고 적에게 입히는 피해가 8% 증폭됩니다. (최대 4중첩)",
                itemLore = "우리모두 홍길동의 과거를 알고 있다",
                rarity = Rarity.Legendary, // 수동 지정
                prefabKeyword1 = (Inscription.Key)17,
                prefabKeyword2 = (Inscription.Key)24,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new global::Characters.Stat.Values(),
                abilities = new global::Characters.Abilities.Ability[]
                {
                    CreateExtraDashAbility()
                },
                extraComponents = new Type[] { typeof(Item_35_Behavior) }
            };

            return item;
        }
    }

    public class Item_35_Behavior : ItemBehaviorBase
    {
        private const int MaxStacks = 4;
        private const float StackDuration = 3.0f;

        private Stat.Values _passiveCooldownBonus;
        private Stat.Values _dynamicAttackSpeedBonus;

        private int _currentStacks = 0;
        /// <summary>
        /// A single timer covers all stacks and is refreshed by each dash, so stacks do not expire
        /// one at a time but all together 3 s after the last dash.
        /// </summary>
        private float _remainingTimer = 0f;

        protected override void Awake()
        {
            base.Awake();
            _passiveCooldownBonus = new Stat.Values(new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.DashCooldownSpeed, 0.35));
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveCooldownBonus);
            _currentStacks = 0;
            _remainingTimer = 0f;

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
        }

        protected override void OnUnequipped()
        {
            // The passive bonus is detached first. ClearStacks at the end removes the stack bonus
            // and resets the counters even when Owner is null.
            DetachStatBonus(_passiveCooldownBonus);

            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "HauntedShoes_DashStack");
            }

            ClearStacks();
        }

        protected override void OnUpdate()
        {
            if (_remainingTimer > 0f)
            {
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
                _remainingTimer -= dt;

                if (_remainingTimer <= 0f)
                {
                    // ClearStacks also sets the timer to zero, so this branch runs once per
                    // expiry.
                    ClearStacks();
                }
            }
        }

        private void HandleStartAction(global::Characters.Actions.Action action)
        {
            if (action == null || action.type != global::Characters.Actions.Action.Type.Dash)
            {
                return;
            }

            // Math.Min caps the count at MaxStacks, but a dash at 4 stacks still refreshes the
            // timer and rebuilds the bonus.
            int newStacks = Math.Min(MaxStacks, _currentStacks + 1);
            // Set before UpdateStackBonus because that method passes _remainingTimer to the icon.
            _remainingTimer = StackDuration;

            UpdateStackBonus(newStacks);
        }

        private void UpdateStackBonus(int newStacks)
        {
            // The previous Stat.Values is detached and replaced rather than edited, so only one
            // attack-speed entry, sized to the current count, is attached at a time.
            if (_dynamicAttackSpeedBonus != null)
            {
                DetachStatBonus(_dynamicAttackSpeedBonus);
                _dynamicAttackSpeedBonus = null;
            }

            _currentStacks = newStacks;

            if (_currentStacks > 0)
            {
                // Example: 3 stacks give 3 × 0.20 = 0.60, and the cap of 4 gives 0.80.
                double bonusValue = _currentStacks * 0.20;
                _dynamicAttackSpeedBonus = new Stat.Values(new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.BasicAttackSpeed, bonusValue));
                AttachStatBonus(_dynamicAttackSpeedBonus);

                // 전용 버프 아이콘 UI 표시 및 스택 갱신
                IconSpriteSet sprites = IconLoader.GetSprites(Item_35_HauntedShoes.Id);
                CustomBuffHud.ShowBuff(Owner, "HauntedShoes_DashStack", sprites.miniIcon, _remainingTimer, _currentStacks);
            }
            else
            {
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "HauntedShoes_DashStack");
                }
            }
        }

        private void ClearStacks()
        {
            if (_dynamicAttackSpeedBonus != null)
            {
                DetachStatBonus(_dynamicAttackSpeedBonus);
                _dynamicAttackSpeedBonus = null;
            }
            _currentStacks = 0;
            _remainingTimer = 0f;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "HauntedShoes_DashStack");
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (_currentStacks > 0)
            {
                // Example: 4 stacks give 1.0 + 4 × 0.08 = 1.32, so a hit at multiplier 1.0 leaves
                // at 1.32. Stacks are read when the hit lands, so hits after expiry are unchanged.
                double multiplier = 1.0 + (_currentStacks * 0.08);
                damage.percentMultiplier *= multiplier;
            }
            return false;
        }
    }
}
