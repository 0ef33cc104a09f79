// Stand-in for the game's round, level and main-menu classes that the plug-in patches or reads.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public enum LevelWeatherType
{
    None = -1,
    DustClouds,
    Rainy,
    Stormy,
    Foggy,
    Flooded,
    Eclipsed
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public LevelWeatherType currentWeather = LevelWeatherType.None;
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        Instance = this;
    }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }

    public SelectableLevel currentLevel;
    public List<Light> allPoweredLights = new List<Light>();

    private void Awake()
    {
        Instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshLightsList()
    {
        allPoweredLights.Clear();
        foreach (GameObject poweredLight in GameObject.FindGameObjectsWithTag("PoweredLight"))
        {
            Light light = poweredLight.GetComponentInChildren<Light>(true);
            if (light != null)
            {
                allPoweredLights.Add(light);
            }
        }
    }
}

public class MenuManager : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        Debug.Log("Main menu loaded.");
    }
}
