/*
 * Makes Quick Stack Store leave Equipment and Quick Slots' extra cells alone, by finding both
 * mods' methods through reflection at startup and attaching Harmony postfixes to two QSS methods.
 * One postfix widens QSS's equip-or-quick-slot check by asking EAQS IsSlotCell about cells in the
 * local player's inventory. The other moves allowed sort slots in rows at or past the visible row
 * count to the end of QSS's list. Awake fills the static reflection handles both postfixes read,
 * and if the first patch cannot be made, neither patch is applied.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CysaLia.QssEaqsBridge
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(QssGuid, BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(EaqsGuid, BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "cysalia.qss_eaqs_bridge";
        public const string PluginName = "QSS EAQS Bridge";
        public const string PluginVersion = "1.1.0";

        private const string QssGuid = "goldenrevolver.quick_stack_store";
        private const string EaqsGuid = "randyknapp.mods.equipmentandquickslots";
        /// <summary>
        /// Fallback count subtracted from inventory height when the EAQS VisibleRows getter is
        /// missing or throws.
        /// </summary>
        private const int EaqsHiddenRows = 3;

        private readonly Harmony harmony = new Harmony(PluginGuid);
        private static ManualLogSource log;
        private static MethodInfo isSlotCell;
        private static MethodInfo getVisibleRows;
        /// <summary>
        /// Limits IsSlotCell failures to one logged error per session; later failures return
        /// silently.
        /// </summary>
        private static bool loggedInvokeError;

        private void Awake()
        {
            log = Logger;

            var eaqsApi = AccessTools.TypeByName("EquipmentAndQuickSlots.API");
            if (eaqsApi != null)
            {
                // The third parameter is a by-ref string, so it must be looked up with
                // MakeByRefType to match.
                isSlotCell = AccessTools.Method(eaqsApi, "IsSlotCell",
                    new Type[] { typeof(int), typeof(int), typeof(string).MakeByRefType() });
            }

            var qssMethod = AccessTools.Method("QuickStackStore.CompatibilitySupport:InternalIsEquipOrQuickSlot");

            // Returning here also skips the sort patch below.
            if (isSlotCell == null || qssMethod == null)
            {
                log.LogWarning($"Not patching: EAQS IsSlotCell {(isSlotCell == null ? "missing" : "found")}, QSS InternalIsEquipOrQuickSlot {(qssMethod == null ? "missing" : "found")}.");
                return;
            }

            harmony.Patch(qssMethod,
                postfix: new HarmonyMethod(typeof(Plugin), nameof(InternalIsEquipOrQuickSlotPostfix)));

            log.LogInfo("Quick Stack now leaves Equipment and Quick Slots' armor and quick slots alone.");

            var eaqsSlots = AccessTools.TypeByName("EquipmentAndQuickSlots.Slots");
            // Optional: null leaves GetAllowedSlotsPostfix on the height-based fallback.
            getVisibleRows = eaqsSlots == null ? null : AccessTools.PropertyGetter(eaqsSlots, "VisibleRows");

            var sortMethod = AccessTools.Method("QuickStackStore.SortModule:GetAllowedSlots");

            if (sortMethod == null)
            {
                log.LogWarning("Not patching sort: QSS SortModule.GetAllowedSlots missing.");
                return;
            }

            harmony.Patch(sortMethod,
                postfix: new HarmonyMethod(typeof(Plugin), nameof(GetAllowedSlotsPostfix)));

            log.LogInfo("Quick Stack's sort now fills the visible inventory before Equipment and Quick Slots' hidden rows.");
        }

        private static void GetAllowedSlotsPostfix(Inventory __0, List<Vector2i> __result)
        {
            // Only the local player's inventory is reordered; other inventories keep QSS's order.
            if (__result == null || __0 == null || __0 != Player.m_localPlayer?.GetInventory())
            {
                return;
            }

            int visibleRows = __0.GetHeight() - EaqsHiddenRows;

            try
            {
                if (getVisibleRows != null)
                {
                    // The empty catch keeps the fallback value if the getter throws.
                    visibleRows = (int)getVisibleRows.Invoke(null, null);
                }
            }
            catch (Exception)
            {
            }

            // Example: with 4 visible rows and slots in rows 0 to 6, rows 4 to 6 move to the end
            // in their existing order, after rows 0 to 3.
            List<Vector2i> hidden = __result.FindAll(pos => pos.y >= visibleRows);

            if (hidden.Count == 0)
            {
                return;
            }

            __result.RemoveAll(pos => pos.y >= visibleRows);
            __result.AddRange(hidden);
        }

        private static void InternalIsEquipOrQuickSlotPostfix(
            int __0,
            int __1,
            Vector2i __2,
            bool __3,
            ref bool __result)
        {
            // The postfix only turns false into true, never unprotecting a cell QSS already
            // protects.
            if (__result)
            {
                return;
            }

            Inventory inventory = Player.m_localPlayer?.GetInventory();

            // The first argument is compared with the inventory's height and the second with its
            // width, so other grid sizes are left unchanged.
            if (inventory == null || inventory.GetHeight() != __0 || inventory.GetWidth() != __1)
            {
                return;
            }

            // The null placeholder receives IsSlotCell's by-ref slot name after the call.
            object[] args = new object[] { __2.x, __2.y, null };

            try
            {
                if (!(bool)isSlotCell.Invoke(null, args))
                {
                    return;
                }
            }
            catch (Exception error)
            {
                if (!loggedInvokeError)
                {
                    loggedInvokeError = true;
                    log.LogError($"EAQS IsSlotCell failed, bridge inactive for this call: {error.InnerException ?? error}");
                }

                return;
            }

            // A null slot name becomes empty, so it counts as a non-quick slot and is protected.
            string slotName = args[2] as string ?? "";

            // Quick slots are protected only when the fourth argument is true; other EAQS slots
            // always are.
            if (slotName.StartsWith("Quick", StringComparison.OrdinalIgnoreCase) && !__3)
            {
                return;
            }

            __result = true;
        }
    }
}
