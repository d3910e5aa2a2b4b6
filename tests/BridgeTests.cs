/*
 * Tests the bridge plugin. A static constructor gives the local player an 8 by 7 inventory, loads
 * SortModule's assembly and runs the plugin's Awake once with console output captured, so every
 * test sees that one Awake's log and effects. The tests check the log lines, which cells
 * InternalIsEquipOrQuickSlot protects, the slot order from GetAllowedSlots, and that a failing
 * IsSlotCell is logged only once.
 */
using CysaLia.QssEaqsBridge;
using EquipmentAndQuickSlots;
using HarmonyLib;
using QuickStackStore;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// One class, so all tests share the one Awake and run one after another.
public class BridgeTests
{
    private const int Width = 8, Height = 7;
    private static readonly string awakeLog;

    static BridgeTests()
    {
        Player.m_localPlayer = new Player(new Inventory(Width, Height));
        // Loads SortModule's assembly so that it is present when Awake runs.
        _ = typeof(SortModule).Assembly;
        // Awake is reached through reflection because nothing here calls it for the plugin.
        awakeLog = CaptureConsole(() => AccessTools.Method(typeof(Plugin), "Awake").Invoke(new Plugin(), null));
    }

    private static string CaptureConsole(Action action)
    {
        var console = Console.Out;
        var captured = new StringWriter();
        Console.SetOut(captured);

        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so a throwing action cannot leave later output going to the
            // capture writer.
            Console.SetOut(console);
        }

        return captured.ToString();
    }

    private static bool Protects(int height, int x, int y, bool restock) =>
        CompatibilitySupport.InternalIsEquipOrQuickSlot(height, Width, new Vector2i(x, y), restock);

    [Fact]
    public void AwakeLogsBothPatches()
    {
        Assert.Contains("[Info   :QSS EAQS Bridge] Quick Stack now leaves", awakeLog);
        Assert.Contains("[Info   :QSS EAQS Bridge] Quick Stack's sort now fills", awakeLog);
    }

    [Fact]
    public void QuickStackProtectsArmorAlwaysAndQuickSlotsOnlyForRestock()
    {
        // With height 7, row 4 is protected for either restock value, row 5 only when restock is
        // true, and row 3 never.
        Assert.True(Protects(Height, 0, 4, false));
        Assert.False(Protects(Height, 0, 5, false));
        Assert.True(Protects(Height, 0, 5, true));
        Assert.False(Protects(Height, 0, 3, true));
        // A chest's grid of another height.
        Assert.False(Protects(4, 0, 4, true));
    }

    [Fact]
    public void SortPutsHiddenRowsLastForThePlayerOnly()
    {
        var qssOrder = SortModule.GetAllowedSlots(new Inventory(Width, Height));
        // A non-player inventory keeps the plain order, which runs down column 0 first, so (0,4)
        // is at index 4.
        Assert.Equal(new Vector2i(0, 4), qssOrder[4]);

        var slots = SortModule.GetAllowedSlots(Player.m_localPlayer.GetInventory());
        // The player's order is that list split in place: rows 0 to 3 first, then rows 4 and up,
        // each part in its own order.
        Assert.Equal(qssOrder.Where(pos => pos.y < 4).Concat(qssOrder.Where(pos => pos.y >= 4)), slots);
    }

    [Fact]
    public void FailingIsSlotCellLeavesCellsUnprotectedAndLogsOnce()
    {
        var harmony = new Harmony("tests");
        harmony.Patch(AccessTools.Method(typeof(API), nameof(API.IsSlotCell)),
            prefix: new HarmonyMethod(typeof(BridgeTests), nameof(Throw)));

        try
        {
            string log = CaptureConsole(() =>
            {
                // Two cells that are normally protected both fall back to unprotected, yet only
                // one error line may appear.
                Assert.False(Protects(Height, 0, 4, true));
                Assert.False(Protects(Height, 1, 4, true));
            });
            Assert.Single(Regex.Matches(log, @"\[Error  :QSS EAQS Bridge\] EAQS IsSlotCell failed"));
        }
        finally
        {
            // Unpatching restores the real IsSlotCell for the tests that run after this one.
            harmony.UnpatchAll("tests");
        }
    }

    private static bool Throw() => throw new InvalidOperationException("EAQS failed");
}
