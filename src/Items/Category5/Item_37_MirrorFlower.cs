/*
 * Defines an item with a constant +25% swap cooldown speed bonus and a conditional +25% physical
 * and magic attack bonus. On equip it attaches the constant bonus and subscribes to the weapon
 * inventory's onSwap and onChanged events. It then checks the two skull slots once, and each later
 * event checks them again. The conditional bonus and its HUD icon stay on only while both slots
 * hold skulls of different categories. On unequip the item unsubscribes, removes the conditional
 * bonus, and then detaches the constant bonus.
 */
using Characters;
using Characters.Player;
using GameResources;
using Characters.Gear.Synergy.Inscriptions;
using CustomItems;
using System;
using CallaDex.Core;

namespace CallaDex.Items.Category5
{
    /// <summary>
    /// 거울 속의 꽃 - Rarity 0 - Category E
    /// </summary>
    public static class Item_37_MirrorFlower
    {
        public const int Id = 37;
        public const string ItemName = "GalvoNix_37_MirrorFlower";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            
            var reference = new CustomItemReference();
            reference.name = ItemName;
            reference.guid = Guid.NewGuid().ToString();
            reference.itemName = "거울 속의 꽃";
            reference.itemDescription = "교대 쿨다운 속도가 25% 증가합니다.\n보유 중인 두 스컬의 타입(파워/밸런스/스피드)이 서로 다르면 물리 및 마법공격력이 25% 증가합니다.";
            reference.itemLore = "연심이라 하오";
            reference.rarity = Rarity.Common;
            reference.prefabKeyword1 = Inscription.Key.skill_rermistance;
            reference.prefabKeyword2 = Inscription.Key.skill_retaliation;
            reference.obtainable = true;
            reference.needUnlock = false;
            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            reference.stats = new Stat.Values();

            // 전용 행동 기본 부착
            reference.extraComponents = new Type[] { typeof(Item_37_Behavior) };

            return reference;
        }
    }

    /// <summary>
    /// 거울속의 꽃 행동 및 공격력 버프 업데이트 로직
    /// </summary>
    public class Item_37_Behavior : ItemBehaviorBase
    {
        private Characters.Stat.Values _passiveBonus;
        private Characters.Stat.Values _dynamicBonus;
        /// <summary>
        /// True while _dynamicBonus is attached; apply and remove both check it, so repeated events
        /// never attach or detach the bonus twice.
        /// </summary>
        private bool _dynamicAttached = false;

        protected override void Awake()
        {
            // Both bonus blocks are built once here, so the same instances are attached and later
            // detached.
            base.Awake();

            // 패시브: 교대 쿨다운 속도 25% 증가
            _passiveBonus = new Characters.Stat.Values(
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.SwapCooldownSpeed, 0.25));

            // 동적: 스컬 타입(파워/밸런스/스피드)이 다를 시 25% 증가
            _dynamicBonus = new Characters.Stat.Values(
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.PhysicalAttackDamage, 0.25),
                new Characters.Stat.Value(Characters.Stat.Category.PercentPoint, Characters.Stat.Kind.MagicAttackDamage, 0.25));
        }

        protected override void OnEquipped()
        {
            // 패시브 보너스 부착
            AttachStatBonus(_passiveBonus);

            // 스컬 교체 이벤트 구독
            var weaponInventory = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInventory != null)
            {
                // There are two overloads of HandleSkullsChanged; C# binds each event to the
                // overload whose parameters match that event's delegate type.
                weaponInventory.onSwap += HandleSkullsChanged;
                weaponInventory.onChanged += HandleSkullsChanged;
            }

            // 초기 스컬 상태 확인 및 갱신
            UpdateSkullsBonus();
        }

        protected override void OnUnequipped()
        {
            var weaponInventory = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            if (weaponInventory != null)
            {
                weaponInventory.onSwap -= HandleSkullsChanged;
                weaponInventory.onChanged -= HandleSkullsChanged;
            }

            // Goes through RemoveDynamicBonus so the HUD icon is hidden along with the stat.
            RemoveDynamicBonus();
            DetachStatBonus(_passiveBonus);
        }

        private void HandleSkullsChanged()
        {
            UpdateSkullsBonus();
        }

        /// <summary>
        /// The weapon arguments are ignored; the slots are always read again from the inventory.
        /// </summary>
        private void HandleSkullsChanged(Characters.Gear.Weapons.Weapon oldWeapon, Characters.Gear.Weapons.Weapon newWeapon)
        {
            UpdateSkullsBonus();
        }

        private void UpdateSkullsBonus()
        {
            var weaponInventory = Owner != null && Owner.playerComponents != null ? Owner.playerComponents.inventory.weapon : null;
            // With fewer than two slots there is no pair to compare, so the conditional bonus is
            // switched off.
            if (weaponInventory == null || weaponInventory.weapons == null || weaponInventory.weapons.Length < 2)
            {
                RemoveDynamicBonus();
                return;
            }

            var skullA = weaponInventory.weapons[0];
            var skullB = weaponInventory.weapons[1];

            // Example: a power skull in slot 0 and a speed skull in slot 1 differ, so the bonus
            // applies; two power skulls, or an empty second slot, remove it.
            if (skullA != null && skullB != null && skullA.category != skullB.category)
            {
                ApplyDynamicBonus();
            }
            else
            {
                RemoveDynamicBonus();
            }
        }

        private void ApplyDynamicBonus()
        {
            if (!_dynamicAttached && Owner != null && Owner.stat != null)
            {
                AttachStatBonus(_dynamicBonus);
                _dynamicAttached = true;
            }

            var sprites = IconLoader.GetSprites(Item_37_MirrorFlower.Id);
            // The icon is shown again on every qualifying check, even when the stat was already
            // attached.
            CustomBuffHud.ShowBuff(Owner, "MirrorFlower_Bonus", sprites.miniIcon, 0f, 0);
        }

        private void RemoveDynamicBonus()
        {
            if (_dynamicAttached && Owner != null && Owner.stat != null)
            {
                DetachStatBonus(_dynamicBonus);
                _dynamicAttached = false;
            }

            if (Owner != null)
            {
                CustomBuffHud.HideBuff(Owner, "MirrorFlower_Bonus");
            }
        }
    }
}
