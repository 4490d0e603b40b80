/*
 * Defines a common item that gives a permanent 20% dash cooldown speed bonus plus a 2-second, 25%
 * movement speed bonus for each dash started in the air. The behavior subscribes to the owner's
 * onStartAction event and filters for dash actions taken while not grounded. A coroutine ends the
 * temporary bonus, and a new air dash restarts it. _buffActive keeps the stat bonus applied at
 * most once, and OnUnequipped stops the coroutine before clearing everything.
 */
using System.Collections;
using UnityEngine;
using Characters;
using Characters.Actions;
using Characters.Stat;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category4
{
    public static class Item_29_HarpoonProstheticLeg
    {
        public const int Id = 29;
        public const string ItemName = "GalvoNix_29_HarpoonProstheticLeg";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = System.Guid.NewGuid().ToString(),
                
                itemName = "작살 의족",
                itemDescription = "대시 쿨다운 속도가 20% 증가합니다.\n" +
                                  "공중에서 대시하면 2초간 이동속도가 25% 증가합니다.",
                itemLore = "고래!!!!!!!!!!!!!!!!!!!!!",
                
                rarity = Rarity.Common,
                prefabKeyword1 = Inscription.Key.Dash,
                prefabKeyword2 = Inscription.Key.Jump,
                
                obtainable = true, 
                needUnlock = false,
                
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                
                stats = new Values(),
                extraComponents = new[] { typeof(Item_29_Behavior) }
            };

            return item;
        }
    }

    public class Item_29_Behavior : ItemBehaviorBase
    {
        private const float BuffDuration = 2f;
        
        private Values _passiveBonus;
        private Values _airDashSpeedBonus;
        
        /// <summary>
        /// Tracks whether _airDashSpeedBonus is attached, so that refreshing the buff never stacks
        /// it.
        /// </summary>
        private bool _buffActive = false;
        /// <summary>
        /// The running expiry coroutine, or null when no timer is pending.
        /// </summary>
        private Coroutine _buffCoroutine;

        protected override void Awake()
        {
            base.Awake();
            _passiveBonus = new Values(
                new Value(Category.PercentPoint, Kind.DashCooldownSpeed, 0.20)
            );
            _airDashSpeedBonus = new Values(
                new Value(Category.PercentPoint, Kind.MovementSpeed, 0.25)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveBonus);
            _buffActive = false;

            if (Owner != null)
            {
                Owner.onStartAction += HandleStartAction;
            }
        }

        protected override void OnUnequipped()
        {
            DetachStatBonus(_passiveBonus);
            
            if (Owner != null)
            {
                Owner.onStartAction -= HandleStartAction;
            }

            // Stops the timer first, so it cannot fire DeactivateBuff after unequip.
            if (_buffCoroutine != null)
            {
                StopCoroutine(_buffCoroutine);
                _buffCoroutine = null;
            }
            DeactivateBuff();
        }

        private void HandleStartAction(Characters.Actions.Action action)
        {
            // Ignores every action that is not of the Dash type.
            if (action == null || action.type != Characters.Actions.Action.Type.Dash) return;
            
            if (Owner == null || Owner.movement == null) return;

            // The grounded check happens at the moment the dash starts; a ground dash grants
            // nothing.
            if (!Owner.movement.isGrounded)
            {
                TriggerAirDashBuff();
            }
        }

        private void TriggerAirDashBuff()
        {
            // Cancelling the old timer refreshes the duration. For example, air dashes at t=0 and
            // t=1.5 keep the bonus until t=3.5.
            if (_buffCoroutine != null)
            {
                StopCoroutine(_buffCoroutine);
            }

            ActivateBuff();
            _buffCoroutine = StartCoroutine(CBuffTimer(BuffDuration));
        }

        private void ActivateBuff()
        {
            // The stat is attached only once, but the icon is reshown every time so its duration
            // restarts.
            if (!_buffActive)
            {
                AttachStatBonus(_airDashSpeedBonus);
                _buffActive = true;
            }
            
            var sprites = IconLoader.GetSprites(Item_29_HarpoonProstheticLeg.Id);
            CustomBuffHud.ShowBuff(
                Owner,
                id: "Harpoon_SpeedBoost",
                icon: sprites.miniIcon,
                duration: BuffDuration,
                priority: 1
            );
        }

        private void DeactivateBuff()
        {
            if (_buffActive)
            {
                DetachStatBonus(_airDashSpeedBonus);
                _buffActive = false;
            }
            
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Harpoon_SpeedBoost");
            }
        }

        private IEnumerator CBuffTimer(float duration)
        {
            // Prefers the game's global chronometer for the wait and falls back to Unity's
            // WaitForSeconds when it is absent.
            if (Chronometer.global != null)
            {
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            // Clears the bonus and icon, then drops the handle, since this coroutine has finished.
            DeactivateBuff();
            _buffCoroutine = null;
        }
    }
}
