/*
 * Gives the owner a 25% outgoing damage multiplier and a 25% incoming damage cut whenever exactly
 * one spawned enemy remains, and shows an icon while that holds. OnEquipped hooks the owner's
 * outgoing damage and, if present, health's incoming damage; OnUnequipped removes both hooks and
 * hides the icon. The damage handlers check the enemy count on every hit. The icon is refreshed by
 * CheckCondition on equip and then every 0.2 seconds from OnUpdate, so it can trail the real state
 * by up to that interval.
 */
using Characters;
using Level;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category2
{
    public class Item_16_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// True while the duel icon is shown; CheckCondition calls ShowBuff or HideBuff only when
        /// the enemy state disagrees with this flag, so the HUD is not re-sent on every check.
        /// </summary>
        private bool _isHudActive;
        private float _checkTimer;

        protected override void OnEquipped()
        {
            _isHudActive = false;
            _checkTimer = 0f;

            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);

                if (Owner.health != null && Owner.health.onTakeDamage != null)
                {
                    Owner.health.onTakeDamage.Add(0, HandleOnTakeDamage);
                }
            }

            CheckCondition();
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);

                if (Owner.health != null && Owner.health.onTakeDamage != null)
                {
                    Owner.health.onTakeDamage.Remove(HandleOnTakeDamage);
                }

                CustomBuffHud.HideBuff(Owner, "FeatherOfProof_Duel");
            }

            _isHudActive = false;
        }

        protected override void OnUpdate()
        {
            // Uses the global Chronometer delta when one exists, otherwise Unity's frame delta.
            float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
            _checkTimer += dt;

            // Throttles the map query: with 0.016 s frames the timer reaches 0.2 on the 13th
            // frame.
            if (_checkTimer >= 0.2f)
            {
                _checkTimer = 0f;
                CheckCondition();
            }
        }

        private bool IsSingleEnemyRemaining()
        {
            // With no map or wave container, there is no duel, so the icon and both damage changes
            // stay off.
            if (Map.Instance == null || Map.Instance.waveContainer == null)
            {
                return false;
            }

            return Map.Instance.waveContainer.GetAllSpawnedEnemiesCount() == 1;
        }

        private void CheckCondition()
        {
            if (Owner == null) return;

            bool isSingleEnemy = IsSingleEnemyRemaining();

            if (isSingleEnemy && !_isHudActive)
            {
                _isHudActive = true;
                var sprites = IconLoader.GetSprites(Item_16_FeatherOfProof.Id);
                CustomBuffHud.ShowBuff(Owner, "FeatherOfProof_Duel", sprites.miniIcon, 0f);
            }
            else if (!isSingleEnemy && _isHudActive)
            {
                _isHudActive = false;
                CustomBuffHud.HideBuff(Owner, "FeatherOfProof_Duel");
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (IsSingleEnemyRemaining())
            {
                // A percentMultiplier of 1.0 becomes 1.25.
                damage.percentMultiplier *= 1.25;
            }

            return false;
        }

        private bool HandleOnTakeDamage(ref Damage damage)
        {
            if (IsSingleEnemyRemaining())
            {
                // A percentMultiplier of 1.0 becomes 0.75.
                damage.percentMultiplier *= 0.75;
            }

            return false;
        }
    }
}
