/*
 * Builds the reference for a rare item whose description promises to turn healing above maximum
 * health into a 15-second shield capped at 40. Only the item data is set here, and the effect
 * comes from the Item_22_Behavior component listed in extraComponents.
 */
using Characters.Stat;
using UnityEngine;
using UnityEngine.SceneManagement;
using CallaDex.Core;

namespace CallaDex.Items.Category3
{
    public static class Item_22_TornBloodBag
    {
        public const int Id = 22;
        public const string ItemName = "GalvoNix_22_TornBloodBag";

        public static CustomItems.CustomItemReference Create()
        {
            IconSpriteSet icons = IconLoader.GetSprites(Id);

            var item = new CustomItems.CustomItemReference();
            item.name = ItemName;
            item.guid = System.Guid.NewGuid().ToString();
            item.itemName = "찢어진 피주머니";
            item.itemDescription = "최대 체력을 초과하여 체력을 회복할 때마다 초과 회복량만큼 15초간 유지되는 방어막으로 전환됩니다. (이 효과로 얻는 방어막 최대 40)";
            item.itemLore = "어버이께서 용서치 않으신대도 #$%@#!$!";
            item.rarity = Rarity.Rare;
            item.prefabKeyword1 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.TimeLimitShield;
            item.prefabKeyword2 = Characters.Gear.Synergy.Inscriptions.Inscription.Key.AdditionalAttackSpeed;
            item.obtainable = true;
            item.needUnlock = false;
            item.icon = icons.icon;
            item.thumbnail = icons.thumbnail;
            item.miniIcon = icons.miniIcon;
            // No flat stats are attached, so equipping the item changes nothing until its
            // behaviour component runs.
            item.stats = new Values(new Value[0]);
            item.extraComponents = new System.Type[] { typeof(Item_22_Behavior) };

            return item;
        }
    }
}
