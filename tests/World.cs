using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game as the start builds it, fresh for each test, with what it prints kept.</summary>
static class World
{
    public static StringWriter Output;

    static World()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), "playerprefs-tests-" + Environment.ProcessId + ".txt"));
        Play.Start();
    }

    /// <summary>Empty preferences and defaults, then the scene loaded and started.</summary>
    public static void Fresh(string scene = "MainMenu")
    {
        PlayerPrefs.DeleteAll();
        Settings.Instance.Load();
        Globals.LastInterstitial = DateTime.Now;
        Globals.ShowInterstitial = Globals.VideoAdShowing = Globals.FadeIn = false;
        Application.platform = RuntimePlatform.LinuxPlayer;
        UnityPurchasing.PurchasesPayForTests = false;
        Output = new StringWriter();
        Console.SetOut(Output);
        SceneManager.LoadScene(scene);
        Engine.Step();
        Engine.Step();
    }

    /// <summary>A typed command, as the start takes it; no message may throw.</summary>
    public static string Run(string command)
    {
        var state = Play.Run(command);
        Assert.DoesNotContain("Exception:", Output.ToString());
        return state;
    }

    public static Game Game => Object.FindObjectsOfType<Game>().Single();

    /// <summary>The letter of the right choice, or of a wrong one.</summary>
    public static string Choice(bool right)
    {
        var shape = GameObject.Find("Shape").GetComponent<SpriteRenderer>().sprite;
        var buttons = new[] { Game.ShapeA, Game.ShapeB, Game.ShapeC, Game.ShapeD };
        return "ABCD"[Array.FindIndex(buttons, b => b.gameObject.activeInHierarchy && (b.sprite == shape) == right)].ToString();
    }

    /// <summary>Waits out the countdown of a new round, chooses, sees the shape revealed and waits for what follows.</summary>
    public static void PlayRound(bool right)
    {
        Run("wait 3.5");
        Run("press " + Choice(right));
        Assert.True(GameObject.Find("Shape").GetComponent<SpriteRenderer>().enabled);
        Run("wait 2.5");
    }
}
