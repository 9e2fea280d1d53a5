/*
 * A plugin for the game that uses Harmony to stop two kinds of errors and to tidy empty item
 * stacks. Awake installs a prefix on ValheimRAFT's AmmoController.OnContainerChanged, which skips
 * the call when the controller's Unity object is gone. It also installs finalizers on two
 * Heightmap ground lookups that turn an exception into a "no ground" answer. Separately, Update
 * runs every two seconds and removes zero-size, unequipped stacks from the local player's
 * inventory and from any open container. Static counters make each kind of problem log once and
 * then stay quiet.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace RaftAmmoFix
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("vehiclemodder.ValheimRAFT", BepInDependency.DependencyFlags.SoftDependency)]
    public class RaftAmmoFixPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.obdenia.raftammofix";
        public const string NAME = "Raft Ammo Fix";
        public const string VERSION = "1.1.0";

        /// <summary>
        /// Set first thing in Awake, before any patch exists, so the static patch methods always
        /// have a logger.
        /// </summary>
        public static ManualLogSource Log;

        static int _skipped;
        /// <summary>
        /// Unscaled time at which Update may next clean; it starts at 0, so the first frame cleans.
        /// </summary>
        float _next;

        void Awake()
        {
            Log = Logger;
            // With no graphics device this returns before any patch is installed, but Update's
            // cleanup still runs.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
                return;

            var harmony = new Harmony(GUID);

            // The error came from ValheimRAFT's cannon listener when it was handed a leftover
            // reference. Skipping the call when the reference is no longer usable removes it.
            var target = AccessTools.TypeByName("ValheimVehicles.SharedScripts.AmmoController");
            // ValheimRAFT is a soft dependency, so TypeByName may return null; the method then
            // stays null and only the warning is logged.
            var method = target != null ? AccessTools.Method(target, "OnContainerChanged") : null;
            if (method != null)
            {
                harmony.Patch(method,
                    prefix: new HarmonyMethod(typeof(RaftAmmoFixPlugin), nameof(OnContainerChanged_Prefix)));
                Logger.LogInfo(NAME + " " + VERSION + " loaded; ValheimRAFT cannon listener guarded.");
            }
            else
            {
                Logger.LogWarning("ValheimRAFT's AmmoController.OnContainerChanged was not found; " +
                                  "only the empty-stack cleanup is active.");
            }

            // Ground lookups can fail while the ground under a boat cannot be measured.
            // Answer "no ground" instead of raising.
            try
            {
                // MakeByRefType matches the float out parameter. A failure on the second patch
                // leaves the first patch in place.
                var getHeight = AccessTools.Method(typeof(Heightmap), "GetWorldHeight",
                    new[] { typeof(Vector3), typeof(float).MakeByRefType() });
                harmony.Patch(getHeight, finalizer: new HarmonyMethod(typeof(RaftAmmoFixPlugin), nameof(GetWorldHeight_Finalizer)));

                var getPaint = AccessTools.Method(typeof(Heightmap), "GetPaintMask", new[] { typeof(Vector3) });
                harmony.Patch(getPaint, finalizer: new HarmonyMethod(typeof(RaftAmmoFixPlugin), nameof(GetPaintMask_Finalizer)));
                Logger.LogInfo("Ground lookups under boats guarded.");
            }
            catch (Exception e)
            {
                Logger.LogWarning("Could not guard ground lookups: " + e.Message);
            }
        }

        // When a ground query fails, answer "no ground" rather than letting the exception travel
        // on and stop whatever called it from finishing.
        static int _groundErrors;

        /// <summary>
        /// A finalizer runs after the original whether or not it threw. Returning null swallows the
        /// exception. The height parameter binds to the original's out parameter by name.
        /// </summary>
        public static Exception GetWorldHeight_Finalizer(Exception __exception, ref bool __result, ref float height)
        {
            if (__exception == null) return null;
            __result = false;
            height = 0f;
            // Post-increment logs only when the counter was 0. Both finalizers share it, so only
            // the first ground error of either kind is reported.
            if (_groundErrors++ == 0)
                Log.LogInfo("Ground data not ready under a boat; answered 'no ground' (further ones are quiet).");
            return null;
        }

        public static Exception GetPaintMask_Finalizer(Exception __exception, ref Color __result)
        {
            if (__exception == null) return null;
            __result = Color.black;
            if (_groundErrors++ == 0)
                Log.LogInfo("Ground data not ready under a boat; answered 'no ground' (further ones are quiet).");
            return null;
        }

        /// <summary>
        /// Unity's overloaded != treats a destroyed object as null. Returning false then skips the
        /// original method.
        /// </summary>
        public static bool OnContainerChanged_Prefix(object __instance)
        {
            if (__instance as UnityEngine.Object != null)
                return true;
            if (_skipped++ == 0)
                Log.LogInfo("Ignored a change notice for a cannon that no longer exists (further ones are ignored quietly).");
            return false;
        }

        void Update()
        {
            // Unscaled time keeps the two-second interval independent of time scale.
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 2f;
            try
            {
                var player = Player.m_localPlayer;
                if (player == null) return;
                Clean(player.GetInventory());
                if (InventoryGui.instance != null && InventoryGui.IsVisible())
                {
                    // m_currentContainer is read by reflection; if the field is renamed, the
                    // exception falls into the catch below.
                    var c = (Container)AccessTools.Field(typeof(InventoryGui), "m_currentContainer").GetValue(InventoryGui.instance);
                    if (c != null) Clean(c.GetInventory());
                }
            }
            catch (Exception e)
            {
                Log.LogWarning("Cleanup failed: " + e.Message);
                // After a failure, wait 30 seconds instead of 2 so a persistent error does not
                // flood the log.
                _next = Time.unscaledTime + 30f;
            }
        }

        /// <summary>
        /// Reused on every call to avoid allocating a new list; Update is the only caller.
        /// </summary>
        static readonly List<ItemDrop.ItemData> _empty = new List<ItemDrop.ItemData>();

        static void Clean(Inventory inv)
        {
            if (inv == null) return;
            // Items are collected first and removed afterwards, because removing them inside the
            // first loop could change the collection being enumerated.
            _empty.Clear();
            // For example, a stack of 0 that is not equipped is removed, while an equipped one
            // with 0 is kept.
            foreach (var it in inv.GetAllItems())
                if (it != null && it.m_stack <= 0 && !it.m_equipped)
                    _empty.Add(it);
            // Only the ones marked empty directly — anything the game still holds is left alone.
            foreach (var it in _empty)
            {
                inv.RemoveItem(it);
                Log.LogInfo("Removed an empty stack of " + it.m_shared.m_name + ".");
            }
        }
    }
}
