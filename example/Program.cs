using System;
using UnityEngine;

namespace LethalGraphics.Example
{
    /// <summary>
    /// One session: the engine starts, the loader loads the plug-in, the main menu opens, one round
    /// is played with a flashlight switched on and off, then the game returns to the menu.
    /// Arguments: [planet name] [weather], e.g. "Titan Stormy".
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string planetName = args.Length > 0 ? args[0] : "Experimentation";
            LevelWeatherType weather = args.Length > 1 ? Enum.Parse<LevelWeatherType>(args[1], true) : LevelWeatherType.Stormy;

            GameHost.StartEngine();
            GameHost.LoadPlugins(typeof(Plugin).Assembly);
            GameHost.LoadMainMenu();
            GameHost.RunFrames(1);

            Round round = GameHost.StartRound(planetName, weather);
            GameHost.RunFrames(1);
            round.RoundManager.RefreshLightsList();
            round.Player.SetNightVisionEnabled(true);
            round.Flashlight.isBeingUsed = true;
            round.Flashlight.SwitchFlashlight(true);
            Debug.Log("Switch camera to 'MainCamera'.");
            GameHost.RunFrames(60);

            round.Flashlight.isBeingUsed = false;
            round.Flashlight.SwitchFlashlight(false);
            GameHost.RunFrames(1);

            GameHost.EndRound(round);
            GameHost.LoadMainMenu();
            GameHost.RunFrames(1);
        }
    }
}
