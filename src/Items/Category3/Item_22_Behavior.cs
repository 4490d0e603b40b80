/*
 * Turns overhealing into a capped temporary shield that belongs to this item. HandleOnHealed adds
 * the overflow up to a total of 40. It registers the running total with the owner's shield under
 * this component as key and restarts a 15 second expiry coroutine. HandleOnTookDamage lowers the
 * tracked amount when the owner's shield drops below it. CExpireShield and OnUnequipped remove the
 * entry and hide the HUD icon. _currentProvidedShield, _shieldExpireCoroutine and
 * _hudRemainingTime are shared by all these paths; OnUpdate only counts down the time that the
 * damage handler passes to the HUD.
 */
using System.Collections;
using UnityEngine;
using Characters;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    /// <summary>
    ///  - 최대 40 한계치 내에서 초과 회복량만큼 방어막을 생성합니다.
    ///  - 마지막 생성 후 15초 경과 시 소멸.
    ///  - 피해로 방어막이 줄어들면 보유 수치도 함께 줄어듭니다.
    /// </summary>
    public class Item_22_Behavior : ItemBehaviorBase
    {
        // 획득 가능한 최대 임시 방어막 제한치
        private const float MaxShieldCap = 40f;
        // 방어막 유지/만료 시간
        private const float ShieldDuration = 15f;

        // 현재 토넬로(Tornelo) 유래로 생성되어 보유 중인 방어막의 양
        private float _currentProvidedShield = 0f;
        // 방어막 만료 타이머 코루틴 핸들러
        private Coroutine _shieldExpireCoroutine = null;
        /// <summary>
        /// Seconds left as shown on the HUD. It is set to 15 on each new shield and counted down in
        /// OnUpdate, so HUD refreshes after damage show the time actually left rather than a fresh
        /// 15.
        /// </summary>
        private float _hudRemainingTime = 0f;

        protected override void OnEquipped()
         {
            _currentProvidedShield = 0f;
            _hudRemainingTime = 0f;
            if (Owner != null && Owner.health != null)
            {
                // Both handlers are attached only when health exists at equip time; if it is null,
                // nothing here reacts to heals or damage.
                Owner.health.onHealed += HandleOnHealed;
                Owner.health.onTookDamage += HandleOnTookDamage;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null && Owner.health != null)
            {
                Owner.health.onHealed -= HandleOnHealed;
                Owner.health.onTookDamage -= HandleOnTookDamage;
            }

            // 타이머 정리
            if (_shieldExpireCoroutine != null)
            {
                // The expiry timer is stopped first so a pending expiry cannot fire after unequip
                // and remove or hide anything later.
                StopCoroutine(_shieldExpireCoroutine);
                _shieldExpireCoroutine = null;
            }

            // 보유 중인 토넬로 방어막 제거
            RemoveShield();
            _currentProvidedShield = 0f;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "TornBloodBag_Shield");
            }
        }

        /// <summary>
        /// 피해를 받을 때 방어막 수치를 정확히 동기화 및 정리한다.
        /// </summary>
        private void HandleOnTookDamage(in Damage originalDamage, in Damage tookDamage, double damageDealt)
        {
            if (_currentProvidedShield <= 0f) return;
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;

            // shield.amount is the owner's whole shield, which may include other sources, so it is
            // only used to lower the tracked amount, never to raise it. Example: with 20 tracked,
            // a total of 12 makes the tracked amount 12, while a total of 50 leaves it at 20.
            double currentVal = Owner.health.shield.amount;
            if (currentVal < _currentProvidedShield)
            {
                _currentProvidedShield = (float)currentVal;
            }

            if (_currentProvidedShield <= 0f)
            {
                // Once the tracked share is spent, the entry, the timer and the icon are all
                // cleared, so the next overheal starts from zero with the full 40 of room.
                RemoveShield();
                if (_shieldExpireCoroutine != null)
                {
                    StopCoroutine(_shieldExpireCoroutine);
                    _shieldExpireCoroutine = null;
                }
                _hudRemainingTime = 0f;
                CustomBuffHud.HideBuff(Owner, "TornBloodBag_Shield");
            }
            else
            {
                // _hudRemainingTime은 유지하여 UI를 갱신
                IconSpriteSet sprites = IconLoader.GetSprites(Item_22_TornBloodBag.Id, false);
                // Refreshes the icon with the counted-down time and the rounded amount, so 12.4
                // shows as 12.
                CustomBuffHud.ShowBuff(Owner, "TornBloodBag_Shield", sprites.miniIcon, _hudRemainingTime, (int)System.Math.Round(_currentProvidedShield));
            }
        }

        /// <summary>
        /// 주기적으로 Chronometer.global.deltaTime을 체크하여 동기화하는 버프 타이머 갱신
        /// </summary>
        protected override void OnUpdate()
        {
            if (_hudRemainingTime > 0f)
            {
                float dt = (Chronometer.global != null) ? Chronometer.global.deltaTime : Time.deltaTime;
                _hudRemainingTime -= dt;
            }
        }

        /// <summary>
        /// 소유자가 회복했을 때, Health 클래스의 onHealed 이벤트를 통해 초과 회복량만큼 방어막을 생성한다.
        /// </summary>
        private void HandleOnHealed(double healed, double overHealed)
        {
            // 체력이 전부 차 있어 초과 회복(Potential Heal) 량이 0 이하인 경우 방어막 생성 생략
            if (overHealed <= 0.0) return;

            // 캐릭터 플레이어 객체 및 방어막 시스템 참조 유효성 확인
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;

            // 아이템 한계치(40) 중 현재 남은 보충 가능 수치에 따라 Cap(한계치) 처리 로직 적용
            float remainingCap = Mathf.Max(0f, MaxShieldCap - _currentProvidedShield);
            // Example: with 30 tracked and an overheal of 25, the room is 10, so 10 is added and
            // the total becomes 40. With 40 tracked, every later overheal returns here until
            // expiry or depletion.
            if (remainingCap <= 0f) return; // 한계치를 채웠으면 추가 생성 중지

            // 실제 생성할 방어막 수치: 초과 회복량과 남은 한계치 중 더 작은 수치로 지급
            float shieldAmountToAdd = Mathf.Min(remainingCap, (float)overHealed);

            // 획득한 임시 방어량 보유치 누적 반영
            _currentProvidedShield += shieldAmountToAdd;

            // 메인 치유 방어막 이니셜라이저에 키값 구분하여 동적으로 추가/갱신
            Owner.health.shield.AddOrUpdate(this, _currentProvidedShield, null);

            // 15초 만료 타이머 코루틴 시작 및 갱신
            if (_shieldExpireCoroutine != null)
            {
                // An existing expiry is stopped so each overheal gives the whole shield a fresh 15
                // seconds and an older timer cannot end it early.
                StopCoroutine(_shieldExpireCoroutine);
            }
            _hudRemainingTime = ShieldDuration;
            _shieldExpireCoroutine = StartCoroutine(CExpireShield(ShieldDuration));
            
            // 전용 ID로 HUD 갱신
            IconSpriteSet sprites = IconLoader.GetSprites(Item_22_TornBloodBag.Id, false);
            CustomBuffHud.ShowBuff(Owner, "TornBloodBag_Shield", sprites.miniIcon, ShieldDuration, (int)System.Math.Round(_currentProvidedShield));
        }

        /// <summary>
        /// 15초 경과 시 지급하였던 체력 방어막을 제거하는 코루틴
        /// </summary>
        private IEnumerator CExpireShield(float duration)
        {
            // 게임 내 시간 정지 및 슬로우 모션에 유연하게 대응하는 타이머 대기
            if (Chronometer.global != null)
            {
                // Chronometer.global's wait is used when present so the delay follows the game
                // clock; Unity's WaitForSeconds is the fallback.
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            // 15초 지속 경과 후 소멸 처리
            RemoveShield();
            // Clearing the tracked amount lets the cap start again from 40 on the next overheal.
            _currentProvidedShield = 0f;
            _shieldExpireCoroutine = null;
            _hudRemainingTime = 0f;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "TornBloodBag_Shield");
            }
        }

        /// <summary>
        /// 방어막 제거/해체 처리: 방어막 이니셜라이저에서 이 아이템 인스턴스의 참조 지분을 제거한다.
        /// </summary>
        private void RemoveShield()
        {
            if (Owner != null && Owner.health != null && Owner.health.shield != null)
            {
                // Removing by this instance drops the entry that AddOrUpdate registered under the
                // same key.
                Owner.health.shield.Remove(this);
            }
        }
    }
}
