/*
 * Defines two legendary items that share id 80, plus the behavior component each one carries. Each
 * factory builds an item reference with IconLoader sprites and names the behavior type to attach.
 * The base behavior hooks the owner's outgoing damage and the inventory's keyword-count event. It
 * keeps a clamped masterpiece count that both scales damage and drives a HUD icon. The upgraded
 * behavior multiplies all outgoing damage by a constant and polls the map every 0.2 seconds,
 * adding a critical damage bonus while exactly one spawned enemy remains.
 */
using System;
using UnityEngine;
using Characters;
using Characters.Player;
using Characters.Gear.Synergy;
using Characters.Gear.Synergy.Inscriptions;
using CharacterInventory = global::Characters.Player.Inventory;
using CallaDex.Core;

namespace CallaDex.Items.Category9
{
    /// <summary>
    /// 80. 불안정한 현현 (기본 템): 보유 중인 걸작 각인 1개당 모든 피해 4% 증폭 (최대 20% 증폭).
    /// </summary>
    public static class Item_80_UnstableManifestation
    {
        /// <summary>
        /// Shared by both factories and both behaviors to fetch this item's icon set.
        /// </summary>
        public const int Id = 80;
        public const string BaseName = "GalvoNix_80_UnstableManifestation";
        public const string UpgradedName = "GalvoNix_80_UnstableManifestation_2";

        /// <summary>
        /// Builds the obtainable base form; the false flag selects the non-upgraded icon set, and a
        /// fresh random GUID is produced on every call.
        /// </summary>
        public static CustomItems.CustomItemReference CreateBase()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            var reference = new CustomItems.CustomItemReference();
            reference.name = BaseName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "불안정한 현현";
            reference.itemDescription = "보유 중인 걸작 각인 1개당 모든 피해가 4% 증폭됩니다. (최대 5개, 20% 증폭)";
            reference.itemLore = "어휴. 하필 이럴 때 연결이…";

