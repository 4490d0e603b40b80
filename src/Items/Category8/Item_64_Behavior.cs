/*
 * Rewards clearing a combat map without taking health damage. The behavior listens to the owner's
 * damage event and to the level manager's map-reward and map-loaded events. A damage hit sets a
 * per-map flag. When the map reward activates and that flag is still clear, it pays gold and marks
 * a buff as pending, and the next map load turns the pending mark into a timed attack bonus.
 * OnUpdate counts that bonus down and RemoveBuff detaches it, and OnUnequipped removes the event
 * subscriptions that OnEquipped added.
 */
using System;
using BepInEx.Logging;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using GameResources;
using HarmonyLib;
using Level;
using Services;
using Singletons;
using Data;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public class Item_64_Behavior : ItemBehaviorBase
    {
        private const int GoldReward = 60;
        private const float BuffDuration = 15f;
        /// <summary>
        /// Percent-point bonus added to both physical and magic attack damage while the buff is
        /// attached.
        /// </summary>
        private const double AttackBonus = 0.35;

        /// <summary>
        /// Built once in Awake and reused, so DetachStatBonus receives the same instance that
        /// AttachStatBonus added.
        /// </summary>
        private Stat.Values _attackBuffStat;
        private bool _tookHpDamageInThisMap = false;
        private bool _pendingNextMapBuff = false;
        private float _buffTimer = 0f;
        /// <summary>
        /// Guards against attaching the bonus twice when a second clear arrives while the buff is
        /// still running, and against detaching when nothing is attached.
        /// </summary>
        private bool _buffAttached = false;

        protected override void Awake()
        {
            base.Awake();
            _attackBuffStat = new Stat.Values(
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.PhysicalAttackDamage, AttackBonus),
                new Stat.Value(Stat.Category.PercentPoint, Stat.Kind.MagicAttackDamage, AttackBonus)
            );
        }

        protected override void OnEquipped()
        {
            _tookHpDamageInThisMap = false;
            _pendingNextMapBuff = false;
            _buffTimer = 0f;
            _buffAttached = false;

            if (Owner != null && Owner.health != null)
            {
                Owner.health.onTookDamage += HandleTookDamage;
            }

            if (Singleton<Service>.Instance?.levelManager != null)
            {
                Singleton<Service>.Instance.levelManager.onActivateMapReward += HandleMapReward;
                Singleton<Service>.Instance.levelManager.onMapLoadedAndFadedIn += HandleMapLoaded;
            }
        }

        protected override void OnUnequipped()
        {
            if (Owner != null && Owner.health != null)
            {
                Owner.health.onTookDamage -= HandleTookDamage;
            }

            if (Singleton<Service>.Instance?.levelManager != null)
            {
                Singleton<Service>.Instance.levelManager.onActivateMapReward -= HandleMapReward;
                Singleton<Service>.Instance.levelManager.onMapLoadedAndFadedIn -= HandleMapLoaded;
            }

            // Clears the attack bonus and both HUD entries before the pending flag is dropped, so
            // nothing carries into a later equip.
            RemoveBuff();
            _pendingNextMapBuff = false;
        }

        private void HandleTookDamage(in Damage originalDamage, in Damage tookDamage, double damageDealt)
        {
            // Only hits that report a positive damageDealt spoil the clear; a hit with zero
            // damageDealt leaves the flag unset.
            if (damageDealt > 0)
            {
                _tookHpDamageInThisMap = true;
            }
        }

        private void HandleMapReward()
        {
            Map map = Map.Instance;
            if (map == null) return;

            // A map containing a BlackMarket.Collector object never pays out, whatever its enemies
            // or type.
            bool isBlackMarket = UnityEngine.Object.FindObjectOfType<Level.BlackMarket.Collector>() != null;
            bool hasEnemies = map.waveContainer != null && map.waveContainer.GetAllSpawnedEnemiesCount() > 0;

            // Beyond that check, the map qualifies if spawned enemies are still counted or if the
            // map type is Battle.
            if (!isBlackMarket && (hasEnemies || map.type == Map.Type.Battle))
            {
                if (!_tookHpDamageInThisMap)
                {
                    Data.GameData.Currency.gold.Earn(GoldReward);
                    // Consumed by HandleMapLoaded, so the attack buff starts on the next map
                    // rather than on this one.
                    _pendingNextMapBuff = true;

                    IconSpriteSet sprites = IconLoader.GetSprites(Item_64_ForcedWeight.Id);
                    // Zero duration shows the clear indicator without a countdown; it stays until
                    // HandleMapLoaded or RemoveBuff hides it.
                    CustomBuffHud.ShowBuff(Owner, "ForcedWeight_Clear", sprites.miniIcon, 0f, 0);
                }
            }
        }

        private void HandleMapLoaded()
        {
            // Reset tracking for the newly loaded map
            _tookHpDamageInThisMap = false;

            // A clear on the previous map becomes the buff, and any other load hides the clear
            // indicator, so the pending flag carries over only one map transition.
            if (_pendingNextMapBuff)
            {
                _pendingNextMapBuff = false;
                ApplyBuff();
            }
            else
            {
                // Did not clear map successfully (or skipped), hide the clear indicator
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "ForcedWeight_Clear");
                }
            }
        }

        private void ApplyBuff()
        {
            // Reapplying while the buff is active only resets the timer to 15 seconds; the attach
            // guard below keeps a single copy of the bonus.
            _buffTimer = BuffDuration;

            if (!_buffAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_attackBuffStat);
                _buffAttached = true;
            }

            IconSpriteSet sprites = IconLoader.GetSprites(Item_64_ForcedWeight.Id);
            CustomBuffHud.ShowBuff(Owner, "ForcedWeight_Buff", sprites.miniIcon, BuffDuration, 0);
        }

        private void RemoveBuff()
        {
            _buffTimer = 0f;
            if (_buffAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_attackBuffStat);
                _buffAttached = false;
            }

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "ForcedWeight_Buff");
                CustomBuffHud.HideBuff(Owner, "ForcedWeight_Clear");
            }
        }

        protected override void OnUpdate()
        {
            if (_buffAttached)
            {
                // Uses the game's global chronometer delta when it exists, otherwise Unity's frame
                // delta; with 1/60 s frames the buff lasts about 900 frames.
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : UnityEngine.Time.deltaTime;
                _buffTimer -= dt;
                if (_buffTimer <= 0f)
                {
                    RemoveBuff();
                }
            }
        }
    }
}
