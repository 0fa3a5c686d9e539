/*
 * Supplies the mod's user-visible text in five languages: English, Chinese, French, German and
 * Japanese. GetLanguage maps the game's language code to EModLanguage. Each string property or
 * formatter then either passes its five translations to Pick or switches on the language itself
 * when word order or number placement differs. Nothing is cached, so every read maps the language
 * again and rebuilds the text, and callers can read members in any order. Some formatters also
 * insert counts, percentages, item names and Unity rich-text color tags.
 */
using UnityEngine;

namespace Stellogistics
{
    /// <summary>
    /// Static and without fields: the only input shared by every member is
    /// Localization.CurrentLanguageLCID, read through GetLanguage each time CurrentLanguage is
    /// accessed.
    /// </summary>
    public static class ModLocalization
    {
        // Detected display language
        public static EModLanguage CurrentLanguage => GetLanguage();

        // CJK locales (Chinese, Japanese) have no real italic / oblique typeface,
        // so those languages always get FontStyle.Normal.
        public static bool IsCJK {
            // Reads CurrentLanguage once into a local so both comparisons test the same mapped
            // value instead of mapping the LCID twice.
            get {
                var lang = CurrentLanguage;
                return lang == EModLanguage.Chinese || lang == EModLanguage.Japanese;
            }
        }

        // Returns the style we should actually apply. CJK always Normal.
        public static FontStyle EffectiveFontStyle(FontStyle baseStyle) {
            // Any style passed in, bold included, collapses to Normal for Chinese and Japanese.
            // For example, FontStyle.BoldAndItalic returns Normal in Japanese but comes back
            // unchanged in German.
            return IsCJK ? FontStyle.Normal : baseStyle;
        }

        // Map the game's current language LCID to one of our supported EModLanguage.
        // Falls back to English for any language we don't ship translations for.
        public static EModLanguage GetLanguage() {
            // The LCID is matched exactly, so only these four codes select a translation. A
            // regional variant with its own code, such as a Chinese locale other than the one
            // listed, takes the English default.
            int lcid = Localization.CurrentLanguageLCID;
            switch (lcid) {
                case 2052: return EModLanguage.Chinese;     // zh-CN
                case 1036: return EModLanguage.French;      // fr-FR
                case 1031: return EModLanguage.German;      // de-DE
                case 1041: return EModLanguage.Japanese;    // ja-JP
                default:   return EModLanguage.English;     // fallback for any other LCID (incl. unset 0)
            }
        }

        // Helper pick string syntax
        public static string Pick(string en, string zh, string fr, string de, string ja) {
            // Callers must pass the arguments in the order English, Chinese, French, German,
            // Japanese; two swapped arguments show the wrong language with no error. An
            // EModLanguage value without a case here returns the English argument.
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return zh;
                case EModLanguage.French: return fr;
                case EModLanguage.German: return de;
                case EModLanguage.Japanese: return ja;
                default: return en;
            }
        }

        // ==========================================
        // MAIN STARMAP WINDOW TOOLBAR
        // ==========================================
        public static string BtnFinder => Pick("Finder", "查找", "Chercher", "Finder", "検索");
        public static string BtnBack => Pick("← Back", "← 返回", "← Retour", "← Zurück", "← 戻る");
        public static string BtnAll => Pick("← All", "← 全部", "← Tout", "← Alle", "← 全て");
        /// <summary>
        /// open true gives the upward triangle and false the downward one. For example,
        /// FilterBtnLabel(true) in French gives "Filtre ▴".
        /// </summary>
        public static string FilterBtnLabel(bool open) => open 
            ? Pick("Filter ▴", "筛选 ▴", "Filtre ▴", "Filter ▴", "フィルタ ▴")
            : Pick("Filter ▾", "筛选 ▾", "Filtre ▾", "Filter ▾", "フィルタ ▾");
        /// <summary>
        /// Same open and closed arrow convention as FilterBtnLabel.
        /// </summary>
        public static string OptionsBtnLabel(bool open) => open
            ? Pick("Options ▴", "选项 ▴", "Options ▴", "Optionen ▴", "設定 ▴")
            : Pick("Options ▾", "选项 ▾", "Options ▾", "Optionen ▾", "設定 ▾");

