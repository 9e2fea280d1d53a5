// Stand-in for the game (Valheim): only what the plugin and the start use.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public int m_stack;
        public bool m_equipped;
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name;
        }
    }
}

public class Inventory
{
    readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    // Raised on every add and remove.
    public Action m_onChanged;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public void AddItem(ItemDrop.ItemData item)
    {
        m_inventory.Add(item);
        m_onChanged?.Invoke();
    }

    public void RemoveItem(ItemDrop.ItemData item)
    {
        m_inventory.Remove(item);
        m_onChanged?.Invoke();
    }
}

public class Container : MonoBehaviour
{
    readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    // The plugin reads it by reflection.
    Container m_currentContainer;

    public static bool IsVisible() => instance != null && instance.m_currentContainer != null;

    public void Show(Container container) => m_currentContainer = container;
}

public class Heightmap : MonoBehaviour
{
    // Null until the ground is generated: a lookup before then, or off the grid, throws.
    public float[,] m_heights;
    public Color[,] m_paintMask;

    public bool GetWorldHeight(Vector3 worldPos, out float height)
    {
        height = m_heights[(int)worldPos.x, (int)worldPos.z];
        return true;
    }

    public Color GetPaintMask(Vector3 worldPos) => m_paintMask[(int)worldPos.x, (int)worldPos.z];
}
