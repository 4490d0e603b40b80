/*
 * Defines a unique item that permanently speeds up swap cooldown by 30 percentage points and opens
 * a four-second window after each swap. The second skill started inside that window refunds half
 * of the swap cooldown and closes the window. HandleSwap opens the window, HandleStartAction
 * counts skill starts while _windowTimer is positive, and OnUpdate counts the timer down.
 * CloseWindow clears both the timer and the count, which are the only state these handlers share.
 */
using System;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Characters.Stat;
using Characters.Player;
using Characters.Actions;
using GameResources;
using Level;
using Services;
using Singletons;
using CustomItems;
using CallaDex.Core;

namespace CallaDex.Items.Category5
{
    public static class Item_43_EnemyBreakthrough
    {
        public const int Id = 43;
        public const string ItemName = "GalvoNix_43_EnemyBreakthrough";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var item = new CustomItemReference
            {
                name = ItemName,
                guid = Guid.NewGuid().ToString(),
                itemName = "적진 주파",
                itemDescription = "교대 쿨다운 속도가 30% 증가합니다.\n교대 직후 4초 안에 스킬을 2회 이상 사용하면 교대 쿨타임의 50%가 즉시 반환됩니다.",
                itemLore = "하나 넘고, 셋 넘고, 무수히 넘고, 얼마든지 꺾어 제쳐라!",
                rarity = Rarity.Unique,
                prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.Type,
                prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.FrontLine,
                obtainable = true,
                needUnlock = false,
                icon = sprites.icon,
                thumbnail = sprites.thumbnail,
                miniIcon = sprites.miniIcon,
                stats = new Values(new Value[] { }),
                extraComponents = new System.Type[] { typeof(Item_43_Behavior) }
            };
            return item;
        }
    }

    public class Item_43_Behavior : ItemBehaviorBase
    {
        private const float WindowDuration = 4f;

        private Values _passiveBonus;
        private float _windowTimer = 0f;
        /// <summary>
        /// Number of skill starts since the last swap; reset by every swap and every window close.
        /// </summary>
        private int _skillCountInWindow = 0;

        protected override void Awake()
        {
            base.Awake();
            _passiveBonus = new Values(new Value(Category.PercentPoint, Kind.SwapCooldownSpeed, 0.30));
        }

        protected override void OnEquipped()
        {
            AttachStatBonus(_passiveBonus);

            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null)
            {
                weaponInv.onSwap += HandleSwap;
            }

            if (Owner != null)
            {
                // Unsubscribing later with a freshly created delegate works, because delegates for
                // the same method on the same instance compare equal.
                Owner.onStartAction += new Action<Characters.Actions.Action>(HandleStartAction);
            }
        }

        protected override void OnUnequipped()
        {
            WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInv != null)
            {
                weaponInv.onSwap -= HandleSwap;
            }

            if (Owner != null)
            {
                Owner.onStartAction -= new Action<Characters.Actions.Action>(HandleStartAction);
            }
            CloseWindow();
            DetachStatBonus(_passiveBonus);
        }

        private void HandleSwap()
        {
            // A swap while the window is open restarts it and discards earlier skill starts.
            _windowTimer = WindowDuration;
            _skillCountInWindow = 0;

            IconSpriteSet sprites = IconLoader.GetSprites(Item_43_EnemyBreakthrough.Id);
            CustomBuffHud.ShowBuff(Owner, "EnemyBreakthrough_Window", sprites.miniIcon, WindowDuration);
        }

        private void HandleStartAction(Characters.Actions.Action action)
        {
            // Only Skill-type actions count, and only while the window is open.
            if (action == null || action.type != Characters.Actions.Action.Type.Skill) return;
            if (_windowTimer <= 0f) return;

            _skillCountInWindow++;

            IconSpriteSet sprites = IconLoader.GetSprites(Item_43_EnemyBreakthrough.Id);
            // The HUD entry is shown again under the same key, now with the remaining window time
            // and the new count.
            CustomBuffHud.ShowBuff(Owner, "EnemyBreakthrough_Window", sprites.miniIcon, _windowTimer, _skillCountInWindow);

            // Example: after a swap at 0s, skills at 1s and 2.5s refund half the swap cooldown at
            // 2.5s. A second skill at 4.2s finds the window already closed and refunds nothing.
            if (_skillCountInWindow >= 2)
            {
                WeaponInventory weaponInv = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
                if (weaponInv != null)
                {
                    weaponInv.ReduceSwapCooldownPercent(0.5f);
                }
                // Closing here limits the refund to once per swap, since later skills find
                // _windowTimer at 0.
                CloseWindow();
            }
        }

        private void CloseWindow()
        {
            _windowTimer = 0f;
            _skillCountInWindow = 0;
            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "EnemyBreakthrough_Window");
            }
        }

        protected override void OnUpdate()
        {
            if (_windowTimer > 0f)
            {
                float dt = Chronometer.global != null ? Chronometer.global.deltaTime : Time.deltaTime;
                _windowTimer -= dt;
                if (_windowTimer <= 0f)
                {
                    CloseWindow();
                }
            }
        }
    }
}
