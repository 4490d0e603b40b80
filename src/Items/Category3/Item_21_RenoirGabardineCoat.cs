/*
 * Defines a rare item that rewards losing a shield to a hit. For five seconds the owner takes 30%
 * less damage and gains 50% physical attack, and the effect then stays locked for ten seconds. The
 * behaviour records whether a shield was present in its onTakeDamage handler and compares that
 * with the shield state in its onTookDamage handler. A per-frame countdown drives the cooldown and
 * a coroutine ends the buff.
 */
using Characters.Stat;
using UnityEngine;
using UnityEngine.SceneManagement;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public static class Item_21_RenoirGabardineCoat
    {
        public const int Id = 21;
        public const string ItemName = "GalvoNix_21_RenoirGabardineCoat";

        public static CustomItems.CustomItemReference Create()
        {
            IconSpriteSet icons = IconLoader.GetSprites(Id);

            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "르누아르 개버딘 원단 코트";
            item.itemDescription = "방어막을 보유한 상태에서 피격되어 방어막이 파괴될 때, 5초간 받는 피해가 30% 감소하고 물리공격력이 50% 증가합니다. (쿨타임: 10초)";
            item.itemLore = "경사가 위사보다 훨씬 많도록 트윌하여 만든 코트. 특유의 높은 밀도로 착용자를 외부로부터 보호한다.";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Shield;
            item.prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.HP;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            item.stats = new Values(new Value[0]);
            item.extraComponents = new System.Type[] { typeof(Item_21_Behavior) };

            return item;
        }
    }

    public class Item_21_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 5f;
        private const float CooldownDuration = 10f;

        /// <summary>
        /// A negative TakingDamage value lowers damage taken and a positive PhysicalAttackDamage
        /// value raises attack; the same instance is attached and detached.
        /// </summary>
        private Values _buffBonus;
        private bool _buffActive;
        /// <summary>
        /// Seconds until the effect may fire again; zero or below means ready.
        /// </summary>
        private float _cooldownTimer;
        private Coroutine _buffCoroutine;
        /// <summary>
        /// Written in HandleOnTakeDamage and read in HandleOnTookDamage, linking the two damage
        /// callbacks.
        /// </summary>
        private bool _hadShieldBeforeHit;

        protected override void Awake()
        {
            base.Awake();
            _buffBonus = new Values(
                new Value(Category.PercentPoint, Kind.TakingDamage, -0.30),
                new Value(Category.PercentPoint, Kind.PhysicalAttackDamage, 0.50)
            );
        }

        protected override void OnEquipped()
        {
            _cooldownTimer = 0f;
            _buffActive = false;
            _hadShieldBeforeHit = false;

            if (Owner != null && Owner.health != null)
            {
                // Both handlers must be registered together: one samples the shield and the other
                // judges the result against that sample.
                Owner.health.onTakeDamage.Add(0, HandleOnTakeDamage);
                Owner.health.onTookDamage += HandleOnTookDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null && Owner.health != null)
            {
                Owner.health.onTakeDamage.Remove(HandleOnTakeDamage);
                Owner.health.onTookDamage -= HandleOnTookDamage;
            }
            if (_buffCoroutine != null)
            {
                StopCoroutine(_buffCoroutine);
                _buffCoroutine = null;
            }
            DeactivateBuff();
        }

        protected override void OnUpdate()
        {
            // 버프가 지속되는 도중에도 쿨타임은 흐름
            float deltaTime = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
            if (_cooldownTimer > 0f)
            {
                // Counts down by the chronometer's frame delta when one exists. Triggered at 0 s,
                // the buff ends at 5 s and the next trigger is possible from 10 s.
                _cooldownTimer -= deltaTime;
            }
        }

        private bool HandleOnTakeDamage(ref Characters.Damage damage)
        {
            if (Owner != null && Owner.health != null && Owner.health.shield != null)
            {
                _hadShieldBeforeHit = Owner.health.shield.hasAny && Owner.health.shield.amount > 0;
            }
            else
            {
                _hadShieldBeforeHit = false;
            }

            // The handler only records state and leaves the damage value untouched.
            return false;
        }

        private void HandleOnTookDamage(in Characters.Damage originalDamage, in Characters.Damage tookDamage, double damageDealt)
        {
            // Only a hit that started with a shield up can count as breaking it.
            if (!_hadShieldBeforeHit) return;

            if (_cooldownTimer > 0f) return;
            
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;
            
            // The shield counts as broken only when no shield of any source remains with a
            // positive amount.
            bool hasShieldNow = Owner.health.shield.hasAny && Owner.health.shield.amount > 0;
            if (!hasShieldNow)
            {
                TriggerBuff();
            }
        }

        private void TriggerBuff()
        {
            // The cooldown starts at the trigger, not when the buff ends.
            _cooldownTimer = CooldownDuration;

            if (_buffCoroutine != null)
            {
                StopCoroutine(_buffCoroutine);
            }

            ActivateBuff();
            _buffCoroutine = StartCoroutine(CBuffTimer(BuffDuration));
        }

        private void ActivateBuff()
        {
            // The flag keeps the bonus from stacking, while the HUD entry is sent again on every
            // call.
            if (!_buffActive)
            {
                AttachStatBonus(_buffBonus);
                _buffActive = true;
            }

            // HUD 노출
            IconSpriteSet icons = IconLoader.GetSprites(Item_21_RenoirGabardineCoat.Id);
            CustomBuffHud.ShowBuff(Owner, "Gabardine_Burst", icons.miniIcon, BuffDuration, 1);
        }

        private void DeactivateBuff()
        {
            if (_buffActive)
            {
                DetachStatBonus(_buffBonus);
                _buffActive = false;
            }

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Gabardine_Burst");
            }
        }

        private System.Collections.IEnumerator CBuffTimer(float duration)
        {
            if (Chronometer.global != null)
            {
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            // Clears both the stat bonus and the HUD entry; unequipping goes through the same
            // method.
            DeactivateBuff();
            _buffCoroutine = null;
        }
    }
}
