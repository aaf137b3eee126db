/*
 * Exercises the game end to end by driving the World helper with typed commands ("story", "wait",
 * "down", "press", "pause" and others) and reading back UI text, PlayerPrefs, globals and printed
 * output. Each test begins with World.Fresh, which clears preferences and globals and reloads the
 * main menu, so no state carries over between tests. Time passes only through "wait" commands, so
 * every timing assertion counts simulated seconds from the command before it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The jobs, played through the scenes and commands of the start.</summary>
public class JobTests
{
    static Game Game => World.Game;

    [Fact]
    public void ThreeRightChoicesCompleteAStoryLevelWithItsStarsSaved()
    {
        World.Fresh();
        World.Run("story 1");
        World.Run("wait 0.5");
        // After half a second the three-second pre-round countdown still shows its first value.
        Assert.Equal("3", Game.Countdown.GetComponent<Text>().text);
        for (var round = 0; round < 3; round++)
        {
            Assert.False(Game.LevelCompleteMenu.activeSelf);
            // The level-complete menu must stay hidden until the third right round.
            World.PlayRound(true);
        }
        Assert.True(Game.LevelCompleteMenu.activeSelf);
        Assert.Equal("Level 1", GameObject.Find("LevelText").GetComponent<Text>().text);
        // Three right rounds with no droplets used earn all three stars, and the streak counts the
        // finished level.
        Assert.Equal(3, LevelProgress.Instance.GetStarsForLevel(1));
        Assert.Equal(3, PlayerPrefs.GetInt("streak"));
        World.Run("wait 1");
        // The third star's image fades in, so its alpha reaches 1 only after an extra second.
        Assert.Equal(1f, Game.Star3Complete.GetComponent<Image>().color.a);
    }

    [Theory]
    [InlineData("wrong choice")]
    [InlineData("time out")]
    public void AWrongChoiceOrATimeOutEndsInGameOverAndResetsTheStreak(string ending)
    {
        World.Fresh();
        PlayerPrefs.SetInt("streak", 5);
        World.Run("story 1");
        if (ending == "time out")
            World.Run("wait 33");
        else
            World.PlayRound(false);
        // "wait 33" covers the three-second countdown plus the full thirty-second timer, so the
        // timer reads 0; a wrong press right after the countdown leaves it at 30.
        Assert.Equal(ending == "time out" ? "0" : "30", Game.TimeText.text);
        World.Run("wait 2");
        Assert.True(Game.GameoOverMenu.activeSelf);
        // The streak set to 5 beforehand must drop to 0 on either ending.
        Assert.Equal(0, PlayerPrefs.GetInt("streak"));
    }

    [Fact]
    public void HeldTouchesDropDropletsThatBurstOnTheShapeOrVanishOffScreen()
    {
        World.Fresh();
        World.Run("story 1");
        // The extra half second past the countdown puts play in progress before the touch at
        // screen centre.
        World.Run("wait 3.5");
        World.Run("down 640 360");
        World.Run("wait 0.5");
        World.Run("up");
        var left = int.Parse(Game.Counter.text);
        // A half-second hold spends droplets, so the counter must land somewhere in this range,
        // and both circular fills shrink below full.
        Assert.InRange(left, 40, 58);
        Assert.True(Game.CounterCircle.fillAmount < 1 && Game.Star3.fillAmount < 1);
        Assert.NotEmpty(Object.FindObjectsOfType<Drop>());
        World.Run("wait 1.5");
        // Droplets hitting the shape spawn both particle prefabs, and by then no Drop is left.
        Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.gameObject.name == "CollisionParticles(Clone)");
        Assert.Contains(Object.FindObjectsOfType<ParticleSystem>(), p => p.gameObject.name == "Particles(Clone)");
        Assert.Empty(Object.FindObjectsOfType<Drop>());

        World.Run("wait 1");
        // A tap near the left edge misses the shape; it costs one droplet, bursts nothing, and
        // leaves no particles behind once the earlier ones expire.
        World.Run("down 40 360");
        World.Run("up");
        World.Run("wait 2");
        Assert.Equal(left - 1, int.Parse(Game.Counter.text));
        Assert.Empty(Object.FindObjectsOfType<Drop>());
        Assert.Empty(Object.FindObjectsOfType<ParticleSystem>());
    }

    [Fact]
    public void ATimeTrialWinScoresTheDropletsLeftAndRefillsTimeAndGameOverPostsTheScore()
    {
        World.Fresh();
        World.Run("trial");
        World.Run("wait 3.5");
        World.Run("down 640 360");
        World.Run("up");
        World.Run("wait 2");
        // In a time trial one tap costs one droplet (99 left) and two seconds of play take the
        // timer to 28.
        Assert.Equal(("99", "28"), (Game.Counter.text, Game.TimeText.text));
        World.Run("press " + World.Choice(true));
        World.Run("wait 5.5");
        // The right choice scores the droplets left (99) and refills the timer to 30; five seconds
        // later the droplet counter is refilled to 100.
        Assert.Equal(("99", "30"), (Game.ScoreText.text, Game.TimeText.text));
        World.Run("wait 5");
        Assert.Equal("100", Game.Counter.text);

        // A wrong choice ends the trial, posting score 99 to the leaderboard and logging that the
        // game ended in round 2.
        World.Run("press " + World.Choice(false));
        Assert.Contains("Social: score 99 on leaderboard_time_trial", World.Output.ToString());
        Assert.Contains("Analytics: GameOver - Time Trial round=2, score=99", World.Output.ToString());
    }

    [Fact]
    public void PauseByButtonEscapeOrBackgroundFreezesTheGameUntilResumed()
    {
        World.Fresh();
        World.Run("story 1");
        World.Run("wait 0.5");
        World.Run("pause");
        World.Run("wait 5");
        // While paused, five simulated seconds leave the countdown and round label untouched.
        Assert.Equal("3", Game.Countdown.GetComponent<Text>().text);
        Assert.Equal("Level 1\nRound 1 of 3", Game.GameInfo.text);
        World.Run("resume");
        World.Run("wait 3");
        Assert.Equal("GO!", Game.Countdown.GetComponent<Text>().text);
        Assert.False(Game.PauseMenu.activeSelf);

        // Escape and sending the app to the background must both open the pause menu and freeze
        // the timer text.
        foreach (var command in new[] { "escape", "background" })
        {
            World.Run("wait 1");
            World.Run(command);
            var time = Game.TimeText.text;
            World.Run("wait 5");
            Assert.True(Game.PauseMenu.activeSelf);
            Assert.Equal(time, Game.TimeText.text);
            World.Run("resume");
        }
        var frozen = Game.TimeText.text;
        World.Run("wait 2");
        // After the last resume the timer runs again, which shows that resuming undoes the freeze.
        Assert.NotEqual(frozen, Game.TimeText.text);
    }

    [Fact]
    public void RestartNextAndExitLoadTheirScenes()
    {
        World.Fresh();
        World.Run("story 5");
        World.PlayRound(false);
        // On game over the next-level button is not available, so the command returns a message
        // instead of loading a scene.
        Assert.StartsWith("That button", World.Run("next"));
        World.Run("restart");
        World.Run("wait 0.5");
        // Restart reloads the same level (5) in the Gameplay scene with the game-over menu closed.
        Assert.Equal((5, "Gameplay", false), (Game.LevelIndex, Scenes.Current, Game.GameoOverMenu.activeSelf));

        World.Run("story 64");
        for (var round = 0; round < 3; round++)
            World.PlayRound(true);
        // Beating the last level (64) shows no restart button.
        Assert.Null(GameObject.Find("RestartButton"));
        World.Run("story 63");
        for (var round = 0; round < 3; round++)
            World.PlayRound(true);
        World.Run("next");
        World.Run("wait 0.5");
        Assert.Equal((64, "Gameplay"), (Game.LevelIndex, Scenes.Current));

        World.Run("pause");
        World.Run("exit");
        World.Run("wait 0.5");
        // Exiting from a story level returns to PlayMenu, while exiting a time trial returns to
        // MainMenu.
        Assert.Equal("PlayMenu", Scenes.Current);
        World.Run("trial");
        World.Run("pause");
        World.Run("exit");
        World.Run("wait 0.5");
        Assert.Equal("MainMenu", Scenes.Current);
    }

    [Fact]
    public void AnInterstitialIsAskedForAtMostEvery3MinutesAndNeverWithAdsRemoved()
    {
        World.Fresh();
        // Setting the last ad four minutes back makes the first restart eligible for an
        // interstitial.
        Globals.LastInterstitial = DateTime.Now.AddMinutes(-4);
        World.Run("story 1");
        World.PlayRound(false);
        World.Run("restart");
        Assert.True(Globals.ShowInterstitial);
        World.Run("wait 0.5");
        // Half a second after loading, the flag is consumed and the ad is logged.
        Assert.False(Globals.ShowInterstitial);
        Assert.Contains("video ad shown at Game Screen", World.Output.ToString());

        World.Run("wait 4");
        World.PlayRound(false);
        World.Run("restart");
        // The second loss comes seconds after the first ad, inside the three-minute gap, so no
        // interstitial is requested.
        Assert.False(Globals.ShowInterstitial);

        World.Fresh();
        Settings.Instance.HideAds = true;
        Globals.LastInterstitial = DateTime.Now.AddMinutes(-4);
        World.Run("story 1");
        World.PlayRound(false);
        World.Run("exit");
        World.Run("wait 0.5");
        Assert.True(Globals.ShowInterstitial);
        // With ads hidden the flag is still set on exit, but no ad plays and the fade overlay
        // stays clear.
        Assert.DoesNotContain("video ad shown", World.Output.ToString());
        Assert.Equal(0f, GameObject.Find("FadeToWhite").GetComponent<Image>().color.a);
    }

    [Fact]
    public void AVideoAdMutesTheMusicAndTheGameStartsAfterIt()
    {
        World.Fresh();
        // Raising the flag before loading the level makes the ad play first.
        Globals.ShowInterstitial = true;
        World.Run("story 1");
        World.Run("wait 1");
        var music = GameObject.Find("Jukebox").GetComponent<AudioSource>();
        Assert.True(Globals.VideoAdShowing);
        Assert.Equal(0f, music.volume);
        Assert.Equal(1f, GameObject.Find("FadeToWhite").GetComponent<Image>().color.a);
        // During the ad the music is muted, the screen stays faded to white, and the countdown has
        // not begun.
        Assert.Equal("", Game.Countdown.GetComponent<Text>().text);

        World.Run("wait 3");
        Assert.False(Globals.VideoAdShowing);
        Assert.Equal(1f, music.volume);
        World.Run("wait 3.5");
        // The ad ends within four seconds and restores the music; 3.5 more seconds bring the
        // countdown to "GO!" with the fade cleared.
        Assert.Equal("GO!", Game.Countdown.GetComponent<Text>().text);
        Assert.Equal(0f, GameObject.Find("FadeToWhite").GetComponent<Image>().color.a);
    }

    [Fact]
    public void AchievementsAndScoresAreReported()
    {
        World.Fresh();
        // A streak of 19 means that one more win reaches both the 10 and the 20 streak
        // achievements.
        PlayerPrefs.SetInt("streak", 19);
        World.Run("story 1");
        World.PlayRound(true);
        var output = World.Output.ToString();
        // The single round is won without touching the screen and within the timer, which explains
        // the droplet and speed achievements.
        foreach (var achievement in new[] { "20_levels_in_a_row", "10_levels_in_a_row", "level_without_using_drops", "level_in_under_5_seconds" })
            Assert.Contains("progress 100 on achievement_beat_" + achievement, output);
        Assert.Contains("on leaderboard_time_played", output);
    }

    [Fact]
    public void BackgroundShapesDriftAndWrapAndTheFpsLabelShows()
    {
        World.Fresh();
        var shapes = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.gameObject.name == "BGShape").ToList();
        Assert.Equal(50, shapes.Count);
        // The rightmost shape is tracked because it is the first to wrap.
        var last = shapes.OrderBy(s => s.transform.position.x).Last();
        var start = last.transform.position;
        World.Run("wait 1");
        Assert.Equal(start.y + 0.2f, last.transform.position.y, 2);
        World.Run("wait 15");
        // One second moves y by 0.2 and sixteen seconds move x by 3.2, so the drift is 0.2 units
        // per second on each axis; the minus 30 is the wrap back to the left.
        Assert.Equal(start.x + 3.2f - 30, last.transform.position.x, 1);
        // The FPS label reports 1000/60 ≈ 16.7 ms for frames stepped at 60 per second.
        Assert.Equal("16.7 ms (60 fps)", GUI.LastLabel);
        // Minutes later the field still fills the camera's view.
        World.Run("wait 600");
        Assert.True(shapes.Count(s => Math.Abs(s.transform.position.x) < 10 && Math.Abs(s.transform.position.y) < 6) >= 4);
    }

    [Fact]
    public void SoundsFollowTheSfxVolumeAndMusicTheMusicVolume()
    {
        World.Fresh();
        Settings.Instance.SFXVolume = 0.5f;
        Settings.Instance.MusicVolume = 0.5f;
        World.Run("story 1");
        World.Run("wait 3.5");
        World.Run("down 640 360");
        // The "Sound" object's volume is checked against a value scaled from the 0.5 SFX setting,
        // while the Game's own source and the jukebox take 0.5 directly.
        Assert.Equal(0.4f, GameObject.Find("Sound").GetComponent<AudioSource>().volume, 3);
        Assert.Equal(0.5f, Game.GetComponent<AudioSource>().volume);
        Assert.Equal(0.5f, GameObject.Find("Jukebox").GetComponent<AudioSource>().volume);
        // For up to 60 steps of 0.02 s, polls for the first droplet whose audio is playing; First
        // throws if none ever plays.
        var splash = Enumerable.Range(0, 60).Select(_ =>
        {
            World.Run("wait 0.02");
            return Object.FindObjectsOfType<Drop>().Select(d => d.GetComponent<AudioSource>()).FirstOrDefault(a => a.isPlaying);
        }).First(a => a != null);
        Assert.Equal(0.5f, splash.volume);
    }
}
