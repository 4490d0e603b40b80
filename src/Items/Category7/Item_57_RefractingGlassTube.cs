/*
 * Defines a rare item whose behavior, each time a skill starts, cuts the remaining cooldown of the
 * other of the weapon's first two skills by a quarter, at most once every two seconds. Create
 * builds the item reference with this item's sprites and attaches Item_57_Behavior as an extra
 * component. The behavior subscribes to the owner's action-start event on equip and unsubscribes
 * on unequip. _nextAvailableTime gates how often it can trigger, and a HUD icon keyed
 * "RefractingGlassTube_Ready" shows that gate while it runs.
 */
using Characters.Actions;
using Characters.Gear.Weapons;
using UnityEngine;
using CallaDex.Core;
using CustomItems;
using Characters.Gear.Synergy.Inscriptions;
using System;
namespace CallaDex.Items.Category7
{
    // 아이템 정의
    public static class Item_57_RefractingGlassTube
    {
        /// <summary>
        /// The same Id loads the item's sprites here and the HUD mini icon in the behavior.
        /// </summary>
        public const int Id = 57;
        public const string ItemName = "GalvoNix_57_RefractingGlassTube";

        /// <summary>
        /// Each call produces a fresh random guid, so two calls never return references with the
        /// same guid.
        /// </summary>
        public static CustomItemReference Create()
        {
            var sprite = IconLoader.GetSprites(Id);
            return new CustomItemReference
            {
                // 조사 결과 'name' 필드와 'guid'가 필수
                name = ItemName,
                guid = System.Guid.NewGuid().ToString(),

                // [CustomItemReference 데이터 매핑]
                itemName = "\uad74\uc808 \uc720\ub9ac\uad00",
                itemDescription = "1번 스킬을 사용하면 2번 스킬의 남은 쿨타임이 25% 감소하고, 2번 스킬을 사용하면 1번 스킬의 남은 쿨타임이 25% 감소합니다.\n(쿨타임: 2초)",
                itemLore = "마히스 에깊 나오기 전엔 있는지도 몰랐음",

                // [Gear 기본 정보 매핑]
                rarity = Rarity.Rare,
                prefabKeyword1 = Inscription.Key.Epilogue,
                prefabKeyword2 = Inscription.Key.Mysterious,
                obtainable = true,
                needUnlock = false,

                // 스프라이트 적용
                icon = sprite.icon,
                thumbnail = sprite.thumbnail,
                miniIcon = sprite.miniIcon,

                // [스텟 보너스]
                stats = new Characters.Stat.Values(),

                // [행동 컴포넌트 연결]
                extraComponents = new Type[] { typeof(Item_57_Behavior) }
            };
        }
    }

    // 아이템 동작 로직
    public class Item_57_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Time.time after which the effect may fire again; 0 means it is ready at once.
        /// </summary>
        private float _nextAvailableTime;
        private const float Cooldown = 2.0f;
        /// <summary>
        /// Fraction of the partner skill's remaining time to remove: with 8 s left, 2 s is cut and
        /// 6 s remain.
        /// </summary>
        private const float CooldownReductionPercent = 0.25f;

        /// <summary>
        /// Clears the gate so a re-equipped item is ready immediately, even if it was unequipped
        /// mid-cooldown.
        /// </summary>
        protected override void OnEquipped()
        {
            _nextAvailableTime = 0f;
            if (Owner != null)
            {
                // 행동이 시작될 때 체크
                Owner.onStartAction += HandleStartAction;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
                // The key must match the one used in HandleStartAction, or the icon would stay
                // after unequipping.
                CustomBuffHud.HideBuff(Owner, "RefractingGlassTube_Ready");
            }
        }

        /// <summary>
        /// Works only on the weapon's first two skill slots: it finds which one started, then
        /// shortens the other's cooldown.
        /// </summary>
        private void HandleStartAction(Characters.Actions.Action action)
        {
            if (action == null || action.type != Characters.Actions.Action.Type.Skill) return;

            // 쿨타임 체크
            if (Time.time < _nextAvailableTime) return;

            // 1. 무기 및 스킬 리스트 확인
            var weapon = Owner?.playerComponents?.inventory?.weapon?.current;
            // Any missing link in the owner-to-weapon chain ends the handler silently.
            if (weapon == null || weapon.currentSkills == null) return;

            // 무기의 스킬 n개의 정보
            if (weapon.currentSkills.Count < 2) return;

            var skill1 = weapon.currentSkills[0];
            var skill2 = weapon.currentSkills[1];
            if (skill1 == null || skill2 == null) return;

            // 2. 방금 사용한 스킬 인덱스 찾기
            int usedIndex = -1;
            // A skill action that matches neither slot 0 nor slot 1 leaves usedIndex at -1 and
            // exits below.
            if (skill1.action == action) usedIndex = 0;
            else if (skill2.action == action) usedIndex = 1;

            if (usedIndex == -1) return;

            // 3. 짝꿍 스킬 찾기 (반대편 인덱스)
            int otherIndex = (usedIndex == 0) ? 1 : 0;
            var otherSkill = weapon.currentSkills[otherIndex];

            // A partner skill without a time-based cooldown is skipped, and the gate stays open.
            if (otherSkill?.action?.cooldown?.time != null)
            {
                Characters.Cooldowns.Time cd = otherSkill.action.cooldown.time;

                // If the partner is already ready, nothing is cut and the internal cooldown does
                // not start, so the trigger is not spent.
                if (cd.remainTime > 0)
                {
                    // 공식 API 사용: 남은 시간의 25% 감소
                    cd.ReduceCooldown(cd.remainTime * CooldownReductionPercent);

                    // 발동! 내부 쿨타임 시작
                    _nextAvailableTime = Time.time + Cooldown;

                    // 쿨타임 HUD 표시
                    var sprite = IconLoader.GetSprites(Item_57_RefractingGlassTube.Id);
                    // The icon's duration equals Cooldown, so it disappears when the gate opens
                    // again.
                    CustomBuffHud.ShowBuff(Owner, "RefractingGlassTube_Ready", sprite.miniIcon, Cooldown);
                }
            }
        }
    }
}
