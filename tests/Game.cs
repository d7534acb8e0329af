/*
 * Hosts the game for the tests. Start gives it a data folder, a new temporary one unless one is
 * passed, and a language, both through environment variables. It then clears static fields a new
 * process would start without, builds the scene and runs three seconds of frames. Restart quits
 * and starts on the same folder, so only saved state carries over. Do sends text commands to the
 * scene and returns its screen text, and Top returns the current window as the asked type.
 * Parallel tests are disabled because environment variables, statics and singletons are shared by
 * all tests.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the start program does, on a data folder of its own, and restarts it as a new process would.
public static class Game
{
    /// <summary>
    /// The folder of the running game, reused by Restart and by tests that call Start(Game.Data).
    /// </summary>
    public static string Data;

    public static void Start(string data = null, string lang = "en")
    {
        // The "N" format writes the Guid as 32 hex digits with no dashes, so each start without a
        // folder gets a new, empty one.
        Data = data ?? Path.Combine(Path.GetTempPath(), "bomboom-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Data);
        Environment.SetEnvironmentVariable("BOMBOOM_DATA", Data);
        Environment.SetEnvironmentVariable("BOMBOOM_LANG", lang);
        // Headless and the statics are reset before Scene.Build, so the new scene does not find
        // objects left from an earlier start.
        Headless.Reset();
        resetStatics();
        Scene.Build();
        Headless.Run(3f);
    }

    // a returning player past the tutorial and its tips, on the map
    public static void StartReturning(int coins = 100)
    {
        Start();
        // The three OK clicks close the first-launch windows. Tutorial state 20 and tips 1 to 7
        // are then marked as shown, and the coins are set and saved before the restart.
        Do("click okBtn", "click okBtn", "click okBtn");
        Saves.instance.setTutorialState(20);
        for (int i = 1; i <= 7; i++)
        {
            Saves.instance.setAdditionalTutorialStepShowed(i);
        }
        Saves.instance.setCoins(coins);
        Saves.instance.save();
        Restart();
    }

    public static void Restart()
    {
        // Quit runs before the new start, so everything the game does on quitting happens first.
        Scene.Quit();
        Start(Data);
    }

    public static string Do(params string[] lines)
    {
        // Commands run in order, and only the screen after the last one is returned.
        foreach (string line in lines)
        {
            Scene.Command(line);
        }
        return Scene.Screen();
    }

    public static T Top<T>() where T : Window
    {
        // Returns null when the top window is of another type.
        return WinManager.instance.getCurrentWindow() as T;
    }

    // the static state a new process would not have
    static void resetStatics()
    {
        set(typeof(Saves), "_instance", null);
        set(typeof(Localization), "_instance", null);
        set(typeof(Tutorial), "currentTutorial", null);
        set(typeof(Tutorial), "sprites", null);
        set(typeof(DragHandeler), "itemBeingDragged", null);
        set(typeof(ServerConnectManager), "loadConfigsDel", null);
        set(typeof(SplashScreen), "isAppLounched", false);
        set(typeof(Analitycs), "isInitializet", false);
        set(typeof(Logger), "Singleton", null);
        set(typeof(GameSparks.Api.Messages.ScriptMessage), "Listener", null);
        set(typeof(GameSparks.Core.GS), "service", null);
        set(typeof(GameSparks.Core.GS), "playerId", null);
        // These static dictionaries are emptied in place, so they keep the same instances.
        foreach (string name in new[] { "animPrefabs", "prefabs", "objects" })
        {
            ((IDictionary)field(typeof(PrefabWorkController), name).GetValue(null)).Clear();
        }
        ((IDictionary)field(typeof(SocialManager), "allowed").GetValue(null)).Clear();
        ((IDictionary)field(typeof(SocialManager), "signedIn").GetValue(null)).Clear();
    }

    static FieldInfo field(Type t, string name)
    {
        // Finds static fields whether public or not; instance fields are not found.
        return t.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    }

    static void set(Type t, string name, object value)
    {
        field(t, name).SetValue(null, value);
    }
}
