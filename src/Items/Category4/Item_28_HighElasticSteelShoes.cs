/*
 * Defines a common item whose behavior grants 20% movement speed and 20% basic attack speed while
 * the owner is airborne. OnUpdate re-checks the owner's grounded state every frame. AttachBonus
 * and DetachBonus are made idempotent by a single flag, which also drives the buff icon.
 */
using UnityEngine;
using Characters;
using Characters.Stat;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category4
{
    public static class Item_28_HighElasticSteelShoes
    {
        public const int Id = 28;
        public const string ItemName = "GalvoNix_28_HighElasticSteelShoes";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = System.Guid.NewGuid().ToString(),
                
                itemName = "고탄성강 신발",
                itemDescription = "공중에 있을 때 이동속도가 20% 증가하고, 공중에서 적에게 가하는 기본공격의 공격속도가 20% 증가합니다.",
                itemLore = "그냥 잘 튕기는 신발아니야?",
                
                rarity = Rarity.Common,
                prefabKeyword1 = Inscription.Key.Jump,
                prefabKeyword2 = Inscription.Key.BasicAttack,
                
                obtainable = true, 
                needUnlock = false,
                
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                
                stats = new Values(),
                extraComponents = new[] { typeof(Item_28_Behavior) }
            };

            return item;
        }
    }

    public class Item_28_Behavior : ItemBehaviorBase
    {
        private Values _airBonus;
        /// <summary>
        /// True only while _airBonus is applied. It keeps the attach and detach calls from applying
        /// or removing the bonus twice.
        /// </summary>
        private bool _bonusAttached = false;

        protected override void Awake()
        {
            base.Awake();
            _airBonus = new Values(
                new Value(Category.PercentPoint, Kind.MovementSpeed, 0.20),
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, 0.20)
            );
        }

        protected override void OnEquipped()
        {
            // Clears the flag so the first UpdateAirState call attaches the bonus if the owner is
            // already in the air.
            _bonusAttached = false;
            UpdateAirState();
        }

        protected override void OnUnequipped()
        {
            DetachBonus();
        }

        protected override void OnUpdate()
        {
            UpdateAirState();
        }

        private void UpdateAirState()
        {
            // With no owner or movement component there is no state to read, so any active bonus
            // is removed.
            if (Owner == null || Owner.movement == null)
            {
                DetachBonus();
                return;
            }

            // isGrounded 속성을 사용
            if (!Owner.movement.isGrounded)
            {
                AttachBonus();
            }
            else
            {
                DetachBonus();
            }
        }

        private void AttachBonus()
        {
            // This early return makes per-frame calls cheap while the owner stays airborne.
            if (_bonusAttached) return;
            AttachStatBonus(_airBonus);
            _bonusAttached = true;

            var sprites = IconLoader.GetSprites(Item_28_HighElasticSteelShoes.Id);
            CustomBuffHud.ShowBuff(
                Owner,
                id: "HighElastic_AirBoost",
                icon: sprites.miniIcon,
                duration: 0f,
                priority: 1
            );
        }

        private void DetachBonus()
        {
            // Likewise, repeated calls while grounded do nothing.
            if (!_bonusAttached) return;
            DetachStatBonus(_airBonus);
            _bonusAttached = false;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "HighElastic_AirBoost");
            }
        }
    }
}
