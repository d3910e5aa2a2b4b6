// Stand-in for the game (Valheim) and for BepInEx, with only the members the plugin uses.
using BepInEx.Logging;
using System;

public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}

public class Inventory
{
    private readonly int width;
    private readonly int height;

    public Inventory(int width, int height)
    {
        this.width = width;
        this.height = height;
    }

    public int GetWidth() => width;

    public int GetHeight() => height;
}

public class Player
{
    public static Player m_localPlayer;

    private readonly Inventory inventory;

    public Player(Inventory inventory)
    {
        this.inventory = inventory;
    }

    public Inventory GetInventory() => inventory;
}

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The guid and version arguments are dropped in this stub, unlike BepInEx, whose attribute
        /// keeps them as GUID and Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1
        }

        /// <summary>
        /// Both arguments are ignored in this stub, so nothing checks that the dependency is
        /// loaded, unlike BepInEx's chainloader.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags)
        {
        }
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
        }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string name;

        public ManualLogSource(string name)
        {
            this.name = name;
        }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        // One console line an entry, as BepInEx's console shows it.
        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{name}] {data}");
    }
}
