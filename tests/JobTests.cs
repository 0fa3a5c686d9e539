/*
 * Runs each job of the plug-in end to end: the starmap lifecycle calls (_OnOpen, _OnUpdate,
 * _OnClose, _OnDestroy) are invoked directly, named objects are clicked, and the panel's visible
 * text, flattened to lines, is compared. PluginGo and Config are shared with the base test class,
 * and so is the scene: a galaxy with Vega and Rigel and their stations. Several tests reload the
 * plug-in by destroying PluginGo and calling Host.LoadPlugin again. Persistence is checked by
 * reading the config file from disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Stellogistics.Tests
{
    /// <summary>One test for each job the plug-in offers, driven as the game and a player would.</summary>
    public class JobTests : HostedTest
    {
        /// <summary>
        /// Reads the file anew on every access, so asserts see what was last saved to disk rather
        /// than the values in memory.
        /// </summary>
        private string ConfigFileText => File.ReadAllText(Path.Combine(Paths.ConfigPath, StellogisticsPlugin.PluginGuid + ".cfg"));

        [Fact]
        public void LoadWritesEverySettingAndLogs_UnloadRemovesPanelAndPatches()
        {
            // Drops the plug-in that is already loaded, so the load below happens while console
            // output is being captured.
            UnityEngine.Object.Destroy(PluginGo);
            TextWriter console = Console.Out;
            var log = new StringWriter();
            // Standard output goes to a StringWriter during the load; the finally restores the
            // real console even if loading throws.
            Console.SetOut(log);
            try { PluginGo = Host.LoadPlugin(); }
            finally { Console.SetOut(console); }

            Assert.Contains("Stellogistics v2.2.4 loaded.", log.ToString());
            // Any StellogisticsConfig property of a ConfigEntryBase type must appear as "Key = "
            // at the start of a line, so a newly added setting is covered with no change here.
            foreach (PropertyInfo setting in typeof(StellogisticsConfig).GetProperties().Where(p => typeof(ConfigEntryBase).IsAssignableFrom(p.PropertyType)))
                Assert.Contains("\n" + ((ConfigEntryBase)setting.GetValue(Config)).Key + " = ", ConfigFileText);

            OpenOnPlanet(0, 0);
            Assert.NotNull(Panel);
            // After the plug-in is destroyed, the panel is gone and a later open does not build a
            // new one.
            UnityEngine.Object.Destroy(PluginGo);
            Assert.Null(Panel);
            Starmap._OnOpen();
            Assert.Null(Panel);
        }

        [Fact]
        public void Starmap_OpenCreatesOnePanelAndRefreshes_CloseHides_DestroyDrops_LanguageRebuilds()
        {
            OpenOnPlanet(0, 0);
            UIStarmapLogisticsPanel first = Panel;
            // Opening again must reuse the panel: the starmap keeps exactly one child.
            Starmap._OnOpen();
            Assert.Equal(1, Starmap.transform.childCount);
            Assert.StartsWith("▼\nVega I\n", Text);

            Starmap._OnClose();
            Assert.False(first.gameObject.activeSelf);

            // Closing only hides the panel. The stock changed while it was closed shows on the
            // next open, and 9000 of 10000 formats as 9.0k / 10k.
            Station(0, 0, 1).storage[0].count = 9000;
            Starmap._OnOpen();
            Assert.Contains("Iron Ingot | 9.0k / 10k", Text);
            // Switching to Chinese makes the next update build a new panel instance with
            // translated subtitles.
            Localization.CurrentLanguageLCID = 2052;
            Starmap._OnUpdate();
            Assert.NotSame(first, Panel);
            Assert.Contains("行星 • 2 ILS", Text);

            Starmap._OnDestroy();
            Assert.Equal(0, Starmap.transform.childCount);
        }

        [Fact]
        public void PlanetSummary_ShowsRowsAlertsHubTransitBottleneckAndEmptyStates()
        {
            OpenOnPlanet(0, 0);
            // Each row reads name | stored / max | sources | status and percent, and section
            // headers count their LOW and STARVED rows. Circuit Board is both exported and
            // imported on Vega I, so each row carries a hub marker with the other side's amount.
            // An import at 0 is STARVED, and the low import shows (+1.2k) after its percent.
            Assert.Equal(
                "▼\nVega I\nFinder\nSort: Alert\nFilter ▾\nOptions ▾\nPlanet • 2 ILS\nVessels: 16/20 idle  •  Warpers: 40\n" +
                "▼ EXPORTS (2) | 1 LOW\n" +
                "Iron Ingot | 4.0k / 10k | 1 ILS | LOW 40%\n" +
                "Circuit Board | 5.0k / 5.0k | 1 ILS • ⇄ Hub (Imp 5.0k) | 100%\n" +
                "▼ IMPORTS (3) | 1 STARVED • 1 LOW\n" +
                "Iron Ore | 0 / 5.0k | 1 ILS | ⚡+ILS • STARVED 0%\n" +
                "Circuit Board | 800 / 5.0k | 1 ILS • ⇄ Hub (Exp 5.0k) | LOW 16% (+1.2k)\n" +
                "Space Warper | 60 / 100 | 1 ILS | 60%\n" +
                "◢\n", Text);

            Ui.planetDetail.planet = Planet(1, 0);
            Starmap._OnUpdate();
            Assert.Contains("Space Warper | 0 / 1.0k | 1 ILS | EMPTY 0%", Text);

            // With collectors excluded, Planet(0, 1) reports no stations at all, since the star
            // summary shows it counted only through its OC.
            Config.IncludeOrbitalCollectors.Value = false;
            Ui.planetDetail.planet = Planet(0, 1);
            Starmap._OnUpdate();
            Assert.Contains("No Interplanetary Logistics Stations built.", Text);

            Config.SetCustomItemsAllVisible(false);
            Ui.planetDetail.planet = Planet(1, 0);
            Starmap._OnUpdate();
            Assert.Contains("3 item(s) hidden by Filter.", Text);
        }

        /// <summary>
        /// The mode button cycles Ext Only → Netted → All Slots → Ext Only. Circuit Board, traded
        /// between import and export within the system, stays hidden until All Slots is chosen.
        /// </summary>
        [Fact]
        public void StarSummary_ModeButtonCyclesExtOnlyNettedAllSlots()
        {
            OpenOnPlanet(0, 0);
            ShowStar(0);
            Assert.Contains("Vega System\n", Text);
            Assert.Contains("Ext Only\n", Text);
            Assert.Contains("Interstellar • 2/2 Planets • 2 ILS +1 OC\n", Text);
            Assert.Contains("Hydrogen | 9.0k / 10k | 1 OC | 90%", Text);
            Assert.DoesNotContain("Circuit Board", Text);

            Click("FilterModeBtn");
            Assert.Contains("Netted\n", Text);
            Assert.Contains("Netted • 2/2 Planets", Text);
            Assert.DoesNotContain("Circuit Board", Text);

            Click("FilterModeBtn");
            Assert.Contains("All Slots\n", Text);
            Assert.Contains("Circuit Board | 5.0k / 5.0k | 1 ILS • ⇄ Hub (Imp 5.0k) | 100%", Text);
            // The chosen mode is kept in config, not only on the button.
            Assert.Equal(EStarFilterMode.AllRemoteSlots, Config.StarSystemFilterMode.Value);

            Click("FilterModeBtn");
            Assert.Contains("Ext Only\n", Text);
        }

        /// <summary>
        /// Alert order puts STARVED, then LOW, then normal rows. ID order swaps the last two
        /// imports. Pct ↓ orders 60%, 16%, 0%, the exact reverse of the alert order here. A fourth
        /// click wraps back to Alert.
        /// </summary>
        [Fact]
        public void SortButton_CyclesAlertIdPercent()
        {
            OpenOnPlanet(0, 0);
            string[] imports = { "Iron Ore | 0", "Circuit Board | 800", "Space Warper | 60" };
            Assert.Equal(imports, ImportOrder());

            Click("SortModeBtn");
            Assert.Contains("Sort: ID\n", Text);
            Assert.Equal(new[] { imports[0], imports[2], imports[1] }, ImportOrder());

            Click("SortModeBtn");
            Assert.Contains("Sort: Pct ↓\n", Text);
            Assert.Equal(imports.Reverse(), ImportOrder());

            Click("SortModeBtn");
            Assert.Contains("Sort: Alert\n", Text);

            // Takes the lines from the IMPORTS header onward and maps each import row to its
            // prefix, so only the display order of the imports is compared.
            string[] ImportOrder() => Text.Split('\n').SkipWhile(l => !l.StartsWith("▼ IMPORTS"))
                .Where(l => imports.Any(l.StartsWith)).Select(l => imports.First(l.StartsWith)).ToArray();
        }

        [Fact]
        public void Collapse_PanelToItsTab_AndEachSection()
        {
            OpenOnPlanet(0, 0);
            // The collapsed panel shrinks to a tab 148 wide that shows only the plug-in name.
            Click("CollapsePanelBtn");
            Assert.Equal("▶\nStellogistics\n", Text);
            Assert.Equal(148f, ((RectTransform)Panel.transform).sizeDelta.x);

            Click("CollapsePanelBtn");
            // A collapsed section keeps its header and counts under ▶ but drops its rows, and the
            // next section follows directly.
            Click("ExportsHeader");
            Assert.Contains("▶ EXPORTS (2) | 1 LOW\n▼ IMPORTS (3)", Text);
            Assert.DoesNotContain("Iron Ingot", Text);

            Click("ImportsHeader");
            Assert.Contains("▶ IMPORTS (3)", Text);
            Assert.DoesNotContain("Iron Ore", Text);
        }

        [Fact]
        public void FilterMenu_CategoriesExcludeThresholdIgnoreTargetAndReset()
        {
            OpenOnPlanet(0, 0);
            Click("OptionsBtn");
            Assert.Contains("Filter ▴", Text);

            // Unchecking a category hides its rows and adds a filtered count to the vessels line.
            Click("Toggle_RawResources");
            Assert.DoesNotContain("Iron Ore |", Text);
            Assert.Contains("Warpers: 40  •  1 filtered", Text);

            // The full-row exclusion starts at 90 ("Tapped"), so Circuit Board at 100% disappears.
            Click("Toggle_Exclude100Percent");
            Assert.DoesNotContain("Circuit Board | 5.0k / 5.0k", Text);
            Assert.Contains("Exclude ≥90% (Tapped)\n≥90%", Text);

            // The threshold cycles 90 → 100 → 40 → 90. The 40 step uses a strict ">", so Space
            // Warper at 60% is excluded while a row at exactly 40% would stay.
            Click("BtnExcludeThreshold");
            Assert.Contains("Exclude 100% Entries\n100%", Text);
            Click("BtnExcludeThreshold");
            Assert.Contains("Exclude >40% (Healthy)\n>40%", Text);
            Assert.DoesNotContain("Space Warper | 60 / 100", Text);
            Click("BtnExcludeThreshold");
            Assert.Equal(90, Config.ExcludeFullThresholdPercent.Value);

            // Toggling the ignore option adds one ignored entry, and the option label shows the
            // count.
            Click("OptToggle_Ignore Target in Finder");
            Assert.True(Config.IsAstroIgnored(1234, 101));
            Assert.Contains("Ignore Planet in Finder (1 ignored)", Text);

            // Reset brings back every category and the hidden rows.
            Click("BtnResetFilters");
            Assert.Contains("Iron Ore | 0 / 5.0k", Text);
            Assert.Contains("Circuit Board | 5.0k / 5.0k", Text);
            Assert.Equal(EItemCategoryFilter.All, Config.CategoryFilter);
        }

        [Fact]
        public void CustomPicker_StoredItemCells_CheckAll_PlanetsTab_ShowAllPlanets()
        {
            OpenOnPlanet(0, 0);
            Click("OptionsBtn");
            Click("BtnCustom");
            // The picker shows only cells for items held in stations; other cells stay inactive.
            Assert.True(Find("ItemCell_1001").activeInHierarchy);
            Assert.False(Find("ItemCell_6001").activeSelf);
            Assert.False(Find("ItemCell_2104").activeSelf);

            // Clicking a cell toggles that single item: its label gains (Hidden) and its row
            // leaves the summary.
            Click("ItemCell_1001");
            Assert.Contains("Iron Ore (Hidden)", Text);
            Assert.DoesNotContain("Iron Ore |", Text);

            Click("PickerUncheckAll");
            // Unchecking all leaves only the hidden count, which covers all five summary rows.
            Assert.Contains("5 item(s) hidden by Filter.", Text);
            Click("PickerCheckAll");
            Assert.Contains("Iron Ore | 0 / 5.0k", Text);

            // The Buildings tab swaps which cells are active.
            Click("TabBuildings");
            Assert.True(Find("ItemCell_2104").activeInHierarchy);
            Assert.False(Find("ItemCell_1001").activeSelf);

            Click("TabPlanets");
            Assert.Contains("★ Vega | System • 2 Planets • 2 ILS +1 OC", Text);
            Click("PlanetFilterRow_0");
            Assert.True(Config.IsAstroIgnored(1234, 100));
            Assert.Contains("▸ Vega I | Ignored", Text);
            Click("PlanetFilterRow_1");
            Assert.False(Config.IsAstroIgnored(1234, 100));
            Assert.False(Config.IsAstroIgnored(1234, 101));

            Click("PlanetFilterRow_4");
            // Ignoring through row 4 shows as a negative count on the tab, and Show All Planets
            // clears every ignored entry.
            Assert.Contains("Planets (-1)", Text);
            Click("PickerShowAllPlanets");
            Assert.Equal(0, Config.GetIgnoredAstroCount(1234));
        }

        [Fact]
        public void Finder_ScansCheckedItems_RowFocusesAndNavigates_MuteIgnores_AllAndBack()
        {
            OpenOnPlanet(0, 0);
            Click("FinderModeBtn");
            Assert.Contains("Finder: All Items\n", Text);
            // Finder mode scans the whole galaxy and lists every exporting and importing planet
            // per item.
            Assert.Contains("Galaxy Scan • 5 Exporting • 4 Importing", Text);
            Assert.Contains("▼ EXPORTING PLANETS (5)", Text);
            Assert.Contains("Rigel I • Space Warper | 0 / 1.0k | Rigel • 1 ILS | EMPTY 0%", Text);

            // The mute button inside a row ignores that planet: all its rows vanish and the
            // summary counts one ignored.
            Click(Find(Row("Vega II • Hydrogen").transform, "MutePlanetBtn"));
            Assert.DoesNotContain("Vega II", Text);
            Assert.Contains("• 1 Ignored", Text);

            // Clicking a finder row narrows the finder to that item. It also sets the navigation
            // indicator to 201 and moves the starmap view to Rigel I.
            Click(Row("Rigel I • Iron Ore"));
            Assert.Contains("Finder: Iron Ore\n", Text);
            Assert.Contains("▸ Rigel I | 8.0k / 10k", Text);
            Assert.Contains("▸ Vega I | 0 / 5.0k", Text);
            Assert.Equal(201, GameMain.mainPlayer.navigation.indicatorAstroId);
            Assert.Same(Planet(1, 0), Starmap.viewPlanet);

            // From a single-item finder, the mode button goes to all items and offers a back link;
            // pressing it again returns to the planet summary.
            Click("FinderModeBtn");
            Assert.Contains("Finder: All Items\n", Text);
            Assert.Contains("← Back", Text);

            Click("FinderModeBtn");
            Assert.StartsWith("▼\nVega I\n", Text);
        }

        [Fact]
        public void SummaryRowClick_OpensFinderOnItem_AllRestoresEarlierFilter()
        {
            // Raw resources start unchecked, so the return from the single-item finder can be
            // checked for restoring that filter.
            Config.SetCategoryFilter(EItemCategoryFilter.All & ~EItemCategoryFilter.RawResources, EItemCategoryFilter.RawResources);
            OpenOnPlanet(0, 0);

            // A summary row opens the finder on that item alone, across all planets, with a link
            // back to all items.
            Click(Row("Iron Ingot"));
            Assert.Contains("Finder: Iron Ingot\n", Text);
            Assert.Contains("← All", Text);
            Assert.Contains("▸ Vega I | 4.0k / 10k", Text);
            Assert.Contains("▸ Rigel I | 1.5k / 10k", Text);

            Click("FinderModeBtn");
            // Returning keeps raw resources hidden and Materials shown, so the finder lists five
            // items.
            Assert.False(Config.IsItemVisible(1001, EItemCategoryFilter.RawResources));
            Assert.True(Config.IsItemVisible(1101, EItemCategoryFilter.Materials));
            Assert.Contains("Finder: 5 Items", Text);
        }

        [Fact]
        public void OptionsMenu_TransitBarRefreshRateResetLayoutCollectorsAndHover()
        {
            OpenOnPlanet(0, 0);
            Click("GeneralOptionsBtn");
            Assert.Contains("Options ▴", Text);
            // Hiding the option only deactivates the bar inside the row; the row stays.
            GameObject transitBar = Find(Find("ItemRow_3").transform, "TransitBar");
            Assert.True(transitBar.activeSelf);
            Click("OptToggle_Show +In-Transit Bar (Hatched)");
            Assert.False(transitBar.activeSelf);

            // While paused, a stock change is not shown even after 300 ms and an update. Choosing
            // Fast refreshes at once and is saved.
            Click("BtnRefreshPaused");
            Assert.Contains("Planet • 2 ILS • ⏸ Paused\n", Text);
            Station(0, 0, 1).storage[0].count = 9000;
            Thread.Sleep(300);
            Starmap._OnUpdate();
            Assert.Contains("Iron Ingot | 4.0k / 10k", Text);
            Click("BtnRefreshFast");
            Assert.Contains("Iron Ingot | 9.0k / 10k", Text);
            Assert.Equal(ERefreshRate.Fast, Config.RefreshRate.Value);

            Config.SaveCustomPanelPosition(200f, -300f);
            Config.PanelWidth.Value = 400f;
            // Reset clears the custom position and also resets the width, from 400 back to 310, at
            // the default spot (82, -470).
            Click("BtnResetPos");
            Assert.False(Config.UseCustomPosition.Value);
            Assert.Equal(new Vector2(82f, -470f), ((RectTransform)Panel.transform).anchoredPosition);
            Assert.Equal(310f, ((RectTransform)Panel.transform).sizeDelta.x);

            ShowStar(0);
            // Without collectors, the planet served only by its OC drops out (1/2 planets), and so
            // does its Hydrogen.
            Click("OptToggle_Include Orbital Collectors (OC)");
            Assert.Contains("Interstellar • 1/2 Planets • 2 ILS\n", Text);
            Assert.DoesNotContain("Hydrogen", Text);

            // With no detail window active, hovering a planet shows that planet; turning hover off
            // hides the panel.
            Ui.starDetail.active = false;
            Starmap.mouseHoverPlanet = new UIStarmapPlanet { planet = Planet(1, 0) };
            Starmap._OnUpdate();
            Assert.Contains("Rigel I\n", Text);
            Click("OptToggle_Show Panel on Starmap Hover");
            Assert.False(Panel.gameObject.activeSelf);
        }

        [Fact]
        public void DragMovesAndSaves_GripResizesSavesAndCollapsesWhenSmall()
        {
            OpenOnPlanet(0, 0);
            var drag = Find("Header").GetComponent<PanelDragHandler>();
            drag.OnBeginDrag(new PointerEventData());
            // The delta (30, -20) moves the default (82, -470) to the saved (112, -490).
            drag.OnDrag(new PointerEventData { delta = new Vector2(30f, -20f) });
            drag.OnEndDrag(new PointerEventData());
            Assert.Contains("CustomPanelPosX = 112\n", ConfigFileText);
            Assert.Contains("CustomPanelPosY = -490\n", ConfigFileText);
            Assert.Contains("UseCustomPosition = true\n", ConfigFileText);

            var grip = Find("ResizeGrip").GetComponent<PanelResizeHandler>();
            // The pointer starts at the bottom-right corner of the moved panel.
            var start = new Vector2(112f + 300f, -490f - 200f);
            grip.OnBeginDrag(new PointerEventData { position = start });
            // Dragging right by 100 widens the panel from 310 to 410, and dragging down by 60
            // raises the saved max height to 520.
            grip.OnDrag(new PointerEventData { position = start + new Vector2(100f, -60f) });
            grip.OnEndDrag(new PointerEventData());
            Assert.Contains("PanelWidth = 410\n", ConfigFileText);
            Assert.Contains("PanelMaxHeight = 520\n", ConfigFileText);

            grip.OnBeginDrag(new PointerEventData { position = start });
            // Pulling 560 up makes the panel too small, so it collapses. The grip stays visible
            // until the drag ends.
            grip.OnDrag(new PointerEventData { position = start + new Vector2(0f, 560f) });
            Starmap._OnUpdate();
            Assert.Equal("▶\nStellogistics\n◢\n", Text);
            grip.OnEndDrag(new PointerEventData());
            Starmap._OnUpdate();
            Assert.Equal("▶\nStellogistics\n", Text);
        }

        [Fact]
        public void PointerOverPanel_ZeroesZoom_SetsScrollView_KeepsCamera()
        {
            OpenOnPlanet(0, 0);
            var camera = new GameObject("StarmapCamera").AddComponent<StarmapCamera>();
            var hover = Panel.GetComponent<PointerHoverTracker>();
            // The wheel is held at 2 throughout, so only the hover state decides whether the
            // camera zooms.
            VFInput.mouseWheel = 2f;

            // Entering marks a scroll view and zeroes zoom input, so the camera keeps distance 100
            // and field of view 60.
            hover.OnPointerEnter(new PointerEventData());
            VFInput.UpdateGameStates();
            Assert.True(VFInput.inScrollView);
            Assert.Equal(0f, VFInput._cameraZoomIn);
            camera.CameraControl();
            Assert.Equal(100.0, camera.distWanted);
            Assert.Equal(60f, camera.fovWanted);

            // After the pointer leaves, the same wheel value zooms the camera in again.
            hover.OnPointerExit(new PointerEventData());
            VFInput.UpdateGameStates();
            Assert.False(VFInput.inScrollView);
            camera.CameraControl();
            Assert.True(camera.distWanted < 100.0);
        }

        [Fact]
        public void DetailWindowSetsRefreshAtOnce_EvenWhenPaused()
        {
            // Pausing stops updates from showing changes, but giving the detail window a planet,
            // even the same one, or a star refreshes at once.
            Config.RefreshRate.Value = ERefreshRate.Paused;
            OpenOnPlanet(0, 0);
            Station(0, 0, 1).storage[0].count = 9000;
            Starmap._OnUpdate();
            Assert.Contains("Iron Ingot | 4.0k / 10k", Text);

            Ui.planetDetail.planet = Planet(0, 0);
            Starmap._OnUpdate();
            Assert.Contains("Iron Ingot | 9.0k / 10k", Text);

            Station(0, 0, 1).storage[0].count = 1000;
            Ui.starDetail.star = Star(0);
            Starmap._OnUpdate();
            Assert.Contains("Iron Ingot | 1.0k / 10k", Text);
        }

        [Fact]
        public void SettingsFiltersIgnoredPlanetsAndLayout_SurviveRestart()
        {
            // Sort, a category, an ignored planet and the position are all changed, then the
            // plug-in is reloaded and each must come back.
            OpenOnPlanet(0, 0);
            Click("SortModeBtn");
            Click("OptionsBtn");
            Click("Toggle_RawResources");
            Click("OptToggle_Ignore Target in Finder");
            Config.SaveCustomPanelPosition(200f, -300f);

            UnityEngine.Object.Destroy(PluginGo);
            PluginGo = Host.LoadPlugin();
            Starmap._OnOpen();

            Assert.Equal(ESortOrder.ItemId, Config.SortOrder.Value);
            Assert.False(Config.IsItemVisible(1001, EItemCategoryFilter.RawResources));
            Assert.True(Config.IsAstroIgnored(1234, 101));
            Assert.Equal(new Vector2(200f, -300f), ((RectTransform)Panel.transform).anchoredPosition);
            Assert.Contains("Sort: ID\n", Text);
            Assert.DoesNotContain("Iron Ore", Text);

            // The unchecked category's items shown again one by one in the picker stay shown.
            Click("OptionsBtn");
            Click("BtnCustom");
            Click("ItemCell_1001");
            Click("ItemCell_1120");
            // A second reload checks that the items shown again one by one are read back from
            // config.
            UnityEngine.Object.Destroy(PluginGo);
            PluginGo = Host.LoadPlugin();
            Starmap._OnOpen();
            Assert.Contains("Iron Ore | 0 / 5.0k", Text);
        }

        [Fact]
        public void TitlesAndSubtitles_FollowTheGameLanguage()
        {
            // The LCID is set before opening, so the first build already uses French.
            Localization.CurrentLanguageLCID = 1036;
            OpenOnPlanet(0, 0);
            ShowStar(0);
            Assert.StartsWith("▼\nSystème Vega\n", Text);
            Assert.Contains("Interstellaire • 2/2 Planètes • 2 ILS +1 OC", Text);

            // Planet names stay as they are; only the subtitle is translated.
            Localization.CurrentLanguageLCID = 1041;
            Ui.starDetail.active = false;
            Ui.planetDetail.active = true;
            Ui.planetDetail.planet = Planet(1, 0);
            Starmap._OnUpdate();
            Assert.Contains("Rigel I\n", Text);
            Assert.Contains("惑星 • 1 ILS", Text);
        }
    }
}
