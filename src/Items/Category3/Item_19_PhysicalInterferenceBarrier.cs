/*
 * Defines a common item whose behaviour gives the owner a short shield when a map finishes loading
 * and fading in, and raises attack and movement speed while a shield is up. Create builds the item
 * reference and lists the behaviour as an extra component. The behaviour re-evaluates the speed
 * bonus on shield add, update and remove events, after damage, and every frame. A coroutine
 * removes the item's own shield once its duration elapses.
 */
using Characters.Stat;
using UnityEngine;
using UnityEngine.SceneManagement;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public static class Item_19_PhysicalInterferenceBarrier
    {
        public const int Id = 19;
        public const string ItemName = "GalvoNix_19_PhysicalInterferenceBarrier";

        public static CustomItems.CustomItemReference Create()
        {
            // Icons come from the loader keyed by this item's Id.
            IconSpriteSet icons = IconLoader.GetSprites(Id);

            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            // A new GUID is generated on every call, so two Create calls yield references with
            // different guids.
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "물리 간섭 보호장";
            item.itemDescription = "맵 입장 시 5초간 유지되는 10의 방어막을 얻습니다.\n방어막을 보유하고 있는 동안 공격속도와 이동속도가 15% 증가합니다.";
            item.itemLore = "이 쥐꼬리만한 보호막을 어디에 쓰라고?";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Shield;
            item.prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.AdditionalAttackSpeed;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            // The item carries no flat stats; its whole effect comes from the behaviour added
            // through extraComponents.
            item.stats = new Values(new Value[0]);
            item.extraComponents = new System.Type[] { typeof(Item_19_Behavior) };

            return item;
        }
    }

    public class Item_19_Behavior : ItemBehaviorBase
    {
        private const float ShieldDuration = 5f;
        private const float ShieldAmount = 10f;

        private Values _conditionalBonus;
        private bool _bonusAttached;
        /// <summary>
        /// Handle to the pending expiry timer, kept so a later map entry or an unequip can stop it
        /// before it removes the shield.
        /// </summary>
        private Coroutine _shieldExpireCoroutine;

        protected override void Awake()
        {
            base.Awake();
            _conditionalBonus = new Values(
                new Value(Category.PercentPoint, Kind.BasicAttackSpeed, 0.15),
                new Value(Category.PercentPoint, Kind.MovementSpeed, 0.15)
            );
        }

        protected override void OnEquipped()
        {
            // Null-conditional access covers a missing service singleton or level manager; in that
            // case the map-entry handler is not subscribed and no entry shield is granted.
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapEntered;
            }
            SubscribeShieldEvents();
            // Evaluated immediately so a shield the owner already holds grants the bonus without
            // waiting for the next event.
            UpdateShieldState();
        }

        protected override void OnUnequipped()
        {
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapEntered;
            }
            // Events are dropped before the shield is removed, so the removal below no longer
            // reaches HandleShieldChanged and the bonus has to be detached explicitly afterwards.
            UnsubscribeShieldEvents();
            if (_shieldExpireCoroutine != null)
            {
                StopCoroutine(_shieldExpireCoroutine);
                _shieldExpireCoroutine = null;
            }
            RemoveShield();
            DetachConditionalBonus();
        }

        private void SubscribeShieldEvents()
        {
            if (Owner != null && Owner.health != null)
            {
                if (Owner.health.shield != null)
                {
                    Owner.health.shield.onAdd += HandleShieldChanged;
                    Owner.health.shield.onUpdate += HandleShieldChanged;
                    Owner.health.shield.onRemove += HandleShieldChanged;
                }
                // Damage can drain a shield, so the bonus is re-checked after each hit as well as
                // on shield events.
                Owner.health.onTookDamage += HandleOwnerTookDamage;
            }
        }

        private void UnsubscribeShieldEvents()
        {
            if (Owner != null && Owner.health != null)
            {
                if (Owner.health.shield != null)
                {
                    Owner.health.shield.onAdd -= HandleShieldChanged;
                    Owner.health.shield.onUpdate -= HandleShieldChanged;
                    Owner.health.shield.onRemove -= HandleShieldChanged;
                }
                Owner.health.onTookDamage -= HandleOwnerTookDamage;
            }
        }

        private void HandleShieldChanged(Characters.Shield.Instance instance)
        {
            UpdateShieldState();
        }

        private void HandleOwnerTookDamage(in Characters.Damage originalDamage, in Characters.Damage tookDamage, double damageDealt)
        {
            UpdateShieldState();
        }

        private void HandleMapEntered()
        {
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;

            // The old timer is stopped first so it cannot remove the refreshed shield early.
            // Entering at 0 s and again at 3 s keeps the 10-point shield until 8 s, not 5 s.
            if (_shieldExpireCoroutine != null)
            {
                StopCoroutine(_shieldExpireCoroutine);
            }

            // The shield is keyed by this component, the same key RemoveShield later passes to
            // Remove.
            Owner.health.shield.AddOrUpdate(this, ShieldAmount);
            _shieldExpireCoroutine = StartCoroutine(CExpireShield(ShieldDuration));

            UpdateShieldState();
        }

        private System.Collections.IEnumerator CExpireShield(float duration)
        {
            // Waits on the global chronometer when one exists, otherwise on Unity's own
            // WaitForSeconds.
            if (Chronometer.global != null)
            {
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }
            
            RemoveShield();
            // Clearing the handle marks that no timer is pending, so later unequips or map entries
            // do not try to stop a finished coroutine.
            _shieldExpireCoroutine = null;
            UpdateShieldState();
        }

        private void RemoveShield()
        {
            if (Owner != null && Owner.health != null && Owner.health.shield != null)
            {
                Owner.health.shield.Remove(this);
            }
        }

        protected override void OnUpdate()
        {
            UpdateShieldState();
        }

        private void UpdateShieldState()
        {
            if (Owner == null || Owner.health == null || Owner.health.shield == null)
            {
                DetachConditionalBonus();
                return;
            }

            // This checks the owner's shield as a whole, so a positive shield from any other
            // source also keeps the speed bonus on.
            bool hasShield = Owner.health.shield.hasAny && Owner.health.shield.amount > 0;
            if (hasShield)
            {
                AttachConditionalBonus();
            }
            else
            {
                DetachConditionalBonus();
            }
        }

        private void AttachConditionalBonus()
        {
            // The flag makes repeated calls from events and per-frame polling attach the bonus and
            // show the HUD entry only once.
            if (_bonusAttached) return;
            AttachStatBonus(_conditionalBonus);
            _bonusAttached = true;

            IconSpriteSet icons = IconLoader.GetSprites(Item_19_PhysicalInterferenceBarrier.Id);
            CustomBuffHud.ShowBuff(Owner, "Barrier_SpeedBoost", icons.miniIcon, 0f, 1);
        }

        private void DetachConditionalBonus()
        {
            if (!_bonusAttached) return;
            DetachStatBonus(_conditionalBonus);
            _bonusAttached = false;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Barrier_SpeedBoost");
            }
        }
    }
}
