using System.Collections.Generic;
using UnityEngine;

namespace CallaDex.Core
{
    /// <summary>The three sprites an item definition shows.</summary>
    public struct IconSpriteSet
    {
        public Sprite icon;
        public Sprite thumbnail;
        public Sprite miniIcon;
    }

    /// <summary>
    /// Gives each item's sprites, by id and form. No art ships with the mod, so every sprite is a
    /// blank placeholder of the size the game draws it at; each set is made once and reused.
    /// </summary>
    public static class IconLoader
    {
        private static readonly Dictionary<(int, bool), IconSpriteSet> _cache = new Dictionary<(int, bool), IconSpriteSet>();

        public static IconSpriteSet GetSprites(int id)
        {
            return GetSprites(id, false);
        }

        public static IconSpriteSet GetSprites(int id, bool isUpgraded)
        {
            if (!_cache.TryGetValue((id, isUpgraded), out IconSpriteSet set))
            {
                set = new IconSpriteSet
                {
                    icon = Blank(28),
                    thumbnail = Blank(56),
                    miniIcon = Blank(16)
                };
                _cache[(id, isUpgraded)] = set;
            }
            return set;
        }

        private static Sprite Blank(int size)
        {
            Texture2D texture = new Texture2D(size, size);
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}
