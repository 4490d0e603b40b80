// Stand-in for the game's world and services (Level, Level.BlackMarket, Data.GameData, Services,
// Singletons, GameResources, Chronometer, Rarity): not the game. Currencies with balances and
// events, a level manager whose map events the host raises, shop gear that sells for gold, and a
// game clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Characters;
using UnityEngine;

public enum Rarity { Common, Rare, Unique, Legendary }

/// <summary>The game clock: a time scale over Unity's frame time, with waits on that clock.</summary>
public class Chronometer
{
    public static Chronometer global = new Chronometer();

    public float timeScale = 1f;
    public float time;
    public float deltaTime;

    static Chronometer() { StandInLoop.onFrame += dt => global.Advance(dt); }

    public void Advance(float unscaled) { deltaTime = unscaled * timeScale; time += deltaTime; }

    public IEnumerator WaitForSeconds(float seconds) => new StandInLoop.WaitRoutine(() => time, seconds);
}

namespace Singletons
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (!_instance) _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return _instance;
            }
        }
    }
}

namespace Services
{
    public class Service : Singletons.Singleton<Service>
    {
        public Level.LevelManager levelManager = new Level.LevelManager();
    }
}

namespace Level
{
    public class LevelManager
    {
        public event Action onMapLoadedAndFadedIn;
        public event Action onActivateMapReward;

        /// <summary>Enters a map: it becomes Map.Instance and the loaded event fires.</summary>
        public void EnterMap(Map map) { Map.Instance = map; onMapLoadedAndFadedIn?.Invoke(); }

        /// <summary>Clears the current map: its reward event fires.</summary>
        public void ActivateMapReward() => onActivateMapReward?.Invoke();
    }

    public class Map
    {
        public enum Type { Normal, Battle, Shop, Boss }

        public static Map Instance;
        public Type type;
        public EnemyWaveContainer waveContainer = new EnemyWaveContainer();
    }

    public class EnemyWaveContainer
    {
        public readonly List<Character> enemies = new List<Character>();

        public int GetAllSpawnedEnemiesCount() => enemies.FindAll(e => e && !e.health.dead).Count;
    }

    /// <summary>Gear lying on the ground; with a price it is for sale.</summary>
    public class DroppedGear : MonoBehaviour
    {
        public int price;
        public Characters.Gear.Items.Item gear;

        /// <summary>A player picks it up: it is paid for when priced, then goes into the inventory.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InteractWith(Character character)
        {
            if (price > 0 && !Data.GameData.Currency.gold.Consume(price)) return;
            character.playerComponents.inventory.item.TryEquip(gear);
        }
    }
}

namespace Level.BlackMarket
{
    /// <summary>The black-market merchant; present in a map while the market is open.</summary>
    public class Collector : MonoBehaviour { }

    public class CollectorReroll
    {
        public int baseCost = 100;

        public int cost
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => baseCost;
        }
    }
}

namespace Data.GameData
{
    /// <summary>A currency: balance, earnings scaled by the summed multipliers, and events.</summary>
    public class Currency
    {
        public static Currency gold = new Currency();
        public static Currency bone = new Currency();

        public int balance;
        public readonly SumDictionary multiplier = new SumDictionary();
        public event Action<int> onEarn;
        public event Action<int> onConsume;

        public void Earn(int amount)
        {
            int gained = (int)Math.Round(amount * (1 + multiplier.sum));
            balance += gained;
            onEarn?.Invoke(gained);
        }

        public bool Consume(int amount)
        {
            if (amount > balance) return false;
            balance -= amount;
            onConsume?.Invoke(amount);
            return true;
        }
    }

    public class SumDictionary
    {
        private readonly Dictionary<object, double> _values = new Dictionary<object, double>();

        public double sum { get { double s = 0; foreach (var v in _values.Values) s += v; return s; } }
        public void AddOrUpdate(object key, double value) => _values[key] = value;
        public bool Remove(object key) => _values.Remove(key);
    }
}

namespace Data
{
    // Stand-in namespace for the game's data: the mod imports it and uses Data.GameData.
    public static class DataStandIn { }
}

namespace GameResources
{
    // Stand-in namespace for the game's resources: the gear and item references whose fields the
    // mod's item definitions set through CustomItemReference.
    public class GearReference
    {
        public string guid;
        public Rarity rarity;
        public bool obtainable;
        public bool needUnlock;
        public UnityEngine.Sprite icon;
        public UnityEngine.Sprite thumbnail;
    }

    public class ItemReference : GearReference
    {
        public string name;
        public Characters.Gear.Synergy.Inscriptions.Inscription.Key prefabKeyword1;
        public Characters.Gear.Synergy.Inscriptions.Inscription.Key prefabKeyword2;
    }
}

namespace Characters.Operations
{
    // Stand-in namespace for character operations: the mod imports it and calls nothing in it.
    public static class OperationsStandIn { }
}
