/*
 * Builds and drives a Unity UI panel over the starmap that lists interplanetary logistics slots
 * for the selected planet or star, or, in Finder mode, the planets that export or import chosen
 * items across the galaxy. Initialize picks a font and builds the whole widget tree once: panel,
 * filter drop-down, Options drop-down and item/planet picker. After that, each OnStarmapUpdate
 * call resolves a target and shows or hides the panel. When a refresh is forced or the rate timer
 * expires, it asks LogisticsAggregator for a summary and draws it through pooled row widgets.
 * Button, menu and resize handlers change StellogisticsConfig or local mode flags and then set
 * _forceRefresh, so the next update redraws. The renderers and the resize callbacks share layout
 * state through _activeContentHeight, the collapse flags and the configured width and height.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Stellogistics
{
    /// <summary>
    /// Keeps all view state in private fields and owns every widget it creates under its own
    /// GameObject. After Initialize the only widgets still created are pooled item rows and planet
    /// filter rows, which grow on demand and are only ever deactivated.
    /// </summary>
    public class UIStarmapLogisticsPanel : MonoBehaviour
    {
        /// <summary>
        /// Source of both layout settings (width, height, position, refresh rate) and the item and
        /// planet filter state. Every toggle in the panel writes here, and the renderers and menu
        /// refresh methods read it back on the next pass.
        /// </summary>
        private StellogisticsConfig _config;
        private UIGame _uiGame;
        /// <summary>
        /// Font for every Text made by CreateText. It must be set before any Build method runs, and
        /// Initialize ensures that order.
        /// </summary>
        private Font _gameFont;

        // Layout Elements
        private RectTransform _panelRect;
        /// <summary>
        /// Header rectangle whose height ApplyHeaderLayout switches between 76, 100 and the 36-high
        /// collapsed tab.
        /// </summary>
        private RectTransform _headerRect;
        private Image _panelBg;
        /// <summary>
        /// Hover trackers for the panel and its three pop-ups. IsPointerOverUI counts a pop-up's
        /// tracker only while that pop-up's open flag is set.
        /// </summary>
        private PointerHoverTracker _panelHoverTracker;
        private PointerHoverTracker _optionsHoverTracker;
        private PointerHoverTracker _generalOptionsHoverTracker;
        private PointerHoverTracker _customPickerHoverTracker;
        /// <summary>
        /// Cached by GetOrCreateHatchedTransitSprite, so every row's transit bar uses the same
        /// texture.
        /// </summary>
        private Sprite _hatchedTransitSprite;

        private Button _panelCollapseBtn;
        private Text _panelCollapseBtnText;
        /// <summary>
        /// _panelCollapsed shrinks the panel to a CollapsedTabWidth by CollapsedTabHeight tab. The
        /// two section flags hide only the rows under the Exports and Imports headers; the headers
        /// stay visible.
        /// </summary>
        private bool _panelCollapsed;
        private bool _exportsCollapsed;
        private bool _importsCollapsed;

        private Text _titleText;
        private Text _subtitleText;
        private Text _fleetInfoText;
        private Button _filterModeBtn;
        private Text _filterModeBtnText;
        private Button _finderModeBtn;
        private Text _finderModeBtnText;
        private Button _sortModeBtn;
        private Text _sortModeBtnText;
        private Button _optionsBtn;
        private Text _optionsBtnText;

        // Expanded Options Menu
        private GameObject _optionsMenuGo;
        private RectTransform _optionsMenuRect;
        /// <summary>
        /// True while the filter drop-down is shown. RefreshOptionsMenuState returns early when
        /// this is false, so opening the menu must call it, which OnOptionsButtonClicked does.
        /// </summary>
        private bool _optionsMenuOpen;
        private Text _optionsTargetLabel;
        private Text _excludeRowLabelText;
        private Text _excludeThresholdBtnText;
        /// <summary>
        /// One entry per category row plus the Exclude row, in creation order.
        /// RefreshOptionsMenuState redraws all of them from the current category mask.
        /// </summary>
        private readonly List<FilterToggleRow> _filterToggles = new List<FilterToggleRow>();
        /// <summary>
        /// Kept apart from _generalOptionToggles because its label also carries the target scope
        /// and the ignored count. RefreshOptionsMenuState redraws it, not the Options menu refresh.
        /// </summary>
        private GeneralToggleRow _ignoreTargetToggleRow;

        // General Options Context Menu (Options Dropdown)
        private Button _generalOptionsBtn;
        private Text _generalOptionsBtnText;
        private GameObject _generalOptionsMenuGo;
        private RectTransform _generalOptionsMenuRect;
        /// <summary>
        /// Same open-flag rule as _optionsMenuOpen. OnOptionsButtonClicked and
        /// OnGeneralOptionsButtonClicked close each other's menu, so at most one drop-down is open
        /// after either runs.
        /// </summary>
        private bool _generalOptionsMenuOpen;

        /// <summary>
        /// Holds the three display toggles in creation order. RefreshGeneralOptionsMenuState reads
        /// each Getter to draw its check mark.
        /// </summary>
        private readonly List<GeneralToggleRow> _generalOptionToggles = new List<GeneralToggleRow>();

        /// <summary>
        /// Backgrounds and labels of the four refresh-rate segments. RefreshGeneralOptionsMenuState
        /// colors the one matching RefreshRate as active.
        /// </summary>
        private Image _refreshFastBtnBg;
        private Image _refreshMedBtnBg;
        private Image _refreshSlowBtnBg;
        private Image _refreshPausedBtnBg;
        private Text _refreshFastBtnTxt;
        private Text _refreshMedBtnTxt;
        private Text _refreshSlowBtnTxt;
        private Text _refreshPausedBtnTxt;

        // Precise Custom Item Picker Popup Panel
        private GameObject _customPickerGo;
        private RectTransform _customPickerRect;
        private GameObject _customPickerGridGo;
        private GameObject _customPickerPlanetsScrollGo;
        private RectTransform _customPickerPlanetsContentRect;
        private GameObject _customPickerPlanetsEmptyGo;
        private Text _customPickerTitleText;
        private Text _customPickerHoveredLabel;
        private Image _customTabItemsBg;
        private Image _customTabBuildingsBg;
        private Image _customTabPlanetsBg;
        private Text _customTabPlanetsText;
        private Button _pickerCheckAllBtn;
        private Button _pickerUncheckAllBtn;
        private Button _pickerShowAllPlanetsBtn;
        private bool _customPickerOpen;
        private int _customPickerActiveTab = 1; // 1: Items, 2: Buildings, 3: Planets
        /// <summary>
        /// One entry per item that got a grid cell. RefreshCustomPickerCells shows only the cells
        /// whose tab is active and whose ID appears in _storedItemsSet.
        /// </summary>
        private readonly List<CustomPickerCell> _customPickerCells = new List<CustomPickerCell>();
        
        /// <summary>
        /// Planet rows are pooled like item rows: created on first need, deactivated when unused,
        /// never destroyed.
        /// </summary>
        private readonly List<PlanetFilterRowView> _planetFilterRowPool = new List<PlanetFilterRowView>();
        /// <summary>
        /// Reused buffer that LogisticsAggregator.CollectLogisticsPlanetsAndStars fills on each
        /// Planets-tab refresh.
        /// </summary>
        private readonly List<PlanetLogisticsFilterEntry> _planetFilterEntries = new List<PlanetLogisticsFilterEntry>();

        /// <summary>
        /// Starmap from the latest OnStarmapUpdate call. SelectAndNavigateToPlanet uses it to find
        /// the UI element to focus.
        /// </summary>
        private UIStarmap _currentStarmap;
        /// <summary>
        /// Reused buffer of item IDs filled by LogisticsAggregator.CollectStoredItemIds. A picker
        /// cell is shown only when its ID is in this set.
        /// </summary>
        private readonly HashSet<int> _storedItemsSet = new HashSet<int>();
        /// <summary>
        /// Filter saved just before a row click narrows the view to one item;
        /// _hasSavedFinderSnapshot marks it valid, and ReturnToFinderOverview restores it. Bulk
        /// check or uncheck, single cell toggles and any Finder render whose checked count is not
        /// one all drop the flag, so an out-of-date snapshot is not restored.
        /// </summary>
        private FilterSnapshot _savedFinderHiddenSnapshot;
        private bool _hasSavedFinderSnapshot;
        /// <summary>
        /// Switches OnStarmapUpdate from per-target aggregation to the galaxy scan. It also keeps
        /// the panel visible when nothing is targeted.
        /// </summary>
        private bool _finderModeActive;
        /// <summary>
        /// CheckedItemCount of the last Finder render. When it is one, the Finder button returns to
        /// the overview instead of leaving Finder mode.
        /// </summary>
        private int _lastFinderCheckedCount;
        /// <summary>
        /// Galaxy seed recorded when the target last changed outside Finder mode. It is passed with
        /// astro IDs to every ignore-list call, so ignores are kept per galaxy. It stays 0 until
        /// such a change, or when no galaxy exists.
        /// </summary>
        private int _lastGalaxySeed;
        /// <summary>
        /// Last non-empty target pair, with at most one of the two set. ResolveTarget falls back to
        /// it while the pointer is over the panel. A star with no planet selects the star-system
        /// scope for the header layout and the Ignore Target label.
        /// </summary>
        private PlanetData _lastResolvedPlanet;
        private StarData _lastResolvedStar;

        /// <summary>
        /// Viewport and content of the list. Renderers and ApplyCurrentLayoutSizes size the
        /// viewport from the config height and the content from _activeContentHeight.
        /// </summary>
        private RectTransform _scrollViewportRect;
        private RectTransform _scrollContentRect;
        private ScrollRect _scrollRect;
        private GameObject _scrollbarGo;
        private Scrollbar _verticalScrollbar;

        private GameObject _resizeGripGo;
        /// <summary>
        /// True during a resize drag. The collapsed branches of both renderers keep the grip active
        /// only while this is set, so a drag that collapsed the panel can be dragged open again.
        /// </summary>
        private bool _isResizing;

        private GameObject _emptyStateGo;
        private Text _emptyStateText;

        private GameObject _exportsHeaderGo;
        private RectTransform _exportsHeaderRect;
        private Text _exportsHeaderText;
        private Text _exportsAlertText;

        private GameObject _importsHeaderGo;
        private RectTransform _importsHeaderRect;
        private Text _importsHeaderText;
        private Text _importsAlertText;

        // Dynamic Row Pool
        private readonly List<ItemRowView> _rowPool = new List<ItemRowView>();
        /// <summary>
        /// -1 means no target, and the Ignore Target row treats any value of 0 or less as none. A
        /// change of this ID outside Finder mode forces a refresh and scrolls the list to the top.
        /// </summary>
        private int _lastTargetAstroId = -1;
        private string _lastTargetDisplayName = "";
        /// <summary>
        /// Time.unscaledTime at which the next timed refresh is due. SetRefreshRate sets it to 0 so
        /// the next update is due at once.
        /// </summary>
        private float _nextRefreshTime;
        /// <summary>
        /// Starts true so the first OnStarmapUpdate renders. Handlers set it, and the update loop
        /// clears it just before rendering.
        /// </summary>
        private bool _forceRefresh = true;

        private const float HeaderHeight = 76f;
        private const float StackedHeaderHeight = 100f; // Taller header when buttons wrap into two rows
        /// <summary>
        /// Panel widths below these thresholds make ApplyHeaderLayout stack the buttons into two
        /// rows. The larger value applies when the mode button (_filterModeBtn) is shown as a fifth
        /// button.
        /// </summary>
        private const float StackedWidthPlanet = 305f;
        private const float StackedWidthFiveBtns = 355f;
        /// <summary>
        /// Size of the tab the panel shrinks to when collapsed, both from the collapse button and
        /// from dragging the grip up.
        /// </summary>
        private const float CollapsedTabWidth = 148f;
        private const float CollapsedTabHeight = 36f;
        /// <summary>
        /// Drawn height of section headers and planet filter rows, and the step between menu rows.
        /// The renderers advance 28 per section header, which leaves a 2-unit gap under each
        /// header.
        /// </summary>
        private const float SectionHeaderHeight = 26f;
        /// <summary>
        /// RowHeight plus RowSpacing gives a 40-unit row pitch. The picker grid reuses RowHeight as
        /// its 38-unit cell size and RowHeight + 2 as its pitch.
        /// </summary>
        private const float RowHeight = 38f;
        private const float RowSpacing = 2f;
        /// <summary>
        /// Floor for the viewport and content heights, and the content height used when only the
        /// empty-state message is shown.
        /// </summary>
        private const float MinScrollHeight = 56f;
        private const float ScrollbarWidth = 7f;
        /// <summary>
        /// Content height computed by the last render. The resize callbacks reuse it through
        /// ApplyCurrentLayoutSizes to size the viewport without rebuilding rows.
        /// </summary>
        private float _activeContentHeight = 160f;

        // Colors
        private static readonly Color PanelBgColor = new Color(0.055f, 0.085f, 0.13f, 0.94f);
        private static readonly Color HeaderBgColor = new Color(0.09f, 0.145f, 0.22f, 0.98f);
        private static readonly Color SectionHeaderBgColor = new Color(0.12f, 0.19f, 0.28f, 0.95f);
        private static readonly Color SectionHeaderHoverColor = new Color(0.17f, 0.27f, 0.39f, 0.98f);
        private static readonly Color RowEvenBgColor = new Color(0.08f, 0.12f, 0.18f, 0.78f);
        private static readonly Color RowOddBgColor = new Color(0.065f, 0.1f, 0.15f, 0.78f);
        
        /// <summary>
        /// Each health status has three colors: a solid one for the stripe and text, a faint fill
        /// behind the stock bar, and a semi-transparent tint for the hatched transit bar. BindRow
        /// and BindPlanetLocationRow pick one set per row from GetHealthStatus.
        /// </summary>
        private static readonly Color CriticalColor = new Color(1f, 0.34f, 0.34f, 1f);
        private static readonly Color CriticalFillColor = new Color(0.85f, 0.18f, 0.18f, 0.24f);
        private static readonly Color CriticalTransitColor = new Color(1f, 0.42f, 0.42f, 0.38f);

        private static readonly Color WarningColor = new Color(1f, 0.7f, 0.24f, 1f);
        private static readonly Color WarningFillColor = new Color(0.85f, 0.52f, 0.12f, 0.22f);
        private static readonly Color WarningTransitColor = new Color(1f, 0.72f, 0.28f, 0.36f);

        private static readonly Color HealthyColor = new Color(0.3f, 0.9f, 0.58f, 1f);
        private static readonly Color HealthyFillColor = new Color(0.18f, 0.68f, 0.42f, 0.18f);
        private static readonly Color HealthyTransitColor = new Color(0.32f, 0.92f, 0.62f, 0.34f);

        /// <summary>
        /// Must run before any other member is used. It stores the game UI and config, chooses a
        /// font, and builds the panel before the three pop-ups. The pop-ups are parented to
        /// _panelRect, and every label comes from CreateText, which needs _gameFont.
        /// </summary>
        public void Initialize(UIGame uiGame, StellogisticsConfig config)
        {
            _uiGame = uiGame;
            _config = config;

            // Borrows the font of an existing game text so the labels match the game UI. The
            // planet detail type text is tried first, then the starmap cursor text, then Unity's
            // built-in Arial.
            if (_uiGame.planetDetail != null && _uiGame.planetDetail.typeText != null)
            {
                _gameFont = _uiGame.planetDetail.typeText.font;
            }
            else if (_uiGame.starmap != null && _uiGame.starmap.cursorViewText != null)
            {
                _gameFont = _uiGame.starmap.cursorViewText.font;
            }

            if (_gameFont == null)
            {
                _gameFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }

            // Order matters: BuildUI creates _panelRect and the header buttons that the later
            // builders and their callbacks use, and the picker's planets tab is built inside
            // BuildCustomItemPicker.
            BuildUI();
            BuildOptionsMenu();
            BuildGeneralOptionsMenu();
            BuildCustomItemPicker();
        }

        // Lazily generates and returns the 16x16 pointillism mask sprite for hatching
        private Sprite GetOrCreateHatchedTransitSprite()
        {
            // Created once and shared by every row's transit bar.
            if (_hatchedTransitSprite != null) return _hatchedTransitSprite;
            var tex = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            // Repeat wrapping, together with Image.Type.Tiled in CreateRowWidget, lets the 16x16
            // pattern tile along a bar of any width.
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.filterMode = FilterMode.Bilinear;
            var pixels = new Color[256];
            for (int x = 0; x < 16; x++)
            {
                for (int y = 0; y < 16; y++)
                {
                    // Alpha depends only on (x + y) mod 8, so along each diagonal four pixels are
                    // opaque and four are faint, which draws stripes. For example, x=1 and y=2
                    // give 3, opaque; x=3 and y=2 give 5, faint at 0.22. Because the rule is
                    // symmetric in x and y, the x*16+y index order gives the same image as
                    // row-major order.
                    float alpha = ((x + y) & 7) < 4 ? 1.0f : 0.22f;
                    pixels[x * 16 + y] = new Color(1f, 1f, 1f, alpha);
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            _hatchedTransitSprite = Sprite.Create(tex, new Rect(0f, 0f, 16f, 16f), new Vector2(0.5f, 0.5f), 100f);
            return _hatchedTransitSprite;
        }

        /// <summary>
        /// True when the pointer is over the panel itself or over a pop-up that is currently open;
        /// an inactive panel never counts. OnStarmapUpdate and ResolveTarget both call it.
        /// </summary>
        public bool IsPointerOverUI()
        {
            if (!gameObject.activeInHierarchy) return false;
            if (_panelHoverTracker != null && _panelHoverTracker.IsHovered) return true;
            if (_optionsMenuOpen && _optionsHoverTracker != null && _optionsHoverTracker.IsHovered) return true;
            if (_generalOptionsMenuOpen && _generalOptionsHoverTracker != null && _generalOptionsHoverTracker.IsHovered) return true;
            if (_customPickerOpen && _customPickerHoverTracker != null && _customPickerHoverTracker.IsHovered) return true;
            return false;
        }

        /// <summary>
        /// Creates the root background, the draggable header with five buttons, title and two info
        /// lines, the masked scroll view with its content, the empty-state message, both section
        /// headers and the resize grip. Item rows are not made here; GetOrCreateRow adds them to
        /// _scrollContentRect while rendering.
        /// </summary>
        private void BuildUI()
        {
            _panelRect = gameObject.GetComponent<RectTransform>();
            if (_panelRect == null)
                _panelRect = gameObject.AddComponent<RectTransform>();

            // Top-left anchor and pivot make anchoredPosition the offset of the panel's top-left
            // corner from the parent's top-left. Drag saving, UpdatePanelPosition and
            // PositionCustomPickerBesidePanel all work in these coordinates. The height of 240 is
            // only a starting value that the first render replaces.
            _panelRect.anchorMin = new Vector2(0f, 1f);
            _panelRect.anchorMax = new Vector2(0f, 1f);
            _panelRect.pivot = new Vector2(0f, 1f);
            _panelRect.sizeDelta = new Vector2(_config.PanelWidth.Value, 240f);
            
            // Default position (82, -470) or restore saved custom drag pos
            if (_config.UseCustomPosition.Value)
            {
                _panelRect.anchoredPosition = new Vector2(_config.CustomPanelPosX.Value, _config.CustomPanelPosY.Value);
            }
            else
            {
                _panelRect.anchoredPosition = new Vector2(StellogisticsConfig.DefaultPosX, StellogisticsConfig.DefaultPosY);
            }

            // The root image receives raycasts, so the panel's hover tracker sees the pointer
            // anywhere over the panel, including gaps between children.
            _panelBg = gameObject.AddComponent<Image>();
            _panelBg.color = PanelBgColor;
            _panelBg.raycastTarget = true;

            // Add Hover Tracker for interaction safety
            _panelHoverTracker = gameObject.AddComponent<PointerHoverTracker>();

            // Outline border for sci-fi glow match
            Outline outline = gameObject.AddComponent<Outline>();
            outline.effectColor = new Color(0.25f, 0.55f, 0.8f, 0.45f);
            outline.effectDistance = new Vector2(1, -1);

            // ── Header Bar ─────────────────────────────────────────────────
            GameObject headerGo = new GameObject("Header",
                typeof(RectTransform),
                typeof(Image),
                typeof(PanelDragHandler));
            
            headerGo.transform.SetParent(_panelRect, false);
            _headerRect = headerGo.GetComponent<RectTransform>();
            _headerRect.anchorMin = new Vector2(0f, 1f);
            _headerRect.anchorMax = new Vector2(1f, 1f);
            _headerRect.pivot = new Vector2(0.5f, 1f);
            _headerRect.anchoredPosition = Vector2.zero;
            _headerRect.sizeDelta = new Vector2(0f, HeaderHeight);

            var headerBg = headerGo.GetComponent<Image>();
            headerBg.color = HeaderBgColor;
            headerBg.raycastTarget = true;

            var dragHandler = headerGo.GetComponent<PanelDragHandler>();
            dragHandler.TargetRect = _panelRect;
            // Marking the position as custom when the drag starts stops UpdatePanelPosition from
            // snapping the panel back to the default on each update.
            dragHandler.OnDragStarted = () => {
                _config.UseCustomPosition.Value = true;
            };
            dragHandler.OnDragFinished = (finalPos) => {
                _config.SaveCustomPanelPosition(finalPos.x, finalPos.y);
                // The picker is a child of the panel and moves with it. Re-placing it after the
                // drop lets it switch sides if the panel now sits too near the right edge.
                if (_customPickerOpen) PositionCustomPickerBesidePanel();
            };

            // Collapse Button (Far left, ▼ / ▶)
            _panelCollapseBtn = CreateHeaderButton("CollapsePanelBtn", _headerRect,
                new Vector2(8f, -8f), new Vector2(22f, 20f), false, out _panelCollapseBtnText);
            // The collapse glyph is ▼ while expanded and ▶ while collapsed. Every path in this
            // class that changes _panelCollapsed updates the glyph with it.
            _panelCollapseBtnText.text = "▼";
            _panelCollapseBtn.onClick.AddListener(OnTogglePanelCollapseClicked);

            // Title
            _titleText = CreateText("TitleText", _headerRect, 13, FontStyle.Bold, TextAnchor.MiddleLeft,
                new Color(0.94f, 0.97f, 1.0f, 1f));
            _titleText.rectTransform.anchorMin = new Vector2(0f, 1f);
            _titleText.rectTransform.anchorMax = new Vector2(1f, 1f);
            _titleText.rectTransform.pivot = new Vector2(0f, 1f);
            // The title starts at x 36, right of the collapse button. With a sizeDelta of -314 its
            // right edge sits 278 units from the panel's right edge, 6 units short of the mode
            // button, which spans 222 to 272 from the right.
            _titleText.rectTransform.anchoredPosition = new Vector2(CollapsedTabHeight, -8f);
            _titleText.rectTransform.sizeDelta = new Vector2(-314f, 20f);
            _titleText.horizontalOverflow = HorizontalWrapMode.Wrap;
            _titleText.verticalOverflow = VerticalWrapMode.Truncate;
            // Best fit lets long target names shrink from 13 down to 10 before the truncating
            // overflow cuts them.
            _titleText.resizeTextForBestFit = true;
            _titleText.resizeTextMinSize = 10;
            _titleText.resizeTextMaxSize = 13;

            // Fixed Button Slot Positions (Right-Anchored, never squished)
            _filterModeBtn = CreateHeaderButton("FilterModeBtn", _headerRect, new Vector2(-222f, -8f), new Vector2(50f, 20f), true, out _filterModeBtnText);
            _filterModeBtn.onClick.AddListener(OnFilterModeButtonClicked);

            _finderModeBtn = CreateHeaderButton("FinderModeBtn", _headerRect, new Vector2(-172f, -8f), new Vector2(46f, 20f), true, out _finderModeBtnText);
            _finderModeBtnText.text = "Finder";
            _finderModeBtn.onClick.AddListener(OnFinderModeButtonClicked);

            _sortModeBtn = CreateHeaderButton("SortModeBtn", _headerRect, new Vector2(-112f, -8f), new Vector2(56f, 20f), true, out _sortModeBtnText);
            _sortModeBtn.onClick.AddListener(OnSortModeButtonClicked);

            _optionsBtn = CreateHeaderButton("OptionsBtn", _headerRect, new Vector2(-62f, -8f), new Vector2(46f, 20f), true, out _optionsBtnText);
            _optionsBtnText.text = "Filter ▾";
            _optionsBtn.onClick.AddListener(OnOptionsButtonClicked);

            _generalOptionsBtn = CreateHeaderButton("GeneralOptionsBtn", _headerRect, new Vector2(-6f, -8f), new Vector2(52f, 20f), true, out _generalOptionsBtnText);
            _generalOptionsBtnText.text = "Options ▾";
            _generalOptionsBtn.onClick.AddListener(OnGeneralOptionsButtonClicked);

            // Subtitle
            _subtitleText = CreateText("SubtitleText", _headerRect, 11, FontStyle.Normal, TextAnchor.MiddleLeft,
                new Color(0.68f, 0.82f, 0.94f, 1f));
            _subtitleText.rectTransform.anchorMin = new Vector2(0f, 1f);
            _subtitleText.rectTransform.anchorMax = new Vector2(1f, 1f);
            _subtitleText.rectTransform.pivot = new Vector2(0f, 1f);
            _subtitleText.rectTransform.anchoredPosition = new Vector2(10f, -33f);
            _subtitleText.rectTransform.sizeDelta = new Vector2(-20f, 18f);

            // Fleet info
            _fleetInfoText = CreateText("FleetInfoText", _headerRect, 11, FontStyle.Normal, TextAnchor.MiddleLeft,
                new Color(0.56f, 0.72f, 0.85f, 0.95f));
            _fleetInfoText.rectTransform.anchorMin = new Vector2(0f, 1f);
            _fleetInfoText.rectTransform.anchorMax = new Vector2(1f, 1f);
            _fleetInfoText.rectTransform.pivot = new Vector2(0f, 1f);
            _fleetInfoText.rectTransform.anchoredPosition = new Vector2(10f, -52f);
            _fleetInfoText.rectTransform.sizeDelta = new Vector2(-20f, 18f);

            // ── Scrollable Content View ────────────────────────────────────
            GameObject scrollViewGo = new GameObject("ScrollView",
                typeof(RectTransform),
                typeof(ScrollRect),
                typeof(Image),
                typeof(Mask));
            
            scrollViewGo.transform.SetParent(_panelRect, false);
            _scrollViewportRect = scrollViewGo.GetComponent<RectTransform>();
            _scrollViewportRect.anchorMin = new Vector2(0f, 1f);
            _scrollViewportRect.anchorMax = new Vector2(1f, 1f);
            _scrollViewportRect.pivot = new Vector2(0.5f, 1f);
            // The viewport starts right under the header. ApplyHeaderLayout moves it down to 100
            // when the header stacks.
            _scrollViewportRect.anchoredPosition = new Vector2(0f, -HeaderHeight);
            _scrollViewportRect.sizeDelta = new Vector2(0f, 160f);

            var scrollBg = scrollViewGo.GetComponent<Image>();
            // Nearly transparent but a raycast target, so wheel and drag input over empty space in
            // the list still reaches the ScrollRect.
            scrollBg.color = new Color(0f, 0f, 0f, 0.01f);
            scrollBg.raycastTarget = true;

            // The mask clips rows to the viewport without drawing its own graphic.
            scrollViewGo.GetComponent<Mask>().showMaskGraphic = false;

            GameObject contentGo = new GameObject("Content",
                typeof(RectTransform));
            
            contentGo.transform.SetParent(_scrollViewportRect, false);
            _scrollContentRect = contentGo.GetComponent<RectTransform>();
            _scrollContentRect.anchorMin = new Vector2(0f, 1f);
            _scrollContentRect.anchorMax = new Vector2(1f, 1f);
            _scrollContentRect.pivot = new Vector2(0f, 1f);
            _scrollContentRect.anchoredPosition = Vector2.zero;
            // The content stretches to the viewport width. The renderers later set the width
            // offset to -8 to keep rows clear of the scrollbar.
            _scrollContentRect.sizeDelta = new Vector2(0f, 160f);

            BuildScrollbar();

            _scrollRect = scrollViewGo.GetComponent<ScrollRect>();
            _scrollRect.viewport = _scrollViewportRect;
            _scrollRect.content = _scrollContentRect;
            _scrollRect.horizontal = false;
            _scrollRect.vertical = true;
            _scrollRect.movementType = ScrollRect.MovementType.Clamped;
            _scrollRect.scrollSensitivity = 32f;
            // The scrollbar starts unattached. SetScrollbarActive attaches it only while it is
            // shown.
            _scrollRect.verticalScrollbar = null;

            // Empty State Message
            _emptyStateGo = new GameObject("EmptyState",
                typeof(RectTransform));
            
            _emptyStateGo.transform.SetParent(_scrollContentRect, false);
            RectTransform emptyRt = _emptyStateGo.GetComponent<RectTransform>();
            emptyRt.anchorMin = new Vector2(0f, 1f);
            emptyRt.anchorMax = new Vector2(1f, 1f);
            emptyRt.pivot = new Vector2(0.5f, 1f);
            emptyRt.anchoredPosition = new Vector2(0f, -8f);
            emptyRt.sizeDelta = new Vector2(-20f, 40f);

            _emptyStateText = CreateText("EmptyText", emptyRt, 12, FontStyle.Italic, TextAnchor.MiddleCenter,
                new Color(0.6f, 0.72f, 0.82f, 0.95f));
            _emptyStateText.rectTransform.anchorMin = Vector2.zero;
            _emptyStateText.rectTransform.anchorMax = Vector2.one;
            _emptyStateText.rectTransform.sizeDelta = Vector2.zero;
            _emptyStateText.text = "No active Interplanetary Logistics slots.";

            // Pre-build section headers
            CreateSectionHeader("ExportsHeader", OnToggleExportsCollapseClicked, out _exportsHeaderGo, out _exportsHeaderRect, out _exportsHeaderText, out _exportsAlertText);
            CreateSectionHeader("ImportsHeader", OnToggleImportsCollapseClicked, out _importsHeaderGo, out _importsHeaderRect, out _importsHeaderText, out _importsAlertText);

            BuildResizeGrip();
        }

        /// <summary>
        /// Builds a 7-wide bar on the viewport's right edge, 14 units shorter than the viewport,
        /// with a handle filling a sliding area inset by 1. It starts hidden and unattached;
        /// SetScrollbarActive wires it to the ScrollRect when content overflows.
        /// </summary>
        private void BuildScrollbar()
        {
            _scrollbarGo = new GameObject("VerticalScrollbar",
                typeof(RectTransform),
                typeof(Image),
                typeof(Scrollbar));
            
            _scrollbarGo.transform.SetParent(_scrollViewportRect, false);
            var sbRt = _scrollbarGo.GetComponent<RectTransform>();
            sbRt.anchorMin = new Vector2(1f, 0f);
            sbRt.anchorMax = new Vector2(1f, 1f);
            sbRt.pivot = new Vector2(1f, 1f);
            sbRt.anchoredPosition = Vector2.zero;
            sbRt.sizeDelta = new Vector2(ScrollbarWidth, -(ScrollbarWidth * 2f));

            var sbBg = _scrollbarGo.GetComponent<Image>();
            sbBg.color = new Color(0.03f, 0.05f, 0.09f, 0.96f);
            sbBg.raycastTarget = true;

            GameObject slidingArea = new GameObject("SlidingArea",
                typeof(RectTransform));
            
            slidingArea.transform.SetParent(sbRt, false);
            var slidingRt = slidingArea.GetComponent<RectTransform>();
            slidingRt.anchorMin = Vector2.zero;
            slidingRt.anchorMax = Vector2.one;
            slidingRt.offsetMin = new Vector2(1f, 1f);
            slidingRt.offsetMax = new Vector2(0f, -1f);

            GameObject handleGo = new GameObject("Handle",
                typeof(RectTransform),
                typeof(Image));
            
            handleGo.transform.SetParent(slidingRt, false);
            var handleRt = handleGo.GetComponent<RectTransform>();
            handleRt.anchorMin = Vector2.zero;
            handleRt.anchorMax = Vector2.one;
            handleRt.offsetMin = Vector2.zero;
            handleRt.offsetMax = Vector2.zero;

            var handleImg = handleGo.GetComponent<Image>();
            handleImg.color = new Color(0.28f, 0.54f, 0.78f, 0.90f);
            handleImg.raycastTarget = true;

            _verticalScrollbar = _scrollbarGo.GetComponent<Scrollbar>();
            // BottomToTop matches the ScrollRect's vertical normalized position, where 1 is the
            // top. The handle is therefore at the top when the renderers reset the list to 1.
            _verticalScrollbar.direction = Scrollbar.Direction.BottomToTop;
            _verticalScrollbar.handleRect = handleRt;
            _verticalScrollbar.targetGraphic = handleImg;

            var colors = _verticalScrollbar.colors;
            colors.normalColor = new Color(0.28f, 0.54f, 0.78f, 0.90f);
            colors.highlightedColor = new Color(0.40f, 0.70f, 0.95f, 1.0f);
            colors.pressedColor = new Color(0.20f, 0.42f, 0.64f, 1.0f);
            _verticalScrollbar.colors = colors;

            _scrollbarGo.SetActive(false);
        }

        /// <summary>
        /// Builds a 16x16 grip at the bottom-right with a nearly transparent hit area and a ◢
        /// label. PanelResizeHandler reports the new width and total height. The callbacks sort the
        /// height into bands: collapse to tab, compact, a band with no state change, and expanded.
        /// </summary>
        private void BuildResizeGrip()
        {
            _resizeGripGo = new GameObject("ResizeGrip",
                typeof(RectTransform),
                typeof(Image),
                typeof(PanelResizeHandler));
            
            _resizeGripGo.transform.SetParent(_panelRect, false);
            var gripRt = _resizeGripGo.GetComponent<RectTransform>();
            gripRt.anchorMin = new Vector2(1f, 0f);
            gripRt.anchorMax = new Vector2(1f, 0f);
            gripRt.pivot = new Vector2(1f, 0f);
            gripRt.anchoredPosition = Vector2.zero;
            gripRt.sizeDelta = new Vector2(16f, 16f);

            var gripImg = _resizeGripGo.GetComponent<Image>();
            gripImg.color = new Color(0f, 0f, 0f, 0.01f);
            gripImg.raycastTarget = true;

            Text gripLabel = CreateText("GripIcon", gripRt, 11, FontStyle.Bold, TextAnchor.LowerRight,
                new Color(0.55f, 0.82f, 1.0f, 0.85f));
            gripLabel.rectTransform.anchorMin = Vector2.zero;
            gripLabel.rectTransform.anchorMax = Vector2.one;
            gripLabel.rectTransform.offsetMin = new Vector2(0f, -3f);
            gripLabel.rectTransform.offsetMax = new Vector2(-1f, -3f);
            gripLabel.text = "◢";

            var resizeHandler = _resizeGripGo.GetComponent<PanelResizeHandler>();
            resizeHandler.TargetRect = _panelRect;
            resizeHandler.OnResizeStarted = () => {
                _isResizing = true;
            };
            resizeHandler.OnResizing = (newW, newTotalH) => {
                // All height below the standard 76-unit header counts as scroll height; for
                // example, a drag to total height 120 gives 44.
                float calculatedScrollH = newTotalH - HeaderHeight;

                // At 10 or less (total height up to 86) the panel becomes the collapsed tab and
                // every open pop-up closes, as with the collapse button. The tab layout is applied
                // at once instead of waiting for the render.
                if (calculatedScrollH <= 10f)
                {
                    // Collapsing into one-line header tab!
                    if (!_panelCollapsed)
                    {
                        _panelCollapsed = true;
                        _panelCollapseBtnText.text = "▶";
                        if (_optionsMenuOpen) { _optionsMenuOpen = false; _optionsMenuGo.SetActive(false); _optionsBtnText.text = "Filter ▾"; }
                        if (_generalOptionsMenuOpen && _generalOptionsMenuGo != null) { _generalOptionsMenuOpen = false; _generalOptionsMenuGo.SetActive(false); _generalOptionsBtnText.text = "Options ▾"; }
                        if (_customPickerOpen && _customPickerGo != null) { _customPickerOpen = false; _customPickerGo.SetActive(false); }
                        _forceRefresh = true;
                    }

                    // Snap header title, hide subtitles & clean up buttons to fit 148x36 gracefully
                    _titleText.text = "Stellogistics";
                    _titleText.alignment = TextAnchor.MiddleCenter;
                    _titleText.rectTransform.anchoredPosition = new Vector2(32f, -8f);
                    _titleText.rectTransform.sizeDelta = new Vector2(-38f, 20f);

                    _subtitleText.gameObject.SetActive(false);
                    _fleetInfoText.gameObject.SetActive(false);
                    _filterModeBtn.gameObject.SetActive(false);
                    _finderModeBtn.gameObject.SetActive(false);
                    _sortModeBtn.gameObject.SetActive(false);
                    _optionsBtn.gameObject.SetActive(false);
                    _generalOptionsBtn.gameObject.SetActive(false);
                    _scrollRect.gameObject.SetActive(false);
                    _headerRect.sizeDelta = new Vector2(0f, CollapsedTabHeight);
                    _panelRect.sizeDelta = new Vector2(CollapsedTabWidth, CollapsedTabHeight);
                    return;
                }

                // From above 10 up to 68 is compact mode. Un-collapsing needs at least 18, so
                // between 10 and 18 the panel keeps whatever collapse state it has, which stops it
                // flipping between tab and panel near the boundary. For example, 44 opens a
                // collapsed tab and folds both sections.
                if (calculatedScrollH <= 68f)
                {
                    // Compact mode: collapse both sections and only apply the new width.
                    if (calculatedScrollH >= 18f && _panelCollapsed)
                    {
                        _panelCollapsed = false;
                        _panelCollapseBtnText.text = "▼";
                        _forceRefresh = true;
                    }

                    if (!_panelCollapsed)
                    {
                        if (!_exportsCollapsed || !_importsCollapsed)
                        {
                            _exportsCollapsed = true;
                            _importsCollapsed = true;
                            _forceRefresh = true;
                        }
                    }

                    // Compact mode stores only the width. The height setting is left alone, and
                    // because both sections are folded, ApplyCurrentLayoutSizes shrinks the
                    // viewport to the content.
                    _config.PanelWidth.Value = newW;
                    if (!_panelCollapsed)
                    {
                        ApplyCurrentLayoutSizes(newW, _config.PanelMaxHeight.Value);
                    }
                    return;
                }

                // Above 68 and below 82 no flags change. From 82 up, a collapsed panel is opened
                // and fully folded sections are unfolded.
                if (calculatedScrollH >= 82f)
                {
                    // Restoring expanded content heights automatically as user grabs below empty space
                    if (_panelCollapsed)
                    {
                        _panelCollapsed = false;
                        _panelCollapseBtnText.text = "▼";
                        _forceRefresh = true;
                    }
                    if (_exportsCollapsed && _importsCollapsed)
                    {
                        _exportsCollapsed = false;
                        _importsCollapsed = false;
                        _forceRefresh = true;
                    }
                }

                _config.PanelWidth.Value = newW;

                // Finder mode always shows the mode button, and so does a star target with no
                // planet. Both cases therefore use the wider stacking threshold.
                bool starSystem = _finderModeActive || (_lastResolvedStar != null && _lastResolvedPlanet == null);
                float actualHeaderH = ApplyHeaderLayout(newW, starSystem);

                // The stored height is what remains under the actual header, clamped to 82 through
                // 950. For example, total 400 under a one-row header gives 324, and total 150
                // gives 74, raised to 82.
                float desiredScrollHeight = Mathf.Clamp(newTotalH - actualHeaderH, 82f, 950f);
                _config.PanelMaxHeight.Value = desiredScrollHeight;

                ApplyCurrentLayoutSizes(newW, desiredScrollHeight);
            };
            // The size is saved only at release. The height is raised to at least 82 again before
            // saving, and the forced refresh replaces the live-resize layout with a full render.
            resizeHandler.OnResizeFinished = (finalW, finalTotalH) => {
                _isResizing = false;
                float finalMaxH = Mathf.Max(82f, _config.PanelMaxHeight.Value);
                _config.SavePanelSize(_config.PanelWidth.Value, finalMaxH);
                _forceRefresh = true;
            };
        }

        /// <summary>
        /// Places the header items in one or two rows for the given width and returns the header
        /// height the viewport must sit below. A collapsed panel returns 36 without moving
        /// anything. showFifthButton raises the stacking threshold from 305 to 355.
        /// </summary>
        private float ApplyHeaderLayout(float panelWidth, bool showFifthButton)
        {
            if (_panelCollapsed) return CollapsedTabHeight;

            float threshold = showFifthButton ? StackedWidthFiveBtns : StackedWidthPlanet;
            // Example: at width 330 the header stacks when the fifth button is shown (330 < 355)
            // but keeps one row otherwise (330 ≥ 305).
            bool isStacked = panelWidth < threshold;
            float currentHeaderHeight = isStacked ? StackedHeaderHeight : HeaderHeight;

            _headerRect.sizeDelta = new Vector2(0f, currentHeaderHeight);
            _scrollViewportRect.anchoredPosition = new Vector2(0f, -currentHeaderHeight);

            _titleText.alignment = TextAnchor.MiddleLeft;
            _titleText.rectTransform.anchoredPosition = new Vector2(CollapsedTabHeight, -8f);

            var filterRt = _filterModeBtn.GetComponent<RectTransform>();
            var finderRt = _finderModeBtn.GetComponent<RectTransform>();
            var sortRt = _sortModeBtn.GetComponent<RectTransform>();
            var optionsRt = _optionsBtn.GetComponent<RectTransform>();
            var genRt = _generalOptionsBtn.GetComponent<RectTransform>();

            // Stacked layout keeps Filter and Options on the top row and moves the mode, Finder
            // and Sort buttons to a second row 24 lower. The title may then reach to 112 from the
            // right, 4 units short of the Filter button. Subtitle and fleet lines drop by 24 to
            // fit the 100-unit header.
            if (isStacked)
            {
                _titleText.rectTransform.sizeDelta = new Vector2(-148f, 20f);

                optionsRt.anchoredPosition = new Vector2(-62f, -8f);
                genRt.anchoredPosition = new Vector2(-6f, -8f);
                
                filterRt.anchoredPosition = new Vector2(-116f, -32f);
                finderRt.anchoredPosition = new Vector2(-66f, -32f);
                sortRt.anchoredPosition = new Vector2(-6f, -32f);

                _subtitleText.rectTransform.anchoredPosition = new Vector2(10f, -57f);
                _fleetInfoText.rectTransform.anchoredPosition = new Vector2(10f, -76f);
                
                // Both drop-downs sit 32 below the panel's top-right corner in either layout, so
                // they open just under the first button row.
                if (_optionsMenuRect != null) _optionsMenuRect.anchoredPosition = new Vector2(-4f, -32f);
                if (_generalOptionsMenuRect != null) _generalOptionsMenuRect.anchoredPosition = new Vector2(-4f, -32f);
            }
            else
            {
                // Without the fifth button the title may reach to 224 from the right, 6 units
                // short of the Finder button.
                _titleText.rectTransform.sizeDelta = new Vector2(showFifthButton ? -314f : -260f, 20f);

                filterRt.anchoredPosition = new Vector2(-222f, -8f);
                finderRt.anchoredPosition = new Vector2(-172f, -8f);
                sortRt.anchoredPosition = new Vector2(-112f, -8f);
                optionsRt.anchoredPosition = new Vector2(-62f, -8f);
                genRt.anchoredPosition = new Vector2(-6f, -8f);

                _subtitleText.rectTransform.anchoredPosition = new Vector2(10f, -33f);
                _fleetInfoText.rectTransform.anchoredPosition = new Vector2(10f, -52f);

                if (_optionsMenuRect != null) _optionsMenuRect.anchoredPosition = new Vector2(-4f, -32f);
                if (_generalOptionsMenuRect != null) _generalOptionsMenuRect.anchoredPosition = new Vector2(-4f, -32f);
            }

            return currentHeaderHeight;
        }

        /// <summary>
        /// Resizes the header, viewport, content and panel from the last rendered content height
        /// without rebuilding rows; the resize callbacks use it for live feedback. A collapsed
        /// panel is left untouched.
        /// </summary>
        private void ApplyCurrentLayoutSizes(float panelWidth, float maxScrollHeight)
        {
            if (_panelCollapsed) return;

            bool starSystem = _finderModeActive || (_lastResolvedStar != null && _lastResolvedPlanet == null);
            float actualHeaderH = ApplyHeaderLayout(panelWidth, starSystem);

            // Same viewport rule as the renderers. With both sections folded the viewport shrinks
            // to fit the content; otherwise it takes the requested height, but at least 56.
            // Example: content 86 and max 300 give 86 when folded and 300 when a section is open.
            float actualViewportH = (_exportsCollapsed && _importsCollapsed)
                ? Mathf.Min(maxScrollHeight, _activeContentHeight)
                : Mathf.Max(MinScrollHeight, maxScrollHeight);

            // The 0.5 margin keeps float rounding from showing a scrollbar when content and
            // viewport are the same height.
            bool showBar = _activeContentHeight > (actualViewportH + 0.5f);

            SetScrollbarActive(showBar);

            // An 8-unit right inset keeps rows clear of the 7-wide scrollbar while it shows.
            float contentPaddingR = showBar ? -8f : 0f;
            // Only x is reset; y keeps the current scroll offset, so resizing does not jump the
            // list.
            _scrollContentRect.anchoredPosition = new Vector2(0f, _scrollContentRect.anchoredPosition.y);
            _scrollContentRect.sizeDelta = new Vector2(contentPaddingR, _activeContentHeight);
            _scrollViewportRect.sizeDelta = new Vector2(0f, actualViewportH);

            _panelRect.sizeDelta = new Vector2(panelWidth, actualHeaderH + actualViewportH);
        }

        /// <summary>
        /// Attaches the scrollbar to the ScrollRect while it is shown and detaches it when hidden.
        /// The reference and the active state are written only when they differ, so calling this on
        /// every render changes nothing when the state is already right.
        /// </summary>
        private void SetScrollbarActive(bool active)
        {
            if (_scrollRect != null)
            {
                var targetBar = active ? _verticalScrollbar : null;
                if (_scrollRect.verticalScrollbar != targetBar)
                {
                    _scrollRect.verticalScrollbar = targetBar;
                }
            }

            if (_scrollbarGo != null && _scrollbarGo.activeSelf != active)
            {
                _scrollbarGo.SetActive(active);
            }
        }

        /// <summary>
        /// Builds the filter drop-down as a child of the panel. It holds a title, scope label, six
        /// category rows, a divider, the Exclude row with its threshold button, the Ignore Target
        /// row, and Reset and Custom Picker buttons. Rows go top to bottom by subtracting from
        /// yOffset, and the menu starts hidden.
        /// </summary>
        private void BuildOptionsMenu()
        {
            _optionsMenuGo = new GameObject("OptionsMenu",
                typeof(RectTransform),
                typeof(Image),
                typeof(Outline),
                typeof(PointerHoverTracker));
            
            _optionsMenuGo.transform.SetParent(_panelRect, false);
            _optionsMenuRect = _optionsMenuGo.GetComponent<RectTransform>();
            _optionsMenuRect.anchorMin = new Vector2(1f, 1f);
            _optionsMenuRect.anchorMax = new Vector2(1f, 1f);
            _optionsMenuRect.pivot = new Vector2(1f, 1f);
            _optionsMenuRect.anchoredPosition = new Vector2(-4f, -30f);
            _optionsMenuRect.sizeDelta = new Vector2(236f, 304f); // Expanded dropdown to fit title + split threshold

            _optionsHoverTracker = _optionsMenuGo.GetComponent<PointerHoverTracker>();

            var menuBg = _optionsMenuGo.GetComponent<Image>();
            menuBg.color = new Color(0.06f, 0.1f, 0.16f, 0.98f);
            menuBg.raycastTarget = true;

            var menuOutline = _optionsMenuGo.GetComponent<Outline>();
            menuOutline.effectColor = new Color(0.32f, 0.68f, 0.95f, 0.65f);
            menuOutline.effectDistance = new Vector2(1, -1);

            Text menuTitle = CreateText("MenuTitle", _optionsMenuRect, 12, FontStyle.Bold, TextAnchor.MiddleLeft,
                new Color(0.92f, 0.97f, 1.0f, 1f));
            menuTitle.rectTransform.anchorMin = new Vector2(0f, 1f);
            menuTitle.rectTransform.anchorMax = new Vector2(1f, 1f);
            menuTitle.rectTransform.pivot = new Vector2(0f, 1f);
            menuTitle.rectTransform.anchoredPosition = new Vector2(10f, -8f);
            menuTitle.rectTransform.sizeDelta = new Vector2(-20f, 18f);
            menuTitle.text = "ITEM FILTER";

            // Sub-header indicating current target mode
            _optionsTargetLabel = CreateText("TargetScopeLabel", _optionsMenuRect, 10, FontStyle.Normal, TextAnchor.MiddleLeft,
                new Color(0.6f, 0.78f, 0.92f, 1f));
            _optionsTargetLabel.rectTransform.anchorMin = new Vector2(0f, 1f);
            _optionsTargetLabel.rectTransform.anchorMax = new Vector2(1f, 1f);
            _optionsTargetLabel.rectTransform.pivot = new Vector2(0f, 1f);
            _optionsTargetLabel.rectTransform.anchoredPosition = new Vector2(10f, -26f);
            _optionsTargetLabel.rectTransform.sizeDelta = new Vector2(-20f, 16f);
            _optionsTargetLabel.text = "Global Filter (All Stars & Planets)";

            // Create 6 Item Category Filter Toggles
            (EItemCategoryFilter Category, string Label)[] categoryRows = new[]
            {
                (EItemCategoryFilter.RawResources, "Raw Resources (Ores, Gas)"),
                (EItemCategoryFilter.Materials, "Materials & Ingots"),
                (EItemCategoryFilter.Components, "Components & Parts"),
                (EItemCategoryFilter.Buildings, "Buildings & Structures"),
                (EItemCategoryFilter.ConsumablesAndPods, "Fuel, Warpers & Vessels"),
                (EItemCategoryFilter.Matrices, "Science Matrices")
            };

            // Six rows from -48 downward, 26 apart, leave yOffset at -204 for the divider.
            float yOffset = -48f;
            foreach (var row in categoryRows)
            {
                var toggleRow = CreateFilterToggleRow(_optionsMenuRect, row.Category, row.Label, yOffset);
                _filterToggles.Add(toggleRow);
                yOffset -= SectionHeaderHeight;
            }

            // Status/Threshold Filters group divider
            GameObject statusDividerGo = new GameObject("StatusFilterDivider", typeof(RectTransform), typeof(Image));
            statusDividerGo.transform.SetParent(_optionsMenuRect, false);
            RectTransform statusDivRt = statusDividerGo.GetComponent<RectTransform>();
            statusDivRt.anchorMin = new Vector2(0f, 1f);
            statusDivRt.anchorMax = new Vector2(1f, 1f);
            statusDivRt.pivot = new Vector2(0.5f, 1f);
            statusDivRt.anchoredPosition = new Vector2(0f, yOffset - 2f);
            statusDivRt.sizeDelta = new Vector2(-16f, 1f);
            Image statusDivImg = statusDividerGo.GetComponent<Image>();
            statusDivImg.color = new Color(0.28f, 0.50f, 0.72f, 0.45f);
            statusDivImg.raycastTarget = false;
            // After the divider, rows continue at -210: the Exclude row there, the Ignore Target
            // row at -236, and the two buttons at -268. The buttons end 14 units above the bottom
            // of the 304-high menu.
            yOffset -= 6f;

            // 7: Exclude ≥90% toggle
            var excRow = CreateFilterToggleRow(_optionsMenuRect, EItemCategoryFilter.Exclude100Percent, "Exclude ≥90% (Full/Tapped)", yOffset);
            _excludeRowLabelText = excRow.LabelText;
            // The Exclude row is built as a category row, but its label is cut 50 short so the
            // 44-wide threshold button fits inside the row's right end.
            _excludeRowLabelText.rectTransform.offsetMax = new Vector2(-50f, 0f); // leave room inside row for click button
            _filterToggles.Add(excRow);
            var excRt = excRow.Btn.GetComponent<RectTransform>();

            // Threshold cycle button on the right side of the Exclude row
            var excBtn = CreateHeaderButton("BtnExcludeThreshold", excRt, new Vector2(-3f, -2f), new Vector2(44f, 20f), true, out _excludeThresholdBtnText);
            _excludeThresholdBtnText.text = "≥90%";
            excBtn.onClick.AddListener(() => {
                int cur = _config.ExcludeFullThresholdPercent.Value;
                // Cycles 90 → 100 → 41 → 90, and any value below 90 goes to 90. Picking a
                // threshold also switches the exclude filter on if it was off.
                int next = cur >= 100 ? 41 : (cur >= 90 ? 100 : 90);
                _config.ExcludeFullThresholdPercent.Value = next;
                if (!_config.ExcludeEnabled)
                {
                    _config.ToggleExcludeEnabled();
                }
                RefreshOptionsMenuState();
                _forceRefresh = true;
            });

            yOffset -= SectionHeaderHeight;

            // Ignore Current Target toggle
            _ignoreTargetToggleRow = CreateGeneralOptionToggleRow(
                _optionsMenuRect,
                "Ignore Target in Finder",
                yOffset,
                getter: () => (_lastTargetAstroId > 0 && _config.IsAstroIgnored(_lastGalaxySeed, _lastTargetAstroId)),
                toggler: () => {
                    if (_lastTargetAstroId > 0)
                    {
                        _config.ToggleAstroIgnored(_lastGalaxySeed, _lastTargetAstroId);
                        RefreshOptionsMenuState();
                        RefreshCustomPickerPlanetsList();
                        _forceRefresh = true;
                    }
                });
            yOffset -= SectionHeaderHeight;
            
            // Reset Filters to Default
            var resetBtn = CreateHeaderButton("BtnResetFilters", _optionsMenuRect, new Vector2(-120f, yOffset - 6f), new Vector2(108f, 22f), true, out _);
            Text resetTxt = resetBtn.GetComponentInChildren<Text>();
            resetTxt.text = "Reset Filters";
            // Besides resetting the filter, this refreshes the picker cells so their brightness
            // matches the restored filter.
            resetBtn.onClick.AddListener(() => {
                _config.ResetFilter();
                RefreshOptionsMenuState();
                RefreshCustomPickerCells();
                _forceRefresh = true;
            });

            // Custom Item Picker
            var pickerBtn = CreateHeaderButton("BtnCustom", _optionsMenuRect, new Vector2(-6f, yOffset - 6f), new Vector2(108f, 22f), true, out _);
            Text pickerTxt = pickerBtn.GetComponentInChildren<Text>();
            pickerTxt.text = "Custom Picker";
            pickerBtn.onClick.AddListener(ToggleCustomItemPicker);

            _optionsMenuGo.SetActive(false);
        }

        /// <summary>
        /// Builds the Options drop-down: three on/off rows, a four-segment refresh-rate selector
        /// and a wide Reset Position &amp; Size button, laid out top down from -32.
        /// _generalOptionToggles is cleared first, so afterwards it holds exactly these three rows
        /// in order.
        /// </summary>
        private void BuildGeneralOptionsMenu()
        {
            _generalOptionsMenuGo = new GameObject("GeneralOptionsMenu",
                typeof(RectTransform),
                typeof(Image),
                typeof(Outline),
                typeof(PointerHoverTracker));

            _generalOptionsMenuGo.transform.SetParent(_panelRect, false);
            _generalOptionsMenuRect = _generalOptionsMenuGo.GetComponent<RectTransform>();
            _generalOptionsMenuRect.anchorMin = new Vector2(1f, 1f);
            _generalOptionsMenuRect.anchorMax = new Vector2(1f, 1f);
            _generalOptionsMenuRect.pivot = new Vector2(1f, 1f);
            _generalOptionsMenuRect.anchoredPosition = new Vector2(-4f, -32f);
            _generalOptionsMenuRect.sizeDelta = new Vector2(236f, 198f); // Expanded dropdown panel depth

            _generalOptionsHoverTracker = _generalOptionsMenuGo.GetComponent<PointerHoverTracker>();

            var menuBg = _generalOptionsMenuGo.GetComponent<Image>();
            menuBg.color = new Color(0.06f, 0.1f, 0.16f, 0.98f);
            menuBg.raycastTarget = true;

            var menuOutline = _generalOptionsMenuGo.GetComponent<Outline>();
            menuOutline.effectColor = new Color(0.32f, 0.68f, 0.95f, 0.65f);
            menuOutline.effectDistance = new Vector2(1, -1);

            Text menuTitle = CreateText("GeneralMenuTitle", _generalOptionsMenuRect, 12, FontStyle.Bold, TextAnchor.MiddleLeft,
                new Color(0.92f, 0.97f, 1.0f, 1f));
            menuTitle.rectTransform.anchorMin = new Vector2(0f, 1f);
            menuTitle.rectTransform.anchorMax = new Vector2(1f, 1f);
            menuTitle.rectTransform.pivot = new Vector2(0f, 1f);
            menuTitle.rectTransform.anchoredPosition = new Vector2(10f, -8f);
            menuTitle.rectTransform.sizeDelta = new Vector2(-20f, 18f);
            menuTitle.text = "OPTIONS — DISPLAY & UI";

            _generalOptionToggles.Clear();
            float yOffset = -32f;

            // 0: Show In-Transit Bar
            _generalOptionToggles.Add(CreateGeneralOptionToggleRow(_generalOptionsMenuRect, "Show +In-Transit Bar (Hatched)", yOffset, 
                getter: () => _config.ShowInTransitBar.Value, 
                toggler: () => _config.ShowInTransitBar.Value = !_config.ShowInTransitBar.Value));
            yOffset -= SectionHeaderHeight;

            // 1: Include Orbital Collectors (OC)
            _generalOptionToggles.Add(CreateGeneralOptionToggleRow(_generalOptionsMenuRect, "Include Orbital Collectors (OC)", yOffset,
                getter: () => _config.IncludeOrbitalCollectors.Value,
                toggler: () => _config.IncludeOrbitalCollectors.Value = !_config.IncludeOrbitalCollectors.Value));
            yOffset -= SectionHeaderHeight;

            // 2: Show on Starmap Hover
            _generalOptionToggles.Add(CreateGeneralOptionToggleRow(_generalOptionsMenuRect, "Show Panel on Starmap Hover", yOffset,
                getter: () => _config.ShowOnHover.Value,
                toggler: () => _config.ShowOnHover.Value = !_config.ShowOnHover.Value));
            yOffset -= 28f; // Gap to separate toggles from the segmented refresh group

            // 3: Refresh Rate Selector Group (segmented split-toggles)
            Text refreshLabel = CreateText("RefreshRateLabel", _generalOptionsMenuRect, 10, FontStyle.Bold, TextAnchor.MiddleLeft,
                new Color(0.7f, 0.85f, 0.96f, 1f));
            refreshLabel.rectTransform.anchorMin = new Vector2(0f, 1f);
            refreshLabel.rectTransform.anchorMax = new Vector2(1f, 1f);
            refreshLabel.rectTransform.pivot = new Vector2(0f, 1f);
            refreshLabel.rectTransform.anchoredPosition = new Vector2(8f, yOffset);
            refreshLabel.rectTransform.sizeDelta = new Vector2(-16f, 15f);
            refreshLabel.text = "REFRESH RATE";

            yOffset -= 17f;

            // Four 53-wide segments at x 6, 63, 120 and 177 leave 4-unit gaps and end at 230,
            // inside the 236-wide menu. RefreshGeneralOptionsMenuState colors the active segment.
            var fastBtn = CreateHeaderButton("BtnRefreshFast", _generalOptionsMenuRect, new Vector2(6f, yOffset), new Vector2(53f, 20f), false, out _refreshFastBtnTxt);
            _refreshFastBtnTxt.text = "Fast";
            _refreshFastBtnBg = fastBtn.GetComponent<Image>();
            fastBtn.onClick.AddListener(() => SetRefreshRate(ERefreshRate.Fast));

            var medBtn = CreateHeaderButton("BtnRefreshMed", _generalOptionsMenuRect, new Vector2(63f, yOffset), new Vector2(53f, 20f), false, out _refreshMedBtnTxt);
            _refreshMedBtnTxt.text = "Medium";
            _refreshMedBtnBg = medBtn.GetComponent<Image>();
            medBtn.onClick.AddListener(() => SetRefreshRate(ERefreshRate.Medium));

            var slowBtn = CreateHeaderButton("BtnRefreshSlow", _generalOptionsMenuRect, new Vector2(120f, yOffset), new Vector2(53f, 20f), false, out _refreshSlowBtnTxt);
            _refreshSlowBtnTxt.text = "Slow";
            _refreshSlowBtnBg = slowBtn.GetComponent<Image>();
            slowBtn.onClick.AddListener(() => SetRefreshRate(ERefreshRate.Slow));

            var pausedBtn = CreateHeaderButton("BtnRefreshPaused", _generalOptionsMenuRect, new Vector2(177f, yOffset), new Vector2(53f, 20f), false, out _refreshPausedBtnTxt);
            _refreshPausedBtnTxt.text = "Paused";
            _refreshPausedBtnBg = pausedBtn.GetComponent<Image>();
            pausedBtn.onClick.AddListener(() => SetRefreshRate(ERefreshRate.Paused));

            yOffset -= SectionHeaderHeight;

            // Reset Position & Size (wide button)
            var resetPosBtn = CreateHeaderButton("BtnResetPos", _generalOptionsMenuRect, new Vector2(-6f, yOffset - 4f), new Vector2(224f, 22f), true, out Text resetPosLabel);
            resetPosLabel.text = "Reset UI Position & Size";
            // Resets the stored layout, moves the panel to the default spot at once, and places
            // the picker beside it again. Width and height come from config on the forced render.
            resetPosBtn.onClick.AddListener(() => {
                _config.ResetPanelLayout();
                _panelRect.anchoredPosition = new Vector2(StellogisticsConfig.DefaultPosX, StellogisticsConfig.DefaultPosY);
                PositionCustomPickerBesidePanel();
                _forceRefresh = true;
            });

            _generalOptionsMenuGo.SetActive(false);
        }

        /// <summary>
        /// Builds a full-width clickable row with a checkbox and label, and returns it with its
        /// getter and toggler. A click runs the toggler, redraws the Options menu check marks and
        /// forces a data refresh. The getter is read only by the refresh methods, so a new row
        /// shows its state only after one of them runs.
        /// </summary>
        private GeneralToggleRow CreateGeneralOptionToggleRow(RectTransform parent, string label, float posY, Func<bool> getter, Action toggler)
        {
            GameObject rowGo = new GameObject("OptToggle_" + label,
                typeof(RectTransform),
                typeof(Image),
                typeof(Button));
            
            rowGo.transform.SetParent(parent, false);
            var rowRt = rowGo.GetComponent<RectTransform>();
            rowRt.anchorMin = new Vector2(0f, 1f);
            rowRt.anchorMax = new Vector2(1f, 1f);
            rowRt.pivot = new Vector2(0.5f, 1f);
            rowRt.anchoredPosition = new Vector2(0f, posY);
            rowRt.sizeDelta = new Vector2(-12f, 24f);

            var rowImg = rowGo.GetComponent<Image>();
            rowImg.color = new Color(0.10f, 0.16f, 0.24f, 0.78f);
            var btn = rowGo.GetComponent<Button>();
            var cbs = btn.colors;
            cbs.normalColor = Color.white;
            // ColorBlock tints multiply the target graphic's color, so values above 1 brighten the
            // row background on hover and values below 1 darken it when pressed.
            cbs.highlightedColor = new Color(1.30f, 1.36f, 1.44f, 1f);
            cbs.pressedColor = new Color(0.80f, 0.85f, 0.92f, 1f);
            btn.colors = cbs;

            GameObject checkBoxGo = new GameObject("CheckBox",
                typeof(RectTransform),
                typeof(Image));
            
            checkBoxGo.transform.SetParent(rowRt, false);
            var cbRt = checkBoxGo.GetComponent<RectTransform>();
            cbRt.anchorMin = new Vector2(0f, 0.5f);
            cbRt.anchorMax = new Vector2(0f, 0.5f);
            cbRt.pivot = new Vector2(0f, 0.5f);
            cbRt.anchoredPosition = new Vector2(6f, 0f);
            cbRt.sizeDelta = new Vector2(16f, 16f);

            var cbImg = checkBoxGo.GetComponent<Image>();
            cbImg.color = new Color(0.18f, 0.34f, 0.52f, 1f);
            cbImg.raycastTarget = false;

            Text checkMarkText = CreateText("CheckMark", cbRt, 11, FontStyle.Bold, TextAnchor.MiddleCenter, HealthyColor);
            checkMarkText.rectTransform.anchorMin = Vector2.zero;
            checkMarkText.rectTransform.anchorMax = Vector2.one;
            checkMarkText.rectTransform.sizeDelta = Vector2.zero;
            checkMarkText.text = "✓";

            var labelText = CreateText("Label", rowRt, 11, FontStyle.Normal, TextAnchor.MiddleLeft, new Color(0.9f, 0.95f, 1f, 1f));
            labelText.rectTransform.anchorMin = new Vector2(0f, 0f);
            labelText.rectTransform.anchorMax = new Vector2(1f, 1f);
            labelText.rectTransform.offsetMin = new Vector2(28f, 0f);
            labelText.rectTransform.offsetMax = new Vector2(-4f, 0f);
            labelText.text = label;

            btn.onClick.AddListener(() => {
                toggler();
                RefreshGeneralOptionsMenuState();
                _forceRefresh = true;
            });

            return new GeneralToggleRow {
                Getter = getter,
                Toggler = toggler,
                Btn = btn,
                CheckBoxBg = cbImg,
                CheckMarkText = checkMarkText,
                LabelText = labelText
            };
        }

        // ==================== CUSTOM ITEM, BUILDING & PLANET PICKER UI ====================

        private void BuildCustomItemPicker()
        {
            float gridW = 558f; // 14 columns * 40f
            float gridH = 318f; // 8 rows * 40f
            float pw = gridW + 20f; // totals 578f
            // Cells are 38 square on a 40 pitch, so 14 columns end at 13*40+38 = 558 and 8 rows
            // end at 7*40+38 = 318. The height adds 68 for the header and tab bar and 10 below,
            // 396 in all.
            float ph = 68f + gridH + 10f;

            _customPickerGo = new GameObject("CustomItemPicker",
                typeof(RectTransform),
                typeof(Image),
                typeof(Outline),
                typeof(PointerHoverTracker));
            _customPickerGo.transform.SetParent(_panelRect, false);

            _customPickerRect = _customPickerGo.GetComponent<RectTransform>();
            _customPickerRect.anchorMin = new Vector2(1f, 1f);
            _customPickerRect.anchorMax = new Vector2(1f, 1f);
            // A left pivot at the panel's right anchor puts the picker 8 units right of the panel.
            // PositionCustomPickerBesidePanel may move it to the left side.
            _customPickerRect.pivot = new Vector2(0f, 1f);
            _customPickerRect.anchoredPosition = new Vector2(8f, 0f);
            _customPickerRect.sizeDelta = new Vector2(pw, ph);

            _customPickerHoverTracker = _customPickerGo.GetComponent<PointerHoverTracker>();

            var pickerBg = _customPickerGo.GetComponent<Image>();
            pickerBg.color = new Color(0.06f, 0.10f, 0.15f, 0.98f);
            pickerBg.raycastTarget = true;

            var pickerOutline = _customPickerGo.GetComponent<Outline>();
            pickerOutline.effectColor = new Color(0.32f, 0.68f, 0.95f, 0.65f);
            pickerOutline.effectDistance = new Vector2(1, -1);

            // Header Row of Picker
            GameObject pickerHeader = new GameObject("PickerHeader",
                typeof(RectTransform),
                typeof(Image),
                typeof(PanelDragHandler));
            
            pickerHeader.transform.SetParent(_customPickerRect, false);
            RectTransform hdrRt = pickerHeader.GetComponent<RectTransform>();
            hdrRt.anchorMin = new Vector2(0f, 1f);
            hdrRt.anchorMax = new Vector2(1f, 1f);
            hdrRt.pivot = new Vector2(0.5f, 1f);
            hdrRt.anchoredPosition = Vector2.zero;
            hdrRt.sizeDelta = new Vector2(0f, 28f);

            var hdrImg = pickerHeader.GetComponent<Image>();
            hdrImg.color = HeaderBgColor;
            hdrImg.raycastTarget = true;

            var pickerDragger = pickerHeader.GetComponent<PanelDragHandler>();
            // The picker header drags the picker alone, and no position is saved.
            // PositionCustomPickerBesidePanel places it again each time the picker opens.
            pickerDragger.TargetRect = _customPickerRect;

            _customPickerTitleText = CreateText("PickerTitle", hdrRt, 12, FontStyle.Bold, TextAnchor.MiddleLeft, new Color(0.92f, 0.97f, 1f, 1f));
            _customPickerTitleText.rectTransform.anchorMin = new Vector2(0f, 0f);
            _customPickerTitleText.rectTransform.anchorMax = new Vector2(1f, 1f);
            _customPickerTitleText.rectTransform.offsetMin = new Vector2(10f, 0f);
            _customPickerTitleText.rectTransform.offsetMax = new Vector2(-34f, 0f);
            _customPickerTitleText.text = "ITEM, BUILDING & PLANET PICKER (Click to toggle)";

            // Close Button [ ✕ ]
            var closeBtn = CreateHeaderButton("BtnClosePicker", hdrRt, new Vector2(-4f, -3f), new Vector2(22f, 22f), true, out Text closeTxt);
            closeTxt.text = "✕";
            // Closing leaves the filter and the selected tab as they were for the next opening.
            closeBtn.onClick.AddListener(() => {
                _customPickerOpen = false;
                _customPickerGo.SetActive(false);
            });

            var tabItemsBtn = CreateHeaderButton("TabItems", _customPickerRect, new Vector2(10f, -36f), new Vector2(68f, 24f), false, out Text tabItemsTxt);
            tabItemsTxt.text = "Items";
            tabItemsTxt.fontSize = 11;
            _customTabItemsBg = tabItemsBtn.GetComponent<Image>();
            tabItemsBtn.onClick.AddListener(() => SetCustomPickerTab(1));

            var tabBuildingsBtn = CreateHeaderButton("TabBuildings", _customPickerRect, new Vector2(82f, -36f), new Vector2(76f, 24f), false, out Text tabBuildingsTxt);
            tabBuildingsTxt.text = "Buildings";
            tabBuildingsTxt.fontSize = 11;
            _customTabBuildingsBg = tabBuildingsBtn.GetComponent<Image>();
            tabBuildingsBtn.onClick.AddListener(() => SetCustomPickerTab(2));

            var tabPlanetsBtn = CreateHeaderButton("TabPlanets", _customPickerRect, new Vector2(162f, -36f), new Vector2(78f, 24f), false, out _customTabPlanetsText);
            _customTabPlanetsText.text = "Planets";
            _customTabPlanetsText.fontSize = 11;
            _customTabPlanetsBg = tabPlanetsBtn.GetComponent<Image>();
            tabPlanetsBtn.onClick.AddListener(() => SetCustomPickerTab(3));

            // Toolbar divider between category tabs and bulk actions
            GameObject toolbarDividerGo = new GameObject("ToolbarDivider", typeof(RectTransform), typeof(Image));
            toolbarDividerGo.transform.SetParent(_customPickerRect, false);
            RectTransform toolbarDivRt = toolbarDividerGo.GetComponent<RectTransform>();
            toolbarDivRt.anchorMin = new Vector2(0f, 1f);
            toolbarDivRt.anchorMax = new Vector2(0f, 1f);
            toolbarDivRt.pivot = new Vector2(0.5f, 1f);
            toolbarDivRt.anchoredPosition = new Vector2(248f, -36f);
            toolbarDivRt.sizeDelta = new Vector2(1f, 24f);
            Image toolbarDivImg = toolbarDividerGo.GetComponent<Image>();
            toolbarDivImg.color = new Color(0.32f, 0.56f, 0.78f, 0.55f);
            toolbarDivImg.raycastTarget = false;

            // Bulk Check All / Uncheck All inside the tab toolbar
            var checkAllBtn = CreateHeaderButton("PickerCheckAll", _customPickerRect, new Vector2(254f, -36f), new Vector2(74f, 24f), false, out Text caTxt);
            caTxt.text = "✓ Check All";
            caTxt.color = new Color(0.86f, 1.0f, 0.92f, 1f);
            var caBg = checkAllBtn.GetComponent<Image>();
            caBg.color = new Color(0.11f, 0.30f, 0.23f, 0.96f);
            var caOutline = checkAllBtn.GetComponent<Outline>();
            if (caOutline != null) caOutline.effectColor = new Color(0.26f, 0.72f, 0.54f, 0.70f);
            _pickerCheckAllBtn = checkAllBtn;
            _pickerCheckAllBtn.onClick.AddListener(() => {
                // Bulk changes clear the saved-snapshot flag, so the Finder button no longer
                // restores a filter from before this edit.
                _hasSavedFinderSnapshot = false;
                _config.SetCustomItemsAllVisible(true);
                RefreshCustomPickerCells();
                RefreshOptionsMenuState();
                _forceRefresh = true;
            });

            var uncheckAllBtn = CreateHeaderButton("PickerUncheckAll", _customPickerRect, new Vector2(332f, -36f), new Vector2(82f, 24f), false, out Text uaTxt);
            uaTxt.text = "✕ Uncheck All";
            uaTxt.color = new Color(1.0f, 0.88f, 0.90f, 1f);
            var uaBg = uncheckAllBtn.GetComponent<Image>();
            uaBg.color = new Color(0.30f, 0.14f, 0.18f, 0.96f);
            var uaOutline = uncheckAllBtn.GetComponent<Outline>();
            if (uaOutline != null) uaOutline.effectColor = new Color(0.78f, 0.34f, 0.40f, 0.70f);
            _pickerUncheckAllBtn = uncheckAllBtn;
            _pickerUncheckAllBtn.onClick.AddListener(() => {
                _hasSavedFinderSnapshot = false;
                _config.SetCustomItemsAllVisible(false);
                RefreshCustomPickerCells();
                RefreshOptionsMenuState();
                _forceRefresh = true;
            });

            // Planets Tab action button (shares the slot of the bulk buttons)
            var showAllPlanetsBtn = CreateHeaderButton("PickerShowAllPlanets", _customPickerRect, new Vector2(256f, -36f), new Vector2(124f, 24f), false, out Text saTxt);
            saTxt.text = "✓ Show All Planets";
            saTxt.color = new Color(0.86f, 1.0f, 0.92f, 1f);
            var saBg = showAllPlanetsBtn.GetComponent<Image>();
            saBg.color = new Color(0.11f, 0.30f, 0.23f, 0.96f);
            var saOutline = showAllPlanetsBtn.GetComponent<Outline>();
            if (saOutline != null) saOutline.effectColor = new Color(0.26f, 0.72f, 0.54f, 0.70f);
            _pickerShowAllPlanetsBtn = showAllPlanetsBtn;
            _pickerShowAllPlanetsBtn.onClick.AddListener(() => {
                // Removes every ignored star and planet for the current galaxy. The list, menu and
                // data are then refreshed.
                _config.ClearAllIgnoredAstros(_lastGalaxySeed);
                RefreshCustomPickerPlanetsList();
                RefreshOptionsMenuState();
                _forceRefresh = true;
            });
            _pickerShowAllPlanetsBtn.gameObject.SetActive(false);

            // Hovered Name Display
            _customPickerHoveredLabel = CreateText("HoveredItemLabel", _customPickerRect, 11, FontStyle.Bold, TextAnchor.MiddleRight, new Color(0.8f, 0.92f, 1f, 1f));
            _customPickerHoveredLabel.rectTransform.anchorMin = new Vector2(0f, 1f);
            _customPickerHoveredLabel.rectTransform.anchorMax = new Vector2(1f, 1f);
            _customPickerHoveredLabel.rectTransform.pivot = new Vector2(1f, 1f);
            _customPickerHoveredLabel.rectTransform.anchoredPosition = new Vector2(-12f, -36f);
            // Right-anchored label whose width is the picker width minus 440. It starts to the
            // right of the Uncheck All button, which ends 414 from the left. SetCustomPickerTab
            // later changes the offset to -430.
            _customPickerHoveredLabel.rectTransform.sizeDelta = new Vector2(-440f, 24f);
            _customPickerHoveredLabel.horizontalOverflow = HorizontalWrapMode.Wrap;
            _customPickerHoveredLabel.verticalOverflow = VerticalWrapMode.Truncate;
            _customPickerHoveredLabel.resizeTextForBestFit = true;
            _customPickerHoveredLabel.resizeTextMinSize = 9;
            _customPickerHoveredLabel.resizeTextMaxSize = 11;
            _customPickerHoveredLabel.text = "Bright = Shown • Dimmed = Hidden";

            // Build game-accurate 14x8 background grid container
            _customPickerGridGo = new GameObject("GridContainer",
                typeof(RectTransform),
                typeof(Image));
            
            _customPickerGridGo.transform.SetParent(_customPickerRect, false);
            var gridRtBg = _customPickerGridGo.GetComponent<RectTransform>();
            gridRtBg.anchorMin = new Vector2(0f, 1f);
            gridRtBg.anchorMax = new Vector2(0f, 1f);
            gridRtBg.pivot = new Vector2(0f, 1f);
            gridRtBg.anchoredPosition = new Vector2(10f, -68f);
            gridRtBg.sizeDelta = new Vector2(gridW, gridH);

            var gridImgBg = _customPickerGridGo.GetComponent<Image>();
            gridImgBg.color = new Color(0.04f, 0.06f, 0.09f, 0.90f);
            gridImgBg.raycastTarget = false;

            // Draw empty axial slot grid
            for (int r = 0; r < 8; r++)
            {
                for (int c = 0; c < 14; c++)
                {
                    GameObject slotGo = new GameObject($"Slot_{r}_{c}",
                        typeof(RectTransform),
                        typeof(Image));
                    
                    slotGo.transform.SetParent(gridRtBg, false);
                    RectTransform slotRt = slotGo.GetComponent<RectTransform>();
                    slotRt.anchorMin = new Vector2(0f, 1f);
                    slotRt.anchorMax = new Vector2(0f, 1f);
                    slotRt.pivot = new Vector2(0f, 1f);
                    // Slot (r, c) sits at (40c, -40r); row 2, column 4 is at (160, -80). Item
                    // cells use the same formula, so each lands exactly on its slot.
                    slotRt.anchoredPosition = new Vector2(c * (RowHeight + 2f), -r * (RowHeight + 2f));
                    slotRt.sizeDelta = new Vector2(RowHeight, RowHeight);
                    
                    var slotImg = slotGo.GetComponent<Image>();
                    slotImg.color = new Color(0.10f, 0.14f, 0.20f, 0.55f);
                    slotImg.raycastTarget = false;
                }
            }

            // Populate matching rows / cells per tab
            _customPickerCells.Clear();
            // Without an item database the grid keeps its empty slots and gets no cells.
            var allItems = LDB.items != null ? LDB.items.dataArray : null;
            if (allItems != null)
            {
                for (int i = 0; i < allItems.Length; i++)
                {
                    ItemProto item = allItems[i];
                    // Items with no ID or no grid position are skipped and never get a cell.
                    if (item == null || item.ID <= 0 || item.GridIndex <= 0) continue;

                    // GridIndex is split into page, row and column: page is the value divided by
                    // 1000, row is the hundreds digit minus 1, column is the last two digits minus
                    // 1. For example, 1101 gives page 1, row 0, column 0, and 2305 gives page 2,
                    // row 2, column 4. Positions outside 8 rows by 14 columns are skipped.
                    int page = item.GridIndex / 1000;
                    int r = (item.GridIndex % 1000) / 100 - 1;
                    int c = (item.GridIndex % 100) - 1;
                    if (page < 1 || r < 0 || r >= 8 || c < 0 || c >= 14) continue;

                    // Page 1 goes to the Items tab and every later page to the Buildings tab.
                    int catTab = page >= 2 ? 2 : 1;
                    int itemId = item.ID;
                    string itemName = !string.IsNullOrEmpty(item.name) ? item.name : $"Item #{itemId}";
                    // The category is stored with the cell and passed, with the ID, to
                    // IsItemVisible and to the click handler.
                    EItemCategoryFilter itemCategory = CombinedLogisticsItem.ClassifyItem(item);

                    GameObject cellGo = new GameObject($"ItemCell_{itemId}",
                        typeof(RectTransform),
                        typeof(Image),
                        typeof(Button),
                        typeof(ItemCellHoverHandler));
                    
                    cellGo.transform.SetParent(gridRtBg, false);
                    RectTransform cellRt = cellGo.GetComponent<RectTransform>();
                    cellRt.anchorMin = new Vector2(0f, 1f);
                    cellRt.anchorMax = new Vector2(0f, 1f);
                    cellRt.pivot = new Vector2(0f, 1f);
                    cellRt.anchoredPosition = new Vector2(c * (RowHeight + 2f), -r * (RowHeight + 2f));
                    cellRt.sizeDelta = new Vector2(RowHeight, RowHeight);

                    var cellImg = cellGo.GetComponent<Image>();
                    cellImg.color = new Color(0.14f, 0.24f, 0.36f, 0.90f);

                    // Item Sprite Icon
                    GameObject iconGo = new GameObject("Icon",
                        typeof(RectTransform),
                        typeof(Image));
                    
                    iconGo.transform.SetParent(cellRt, false);
                    RectTransform iconRt = iconGo.GetComponent<RectTransform>();
                    iconRt.anchorMin = Vector2.zero;
                    iconRt.anchorMax = Vector2.one;
                    iconRt.offsetMin = new Vector2(3f, 3f);
                    iconRt.offsetMax = new Vector2(-3f, -3f);

                    var iconImg = iconGo.GetComponent<Image>();
                    iconImg.sprite = item.iconSprite;
                    iconImg.preserveAspect = true;
                    iconImg.raycastTarget = false;

                    // Outline glow
                    var cellOutline = cellGo.AddComponent<Outline>();
                    cellOutline.effectColor = new Color(0.28f, 0.50f, 0.74f, 0.40f);
                    cellOutline.effectDistance = new Vector2(1, -1);

                    var cellBtn = cellGo.GetComponent<Button>();
                    var cbs = cellBtn.colors;
                    cbs.normalColor = Color.white;
                    cbs.highlightedColor = new Color(1.32f, 1.38f, 1.48f, 1f);
                    cbs.pressedColor = new Color(0.80f, 0.86f, 0.94f, 1f);
                    cellBtn.colors = cbs;

                    // Values captured in these lambdas are per-item locals, so each cell reports
                    // its own item.
                    cellBtn.onClick.AddListener(() => {
                        OnCustomPickerItemClicked(itemId, itemName, itemCategory);
                    });

                    var hoverHandler = cellGo.GetComponent<ItemCellHoverHandler>();
                    hoverHandler.OnHoverEnter = () => {
                        if (_customPickerHoveredLabel == null) return;
                        // Visibility is read when the pointer enters, so the label reflects the
                        // filter as it is at that moment.
                        bool isShown = _config.IsItemVisible(itemId, itemCategory);
                        _customPickerHoveredLabel.text = isShown ? $"{itemName} (Shown)" : $"{itemName} (Hidden)";
                        _customPickerHoveredLabel.color = isShown ? HealthyColor : WarningColor;
                    };
                    hoverHandler.OnHoverExit = () => {
                        if (_customPickerHoveredLabel == null) return;
                        _customPickerHoveredLabel.text = "Bright = Shown • Dimmed = Hidden";
                        _customPickerHoveredLabel.color = new Color(0.8f, 0.92f, 1f, 1f);
                    };

                    _customPickerCells.Add(new CustomPickerCell {
                        ItemId = itemId,
                        TabIndex = catTab,
                        ItemName = itemName,
                        Category = itemCategory,
                        CellGo = cellGo,
                        BgImage = cellImg,
                        IconImage = iconImg,
                        CellOutline = cellOutline
                    });
                }
            }

            // Build Planets Tab sub-container
            BuildCustomPickerPlanetsTab(10f, -68f, gridW, gridH);

            _customPickerGo.SetActive(false);
        }

        /// <summary>
        /// Builds a masked vertical scroll area over the grid's rectangle, with an empty-state
        /// message inside its content. Both start hidden, and rows are added later by
        /// GetOrCreatePlanetFilterRow.
        /// </summary>
        private void BuildCustomPickerPlanetsTab(float posX, float posY, float width, float height)
        {
            _customPickerPlanetsScrollGo = new GameObject("PlanetsContainer",
                typeof(RectTransform),
                typeof(ScrollRect),
                typeof(Image),
                typeof(Mask));
            _customPickerPlanetsScrollGo.transform.SetParent(_customPickerRect, false);

            var scrollRt = _customPickerPlanetsScrollGo.GetComponent<RectTransform>();
            scrollRt.anchorMin = new Vector2(0f, 1f);
            scrollRt.anchorMax = new Vector2(0f, 1f);
            scrollRt.pivot = new Vector2(0f, 1f);
            scrollRt.anchoredPosition = new Vector2(posX, posY);
            scrollRt.sizeDelta = new Vector2(width, height);

            var scrollImg = _customPickerPlanetsScrollGo.GetComponent<Image>();
            scrollImg.color = new Color(0.04f, 0.06f, 0.09f, 0.92f);
            scrollImg.raycastTarget = true;
            _customPickerPlanetsScrollGo.GetComponent<Mask>().showMaskGraphic = true;

            GameObject contentGo = new GameObject("PlanetsContent",
                typeof(RectTransform));
            
            contentGo.transform.SetParent(scrollRt, false);
            _customPickerPlanetsContentRect = contentGo.GetComponent<RectTransform>();
            _customPickerPlanetsContentRect.anchorMin = new Vector2(0f, 1f);
            _customPickerPlanetsContentRect.anchorMax = new Vector2(1f, 1f);
            _customPickerPlanetsContentRect.pivot = new Vector2(0f, 1f);
            _customPickerPlanetsContentRect.anchoredPosition = Vector2.zero;
            _customPickerPlanetsContentRect.sizeDelta = new Vector2(0f, height);

            var scrollComp = _customPickerPlanetsScrollGo.GetComponent<ScrollRect>();
            scrollComp.viewport = scrollRt;
            scrollComp.content = _customPickerPlanetsContentRect;
            scrollComp.horizontal = false;
            scrollComp.vertical = true;
            scrollComp.movementType = ScrollRect.MovementType.Clamped;
            scrollComp.scrollSensitivity = 28f;

            _customPickerPlanetsEmptyGo = new GameObject("PlanetsEmpty",
                typeof(RectTransform));
            
            _customPickerPlanetsEmptyGo.transform.SetParent(_customPickerPlanetsContentRect, false);
            RectTransform emptyRt = _customPickerPlanetsEmptyGo.GetComponent<RectTransform>();
            emptyRt.anchorMin = new Vector2(0f, 1f);
            emptyRt.anchorMax = new Vector2(1f, 1f);
            emptyRt.pivot = new Vector2(0.5f, 1f);
            emptyRt.anchoredPosition = new Vector2(0f, -20f);
            emptyRt.sizeDelta = new Vector2(-20f, 40f);

            Text emptyText = CreateText("EmptyText", emptyRt, 12, FontStyle.Italic, TextAnchor.MiddleCenter,
                new Color(0.6f, 0.72f, 0.82f, 0.95f));
            emptyText.rectTransform.anchorMin = Vector2.zero;
            emptyText.rectTransform.anchorMax = Vector2.one;
            emptyText.rectTransform.sizeDelta = Vector2.zero;
            emptyText.text = "No planets with Interplanetary Logistics Stations found.";

            _customPickerPlanetsEmptyGo.SetActive(false);
            _customPickerPlanetsScrollGo.SetActive(false);
        }

        /// <summary>
        /// Grows the planet row pool until the index exists, then activates and returns that row.
        /// Each row's button calls view.OnClick, so RefreshCustomPickerPlanetsList can swap the
        /// action on reuse without adding listeners.
        /// </summary>
        private PlanetFilterRowView GetOrCreatePlanetFilterRow(int index)
        {
            while (_planetFilterRowPool.Count <= index)
            {
                int poolIdx = _planetFilterRowPool.Count;
                GameObject rowGo = new GameObject($"PlanetFilterRow_{poolIdx}",
                    typeof(RectTransform),
                    typeof(Image),
                    typeof(Button),
                    typeof(Outline));
                
                rowGo.transform.SetParent(_customPickerPlanetsContentRect, false);
                RectTransform rowRt = rowGo.GetComponent<RectTransform>();
                rowRt.anchorMin = new Vector2(0f, 1f);
                rowRt.anchorMax = new Vector2(0f, 1f);
                rowRt.pivot = new Vector2(0f, 1f);
                // Rows are 272 wide. Placed on a 278 pitch starting at 4, the second column ends
                // at 554, inside the 558-wide area.
                rowRt.sizeDelta = new Vector2(272f, SectionHeaderHeight);

                var rowImg = rowGo.GetComponent<Image>();
                rowImg.color = new Color(0.1f, 0.16f, 0.24f, 0.85f);

                var rowOutline = rowGo.GetComponent<Outline>();
                rowOutline.effectColor = new Color(0.26f, 0.48f, 0.72f, 0.35f);
                rowOutline.effectDistance = new Vector2(1, -1);

                var rowBtn = rowGo.GetComponent<Button>();
                var cbs = rowBtn.colors;
                cbs.normalColor = Color.white;
                cbs.highlightedColor = new Color(1.28f, 1.34f, 1.42f, 1f);
                cbs.pressedColor = new Color(0.80f, 0.85f, 0.92f, 1f);
                rowBtn.colors = cbs;

                // Checkbox Drawing
                GameObject checkBoxGo = new GameObject("CheckBox",
                    typeof(RectTransform),
                    typeof(Image));
                
                checkBoxGo.transform.SetParent(rowRt, false);
                RectTransform cbRt = checkBoxGo.GetComponent<RectTransform>();
                cbRt.anchorMin = new Vector2(0f, 0.5f);
                cbRt.anchorMax = new Vector2(0f, 0.5f);
                cbRt.pivot = new Vector2(0f, 0.5f);
                cbRt.anchoredPosition = new Vector2(6f, 0f);
                cbRt.sizeDelta = new Vector2(16f, 16f);

                var cbImg = checkBoxGo.GetComponent<Image>();
                cbImg.color = new Color(0.18f, 0.34f, 0.52f, 1f);
                cbImg.raycastTarget = false;

                Text checkMarkText = CreateText("CheckMark", cbRt, 11, FontStyle.Bold, TextAnchor.MiddleCenter, HealthyColor);
                checkMarkText.rectTransform.anchorMin = Vector2.zero;
                checkMarkText.rectTransform.anchorMax = Vector2.one;
                checkMarkText.rectTransform.sizeDelta = Vector2.zero;
                checkMarkText.text = "✓";

                // Labels
                Text nameText = CreateText("Name", rowRt, 11, FontStyle.Bold, TextAnchor.MiddleLeft, new Color(0.92f, 0.97f, 1f, 1f));
                nameText.rectTransform.anchorMin = new Vector2(0f, 0f);
                nameText.rectTransform.anchorMax = new Vector2(0.62f, 1f);
                nameText.rectTransform.offsetMin = new Vector2(28f, 0f);
                nameText.rectTransform.offsetMax = new Vector2(-2f, 0f);

                Text metaText = CreateText("Meta", rowRt, 10, FontStyle.Normal, TextAnchor.MiddleRight, new Color(0.64f, 0.8f, 0.92f, 0.95f));
                metaText.rectTransform.anchorMin = new Vector2(0.58f, 0f);
                metaText.rectTransform.anchorMax = new Vector2(1f, 1f);
                metaText.rectTransform.offsetMin = new Vector2(0f, 0f);
                metaText.rectTransform.offsetMax = new Vector2(-6f, 0f);

                var view = new PlanetFilterRowView {
                    RootGo = rowGo,
                    RootRect = rowRt,
                    BgImage = rowImg,
                    Btn = rowBtn,
                    CheckBoxBg = cbImg,
                    CheckMarkText = checkMarkText,
                    NameText = nameText,
                    MetaText = metaText
                };

                rowBtn.onClick.AddListener(() => {
                    view.OnClick?.Invoke();
                });

                _planetFilterRowPool.Add(view);
            }

            var r = _planetFilterRowPool[index];
            if (!r.RootGo.activeSelf) r.RootGo.SetActive(true);
            return r;
        }

        /// <summary>
        /// Always updates the Planets tab label with the current galaxy's ignore count. Only when
        /// the picker is open on tab 3 does it rebuild the two-column list of stars and planets
        /// from the aggregator. A planet counts as ignored if it or its parent star is ignored, and
        /// ignored rows are tinted and show "Ignored" as their meta text.
        /// </summary>
        private void RefreshCustomPickerPlanetsList()
        {
            if (_customPickerGo == null) return;

            int ignoredCount = _config.GetIgnoredAstroCount(_lastGalaxySeed);
            if (_customTabPlanetsText != null)
            {
                // For example, 3 ignored astros give "Planets (-3)".
                _customTabPlanetsText.text = ignoredCount > 0 ? $"Planets (-{ignoredCount})" : "Planets";
            }

            if (!_customPickerOpen || _customPickerActiveTab != 3 || _customPickerPlanetsContentRect == null) return;

            LogisticsAggregator.CollectLogisticsPlanetsAndStars(_config, _planetFilterEntries);
            if (_planetFilterEntries.Count == 0)
            {
                _customPickerPlanetsEmptyGo.SetActive(true);
                for (int i = 0; i < _planetFilterRowPool.Count; i++)
                {
                    _planetFilterRowPool[i].RootGo.SetActive(false);
                }
                // With no entries every pooled row is hidden and the content is set to 120 high,
                // below the 318 viewport, so nothing scrolls.
                _customPickerPlanetsContentRect.sizeDelta = new Vector2(0f, 120f);
                return;
            }

            _customPickerPlanetsEmptyGo.SetActive(false);

            for (int i = 0; i < _planetFilterEntries.Count; i++)
            {
                PlanetLogisticsFilterEntry entry = _planetFilterEntries[i];
                PlanetFilterRowView row = GetOrCreatePlanetFilterRow(i);

                // Entries fill left then right, row by row: entry 5 goes to column 1, row 2, at
                // (282, -62).
                int gridCol = i % 2;
                int gridRow = i / 2;
                row.RootRect.anchoredPosition = new Vector2(4f + gridCol * 278f, -(4f + gridRow * 29f));

                bool isIndividuallyIgnored = _config.IsAstroIgnored(_lastGalaxySeed, entry.AstroId);
                bool isAncestorStarIgnored = !entry.IsStarSystem && _config.IsAstroIgnored(_lastGalaxySeed, entry.ParentStarAstroId);
                bool isIgnored = isIndividuallyIgnored || isAncestorStarIgnored;

                if (entry.IsStarSystem)
                {
                    row.BgImage.color = isIgnored ? new Color(0.2f, 0.1f, 0.12f, 0.78f) : new Color(0.14f, 0.24f, 0.36f, 0.95f);
                }
                else
                {
                    row.BgImage.color = isIgnored ? new Color(0.15f, 0.08f, 0.10f, 0.68f) : new Color(0.09f, 0.15f, 0.23f, 0.88f);
                }

                row.CheckMarkText.text = isIgnored ? "✕" : "✓";
                row.CheckMarkText.color = isIgnored ? CriticalColor : HealthyColor;
                row.CheckBoxBg.color = isIgnored ? new Color(0.32f, 0.14f, 0.16f, 1.0f) : new Color(0.18f, 0.42f, 0.62f, 1f);

                string displayLabel = entry.IsStarSystem ? entry.DisplayName : $"  ▸ {entry.DisplayName}";
                // Labels longer than 22 characters are cut to 20 plus "..", and the planet indent
                // prefix counts toward that length.
                if (displayLabel.Length > 22) displayLabel = displayLabel.Substring(0, 20) + "..";
                row.NameText.text = displayLabel;
                row.NameText.fontStyle = entry.IsStarSystem ? FontStyle.Bold : FontStyle.Normal;
                row.NameText.color = isIgnored ? new Color(0.65f, 0.55f, 0.58f, 0.85f) : (entry.IsStarSystem ? new Color(0.96f, 0.98f, 1.0f, 1f) : new Color(0.88f, 0.94f, 1.0f, 1f));

                row.MetaText.text = isIgnored ? "Ignored" : entry.MetaInfo;
                row.MetaText.color = isIgnored ? CriticalColor : new Color(0.62f, 0.78f, 0.92f, 0.95f);

                int capturedAstroId = entry.AstroId;
                int capturedParentStarAstroId = entry.ParentStarAstroId;
                bool capturedIsStar = entry.IsStarSystem;
                // Clicking a planet whose star is ignored un-ignores the star instead of toggling
                // the planet, which brings back that planet together with its siblings. Otherwise
                // the click toggles the row's own ID. The entry values are copied into locals so
                // the closure keeps this entry's IDs.
                row.OnClick = () => {
                    if (!capturedIsStar && _config.IsAstroIgnored(_lastGalaxySeed, capturedParentStarAstroId))
                    {
                        _config.SetAstroIgnored(_lastGalaxySeed, capturedParentStarAstroId, false);
                    }
                    else
                    {
                        _config.ToggleAstroIgnored(_lastGalaxySeed, capturedAstroId);
                    }
                    RefreshCustomPickerPlanetsList();
                    RefreshOptionsMenuState();
                    _forceRefresh = true;
                };
            }

            // Rows left over from a longer earlier list are hidden, not destroyed.
            for (int i = _planetFilterEntries.Count; i < _planetFilterRowPool.Count; i++)
            {
                if (_planetFilterRowPool[i].RootGo.activeSelf)
                    _planetFilterRowPool[i].RootGo.SetActive(false);
            }

            // Two entries per 29-unit row plus 8 of padding, but at least the 318 viewport height.
            // Seven entries give 4 rows and 124, so 318 is used.
            int rowsDrawn = (_planetFilterEntries.Count + 1) / 2;
            float rectH = Mathf.Max(318f, 8f + rowsDrawn * 29f);
            _customPickerPlanetsContentRect.sizeDelta = new Vector2(0f, rectH);
        }

        /// <summary>
        /// Opens or closes the picker. Opening places it beside the panel, moves it last among its
        /// siblings so it draws over the panel's other children, and re-applies the current tab,
        /// which refreshes its cells or planet list.
        /// </summary>
        private void ToggleCustomItemPicker()
        {
            if (_customPickerGo == null) return;
            if (_customPickerOpen)
            {
                _customPickerOpen = false;
                _customPickerGo.SetActive(false);
            }
            else
            {
                _customPickerOpen = true;
                _customPickerGo.SetActive(true);
                PositionCustomPickerBesidePanel();
                _customPickerRect.SetAsLastSibling();
                SetCustomPickerTab(_customPickerActiveTab);
            }
        }

        /// <summary>
        /// Chooses the side of the panel that has room for the picker, measured in the parent's
        /// coordinates. If the parent is 100 wide or less, Screen.width is used. Example: parent
        /// 1920 wide, panel at x 82 and 340 wide, right edge 422; 1920 - 422 = 1498 ≥ 578 + 12, so
        /// the picker goes right.
        /// </summary>
        private void PositionCustomPickerBesidePanel()
        {
            if (_customPickerRect == null || _panelRect == null) return;

            RectTransform parentRt = _panelRect.parent as RectTransform;
            float screenW = parentRt != null && parentRt.rect.width > 100f ? parentRt.rect.width : Screen.width;
            float panelRight = _panelRect.anchoredPosition.x + _panelRect.rect.width;
            // Before the picker has been laid out its width may be near zero, so the built width
            // of 578 is assumed.
            float pickerW = _customPickerRect.rect.width > 10f ? _customPickerRect.rect.width : 578f;

            // If screen has sufficient space to the right, place picker to the right of our panel. 
            // Otherwise place it to the left.
            if (screenW - panelRight >= pickerW + 12f)
            {
                _customPickerRect.anchorMin = new Vector2(1f, 1f);
                _customPickerRect.anchorMax = new Vector2(1f, 1f);
                _customPickerRect.pivot = new Vector2(0f, 1f);
                _customPickerRect.anchoredPosition = new Vector2(8f, 0f);
            }
            else
            {
                _customPickerRect.anchorMin = new Vector2(0f, 1f);
                _customPickerRect.anchorMax = new Vector2(0f, 1f);
                _customPickerRect.pivot = new Vector2(1f, 1f);
                _customPickerRect.anchoredPosition = new Vector2(-8f, 0f);
            }
        }

        /// <summary>
        /// Records the tab and highlights its button, swaps between the item grid and the planets
        /// list, swaps the bulk buttons for Show All Planets, resets the hover label, then
        /// refreshes the visible content. Several handlers call it with the current tab only to
        /// refresh the picker after a filter change.
        /// </summary>
        private void SetCustomPickerTab(int tab)
        {
            _customPickerActiveTab = tab;

            if (_customTabItemsBg != null)
                _customTabItemsBg.color = (tab == 1) ? new Color(0.24f, 0.44f, 0.66f, 1f) : new Color(0.12f, 0.18f, 0.28f, 0.85f);
            if (_customTabBuildingsBg != null)
                _customTabBuildingsBg.color = (tab == 2) ? new Color(0.24f, 0.44f, 0.66f, 1f) : new Color(0.12f, 0.18f, 0.28f, 0.85f);
            if (_customTabPlanetsBg != null)
                _customTabPlanetsBg.color = (tab == 3) ? new Color(0.24f, 0.44f, 0.66f, 1f) : new Color(0.12f, 0.18f, 0.28f, 0.85f);

            bool isPlanetsTab = (tab == 3);

            if (_customPickerGridGo != null) _customPickerGridGo.SetActive(!isPlanetsTab);
            if (_customPickerPlanetsScrollGo != null) _customPickerPlanetsScrollGo.SetActive(isPlanetsTab);

            // Item grid bulk buttons only on the Items/Buildings tabs
            if (_pickerCheckAllBtn != null) _pickerCheckAllBtn.gameObject.SetActive(!isPlanetsTab);
            if (_pickerUncheckAllBtn != null) _pickerUncheckAllBtn.gameObject.SetActive(!isPlanetsTab);
            // Show All only on the Planets tab
            if (_pickerShowAllPlanetsBtn != null) _pickerShowAllPlanetsBtn.gameObject.SetActive(isPlanetsTab);

            if (_customPickerHoveredLabel != null)
            {
                _customPickerHoveredLabel.rectTransform.sizeDelta = new Vector2(-430f, 24f);
                _customPickerHoveredLabel.text = isPlanetsTab ? "Toggle Star / Planet in Finder" : "Bright = Shown • Dimmed = Hidden";
                _customPickerHoveredLabel.color = new Color(0.8f, 0.92f, 1f, 1f);
            }

            // Always called so the tab label's ignore count updates; it rebuilds rows only on the
            // Planets tab.
            RefreshCustomPickerPlanetsList();
            if (!isPlanetsTab)
            {
                RefreshCustomPickerCells();
            }
        }

        /// <summary>
        /// Flips one item's override, reports the resulting visibility in the hover label, and
        /// refreshes cells, menu and data. The saved-snapshot flag is cleared because the filter
        /// has now been edited directly.
        /// </summary>
        private void OnCustomPickerItemClicked(int itemId, string itemName, EItemCategoryFilter itemCategory)
        {
            _hasSavedFinderSnapshot = false;
            _config.ToggleItemOverride(itemId);
            bool isShown = _config.IsItemVisible(itemId, itemCategory);

            if (_customPickerHoveredLabel != null)
            {
                _customPickerHoveredLabel.text = isShown
                    ? $"{itemName} (Shown)"
                    : $"{itemName} (Hidden)";
                _customPickerHoveredLabel.color = isShown ? HealthyColor : WarningColor;
            }

            RefreshCustomPickerCells();
            RefreshOptionsMenuState();
            _forceRefresh = true;
        }

        /// <summary>
        /// Does nothing while the picker is closed. Otherwise it collects the stored item IDs,
        /// shows a cell only if its tab is active and its ID is in that set, and dims shown cells
        /// whose item the filter hides. Cells carry tab 1 or 2, so on tab 3 every cell would be
        /// hidden.
        /// </summary>
        private void RefreshCustomPickerCells()
        {
            if (!_customPickerOpen || _customPickerGo == null) return;

            LogisticsAggregator.CollectStoredItemIds(_storedItemsSet);

            for (int i = 0; i < _customPickerCells.Count; i++)
            {
                var cell = _customPickerCells[i];
                bool visible = cell.TabIndex == _customPickerActiveTab && _storedItemsSet.Contains(cell.ItemId);

                if (cell.CellGo.activeSelf != visible) cell.CellGo.SetActive(visible);

                if (visible)
                {
                    bool itemVisible = _config.IsItemVisible(cell.ItemId, cell.Category);
                    
                    cell.BgImage.color = itemVisible ? new Color(0.16f, 0.32f, 0.48f, 0.96f) : new Color(0.05f, 0.08f, 0.12f, 0.82f);
                    cell.IconImage.color = itemVisible ? Color.white : new Color(0.75f, 0.80f, 0.86f, 0.52f);
                    
                    if (cell.CellOutline != null)
                    {
                        cell.CellOutline.effectColor = itemVisible
                            ? new Color(0.36f, 0.68f, 0.96f, 0.68f)
                            : new Color(0.18f, 0.28f, 0.40f, 0.28f);
                    }
                }
            }
        }

        // ==================== CORE UI BUILDING UTILITIES ====================

        private FilterToggleRow CreateFilterToggleRow(RectTransform parent, EItemCategoryFilter category, string label, float posY)
        {
            GameObject rowGo = new GameObject($"Toggle_{category}",
                typeof(RectTransform),
                typeof(Image),
                typeof(Button));
            
            rowGo.transform.SetParent(parent, false);
            var rowRt = rowGo.GetComponent<RectTransform>();
            rowRt.anchorMin = new Vector2(0f, 1f);
            rowRt.anchorMax = new Vector2(1f, 1f);
            rowRt.pivot = new Vector2(0.5f, 1f);
            rowRt.anchoredPosition = new Vector2(0f, posY);
            rowRt.sizeDelta = new Vector2(-12f, 24f);

            var rowImg = rowGo.GetComponent<Image>();
            rowImg.color = new Color(0.10f, 0.16f, 0.24f, 0.78f);
            var btn = rowGo.GetComponent<Button>();
            var cbs = btn.colors;
            cbs.normalColor = Color.white;
            cbs.highlightedColor = new Color(1.30f, 1.36f, 1.44f, 1f);
            cbs.pressedColor = new Color(0.80f, 0.85f, 0.92f, 1f);
            btn.colors = cbs;

            // Checkbox visual representation
            GameObject checkBoxGo = new GameObject("CheckBox",
                typeof(RectTransform),
                typeof(Image));
            
            checkBoxGo.transform.SetParent(rowRt, false);
            var cbRt = checkBoxGo.GetComponent<RectTransform>();
            cbRt.anchorMin = new Vector2(0f, 0.5f);
            cbRt.anchorMax = new Vector2(0f, 0.5f);
            cbRt.pivot = new Vector2(0f, 0.5f);
            cbRt.anchoredPosition = new Vector2(6f, 0f);
            cbRt.sizeDelta = new Vector2(16f, 16f);

            var cbImg = checkBoxGo.GetComponent<Image>();
            cbImg.color = new Color(0.18f, 0.34f, 0.52f, 1f);
            cbImg.raycastTarget = false;

            Text checkMarkText = CreateText("CheckMark", cbRt, 11, FontStyle.Bold, TextAnchor.MiddleCenter, HealthyColor);
            checkMarkText.rectTransform.anchorMin = Vector2.zero;
            checkMarkText.rectTransform.anchorMax = Vector2.one;
            checkMarkText.rectTransform.sizeDelta = Vector2.zero;
            checkMarkText.text = "✓";

            // Text Label
            var labelText = CreateText("Label", rowRt, 11, FontStyle.Normal, TextAnchor.MiddleLeft, new Color(0.9f, 0.95f, 1f, 1f));
            labelText.rectTransform.anchorMin = new Vector2(0f, 0f);
            labelText.rectTransform.anchorMax = new Vector2(1f, 1f);
            labelText.rectTransform.offsetMin = new Vector2(28f, 0f);
            labelText.rectTransform.offsetMax = new Vector2(-4f, 0f);
            labelText.text = label;

            btn.onClick.AddListener(() => {
                OnCategoryToggleClicked(category);
            });

            return new FilterToggleRow { Category = category, Btn = btn, CheckBoxBg = cbImg, CheckMarkText = checkMarkText, LabelText = labelText };
        }

        /// <summary>
        /// Creates a styled button with a centered label and returns the label through btnText.
        /// anchorRight puts anchor and pivot at the parent's top-right, so a negative x counts from
        /// the right edge; otherwise both are top-left. Every button in the panel and its pop-ups
        /// is made here.
        /// </summary>
        private Button CreateHeaderButton(string name, RectTransform parent, Vector2 anchoredPos, Vector2 size, bool anchorRight, out Text btnText)
        {
            GameObject btnGo = new GameObject(name,
                typeof(RectTransform),
                typeof(Image),
                typeof(Button),
                typeof(Outline));
            
            btnGo.transform.SetParent(parent, false);
            var btnRt = btnGo.GetComponent<RectTransform>();
            float ax = anchorRight ? 1f : 0f;
            btnRt.anchorMin = new Vector2(ax, 1f);
            btnRt.anchorMax = new Vector2(ax, 1f);
            btnRt.pivot = new Vector2(ax, 1f);
            btnRt.anchoredPosition = anchoredPos;
            btnRt.sizeDelta = size;

            var btnImg = btnGo.GetComponent<Image>();
            btnImg.color = new Color(0.15f, 0.26f, 0.39f, 0.96f);

            var btnOutline = btnGo.GetComponent<Outline>();
            btnOutline.effectColor = new Color(0.30f, 0.54f, 0.78f, 0.45f);
            btnOutline.effectDistance = new Vector2(1, -1);

            Button btn = btnGo.GetComponent<Button>();
            var colors = btn.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.3f, 1.35f, 1.42f, 1f);
            colors.pressedColor = new Color(0.8f, 0.85f, 0.92f, 1f);
            btn.colors = colors;

            btnText = CreateText("Text", btnRt, 10, FontStyle.Bold, TextAnchor.MiddleCenter, new Color(0.9f, 0.97f, 1f, 1f));
            btnText.rectTransform.anchorMin = Vector2.zero;
            btnText.rectTransform.anchorMax = Vector2.one;
            btnText.rectTransform.sizeDelta = Vector2.zero;

            return btn;
        }

        /// <summary>
        /// Builds a clickable section header inside the scroll content, full width and 26 high. The
        /// title fills the left 65% and the alert text the right half, so they overlap between 50%
        /// and 65%. The renderers set its position on each pass.
        /// </summary>
        private void CreateSectionHeader(string name, UnityEngine.Events.UnityAction onClickAction,
            out GameObject headerGo, out RectTransform headerRect, out Text titleText, out Text alertText)
        {
            headerGo = new GameObject(name,
                typeof(RectTransform),
                typeof(Image),
                typeof(Button));
            
            headerGo.transform.SetParent(_scrollContentRect, false);
            headerRect = headerGo.GetComponent<RectTransform>();
            headerRect.anchorMin = new Vector2(0f, 1f);
            headerRect.anchorMax = new Vector2(1f, 1f);
            headerRect.pivot = new Vector2(0.5f, 1f);
            headerRect.sizeDelta = new Vector2(0f, SectionHeaderHeight);

            var headerImg = headerGo.GetComponent<Image>();
            headerImg.color = SectionHeaderBgColor;
            headerImg.raycastTarget = true;

            var headerBtn = headerGo.GetComponent<Button>();
            var bcs = headerBtn.colors;
            bcs.normalColor = Color.white;
            bcs.highlightedColor = new Color(1.25f, 1.30f, 1.38f, 1f);
            bcs.pressedColor = new Color(0.82f, 0.87f, 0.94f, 1f);
            headerBtn.colors = bcs;
            headerBtn.onClick.AddListener(onClickAction);

            titleText = CreateText("Title", headerRect, 11, FontStyle.Bold, TextAnchor.MiddleLeft, new Color(0.82f, 0.92f, 1f, 1f));
            titleText.rectTransform.anchorMin = new Vector2(0f, 0f);
            titleText.rectTransform.anchorMax = new Vector2(0.65f, 1f);
            titleText.rectTransform.offsetMin = new Vector2(10f, 0f);
            titleText.rectTransform.offsetMax = Vector2.zero;

            alertText = CreateText("Alert", headerRect, 10, FontStyle.Bold, TextAnchor.MiddleRight, CriticalColor);
            alertText.rectTransform.anchorMin = new Vector2(0.5f, 0f);
            alertText.rectTransform.anchorMax = new Vector2(1f, 1f);
            alertText.rectTransform.offsetMin = Vector2.zero;
            alertText.rectTransform.offsetMax = new Vector2(-10f, 0f);
        }

        /// <summary>
        /// Returns the pooled row at index, creating rows up to it and activating it. Rows past the
        /// last used index are hidden by HideRowsFrom. Each render fills indexes from 0 in display
        /// order, so background parity set at creation keeps rows alternating.
        /// </summary>
        private ItemRowView GetOrCreateRow(int index)
        {
            while (_rowPool.Count <= index)
            {
                _rowPool.Add(CreateRowWidget(_rowPool.Count));
            }
            var v = _rowPool[index];
            if (!v.RootGo.activeSelf) v.RootGo.SetActive(true);
            return v;
        }

        /// <summary>
        /// Builds one 38-high row: a background button, fill bar, hidden hatched transit bar,
        /// 4-wide status stripe, icon, name and meta texts on the left, amount and status texts on
        /// the right, and a hidden mute button. Children are added back to front, so the bars draw
        /// under the stripe, icon and text.
        /// </summary>
        private ItemRowView CreateRowWidget(int index)
        {
            GameObject rowGo = new GameObject($"ItemRow_{index}",
                typeof(RectTransform),
                typeof(Image),
                typeof(Button));
            
            rowGo.transform.SetParent(_scrollContentRect, false);
            RectTransform rowRt = rowGo.GetComponent<RectTransform>();
            rowRt.anchorMin = new Vector2(0f, 1f);
            rowRt.anchorMax = new Vector2(1f, 1f);
            rowRt.pivot = new Vector2(0.5f, 1f);
            rowRt.sizeDelta = new Vector2(0f, RowHeight);

            var bgImg = rowGo.GetComponent<Image>();
            // Background alternates by pool index, even rows slightly lighter.
            Color baseColor = (index % 2 == 0) ? RowEvenBgColor : RowOddBgColor;
            bgImg.color = baseColor;

            Button rowBtn = rowGo.GetComponent<Button>();
            var colors = rowBtn.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.22f, 1.28f, 1.38f, 1f);
            colors.pressedColor = new Color(0.85f, 0.90f, 0.98f, 1f);
            rowBtn.colors = colors;
            // The background image is the button's target graphic, so hover and press tints apply
            // to the whole row.
            rowBtn.targetGraphic = bgImg;

            // Progress / Fill bar
            GameObject fillBarGo = new GameObject("FillBar",
                typeof(RectTransform),
                typeof(Image));
            
            fillBarGo.transform.SetParent(rowRt, false);
            RectTransform fillRt = fillBarGo.GetComponent<RectTransform>();
            fillRt.anchorMin = new Vector2(0f, 0f);
            // Only anchors are used. The bind methods set anchorMax.x to the fill ratio, so the
            // bar's width follows the row's width.
            fillRt.anchorMax = new Vector2(0f, 1f);
            fillRt.pivot = new Vector2(0f, 0.5f);
            fillRt.offsetMin = Vector2.zero;
            fillRt.offsetMax = Vector2.zero;

            var fillImg = fillBarGo.GetComponent<Image>();
            fillImg.color = HealthyFillColor;
            fillImg.raycastTarget = false;

            // Hatched live transit bar (matched colors, starts immediately after fill bar and grows left-to-right)
            GameObject transitBarGo = new GameObject("TransitBar",
                typeof(RectTransform),
                typeof(Image));
                
            transitBarGo.transform.SetParent(rowRt, false);
            RectTransform transitRt = transitBarGo.GetComponent<RectTransform>();
            transitRt.anchorMin = new Vector2(0f, 0f);
            transitRt.anchorMax = new Vector2(0f, 1f);
            transitRt.pivot = new Vector2(0f, 0.5f);
            transitRt.offsetMin = Vector2.zero;
            transitRt.offsetMax = Vector2.zero;

            var transitImg = transitBarGo.GetComponent<Image>();
            transitImg.sprite = GetOrCreateHatchedTransitSprite();
            transitImg.type = Image.Type.Tiled;
            transitImg.color = HealthyTransitColor;
            transitImg.raycastTarget = false;
            // Hidden until a bind method sees an inbound ratio above 0.001.
            transitBarGo.SetActive(false);

            // Status Color Stripe (Left Edge)
            GameObject stripeGo = new GameObject("StatusStripe",
                typeof(RectTransform),
                typeof(Image));
            
            stripeGo.transform.SetParent(rowRt, false);
            RectTransform stripeRt = stripeGo.GetComponent<RectTransform>();
            stripeRt.anchorMin = new Vector2(0f, 0f);
            stripeRt.anchorMax = new Vector2(0f, 1f);
            stripeRt.pivot = new Vector2(0f, 0.5f);
            stripeRt.anchoredPosition = Vector2.zero;
            stripeRt.sizeDelta = new Vector2(4f, 0f);

            var stripeImg = stripeGo.GetComponent<Image>();
            stripeImg.color = HealthyColor;
            stripeImg.raycastTarget = false;

            // Icon
            GameObject iconGo = new GameObject("Icon",
                typeof(RectTransform),
                typeof(Image));
            
            iconGo.transform.SetParent(rowRt, false);
            RectTransform iconRt = iconGo.GetComponent<RectTransform>();
            iconRt.anchorMin = new Vector2(0f, 0.5f);
            iconRt.anchorMax = new Vector2(0f, 0.5f);
            iconRt.pivot = new Vector2(0f, 0.5f);
            iconRt.anchoredPosition = new Vector2(10f, 0f);
            iconRt.sizeDelta = new Vector2(28f, 28f);

            var iconImg = iconGo.GetComponent<Image>();
            iconImg.preserveAspect = true;
            iconImg.raycastTarget = false;

            // Item Name
            Text nameText = CreateText("NameText", rowRt, 12, FontStyle.Bold, TextAnchor.MiddleLeft,
                new Color(0.95f, 0.98f, 1f, 1f));
            nameText.rectTransform.anchorMin = new Vector2(0f, 0.5f);
            nameText.rectTransform.anchorMax = new Vector2(0.64f, 1f);
            nameText.rectTransform.offsetMin = new Vector2(44f, 0f);
            nameText.rectTransform.offsetMax = new Vector2(-4f, -1f);

            // Subtitle Meta (Slots)
            Text metaText = CreateText("MetaText", rowRt, 10, FontStyle.Normal, TextAnchor.MiddleLeft,
                new Color(0.62f, 0.76f, 0.88f, 0.95f));
            metaText.rectTransform.anchorMin = new Vector2(0f, 0f);
            metaText.rectTransform.anchorMax = new Vector2(0.64f, 0.5f);
            metaText.rectTransform.offsetMin = new Vector2(44f, 1f);
            metaText.rectTransform.offsetMax = new Vector2(-4f, 0f);

            // Stored Amounts text
            Text amountText = CreateText("AmountText", rowRt, 12, FontStyle.Bold, TextAnchor.MiddleRight, Color.white);
            amountText.rectTransform.anchorMin = new Vector2(0.55f, 0.5f);
            amountText.rectTransform.anchorMax = new Vector2(1f, 1f);
            amountText.rectTransform.offsetMin = new Vector2(0f, 0f);
            amountText.rectTransform.offsetMax = new Vector2(-10f, -1f);

            // Sub-status text
            Text subStatusText = CreateText("SubStatusText", rowRt, 10, FontStyle.Normal, TextAnchor.MiddleRight,
                new Color(0.7f, 0.82f, 0.92f, 1f));
            subStatusText.rectTransform.anchorMin = new Vector2(0.55f, 0f);
            subStatusText.rectTransform.anchorMax = new Vector2(1f, 0.5f);
            subStatusText.rectTransform.offsetMin = new Vector2(0f, 1f);
            subStatusText.rectTransform.offsetMax = new Vector2(-10f, 0f);

            // Mute Button — starts inactive; only planet location rows activate it.
            GameObject muteBtnGo = new GameObject("MutePlanetBtn",
                typeof(RectTransform),
                typeof(Image),
                typeof(Button),
                typeof(ItemCellHoverHandler));
            
            muteBtnGo.transform.SetParent(rowRt, false);
            RectTransform muteBtnRt = muteBtnGo.GetComponent<RectTransform>();
            muteBtnRt.anchorMin = new Vector2(1f, 0.5f);
            muteBtnRt.anchorMax = new Vector2(1f, 0.5f);
            muteBtnRt.pivot = new Vector2(1f, 0.5f);
            muteBtnRt.anchoredPosition = new Vector2(-4f, 0f);
            muteBtnRt.sizeDelta = new Vector2(15f, 15f);

            var muteBtnImg = muteBtnGo.GetComponent<Image>();
            muteBtnImg.color = new Color(0f, 0f, 0f, 0.01f);

            Button muteBtn = muteBtnGo.GetComponent<Button>();
            var muteColors = muteBtn.colors;
            muteColors.normalColor = Color.white;
            muteColors.highlightedColor = Color.white;
            muteColors.pressedColor = new Color(0.82f, 0.72f, 0.72f, 1f);
            muteBtn.colors = muteColors;

            Color muteBgIdle = new Color(0f, 0f, 0f, 0.01f);
            Color muteBgHover = new Color(0.42f, 0.14f, 0.18f, 0.88f);
            Color muteTxtIdle = new Color(0.62f, 0.74f, 0.86f, 0.32f);
            Color muteTxtHover = new Color(1.0f, 0.80f, 0.84f, 1f);

            // Stretch the 'X' inside the 15x15 box
            Text muteTxt = CreateText("Text", muteBtnRt, 9, FontStyle.Normal, TextAnchor.MiddleCenter, muteTxtIdle);
            muteTxt.rectTransform.anchorMin = Vector2.zero;
            muteTxt.rectTransform.anchorMax = Vector2.one;
            muteTxt.rectTransform.sizeDelta = Vector2.zero;
            muteTxt.text = "✕";

            var muteHover = muteBtnGo.GetComponent<ItemCellHoverHandler>();
            muteHover.OnHoverEnter = () => {
                muteImgHover();
            };
            muteHover.OnHoverExit = () => {
                muteImgIdle();
            };

            // Local functions capture the button image, label and the four colors built just
            // above.
            void muteImgHover()
            {
                muteBtnImg.color = muteBgHover;
                muteTxt.color = muteTxtHover;
            }

            void muteImgIdle()
            {
                muteBtnImg.color = muteBgIdle;
                muteTxt.color = muteTxtIdle;
            }

            // Ensure button is completely hidden on creation to prevent invisible hot zone raycast eating
            muteBtnGo.SetActive(false);

            var view = new ItemRowView
            {
                RootGo = rowGo,
                RootRect = rowRt,
                BgImage = bgImg,
                RowButton = rowBtn,
                MuteBtnGo = muteBtnGo,
                FillBarRect = fillRt,
                FillBarImage = fillImg,
                TransitBarRect = transitRt,
                TransitBarImage = transitImg,
                StatusStripeImage = stripeImg,
                IconImage = iconImg,
                NameText = nameText,
                MetaText = metaText,
                AmountText = amountText,
                SubStatusText = subStatusText
            };

            // Listeners are added once and read the delegates at click time. Rebinding a reused
            // row only needs new OnRowClick and OnMuteClick values, and a null delegate makes the
            // click do nothing.
            rowBtn.onClick.AddListener(() => {
                view.OnRowClick?.Invoke();
            });

            muteBtn.onClick.AddListener(() => {
                view.OnMuteClick?.Invoke();
            });

            return view;
        }

        /// <summary>
        /// Every label is made here with the game font, rich text on for the &lt;color&gt; tags
        /// used in several strings, unbounded overflow unless a caller changes it, and raycasts off
        /// so labels do not block the buttons under them.
        /// </summary>
        private Text CreateText(string name, RectTransform parent, int fontSize, FontStyle style, TextAnchor align, Color color)
        {
            GameObject textGo = new GameObject(name,
                typeof(RectTransform),
                typeof(Text));
            
            textGo.transform.SetParent(parent, false);
            Text text = textGo.GetComponent<Text>();
            text.font = _gameFont;
            text.fontSize = fontSize;
            text.fontStyle = style;
            text.alignment = align;
            text.color = color;
            text.supportRichText = true;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;
            return text;
        }

        // ==================== EVENT ACTIONS ====================

        private void OnTogglePanelCollapseClicked()
        {
            _panelCollapsed = !_panelCollapsed;
            _panelCollapseBtnText.text = _panelCollapsed ? "▶" : "▼";

            if (_panelCollapsed)
            {
                if (_optionsMenuOpen)
                {
                    _optionsMenuOpen = false;
                    _optionsMenuGo.SetActive(false);
                    _optionsBtnText.text = "Filter ▾";
                }
                if (_generalOptionsMenuOpen && _generalOptionsMenuGo != null)
                {
                    _generalOptionsMenuOpen = false;
                    _generalOptionsMenuGo.SetActive(false);
                    _generalOptionsBtnText.text = "Options ▾";
                }
                if (_customPickerOpen && _customPickerGo != null)
                {
                    _customPickerOpen = false;
                    _customPickerGo.SetActive(false);
                }
            }
            _forceRefresh = true;
        }

        private void OnToggleExportsCollapseClicked()
        {
            _exportsCollapsed = !_exportsCollapsed;
            _forceRefresh = true;
        }

        private void OnToggleImportsCollapseClicked()
        {
            _importsCollapsed = !_importsCollapsed;
            _forceRefresh = true;
        }

        /// <summary>
        /// In Finder mode this button is labeled "Pick Item" and toggles the picker. Otherwise it
        /// cycles StarSystemFilterMode through three values, for example 2 + 1 = 3, mod 3 = 0.
        /// </summary>
        private void OnFilterModeButtonClicked()
        {
            if (_finderModeActive)
            {
                ToggleCustomItemPicker();
                return;
            }

            int nextMode = ((int)_config.StarSystemFilterMode.Value + 1) % 3;
            _config.StarSystemFilterMode.Value = (EStarFilterMode)nextMode;
            _forceRefresh = true;
        }

        /// <summary>
        /// Leaves the single-item view but stays in Finder mode. The list scrolls to the top and
        /// the picker, if open, redraws for the restored filter.
        /// </summary>
        private void ReturnToFinderOverview()
        {
            if (_hasSavedFinderSnapshot)
            {
                _hasSavedFinderSnapshot = false;
                // Restoring the snapshot puts back the filter that was in effect before a
                // row click narrowed the view to one item. Without a snapshot, every item is
                // shown.
                _config.ApplyFilterSnapshot(_savedFinderHiddenSnapshot);
            }
            else
            {
                _config.SetCustomItemsAllVisible(true);
            }

            _finderModeActive = true;
            if (_customPickerOpen)
            {
                SetCustomPickerTab(_customPickerActiveTab);
            }
            RefreshOptionsMenuState();
            if (_scrollRect != null) _scrollRect.verticalNormalizedPosition = 1f;
            _forceRefresh = true;
        }

        /// <summary>
        /// Three outcomes. In Finder mode with a saved snapshot or a single checked item, it
        /// returns to the overview. In Finder mode otherwise, it leaves Finder mode. Outside Finder
        /// mode, it expands the panel, closes both drop-downs, enters Finder mode and opens or
        /// refreshes the picker.
        /// </summary>
        private void OnFinderModeButtonClicked()
        {
            if (_finderModeActive)
            {
                // Matches the renderer's label: one checked item shows "← All", anything else "←
                // Back". A saved snapshot survives only renders with exactly one checked item,
                // since RenderGalaxySearchSummary clears the flag otherwise.
                if (_hasSavedFinderSnapshot || _lastFinderCheckedCount == 1)
                {
                    ReturnToFinderOverview();
                    return;
                }

                _finderModeActive = false;
                if (_customPickerOpen)
                {
                    SetCustomPickerTab(_customPickerActiveTab);
                }
                if (_scrollRect != null) _scrollRect.verticalNormalizedPosition = 1f;
                _forceRefresh = true;
                return;
            }

            if (_panelCollapsed)
            {
                _panelCollapsed = false;
                _panelCollapseBtnText.text = "▼";
            }

            if (_optionsMenuOpen)
            {
                _optionsMenuOpen = false;
                _optionsMenuGo.SetActive(false);
                _optionsBtnText.text = "Filter ▾";
            }

            if (_generalOptionsMenuOpen)
            {
                _generalOptionsMenuOpen = false;
                _generalOptionsMenuGo.SetActive(false);
                _generalOptionsBtnText.text = "Options ▾";
            }

            _finderModeActive = true;

            if (!_customPickerOpen)
            {
                ToggleCustomItemPicker();
            }
            else
            {
                SetCustomPickerTab(_customPickerActiveTab);
            }
            _forceRefresh = true;
        }

        /// <summary>
        /// Cycles SortOrder through its three values, shown as "Sort: Alert", "Sort: ID" or "Sort:
        /// Pct ↓".
        /// </summary>
        private void OnSortModeButtonClicked()
        {
            int nextMode = ((int)_config.SortOrder.Value + 1) % 3;
            _config.SortOrder.Value = (ESortOrder)nextMode;
            _forceRefresh = true;
        }

        /// <summary>
        /// Toggles the filter drop-down. Opening it closes the Options drop-down and expands a
        /// collapsed panel, then redraws the menu, because RefreshOptionsMenuState skips a closed
        /// menu.
        /// </summary>
        private void OnOptionsButtonClicked()
        {
            _optionsMenuOpen = !_optionsMenuOpen;
            
            if (_optionsMenuOpen && _generalOptionsMenuOpen)
            {
                _generalOptionsMenuOpen = false;
                _generalOptionsMenuGo.SetActive(false);
                _generalOptionsBtnText.text = "Options ▾";
            }

            if (_optionsMenuOpen && _panelCollapsed)
            {
                _panelCollapsed = false;
                _panelCollapseBtnText.text = "▼";
            }

            _optionsMenuGo.SetActive(_optionsMenuOpen);
            _optionsBtnText.text = _optionsMenuOpen ? "Filter ▴" : "Filter ▾";

            if (_optionsMenuOpen)
            {
                _optionsMenuRect.SetAsLastSibling(); // Ensure dropdown paints above custom picker
                RefreshOptionsMenuState();
            }
        }

        /// <summary>
        /// Mirror of OnOptionsButtonClicked for the Options drop-down: opening closes the filter
        /// menu, expands a collapsed panel, moves it last to draw on top, and redraws its state.
        /// </summary>
        private void OnGeneralOptionsButtonClicked()
        {
            _generalOptionsMenuOpen = !_generalOptionsMenuOpen;

            if (_generalOptionsMenuOpen && _optionsMenuOpen)
            {
                _optionsMenuOpen = false;
                _optionsMenuGo.SetActive(false);
                _optionsBtnText.text = "Filter ▾";
            }

            if (_generalOptionsMenuOpen && _panelCollapsed)
            {
                _panelCollapsed = false;
                _panelCollapseBtnText.text = "▼";
            }

            _generalOptionsMenuGo.SetActive(_generalOptionsMenuOpen);
            _generalOptionsBtnText.text = _generalOptionsMenuOpen ? "Options ▴" : "Options ▾";

            if (_generalOptionsMenuOpen)
            {
                _generalOptionsMenuRect.SetAsLastSibling();
                RefreshGeneralOptionsMenuState();
            }
        }

        /// <summary>
        /// Stores the rate and makes the next update render at once, then redraws the segments.
        /// </summary>
        private void SetRefreshRate(ERefreshRate rate)
        {
            _config.RefreshRate.Value = rate;
            _nextRefreshTime = 0f; // Force immediate pulse on next tick when enabled
            _forceRefresh = true;
            RefreshGeneralOptionsMenuState();
        }

        /// <summary>
        /// Redraws only while the Options menu is open: check marks from each row getter, then the
        /// refresh segments. Paused uses an amber fill and the warning text color, while the other
        /// active rates use blue.
        /// </summary>
        private void RefreshGeneralOptionsMenuState()
        {
            if (!_generalOptionsMenuOpen) return;

            for (int i = 0; i < _generalOptionToggles.Count; i++)
            {
                var row = _generalOptionToggles[i];
                bool isOn = row.Getter();
                row.CheckMarkText.text = isOn ? "✓" : "";
                row.CheckBoxBg.color = isOn ? new Color(0.18f, 0.42f, 0.62f, 1f) : new Color(0.12f, 0.16f, 0.22f, 1f);
                row.LabelText.color = isOn ? new Color(0.92f, 0.96f, 1f, 1f) : new Color(0.50f, 0.58f, 0.68f, 0.85f);
            }

            ERefreshRate active = _config.RefreshRate.Value;

            Color colorSegActive = new Color(0.22f, 0.44f, 0.68f, 0.98f);
            Color colorSegPausedActive = new Color(0.52f, 0.34f, 0.12f, 0.98f);
            Color colorSegIdle = new Color(0.11f, 0.17f, 0.26f, 0.85f);
            Color colorTextActive = new Color(0.95f, 0.99f, 1.0f, 1f);
            Color colorTextIdle = new Color(0.58f, 0.70f, 0.82f, 0.85f);

            if (_refreshFastBtnBg != null) _refreshFastBtnBg.color = (active == ERefreshRate.Fast) ? colorSegActive : colorSegIdle;
            if (_refreshMedBtnBg != null) _refreshMedBtnBg.color = (active == ERefreshRate.Medium) ? colorSegActive : colorSegIdle;
            if (_refreshSlowBtnBg != null) _refreshSlowBtnBg.color = (active == ERefreshRate.Slow) ? colorSegActive : colorSegIdle;
            if (_refreshPausedBtnBg != null) _refreshPausedBtnBg.color = (active == ERefreshRate.Paused) ? colorSegPausedActive : colorSegIdle;

            if (_refreshFastBtnTxt != null) _refreshFastBtnTxt.color = (active == ERefreshRate.Fast) ? colorTextActive : colorTextIdle;
            if (_refreshMedBtnTxt != null) _refreshMedBtnTxt.color = (active == ERefreshRate.Medium) ? colorTextActive : colorTextIdle;
            if (_refreshSlowBtnTxt != null) _refreshSlowBtnTxt.color = (active == ERefreshRate.Slow) ? colorTextActive : colorTextIdle;
            if (_refreshPausedBtnTxt != null) _refreshPausedBtnTxt.color = (active == ERefreshRate.Paused) ? WarningColor : colorTextIdle;
        }

        private void OnCategoryToggleClicked(EItemCategoryFilter category)
        {
            // The Exclude row switches the exclude filter, not a category.
            if (category == EItemCategoryFilter.Exclude100Percent)
            {
                _config.ToggleExcludeEnabled();
                RefreshOptionsMenuState();
                _forceRefresh = true;
                return;
            }

            EItemCategoryFilter current = _config.CategoryFilter;
            // This flips one category bit. For example, a mask of Materials|Components with
            // Components clicked becomes Materials alone. The clicked category is also passed to
            // SetCategoryFilter as the cleared-override argument.
            EItemCategoryFilter nextMask = ((current & category) != 0) ? (current & ~category) : (current | category);
            SetCurrentTargetCategoryFilter(nextMask, category);
        }

        /// <summary>
        /// Applies the mask through config, passing the categories to use as the cleared-override
        /// argument, then refreshes the menu, picker cells and data.
        /// </summary>
        private void SetCurrentTargetCategoryFilter(EItemCategoryFilter mask, EItemCategoryFilter clearedOverrideCategories = EItemCategoryFilter.None)
        {
            _config.SetCategoryFilter(mask, clearedOverrideCategories);
            RefreshOptionsMenuState();
            RefreshCustomPickerCells();
            _forceRefresh = true;
        }

        /// <summary>
        /// Redraws the filter drop-down only while it is open. It updates the scope label, the
        /// Exclude row's wording for its threshold band, each row's check mark from the mask, and
        /// the Ignore Target row's scope and ignore count.
        /// </summary>
        private void RefreshOptionsMenuState()
        {
            if (!_optionsMenuOpen) return;

            EItemCategoryFilter currentMask = _config.CategoryFilter;
            
            bool hasCustom = _config.HasCustomFilter;
            _optionsTargetLabel.text = hasCustom
                ? "Global Filter (Active across Starmap)"
                : "Global Filter (All Shown)";

            // Sync the combined Exclude/Threshold row display
            int thresh = _config.ExcludeFullThresholdPercent.Value;
            if (_excludeRowLabelText != null && _excludeThresholdBtnText != null)
            {
                // Bands: 100 or more shows "100%", 90 to 99 shows "≥90%", below 90 shows ">40%".
                // The last band matches the 41 step of the threshold button.
                if (thresh >= 100) {
                    _excludeRowLabelText.text = "Exclude 100% Entries";
                    _excludeThresholdBtnText.text = "100%";
                } else if (thresh >= 90) {
                    _excludeRowLabelText.text = "Exclude ≥90% (Tapped)";
                    _excludeThresholdBtnText.text = "≥90%";
                } else {
                    _excludeRowLabelText.text = "Exclude >40% (Healthy)";
                    _excludeThresholdBtnText.text = ">40%";
                }
            }

            // Standard Item Category Toggles
            for (int i = 0; i < _filterToggles.Count; i++)
            {
                var row = _filterToggles[i];
                // Each row, the Exclude row included, is checked when its category bit is set in
                // the mask.
                bool active = (currentMask & row.Category) != 0;

                row.CheckMarkText.text = active ? "✓" : "";
                row.CheckBoxBg.color = active ? new Color(0.18f, 0.42f, 0.62f, 1f) : new Color(0.12f, 0.16f, 0.22f, 1f);
                row.LabelText.color = active ? new Color(0.92f, 0.96f, 1f, 1f) : new Color(0.50f, 0.58f, 0.68f, 0.85f);
            }

            // Refresh special Ignore Target row
            if (_ignoreTargetToggleRow != null)
            {
                bool active = _ignoreTargetToggleRow.Getter();
                int ignoredCount = _config.GetIgnoredAstroCount(_lastGalaxySeed);
                // "Star System" when the last target was a star with no planet, otherwise
                // "Planet". With 2 ignored astros the label reads "Ignore Planet in Finder (2
                // ignored)".
                string scopeName = (_lastResolvedStar != null && _lastResolvedPlanet == null) ? "Star System" : "Planet";
                string countStr = ignoredCount > 0 ? $" ({ignoredCount} ignored)" : "";
                _ignoreTargetToggleRow.LabelText.text = $"Ignore {scopeName} in Finder{countStr}";

                _ignoreTargetToggleRow.CheckMarkText.text = active ? "✓" : "";
                _ignoreTargetToggleRow.CheckBoxBg.color = active ? new Color(0.18f, 0.42f, 0.62f, 1f) : new Color(0.12f, 0.16f, 0.22f, 1f);
                _ignoreTargetToggleRow.LabelText.color = active ? WarningColor : new Color(0.92f, 0.96f, 1f, 1f);
            }
        }

        // ==================== DATA & RENDER PIPELINE ====================

        public void RequestImmediateRefresh()
        {
            _forceRefresh = true;
        }

        /// <summary>
        /// Entry point for each starmap update. It hides the panel when the mod is off or the
        /// starmap is inactive, and also when nothing is targeted outside Finder mode. Otherwise it
        /// shows the panel, tracks target changes, and renders the target summary or the galaxy
        /// scan when a refresh is forced or the timer has run out.
        /// </summary>
        public void OnStarmapUpdate(UIStarmap starmap)
        {
            _currentStarmap = starmap;

            if (_config == null || !_config.EnableMod.Value || starmap == null || !starmap.active)
            {
                if (gameObject.activeSelf) gameObject.SetActive(false);
                return;
            }

            ResolveTarget(starmap, out PlanetData targetPlanet, out StarData targetStar);

            // Only hide the panel when no selection at all AND we are not in Finder Mode
            if (!_finderModeActive && targetPlanet == null && targetStar == null)
            {
                if (gameObject.activeSelf) gameObject.SetActive(false);
                _lastTargetAstroId = -1;
                _lastResolvedPlanet = null;
                _lastResolvedStar = null;
                return;
            }

            // Cache last resolved selection so it can be recovered while pointer hovers our panel.
            // Finder Mode still preserves last resolved context for heights/layout restore, but explicit clicks
            // on specific planets inside other star systems will still properly update the context here.
            if (targetPlanet != null || targetStar != null)
            {
                _lastResolvedPlanet = targetPlanet;
                _lastResolvedStar = targetStar;
            }

            if (!gameObject.activeSelf) gameObject.SetActive(true);
            UpdatePanelPosition();

            if (IsPointerOverUI())
            {
                // Sets the game's VFInput.inScrollView flag while the pointer is over the panel or
                // an open pop-up.
                VFInput.inScrollView = true;
            }

            // Detect focus target change, always update target context!
            if (!_finderModeActive)
            {
                if (targetPlanet != null || targetStar != null)
                {
                    int activeAstroId = targetPlanet != null ? targetPlanet.astroId : targetStar.astroId;
                    if (activeAstroId != _lastTargetAstroId)
                    {
                        _lastTargetAstroId = activeAstroId;
                        // The seed is recorded with the new target and paired with astro IDs in
                        // every ignore-list call.
                        _lastGalaxySeed = GameMain.galaxy != null ? GameMain.galaxy.seed : 0;
                        _lastTargetDisplayName = targetPlanet != null ? targetPlanet.displayName : targetStar.displayName + " System";
                        _forceRefresh = true;

                        if (_scrollRect != null) _scrollRect.verticalNormalizedPosition = 1f;
                        if (_optionsMenuOpen) RefreshOptionsMenuState();
                        if (_customPickerOpen) RefreshCustomPickerCells();
                    }
                }
            }

            float currentTime = Time.unscaledTime;
            ERefreshRate rate = _config.RefreshRate.Value;
            // Paused stops only timed refreshes; a forced refresh still renders. The switch below
            // then sets the next due time with the 0.25 default.
            bool refreshDue = (rate != ERefreshRate.Paused) && currentTime >= _nextRefreshTime;
            if (_forceRefresh || refreshDue)
            {
                _forceRefresh = false;
                
                float refreshDelay;
                // Seconds between timed refreshes: Fast 0.1, Slow 1.0, and 0.25 for Medium and any
                // other value.
                switch (rate)
                {
                    case ERefreshRate.Fast: refreshDelay = 0.1f; break;
                    case ERefreshRate.Slow: refreshDelay = 1.0f; break;
                    default: refreshDelay = 0.25f; break;
                }
                _nextRefreshTime = currentTime + refreshDelay;

                if (_finderModeActive)
                {
                    GalaxyItemSearchSummary gSummary = LogisticsAggregator.ScanGalaxyFinder(_config);
                    RenderGalaxySearchSummary(gSummary);
                }
                else
                {
                    // Outside Finder mode one of targetPlanet and targetStar is non-null here,
                    // because the no-target case returned earlier.
                    LogisticsSummary summary = targetPlanet != null
                        ? LogisticsAggregator.AggregatePlanet(targetPlanet, _config)
                        : LogisticsAggregator.AggregateStar(targetStar, _config);
                    RenderSummary(summary);
                }
            }
        }

        /// <summary>
        /// Picks the target by priority and stops at the first hit. The order is: open planet
        /// detail, open star detail, focused planet, focused star, the cached target while the
        /// pointer is over the panel, hovered planet or star when ShowOnHover is on, then the
        /// viewed planet and the viewed star system. At most one output is set.
        /// </summary>
        private void ResolveTarget(UIStarmap starmap, out PlanetData targetPlanet, out StarData targetStar)
        {
            targetPlanet = null;
            targetStar = null;

            if (_uiGame != null)
            {
                if (_uiGame.planetDetail != null && _uiGame.planetDetail.active && _uiGame.planetDetail.planet != null)
                {
                    targetPlanet = _uiGame.planetDetail.planet;
                    return;
                }
                if (_uiGame.starDetail != null && _uiGame.starDetail.active && _uiGame.starDetail.star != null)
                {
                    targetStar = _uiGame.starDetail.star;
                    return;
                }
            }

            if (starmap.focusPlanet != null && starmap.focusPlanet.planet != null)
            {
                targetPlanet = starmap.focusPlanet.planet;
                return;
            }

            if (starmap.focusStar != null && starmap.focusStar.star != null)
            {
                targetStar = starmap.focusStar.star;
                return;
            }

            // This check comes before the hover checks, so moving the pointer onto the panel keeps
            // the last target instead of switching to a hovered body.
            if (IsPointerOverUI())
            {
                if (_lastResolvedPlanet != null || _lastResolvedStar != null)
                {
                    targetPlanet = _lastResolvedPlanet;
                    targetStar = _lastResolvedStar;
                    return;
                }
            }

            if (_config.ShowOnHover.Value)
            {
                if (starmap.mouseHoverPlanet != null && starmap.mouseHoverPlanet.planet != null)
                {
                    targetPlanet = starmap.mouseHoverPlanet.planet;
                    return;
                }

                if (starmap.mouseHoverStar != null && starmap.mouseHoverStar.star != null)
                {
                    targetStar = starmap.mouseHoverStar.star;
                    return;
                }
            }

            if (starmap.viewPlanet != null)
            {
                targetPlanet = starmap.viewPlanet;
                return;
            }

            if (starmap.viewStarSystem != null)
            {
                targetStar = starmap.viewStarSystem;
            }
        }

        /// <summary>
        /// Puts the panel back at the default spot on every update until it has been dragged or a
        /// custom position is restored.
        /// </summary>
        private void UpdatePanelPosition()
        {
            if (_config.UseCustomPosition.Value) return;
            _panelRect.anchoredPosition = new Vector2(StellogisticsConfig.DefaultPosX, StellogisticsConfig.DefaultPosY);
        }

        /// <summary>
        /// Draws one planet's or star's summary. When collapsed it applies the tab layout and
        /// stops. Otherwise it lays out the header, fills the title and info lines, and sets the
        /// mode and sort labels. It then builds either the empty message or the Exports and Imports
        /// sections from pooled rows, and finally sizes content, viewport and panel.
        /// </summary>
        private void RenderSummary(LogisticsSummary summary)
        {
            if (_panelCollapsed)
            {
                _titleText.text = "Stellogistics";
                _titleText.alignment = TextAnchor.MiddleCenter;
                _titleText.rectTransform.anchoredPosition = new Vector2(32f, -8f);
                _titleText.rectTransform.sizeDelta = new Vector2(-38f, 20f);

                _subtitleText.gameObject.SetActive(false);
                _fleetInfoText.gameObject.SetActive(false);
                _filterModeBtn.gameObject.SetActive(false);
                _finderModeBtn.gameObject.SetActive(false);
                _sortModeBtn.gameObject.SetActive(false);
                _optionsBtn.gameObject.SetActive(false);
                _generalOptionsBtn.gameObject.SetActive(false);
                _scrollRect.gameObject.SetActive(false);
                // The grip stays active only during a drag, so a resize that collapsed the panel
                // can still be dragged open.
                _resizeGripGo.SetActive(_isResizing);
                _headerRect.sizeDelta = new Vector2(0f, CollapsedTabHeight);
                _panelRect.sizeDelta = new Vector2(CollapsedTabWidth, CollapsedTabHeight);
                return;
            }

            float panelWidth = _config.PanelWidth.Value;
            float maxScrollHeight = _config.PanelMaxHeight.Value;
            float actualHeaderH = ApplyHeaderLayout(panelWidth, summary.IsStarSystem);

            _subtitleText.gameObject.SetActive(true);
            _fleetInfoText.gameObject.SetActive(true);
            _finderModeBtn.gameObject.SetActive(true);
            _finderModeBtnText.text = "Finder";
            // Finder label and button colors are reset here because RenderGalaxySearchSummary
            // changes them on the same shared buttons.
            _finderModeBtn.GetComponent<Image>().color = new Color(0.15f, 0.26f, 0.39f, 0.96f);
            _filterModeBtn.GetComponent<Image>().color = new Color(0.15f, 0.26f, 0.39f, 0.96f);
            _sortModeBtn.gameObject.SetActive(true);
            _optionsBtn.gameObject.SetActive(true);
            _generalOptionsBtn.gameObject.SetActive(true);
            _resizeGripGo.SetActive(true);

            _titleText.text = summary.TargetName;
            string pauseIndicator = (_config.RefreshRate.Value == ERefreshRate.Paused) ? " • <color=#FFD24C>⏸ Paused</color>" : "";
            _subtitleText.text = summary.TargetSubtitle + pauseIndicator;
            
            // Example: 3 idle and 7 working vessels give "Vessels: 3/10 idle".
            int totalShips = summary.TotalIdleShips + summary.TotalWorkShips;
            string filteredCount = summary.FilteredOutItemCount > 0 
                ? $"  •  {summary.FilteredOutItemCount} filtered" 
                : "";
            _fleetInfoText.text = $"Vessels: {summary.TotalIdleShips}/{totalShips} idle  •  Warpers: {CombinedLogisticsItem.FormatAmount(summary.TotalWarperCount)}{filteredCount}";

            // The star-system mode only applies to star targets, so the button is hidden for
            // planets. ApplyHeaderLayout received the same flag for its stacking threshold.
            _filterModeBtn.gameObject.SetActive(summary.IsStarSystem);
            if (summary.IsStarSystem)
            {
                _filterModeBtnText.text = _config.StarSystemFilterMode.Value switch
                {
                    EStarFilterMode.InterstellarSmart => "Ext Only",
                    EStarFilterMode.NetOutIntraSystem => "Netted",
                    _ => "All Slots"
                };
            }

            _sortModeBtnText.text = _config.SortOrder.Value switch
            {
                ESortOrder.ShortageFirst => "Sort: Alert",
                ESortOrder.ItemId => "Sort: ID",
                _ => "Sort: Pct ↓"
            };

            if (!_scrollRect.gameObject.activeSelf) _scrollRect.gameObject.SetActive(true);

            if (!summary.HasAnySlots)
            {
                _exportsHeaderGo.SetActive(false);
                _importsHeaderGo.SetActive(false);
                HideRowsFrom(0);
                _emptyStateGo.SetActive(true);
                
                if (summary.FilteredOutItemCount > 0)
                {
                    _emptyStateText.text = $"{summary.FilteredOutItemCount} item(s) hidden by Filter.";
                }
                else
                {
                    _emptyStateText.text = summary.HasAnyStations
                        ? "No matching remote supply/demand slots."
                        : "No Interplanetary Logistics Stations built.";
                }

                // The empty state uses the minimum content height with the full configured
                // viewport, no scrollbar, and content scrolled to the top.
                _activeContentHeight = MinScrollHeight;
                
                float actualViewportH = Mathf.Max(MinScrollHeight, maxScrollHeight);
                SetScrollbarActive(false);
                _scrollContentRect.anchoredPosition = Vector2.zero;
                _scrollContentRect.sizeDelta = new Vector2(0f, _activeContentHeight);
                _scrollViewportRect.sizeDelta = new Vector2(0f, actualViewportH);
                _panelRect.sizeDelta = new Vector2(panelWidth, actualHeaderH + actualViewportH);
                _resizeGripGo.transform.SetAsLastSibling();
                return;
            }

            _emptyStateGo.SetActive(false);

            // Content height is worked out before any row is bound, so the scrollbar decision and
            // row width are known first. Each section adds 28 for its header and 40 per row when
            // open, with 4 between sections, and the last row's spacing is dropped. Example: 3
            // exports and 2 imports, both open, give 28 + 120 + 4 + 28 + 80 - 2 = 258.
            float contentHeight = 0f;
            if (summary.Exports.Count > 0)
            {
                contentHeight += 28f;
                if (!_exportsCollapsed)
                    contentHeight += summary.Exports.Count * (RowHeight + RowSpacing);
            }

            if (summary.Imports.Count > 0)
            {
                if (contentHeight > 0f) contentHeight += 4f;
                contentHeight += 28f;
                if (!_importsCollapsed)
                    contentHeight += summary.Imports.Count * (RowHeight + RowSpacing);
            }

            _activeContentHeight = Mathf.Max(MinScrollHeight, Mathf.Max(0f, contentHeight - RowSpacing));
            
            float actualViewportHeight = (_exportsCollapsed && _importsCollapsed)
                ? Mathf.Min(maxScrollHeight, _activeContentHeight)
                : Mathf.Max(MinScrollHeight, maxScrollHeight);

            bool showScroll = _activeContentHeight > (actualViewportHeight + 0.5f);
            
            float contentPaddingR = showScroll ? -8f : 0f;
            // Rows are given the width they will really have, so name truncation in BindRow allows
            // for the scrollbar inset.
            float actualContentWidth = panelWidth + contentPaddingR;

            float curY = 0f;
            int rowWidgetCount = 0;
            int critPct = _config.CriticalThresholdPercent.Value;
            int warnPct = _config.WarningThresholdPercent.Value;

            if (summary.Exports.Count > 0)
            {
                _exportsHeaderGo.SetActive(true);
                _exportsHeaderRect.anchoredPosition = new Vector2(0f, -curY);
                string arrowE = _exportsCollapsed ? "▶" : "▼";
                _exportsHeaderText.text = $"{arrowE} EXPORTS ({summary.Exports.Count})";
                // For example, 2 empty and 1 low export give "2 EMPTY • 1 LOW" in red. With no
                // critical slots the text turns amber.
                _exportsAlertText.text = FormatAlertSummary(summary.CriticalExportCount, summary.WarningExportCount, "EMPTY", "LOW");
                _exportsAlertText.color = summary.CriticalExportCount > 0 ? CriticalColor : WarningColor;
                curY += 28f;

                if (!_exportsCollapsed)
                {
                    for (int i = 0; i < summary.Exports.Count; i++)
                    {
                        // rowWidgetCount runs across both sections, so import rows take the pool
                        // entries after the export rows.
                        var rowView = GetOrCreateRow(rowWidgetCount++);
                        rowView.RootRect.anchoredPosition = new Vector2(0f, -curY);
                        BindRow(rowView, summary.Exports[i], summary.IsStarSystem, actualContentWidth, critPct, warnPct);
                        curY += RowHeight + RowSpacing;
                    }
                }
            }
            else
            {
                _exportsHeaderGo.SetActive(false);
            }

            if (summary.Imports.Count > 0)
            {
                if (curY > 0f) curY += 4f;

                _importsHeaderGo.SetActive(true);
                _importsHeaderRect.anchoredPosition = new Vector2(0f, -curY);
                string arrowI = _importsCollapsed ? "▶" : "▼";
                _importsHeaderText.text = $"{arrowI} IMPORTS ({summary.Imports.Count})";
                _importsAlertText.text = FormatAlertSummary(summary.CriticalImportCount, summary.WarningImportCount, "STARVED", "LOW");
                _importsAlertText.color = summary.CriticalImportCount > 0 ? CriticalColor : WarningColor;
                curY += 28f;

                if (!_importsCollapsed)
                {
                    for (int i = 0; i < summary.Imports.Count; i++)
                    {
                        var rowView = GetOrCreateRow(rowWidgetCount++);
                        rowView.RootRect.anchoredPosition = new Vector2(0f, -curY);
                        BindRow(rowView, summary.Imports[i], summary.IsStarSystem, actualContentWidth, critPct, warnPct);
                        curY += RowHeight + RowSpacing;
                    }
                }
            }
            else
            {
                _importsHeaderGo.SetActive(false);
            }

            // Hides pooled rows left over from a longer earlier render.
            HideRowsFrom(rowWidgetCount);

            SetScrollbarActive(showScroll);
            _scrollContentRect.anchoredPosition = new Vector2(0f, _scrollContentRect.anchoredPosition.y);
            _scrollContentRect.sizeDelta = new Vector2(contentPaddingR, _activeContentHeight);
            _scrollViewportRect.sizeDelta = new Vector2(0f, actualViewportHeight);
            _panelRect.sizeDelta = new Vector2(panelWidth, actualHeaderH + actualViewportHeight);
            // Keeps the grip last among the panel's children, so it draws over the scroll view and
            // gets the pointer first.
            _resizeGripGo.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Builds a section's alert text. For example, (2, 1) gives "2 EMPTY • 1 LOW", (2, 0) gives
        /// "! 2 EMPTY", (0, 3) gives "3 LOW", and (0, 0) gives an empty string.
        /// </summary>
        private static string FormatAlertSummary(int criticalCount, int warningCount, string critLabel, string warnLabel)
        {
            if (criticalCount > 0 && warningCount > 0)
                return $"{criticalCount} {critLabel} • {warningCount} {warnLabel}";
            if (criticalCount > 0)
                return $"! {criticalCount} {critLabel}";
            if (warningCount > 0)
                return $"{warningCount} {warnLabel}";
            return "";
        }

        /// <summary>
        /// Fills a pooled row for one combined item in the standard view: status colors, fill and
        /// transit bars, icon, truncated name, slot meta, amounts and status line. It hides the
        /// mute button, resets the right text insets that BindPlanetLocationRow narrows, and sets
        /// the row click to narrow Finder to this item.
        /// </summary>
        private void BindRow(ItemRowView row, CombinedLogisticsItem item, bool isStarSystem, float rowWidth, int critPct, int warnPct)
        {
            EHealthStatus status = item.GetHealthStatus(critPct, warnPct);

            Color statusColor;
            Color fillColor;
            Color transitColor;
            switch (status)
            {
                case EHealthStatus.Critical:
                    statusColor = CriticalColor;
                    fillColor = CriticalFillColor;
                    transitColor = CriticalTransitColor;
                    break;
                case EHealthStatus.Warning:
                    statusColor = WarningColor;
                    fillColor = WarningFillColor;
                    transitColor = WarningTransitColor;
                    break;
                default:
                    statusColor = HealthyColor;
                    fillColor = HealthyFillColor;
                    transitColor = HealthyTransitColor;
                    break;
            }

            row.StatusStripeImage.color = statusColor;
            row.FillBarImage.color = fillColor;

            // The ratio is clamped to 0..1 before it becomes an anchor, so out-of-range values
            // cannot push the bar past the row.
            float fillRatio = Mathf.Clamp01(item.FillRatio);
            row.FillRatioCached = fillRatio;
            row.FillBarRect.anchorMin = new Vector2(0f, 0f);
            row.FillBarRect.anchorMax = new Vector2(fillRatio, 1f);
            row.FillBarRect.offsetMin = Vector2.zero;
            row.FillBarRect.offsetMax = Vector2.zero;

            // Live in-transit bar visibility / geometry update (bound to live FillRatio values whenever slots are dirty)
            float inboundRatio = _config.ShowInTransitBar.Value ? item.InboundTransitRatio : 0f;
            row.TransitRatioCached = inboundRatio;
            if (inboundRatio > 0.001f)
            {
                if (!row.TransitBarRect.gameObject.activeSelf)
                    row.TransitBarRect.gameObject.SetActive(true);
                
                row.TransitBarImage.color = transitColor;
                row.TransitBarRect.anchorMin = new Vector2(fillRatio, 0f);
                // The transit bar starts where the fill ends and is clamped at the row's right
                // end. For example, fill 0.6 with inbound 0.5 spans 0.6 to 1.0.
                row.TransitBarRect.anchorMax = new Vector2(Mathf.Clamp01(fillRatio + inboundRatio), 1f);
                row.TransitBarRect.offsetMin = Vector2.zero;
                row.TransitBarRect.offsetMax = Vector2.zero;
            }
            else if (row.TransitBarRect.gameObject.activeSelf)
            {
                row.TransitBarRect.gameObject.SetActive(false);
            }

            row.IconImage.sprite = item.Icon;
            row.IconImage.enabled = item.Icon != null;

            // Dynamically truncate item name based on available horizontal space to prevent overlap
            string nameStr = item.ItemName ?? "";
            // About 6.8 units per character after 135 units of fixed space, but never fewer than
            // 18. Width 340 gives round(205 / 6.8) = 30, so a 35-character name becomes 28
            // characters plus "..". Width 240 gives 15, raised to 18.
            int maxNameChars = Mathf.Max(18, Mathf.RoundToInt((rowWidth - 135f) / 6.8f));
            if (nameStr.Length > maxNameChars)
            {
                nameStr = nameStr.Substring(0, maxNameChars - 2) + "..";
            }
            row.NameText.text = nameStr;

            // Active slots (ILS) vs Orbital Collectors (OC)
            int ilsCount = item.SlotCount - item.CollectorSlotCount;
            string metaStr;
            if (item.CollectorSlotCount > 0 && ilsCount > 0)
            {
                metaStr = $"{ilsCount} ILS +{item.CollectorSlotCount} OC";
            }
            else if (item.CollectorSlotCount > 0)
            {
                metaStr = $"{item.CollectorSlotCount} OC";
            }
            else
            {
                metaStr = $"{item.SlotCount} ILS";
            }

            // On a star target, an item spread over several planets gets a planet count in front,
            // such as "3 Planets • 5 ILS".
            if (isStarSystem && item.PlanetCount > 1)
            {
                metaStr = $"{item.PlanetCount} Planets • {metaStr}";
            }

            // Append Hub badge with counterpart import/export amount
            if (item.IsHub)
            {
                // A supply slot's counterpart is an import and a demand slot's is an export. The
                // badge shows that counterpart's formatted HubCounterpartMax.
                string counterpartTypeStr = item.Logic == ELogisticStorage.Supply ? "Imp" : "Exp";
                string counterpartMaxStr = CombinedLogisticsItem.FormatAmount(item.HubCounterpartMax);
                metaStr += $" • <color=#5CE1FF>⇄ Hub ({counterpartTypeStr} {counterpartMaxStr})</color>";
            }

            row.MetaText.text = metaStr;

            string storedStr = CombinedLogisticsItem.FormatAmount(item.StoredCount);
            string maxStr = CombinedLogisticsItem.FormatAmount(item.MaxCount);
            row.AmountText.text = $"{storedStr} / {maxStr}";
            row.AmountText.color = (status == EHealthStatus.Healthy) ? new Color(0.92f, 0.99f, 0.94f, 1f) : statusColor;

            int pct = item.DisplayPercent;
            string prefix = "";

            // Always place low-stock warning prefixes BEFORE percentage so they are positioned immediately before count
            if (status == EHealthStatus.Critical)
            {
                // Critical supply with nothing stored reads "EMPTY", critical demand with nothing
                // stored reads "STARVED", and any other critical or warning state reads "LOW".
                prefix = (item.Logic == ELogisticStorage.Supply)
                    ? (item.StoredCount == 0 ? "EMPTY " : "LOW ")
                    : (item.StoredCount == 0 ? "STARVED " : "LOW ");
            }
            else if (status == EHealthStatus.Warning)
            {
                prefix = "LOW ";
            }

            // Tag slots that have a logistics bottleneck
            string ilsSpeedupTag = item.HasLogisticsBottleneck ? "<color=#FFD24C>⚡+ILS</color> • " : "";

            // Append live inbound/outbound logistics drone order net-change inline!
            string transitInfo = "";
            // Positive orders get a "+" and negative values no added sign. A full line could read
            // "⚡+ILS • LOW 12% (+N)".
            if (item.InTransitOrder != 0)
            {
                string sign = item.InTransitOrder > 0 ? "+" : "";
                transitInfo = $" ({sign}{CombinedLogisticsItem.FormatAmount(item.InTransitOrder)})";
            }

            row.SubStatusText.text = $"{ilsSpeedupTag}{prefix}{pct}%{transitInfo}";
            row.SubStatusText.color = (status == EHealthStatus.Healthy) ? new Color(0.62f, 0.82f, 0.72f, 0.95f) : statusColor;

            int capturedItemId = item.ItemId;

            if (row.MuteBtnGo != null && row.MuteBtnGo.activeSelf) row.MuteBtnGo.SetActive(false);
            
            // Return text anchors to full width since mute buttons are disabled in standard mode
            row.AmountText.rectTransform.offsetMax = new Vector2(-10f, -1f);
            row.SubStatusText.rectTransform.offsetMax = new Vector2(-10f, 0f);
            
            // Standard rows have no mute action; a reused row may still hold one from a Finder
            // render.
            row.OnMuteClick = null;
            // A click saves the current filter if no snapshot is held, enters Finder mode showing
            // only this item, and scrolls to the top. Later clicks keep the first snapshot, so the
            // Finder button can return to the filter from before any narrowing.
            row.OnRowClick = () => {
                if (capturedItemId > 0)
                {
                    if (!_hasSavedFinderSnapshot)
                    {
                        _savedFinderHiddenSnapshot = _config.CreateFilterSnapshot();
                        _hasSavedFinderSnapshot = true;
                    }

                    _finderModeActive = true;
                    _config.SetOnlyItemsVisible(new[] { capturedItemId });
                    if (_customPickerOpen)
                    {
                        SetCustomPickerTab(_customPickerActiveTab);
                    }
                    RefreshOptionsMenuState();
                    if (_scrollRect != null) _scrollRect.verticalNormalizedPosition = 1f;
                    _forceRefresh = true;
                }
            };
        }

        /// <summary>
        /// Finder counterpart of RenderSummary, with the same collapse handling, header and sizing
        /// math. The mode button becomes "Pick Item", the Finder button becomes a back button, and
        /// rows list exporting and importing planets bound by BindPlanetLocationRow.
        /// </summary>
        private void RenderGalaxySearchSummary(GalaxyItemSearchSummary summary)
        {
            if (_panelCollapsed)
            {
                _titleText.text = "Stellogistics";
                _titleText.alignment = TextAnchor.MiddleCenter;
                _titleText.rectTransform.anchoredPosition = new Vector2(32f, -8f);
                _titleText.rectTransform.sizeDelta = new Vector2(-38f, 20f);

                _subtitleText.gameObject.SetActive(false);
                _fleetInfoText.gameObject.SetActive(false);
                _filterModeBtn.gameObject.SetActive(false);
                _finderModeBtn.gameObject.SetActive(false);
                _sortModeBtn.gameObject.SetActive(false);
                _optionsBtn.gameObject.SetActive(false);
                _generalOptionsBtn.gameObject.SetActive(false);
                _scrollRect.gameObject.SetActive(false);
                _resizeGripGo.SetActive(_isResizing);
                _headerRect.sizeDelta = new Vector2(0f, CollapsedTabHeight);
                _panelRect.sizeDelta = new Vector2(CollapsedTabWidth, CollapsedTabHeight);
                return;
            }

            float panelWidth = _config.PanelWidth.Value;
            float maxScrollHeight = _config.PanelMaxHeight.Value;
            // Always uses the five-button stacking threshold because the mode button is shown in
            // Finder.
            float actualHeaderH = ApplyHeaderLayout(panelWidth, true);

            _subtitleText.gameObject.SetActive(true);
            _fleetInfoText.gameObject.SetActive(true);
            _filterModeBtn.gameObject.SetActive(true);
            _filterModeBtnText.text = "Pick Item";
            // The Pick Item button is highlighted while the picker is open.
            _filterModeBtn.GetComponent<Image>().color = _customPickerOpen
                ? new Color(0.24f, 0.46f, 0.70f, 0.98f)
                : new Color(0.15f, 0.26f, 0.39f, 0.96f);
            _finderModeBtn.gameObject.SetActive(true);
            // Stored for OnFinderModeButtonClicked. Any count other than one clears the snapshot
            // flag, so a later return to the overview shows all items rather than an old filter.
            _lastFinderCheckedCount = summary.CheckedItemCount;
            if (summary.CheckedItemCount == 1)
            {
                _finderModeBtnText.text = "← All";
                _finderModeBtn.GetComponent<Image>().color = new Color(0.26f, 0.50f, 0.74f, 0.98f);
            }
            else
            {
                _hasSavedFinderSnapshot = false;
                _finderModeBtnText.text = "← Back";
                _finderModeBtn.GetComponent<Image>().color = new Color(0.22f, 0.40f, 0.62f, 0.98f);
            }
            _sortModeBtn.gameObject.SetActive(true);
            _optionsBtn.gameObject.SetActive(true);
            _generalOptionsBtn.gameObject.SetActive(true);
            _resizeGripGo.SetActive(true);

            int ignoredCountForDisplay = _config.GetIgnoredAstroCount(_lastGalaxySeed);
            // Planet matches hidden by the ignore list are reported first; otherwise the galaxy's
            // total ignored count is shown as "Filtered".
            string ignoreStatus = summary.IgnoredPlanetMatchCount > 0
                ? $" • {summary.IgnoredPlanetMatchCount} Ignored"
                : (ignoredCountForDisplay > 0 ? $" • {ignoredCountForDisplay} Filtered" : "");
            // The Healthy-only wording is used only when excluding full slots is on
            // and the threshold is no more than WarningThresholdPercent + 1. That is the case for
            // the 41 (">40%") setting with a 40% warning level.
            bool showHiddenCount = _config.ExcludeEnabled && _config.ExcludeFullThresholdPercent.Value <= _config.WarningThresholdPercent.Value + 1;
            string pauseIndicator = (_config.RefreshRate.Value == ERefreshRate.Paused) ? " • <color=#FFD24C>⏸ Paused</color>" : "";

            // Active scope summary
            _titleText.text = $"Finder: {summary.ItemName}";
            // With the Healthy-only wording and more than one checked item, the counts are called
            // alerts; otherwise they are plain exporting and importing counts.
            _subtitleText.text = (showHiddenCount && summary.CheckedItemCount != 1)
                ? $"Galaxy Scan • {summary.ExportingPlanets.Count} Export / {summary.ImportingPlanets.Count} Import Alerts{ignoreStatus}{pauseIndicator}"
                : $"Galaxy Scan • {summary.ExportingPlanets.Count} Exporting • {summary.ImportingPlanets.Count} Importing{ignoreStatus}{pauseIndicator}";
            _fleetInfoText.text = "Click row to focus & pin • [✕] to ignore planet";

            _sortModeBtnText.text = _config.SortOrder.Value switch
            {
                ESortOrder.ShortageFirst => "Sort: Alert",
                ESortOrder.ItemId => "Sort: ID",
                _ => "Sort: Pct ↓"
            };

            if (!_scrollRect.gameObject.activeSelf) _scrollRect.gameObject.SetActive(true);

            if (!summary.HasAnyLocations)
            {
                _exportsHeaderGo.SetActive(false);
                _importsHeaderGo.SetActive(false);
                HideRowsFrom(0);
                _emptyStateGo.SetActive(true);
                // Empty messages in order: nothing checked, all matches hidden by the ignore list,
                // all slots excluded as healthy, or no planet has the item.
                if (summary.CheckedItemCount == 0)
                {
                    _emptyStateText.text = "No items checked — click any item(s) in the Picker to locate.";
                }
                else if (summary.IgnoredPlanetMatchCount > 0)
                {
                    _emptyStateText.text = $"{summary.IgnoredPlanetMatchCount} matching planet(s) hidden by Planet Filter (Pick Item → Planets).";
                }
                else
                {
                    _emptyStateText.text = showHiddenCount ? "All checked remote slots are Healthy (>40%)!" : $"No planet exports or imports {summary.ItemName}.";
                }

                _activeContentHeight = MinScrollHeight;
                
                float actualViewportH = Mathf.Max(MinScrollHeight, maxScrollHeight);
                SetScrollbarActive(false);
                _scrollContentRect.anchoredPosition = Vector2.zero;
                _scrollContentRect.sizeDelta = new Vector2(0f, _activeContentHeight);
                _scrollViewportRect.sizeDelta = new Vector2(0f, actualViewportH);
                _panelRect.sizeDelta = new Vector2(panelWidth, actualHeaderH + actualViewportH);
                _resizeGripGo.transform.SetAsLastSibling();
                return;
            }

            _emptyStateGo.SetActive(false);

            float contentHeight = 0f;
            if (summary.ExportingPlanets.Count > 0)
            {
                contentHeight += 28f;
                if (!_exportsCollapsed)
                    contentHeight += summary.ExportingPlanets.Count * (RowHeight + RowSpacing);
            }

            if (summary.ImportingPlanets.Count > 0)
            {
                if (contentHeight > 0f) contentHeight += 4f;
                contentHeight += 28f;
                if (!_importsCollapsed)
                    contentHeight += summary.ImportingPlanets.Count * (RowHeight + RowSpacing);
            }

            _activeContentHeight = Mathf.Max(MinScrollHeight, Mathf.Max(0f, contentHeight - RowSpacing));
            
            float actualViewportHeight = (_exportsCollapsed && _importsCollapsed)
                ? Mathf.Min(maxScrollHeight, _activeContentHeight)
                : Mathf.Max(MinScrollHeight, maxScrollHeight);

            bool showScroll = _activeContentHeight > (actualViewportHeight + 0.5f);
            
            float contentPaddingR = showScroll ? -8f : 0f;
            float actualContentWidth = panelWidth + contentPaddingR;

            float curY = 0f;
            int rowWidgetCount = 0;
            int critPct = _config.CriticalThresholdPercent.Value;
            int warnPct = _config.WarningThresholdPercent.Value;

            if (summary.ExportingPlanets.Count > 0)
            {
                _exportsHeaderGo.SetActive(true);
                _exportsHeaderRect.anchoredPosition = new Vector2(0f, -curY);
                string arrowE = _exportsCollapsed ? "▶" : "▼";
                _exportsHeaderText.text = $"{arrowE} EXPORTING PLANETS ({summary.ExportingPlanets.Count})";
                _exportsAlertText.text = FormatAlertSummary(summary.CriticalExportPlanetCount, summary.WarningExportPlanetCount, "EMPTY", "LOW");
                _exportsAlertText.color = summary.CriticalExportPlanetCount > 0 ? CriticalColor : WarningColor;
                curY += 28f;

                if (!_exportsCollapsed)
                {
                    for (int i = 0; i < summary.ExportingPlanets.Count; i++)
                    {
                        var rowView = GetOrCreateRow(rowWidgetCount++);
                        rowView.RootRect.anchoredPosition = new Vector2(0f, -curY);
                        // The bottleneck flag decides whether each row's label also names the item
                        // and whether its click narrows the filter.
                        BindPlanetLocationRow(rowView, summary.ExportingPlanets[i], summary.IsBottleneckScan, actualContentWidth, critPct, warnPct);
                        curY += RowHeight + RowSpacing;
                    }
                }
            }
            else
            {
                _exportsHeaderGo.SetActive(false);
            }

            if (summary.ImportingPlanets.Count > 0)
            {
                if (curY > 0f) curY += 4f;

                _importsHeaderGo.SetActive(true);
                _importsHeaderRect.anchoredPosition = new Vector2(0f, -curY);
                string arrowI = _importsCollapsed ? "▶" : "▼";
                _importsHeaderText.text = $"{arrowI} IMPORTING PLANETS ({summary.ImportingPlanets.Count})";
                _importsAlertText.text = FormatAlertSummary(summary.CriticalImportPlanetCount, summary.WarningImportPlanetCount, "STARVED", "LOW");
                _importsAlertText.color = summary.CriticalImportPlanetCount > 0 ? CriticalColor : WarningColor;
                curY += 28f;

                if (!_importsCollapsed)
                {
                    for (int i = 0; i < summary.ImportingPlanets.Count; i++)
                    {
                        var rowView = GetOrCreateRow(rowWidgetCount++);
                        rowView.RootRect.anchoredPosition = new Vector2(0f, -curY);
                        BindPlanetLocationRow(rowView, summary.ImportingPlanets[i], summary.IsBottleneckScan, actualContentWidth, critPct, warnPct);
                        curY += RowHeight + RowSpacing;
                    }
                }
            }
            else
            {
                _importsHeaderGo.SetActive(false);
            }

            HideRowsFrom(rowWidgetCount);

            SetScrollbarActive(showScroll);
            _scrollContentRect.anchoredPosition = new Vector2(0f, _scrollContentRect.anchoredPosition.y);
            _scrollContentRect.sizeDelta = new Vector2(contentPaddingR, _activeContentHeight);
            _scrollViewportRect.sizeDelta = new Vector2(0f, actualViewportHeight);
            _panelRect.sizeDelta = new Vector2(panelWidth, actualHeaderH + actualViewportHeight);
            _resizeGripGo.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Fills a pooled row for one planet entry in Finder mode. It draws the same colors, bars
        /// and status line as BindRow, but the name is the planet, plus the item in a bottleneck
        /// scan, and the meta text starts with the star name. It shows the mute button, which adds
        /// the planet to the ignore list.
        /// </summary>
        private void BindPlanetLocationRow(ItemRowView row, PlanetItemLocationEntry entry, bool isBottleneckScan, float rowWidth, int critPct, int warnPct)
        {
            CombinedLogisticsItem item = entry.Item;
            EHealthStatus status = item.GetHealthStatus(critPct, warnPct);

            Color statusColor;
            Color fillColor;
            Color transitColor;
            switch (status)
            {
                case EHealthStatus.Critical:
                    statusColor = CriticalColor;
                    fillColor = CriticalFillColor;
                    transitColor = CriticalTransitColor;
                    break;
                case EHealthStatus.Warning:
                    statusColor = WarningColor;
                    fillColor = WarningFillColor;
                    transitColor = WarningTransitColor;
                    break;
                default:
                    statusColor = HealthyColor;
                    fillColor = HealthyFillColor;
                    transitColor = HealthyTransitColor;
                    break;
            }

            row.StatusStripeImage.color = statusColor;
            row.FillBarImage.color = fillColor;

            float fillRatio = Mathf.Clamp01(item.FillRatio);
            row.FillRatioCached = fillRatio;
            row.FillBarRect.anchorMin = new Vector2(0f, 0f);
            row.FillBarRect.anchorMax = new Vector2(fillRatio, 1f);
            row.FillBarRect.offsetMin = Vector2.zero;
            row.FillBarRect.offsetMax = Vector2.zero;

            // Live in-transit bar visibility / geometry update (bound to live FillRatio values whenever slots are dirty)
            float inboundRatio = _config.ShowInTransitBar.Value ? item.InboundTransitRatio : 0f;
            row.TransitRatioCached = inboundRatio;
            if (inboundRatio > 0.001f)
            {
                if (!row.TransitBarRect.gameObject.activeSelf)
                    row.TransitBarRect.gameObject.SetActive(true);
                
                row.TransitBarImage.color = transitColor;
                row.TransitBarRect.anchorMin = new Vector2(fillRatio, 0f);
                row.TransitBarRect.anchorMax = new Vector2(Mathf.Clamp01(fillRatio + inboundRatio), 1f);
                row.TransitBarRect.offsetMin = Vector2.zero;
                row.TransitBarRect.offsetMax = Vector2.zero;
            }
            else if (row.TransitBarRect.gameObject.activeSelf)
            {
                row.TransitBarRect.gameObject.SetActive(false);
            }

            row.IconImage.sprite = item.Icon;
            row.IconImage.enabled = item.Icon != null;

            // Dynamically truncate planet/name descriptions to fit without crossing over Meta text
            string lineLabel = isBottleneckScan
                ? $"{entry.PlanetName} • {item.ItemName}"
                : $"▸ {entry.PlanetName}";
            int maxNameChars = Mathf.Max(18, Mathf.RoundToInt((rowWidth - 135f) / 6.8f));
            if (lineLabel.Length > maxNameChars)
            {
                lineLabel = lineLabel.Substring(0, maxNameChars - 2) + "..";
            }
            row.NameText.text = lineLabel;

            // Active slots (ILS) vs Orbital Collectors (OC)
            int ilsCount = item.SlotCount - item.CollectorSlotCount;
            string countStr;
            if (item.CollectorSlotCount > 0 && ilsCount > 0)
            {
                countStr = $"{ilsCount} ILS +{item.CollectorSlotCount} OC";
            }
            else if (item.CollectorSlotCount > 0)
            {
                countStr = $"{item.CollectorSlotCount} OC";
            }
            else
            {
                countStr = $"{item.SlotCount} ILS";
            }

            // Collapse redundant star prefix when the star name is already at the start of the planet label
            if (item.IsHub)
            {
                string counterpartTypeStr = item.Logic == ELogisticStorage.Supply ? "Imp" : "Exp";
                string counterpartMaxStr = CombinedLogisticsItem.FormatAmount(item.HubCounterpartMax);
                string hubBadge = $"<color=#5CE1FF>⇄ Hub ({counterpartTypeStr} {counterpartMaxStr})</color>";
                // The star name is dropped only for hub rows narrower than 370 whose planet name
                // starts with the star name, ignoring case; for example, star "Alpha" and planet
                // "Alpha II". Non-hub rows always keep the star name.
                bool isRedundant = rowWidth < 370f &&
                                   !string.IsNullOrEmpty(entry.StarName) &&
                                   !string.IsNullOrEmpty(entry.PlanetName) &&
                                   entry.PlanetName.StartsWith(entry.StarName, StringComparison.OrdinalIgnoreCase);
                
                row.MetaText.text = isRedundant 
                    ? $"{countStr} • {hubBadge}"
                    : $"{entry.StarName} • {countStr} • {hubBadge}";
            }
            else
            {
                row.MetaText.text = $"{entry.StarName} • {countStr}";
            }

            string storedStr = CombinedLogisticsItem.FormatAmount(item.StoredCount);
            string maxStr = CombinedLogisticsItem.FormatAmount(item.MaxCount);
            row.AmountText.text = $"{storedStr} / {maxStr}";
            row.AmountText.color = (status == EHealthStatus.Healthy) ? new Color(0.92f, 0.99f, 0.94f, 1f) : statusColor;

            int pct = item.DisplayPercent;
            string prefix = "";
            if (status == EHealthStatus.Critical)
            {
                prefix = (item.Logic == ELogisticStorage.Supply)
                    ? (item.StoredCount == 0 ? "EMPTY " : "LOW ")
                    : (item.StoredCount == 0 ? "STARVED " : "LOW ");
            }
            else if (status == EHealthStatus.Warning)
            {
                prefix = "LOW ";
            }

            string ilsSpeedupTag = item.HasLogisticsBottleneck ? "<color=#FFD24C>⚡+ILS</color> • " : "";

            // Append live inbound/outbound logistics drone order net-change inline!
            string transitInfo = "";
            if (item.InTransitOrder != 0)
            {
                string sign = item.InTransitOrder > 0 ? "+" : "";
                transitInfo = $" ({sign}{CombinedLogisticsItem.FormatAmount(item.InTransitOrder)})";
            }

            row.SubStatusText.text = $"{ilsSpeedupTag}{prefix}{pct}%{transitInfo}";
            row.SubStatusText.color = (status == EHealthStatus.Healthy) ? new Color(0.62f, 0.82f, 0.72f, 0.95f) : statusColor;

            // Make room for the mute button on the right side of amounts
            row.AmountText.rectTransform.offsetMax = new Vector2(-22f, -1f);
            row.SubStatusText.rectTransform.offsetMax = new Vector2(-22f, 0f);

            // Show the mute button on planet location rows
            if (row.MuteBtnGo != null && !row.MuteBtnGo.activeSelf)
                row.MuteBtnGo.SetActive(true);

            PlanetData capturedPlanet = entry.Planet;
            int capturedItemId = item.ItemId;

            // Row click navigates to the planet
            row.OnRowClick = () => {
                if (isBottleneckScan && capturedItemId > 0)
                {
                    if (!_hasSavedFinderSnapshot)
                    {
                        _savedFinderHiddenSnapshot = _config.CreateFilterSnapshot();
                        _hasSavedFinderSnapshot = true;
                    }

                    _config.SetOnlyItemsVisible(new[] { capturedItemId });
                    if (_customPickerOpen)
                    {
                        SetCustomPickerTab(_customPickerActiveTab);
                    }
                    RefreshOptionsMenuState();
                    if (_scrollRect != null) _scrollRect.verticalNormalizedPosition = 1f;
                    _forceRefresh = true;
                }
                SelectAndNavigateToPlanet(capturedPlanet);
            };

            // [✕] button click → add planet to Custom Picker's Ignored list
            row.OnMuteClick = () => {
                if (capturedPlanet != null)
                {
                    _config.SetAstroIgnored(_lastGalaxySeed, capturedPlanet.astroId, true);
                    RefreshCustomPickerPlanetsList();
                    RefreshOptionsMenuState();
                    _forceRefresh = true;
                }
            };
        }

        /// <summary>
        /// Selects the given planet: sets the navigation indicator and
        /// focuses the starmap view on the planet (or its star).
        /// </summary>
        private void SelectAndNavigateToPlanet(PlanetData planet)
        {
            if (planet == null) return;

            // 1. Highlight the destination on the navigation indicator
            if (GameMain.mainPlayer?.navigation != null)
                GameMain.mainPlayer.navigation.indicatorAstroId = planet.astroId;

            // 2. Switch the game's starmap view to the planet (click 1).
            if (_currentStarmap != null)
            {
                UIStarmapPlanet planetUI = null;
                if (_currentStarmap.planetUIs != null)
                {
                    // Linear searches find the UI element for the planet and the one for its star.
                    // The planet's element is preferred, and the star's is used only when the
                    // planet has none.
                    for (int i = 0; i < _currentStarmap.planetUIs.Length; i++)
                    {
                        var candidate = _currentStarmap.planetUIs[i];
                        if (candidate != null && candidate.planet == planet) { planetUI = candidate; break; }
                    }
                }

                UIStarmapStar starUI = null;
                if (planet.star != null && _currentStarmap.starUIs != null)
                {
                    for (int i = 0; i < _currentStarmap.starUIs.Length; i++)
                    {
                        var candidate = _currentStarmap.starUIs[i];
                        if (candidate != null && candidate.star == planet.star) { starUI = candidate; break; }
                    }
                }

                // Highlight focus boundaries and let the game handle its native navigation/view switch
                if (planetUI != null)
                {
                    // Only one focus is left set: the planet here, the star in the branch below.
                    _currentStarmap.focusPlanet = planetUI;
                    _currentStarmap.focusStar = null;
                    // First click changes to target view
                    _currentStarmap.OnCursorFunction2Click(0);
                }
                else if (starUI != null)
                {
                    _currentStarmap.focusStar = starUI;
                    _currentStarmap.focusPlanet = null;
                    _currentStarmap.OnCursorFunction2Click(0);
                }
            }
        }

        /// <summary>
        /// Deactivates pooled rows from startIndex on; the rows are kept for reuse.
        /// </summary>
        private void HideRowsFrom(int startIndex)
        {
            for (int i = startIndex; i < _rowPool.Count; i++)
            {
                if (_rowPool[i].RootGo.activeSelf) _rowPool[i].RootGo.SetActive(false);
            }
        }

        /// <summary>
        /// Handles to one pooled row's widgets plus its current click actions. The bind methods
        /// rewrite the visible fields and both actions on each render.
        /// </summary>
        private class ItemRowView
        {
            public GameObject RootGo;
            public RectTransform RootRect;
            public Image BgImage;
            public Button RowButton;
            public Action OnRowClick;
            public GameObject MuteBtnGo;
            public Action OnMuteClick;
            public RectTransform FillBarRect;
            public Image FillBarImage;
            /// <summary>
            /// Clamped ratios last applied to the fill and transit bars by a bind method.
            /// </summary>
            public float FillRatioCached;
            public RectTransform TransitBarRect;
            public Image TransitBarImage;
            public float TransitRatioCached;
            public Image StatusStripeImage;
            public Image IconImage;
            public Text NameText;
            public Text MetaText;
            public Text AmountText;
            public Text SubStatusText;
        }

        /// <summary>
        /// Handles to one pooled planet filter row. OnClick is replaced on each list refresh and
        /// called by the row's single button listener.
        /// </summary>
        private class PlanetFilterRowView
        {
            public GameObject RootGo;
            public RectTransform RootRect;
            public Image BgImage;
            public Button Btn;
            public Image CheckBoxBg;
            public Text CheckMarkText;
            public Text NameText;
            public Text MetaText;
            public Action OnClick;
        }

        /// <summary>
        /// Getter supplies the checked state when a menu redraws; the other fields are the row's
        /// widgets.
        /// </summary>
        private class GeneralToggleRow
        {
            public Func<bool> Getter;
            public Action Toggler;
            public Button Btn;
            public Image CheckBoxBg;
            public Text CheckMarkText;
            public Text LabelText;
        }

        /// <summary>
        /// Category is the mask bit this row tests and flips; the Exclude row carries
        /// Exclude100Percent.
        /// </summary>
        private class FilterToggleRow
        {
            public EItemCategoryFilter Category;
            public Button Btn;
            public Image CheckBoxBg;
            public Text CheckMarkText;
            public Text LabelText;
        }

        /// <summary>
        /// TabIndex is 1 for grid page 1 and 2 for later pages, and is compared with
        /// _customPickerActiveTab. The images and outline are recolored by
        /// RefreshCustomPickerCells.
        /// </summary>
        private class CustomPickerCell
        {
            public int ItemId;
            public string ItemName;
            public EItemCategoryFilter Category;
            public int TabIndex;
            public GameObject CellGo;
            public Image BgImage;
            public Image IconImage;
            public Outline CellOutline;
        }
    }
}
