/*
 * Rewards fighting in the air. While the owner is not grounded, a critical-damage bonus of 0.45 is
 * attached. Each critical hit dealt while airborne attaches a skill-cooldown-speed bonus of 0.50
 * for 1.5 seconds and restarts that timer. UpdateAirState polls the air bonus every frame and
 * tracks it with _airBonusAttached, so attach and detach happen only when the state changes. The
 * gave-damage hook (the hit after its critical roll) registered on equip drives the cooldown buff, whose coroutine removes it, and
 * OnUnequipped removes the hook, both bonuses and the icon.
 */
using System;
using System.Collections;
using Characters;
using Characters.Actions;
using Characters.Gear.Synergy.Inscriptions;
using GameResources;
using UnityEngine;
using CallaDex.Core;
using CustomItems;

namespace CallaDex.Items.Category4
{
    public static class Item_34_FierceTigerShot
    {
        public const int Id = 34;
        public const string ItemName = "GalvoNix_34_FierceTigerShot";

        public static CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id);

            CustomItemReference item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "맹호표탄",
                itemDescription = "공중에서 가하는 모든 공격의 치명타 데미지가 45% 증가합니다.\n공중에서 치명타 적중 시 1.5초간 스킬 쿨다운 속도가 50% 증가합니다.",
                itemLore = "호랑이를 잡을라 그랬으믄, 느그도 잡아먹힐 각오를 했어야제!!",
                rarity = Rarity.Unique, // 수동 지정
                prefabKeyword1 = (Inscription.Key)13,
                prefabKeyword2 = (Inscription.Key)11,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new global::Characters.Stat.Values(),
                extraComponents = new Type[] { typeof(Item_34_Behavior) }
            };

            return item;
        }
    }

    public class Item_34_Behavior : ItemBehaviorBase
    {
        private const float CooldownSpeedBuffDuration = 1.5f;

        private Stat.Values _airCritDamageBonus;
        private Stat.Values _skillCooldownSpeedBonus;
        
        /// <summary>
        /// Mirrors whether _airCritDamageBonus is attached. AttachAirBonus and DetachAirBonus check
        /// it so the same Stat.Values is never attached twice or detached when absent.
        /// </summary>
        private bool _airBonusAttached = false;
        private bool _cooldownBuffActive = false;
        private Coroutine _cooldownBuffCoroutine;

        protected override void Awake()
        {
            base.Awake();
            _airCritDamageBonus = new Stat.Values(new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.CriticalDamage, 0.45));
            _skillCooldownSpeedBonus = new Stat.Values(new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.SkillCooldownSpeed, 0.50));
        }

        protected override void OnEquipped()
        {
            _airBonusAttached = false;
            _cooldownBuffActive = false;

            if (Owner != null)
            {
                Owner.onGaveDamage += HandleOnGaveDamage;
            }

            // Applies the air bonus at once if the item is equipped mid-air, instead of waiting
            // for the next update.
            UpdateAirState();
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGaveDamage -= HandleOnGaveDamage;
                CustomBuffHud.HideBuff(Owner, "FierceTiger_CooldownBurst");
            }

            DetachAirBonus();

            if (_cooldownBuffCoroutine != null)
            {
                StopCoroutine(_cooldownBuffCoroutine);
                _cooldownBuffCoroutine = null;
            }
            DeactivateCooldownBuff();
        }

        protected override void OnUpdate()
        {
            UpdateAirState();
        }

        private void UpdateAirState()
        {
            // Without an owner or movement, the grounded state cannot be read, so the bonus is
            // removed rather than left attached.
            if (Owner == null || Owner.movement == null)
            {
                DetachAirBonus();
                return;
            }

            if (!Owner.movement.isGrounded)
            {
                AttachAirBonus();
            }
            else
            {
                DetachAirBonus();
            }
        }

        private void AttachAirBonus()
        {
            if (_airBonusAttached)
            {
                return;
            }
            AttachStatBonus(_airCritDamageBonus);
            _airBonusAttached = true;
        }

        private void DetachAirBonus()
        {
            if (!_airBonusAttached)
            {
                return;
            }
            DetachStatBonus(_airCritDamageBonus);
            _airBonusAttached = false;
        }

        private void HandleOnGaveDamage(ITarget target, in Damage originalDamage, in Damage gaveDamage, double damageDealt)
        {
            if (Owner == null || Owner.movement == null)
            {
                return;
            }

            // 공중에 있는 동안 치명타로 공격하면 스킬 쿨다운 속도 증가 버프 부여
            if (!Owner.movement.isGrounded && gaveDamage.critical)
            {
                TriggerCooldownBuff();
            }
        }

        private void TriggerCooldownBuff()
        {
            // Each airborne crit restarts the buff at a full 1.5 s. For example, crits at 0 s and
            // 1.2 s keep it active until about 2.7 s.
            if (_cooldownBuffCoroutine != null)
            {
                StopCoroutine(_cooldownBuffCoroutine);
            }
            ActivateCooldownBuff();
            _cooldownBuffCoroutine = StartCoroutine(CCooldownBuffTimer(CooldownSpeedBuffDuration));
        }

        private void ActivateCooldownBuff()
        {
            // The bonus is attached once however many crits land, so the 0.50 does not stack. Only
            // the duration and the icon are refreshed.
            if (!_cooldownBuffActive)
            {
                AttachStatBonus(_skillCooldownSpeedBonus);
                _cooldownBuffActive = true;
            }

            // 전용 버프 아이콘 UI 표시
            IconSpriteSet sprites = IconLoader.GetSprites(Item_34_FierceTigerShot.Id);
            CustomBuffHud.ShowBuff(Owner, "FierceTiger_CooldownBurst", sprites.miniIcon, CooldownSpeedBuffDuration, 50);
        }

        private void DeactivateCooldownBuff()
        {
            if (_cooldownBuffActive)
            {
                DetachStatBonus(_skillCooldownSpeedBonus);
                _cooldownBuffActive = false;
            }
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "FierceTiger_CooldownBurst");
            }
        }

        private IEnumerator CCooldownBuffTimer(float duration)
        {
            if (Chronometer.global != null)
            {
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            // Not reached when a retrigger or OnUnequipped stops the coroutine. A retrigger keeps
            // the bonus on, and OnUnequipped calls this method itself.
            DeactivateCooldownBuff();
            _cooldownBuffCoroutine = null;
        }
    }
}
