// The start: joins what nothing in the scripts calls, runs frames of 1/60 s and takes typed commands, one a
// line, printing after each what the screen would show (see README).
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Start must run before Run or State: every lookup here works on whatever scene is current, and
/// State looks up the Jukebox and FadeToWhite objects, which Scenes.Build makes in every scene.
/// </summary>
public static class Play
{
    /// <summary>Whether wait keeps to the wall clock, as a player sees it; tests run frames at once.</summary>
    static bool realTime;

    /// <summary>
    /// The quit check comes before Run, so a quit line, even with spaces around it, ends the loop
    /// without running a frame; end of input ends it too.
    /// </summary>
    static void Main()
    {
        // Set before Start so every wait in this session sleeps; code that calls Start and Run
        // without Main leaves it false.
        realTime = true;
        Start();
        Console.WriteLine(State());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            Console.WriteLine(Run(line));
    }

    /// <summary>
    /// Settings load and ads init come before the first scene is built, and the closing Engine.Step
    /// runs one frame so the new scene's behaviours and the loader FB.Init added start before the
    /// first State.
    /// </summary>
    public static void Start()
    {
        Engine.BuildScene = Scenes.Build;
        Settings.Instance.Load();
        AdsManager.Instance.Init();
        Scenes.Build("MainMenu");
        FB.Init();
        Engine.Step();
    }

    /// <summary>Carries out one command, runs a frame and returns the state.</summary>
    public static string Run(string line)
    {
        // Runs of spaces give no empty words; a blank line has no words, so the command is "" and
        // falls through to the help text.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var game = Object.FindObjectsOfType<Game>().FirstOrDefault();
        var command = words.FirstOrDefault() ?? "";
        // Rejecting these without a Game also keeps the next check from dereferencing a null game,
        // since resume, restart, exit and next are all in this list.
        if (game == null && new[] { "down", "up", "press", "pause", "resume", "restart", "next", "exit" }.Contains(command))
            return "No game is running: start one with story N or trial.";
        var menuOpen = game != null && (game.PauseMenu.activeInHierarchy || game.GameoOverMenu.activeInHierarchy || game.LevelCompleteMenu.activeInHierarchy);
        // Resume needs the pause menu, restart and exit need any of the three menus, and next
        // needs RestartButton, which lives under the level-complete menu and which State treats as
        // absent on the last level.
        if ((command == "resume" && !game.PauseMenu.activeInHierarchy) || ((command == "restart" || command == "exit") && !menuOpen)
            || (command == "next" && GameObject.Find("RestartButton") == null))
            return "That button is not on the screen.";
        // Needs a value for definite assignment: the trial label shares the story body, and the
        // guard's && can skip TryParse.
        int level = 0;
        switch (command)
        {
            // A missing, non-numeric or out-of-range N fails the guard and falls to default; with
            // 64 levels, story 65 prints the help text.
            case "story" when words.Length > 1 && int.TryParse(words[1], out level) && level >= 1 && level <= LevelManager.Instance.NumberOfLevels:
            case "trial":
                (Game.gameMode, Game.LevelIndex) = command == "trial" ? (2, 1) : (1, level);
                SceneManager.LoadScene("Gameplay");
                Engine.Step();
                break;
            // With the frame at the end of Run this gives seconds × 60 frames: wait 0.5 steps 29
            // times here plus once after, 30 frames; wait 0 or a negative still runs that one
            // frame.
            case "wait" when words.Length > 1 && Number(words[1], out var seconds):
                var clock = Stopwatch.StartNew();
                for (var i = 1; i < seconds * 60; i++)
                {
                    Engine.Step();
                    // Frame i is due i/60 s after the wait began; the loop sleeps only when ahead
                    // of that, so slow frames are neither slept for nor skipped.
                    if (realTime && clock.Elapsed.TotalSeconds < i / 60.0)
                        Thread.Sleep(TimeSpan.FromSeconds(i / 60.0) - clock.Elapsed);
                }
                break;
            case "down" when words.Length > 2 && Number(words[1], out var x) && Number(words[2], out var y):
                // The pointer moves before MouseDown so the game reads the given point.
                Input.mousePosition = new Vector3(x, y, 0);
                game.MouseDown();
                break;
            case "up":
                game.MouseUp();
                break;
            case "press" when words.Length > 1 && new[] { "A", "B", "C", "D" }.Contains(words[1].ToUpperInvariant()):
                // The letter is upper-cased, so press b calls ButtonBPressed; GetMethod finds
                // public methods only, so all four must be public on Game.
                typeof(Game).GetMethod("Button" + words[1].ToUpperInvariant() + "Pressed").Invoke(game, null);
                break;
            case "pause":
                game.PausePressed();
                break;
            case "resume":
                game.ResumePressed();
                break;
            case "escape":
                // Not in the game-only list, so escape reaches menu scenes as well.
                Input.Press(KeyCode.Escape);
                break;
            case "background":
                // Pause and resume come back to back, before the closing frame, so the game sees a
                // trip to the background with no frames between.
                Engine.ApplicationPause(true);
                Engine.ApplicationPause(false);
                break;
            case "restart":
                game.RestartPressed();
                break;
            case "next":
                game.NextLevelPressed();
                break;
            case "exit":
                game.ExitGamePressed();
                break;
            case "buy":
                // Scenes.Build adds a Purchaser to every scene, so First finds one; the outcome
                // prints through the callbacks set there.
                Object.FindObjectsOfType<Purchaser>().First().BuyRemoveAds();
                break;
            case "restore":
                Object.FindObjectsOfType<Purchaser>().First().RestorePurchases();
                break;
            default:
                return "Commands: story N (1 to " + LevelManager.Instance.NumberOfLevels + "), trial, wait SECONDS, down X Y, up, "
                    + "press A|B|C|D, pause, resume, escape, background, restart, next, exit, buy, restore, quit";
        }
        // Every accepted command ends with one frame so its effects show in the returned state.
        Engine.Step();
        return State();
    }

