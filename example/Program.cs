// The start: does BepInEx's and the game's part, then shows what the plugin changed in QSS.
using CysaLia.QssEaqsBridge;
using HarmonyLib;
using QuickStackStore;
using System;
using System.Linq;

const int Width = 8, Height = 7;
Player.m_localPlayer = new Player(new Inventory(Width, Height));

// BepInEx loads every plugin's assembly, the mods' among them, before any Awake.
_ = typeof(SortModule).Assembly;
AccessTools.Method(typeof(Plugin), "Awake").Invoke(new Plugin(), null);

Console.WriteLine("Quick stack protects (A: always, Q: with the fourth argument true, .: not):");

for (int y = 0; y < Height; y++)
{
    Console.WriteLine(string.Concat(Enumerable.Range(0, Width).Select(x =>
        Protects(x, y, false) ? "A" : Protects(x, y, true) ? "Q" : ".")));
}

var slots = SortModule.GetAllowedSlots(Player.m_localPlayer.GetInventory());
Console.WriteLine("Sort's allowed slots: " + string.Join(" ", slots.Select(pos => $"{pos.x},{pos.y}")));

static bool Protects(int x, int y, bool restock) =>
    CompatibilitySupport.InternalIsEquipOrQuickSlot(Height, Width, new Vector2i(x, y), restock);
