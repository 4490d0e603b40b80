/*
 * Builds the definition of the rare clockwork gear item with icons for id 56, two inscription
 * keywords and no base stats. Item_56_Behavior is attached as the component that grants the
 * stacking attack bonus after skills. Each call produces a new object with a freshly generated
 * GUID.
 */
using GameResources;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using System;
using CallaDex.Core;

namespace CallaDex.Items.Category7
{
    public static class Item_56_GearWheel
    {
        public const int Id = 56;
        public const string ItemName = "GalvoNix_56_GearWheel";

        public static CustomItems.CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id, false);

            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = Guid.NewGuid().ToString();
            item.itemName = "톱니바퀴 태엽";
            // The 12%, 8-second and 60% figures mirror the constants in Item_56_Behavior.
            item.itemDescription = "스킬을 사용할 때마다 8초간 물리공격력 및 마법공격력이 12% 증가합니다.\n(최대 60% 증가)";
            item.itemLore = "솔직히 시작 진동 에깊으로만 먹고 잘 안먹음";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Inscription.Key.샌드위치맨;
            item.prefabKeyword2 = Inscription.Key.앨리펀트;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;

            // Empty because the stacked bonus is applied by the behavior.
            item.stats = new Stat.Values();
            item.extraComponents = new[]
            {
                typeof(Item_56_Behavior)
            };

            return item;
        }
    }
}