    /// <summary>What the screen would show.</summary>
    public static string State()
    {
        var s = new StringBuilder("scene: " + Scenes.Current + "\n");
        // Null outside Gameplay, so menu scenes print only the scene line and the common line.
        var game = Object.FindObjectsOfType<Game>().FirstOrDefault();
        if (game != null)
        {
            // The alpha is printed beside the text, since the countdown can hold text while faded
            // out.
            var countdown = game.Countdown.GetComponent<Text>();
            s.Append("countdown: \"" + countdown.text + "\" (alpha " + F(countdown.color.a) + ") | time: " + game.TimeText.text
                + " | droplets left: " + game.Counter.text);
            if (game.ScoreText.gameObject.activeInHierarchy)
                s.Append(" | score: " + game.ScoreText.text);
            if (game.Stars.activeInHierarchy)
                s.Append(" | star fills: " + F(game.Star1.fillAmount) + " " + F(game.Star2.fillAmount) + " " + F(game.Star3.fillAmount));
            s.Append("\nchoices:");
            // Only active choice buttons are listed; a button without a sprite prints an empty
            // name.
            foreach (var (letter, image) in new[] { ("A", game.ShapeA), ("B", game.ShapeB), ("C", game.ShapeC), ("D", game.ShapeD) })
                if (image.gameObject.activeInHierarchy)
                    s.Append(" " + letter + "=" + image.sprite?.name);
            s.Append("\nhidden:");
            // A hidden shape absent from the scene is left out; one present counts as revealed
            // once its SpriteRenderer is enabled.
            foreach (var name in new[] { "Shape", "Shape2" })
                if (GameObject.Find(name) is GameObject shape)
                {
                    var sprite = shape.GetComponent<SpriteRenderer>();
                    s.Append(" " + name + "=" + sprite.sprite.name + (sprite.enabled ? " (revealed)" : " (hidden)"));
                }
            s.Append("\nmenu: ");
            // Only one menu is named, checked in the order pause, game over, level complete.
            if (game.PauseMenu.activeInHierarchy)
                s.Append("pause \"" + game.GameInfo.text.Replace("\n", " / ") + "\"");
            else if (game.GameoOverMenu.activeInHierarchy)
                s.Append("game over");
            else if (game.LevelCompleteMenu.activeInHierarchy)
                s.Append("level complete \"" + GameObject.Find("LevelText").GetComponent<Text>().text + "\" stars "
                    + string.Join(" ", new[] { game.Star1Complete, game.Star2Complete, game.Star3Complete }.Select(r => F(r.GetComponent<Image>().color.a)))
                    + (GameObject.Find("RestartButton") != null ? "" : " (last level)"));
            else
                s.Append("none");
            s.Append("\n");
        }
        var music = GameObject.Find("Jukebox").GetComponent<AudioSource>();
        // Background shapes are found by the object name BGShape; only the first one's position is
        // printed.
        var shapes = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.gameObject.name == "BGShape").ToList();
        s.Append("fade: " + F(GameObject.Find("FadeToWhite").GetComponent<Image>().color.a)
            + " | music: " + F(music.volume) + (music.isPlaying ? " playing " + music.clip.name : " silent")
            + " | droplets in flight: " + Object.FindObjectsOfType<Drop>().Length
            + " | background shapes: " + shapes.Count + (shapes.Count > 0 ? " first at " + shapes[0].transform.position : "")
            + " | fps label: " + GUI.LastLabel);
        return s.ToString();
    }

    /// <summary>
    /// Invariant culture keeps 0.5 parsing the same under any locale; NumberStyles.Float also
    /// allows a sign and an exponent, as in 1e1.
    /// </summary>
    static bool Number(string word, out float value) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// Two decimals in invariant culture, so 1 prints as 1.00 and 0.8 as 0.80.
    /// </summary>
    static string F(float value) => value.ToString("0.00", CultureInfo.InvariantCulture);
}
