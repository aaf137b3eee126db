/*
 * Tests the parts that run without playing a scene: the level table, saved settings, the Facebook
 * access token, the in-app store, SDK start-up and chapter progress. Most tests call World.Fresh
 * first to clear preferences and output, and the store tests also use reflection to clear the
 * purchaser's static state, so every purchaser starts uninitialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Facebook.Unity;
using Facebook.Unity.Canvas;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>What runs without a scene: levels, settings, the access token, the store, the SDK loader, chapters.</summary>
public class PartsTests
{
    [Fact]
    public void AllLevelsKeepTheRulesAndGrowHarder()
    {
        var groups = new[] { "circles", "crosses", "cross_angled", "rects" };
        var drops = new[] { "circle", "poly", "rounded", "square", "triangle" };
        Assert.Equal(64, LevelManager.Instance.NumberOfLevels);
        LevelDescription previous = null;
        for (var n = 1; n <= 64; n++)
        {
            var level = LevelManager.Instance.GetLevel(n);
            Assert.Equal(n, level.level);
            Assert.InRange(level.numSolutions, 2, 4);
            Assert.InRange(level.numShapes, 1, 2);
            Assert.Equal(level.numShapes, level.rotations.Count);
            Assert.Subset(new HashSet<string>(groups), new HashSet<string>(level.shapeGroups));
            Assert.Subset(new HashSet<string>(drops), new HashSet<string>(level.drops));
            // Each shape group must supply enough distinct shapes, at five per group, for the
            // solutions and the decoys. Example: two groups give 10, which covers 4 solutions plus
            // 2 shapes minus 1.
            Assert.True(level.shapeGroups.Count * 5 >= level.numSolutions + level.numShapes - 1);
            if (previous != null)
            {
                // Difficulty never eases: time and droplets never rise from one level to the next,
                // and solutions never fall.
                Assert.True(level.time <= previous.time && level.numDroplets <= previous.numDroplets);
                Assert.True(level.numSolutions >= previous.numSolutions);
            }
            previous = level;
        }
        var first = LevelManager.Instance.GetLevel(1);
        Assert.Equal((1, 2, 0f), (first.numShapes, first.numSolutions, first.rotations[0]));
        Assert.Equal(2, previous.numShapes);
        Assert.NotEqual(0f, previous.rotations[0]);

        // Changing the returned level must not alter later lookups, so GetLevel(1) still reports
        // 30.
        first.time = 1;
        Assert.Equal(30f, LevelManager.Instance.GetLevel(1).time);
    }

    [Fact]
    public void SettingsLoadDefaultsAndTheAdsFlagStaysOnceSaved()
    {
        World.Fresh();
        Assert.Equal((1f, 1f, false), (Settings.Instance.MusicVolume, Settings.Instance.SFXVolume, Settings.Instance.HideAds));

        Settings.Instance.MusicVolume = 0.25f;
        Settings.Instance.HideAds = true;
        Settings.Instance.Save();
        // Saving false after true must not clear the flag; the reload still reads HideAds as true.
        Settings.Instance.HideAds = false;
        Settings.Instance.Save();
        Settings.Instance.Load();
        Assert.Equal((0.25f, true), (Settings.Instance.MusicVolume, Settings.Instance.HideAds));
    }

    [Fact]
    public void AccessTokenRefusesMissingFields()
    {
        var expiry = new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var none = new string[0];
        Assert.Throws<ArgumentNullException>(() => new AccessToken("", "42", expiry, none));
        Assert.Throws<ArgumentNullException>(() => new AccessToken("token", "", expiry, none));
        // Empty token or user id throws ArgumentNullException, a MinValue expiry throws
        // ArgumentException, and null permissions throw ArgumentNullException.
        Assert.Throws<ArgumentException>(() => new AccessToken("token", "42", DateTime.MinValue, none));
        Assert.Throws<ArgumentNullException>(() => new AccessToken("token", "42", expiry, null));
    }

    [Fact]
    public void AccessTokenWritesItsFourKeys()
    {
        var token = new AccessToken("token", "42", new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc), new[] { "email", "public_profile" });
        var json = JsonSerializer.Deserialize<Dictionary<string, string>>(token.ToJson());
        Assert.Equal("email,public_profile", json[LoginResult.PermissionsKey]);
        // The expiry is written as whole Unix seconds in UTC, and the permissions as one
        // comma-joined string.
        Assert.Equal("1893456000", json[LoginResult.ExpirationTimestampKey]);
        Assert.Equal("token", json[LoginResult.AccessTokenKey]);
        Assert.Equal("42", json[LoginResult.UserIdKey]);
    }

    /// <summary>
    /// Clears the purchaser's private static controller and extension provider, so each test starts
    /// with an uninitialized store, then records each success or error as a line in the list.
    /// </summary>
    static (Purchaser, List<string>) NewPurchaser()
    {
        foreach (var name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            typeof(Purchaser).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var said = new List<string>();
        var purchaser = new GameObject("Store").AddComponent<Purchaser>();
        purchaser.onSuccess = () => said.Add("success");
        purchaser.onError = error => said.Add(error.Title + ": " + error.Message);
        return (purchaser, said);
    }

    [Fact]
    public void TheStoreAnswersUnpaidAndRestoresOnlyOnApple()
    {
        World.Fresh();
        var (purchaser, said) = NewPurchaser();
        purchaser.BuyRemoveAds();
        purchaser.InitializePurchasing();
        purchaser.BuyRemoveAds();
        purchaser.RestorePurchases();
        Application.platform = RuntimePlatform.IPhonePlayer;
        purchaser.RestorePurchases();
        // The expected order is: a buy before initializing fails, a buy once initialized is
        // declined because test purchases do not pay, restoring on Linux is unsupported, and
        // restoring on iPhone succeeds.
        Assert.Equal(new[] { "Error: InApp-purchase system is not initialized.", "Error: Purchase failed: PaymentDeclined",
            "Error: Not supported on this platform.", "success" }, said);
        Assert.False(Settings.Instance.HideAds);
    }

    [Fact]
    public void APaidPurchaseHidesAdsAndIsSaved()
    {
        World.Fresh();
        var (purchaser, said) = NewPurchaser();
        // One engine step runs before the purchase, since a buy on an uninitialized store fails.
        Engine.Step();
        UnityPurchasing.PurchasesPayForTests = true;
        purchaser.BuyRemoveAds();
        Assert.Equal(new[] { "success" }, said);
        Settings.Instance.HideAds = false;
        Settings.Instance.Load();
        Assert.True(Settings.Instance.HideAds);
    }

    [Fact]
    public void FBInitGivesTheSdkItsCanvasFacebook()
    {
        World.Fresh();
        FB.FacebookImpl = null;
        // Init does not finish at once; the SDK reports initialized only after an engine step.
        FB.Init();
        Assert.False(FB.IsInitialized);
        Engine.Step();
        Assert.IsType<CanvasFacebook>(FB.FacebookImpl);
    }

    [Fact]
    public void ChapterProgressIsTheShareOfLevelsWithStars()
    {
        World.Fresh();
        foreach (var level in new[] { 1, 2, 3, 4, 17 })
            LevelProgress.Instance.SetStarsForLevel(level, 1);
        SocialManager.Instance.UpdateChapterProgress();
        var output = World.Output.ToString();
        // Chapters hold 16 levels: four starred levels in chapter 1 give 4/16 = 25, one in chapter
        // 2 gives 1/16 = 6.25, and chapter 3 has none.
        Assert.Contains("progress 25 on achievement_chapter_1", output);
        Assert.Contains("progress 6.25 on achievement_chapter_2", output);
        Assert.Contains("progress 0 on achievement_chapter_3", output);
    }
}
