/*
 * Defines one item in two registered forms and the components that give each form its effect.
 * CreateBase and CreateUpgraded build the definitions that Plugin adds to CustomItems, and each
 * definition names one behavior class through extraComponents. Once equipped, a behavior
 * subscribes to the map-entered event and to the owner's shield and damage events. On each map
 * entry it adds its own shield and starts an expiry coroutine. Every shield or damage event, and
 * every OnUpdate, leads into UpdateShieldState, which attaches the stat bonus while the owner
 * holds any shield and detaches it otherwise, using a flag so the bonus is never attached twice.
 */
using System;
using System.Collections;
using CustomItems;
using Characters;
using Characters.Stat;
using UnityEngine;
using CallaDex.Core;

namespace CallaDex.Items.Category9
{
    /// <summary>
    /// Id is passed to IconLoader to pick this item's sprites. The two name constants tell the base
    /// and upgraded definitions apart.
    /// </summary>
    public static class Item_73_EntranceBoombox
    {
        public const int Id = 73;
        public const string BaseName = "GalvoNix_73_EntranceBoombox";
        public const string UpgradedName = "GalvoNix_73_EntranceBoombox_2";

        /// <summary>
        /// Builds the obtainable form. stats is left empty because the whole effect comes from
        /// Item_73_Behavior, which is supplied through extraComponents. A new GUID string is
        /// generated on every call, so the value differs from one launch to the next.
        /// </summary>
        public static CustomItemReference CreateBase()
        {
            var sprites = IconLoader.GetSprites(Id, false);
            return new CustomItemReference
            {
                name = BaseName,
                guid = Guid.NewGuid().ToString(),
                itemName = "등장 전용 붐박스",
                itemDescription = "맵 입장 시 10초간 유지되는 12의 방어막을 얻습니다.\n방어막을 보유하고 있는 동안 물리 및 마법공격력이 20% 증가합니다.",
                itemLore = "어디서 음악소리가 들려온다",
                rarity = Rarity.Common,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Boombox,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Shield,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new Values(),
                extraComponents = new Type[] { typeof(Item_73_Behavior) }
            };
        }

