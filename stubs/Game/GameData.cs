// Stand-in for the game (its data types): plain data classes holding the fields the plug-in
// reads. The host fills them in; nothing is simulated.
using System.Collections.Generic;
using UnityEngine;

public static class GameMain
{
    public static GalaxyData galaxy { get; set; }
    public static GameData data { get; set; }
    public static GameHistoryData history { get; set; }
    public static Player mainPlayer { get; set; }
}

public class GameData
{
    public GalacticTransport galacticTransport;
    /// <summary>The same factory objects as each planet's PlanetData.factory.</summary>
    public PlanetFactory[] factories;
    public int factoryCount;
}

public class GameHistoryData
{
    public float logisticShipSailSpeedModified;
    public bool logisticShipWarpDrive;
}

public class Player
{
    public PlayerNavigation navigation;
}

public class PlayerNavigation
{
    public int indicatorAstroId;
}

public class GalaxyData
{
    public int seed;
    public StarData[] stars;
    /// <summary>Indexed by astro id.</summary>
    public AstroData[] astrosData;
}

public class StarData
{
    public int id;
    public int astroId;
    public string displayName;
    public PlanetData[] planets;
}

public class PlanetData
{
    public int id;
    public int astroId;
    public string displayName;
    public StarData star;
    public PlanetFactory factory;
}

public struct AstroData
{
    public VectorLF3 uPos;
    public float uRadius;
}

public struct VectorLF3
{
    public double x;
    public double y;
    public double z;

    public VectorLF3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

    public double magnitude => System.Math.Sqrt(x * x + y * y + z * z);

    public static VectorLF3 operator -(VectorLF3 a, VectorLF3 b) => new VectorLF3(a.x - b.x, a.y - b.y, a.z - b.z);
}

public class PlanetFactory
{
    public PlanetTransport transport;
    public FactoryStorage factoryStorage;
}

public class GalacticTransport
{
    /// <summary>Indexed by station gid.</summary>
    public StationComponent[] stationPool;
}

/// <summary>Pools are indexed by id from 1; a cursor is one past the last used id.</summary>
public class PlanetTransport
{
    public StationComponent[] stationPool;
    public int stationCursor;
    public DispenserComponent[] dispenserPool;
    public int dispenserCursor;
}

public class FactoryStorage
{
    public StorageComponent[] storagePool;
    public int storageCursor;
    public TankComponent[] tankPool;
    public int tankCursor;
}

public class DispenserComponent
{
    public int id;
    public int filter;
}

public class StorageComponent
{
    public struct GRID
    {
        public int itemId;
        public int filter;
    }

    public int id;
    public GRID[] grids;
}

public struct TankComponent
{
    public int id;
    public int fluidId;
}

public enum ELogisticStorage
{
    None,
    Supply,
    Demand
}

public struct StationStore
{
    public int itemId;
    public int count;
    public int max;
    public int remoteOrder;
    public ELogisticStorage remoteLogic;
}

public struct SupplyDemandPair
{
    public int supplyId;
    public int supplyIndex;
    public int demandId;
    public int demandIndex;
}

public class StationComponent
{
    public int id;
    public int gid;
    public int planetId;
    public bool isStellar;
    public bool isCollector;
    public int warperCount;
    public int idleShipCount;
    public int workShipCount;
    public double tripRangeShips;
    public bool warperNecessary;
    public bool warperFree;
    public StationStore[] storage;
    public SupplyDemandPair[] remotePairs;
    public int remotePairTotalCount;
    public long energy;
    public long energyMax;
    public long energyPerTick;

    /// <summary>
    /// This stand-in's own cost model: a take-off cost that grows with the sail speed, plus a cost
    /// per metre of the trip; a warp-capable trip adds a fixed warp cost.
    /// </summary>
    public long CalcTripEnergyCost(double trip, float maxSpeed, bool canWarp)
    {
        double cost = maxSpeed * 2000.0 + trip * 30.0;
        if (canWarp) cost += 100000000.0;
        return (long)cost;
    }
}

public enum EItemType
{
    Unknown,
    Resource,
    Material,
    Component,
    Product,
    Logistics,
    Production,
    Decoration,
    Turret,
    Defense,
    DarkFog,
    Matrix
}

public class Proto
{
    public int ID;
    public string name;
}

public class ItemProto : Proto
{
    public EItemType Type;
    public bool CanBuild;
    /// <summary>Page * 1000 + row * 100 + column, rows and columns from 1; 0 means no place in the grid.</summary>
    public int GridIndex;
    public Sprite iconSprite;
    public RecipeProto maincraft;
    public List<RecipeProto> recipes;
}

public class RecipeProto : Proto
{
    public int[] Items;
    public int[] Results;
}

public class ProtoSet<T> where T : Proto
{
    public T[] dataArray;

    public T Select(int id)
    {
        if (dataArray == null) return null;
        foreach (T proto in dataArray)
        {
            if (proto != null && proto.ID == id) return proto;
        }
        return null;
    }
}

public class ItemProtoSet : ProtoSet<ItemProto> { }

public class RecipeProtoSet : ProtoSet<RecipeProto> { }

public static class LDB
{
    public static ItemProtoSet items { get; set; }
    public static RecipeProtoSet recipes { get; set; }
}

public static class Localization
{
    /// <summary>The game's language, as set by the host (for example 1033 English, 2052 Chinese).</summary>
    public static int CurrentLanguageLCID { get; set; } = 1033;
}
