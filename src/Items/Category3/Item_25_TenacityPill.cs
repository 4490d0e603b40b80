/*
 * Builds the unique item with id 25 and its behavior, which doubles the remaining time of shield
 * abilities and amplifies outgoing damage by 20% while the owner has shield. The behavior
 * subscribes to the health shield's onAdd. On equip and on every add, it scans the owner's ability
 * list and doubles remainTime of Shield and StackableShield instances not yet extended, recording
 * them in _extendedAbilities. HandleOnGiveDamage scales percentMultiplier by 1.2 when
 * shield.amount is above zero. The HUD icon is refreshed on equip, on each add and every 0.3
 * seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using Characters;
using Characters.Abilities;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public static class Item_25_TenacityPill
    {
        public const int Id = 25;
        public const string ItemName = "GalvoNix_25_TenacityPill";

        public static CustomItems.CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id, false);

            CustomItems.CustomItemReference item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "강인환";
            item.itemDescription = "획득하는 모든 방어막의 지속시간이 2배로 증가합니다.\n방어막을 보유하고 있는 동안 적에게 입히는 모든 피해가 20% 증폭됩니다.";
            item.itemLore = "이걸 먹으면 강해진다고?";
            item.rarity = Rarity.Unique;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)8;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)15;
            item.obtainable = true;
            item.needUnlock = false;

            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            item.stats = new Stat.Values();

            item.extraComponents = new System.Type[]
            {
                typeof(Item_25_Behavior)
            };

            return item;
        }
    }

    /// <summary>
    ///  - 직접 획득하는 모든 방어막의 지속 시간(remainTime)을 2배로 증가시킵니다.
    ///  - 방어막 보유 시 가하는 모든 피해량 20% 증폭.
    /// </summary>
    public class Item_25_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Instances already doubled. Checking this set means each instance is doubled once, even
        /// though every shield add rescans the whole list. Example: a remainTime of 8 becomes 16,
        /// and a later add leaves it at 16 rather than 32.
        /// </summary>
        private readonly HashSet<IAbilityInstance> _extendedAbilities = new HashSet<IAbilityInstance>();
        private float _hudUpdateTimer = 0f;

        /// <summary>
        /// 아이템 장착 시 델리게이트 등록
        /// </summary>
        protected override void OnEquipped()
        {
            // Cleared on equip so a re-equipped item extends the shields present at that moment
            // again.
            _extendedAbilities.Clear();
            if (Owner != null)
            {
                if (Owner.health != null && Owner.health.shield != null)
                {
                    Owner.health.shield.onAdd += HandleShieldAdded;
                }
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
            
            // Shields already running when the item is equipped are extended here, because onAdd
            // fires only for later ones.
            ExtendExistingShieldAbilities();
            UpdateHud();
        }

        /// <summary>
        /// 아이템 해제 시 델리게이트 해제
        /// </summary>
        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                if (Owner.health != null && Owner.health.shield != null)
                {
                    Owner.health.shield.onAdd -= HandleShieldAdded;
                }
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "TenacityPill_Amp");
            }
            _extendedAbilities.Clear();
        }

        protected override void OnUpdate()
        {
            float dt = (Chronometer.global != null) ? Chronometer.global.deltaTime : Time.deltaTime;
            _hudUpdateTimer += dt;
            // The HUD is polled every 0.3 seconds because nothing here reacts to the shield
            // running out. Resetting the timer to 0 drops any time left over past 0.3.
            if (_hudUpdateTimer >= 0.3f)
            {
                _hudUpdateTimer = 0f;
                UpdateHud();
            }
        }

        private void HandleShieldAdded(Characters.Shield.Instance instance)
        {
            // The added instance is not used; a full rescan catches any ability instance not yet
            // doubled.
            ExtendExistingShieldAbilities();
            UpdateHud();
        }

        private void ExtendExistingShieldAbilities()
        {
            if (Owner == null || Owner.ability == null) return;

            int count = Owner.ability.Count;
            for (int i = 0; i < count; i++)
            {
                IAbilityInstance ability = Owner.ability[i];
                if (ability == null || _extendedAbilities.Contains(ability)) continue;

                // Shield.Instance 및 StackableShield.Instance 타입을 모두 지원
                if (ability is Characters.Abilities.Shield.Instance shieldInstance)
                {
                    // 지속시간이 0 이하인 방어막은 건너뜀
                    if (shieldInstance.remainTime > 0f)
                    {
                        // Instances with no remaining time are neither doubled nor recorded, so a
                        // later scan can still extend them once their time is positive.
                        shieldInstance.remainTime *= 2.0f;
                        _extendedAbilities.Add(ability);
                    }
                }
                else if (ability is Characters.Abilities.StackableShield.Instance stackableInstance)
                {
                    if (stackableInstance.remainTime > 0f)
                    {
                        stackableInstance.remainTime *= 2.0f;
                        _extendedAbilities.Add(ability);
                    }
                }
            }
        }

        private void UpdateHud()
        {
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;

            if (Owner.health.shield.hasAny && Owner.health.shield.amount > 0)
            {
                IconSpriteSet sprites = IconLoader.GetSprites(Item_25_TenacityPill.Id, false);
                // A duration of 0 with the value 20, for the 20% shown on the icon.
                CustomBuffHud.ShowBuff(Owner, "TenacityPill_Amp", sprites.miniIcon, 0f, 20);
            }
            else
            {
                CustomBuffHud.HideBuff(Owner, "TenacityPill_Amp");
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (Owner != null && Owner.health != null && Owner.health.shield != null && Owner.health.shield.hasAny && Owner.health.shield.amount > 0)
            {
                // The same shield check as UpdateHud decides the bonus, so the icon and the
                // multiplier agree except between 0.3 second refreshes.
                damage.percentMultiplier *= 1.20;
            }
            // false is returned in every case.
            return false;
        }
    }
}
