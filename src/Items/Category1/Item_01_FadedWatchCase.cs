/*
 * Grants a permanent 10% basic attack speed bonus plus two timed bonuses driven by alternating
 * actions. A skill within 2 seconds of a basic attack grants 20% attack speed for 3 seconds, and a
 * basic attack within 2 seconds of a skill grants 30% skill cooldown speed for 3 seconds.
 * HandleStartAction, subscribed to the owner's action start event, records action times and
 * applies the buffs. OnUpdate counts each attached buff down and removes it at zero. OnUnequipped
 * unsubscribes, removes both timed buffs and then detaches the passive bonus.
 */
using Characters;
using Characters.Actions;
using System;
using UnityEngine;
using CallaDex.Core;
using Action = Characters.Actions.Action;

namespace CallaDex.Items.Category1
{
    public static class Item_01_FadedWatchCase
    {
        public const int Id = 1;
        public const string ItemName = "GalvoNix_01_FadedWatchCase";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);

            // The guid comes from Guid.NewGuid, so every call to Create yields a different guid.
            CustomItems.CustomItemReference itemRef = new CustomItems.CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),

                itemName = "빛바랜 시계 케이스",
                itemDescription = "공격속도가 10% 증가합니다.\n기본공격 후 2초 내 스킬 사용 시 3초간 공격속도가 20% 추가 증가하고, 스킬 사용 후 2초 내 기본공격 시 3초간 스킬 쿨다운 속도가 30% 증가합니다.",
                itemLore = "이런 시계 케이스는 누가 쓰는거야?",

                rarity = Rarity.Common,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Brawling,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.SpeedUp,
                obtainable = true,
                needUnlock = false,

                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,

                stats = new Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_01_Behavior) }
            };

            return itemRef;
        }
    }

    public class Item_01_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Seconds left on each timed buff; each is counted down only while its matching attached
        /// flag is true.
        /// </summary>
        private float _attackSpeedBuffRemain;
        private float _cooldownBuffRemain;
        private Characters.Stat.Values _passiveBonus;
        private Characters.Stat.Values _attackSpeedBonus;
        private Characters.Stat.Values _cooldownBonus;
        /// <summary>
        /// Record whether each bonus is attached, so re-triggering a buff refreshes its timer
        /// without attaching the same Values twice.
        /// </summary>
        private bool _attackSpeedAttached;
        private bool _cooldownAttached;

        /// <summary>
        /// Starting at -999 puts both times far outside the 2-second window, so the first action
        /// after creation never triggers a buff.
        /// </summary>
        private float _lastBasicAttackTime = -999f;
        private float _lastSkillTime = -999f;

        protected override void Awake()
        {
            base.Awake();

            _passiveBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
            {
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.BasicAttackSpeed, 0.10)
            });

            _attackSpeedBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
            {
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.BasicAttackSpeed, 0.20)
            });

            _cooldownBonus = new Characters.Stat.Values(new Characters.Stat.Value[]
            {
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.SkillCooldownSpeed, 0.30)
            });
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveBonus);

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
            }

            RemoveAttackSpeedBuff();
            RemoveCooldownBuff();

            DetachStatBonus(_passiveBonus);
        }

        private void HandleStartAction(Action action)
        {
            if (action == null || Owner == null) return;

            float now = Time.time;
            // Attack and CustomAttack both count as basic attacks; any type other than these and
            // Skill leaves both timestamps untouched.
            bool isBasic = action.type == Action.Type.Attack || action.type == Action.Type.CustomAttack;
            bool isSkill = action.type == Action.Type.Skill;

            if (isBasic)
            {
                // Example: a skill at t=10.0 and a basic attack at t=11.5 gives 1.5 ≤ 2, so the
                // cooldown buff starts; a basic attack at t=12.1 would not trigger it.
                if (now - _lastSkillTime <= 2f)
                {
                    ApplyCooldownBuff(3f);
                }
                // Each kind records its own time, which only the other kind reads, so two basic
                // attacks in a row never trigger anything.
                _lastBasicAttackTime = now;
            }
            else if (isSkill)
            {
                if (now - _lastBasicAttackTime <= 2f)
                {
                    ApplyAttackSpeedBuff(3f);
                }
                _lastSkillTime = now;
            }
        }

        private void ApplyAttackSpeedBuff(float duration)
        {
            // Resets the remaining time to the full duration on every trigger, so a trigger with 1
            // second left restores it to 3 rather than adding 3.
            _attackSpeedBuffRemain = duration;
            if (!_attackSpeedAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_attackSpeedBonus);
                _attackSpeedAttached = true;
            }
            // The HUD call repeats on every trigger, passing the fresh duration.
            var sprites = IconLoader.GetSprites(Item_01_FadedWatchCase.Id);
            CustomBuffHud.ShowBuff(Owner, "FadedWatchCase_AtkSpd", sprites.miniIcon, duration);
        }

        private void RemoveAttackSpeedBuff()
        {
            // When nothing is attached this only zeroes the timer and hides the icon, which lets
            // OnUnequipped call it without checking first.
            _attackSpeedBuffRemain = 0f;
            if (_attackSpeedAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_attackSpeedBonus);
                _attackSpeedAttached = false;
            }
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "FadedWatchCase_AtkSpd");
            }
        }

        private void ApplyCooldownBuff(float duration)
        {
            _cooldownBuffRemain = duration;
            if (!_cooldownAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_cooldownBonus);
                _cooldownAttached = true;
            }
            var sprites = IconLoader.GetSprites(Item_01_FadedWatchCase.Id);
            CustomBuffHud.ShowBuff(Owner, "FadedWatchCase_Cooldown", sprites.miniIcon, duration);
        }

        private void RemoveCooldownBuff()
        {
            _cooldownBuffRemain = 0f;
            if (_cooldownAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_cooldownBonus);
                _cooldownAttached = false;
            }
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "FadedWatchCase_Cooldown");
            }
        }

        protected override void OnUpdate()
        {
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;

            // Example: with 3.0 s remaining and 0.5 s frames, the buff is removed on the sixth
            // update, when the remainder reaches 0.
            if (_attackSpeedAttached)
            {
                _attackSpeedBuffRemain -= dt;
                if (_attackSpeedBuffRemain <= 0f)
                {
                    RemoveAttackSpeedBuff();
                }
            }

            if (_cooldownAttached)
            {
                _cooldownBuffRemain -= dt;
                if (_cooldownBuffRemain <= 0f)
                {
                    RemoveCooldownBuff();
                }
            }
        }
    }
}
