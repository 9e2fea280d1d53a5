// The start: the loader creates the plugin and the engine calls its Awake, then Update each frame.
using System;
using System.Linq;
using RaftAmmoFix;
using UnityEngine;
using ValheimVehicles.SharedScripts;

// SendMessage finds the private Awake, and later Update, by reflection. Awake has to run first,
// because Update relies on what it sets up.
var plugin = new RaftAmmoFixPlugin();
plugin.SendMessage("Awake");

var chest = new Container();
// With -nographics the device type is Null, as on a dedicated server. Then no player, bag or open
// chest is set up, and the closing print is skipped.
if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Null)
{
    Player.m_localPlayer = new Player();
    var bag = Player.m_localPlayer.GetInventory();
    Add(bag, "Wood", 20);
    // The tests show the plugin removing an unequipped empty stack like these arrows but keeping
    // an equipped one like this torch.
    Add(bag, "Arrows", 0);
    Add(bag, "Torch", 0).m_equipped = true;
    // The nested initializer in Add sets the name on the item's existing SharedData.
    Add(chest.GetInventory(), "Cannonball", 0);
    Add(chest.GetInventory(), "Cannonball", 10);
    // The cannon is destroyed, but its listener still hangs on its ammo chest.
    UnityEngine.Object.Destroy(new AmmoController(chest));
    InventoryGui.instance = new InventoryGui();
    // An open chest is what brings its empty stacks into the cleanup.
    InventoryGui.instance.Show(chest);
}

// Update runs at 0, 1.5 and 3 seconds of unscaled time. The clock moves only after each frame.
for (var frame = 0; frame < 3; frame++, Time.unscaledTime += 1.5f)
    plugin.SendMessage("Update");

var ground = new Heightmap();
try
{
    // The fresh Heightmap's arrays are null. On a client the plugin's finalizers turn the throw
    // into no ground, with height 0 and black paint.
    Console.WriteLine($"Ground found: {ground.GetWorldHeight(new Vector3(), out var height)}, height {height}, " +
                      $"paint {ground.GetPaintMask(new Vector3())}");
}
catch (Exception e)
{
    Console.WriteLine("Ground lookup raised: " + e.Message);
}

if (Player.m_localPlayer != null)
    Console.WriteLine($"Player holds {Holds(Player.m_localPlayer.GetInventory())}; chest holds {Holds(chest.GetInventory())}");

static ItemDrop.ItemData Add(Inventory inventory, string name, int stack)
{
    var item = new ItemDrop.ItemData { m_stack = stack, m_shared = { m_name = name } };
    inventory.AddItem(item);
    return item;
}

static string Holds(Inventory inventory) =>
    string.Join(", ", inventory.GetAllItems().Select(i => i.m_stack + " " + i.m_shared.m_name));
