using System;
using System.IO;
using BepInEx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Stellogistics.Tests
{
    /// <summary>
    /// Each test gets the example host's galaxy and starmap and a freshly loaded plug-in with a
    /// config folder of its own; the plug-in is unloaded afterwards.
    /// </summary>
    public abstract class HostedTest : IDisposable
    {
        protected readonly UIGame Ui;
        protected GameObject PluginGo;

        protected HostedTest()
        {
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "stellogistics-tests", Path.GetRandomFileName());
            Localization.CurrentLanguageLCID = 1033;
            VFInput.mouseWheel = 0f;
            Host.BuildGalaxy();
            LogisticsAggregator.InvalidateCaches();
            Ui = Host.CreateGameUi();
            PluginGo = Host.LoadPlugin();
        }

        public void Dispose() => UnityEngine.Object.Destroy(PluginGo);

        protected UIStarmap Starmap => Ui.starmap;
        protected StellogisticsConfig Config => StellogisticsPlugin.ModConfig;
        protected UIStarmapLogisticsPanel Panel => Starmap.GetComponentInChildren<UIStarmapLogisticsPanel>();
        protected string Text => Host.PanelText(Starmap);
        protected static StarData Star(int index) => GameMain.galaxy.stars[index];
        protected static PlanetData Planet(int star, int index) => GameMain.galaxy.stars[star].planets[index];
        protected static StationComponent Station(int star, int planet, int id) => Planet(star, planet).factory.transport.stationPool[id];

        /// <summary>Opens the starmap on a planet (star index, planet index) in the planet detail window.</summary>
        protected void OpenOnPlanet(int star, int planet)
        {
            Ui.planetDetail.active = true;
            Ui.planetDetail.planet = Planet(star, planet);
            Starmap._OnOpen();
        }

        protected void ShowStar(int star)
        {
            Ui.planetDetail.active = false;
            Ui.starDetail.active = true;
            Ui.starDetail.star = Star(star);
            Starmap._OnUpdate();
        }

        /// <summary>The panel's child of that name, active or not.</summary>
        protected GameObject Find(string name) => Find(Panel.transform, name) ?? throw new ArgumentException("no " + name);

        protected static GameObject Find(Transform node, string name)
        {
            if (node.gameObject.name == name) return node.gameObject;
            for (int i = 0; i < node.childCount; i++)
            {
                GameObject found = Find(node.GetChild(i), name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Presses the named button, then lets the starmap update.</summary>
        protected void Click(string name) => Click(Find(name));

        protected void Click(GameObject button)
        {
            button.GetComponent<Button>().onClick.Invoke();
            Starmap._OnUpdate();
        }

        /// <summary>The visible list row whose name text is label.</summary>
        protected GameObject Row(string label)
        {
            for (int i = 0; ; i++)
            {
                GameObject row = Find($"ItemRow_{i}");
                if (row.activeSelf && Find(row.transform, "NameText").GetComponent<Text>().text == label) return row;
            }
        }
    }
}
