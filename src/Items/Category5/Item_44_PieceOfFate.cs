/*
 * Defines a legendary item whose behavior keeps a 50% essence cooldown speed bonus while equipped
 * and listens to the owner's first quintessence. Each use of that quintessence opens an 8-second
 * window in which outgoing damage is scaled by 1.25. OnUpdate counts the window down every frame.
 * It also polls the bound quintessence's remaining cooldown, attaching a 60% physical and magic
 * attack bonus while the cooldown is running and removing it once the cooldown ends. The
 * inventory's onChanged event rebinds the listener so it follows whatever sits in slot 0.
 * OnUnequipped undoes each subscription and bonus that OnEquipped and OnUpdate set up.
 */
using UnityEngine;
using Characters;
using Characters.Stat;
using Characters.Actions;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Gear.Quintessences;
using CustomItems;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category5
{
    /// <summary>
    /// Holds the item's definition, and Create builds a new reference on every call. Because each
    /// call draws a fresh Guid, two calls yield different guid values.
    /// </summary>
    public static class Item_44_PieceOfFate
    {
        public const int Id = 44;
        public const string ItemName = "GalvoNix_44_PieceOfFate";

        public static CustomItemReference Create()
        {
            // Sprites are looked up by the numeric Id. The behavior reuses the same Id to fetch
            // the mini icon for its HUD buffs.
            var sprites = IconLoader.GetSprites(Id);
            // The stats are left empty, so every bonus comes from Item_44_Behavior, which is
            // attached through extraComponents.
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = System.Guid.NewGuid().ToString(),
                
                itemName = "인연 조각",
                itemDescription = "정수 쿨다운 속도가 50% 증가합니다.\n" +
                                  "정수 사용 시 8초간 모든 피해가 25% 증폭되며, 정수가 쿨타임 중인 동안 물리 및 마법공격력이 60% 증가합니다.",
                itemLore = "범용 에깊 고트",
                
                rarity = Rarity.Legendary,
                prefabKeyword1 = Inscription.Key.SwordMastery,
                prefabKeyword2 = Inscription.Key.MagicMastery,
                
                obtainable = true, 
                needUnlock = false,
                
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                
                stats = new Values(),
                extraComponents = new[] { typeof(Item_44_Behavior) }
            };

            return item;
        }
    }

    public class Item_44_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Length in seconds of both the damage window and its HUD icon.
        /// </summary>
        private const float BurstDuration = 8f;
        /// <summary>
        /// Attached on equip and detached on unequip, independent of any quintessence.
        /// </summary>
        private Values _passiveBonus;
        /// <summary>
        /// Present only while the bound quintessence is cooling down. _coolingBonusAttached records
        /// whether it is currently applied, so it is never attached twice.
        /// </summary>
        private Values _coolingBonus;

        /// <summary>
        /// The quintessence whose onUse is currently subscribed, or null when nothing is bound.
        /// </summary>
        private Quintessence _boundQuintessence;
        /// <summary>
        /// Seconds left in the damage window; any value above 0 means the 1.25 multiplier applies.
        /// </summary>
        private float _burstTimer;
        private bool _coolingBonusAttached = false;

        /// <summary>
        /// The Values objects are built here, before any equip, so the same instances can later be
        /// detached with DetachStatBonus.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _passiveBonus = new Values(
                new Value(Category.PercentPoint, Kind.EssenceCooldownSpeed, 0.5)
            );
            _coolingBonus = new Values(
                new Value(Category.PercentPoint, Kind.PhysicalAttackDamage, 0.6),
                new Value(Category.PercentPoint, Kind.MagicAttackDamage, 0.6)
            );
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveBonus);

            var player = Owner;
            // Each link in the chain may be missing, so a null inventory simply skips the
            // subscription.
            var quintessenceInventory = (player != null && player.playerComponents != null)
                ? player.playerComponents.inventory.quintessence
                : null;

            if (quintessenceInventory != null)
            {
                // Rebinding on every inventory change keeps the onUse handler on the quintessence
                // that currently occupies slot 0.
                quintessenceInventory.onChanged += HandleQuintessenceChanged;
            }

            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }

            // Binds the quintessence already held, without waiting for an onChanged event.
            RebindQuintessence();
        }

        protected override void OnUnequipped()
        {
            var player = Owner;
            var quintessenceInventory = (player != null && player.playerComponents != null)
                ? player.playerComponents.inventory.quintessence
                : null;

            if (quintessenceInventory != null)
            {
                quintessenceInventory.onChanged -= HandleQuintessenceChanged;
            }

            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
            }

            // Teardown clears the binding and the cooling bonus, then zeroes the timer so a later
            // re-equip does not inherit a running window.
            UnbindQuintessence();
            RemoveCoolingBonus();
            _burstTimer = 0f;

            if (Owner != null)
            {
                Core.CustomBuffHud.HideBuff(Owner, "PieceOfFate_Burst");
            }

            DetachStatBonus(_passiveBonus);
        }

        private void HandleQuintessenceChanged()
        {
            RebindQuintessence();
        }

        private void RebindQuintessence()
        {
            // Unbinding first ensures the handler is never left on a previous quintessence, and it
            // makes repeated rebinds harmless.
            UnbindQuintessence();
            var player = Owner;
            var quintessenceInventory = (player != null && player.playerComponents != null)
                ? player.playerComponents.inventory.quintessence
                : null;
            
            if (quintessenceInventory != null && quintessenceInventory.items != null && quintessenceInventory.items.Count > 0)
            {
                // Only index 0 is tracked. An empty list leaves _boundQuintessence null after the
                // unbind above.
                _boundQuintessence = quintessenceInventory.items[0];
                if (_boundQuintessence != null)
                {
                    _boundQuintessence.onUse += HandleQuintessenceUse;
                }
            }
        }

        private void UnbindQuintessence()
        {
            if (_boundQuintessence != null)
            {
                _boundQuintessence.onUse -= HandleQuintessenceUse;
                _boundQuintessence = null;
            }
        }

        private void HandleQuintessenceUse()
        {
            // A reuse resets the window to a full 8 seconds instead of adding to it. For example,
            // uses at t=0 and t=5 end the window at t=13.
            _burstTimer = BurstDuration;

            var sprites = IconLoader.GetSprites(Item_44_PieceOfFate.Id);
            Core.CustomBuffHud.ShowBuff(
                Owner,
                id: "PieceOfFate_Burst",
                icon: sprites.miniIcon,
                duration: BurstDuration,
                priority: 0
            );
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (_burstTimer > 0f)
            {
                // Multiplies the existing factor instead of setting it, so it stacks with other
                // multipliers; for example, 1.2 becomes 1.5.
                damage.percentMultiplier *= 1.25;
            }
            return false;
        }

        private void ApplyCoolingBonus()
        {
            // The guard keeps the call idempotent, because OnUpdate calls it every frame while the
            // cooldown runs.
            if (!_coolingBonusAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_coolingBonus);
                _coolingBonusAttached = true;

                var sprites = IconLoader.GetSprites(Item_44_PieceOfFate.Id);
                // Shown with a duration of 0 and hidden explicitly by RemoveCoolingBonus.
                Core.CustomBuffHud.ShowBuff(
                    Owner,
                    id: "PieceOfFate_Cooling",
                    icon: sprites.miniIcon,
                    duration: 0f,
                    priority: 0
                );
            }
        }

        private void RemoveCoolingBonus()
        {
            if (_coolingBonusAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_coolingBonus);
                _coolingBonusAttached = false;

                if (Owner != null)
                {
                    Core.CustomBuffHud.HideBuff(Owner, "PieceOfFate_Cooling");
                }
            }
        }

        protected override void OnUpdate()
        {
            // Falls back to Unity's Time.deltaTime when the global chronometer is absent.
            float dt = (Chronometer.global != null) ? Chronometer.global.deltaTime : Time.deltaTime;

            if (_burstTimer > 0f)
            {
                _burstTimer -= dt;
                // Clamps the timer to 0 and hides the burst icon once, on the frame the window
                // expires.
                if (_burstTimer <= 0f)
                {
                    _burstTimer = 0f;
                    if (Owner != null)
                    {
                        Core.CustomBuffHud.HideBuff(Owner, "PieceOfFate_Burst");
                    }
                }
            }

            bool isCooling = false;
            if (_boundQuintessence != null && _boundQuintessence.cooldown != null && _boundQuintessence.cooldown.time != null)
            {
                // A remaining time of 0.05 seconds or less counts as ready. For example, 0.04
                // removes the bonus, while 0.06 keeps it.
                isCooling = _boundQuintessence.cooldown.time.remainTime > 0.05f;
            }

            if (isCooling)
            {
                ApplyCoolingBonus();
            }
            else
            {
                RemoveCoolingBonus();
            }
        }
    }
}
