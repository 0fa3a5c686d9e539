// Stand-in for the game (its starmap UI, input and camera): plain components whose methods carry
// the names the plug-in's patches target, none inlined, so every patch runs. The host calls them
// as the game would.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class UIRoot
{
    public static UIRoot instance { get; set; }
    public UIGame uiGame;
}

public class UIGame
{
    public UIPlanetDetail planetDetail;
    public UIStarDetail starDetail;
    public UIStarmap starmap;
}

public class UIStarmapPlanet
{
    public PlanetData planet;
}

public class UIStarmapStar
{
    public StarData star;
}

public class UIStarmap : MonoBehaviour
{
    public bool active;
    public Text cursorViewText;
    public UIStarmapPlanet focusPlanet;
    public UIStarmapStar focusStar;
    public UIStarmapPlanet mouseHoverPlanet;
    public UIStarmapStar mouseHoverStar;
    public PlanetData viewPlanet;
    public StarData viewStarSystem;
    public UIStarmapPlanet[] planetUIs;
    public UIStarmapStar[] starUIs;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnOpen() => active = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnUpdate() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnClose() => active = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _OnDestroy() { }

    /// <summary>Switches the view to the focused planet, else to the focused star's system.</summary>
    public void OnCursorFunction2Click(int obj)
    {
        if (focusPlanet?.planet != null)
        {
            viewPlanet = focusPlanet.planet;
            viewStarSystem = focusPlanet.planet.star;
        }
        else if (focusStar?.star != null)
        {
            viewPlanet = null;
            viewStarSystem = focusStar.star;
        }
    }
}

public class UIPlanetDetail : MonoBehaviour
{
    private PlanetData _planet;

    public bool active;
    public Text typeText;

    public PlanetData planet
    {
        get => _planet;
        set
        {
            _planet = value;
            OnPlanetDataSet();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPlanetDataSet() { }
}

public class UIStarDetail : MonoBehaviour
{
    private StarData _star;

    public bool active;

    public StarData star
    {
        get => _star;
        set
        {
            _star = value;
            OnStarDataSet();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnStarDataSet() { }
}

/// <summary>Mouse-wheel input: the host sets mouseWheel, positive to zoom in, negative to zoom out.</summary>
public static class VFInput
{
    public static float mouseWheel;
    public static bool inScrollView;

    public static float _cameraZoomIn
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => mouseWheel > 0f ? mouseWheel : 0f;
    }

    public static float _cameraZoomOut
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => mouseWheel < 0f ? -mouseWheel : 0f;
    }

    /// <summary>Clears the per-frame input states.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UpdateGameStates() => inScrollView = false;
}

public class StarmapCamera : MonoBehaviour
{
    public double distWanted = 100.0;
    public float fovWanted = 60f;

    /// <summary>Each notch of zoom in brings the camera 10% closer and narrows the view by 1 degree.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CameraControl()
    {
        float zoom = VFInput._cameraZoomIn - VFInput._cameraZoomOut;
        distWanted *= System.Math.Pow(0.9, zoom);
        fovWanted -= zoom;
    }
}
