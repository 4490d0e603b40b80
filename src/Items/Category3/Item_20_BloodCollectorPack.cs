/*
 * Defines a common item that gives the owner a 15-point, 15-second shield once per map when health
 * falls to 40% of maximum or below. Create builds the item reference with the behaviour as an
 * extra component. The behaviour checks the health ratio on equip and on each health change, and
 * re-arms its once-per-map flag whenever a map loads and fades in. An expiry coroutine removes the
 * shield, and a per-frame countdown hides the HUD entry early if the shield is already empty.
 */
using Characters.Stat;
using UnityEngine;
using UnityEngine.SceneManagement;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public static class Item_20_BloodCollectorPack
    {
        public const int Id = 20;
        public const string ItemName = "GalvoNix_20_BloodCollectorPack";

        public static CustomItems.CustomItemReference Create()
        {
            IconSpriteSet icons = IconLoader.GetSprites(Id);

            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "혈액 포집팩";
            item.itemDescription = "현재 체력이 40% 이하로 떨어지면 즉시 15초간 유지되는 15의 방어막을 얻습니다. (맵당 1회)";
            item.itemLore = "가족들이 더 마셔야 마땅했던 피를!!!!";
            item.rarity = Rarity.Common;
            item.prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.HP;
            item.prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.TimeLimitShield;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            item.stats = new Values(new Value[0]);
            // No flat stats are set; the low-health shield lives entirely in Item_20_Behavior.
            item.extraComponents = new System.Type[] { typeof(Item_20_Behavior) };

            return item;
        }
    }

    public class Item_20_Behavior : ItemBehaviorBase
    {
        private const float ShieldAmount = 15f;
        private const float ShieldDuration = 15f;
        private const double ThresholdPercent = 0.4;

        /// <summary>
        /// Set when the shield fires and cleared on map entry and on equip, so re-equipping inside
        /// the same map allows another trigger.
        /// </summary>
        private bool _triggeredInCurrentMap = false;
        private Coroutine _shieldExpireCoroutine;
        /// <summary>
        /// Seconds left on the HUD display; OnUpdate uses it only to decide how long to watch the
        /// shield, while the coroutine does the actual removal.
        /// </summary>
        private float _hudRemainingTime;

        protected override void OnEquipped()
        {
            _triggeredInCurrentMap = false;
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapEntered;
            }
            if (Owner != null && Owner.health != null)
            {
                Owner.health.onChanged += HandleHealthChanged;
            }
            // 현재 맵에서 이미 체력이 40% 이하일 수 있으므로 즉시 한 번 체크
            CheckThreshold();
        }

        protected override void OnUnequipped()
        {
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapEntered;
            }
            if (Owner != null && Owner.health != null)
            {
                Owner.health.onChanged -= HandleHealthChanged;
            }
            if (_shieldExpireCoroutine != null)
            {
                StopCoroutine(_shieldExpireCoroutine);
                _shieldExpireCoroutine = null;
            }
            // Removing by this component's key takes away only the shield this item added.
            RemoveShield();
            // 해제 시 HUD 숨김 처리
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "BloodCollector_Shield");
            }
        }

        private void HandleMapEntered()
        {
            // This only re-arms the trigger and does not test health, so a player already below
            // the threshold triggers on the next health change.
            _triggeredInCurrentMap = false;
        }

        private void HandleHealthChanged()
        {
            CheckThreshold();
        }

        private void CheckThreshold()
        {
            if (_triggeredInCurrentMap) return;
            if (Owner == null || Owner.health == null || Owner.health.dead) return;

            double max = Owner.health.maximumHealth;
            // A non-positive maximum would make the ratio meaningless, so the check is skipped.
            if (max <= 0) return;

            // The comparison is inclusive: with 100 maximum health, 40 triggers and 41 does not.
            if (Owner.health.currentHealth / max <= ThresholdPercent)
            {
                TriggerShield();
            }
        }

        private void TriggerShield()
        {
            // Marked first, so the trigger is spent for this map even when the owner has no shield
            // component to receive it.
            _triggeredInCurrentMap = true;

            // 방어막 제공
            if (Owner.health.shield != null)
            {
                Owner.health.shield.AddOrUpdate(this, ShieldAmount);
            }

            // 타이머 작동
            if (_shieldExpireCoroutine != null)
            {
                // Any earlier timer is stopped so it cannot remove the new shield before its full
                // 15 seconds.
                StopCoroutine(_shieldExpireCoroutine);
            }
            _hudRemainingTime = ShieldDuration;
            _shieldExpireCoroutine = StartCoroutine(CExpireShield(ShieldDuration));

            // HUD 노출
            IconSpriteSet icons = IconLoader.GetSprites(Item_20_BloodCollectorPack.Id);
            CustomBuffHud.ShowBuff(Owner, "BloodCollector_Shield", icons.miniIcon, ShieldDuration, (int)ShieldDuration);
        }

        protected override void OnUpdate()
        {
            if (_hudRemainingTime > 0f)
            {
                float deltaTime = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
                _hudRemainingTime -= deltaTime;
                if (Owner != null && Owner.health != null && Owner.health.shield != null)
                {
                    // An empty shield ends the display early, for example when damage breaks it
                    // before the timer runs out; the coroutine still calls Remove later.
                    if (!Owner.health.shield.hasAny || Owner.health.shield.amount <= 0)
                    {
                        _hudRemainingTime = 0f;
                        CustomBuffHud.HideBuff(Owner, "BloodCollector_Shield");
                    }
                }
            }
        }

        private System.Collections.IEnumerator CExpireShield(float duration)
        {
            if (Chronometer.global != null)
            {
                yield return Chronometer.global.WaitForSeconds(duration);
            }
            else
            {
                yield return new WaitForSeconds(duration);
            }

            RemoveShield();
            _shieldExpireCoroutine = null;
            // Zeroed here as well so OnUpdate stops counting once the timer has finished.
            _hudRemainingTime = 0f;

            // HUD 정보 초기화
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "BloodCollector_Shield");
            }
        }

        private void RemoveShield()
        {
            if (Owner != null && Owner.health != null && Owner.health.shield != null)
            {
                Owner.health.shield.Remove(this);
            }
        }
    }
}
