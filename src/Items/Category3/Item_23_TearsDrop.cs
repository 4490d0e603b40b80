/*
 * Builds the rare item with id 23 and its behavior, which cuts the remaining cooldown of the
 * current weapon's skills when the owner takes health damage. Create fills a CustomItemReference
 * with its text, rarity, keyword keys, icons from IconLoader, empty stats and Item_23_Behavior as
 * the extra component. The behavior listens to onTookDamage, walks the current weapon's skills and
 * calls ReduceCooldownPercent on those still cooling down. If at least one was cut, a 3 second
 * internal cooldown starts; OnUpdate ticks it down and shows a ready icon when it ends.
 */
using Characters;
using Characters.Gear;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Gear.Weapons;
using GameResources;
using CallaDex.Core;
using UnityEngine;

namespace CallaDex.Items.Category3
{
    public static class Item_23_TearsDrop
    {
        public const int Id = 23;
        public const string ItemName = "GalvoNix_23_TearsDrop";

        public static CustomItems.CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id, false);

            CustomItems.CustomItemReference item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            // A new GUID is generated on each Create call, so two calls give different guid
            // values.
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "울음 방울";
            item.itemDescription = "체력에 피해를 입을 때마다(방어막 감소 제외) 쿨타임 중인 모든 스킬의 남은 쿨타임이 35% 감소합니다. (쿨타임: 3초)";
            item.itemLore = "모든 슬픔과 눈물을 그러모아, 대신 울어드릴 수 있다면…";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)25;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)18;
            item.obtainable = true;
            item.needUnlock = false;

            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            // Empty stat values: the reference itself grants no stats.
            item.stats = new Stat.Values();

            item.extraComponents = new System.Type[]
            {
                typeof(Item_23_Behavior)
            };

            return item;
        }
    }

    /// <summary>
    /// Item 23: 울음 방울 (TearsDrop)
    /// 체력에 피해를 입을 때마다 (방어막 감소 제외) 쿨타임 중인 기술 전체의 남은 쿨타임을 35% 줄입니다. (내부 쿨타임: 3초)
    /// </summary>
    public class Item_23_Behavior : ItemBehaviorBase
    {
        // 내부 쿨타임 (3초)
        private const float CooldownDuration = 3.0f;

        // 현재 내부 쿨타임 남은 시간
        private float _cooldownTimer = 0.0f;

        /// <summary>
        /// 아이템 장착 시 체력 피해 이벤트(onTookDamage) 구독 및 내부 타이머 초기화
        /// </summary>
        protected override void OnEquipped()
        {
            // Starting at zero means the first qualifying hit after equipping triggers at once.
            _cooldownTimer = 0.0f;

            if (Owner != null && Owner.health != null)
            {
                Owner.health.onTookDamage += HandleOnTookDamage;
            }
        }

        /// <summary>
        /// 아이템 해제 시 체력 피해 이벤트 구독 해제 및 HUD 정리
        /// </summary>
        protected override void OnUnequipped()
        {
            if (Owner != null && Owner.health != null)
            {
                Owner.health.onTookDamage -= HandleOnTookDamage;
                // The ready icon is hidden together with the unsubscribe so no icon remains after
                // the item is removed.
                CustomBuffHud.HideBuff(Owner, "TearsDrop_Ready");
            }
            _cooldownTimer = 0.0f;
        }

        /// <summary>
        /// 프레임마다 내부 쿨타임 갱신
        /// </summary>
        protected override void OnUpdate()
        {
            // Chronometer.global's delta is used when present so the internal cooldown follows the
            // game clock.
            float dt = (Chronometer.global != null) ? Chronometer.global.deltaTime : Time.deltaTime;

            if (_cooldownTimer > 0.0f)
            {
                _cooldownTimer -= dt;
                if (_cooldownTimer <= 0.0f)
                {
                    // Clamping to zero keeps the timer > 0 check in HandleOnTookDamage exact, and
                    // the ready icon is shown only on the frame the countdown ends.
                    _cooldownTimer = 0.0f;
                    
                    // 준비 완료 상태로 HUD 출력
                    UpdateReadyHud();
                }
            }
        }

        /// <summary>
        /// 준비 완료 상태 HUD 생성
        /// </summary>
        private void UpdateReadyHud()
        {
            if (Owner != null)
            {
                IconSpriteSet sprites = IconLoader.GetSprites(Item_23_TearsDrop.Id, false);
                CustomBuffHud.ShowBuff(Owner, "TearsDrop_Ready", sprites.miniIcon, 0.0f, 1);
            }
        }

        /// <summary>
        /// 체력 피해를 입었을 때 트리거
        /// </summary>
        private void HandleOnTookDamage(in Damage originalDamage, in Damage tookDamage, double damageDealt)
        {
            // 1 미만의 체력 피해에는 발동하지 않음
            if (damageDealt < 1.0)
            {
                // Hits that take less than 1 from health, including hits that deal nothing to
                // health, are ignored.
                return;
            }

            // 내부 쿨타임 중일 경우 기능 비활성화
            if (_cooldownTimer > 0.0f)
            {
                return;
            }

            // 캐릭터 및 무기 참조 유효성 확인
            if (Owner == null || Owner.playerComponents == null || Owner.playerComponents.inventory == null)
            {
                return;
            }

            // Only the weapon in weapon.current is inspected; skills of any other weapon keep
            // their cooldowns.
            Weapon currentWeapon = Owner.playerComponents.inventory.weapon.current;
            if (currentWeapon == null || currentWeapon.currentSkills == null)
            {
                return;
            }

            // 장착 중인 스킬 전체 순회
            bool reducedAny = false;
            foreach (SkillInfo skillInfo in currentWeapon.currentSkills)
            {
                if (skillInfo == null || skillInfo.action == null || skillInfo.action.cooldown == null)
                {
                    continue;
                }

                Characters.Cooldowns.Time cooldownTime = skillInfo.action.cooldown.time;

                // 쿨타임이 남아있는 스킬에 한해서만 남은 쿨타임 35% 감소
                if (cooldownTime != null && cooldownTime.remainTime > 0f)
                {
                    // The argument 0.35 matches the 35% in the item text. Skills with no remaining
                    // time are skipped, so a hit while nothing is cooling down is not spent.
                    cooldownTime.ReduceCooldownPercent(0.35f);
                    reducedAny = true;
                }
            }

            // The internal cooldown starts only when some skill was actually reduced, so a hit
            // while every skill is ready leaves the effect available for the next hit.
            if (reducedAny)
            {
                // 시전 성공 시 내부 쿨타임 3초 시작 및 버프 HUD 정리
                _cooldownTimer = CooldownDuration;
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "TearsDrop_Ready");
                }
            }
        }
    }
}
