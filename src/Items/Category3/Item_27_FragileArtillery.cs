/*
 * Builds the legendary item with id 27. Create fills a CustomItemReference with its name, a new
 * random GUID, description, lore, rarity, two keyword keys, icons from IconLoader and empty stats,
 * and lists Item_27_Behavior as its only extra component.
 */
using UnityEngine;
using Characters;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public static class Item_27_FragileArtillery
    {
        public const int Id = 27;
        public const string ItemName = "GalvoNix_27_FragileArtillery";

        public static CustomItems.CustomItemReference Create()
        {
            IconSpriteSet sprites = IconLoader.GetSprites(Id, false);

            CustomItems.CustomItemReference item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "깨어질 화포";
            item.itemDescription = "최대 체력이 50% 감소하는 대신, 맵 입장 시 감소한 최대 체력만큼의 영구 방어막을 얻습니다.\n방어막을 보유하고 있는 동안 모든 피해가 28% 증폭됩니다.";
            item.itemLore = "유리대포 그이상 그 이하도 아니다";
            item.rarity = Rarity.Legendary;
            item.prefabKeyword1 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)8;
            item.prefabKeyword2 = (Characters.Gear.Synergy.Inscriptions.Inscription.Key)1;
            item.obtainable = true;
            item.needUnlock = false;

            item.icon = sprites.icon;
            item.thumbnail = sprites.thumbnail;
            item.miniIcon = sprites.miniIcon;
            // Empty stat values: the reference itself adds no stats.
            item.stats = new Stat.Values();

            item.extraComponents = new System.Type[]
            {
                typeof(Item_27_Behavior)
            };

            return item;
        }
    }
}
