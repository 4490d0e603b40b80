/*
 * Builds the unique item with id 24 and its behavior, which defers 40% of each incoming hit and
 * deals it later while raising attack. HandleOnTakeDamage, registered on onTakeDamage, cuts the
 * hit to 60% through percentMultiplier and adds 40% of the amount to _staggerPool. It also resets
 * _remainingTicks to 4, attaches the attack bonus and starts CProcessStaggerDamage if none is
 * running. That coroutine deals pool divided by ticks once per second through SafeHealthHelper
 * until ticks or pool run out, then clears the pool and removes the bonus. The bonus therefore
 * lasts exactly as long as deferred damage is pending.
 */
using System;
using System.Collections;
using UnityEngine;
using Characters;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public static class Item_24_UltraTenacity
    {
        public const int Id = 24;
        public const string ItemName = "GalvoNix_24_UltraTenacity";

        public static CustomItems.CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id, false);

            CustomItems.CustomItemReference item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "초근성";
            item.itemDescription = "피격 시 받는 피해의 40%를 즉시 입지 않고 이후 4초에 걸쳐 1초마다 분할하여 입습니다.\n분할 피해가 진행되는 동안 물리 및 마법공격력이 70% 증가합니다.";
            item.itemLore = "신(心)이니 뭐니 다 필요 없어. 이 악물고 지금까지 새겨 온 모든 문신의 힘을 끌어 올리면, 신(心) 같은 기술 없이도 난 충분히 강하다.";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)25;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)5;
            item.obtainable = true;
            item.needUnlock = false;

            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Stat.Values();

            item.extraComponents = new System.Type[]
            {
                typeof(Item_24_Behavior)
            };

            return item;
        }
    }

    /// <summary>
    /// 초근성 - 피해 지연 시뮬레이션 (Stagger) 및 버프 동기화 로직 구현
    /// </summary>
    public class Item_24_Behavior : ItemBehaviorBase
    {
        // 스탯 버프 값 (물리/마법 공격력 70% 증가)
        private Stat.Values _buffBonus;
        /// <summary>
        /// Guards AttachStatBonus and DetachStatBonus so the bonus is attached at most once,
        /// however many hits arrive while it is active.
        /// </summary>
        private bool _buffActive = false;

        // 지연된 피해 잔량 풀(Pool)
        private double _staggerPool = 0.0;
        // 수행해야 하는 남은 지연 피해 틱(Tick) 횟수
        private int _remainingTicks = 0;
        // 실시간 코루틴 시뮬레이션 도구
        private Coroutine _staggerCoroutine = null;

        protected override void Awake()
        {
            base.Awake();
            // Built once in Awake, so the same Stat.Values instance is attached and later
            // detached. The value 0.7 as PercentPoint is the 70% from the description.
            _buffBonus = new Stat.Values(
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, 0.7),
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MagicAttackDamage, 0.7)
            );
        }

        protected override void OnEquipped()
        {
            _staggerPool = 0.0;
            _remainingTicks = 0;
            _buffActive = false;

            if (Owner != null && Owner.health != null)
            {
                // priority 0으로 피해 수신 핸들러 등록
                Owner.health.onTakeDamage.Add(0, HandleOnTakeDamage);
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null && Owner.health != null)
            {
                Owner.health.onTakeDamage.Remove(HandleOnTakeDamage);
            }

            if (_staggerCoroutine != null)
            {
                // The coroutine is stopped before the pool is zeroed, so deferred damage still
                // pending at unequip is never dealt.
                StopCoroutine(_staggerCoroutine);
                _staggerCoroutine = null;
            }
            _staggerPool = 0.0;
            _remainingTicks = 0;

            DeactivateBuff();
        }

        /// <summary>
        /// 대미지 수신 시 확정 피해를 가로채어 강탈하고 지연시킨다.
        /// </summary>
        private bool HandleOnTakeDamage(ref Damage damage)
        {
            double damageAmount = damage.amount;
            // Zero or negative hits are left untouched and neither reset the tick count nor start
            // the buff.
            if (damageAmount <= 0.0) return false;

            // 대미지의 40%는 즉시 입히지 않고 지연 풀에 적립 (즉시 피해는 60%)
            double delayedDamage = damageAmount * 0.40;
            // The deferred share is taken from damage.amount, while the immediate cut goes through
            // percentMultiplier. Example: an amount of 100 adds 40 to the pool and scales the hit
            // by 0.6.
            _staggerPool += delayedDamage;

            // 즉시 받는 피해를 60%로 감소
            damage.percentMultiplier *= 0.60;

            // 새로 발동 시 잔여 풀을 소진할 4초(4틱) 타이머 부여 및 버프 갱신
            _remainingTicks = 4;
            // Every hit resets the count to 4, so the whole pool, old and new, is spread over the
            // four ticks after the latest hit. Example: a hit of 100 gives a pool of 40. One tick
            // deals 10, leaving 30 with 3 ticks. A hit of 50 then makes the pool 50 with 4 ticks,
            // so the next tick deals 12.5.
            ActivateBuff();

            // 별도의 지연 틱 처리 코루틴이 없다면 가동
            if (_staggerCoroutine == null)
            {
                // A running coroutine reads the new pool and count on its next tick, so one
                // coroutine is enough.
                _staggerCoroutine = StartCoroutine(CProcessStaggerDamage());
            }

            // false is returned in every case.
            return false;
        }

        private void ActivateBuff()
        {
            if (!_buffActive)
            {
                AttachStatBonus(_buffBonus);
                _buffActive = true;
            }

            // 버프 HUD 스프라이트 갱신
            IconSpriteSet sprites = IconLoader.GetSprites(Item_24_UltraTenacity.Id, false);
            // 소수점 표기 없이 잔존량을 정수로 보여줌
            int displayAmount = (int)System.Math.Round(_staggerPool);
            // 남은 틱 수를 지속시간으로 전달
            CustomBuffHud.ShowBuff(Owner, "UltraTenacity_Stagger", sprites.miniIcon, _remainingTicks, displayAmount);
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
                CustomBuffHud.HideBuff(Owner, "UltraTenacity_Stagger");
            }
        }

        /// <summary>
        /// 1초마다 지연 풀의 1/n 양을 실시간 순수 대미지로 체력에 집행하는 코루틴
        /// </summary>
        private IEnumerator CProcessStaggerDamage()
        {
            // The first tick lands one second after the coroutine starts, not at once.
            while (_remainingTicks > 0 && _staggerPool > 0.0)
            {
                // 실시간 대기 (ChronometerBase)
                if (Chronometer.global != null)
                {
                    yield return Chronometer.global.WaitForSeconds(1.0f);
                }
                else
                {
                    yield return new WaitForSeconds(1.0f);
                }

                // 소유자 사망, 객체 파괴 등 실패 상황 조건 검사
                if (Owner == null || Owner.health == null || Owner.health.dead)
                {
                    // On death or a missing owner the loop stops, and the cleanup below drops the
                    // rest of the pool.
                    break;
                }

                // 남은 지연 틱 수와 남은 대미지 양에 따라 균등 분할량 산출
                double tickDamage = _staggerPool / _remainingTicks;
                // The share is computed before the count drops, so with 4 ticks and a pool of 40
                // each tick deals 10, and the last tick deals whatever remains.
                _remainingTicks -= 1;

                // SafeHealthHelper를 통해 체력에 직접 피해 적용
                SafeHealthHelper.TakeHealth(Owner, tickDamage, false);

                // 지연 잔량을 실제 집행한 만큼 감산 처리 (음수 보정 방지)
                _staggerPool = Math.Max(0.0, _staggerPool - tickDamage);

                // 지연이 모두 소진되지 않았다면 대기 시간과 수량을 감소시킨 버프 HUD로 갱신
                if (_remainingTicks > 0 && _staggerPool > 0.5)
                {
                    // At 0.5 or less the rounded amount would read 0, so the HUD is left as it is
                    // until DeactivateBuff hides it.
                    IconSpriteSet sprites = IconLoader.GetSprites(Item_24_UltraTenacity.Id, false);
                    int displayAmount = (int)System.Math.Round(_staggerPool);
                    CustomBuffHud.ShowBuff(Owner, "UltraTenacity_Stagger", sprites.miniIcon, _remainingTicks, displayAmount);
                }
            }

            // 수행 과제 종료 시 잔류 대미지 정리 및 버프 OFF
            _staggerPool = 0.0;
            _remainingTicks = 0;
            // Clearing the handle lets the next hit start a new coroutine.
            _staggerCoroutine = null;

            DeactivateBuff();
        }
    }
}