        /// <summary>
        /// ShortageFirst and ItemId have their own labels; any other ESortOrder value falls to the
        /// percentage-descending label.
        /// </summary>
        public static string SortBtnLabel(ESortOrder order) {
            switch (order) {
                case ESortOrder.ShortageFirst: return Pick("Sort: Alert", "排序: 警报", "Tri: Alerte", "Sort: Alarm", "順: 警告");
                case ESortOrder.ItemId: return Pick("Sort: ID", "排序: ID", "Tri: ID", "Sort: ID", "順: ID");
                default: return Pick("Sort: Pct ↓", "排序: 比例↓", "Tri: % ↓", "Sort: % ↓", "順: 割合↓");
            }
        }

        /// <summary>
        /// InterstellarSmart and NetOutIntraSystem are named explicitly, and every other mode gets
        /// the all-slots label.
        /// </summary>
        public static string StarFilterBtnLabel(EStarFilterMode mode) {
            switch (mode) {
                case EStarFilterMode.InterstellarSmart: return Pick("Ext Only", "仅星际", "Ext. seul.", "Nur Ext.", "星間のみ");
                case EStarFilterMode.NetOutIntraSystem: return Pick("Netted", "净差值", "Net", "Netto", "純収支");
                default: return Pick("All Slots", "全部槽位", "Tous empl.", "Alle Slots", "全スロット");
            }
        }

        /// <summary>
        /// Longer counterpart of StarFilterBtnLabel, using the same mode-to-case mapping; keep both
        /// switches covering the same modes so the button and the subtitle agree.
        /// </summary>
        public static string StarFilterSubtitleMode(EStarFilterMode mode) {
            switch (mode) {
                case EStarFilterMode.InterstellarSmart: return Pick("Interstellar", "星际贸易", "Interstellaire", "Interstellar", "星間輸送");
                case EStarFilterMode.NetOutIntraSystem: return Pick("Netted", "星系净值", "Compensation", "Saldiert", "星系内相殺");
                default: return Pick("All Remote", "全部星际槽", "Tous distants", "Alle Remote", "全リモート");
            }
        }

