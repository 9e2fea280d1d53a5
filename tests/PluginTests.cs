using System;
using HarmonyLib;
using RaftAmmoFix;
using UnityEngine;
using UnityEngine.Rendering;
using ValheimVehicles.SharedScripts;
using Xunit;

// Harmony's patches and the stand-ins' statics live for the whole process, so the tests share one
// class, run one at a time, and each undoes what it set.
public class PluginTests : IDisposable
{
    readonly RaftAmmoFixPlugin m_plugin = new RaftAmmoFixPlugin();

    public void Dispose()
    {
        // Removes only the patches made under the plugin's own id.
        new Harmony(RaftAmmoFixPlugin.GUID).UnpatchAll(RaftAmmoFixPlugin.GUID);
        SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
        Player.m_localPlayer = null;
        InventoryGui.instance = null;
        Time.unscaledTime = 0f;
    }

    static ItemDrop.ItemData Add(Inventory inventory, int stack)
    {
        var item = new ItemDrop.ItemData { m_stack = stack };
        inventory.AddItem(item);
        return item;
    }

    static Patches PatchesOf(Type type, string method) => Harmony.GetPatchInfo(AccessTools.Method(type, method));

    /// <summary>
    /// Sets the clock, runs one frame, and returns how many stacks the bag still has.
    /// </summary>
    int BagAfterUpdateAt(float time)
    {
        Time.unscaledTime = time;
        m_plugin.SendMessage("Update");
        return Player.m_localPlayer.GetInventory().GetAllItems().Count;
    }

    [Fact]
    public void ClientStartGuardsCannonListenerAndGroundLookups()
    {
        m_plugin.SendMessage("Awake");
        Assert.Single(PatchesOf(typeof(AmmoController), "OnContainerChanged").Prefixes);
        Assert.Single(PatchesOf(typeof(Heightmap), "GetWorldHeight").Finalizers);
        Assert.Single(PatchesOf(typeof(Heightmap), "GetPaintMask").Finalizers);
    }

    [Fact]
    public void ServerStartPatchesNothing()
    {
        SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
        m_plugin.SendMessage("Awake");
        Assert.False(Harmony.HasAnyPatches(RaftAmmoFixPlugin.GUID));
    }

    [Fact]
    public void CannonGuardSkipsDestroyedListenerOnly()
    {
        m_plugin.SendMessage("Awake");
        var chest = new Container();
        var leftover = new AmmoController(chest);
        var live = new AmmoController(chest);
        // Add raises m_onChanged, which calls leftover first. If leftover threw, live would never
        // be called, so both asserts rest on the prefix skipping it.
        UnityEngine.Object.Destroy(leftover);
        Add(chest.GetInventory(), 5);
        Assert.Equal(0, leftover.m_ammo);
        Assert.Equal(5, live.m_ammo);
    }

    [Fact]
    public void GroundGuardAnswersNoGroundOnlyWhenLookupThrows()
    {
        m_plugin.SendMessage("Awake");
        var ground = new Heightmap();
        // The arrays are still null, so the finalizer replaces the throw with false and height 0.
        Assert.False(ground.GetWorldHeight(new Vector3(), out var height));
        Assert.Equal(0f, height);
        Assert.Equal(Color.black, ground.GetPaintMask(new Vector3()));

        // Once the ground exists, real results pass through unchanged.
        ground.m_heights = new[,] { { 7f } };
        ground.m_paintMask = new[,] { { new Color { r = 1f } } };
        Assert.True(ground.GetWorldHeight(new Vector3(), out height));
        Assert.Equal(7f, height);
        Assert.Equal(1f, ground.GetPaintMask(new Vector3()).r);
    }

    [Fact]
    public void CleanupRemovesEmptyStacksEveryTwoSecondsAndWaitsAfterFailure()
    {
        m_plugin.SendMessage("Awake");
        Player.m_localPlayer = new Player();
        var bag = Player.m_localPlayer.GetInventory();
        var kept = new[] { Add(bag, 20), Add(bag, 0) };
        kept[1].m_equipped = true;
        Add(bag, 0);
        var chest = new Container();
        var balls = Add(chest.GetInventory(), 5);
        Add(chest.GetInventory(), 0);
        InventoryGui.instance = new InventoryGui();
        InventoryGui.instance.Show(chest);
        // The first frame runs at time 0 and cleans at once. The chest's empty stack goes only
        // because the chest is shown.
        m_plugin.SendMessage("Update");
        Assert.Equal(kept, bag.GetAllItems());
        Assert.Equal(new[] { balls }, chest.GetInventory().GetAllItems());

        // An empty stack with no shared data makes the removal's log line throw.
        Add(bag, 0).m_shared = null;
        // At 1.9 seconds, less than two seconds after the last run, the broken stack is still
        // there.
        Assert.Equal(3, BagAfterUpdateAt(1.9f));
        // At 2 seconds the stack is removed before its log line throws.
        Assert.Equal(2, BagAfterUpdateAt(2f));
        Add(bag, 0);
        // After that failure the next run waits until 32, thirty seconds later.
        Assert.Equal(3, BagAfterUpdateAt(31.9f));
        Assert.Equal(2, BagAfterUpdateAt(32f));
    }
}
