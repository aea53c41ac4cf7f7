using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using MelriLor.Advertising;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests
{
    // Runs the host's start with these arguments; gives its exit code and what it printed.
    static (int, string) Host(params string[] args)
    {
        Engine.Reset();
        int exit = 0;
        string text = Game.Log(() => exit = Program.Main(args));
        return (exit, text);
    }

    // The README's example: the host boots the menu scene, plays a Time Attack game to its results and goes back.
    [Fact]
    public void TheExampleInputPlaysAGameToItsResultsAndBackToTheMenu()
    {
        (int exit, string text) = Host("--data", Game.Fresh(), Path.Combine(AppContext.BaseDirectory, "example.txt"));
        Assert.Equal(0, exit);
        Assert.Contains("[tap_to_continue] TAP TO CONTINUE", text);
        Assert.Contains("[score_title] Total Score", text);
        Assert.EndsWith("[btn_modeselect_back] BACK", text.TrimEnd());
    }

    // Offline, a handler that throws is reported and the host goes on; a click on the quit confirmation ends it.
    [Fact]
    public void OfflineAThrowingHandlerIsReportedAndTheClickedQuitConfirmationEndsTheHost()
    {
        string input = Path.Combine(Game.Fresh(), "input.txt");
        File.WriteAllLines(input, new[] { "press MainMenu.OnSelect 99 env", "press MainMenu.OnMoreGames", "screen",
            "press InformationPopupMenuUI.ClosePressed", "key Escape", "click btn_confirm", "screen" });
        (int exit, string text) = Host("--offline", "--data", Path.GetDirectoryName(input), input);
        Assert.Equal(1, exit);
        Assert.IsType<NullReferenceException>(Assert.Single(Engine.Errors));
        Assert.Contains("Not available offline", text);
        Assert.EndsWith("> click btn_confirm", text.TrimEnd());
    }
}

// The start as the tests share it: the menu scene booted the way the host boots it, the game loaded from there.
static class Game
{
    // A clean machine: a fresh persistent-data folder.
    internal static string Fresh()
    {
        return Application.persistentDataPath = Directory.CreateTempSubdirectory("sdk-").FullName;
    }

    // A fresh start on a clean machine.
    internal static MainMenu Boot(bool online = false)
    {
        Fresh();
        return Start(online);
    }

    // Starts the game on the current data folder and runs it to the main menu. A start is a new process: the packs
    // of the last start are unloaded through Dlc, and a rewarded video's static listeners (earlier menus') dropped.
    internal static MainMenu Start(bool online = false)
    {
        Engine.Reset();
        XmlDocument doc = new XmlDocument();
        foreach (string id in Dlc.GetBundleIDs())
        {
            doc.LoadXml("<Pack Id=\"" + id + "\"/>");
            Dlc.UnloadPack(new DlcPack(doc.DocumentElement));
        }
        typeof(Advertising).GetField("RewardedVideoRewarded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        GameScenes.Register();
        SceneManager.LoadSceneAsync("Menu", LoadSceneMode.Additive);
        Run(0.5f);
        Assert.True(MainMenu.Instance.playButton.targetObject.activeSelf);
        Assert.Empty(Engine.Errors);
        return MainMenu.Instance;
    }

    // Boots a fresh game and loads InGameUI in the given mode through Bootstrap's SceneManager; runs it to the start of play.
    internal static GameModeBase Play(GameMode mode, bool tutorial_completed = true)
    {
        Boot();
        Profile.activeProfile.TutorialCompleted = tutorial_completed;
        SIFGameContext.instance.game_mode_user_params.game_mode = mode;
        Bootstrap.Instance.SceneManager.LoadScene("InGameUI");
        Run(0.1f);
        GameModeBase game = Engine.FindLive<GameModeBase>().Single();
        Until(() => game.curr_phase > GAME_PHASE.PHASE_321, 10);
        return game;
    }

    internal static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 0.02f) Engine.Step(0.02f);
    }

    internal static void Until(Func<bool> done, float seconds)
    {
        for (float t = 0; !done(); t += 0.02f)
        {
            Assert.True(t < seconds);
            Engine.Step(0.02f);
        }
    }

    // What the action writes to the log (Debug.Log goes to standard output).
    internal static string Log(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    internal static string Tr(string key) => Localization.Instance.Translate(key);
}