        /// <summary>
        /// Builds the upgraded form with the same keywords and rarity as the base form, but with
        /// obtainable set to false and with Item_73_Upgraded_Behavior as its component.
        /// </summary>
        public static CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, true);
            return new CustomItemReference
            {
                name = UpgradedName,
                guid = Guid.NewGuid().ToString(),
                itemName = "작. 형. 등장",
                itemDescription = "맵 입장 시 20초간 유지되는 25의 방어막을 얻습니다.\n방어막을 보유하고 있는 동안 물리 및 마법공격력이 55% 증가하고 받는 피해가 15% 감소합니다.",
                itemLore = "중지의 작은아우 리카르도다",
                rarity = Rarity.Common,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Boombox,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Shield,
                obtainable = false,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new Values(),
                extraComponents = new Type[] { typeof(Item_73_Upgraded_Behavior) }
            };
        }
    }

    /// <summary>
    /// Component for the base form. _bonusAttached records whether _conditionalBonus is currently
    /// applied to the owner's stats, and all attaching and detaching goes through the two guarded
    /// helpers at the end of the class so the flag stays in step with the stats.
    /// </summary>
    public class Item_73_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// The first value is the number of seconds before the expiry coroutine removes this item's
        /// shield; the second is the shield value passed to AddOrUpdate.
        /// </summary>
        private const float ShieldDuration = 10f;
        private const float ShieldAmount = 12f;

        private Values _conditionalBonus;
        private bool _bonusAttached;
        /// <summary>
        /// Handle of the running expiry timer, kept so that a new map entry or an unequip can stop
        /// it. It is null when no timer is running.
        /// </summary>
        private Coroutine _shieldExpireCoroutine;

        /// <summary>
        /// The bonus object is built once here, and the same instance is later passed to both
        /// AttachStatBonus and DetachStatBonus. The 0.20 PercentPoint on each attack kind
        /// corresponds to the 20% in the item description.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _conditionalBonus = new Values(
                new Value(Category.PercentPoint, Kind.PhysicalAttackDamage, 0.20),
                new Value(Category.PercentPoint, Kind.MagicAttackDamage, 0.20)
            );
        }

        /// <summary>
        /// Order matters here. Events are hooked first so that shield changes are seen, then
        /// UpdateShieldState runs once, so a shield the owner already holds at equip time grants
        /// the bonus at once instead of waiting for the next event.
        /// </summary>
        protected override void OnEquipped()
        {
            // When the level manager is missing, no shield is ever granted on map entry, but the
            // bonus still follows any shield from another source.
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapEntered;
            }
            SubscribeShieldEvents();
            UpdateShieldState();
        }

        /// <summary>
        /// Handlers are removed before RemoveShield, so its onRemove event does not call back into
        /// this component; DetachConditionalBonus then clears the bonus explicitly. The timer is
        /// stopped so it cannot remove a shield or change stats after the item is gone.
        /// </summary>
        protected override void OnUnequipped()
        {
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapEntered;
            }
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
                // A hit also triggers a recheck. For example, a 12-point shield that absorbs 12
                // damage is left at amount 0, and the bonus is detached on that hit.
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

        /// <summary>
        /// Both handlers ignore their arguments, because only the resulting shield state matters.
        /// </summary>
        private void HandleShieldChanged(Characters.Shield.Instance instance) => UpdateShieldState();
        private void HandleOwnerTookDamage(in Damage originalDamage, in Damage tookDamage, double damageDealt) => UpdateShieldState();

        /// <summary>
        /// Runs on each map load. Stopping the previous timer before starting a new one means a new
        /// map entry restarts the full 10 seconds: entering a second map 8 seconds after the first
        /// gives 10 more seconds, not 2. The shield entry is keyed by this component, the same key
        /// RemoveShield uses.
        /// </summary>
        private void HandleMapEntered()
        {
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;

            if (_shieldExpireCoroutine != null)
            {
                StopCoroutine(_shieldExpireCoroutine);
            }
            Owner.health.shield.AddOrUpdate(this, ShieldAmount);
            _shieldExpireCoroutine = StartCoroutine(CExpireShield(ShieldDuration));

            UpdateShieldState();
        }

        /// <summary>
        /// Waits on the global Chronometer when one exists, and otherwise falls back to Unity's
        /// WaitForSeconds, which runs on scaled time.
        /// </summary>
        private IEnumerator CExpireShield(float duration)
        {
            if (Chronometer.global != null)
                yield return Chronometer.global.WaitForSeconds(duration);
            else
                yield return new WaitForSeconds(duration);

            // Removes only the entry keyed by this component. Shields from other sources remain,
            // and they can keep the bonus active in the recheck below.
            RemoveShield();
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

        /// <summary>
        /// Rechecks the state whenever the base class calls OnUpdate, which also covers shield
        /// changes that none of the subscribed events report.
        /// </summary>
        protected override void OnUpdate()
        {
            UpdateShieldState();
        }

        /// <summary>
        /// Counts any shield the owner holds, not only this item's, so a shield from another source
        /// also grants the bonus. It acts only when the state changes, so repeated calls in the
        /// same state do nothing.
        /// </summary>
        private void UpdateShieldState()
        {
            if (Owner == null || Owner.health == null || Owner.health.shield == null)
            {
                if (_bonusAttached) DetachConditionalBonus();
                return;
            }

            // Requires both hasAny and a positive amount, so a shield whose amount has reached 0
            // does not keep the bonus.
            bool hasShield = Owner.health.shield.hasAny && Owner.health.shield.amount > 0;
            if (hasShield && !_bonusAttached)
            {
                AttachConditionalBonus();
            }
            else if (!hasShield && _bonusAttached)
            {
                DetachConditionalBonus();
            }
        }

        /// <summary>
        /// The buff icon uses the key Boombox_ShieldBuff, the same key HideBuff uses below. The
        /// upgraded behavior uses a different key, so each form has its own HUD entry.
        /// </summary>
        private void AttachConditionalBonus()
        {
            if (_bonusAttached || Owner == null || Owner.stat == null) return;
            AttachStatBonus(_conditionalBonus);
            _bonusAttached = true;

            var sprites = IconLoader.GetSprites(Item_73_EntranceBoombox.Id, false);
            CustomBuffHud.ShowBuff(Owner, "Boombox_ShieldBuff", sprites.miniIcon, 0, 0);
        }

        private void DetachConditionalBonus()
        {
            // Returns early when the bonus is not attached, which makes the unconditional call in
            // OnUnequipped harmless when no shield was held.
            if (!_bonusAttached || Owner == null || Owner.stat == null) return;
            DetachStatBonus(_conditionalBonus);
            _bonusAttached = false;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "Boombox_ShieldBuff");
            }
        }
    }

    /// <summary>
    /// Follows the same flow as Item_73_Behavior, with a longer and larger shield and a bigger
    /// bonus that also lowers damage taken. The two classes share no code or state, so a change to
    /// one must be copied to the other by hand.
    /// </summary>
    public class Item_73_Upgraded_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// 20 seconds and 25 shield points, against 10 and 12 in the base form.
        /// </summary>
        private const float ShieldDuration = 20f;
        private const float ShieldAmount = 25f;

        private Values _conditionalBonus;
        private bool _bonusAttached;
        private Coroutine _shieldExpireCoroutine;

        protected override void Awake()
        {
            base.Awake();
            // The 0.55 on each attack kind and the -0.15 on TakingDamage match the 55% attack gain
            // and 15% damage reduction in the upgraded description. The value is negative because
            // it lowers the damage taken.
            _conditionalBonus = new Values(
                new Value(Category.PercentPoint, Kind.PhysicalAttackDamage, 0.55),
                new Value(Category.PercentPoint, Kind.MagicAttackDamage, 0.55),
                new Value(Category.PercentPoint, Kind.TakingDamage, -0.15)
            );
        }

        protected override void OnEquipped()
        {
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapEntered;
            }
            SubscribeShieldEvents();
            UpdateShieldState();
        }

        protected override void OnUnequipped()
        {
            if (Singletons.Singleton<Services.Service>.Instance?.levelManager != null)
            {
                Singletons.Singleton<Services.Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapEntered;
            }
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

        private void HandleShieldChanged(Characters.Shield.Instance instance) => UpdateShieldState();
        private void HandleOwnerTookDamage(in Damage originalDamage, in Damage tookDamage, double damageDealt) => UpdateShieldState();

        /// <summary>
        /// As in the base form, each map entry replaces the running timer, so the 25-point shield
        /// always gets a fresh 20 seconds.
        /// </summary>
        private void HandleMapEntered()
        {
            if (Owner == null || Owner.health == null || Owner.health.shield == null) return;

            if (_shieldExpireCoroutine != null)
            {
                StopCoroutine(_shieldExpireCoroutine);
            }
            Owner.health.shield.AddOrUpdate(this, ShieldAmount);
            _shieldExpireCoroutine = StartCoroutine(CExpireShield(ShieldDuration));

            UpdateShieldState();
        }

        private IEnumerator CExpireShield(float duration)
        {
            if (Chronometer.global != null)
                yield return Chronometer.global.WaitForSeconds(duration);
            else
                yield return new WaitForSeconds(duration);

            RemoveShield();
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
                if (_bonusAttached) DetachConditionalBonus();
                return;
            }

            // The same rule as the base form applies: any shield with a positive amount counts,
            // whatever its source.
            bool hasShield = Owner.health.shield.hasAny && Owner.health.shield.amount > 0;
            if (hasShield && !_bonusAttached)
            {
                AttachConditionalBonus();
            }
            else if (!hasShield && _bonusAttached)
            {
                DetachConditionalBonus();
            }
        }

        private void AttachConditionalBonus()
        {
            if (_bonusAttached || Owner == null || Owner.stat == null) return;
            AttachStatBonus(_conditionalBonus);
            _bonusAttached = true;

            // Uses the upgraded icon set and a HUD key distinct from the base form's, so the two
            // forms never share a buff entry.
            var sprites = IconLoader.GetSprites(Item_73_EntranceBoombox.Id, true);
            CustomBuffHud.ShowBuff(Owner, "BoomboxUpgraded_ShieldBuff", sprites.miniIcon, 0, 0);
        }

        private void DetachConditionalBonus()
        {
            // The same early return as the base form makes the unconditional call in OnUnequipped
            // harmless when the bonus was never attached.
            if (!_bonusAttached || Owner == null || Owner.stat == null) return;
            DetachStatBonus(_conditionalBonus);
            _bonusAttached = false;

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "BoomboxUpgraded_ShieldBuff");
            }
        }
    }
}
