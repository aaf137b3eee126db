// The start's scenes: what the engine's scene files would hold, built in code from blank placeholder art.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each Build creates a fresh set of objects for the named scene; Play.Start calls it for MainMenu
/// and hands it to Engine.BuildScene for later loads.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Order matters: indexes 0 to 3 become Circles, Crosses, AngledCrosses and Rects, and the
    /// names match the shape groups in LevelManager's table.
    /// </summary>
    static readonly string[] Groups = { "circles", "crosses", "cross_angled", "rects" };
    /// <summary>
    /// These match the drop names in LevelManager's table; Game.Drops keeps this order.
    /// </summary>
    static readonly string[] DropNames = { "circle", "poly", "rounded", "square", "triangle" };

    public static string Current { get; private set; }

    /// <summary>Gameplay, or a menu scene (PlayMenu, MainMenu) holding the common objects only.</summary>
    public static void Build(string name)
    {
        Current = name;
        var camera = Make("Main Camera", null, typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        // An orthographic size of 6 shows 12 world units from the bottom of the view to the top.
        camera.GetComponent<Camera>().orthographicSize = 6;
        // The Jukebox's one track gets a blank clip named gameplay, which State prints while it
        // plays.
        Make("Jukebox", null, typeof(AudioSource), typeof(Jukebox)).GetComponent<Jukebox>().Gameplay = new AudioClip { name = "gameplay" };
        Make("FadeToWhite", null, typeof(RectTransform), typeof(Image));
        Make("Background", null, typeof(Background));
        Make("FPSDisplay", null, typeof(FPSDisplay));
        Make("Sound", null, typeof(AudioSource), typeof(AudioVolume)).GetComponent<AudioSource>().volume = 0.8f;
        var purchaser = Make("Purchaser", null, typeof(Purchaser)).GetComponent<Purchaser>();
        // Purchase results print straight to the console, between the states Play prints.
        purchaser.onSuccess = () => Console.WriteLine("Purchase: success");
        purchaser.onError = error => Console.WriteLine("Purchase: " + error.Title + ": " + error.Message);
        // Game objects are made before Starter, so Starter still comes last in Gameplay too.
        if (name == "Gameplay")
            BuildGame();
        var starter = Make("Starter", null, typeof(Starter)).GetComponent<Starter>();
        // Four groups times five gives 20 sprites, named circles_1 through rects_5, the same names
        // the shape prefabs get.
        starter.Shapes = Groups.SelectMany(g => Enumerable.Range(1, 5).Select(i => Art(g + "_" + i))).ToList();
        // Every scene other than Gameplay counts as a menu, so building one asks for an
        // interstitial once Starter starts.
        starter.Menu = name != "Gameplay";
    }

    static void BuildGame()
    {
        // The root stays inactive while components are added and wired and is activated only at
        // the end, so Game is enabled with every reference already set.
        var root = Make("Game", null, typeof(AudioSource));
        root.SetActive(false);
        var game = root.AddComponent<Game>();
        Clips(game);
        // One pair of particle prefabs is shared by all five drops.
        var particles = Prefab("Particles", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        var collisionParticles = Prefab("CollisionParticles", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        game.Drops = DropNames.Select(n =>
        {
            var drop = Prefab(n, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(Collider2D), typeof(AudioSource), typeof(Drop));
            drop.GetComponent<SpriteRenderer>().sprite = Art("drop_" + n);
            // Drops get a radius of 0.1, against 1.5 for the hidden shapes.
            drop.GetComponent<Collider2D>().radius = 0.1f;
            drop.GetComponent<Drop>().Particles = particles;
            drop.GetComponent<Drop>().CollisionParticles = collisionParticles;
            Clips(drop.GetComponent<Drop>());
            return drop;
        }).ToList();
        var groups = Groups.Select(g => Enumerable.Range(1, 5).Select(i =>
        {
            var shape = Prefab(g + "_" + i, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(Collider2D));
            shape.tag = "Shape";
            shape.GetComponent<SpriteRenderer>().sprite = Art(shape.name);
            // Kinematic, so physics does not move the hidden shapes.
            shape.GetComponent<Rigidbody2D>().isKinematic = true;
            shape.GetComponent<Collider2D>().radius = 1.5f;
            return shape;
        }).ToList()).ToList();
        (game.Circles, game.Crosses, game.AngledCrosses, game.Rects) = (groups[0], groups[1], groups[2], groups[3]);
        game.RotationArrow = Prefab("RotationArrow", typeof(SpriteRenderer));
        game.NoRotationCircle = Prefab("NoRotationCircle", typeof(SpriteRenderer));

        var canvas = Make("Canvas", null, typeof(RectTransform));
        (game.ShapeA, game.ShapeB, game.ShapeC, game.ShapeD) = (Ui<Image>("ButtonA", canvas), Ui<Image>("ButtonB", canvas), Ui<Image>("ButtonC", canvas), Ui<Image>("ButtonD", canvas));
        game.Countdown = Ui<Text>("Countdown", canvas).gameObject;
        game.Counter = Ui<Text>("Counter", canvas);
        game.CounterCircle = Ui<Image>("CounterCircle", canvas);
        game.TimeText = Ui<Text>("TimeText", canvas);
        game.TimeCircle = Ui<Image>("TimeCircle", canvas);
        game.ScoreText = Ui<Text>("ScoreText", canvas);
        // Score and stars start hidden; State prints them only once the game activates them.
        game.ScoreText.gameObject.SetActive(false);
        game.Stars = Make("Stars", canvas.transform, typeof(RectTransform));
        (game.Star1, game.Star2, game.Star3) = (Ui<Image>("Star1", game.Stars), Ui<Image>("Star2", game.Stars), Ui<Image>("Star3", game.Stars));
        game.Stars.SetActive(false);

        game.PauseMenu = Make("PauseMenu", canvas.transform, typeof(RectTransform));
        game.GameInfo = Ui<Text>("GameInfo", game.PauseMenu);
        game.GameoOverMenu = Make("GameOverMenu", canvas.transform, typeof(RectTransform));
        game.LevelCompleteMenu = Make("LevelCompleteMenu", canvas.transform, typeof(RectTransform));
        // RestartButton sits under the level-complete menu; Play allows next only while it can be
        // found.
        Ui<Image>("RestartButton", game.LevelCompleteMenu);
        Ui<Text>("LevelText", game.LevelCompleteMenu);
        var stars = Enumerable.Range(1, 3).Select(i => Ui<Image>("Star" + i + "Complete", game.LevelCompleteMenu)).ToList();
        // The three completion stars start fully transparent; State prints their alpha as the star
        // result.
        stars.ForEach(s => s.color = new Color(1, 1, 1, 0));
        (game.Star1Complete, game.Star2Complete, game.Star3Complete) = ((RectTransform)stars[0].transform, (RectTransform)stars[1].transform, (RectTransform)stars[2].transform);
        // All three menus start off, so State reports none until the game opens one.
        foreach (var menu in new[] { game.PauseMenu, game.GameoOverMenu, game.LevelCompleteMenu })
            menu.SetActive(false);

        root.SetActive(true);
    }

    /// <summary>
    /// A null parent leaves the object at the scene root.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] types)
    {
        var go = new GameObject(name, types);
        go.transform.SetParent(parent);
        return go;
    }

    static T Ui<T>(string name, GameObject parent) where T : Component =>
        Make(name, parent.transform, typeof(RectTransform), typeof(T)).GetComponent<T>();

    static GameObject Prefab(string name, params Type[] types)
    {
        var go = new GameObject(name, types);
        Engine.Prefab(go);
        return go;
    }

    /// <summary>
    /// The sprite and its texture share the name, which State prints for choices and hidden shapes.
    /// </summary>
    static Sprite Art(string name) => new Sprite { name = name, texture = new Texture { name = name } };

    /// <summary>A blank placeholder clip for each of the behaviour's sound fields.</summary>
    static void Clips(MonoBehaviour behaviour)
    {
        // Only public fields of type AudioClip are filled, each with a clip named after its field,
        // so a field Pop would get a clip named Pop.
        foreach (var field in behaviour.GetType().GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            field.SetValue(behaviour, new AudioClip { name = field.Name });
    }
}

/// <summary>
/// What the scene's own menu scripts would start: the background gets its shapes and a menu scene asks for an
/// interstitial. Made last, so it starts after the scene's other behaviours.
/// </summary>
class Starter : MonoBehaviour
{
    public List<Sprite> Shapes;
    public bool Menu;

    void Start()
    {
        // Background is made earlier in every Build, so this Find succeeds in any scene.
        GameObject.Find("Background").GetComponent<Background>().SetShapes(Shapes);
        if (Menu)
            AdsManager.Instance.ShowInterstitial();
    }
}
