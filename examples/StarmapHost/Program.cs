// The start: does the host's part (BepInEx loading the plug-in, the game with its galaxy and
// starmap) on the stand-ins in stubs/, then shows the panel for a planet and for its star system.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using Stellogistics;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    public static void Main()
    {
        // Set before the plug-in is loaded, so the config folder sits under the system temp
        // directory. The last line of Main prints the .cfg path inside this folder, named after
        // the plug-in's GUID.
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "StarmapHost", "BepInEx", "config");
        // The galaxy is built before the UI because CreateGameUi makes its star and planet markers
        // from GameMain.galaxy.
        GameObject pluginGo = LoadPlugin();
        BuildGalaxy();
        UIGame ui = CreateGameUi();

        ui.starmap._OnOpen();
        // First view: only the planet detail window is active, showing Vega I. _OnUpdate runs
        // after the selection is set, so the printed panel reflects it.
        ui.planetDetail.active = true;
        ui.planetDetail.planet = GameMain.galaxy.stars[0].planets[0];
        ui.starmap._OnUpdate();
        PrintPanel(ui.starmap);

        // The planet window is switched off before the star window goes on, so only Vega is
        // selected when the starmap updates again.
        ui.planetDetail.active = false;
        ui.starDetail.active = true;
        ui.starDetail.star = GameMain.galaxy.stars[0];
        ui.starmap._OnUpdate();
        PrintPanel(ui.starmap);

        ui.starmap._OnClose();
        // Destroying the plug-in's object sends OnDisable and then OnDestroy to those of its
        // components that define them.
        UnityEngine.Object.Destroy(pluginGo);
        Console.WriteLine($"Config: {Path.Combine(Paths.ConfigPath, StellogisticsPlugin.PluginGuid + ".cfg")}");
    }

    /// <summary>Adds the plug-in to a GameObject as BepInEx does, so its Awake runs.</summary>
    public static GameObject LoadPlugin()
    {
        var pluginGo = new GameObject("BepInEx_Manager");
        pluginGo.AddComponent<StellogisticsPlugin>();
        return pluginGo;
    }

    /// <summary>
    /// Two stars and three planets. Vega I supplies iron ingots and circuit boards, demands iron
    /// ore, circuit boards and warpers, and keeps a logistics station in a storage box; Vega II is
    /// a gas giant with an orbital collector; Rigel I supplies iron ore and (empty) warpers and
    /// demands iron ingots.
    /// </summary>
    public static void BuildGalaxy()
    {
        // Item sets CanBuild only for the Logistics type, so item 2104 is the only buildable one.
        LDB.items = new ItemProtoSet
        {
            dataArray = new[]
            {
                Item(1001, "Iron Ore", EItemType.Resource, 1101),
                Item(1101, "Iron Ingot", EItemType.Material, 1102),
                Item(1120, "Hydrogen", EItemType.Resource, 1103),
                Item(1301, "Circuit Board", EItemType.Component, 1104),
                Item(1210, "Space Warper", EItemType.Product, 1105),
                Item(6001, "Electromagnetic Matrix", EItemType.Matrix, 1201),
                Item(2104, "Interstellar Logistics Station", EItemType.Logistics, 2101),
            }
        };

        // Slot positions matter because Pair refers to them. Here iron ingots are at 0, circuit
        // boards at 1, an empty slot at 2 and iron ore at 3, so the iron ore route from Rigel
        // lands on index 3.
        StationComponent vegaA = Station(1, 1, 101, false,
            Slot(1101, ELogisticStorage.Supply, 4000, 10000),
            Slot(1301, ELogisticStorage.Supply, 5000, 5000),
            new StationStore(),
            Slot(1001, ELogisticStorage.Demand, 0, 5000));
        StationComponent vegaB = Station(2, 2, 101, false,
            Slot(1301, ELogisticStorage.Demand, 800, 5000, 1200),
            Slot(1210, ELogisticStorage.Demand, 60, 100));
        // Id 1 matches this station's position in Vega II's pool, and gid 3 matches its position
        // in the galactic pool built below. As a collector it gets no ships or warpers.
        StationComponent collector = Station(1, 3, 102, true,
            Slot(1120, ELogisticStorage.Supply, 9000, 10000));
        StationComponent rigelA = Station(1, 4, 201, false,
            Slot(1001, ELogisticStorage.Supply, 8000, 10000),
            Slot(1101, ELogisticStorage.Demand, 1500, 10000, 2000),
            Slot(1210, ELogisticStorage.Supply, 0, 1000));
        Pair(vegaA, 0, rigelA, 1);
        Pair(rigelA, 0, vegaA, 3);
        Pair(vegaA, 1, vegaB, 0);
        Pair(rigelA, 2, vegaB, 1);

        var vega = new StarData { id = 1, astroId = 100, displayName = "Vega" };
        var rigel = new StarData { id = 2, astroId = 200, displayName = "Rigel" };
        vega.planets = new[] { Planet(vega, 101, "Vega I", vegaA, vegaB), Planet(vega, 102, "Vega II", collector) };
        rigel.planets = new[] { Planet(rigel, 201, "Rigel I", rigelA) };
        // storagePool leaves index 0 null and storageCursor 2 is one past the box, the same
        // one-based layout as the station pools.
        var box = new StorageComponent { id = 1, grids = new[] { new StorageComponent.GRID { itemId = 2104 } } };
        vega.planets[0].factory.factoryStorage = new FactoryStorage { storagePool = new[] { null, box }, storageCursor = 2 };

        // Indexed by astro id, so the array must be longer than the largest id used, 201.
        var astros = new AstroData[300];
        astros[101] = new AstroData { uPos = new VectorLF3(0, 0, 0), uRadius = 200f };
        astros[102] = new AstroData { uPos = new VectorLF3(40000, 0, 0), uRadius = 800f };
        astros[201] = new AstroData { uPos = new VectorLF3(5000000, 0, 0), uRadius = 200f };

        GameMain.galaxy = new GalaxyData { seed = 1234, stars = new[] { vega, rigel }, astrosData = astros };
        GameMain.history = new GameHistoryData { logisticShipSailSpeedModified = 400f, logisticShipWarpDrive = true };
        GameMain.mainPlayer = new Player { navigation = new PlayerNavigation() };
        PlanetFactory[] factories = new[] { vega.planets[0].factory, vega.planets[1].factory, rigel.planets[0].factory };
        // stationPool is indexed by gid, so each station's gid equals its position here, with
        // position 0 null.
        GameMain.data = new GameData
        {
            factories = factories,
            factoryCount = factories.Length,
            galacticTransport = new GalacticTransport { stationPool = new[] { null, vegaA, vegaB, collector, rigelA } }
        };
    }

    /// <summary>The game's UI root with the starmap (its planet and star markers) and detail windows.</summary>
    public static UIGame CreateGameUi()
    {
        // The starmap root has no parent, so its rect is exactly this 1920 by 1080 sizeDelta and
        // child layouts resolve against it.
        var starmapGo = new GameObject("UIStarmap", typeof(RectTransform), typeof(UIStarmap));
        ((RectTransform)starmapGo.transform).sizeDelta = new Vector2(1920f, 1080f);
        var ui = new UIGame
        {
            starmap = starmapGo.GetComponent<UIStarmap>(),
            planetDetail = new GameObject("UIPlanetDetail").AddComponent<UIPlanetDetail>(),
            starDetail = new GameObject("UIStarDetail").AddComponent<UIStarDetail>()
        };
        ui.starmap.starUIs = GameMain.galaxy.stars.Select(star => new UIStarmapStar { star = star }).ToArray();
        ui.starmap.planetUIs = GameMain.galaxy.stars.SelectMany(star => star.planets)
            .Select(planet => new UIStarmapPlanet { planet = planet }).ToArray();
        UIRoot.instance = new UIRoot { uiGame = ui };
        return ui;
    }

    /// <summary>
    /// The panel's visible texts from top to bottom, one line per text, rich-text tags removed;
    /// the texts of a button (a row, a section header, a toggle) share one line.
    /// </summary>
    public static string PanelText(UIStarmap starmap)
    {
        var panel = starmap.GetComponentInChildren<UIStarmapLogisticsPanel>();
        var output = new System.Text.StringBuilder();
        if (panel != null && panel.gameObject.activeSelf) AppendTexts(panel.transform, output);
        return output.ToString();
    }

    private static void AppendTexts(Transform node, System.Text.StringBuilder output)
    {
        float height = (node as RectTransform)?.rect.height ?? 0f;
        // Children are ordered by the y of their top edge measured from this node's top, highest
        // first, and inactive children drop out with their subtrees. With height 400, a child
        // anchored at the top with offsetMax.y -20 scores -20. One anchored at the middle with
        // offsetMax.y 30 scores 30 - 200 = -170, so the first prints above the second. Children
        // without a rect score 0, and ties keep their child order.
        Transform[] children = Enumerable.Range(0, node.childCount).Select(node.GetChild)
            .Where(child => child.gameObject.activeSelf)
            .OrderByDescending(child => child is RectTransform rt ? rt.offsetMax.y - (1f - rt.anchorMax.y) * height : 0f)
            .ToArray();
        // On a button, the node's own text and the texts of its childless children are joined with
        // a vertical bar into one line. Children that have children of their own are still walked
        // separately below.
        bool isButton = node.GetComponent<Button>() != null;
        var line = new[] { node }.Concat(children.Where(child => isButton && child.childCount == 0))
            .Select(t => t.GetComponent<Text>()?.text).Where(text => !string.IsNullOrEmpty(text));
        // Markup tags are stripped after joining, and a node whose texts are all empty or missing
        // writes no line.
        if (line.Any()) output.Append(Regex.Replace(string.Join(" | ", line), "<[^>]+>", "")).Append('\n');
        foreach (Transform child in children.Where(child => !isButton || child.childCount > 0)) AppendTexts(child, output);
    }

    private static void PrintPanel(UIStarmap starmap) => Console.WriteLine(PanelText(starmap));

    public static ItemProto Item(int id, string name, EItemType type, int gridIndex) =>
        new ItemProto { ID = id, name = name, Type = type, GridIndex = gridIndex, CanBuild = type == EItemType.Logistics };

    public static StationStore Slot(int itemId, ELogisticStorage logic, int count, int max, int remoteOrder = 0) =>
        new StationStore { itemId = itemId, remoteLogic = logic, count = count, max = max, remoteOrder = remoteOrder };

    /// <summary>
    /// Every station is interstellar with full energy and room for eight remote pairs, so a ninth
    /// Pair on one station indexes past the array.
    /// </summary>
    public static StationComponent Station(int id, int gid, int planetId, bool isCollector, params StationStore[] storage) =>
        new StationComponent
        {
            id = id, gid = gid, planetId = planetId, isStellar = true, isCollector = isCollector, storage = storage,
            idleShipCount = isCollector ? 0 : 8, workShipCount = isCollector ? 0 : 2, warperCount = isCollector ? 0 : 20,
            tripRangeShips = 24000000.0, warperNecessary = true,
            energy = 12000000000L, energyMax = 12000000000L, energyPerTick = 1000000L,
            remotePairs = new SupplyDemandPair[8]
        };

    /// <summary>Records a remote route on both stations, as the game's transport does.</summary>
    public static void Pair(StationComponent supply, int supplyIndex, StationComponent demand, int demandIndex)
    {
        // The same pair object goes into both stations at each one's next free position, counted
        // by remotePairTotalCount. Ids are gids, and indices are storage slot positions.
        var pair = new SupplyDemandPair { supplyId = supply.gid, supplyIndex = supplyIndex, demandId = demand.gid, demandIndex = demandIndex };
        supply.remotePairs[supply.remotePairTotalCount++] = pair;
        demand.remotePairs[demand.remotePairTotalCount++] = pair;
    }

    public static PlanetData Planet(StarData star, int id, string name, params StationComponent[] stations)
    {
        var pool = new StationComponent[stations.Length + 1];
        stations.CopyTo(pool, 1);
        return new PlanetData
        {
            id = id, astroId = id, displayName = name, star = star,
            factory = new PlanetFactory { transport = new PlanetTransport { stationPool = pool, stationCursor = pool.Length } }
        };
    }
}
