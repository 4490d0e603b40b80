/*
 * Builds the custom item reference for item 69: a Unique item with the Fluctuation and Friend
 * keywords, icons loaded by its ID, no base stats, and Item_69_Behavior attached as its extra
 * component.
 */
using System;
using BepInEx.Logging;
using Characters;
using Characters.Gear.Synergy.Inscriptions;
using Characters.Player;
using CustomItems;
using GameResources;
using CallaDex.Core;

namespace CallaDex.Items.Category8
{
    public static class Item_69_MarkOfTheNeedleKing
    {
        public const int Id = 69;
        public const string ItemName = "GalvoNix_69_MarkOfTheNeedleKing";

        public static CustomItemReference Create()
        {
            var sprites = IconLoader.GetSprites(Id);
            var reference = new CustomItemReference();
            reference.name = ItemName;
            // A fresh GUID on every call, so repeated Create calls yield references with distinct
            // IDs.
            reference.guid = System.Guid.NewGuid().ToString();

            reference.itemName = "바느질의 왕 표식";
            reference.itemDescription = "보유 중인 각인 중 개수가 가장 많은 단일 각인 1종류의 개수 1개당 물리 및 마법공격력이 15% 증가합니다.\n(최대 6개, 90% 증가)";
            reference.itemLore = "땀수!땀수!땀수!땀수!땀수!땀수!땀수!땀수!땀수!땀수!";

            reference.rarity = Rarity.Unique;
            reference.prefabKeyword1 = Inscription.Key.Fluctuation;
            reference.prefabKeyword2 = Inscription.Key.Friend;
            reference.obtainable = true;
            reference.needUnlock = false;

            reference.icon = sprites.icon;
            reference.thumbnail = sprites.thumbnail;
            reference.miniIcon = sprites.miniIcon;

            // The reference itself grants no stat values.
            reference.stats = new Stat.Values();

            reference.extraComponents = new Type[] { typeof(Item_69_Behavior) };
            return reference;
        }
    }
}
