using System.Collections.Generic;
using Characters;
using UnityEngine;

namespace CallaDex.Core
{
    /// <summary>
    /// The buffs shown for each character, by key. A buff with a duration above zero ends by
    /// itself after that time; one with zero stays until hidden. Showing a key again updates it.
    /// </summary>
    public static class CustomBuffHud
    {
        /// <summary>Shows or updates the buff id; priority is the number drawn on its icon.</summary>
        public static void ShowBuff(Character character, string id, Sprite icon, float duration = 0f, int priority = 0)
        {
            if (character == null || id == null) return;
            BuffHudView view = character.GetComponent<BuffHudView>() ?? character.gameObject.AddComponent<BuffHudView>();
            view.buffs[id] = new BuffHudView.Buff { sprite = icon, remaining = duration, timed = duration > 0f, number = priority };
        }

        public static void HideBuff(Character character, string id)
        {
            if (character == null || id == null) return;
            BuffHudView view = character.GetComponent<BuffHudView>();
            if (view != null)
            {
                view.buffs.Remove(id);
            }
        }
    }

    /// <summary>The buff row drawn beside one character; counts timed buffs down each frame.</summary>
    public class BuffHudView : MonoBehaviour
    {
        public class Buff
        {
            public Sprite sprite;
            public float remaining;
            public bool timed;
            public int number;
        }

        public readonly Dictionary<string, Buff> buffs = new Dictionary<string, Buff>();

        private void Update()
        {
            List<string> ended = new List<string>();
            foreach (KeyValuePair<string, Buff> pair in buffs)
            {
                if (!pair.Value.timed) continue;
                pair.Value.remaining -= Time.deltaTime;
                if (pair.Value.remaining <= 0f) ended.Add(pair.Key);
            }
            foreach (string key in ended)
            {
                buffs.Remove(key);
            }
        }
    }
}
