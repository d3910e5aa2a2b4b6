// Stand-in for the mods Quick Stack Store (QSS) and Equipment and Quick Slots (EAQS), with only
// the members the plugin looks up by name.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace QuickStackStore
{
    public static class CompatibilitySupport
    {
        // QSS on its own knows no EAQS cell. Not inlined, so a caller can't skip Harmony's postfix.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool InternalIsEquipOrQuickSlot(int inventoryHeight, int inventoryWidth, Vector2i itemPos, bool checkForRestockableSlots)
        {
            return false;
        }
    }

    public static class SortModule
    {
        // Column by column, so the hidden rows' cells stand between visible ones.
        public static List<Vector2i> GetAllowedSlots(Inventory inventory)
        {
            var slots = new List<Vector2i>();

            for (int x = 0; x < inventory.GetWidth(); x++)
            {
                for (int y = 0; y < inventory.GetHeight(); y++)
                {
                    slots.Add(new Vector2i(x, y));
                }
            }

            return slots;
        }
    }
}

namespace EquipmentAndQuickSlots
{
    public static class Slots
    {
        // The player's own rows; EAQS's rows lie below them.
        public static int VisibleRows => 4;
    }

    public static class API
    {
        private static readonly string[] ArmorSlots = { "Head", "Chest", "Legs", "Shoulders", "Utility" };
        private const int QuickSlots = 3;

        // Armor slots fill the first row under the visible ones, quick slots the row under it.
        public static bool IsSlotCell(int x, int y, out string slotName)
        {
            int row = y - Slots.VisibleRows;
            slotName = null;

            if (row == 0 && x >= 0 && x < ArmorSlots.Length)
            {
                slotName = ArmorSlots[x];
            }
            else if (row == 1 && x >= 0 && x < QuickSlots)
            {
                slotName = "Quick" + (x + 1);
            }

            return slotName != null;
        }
    }
}