            reference.rarity = Rarity.Legendary;
            reference.prefabKeyword1 = Inscription.Key.masterpiece;
            reference.prefabKeyword2 = Inscription.Key.kronos;
            reference.obtainable = true;
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            // The stat block is empty, so every effect comes from Item_80_Behavior rather than
            // from flat stats.
            reference.stats = new Characters.Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_80_Behavior) };

            return reference;
        }

        /// <summary>
        /// Builds the upgraded form, which uses the true icon flag, is marked not obtainable and
        /// carries Item_80_Upgraded_Behavior instead.
        /// </summary>
        public static CustomItems.CustomItemReference CreateUpgraded()
        {
            var sprites = IconLoader.GetSprites(Id, true);

            var reference = new CustomItems.CustomItemReference();
            reference.name = UpgradedName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "시지프 형벌의 신부";
            reference.itemDescription = "걸작 각인 개수와 무관하게 상시 모든 피해가 30% 증폭되며, 현재 맵에 남아있는 적이 1명일 때 추가로 치명타 데미지가 45% 증가합니다.";
            reference.itemLore = "신의 안배? 뭐 그런거야.";

            reference.rarity = Rarity.Legendary;
            reference.prefabKeyword1 = Inscription.Key.masterpiece;
            reference.prefabKeyword2 = Inscription.Key.kronos;
            reference.obtainable = false; 
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Characters.Stat.Values();
            reference.extraComponents = new Type[] { typeof(Item_80_Upgraded_Behavior) };

            return reference;
        }
    }

    public class Item_80_Behavior : ItemBehaviorBase
    {
        /// <summary>
        /// Clamped copy of the owner's masterpiece inscription count, read on every hit; 0 means no
        /// amplification and no HUD icon.
        /// </summary>
        private int _masterpieceCount = 0;
        private const int MaxMasterpieceStacks = 5;
        private const double AmpPerStack = 0.04; // 4%

        protected override void OnEquipped()
        {
            // Reset before subscribing so a count left from an earlier equip cannot affect the
            // first hit.
            _masterpieceCount = 0;
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
                var inventory = Owner.playerComponents?.inventory;
                if (inventory != null)
                {
                    // Re-reads the count whenever the inventory reports changed keyword counts, so
                    // gaining or losing masterpiece items updates the bonus without polling.
                    inventory.onUpdatedKeywordCounts += UpdateMasterpieceCount;
                }
            }
            // Reads the current count right away instead of waiting for the next keyword-count
            // update.
            UpdateMasterpieceCount();
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                // Removes the same delegates added in OnEquipped; the HUD icon and count are
                // cleared as well, so a re-equip starts from zero.
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                var inventory = Owner.playerComponents?.inventory;
                if (inventory != null)
                {
                    inventory.onUpdatedKeywordCounts -= UpdateMasterpieceCount;
                }
                CustomBuffHud.HideBuff(Owner, "UnstableManifestation_Amp");
            }
            _masterpieceCount = 0;
        }

        private void UpdateMasterpieceCount()
        {
            CharacterInventory inventory = Owner?.playerComponents?.inventory;
            // Any missing link in the chain sets the count to 0 and returns before touching the
            // HUD.
            if (inventory == null || inventory.synergy == null || inventory.synergy.inscriptions == null)
            {
                _masterpieceCount = 0;
                return;
            }

            int count = inventory.synergy.inscriptions[Inscription.Key.masterpiece].count;
            // Capped at five stacks: 7 masterpiece inscriptions give 5, and a negative count
            // becomes 0.
            _masterpieceCount = Mathf.Clamp(count, 0, MaxMasterpieceStacks);

            if (_masterpieceCount > 0 && Owner != null)
            {
                var sprites = IconLoader.GetSprites(Item_80_UnstableManifestation.Id, false);
                // Duration 0 with the stack count as the number; the key matches the HideBuff
                // calls in this class.
                CustomBuffHud.ShowBuff(Owner, "UnstableManifestation_Amp", sprites.miniIcon, 0f, _masterpieceCount);
            }
            else
            {
                if (Owner != null)
                {
                    CustomBuffHud.HideBuff(Owner, "UnstableManifestation_Amp");
                }
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            if (_masterpieceCount > 0)
            {
                // Multiplies rather than adds: 3 stacks give 1 + 3 × 0.04 = 1.12, and the 5-stack
                // cap gives 1.20.
                damage.percentMultiplier *= (1.0 + (_masterpieceCount * AmpPerStack));
            }
            return false;
        }
    }

    public class Item_80_Upgraded_Behavior : ItemBehaviorBase
    {
        private const double PermanentDamageAmp = 1.3;
        /// <summary>
        /// Ensures the crit bonus is attached at most once and detached only if it was attached.
        /// </summary>
        private bool _isSingleTargetAttached = false;
        private Characters.Stat.Values _singleTargetBonus;

        private float _checkTimer = 0f;

        protected override void Awake()
        {
            base.Awake();
            // Built once and reused, so attach and detach refer to the same Values instance: 0.45
            // percent points of critical damage.
            _singleTargetBonus = new Characters.Stat.Values(new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.CriticalDamage, 0.45));
        }

        protected override void OnEquipped()
        {
            _isSingleTargetAttached = false;
            // The timer restarts at 0, and the call below performs the first check immediately
            // instead of after 0.2 seconds.
            _checkTimer = 0f;
            
            if (Owner != null)
            {
                Owner.onGiveDamage.Add(0, HandleOnGiveDamage);
            }
            
            CheckSingleEnemyCondition();
        }

        protected override void OnUnequipped()
        {
            if (Owner != null)
            {
                Owner.onGiveDamage.Remove(HandleOnGiveDamage);
                CustomBuffHud.HideBuff(Owner, "Sisyphus_SingleTarget");
            }

            if (_isSingleTargetAttached)
            {
                DetachStatBonus(_singleTargetBonus);
                _isSingleTargetAttached = false;
            }
        }

        private bool HandleOnGiveDamage(ITarget target, ref Damage damage)
        {
            damage.percentMultiplier *= PermanentDamageAmp; // 30% amp
            return false;
        }

        protected override void OnUpdate()
        {
            // Accumulates frame time and polls about every 0.2 seconds; any excess past 0.2 is
            // dropped when the timer resets to 0.
            _checkTimer += Time.deltaTime;
            if (_checkTimer >= 0.2f)
            {
                _checkTimer = 0f;
                CheckSingleEnemyCondition();
            }
        }

        private void CheckSingleEnemyCondition()
        {
            if (Owner == null) return;

            // True only when the map and its wave container exist and the spawned-enemy count is
            // exactly 1; zero enemies or no map both give false.
            bool isSingleEnemy = Level.Map.Instance != null && 
                                 Level.Map.Instance.waveContainer != null && 
                                 Level.Map.Instance.waveContainer.GetAllSpawnedEnemiesCount() == 1;

            // Acts only on transitions. Entering the one-enemy state attaches the bonus and shows
            // the icon, and leaving it reverses both. Repeat polls in the same state do nothing.
            if (isSingleEnemy && !_isSingleTargetAttached)
            {
                AttachStatBonus(_singleTargetBonus);
                _isSingleTargetAttached = true;
                
                var sprites = IconLoader.GetSprites(Item_80_UnstableManifestation.Id, true);
                CustomBuffHud.ShowBuff(Owner, "Sisyphus_SingleTarget", sprites.miniIcon, 0f, 0);
            }
            else if (!isSingleEnemy && _isSingleTargetAttached)
            {
                DetachStatBonus(_singleTargetBonus);
                _isSingleTargetAttached = false;
                
                CustomBuffHud.HideBuff(Owner, "Sisyphus_SingleTarget");
            }
        }
    }
}