        // Unknown Planet / System title formatter
        public static string UnknownPlanet => Pick("Unknown Planet", "未知行星", "Planète inconnue", "Unbekannter Planet", "未知の惑星");
        public static string UnknownSystem => Pick("Unknown System", "未知星系", "Système inconnu", "Unbekanntes System", "未知の星系");
        /// <summary>
        /// Word order differs by language, so this switches instead of using Pick. French puts the
        /// word before the name, German joins it with a hyphen, and the others append it after a
        /// space. For a star named Alpha, German gives "Alpha-System" and French "Système Alpha".
        /// </summary>
        public static string StarSystemTitle(string starName) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return starName + " 星系";
                case EModLanguage.French: return "Système " + starName;
                case EModLanguage.German: return starName + "-System";
                case EModLanguage.Japanese: return starName + " 星系";
                default: return starName + " System";
            }
        }
        /// <summary>
        /// Bare nouns for callers that build their own labels; StarSystemTitle, PlanetsCount and
        /// ColonizedPlanetsCount carry their own copies of these words.
        /// </summary>
        public static string PlanetWord => Pick("Planet", "行星", "Planète", "Planet", "惑星");
        public static string SystemWord => Pick("System", "星系", "Système", "System", "星系");

        /// <summary>
        /// The number comes before the noun in all five languages; only the noun changes, and the
        /// same noun is used whatever the count.
        /// </summary>
        public static string PlanetsCount(int count) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return $"{count} 颗行星";
                case EModLanguage.French: return $"{count} Planètes";
                case EModLanguage.German: return $"{count} Planeten";
                case EModLanguage.Japanese: return $"{count} 惑星";
                default: return $"{count} Planets";
            }
        }

        /// <summary>
        /// Formats colonized/total before the noun. For example, colonized 3 and total 7 give "3/7
        /// Planeten" in German.
        /// </summary>
        public static string ColonizedPlanetsCount(int colonized, int total) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return $"{colonized}/{total} 颗行星";
                case EModLanguage.French: return $"{colonized}/{total} Planètes";
                case EModLanguage.German: return $"{colonized}/{total} Planeten";
                case EModLanguage.Japanese: return $"{colonized}/{total} 惑星";
                default: return $"{colonized}/{total} Planets";
            }
        }

        /// <summary>
        /// Starts with a separator so it can be appended straight after other text, as
        /// FinderSubtitle does. The color tag is Unity rich text and renders as color only where
        /// the target text has rich text enabled.
        /// </summary>
        public static string PausedSuffix => Pick(
            " • <color=#FFD24C>⏸ Paused</color>",
            " • <color=#FFD24C>⏸ 已暂停</color>",
            " • <color=#FFD24C>⏸ En pause</color>",
            " • <color=#FFD24C>⏸ Pausiert</color>",
            " • <color=#FFD24C>⏸ 一時停止</color>");

        /// <summary>
        /// Builds the fleet status line from the shown and total ship counts, the idle flag, the
        /// warper count and the number of ships removed by a filter. In English, with shownShips 3,
        /// totalShips 10, showIdle false and filteredOutCount 0, the result is "Vessels: 3/10 on
        /// route  •  Warpers: " followed by CombinedLogisticsItem.FormatAmount(warpers).
        /// </summary>
        public static string FleetInfoLine(int shownShips, int totalShips, bool showIdle, int warpers, int filteredOutCount) {
            // showIdle chooses which state word follows the ship counts.
            string state = showIdle
                ? Pick("idle", "空闲", "inactifs", "inaktiv", "待機中")
                : Pick("on route", "航行中", "en route", "unterwegs", "航行中");
            
            string labelV = Pick("Vessels", "运输船", "Vaisseaux", "Schiffe", "輸送船");
            string labelW = Pick("Warpers", "翘曲器", "Distorsions", "Warper", "ワーパー");
            
            // The filtered segment is added only when filteredOutCount is positive; zero or a
            // negative count leaves the line ending after the warper amount. Each language branch
            // carries its own leading separator.
            string filteredOut = filteredOutCount > 0 
                ? (CurrentLanguage == EModLanguage.Chinese ? $"  •  已隐藏 {filteredOutCount}" 
                     : CurrentLanguage == EModLanguage.French ? $"  •  {filteredOutCount} filtré(s)" 
                     : CurrentLanguage == EModLanguage.German ? $"  •  {filteredOutCount} gefiltert" 
                     : CurrentLanguage == EModLanguage.Japanese ? $"  •  {filteredOutCount} 非表示" 
                     : $"  •  {filteredOutCount} filtered")
                : "";

            // Ship counts are printed as raw integers, while warpers go through
            // CombinedLogisticsItem.FormatAmount.
            return $"{labelV}: {shownShips}/{totalShips} {state}  •  {labelW}: {CombinedLogisticsItem.FormatAmount(warpers)}{filteredOut}";
        }

        // Finder Sticky Commands Header & Label
        public static string FinderHeaderTitle(string itemName) => Pick("Finder", "查找", "Chercher", "Finder", "検索") + ": " + itemName;

        /// <summary>
        /// Chooses between alert wording and plain export/import wording, then appends an
        /// ignored-or-filtered segment and an optional paused marker.
        /// </summary>
        public static string FinderSubtitle(int expCount, int impCount, bool onlyBottlenecks, int checkedItemCount, int ignoredMatches, int totalIgnored, bool isPaused) {
            // ignoredMatches takes priority: when it is positive, totalIgnored is not shown at
            // all. totalIgnored appears only when ignoredMatches is zero or less and totalIgnored
            // is positive; otherwise the segment is empty. For example, ignoredMatches 0 with
            // totalIgnored 4 in English gives " • 4 Filtered".
            string ignored = ignoredMatches > 0 
                ? (CurrentLanguage == EModLanguage.Chinese ? $" • {ignoredMatches} 已忽略" 
                     : CurrentLanguage == EModLanguage.French ? $" • {ignoredMatches} ignoré(s)" 
                     : CurrentLanguage == EModLanguage.German ? $" • {ignoredMatches} ignoriert" 
                     : CurrentLanguage == EModLanguage.Japanese ? $" • {ignoredMatches} 除外" 
                     : $" • {ignoredMatches} Ignored")
                : (totalIgnored > 0 
                    ? (CurrentLanguage == EModLanguage.Chinese ? $" • {totalIgnored} 已筛选" 
                         : CurrentLanguage == EModLanguage.French ? $" • {totalIgnored} filtré(s)" 
                         : CurrentLanguage == EModLanguage.German ? $" • {totalIgnored} gefiltert" 
                         : CurrentLanguage == EModLanguage.Japanese ? $" • {totalIgnored} フィルタ済" 
                         : $" • {totalIgnored} Filtered")
                    : "");

            // Reuses PausedSuffix, which already begins with its own separator and color tag.
            string suffix = isPaused ? PausedSuffix : "";

            // The alert wording applies only when bottleneck mode is on and the checked count is
            // not exactly one, that is, zero or two or more. In English, with expCount 2, impCount
            // 5, 3 items checked, ignored " • 4 Filtered" and not paused, the result is "Galaxy
            // Scan • 2 Export / 5 Import Alerts • 4 Filtered".
            if (onlyBottlenecks && checkedItemCount != 1) {
                return CurrentLanguage == EModLanguage.Chinese ? $"全星区扫描 • {expCount} 出口 / {impCount} 进口警报{ignored}{suffix}" :
                       CurrentLanguage == EModLanguage.French ? $"Scan galactique • {expCount} Exp. / {impCount} Imp. alertes{ignored}{suffix}" :
                       CurrentLanguage == EModLanguage.German ? $"Galaxie-Scan • {expCount} Export- / {impCount} Import-Alarme{ignored}{suffix}" :
                       CurrentLanguage == EModLanguage.Japanese ? $"銀河スキャン • 輸出 {expCount} / 輸入 {impCount} 警告{ignored}{suffix}" :
                       $"Galaxy Scan • {expCount} Export / {impCount} Import Alerts{ignored}{suffix}";
            }
            // Reached when bottleneck mode is off or exactly one item is checked. The two counts
            // are separated by a bullet instead of a slash, and Japanese puts each label before
            // its number.
            return CurrentLanguage == EModLanguage.Chinese ? $"全星区扫描 • {expCount} 出口 • {impCount} 进口{ignored}{suffix}" :
                   CurrentLanguage == EModLanguage.French ? $"Scan galactique • {expCount} Export • {impCount} Import{ignored}{suffix}" :
                   CurrentLanguage == EModLanguage.German ? $"Galaxie-Scan • {expCount} Export • {impCount} Import{ignored}{suffix}" :
                   CurrentLanguage == EModLanguage.Japanese ? $"銀河スキャン • 輸出 {expCount} • 輸入 {impCount}{ignored}{suffix}" :
                   $"Galaxy Scan • {expCount} Exporting • {impCount} Importing{ignored}{suffix}";
        }

        /// <summary>
        /// Three hints separated by bullets, kept in the same order in every language.
        /// </summary>
        public static string FinderHintLine => Pick(
            "Click row: pin planet • Icon: sources • ✕: hide",
            "点击行: 定位行星 • 图标: 配方原料 • ✕: 隐藏",
            "Clic ligne: cibler • Icône: ingrédients • ✕: masquer",
            "Zeile: Planet anpinnen • Icon: Zutaten • ✕: ausblenden",
            "行クリック: 惑星へ • アイコン: 原料 • ✕: 非表示");

        /// <summary>
        /// Chinese and Japanese section titles add a parenthesised supply or demand word; the other
        /// languages use only the capitalised noun.
        /// </summary>
        public static string SectionExports => Pick("EXPORTS", "出口 (供应)", "EXPORTATIONS", "EXPORTE", "輸出 (供給)");
        public static string SectionImports => Pick("IMPORTS", "进口 (需求)", "IMPORTATIONS", "IMPORTE", "輸入 (需要)");
        public static string SectionExportingPlanets => Pick("EXPORTING PLANETS", "出口行星 (供应)", "PLANÈTES EXPORTATRICES", "EXPORTIERENDE PLANETEN", "輸出惑星 (供給)");
        public static string SectionImportingPlanets => Pick("IMPORTING PLANETS", "进口行星 (需求)", "PLANÈTES IMPORTATRICES", "IMPORTIERENDE PLANETEN", "輸入惑星 (需要)");

        /// <summary>
        /// Alert words that RowStatusTag chooses among.
        /// </summary>
        public static string AlertEmpty => Pick("EMPTY", "空仓", "VIDE", "LEER", "枯渇");
        public static string AlertStarved => Pick("STARVED", "断供", "AFFAMÉ", "MANGEL", "不足");
        public static string AlertLow => Pick("LOW", "偏低", "BAS", "NIEDRIG", "低下");

        /// <summary>
        /// Maps a row's health to a short tag followed by a space, or to an empty string for any
        /// status other than Critical or Warning. Critical with storedCount 0 gives EMPTY for a
        /// Supply slot and STARVED for any other logic. Critical with stock left, or any Warning,
        /// gives LOW. For example, Critical with a non-Supply slot and 0 stored gives "STARVED ".
        /// </summary>
        public static string RowStatusTag(EHealthStatus status, ELogisticStorage logic, long storedCount) {
            if (status == EHealthStatus.Critical) {
                if (storedCount == 0) return (logic == ELogisticStorage.Supply) ? AlertEmpty + " " : AlertStarved + " ";
                return AlertLow + " ";
            }
            if (status == EHealthStatus.Warning) return AlertLow + " ";
            return "";
        }

        /// <summary>
        /// logic equal to Supply selects the first abbreviation set, and any other value selects
        /// the second. counterMax is inserted verbatim inside the parentheses, so the caller must
        /// format it. The whole badge is wrapped in one rich-text color tag.
        /// </summary>
        public static string HubBadge(ELogisticStorage logic, string counterMax) {
            string typeShort = logic == ELogisticStorage.Supply ? Pick("Imp", "进", "Imp", "Imp", "輸") : Pick("Exp", "出", "Exp", "Exp", "出");
            string hubLabel = Pick("Hub", "中转", "Hub", "Hub", "ハブ");
            return $"<color=#5CE1FF>⇄ {hubLabel} ({typeShort} {counterMax})</color>";
        }

        // Hubs empty list contexts
        public static string EmptyNoActiveSlots => Pick("No active Interplanetary Logistics slots.", "无活动的星际物流槽位。", "Aucun emplacement logistique interplanétaire actif.", "Keine aktiven interplanetaren Logistik-Slots.", "有効な星間物流スロットがありません。");
        /// <summary>
        /// The count comes first in every language. The European languages mark a possible plural
        /// with an "(s)"-style suffix rather than choosing the form by count.
        /// </summary>
        public static string EmptyFilteredOut(int count) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return $"{count} 项物品已被筛选隐藏。";
                case EModLanguage.French: return $"{count} objet(s) masqué(s) par le filtre.";
                case EModLanguage.German: return $"{count} Item(s) durch Filter ausgeblendet.";
                case EModLanguage.Japanese: return $"{count} 個のアイテムがフィルタで非表示です。";
                default: return $"{count} item(s) hidden by Filter.";
            }
        }
        /// <summary>
        /// Fixed empty-state sentences; unlike EmptyFilteredOut and EmptyPlanetsIgnored, these take
        /// no count.
        /// </summary>
        public static string EmptyNoMatchingRemoteSlots => Pick("No matching remote supply/demand slots.", "没有匹配的星际供应/需求槽位。", "Aucun emplacement d'offre/demande distante correspondant.", "Keine passenden Remote-Angebots-/Nachfrage-Slots.", "一致するリモート供給/需要スロットがありません。");
        public static string EmptyNoIlsBuilt => Pick("No Interplanetary Logistics Stations built.", "未建造星际物流运输站。", "Aucune station logistique interplanétaire construite.", "Keine Interplanetaren Logistikstationen gebaut.", "星間物流ステーションが建設されていません。");
        public static string EmptyNoItemsChecked => Pick("No items checked — click any item(s) in the Picker to locate.", "未勾选任何物品 — 请在选择器中点击物品进行定位。", "Aucun objet coché — cliquez sur des objets dans le sélecteur.", "Keine Items ausgewählt — im Picker anklicken zum Suchen.", "アイテム未選択 — ピッカーでアイテムを選択してください。");
        /// <summary>
        /// The message spells out the menu path to the planet filter, so its embedded Filter,
        /// picker and Planets words need updating alongside FilterBtnLabel, BtnCustomPicker and
        /// TabPlanets if those labels change.
        /// </summary>
        public static string EmptyPlanetsIgnored(int count) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return $"{count} 颗匹配行星已被行星筛选隐藏（筛选 ▾ → 自定义选择器 → 行星）。";
                case EModLanguage.French: return $"{count} planète(s) masquée(s) par le filtre (Filtre ▾ → Sélecteur → Planètes).";
                case EModLanguage.German: return $"{count} passende(r) Planet(en) durch Planetenfilter ausgeblendet (Filter ▾ → Picker → Planeten).";
                case EModLanguage.Japanese: return $"{count} 個の一致惑星が惑星フィルタで非表示です（フィルタ ▾ → ピッカー → 惑星）。";
                default: return $"{count} matching planet(s) hidden by Planet Filter (Filter ▾ → Custom Picker → Planets).";
            }
        }
        /// <summary>
        /// warnPct is inserted after a greater-than sign, so 30 gives "(&gt;30%)". The default case
        /// of ExcludeRowLabel uses the same threshold wording.
        /// </summary>
        public static string EmptyAllHealthy(int warnPct) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return $"所有已勾选的星际槽位均状态良好 (>{warnPct}%)！";
                case EModLanguage.French: return $"Tous les emplacements cochés sont sains (>{warnPct}%) !";
                case EModLanguage.German: return $"Alle ausgewählten Remote-Slots sind im grünen Bereich (>{warnPct}%)!";
                case EModLanguage.Japanese: return $"選択された全リモートスロットが正常 (>{warnPct}%) です！";
                default: return $"All checked remote slots are Healthy (>{warnPct}%)!";
            }
        }
        /// <summary>
        /// Joins itemName as given, without quotes. Japanese puts the name first; the other
        /// languages put it at the end, before the full stop.
        /// </summary>
        public static string EmptyNoPlanetTradesItem(string itemName) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return "没有任何行星出口或进口 " + itemName + "。";
                case EModLanguage.French: return "Aucune planète n'exporte ou n'importe " + itemName + ".";
                case EModLanguage.German: return "Kein Planet exportiert oder importiert " + itemName + ".";
                case EModLanguage.Japanese: return itemName + " を輸出入している惑星はありません。";
                default: return "No planet exports or imports " + itemName + ".";
            }
        }

        public static string FinderSummaryNoItemsChecked => Pick("No Items Checked", "未选择物品", "Aucun objet coché", "Keine Items gewählt", "アイテム未選択");
        /// <summary>
        /// Bottleneck summary with a count; FinderSummaryBottlenecks is the form without one.
        /// </summary>
        public static string FinderSummaryBottlenecksCount(int count) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return $"瓶颈 ({count} 项物品)";
                case EModLanguage.French: return $"Goulots ({count} objets)";
                case EModLanguage.German: return $"Engpässe ({count} Items)";
                case EModLanguage.Japanese: return $"ボトルネック ({count} 項目)";
                default: return $"Bottlenecks ({count} Items)";
            }
        }
        /// <summary>
        /// Heading form of the bottleneck summary, with no count.
        /// </summary>
        public static string FinderSummaryBottlenecks => Pick("Bottlenecks", "瓶颈检测", "Goulots d'étranglement", "Engpässe", "ボトルネック");
        public static string FinderSummaryItemsCount(int count) {
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return $"{count} 项物品";
                case EModLanguage.French: return $"{count} objets";
                case EModLanguage.German: return $"{count} Items";
                case EModLanguage.Japanese: return $"{count} アイテム";
                default: return $"{count} Items";
            }
        }
        public static string FinderSummaryAllItems => Pick("All Items", "全部物品", "Tous les objets", "Alle Items", "全アイテム");

        public static string FilterMenuTitle => Pick("ITEM FILTER", "物品筛选", "FILTRE D'OBJETS", "ITEM-FILTER", "アイテムフィルタ");
        /// <summary>
        /// hasCustomFilter true describes the filter as active across the starmap; false says
        /// everything is shown.
        /// </summary>
        public static string FilterTargetScope(bool hasCustomFilter) => hasCustomFilter
            ? Pick("Global Filter (Active across Starmap)", "全局筛选 (星图生效中)", "Filtre global (Actif sur la carte)", "Globaler Filter (Aktiv auf Sternkarte)", "全体フィルタ (星図で有効)")
            : Pick("Global Filter (All Shown)", "全局筛选 (显示全部)", "Filtre global (Tout affiché)", "Globaler Filter (Alle sichtbar)", "全体フィルタ (全て表示)");

        /// <summary>
        /// A category without a case falls back to its enum identifier from ToString, untranslated,
        /// in every language.
        /// </summary>
        public static string CategoryLabel(EItemCategoryFilter cat) {
            switch (cat) {
                case EItemCategoryFilter.RawResources: return Pick("Raw Resources (Ores, Gas)", "原始资源 (矿石、气体)", "Ressources brutes (Minerais, Gaz)", "Rohstoffe (Erze, Gas)", "原資源 (鉱石・ガス)");
                case EItemCategoryFilter.Materials: return Pick("Materials & Ingots", "基础材料与锭", "Matériaux & Lingots", "Materialien & Barren", "素材・インゴット");
                case EItemCategoryFilter.Components: return Pick("Components & Parts", "组件与零件", "Composants & Pièces", "Komponenten & Teile", "部品・コンポーネント");
                case EItemCategoryFilter.Buildings: return Pick("Buildings & Structures", "建筑与设施", "Bâtiments & Structures", "Gebäude & Strukturen", "建物・施設");
                case EItemCategoryFilter.ConsumablesAndPods: return Pick("Fuel, Warpers & Vessels", "燃料、翘曲器与运输船", "Carburant, Distorsions & Vaisseaux", "Treibstoff, Warper & Schiffe", "燃料・ワーパー・輸送船");
                case EItemCategoryFilter.Matrices: return Pick("Science Matrices", "研究矩阵 (糖块)", "Matrices scientifiques", "Forschungsmatrizen", "マトリックス");
                default: return cat.ToString();
            }
        }

        /// <summary>
        /// Tapped90 and Full100 have fixed percentages in their text and ignore warnPct. Every
        /// other mode uses the caller's warnPct; for example, 30 in English gives "Exclude &gt;30%
        /// (Healthy)".
        /// </summary>
        public static string ExcludeRowLabel(EExcludeMode mode, int warnPct) {
            switch (mode) {
                case EExcludeMode.Tapped90: return Pick("Exclude ≥90% (Tapped)", "排除 ≥90% (满仓/在用)", "Exclure ≥90% (Plein)", "≥90% ausblenden (Voll)", "≥90% を除外 (満杯)");
                case EExcludeMode.Full100: return Pick("Exclude 100% Entries", "排除 100% 满仓项", "Exclure entrées à 100%", "100%-Einträge ausblenden", "100% 満杯を除外");
                default:
                    switch (CurrentLanguage) {
                        case EModLanguage.Chinese: return $"排除 >{warnPct}% (健康)";
                        case EModLanguage.French: return $"Exclure >{warnPct}% (Sain)";
                        case EModLanguage.German: return $">{warnPct}% ausblenden (Gesund)";
                        case EModLanguage.Japanese: return $">{warnPct}% を除外 (正常)";
                        default: return $"Exclude >{warnPct}% (Healthy)";
                    }
            }
        }

        public static string IgnoreTargetInFinderLabel(bool isStarSystem, int totalIgnored) {
            // qualifier stays empty unless totalIgnored is positive. For example, 2 in English
            // gives " (2 ignored)", so with isStarSystem false the full label reads "Ignore Planet
            // in Finder (2 ignored)".
            string qualifier = totalIgnored > 0 ? (CurrentLanguage == EModLanguage.Chinese ? $" (已忽略 {totalIgnored})" : CurrentLanguage == EModLanguage.French ? $" ({totalIgnored} ignoré(s))" : CurrentLanguage == EModLanguage.German ? $" ({totalIgnored} ignoriert)" : CurrentLanguage == EModLanguage.Japanese ? $" ({totalIgnored} 除外中)" : $" ({totalIgnored} ignored)") : "";
            // German and English lead with the noun, while French, Chinese and Japanese embed it
            // inside the verb phrase, so this needs a per-language switch rather than one Pick.
            switch (CurrentLanguage) {
                case EModLanguage.Chinese: return "在查找中忽略此" + (isStarSystem ? "星系" : "行星") + qualifier;
                case EModLanguage.French: return "Ignorer " + (isStarSystem ? "ce système" : "cette planète") + qualifier;
                case EModLanguage.German: return (isStarSystem ? "Sternsystem" : "Planet") + " im Finder ignorieren" + qualifier;
                case EModLanguage.Japanese: return "検索でこの" + (isStarSystem ? "星系" : "惑星") + "を除外" + qualifier;
                default: return "Ignore " + (isStarSystem ? "Star System" : "Planet") + " in Finder" + qualifier;
            }
        }
        public static string BtnResetFilters => Pick("Reset Filters", "重置筛选", "Réinitialiser", "Filter zurücks.", "フィルタ初期化");
        public static string BtnCustomPicker => Pick("Custom Picker", "自定义选择器", "Sélecteur perso.", "Item-Picker", "カスタム選択");

        public static string GeneralOptionsMenuTitle => Pick("OPTIONS — DISPLAY & UI", "选项 — 显示与界面", "OPTIONS — AFFICHAGE & UI", "OPTIONEN — ANZEIGE & UI", "設定 — 表示とUI");
        public static string OptShowInTransitBar => Pick("Show +In-Transit Bar (Hatched)", "显示在途货物条 (斜纹)", "Barre en transit (Hachurée)", "+In-Transit-Balken anzeigen", "輸送中バーを表示 (斜線)");
        public static string OptIncludeOrbitalCollectors => Pick("Include Orbital Collectors (OC)", "包含轨道采集器 (OC)", "Inclure collecteurs orbitaux (OC)", "Orbitalkollektoren (OC) einbeziehen", "軌道コレクター (OC) を含める");
        public static string OptShowOnHover => Pick("Switch to Planet / System on Hover", "悬停时切换行星 / 星系", "Changer de cible au survol", "Bei Hover Planet / System wechseln", "ホバーで惑星 / 星系を切替");

        public static string RefreshRateHeader => Pick("REFRESH RATE", "刷新频率", "FRÉQUENCE D'ACTUALISATION", "AKTUALISIERUNGSRATE", "更新頻度");
        /// <summary>
        /// Fast is labelled as live; any value other than Fast, Medium or Slow gets the paused
        /// label.
        /// </summary>
        public static string RefreshRateLabel(ERefreshRate rate) {
            switch (rate) {
                case ERefreshRate.Fast: return Pick("Live", "实时", "Direct", "Live", "リアルタイム");
                case ERefreshRate.Medium: return Pick("Medium", "中速", "Moyen", "Mittel", "標準");
                case ERefreshRate.Slow: return Pick("Slow", "慢速", "Lent", "Langsam", "低速");
                default: return Pick("Paused", "暂停", "Pause", "Pause", "一時停止");
            }
        }

        public static string BtnResetUiPosAndSize => Pick("Reset UI Position & Size", "重置界面位置与大小", "Réinit. position et taille UI", "UI-Position & Größe zurücksetzen", "UIの位置とサイズをリセット");

        /// <summary>
        /// Title of the picker window; the tab, bulk-check, hover and empty-state strings below
        /// belong to the same window.
        /// </summary>
        public static string PickerWindowTitle => Pick("ITEM, BUILDING & PLANET PICKER (Click to toggle)", "物品、建筑与行星选择器 (点击切换显示/隐藏)", "SÉLECTEUR D'OBJETS, BÂTIMENTS & PLANÈTES (Cliquer pour basculer)", "ITEM-, GEBÄUDE- & PLANETEN-PICKER (Klicken zum Umschalten)", "アイテム・建物・惑星ピッカー (クリックで表示/非表示)");
        public static string TabItems => Pick("Items", "物品", "Objets", "Items", "アイテム");
        public static string TabBuildings => Pick("Buildings", "建筑", "Bâtiments", "Gebäude", "建物");
        /// <summary>
        /// A positive ignoredCount is appended as a negative number in parentheses, so 2 gives
        /// "Planets (-2)" in English. Zero or less leaves the bare label.
        /// </summary>
        public static string TabPlanets(int ignoredCount) {
            string label = Pick("Planets", "行星", "Planètes", "Planeten", "惑星");
            return ignoredCount > 0 ? $"{label} (-{ignoredCount})" : label;
        }

        public static string BtnCheckAll => Pick("✓ Check All", "✓ 全选", "✓ Tout cocher", "✓ Alle an", "✓ 全て選択");
        public static string BtnUncheckAll => Pick("✕ Uncheck All", "✕ 全不选", "✕ Tout décocher", "✕ Alle aus", "✕ 全て解除");
        public static string BtnShowAllPlanets => Pick("✓ Show All Planets", "✓ 显示全部行星", "✓ Afficher tout", "✓ Alle Planeten", "✓ 全惑星を表示");

        /// <summary>
        /// Hint lines for the item and planet tabs; PickerHoveredItemStatus below gives the text
        /// for a single hovered item.
        /// </summary>
        public static string PickerHoverDefaultItems => Pick("Bright = Shown • Dimmed = Hidden", "高亮 = 显示 • 暗淡 = 隐藏", "Brillant = Affiché • Assombri = Masqué", "Hell = Sichtbar • Gedimmt = Ausgeblendet", "明るい = 表示 • 暗い = 非表示");
        public static string PickerHoverDefaultPlanets => Pick("Toggle Star / Planet in Finder", "点击切换星系 / 行星在查找中的启用状态", "Activer/désactiver système ou planète", "Sternsystem / Planet im Finder umschalten", "検索での星系 / 惑星の有効・無効を切替");

        /// <summary>
        /// shown selects the visibility word, and itemName is used as given. For example, "Iron
        /// Ore" with shown false gives "Iron Ore (Hidden)" in English.
        /// </summary>
        public static string PickerHoveredItemStatus(string itemName, bool shown) {
            return itemName + " (" + (shown ? Pick("Shown", "显示", "Affiché", "Sichtbar", "表示") : Pick("Hidden", "隐藏", "Masqué", "Ausgeblendet", "非表示")) + ")";
        }
        public static string PickerPlanetsEmpty => Pick("No planets with Interplanetary Logistics Stations found.", "未发现建有星际物流运输站的行星。", "Aucune planète avec station logistique interplanétaire.", "Keine Planeten mit Interplanetaren Logistikstationen gefunden.", "星間物流ステーションがある惑星が見つかりません。");

        // Ignored word evaluation
        public static string IgnoredWord => Pick("Ignored", "已忽略", "Ignoré", "Ignoriert", "除外中");
        /// <summary>
        /// Only the word inside the parentheses is translated; the "0 ILS" prefix is the same in
        /// every language.
        /// </summary>
        public static string ZeroIlsIgnored => "0 ILS (" + IgnoredWord + ")";
    }
}
