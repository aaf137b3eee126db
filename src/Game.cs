/*
 * Runs one gameplay scene in one of two modes chosen by the static gameMode: a story mode with
 * three rounds per level, and an open-ended time trial. SetupLevel picks candidate shape prefabs
 * from the level's shape groups and hides one of them as the solution, sometimes beside a hidden
 * distractor. It then fills the answer buttons and starts a countdown, showing an interstitial ad
 * first when one is due. While play is started and not paused, Update drains the timer, spawns
 * droplets from pointer input and lowers the score, and FixedUpdate spins the hidden shapes. An
 * answer button ends the round through Success or Fail, which schedule the next SetupLevel, the
 * level-complete menu or the game-over menu.
 */
using System;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using ChartboostSDK;
using UnityEngine.UI;

public class Game : MonoBehaviour
{
    /// <summary>
    /// One-based level number, static so it survives the scene reloads done by RestartPressed and
    /// NextLevelPressed; the time trial also uses it as a difficulty step, and it grows by one each
    /// round.
    /// </summary>
    public static int LevelIndex = 1;
    /// <summary>
    /// 1 selects story mode and 2 the time trial (see isStory and isTimeTrial); any other value
    /// skips both branches in SetupLevel.
    /// </summary>
    public static int gameMode = 1;

    /// <summary>
    /// Droplet prefabs, indexed through _dropIndices: 0 circle, 1 poly, 2 rounded, 3 square, 4
    /// triangle.
    /// </summary>
    public List<GameObject> Drops;
    public List<GameObject> Shapes;
    /// <summary>
    /// Shape prefab buckets returned by GetRandomBucket for the group names "circles", "crosses",
    /// "cross_angled" and "rects".
    /// </summary>
    public List<GameObject> Circles;
    public List<GameObject> Crosses;
    public List<GameObject> AngledCrosses;
    public List<GameObject> Rects;

    /// <summary>
    /// Answer button images; button A answers CurrentShapes[0], B [1], C [2] and D [3].
    /// </summary>
    public Image ShapeA;
    public Image ShapeB;
    public Image ShapeC;
    public Image ShapeD;

    public GameObject RotationParticles;
    public GameObject RotationArrow;
    public GameObject NoRotationCircle;

    public GameObject Countdown;

    public AudioClip CountdownFX;
    public AudioClip AddScoreFX;
    public AudioClip AddTimeFX;
    public AudioClip WinFX;
    public AudioClip LoseFX;
    public AudioClip StarFX;

    /// <summary>
    /// Global pause flag read by Update, FixedUpdate and MouseDown; it is also true during the
    /// countdown, so no input or timing runs until GO.
    /// </summary>
    public static bool Paused = false;

    /// <summary>
    /// The hidden solution instance and the optional distractor; both are destroyed and rebuilt by
    /// each SetupLevel.
    /// </summary>
    private GameObject Shape = null;
    private GameObject Shape2 = null;

    /// <summary>
    /// Rotation or no-rotation indicators parented to Shape and Shape2, so they move and spin with
    /// them.
    /// </summary>
    private GameObject Arrow = null;
    private GameObject Arrow2 = null;

    public Text Counter;
    public Image CounterCircle;
    public Text TimeText;
    public Text ScoreText;
    public Text GameInfo;

    public Image TimeCircle;

    public GameObject Stars;
    public Image Star1;
    public Image Star2;
    public Image Star3;

    public RectTransform Star1Complete;
    public RectTransform Star2Complete;
    public RectTransform Star3Complete;

    public GameObject PauseMenu;
    public GameObject GameoOverMenu;
    public GameObject LevelCompleteMenu;

    /// <summary>
    /// Prefabs offered on the answer buttons this round, with no duplicates; solution is the index
    /// of the one instantiated as Shape.
    /// </summary>
    List<GameObject> CurrentShapes;
    int solution;

    private LevelDescription level;
    /// <summary>
    /// Story mode runs rounds 1 to 3 and completes the level once this passes 3; the time trial
    /// keeps counting up and uses it to shrink the time refill.
    /// </summary>
    private int round = 1;

    /// <summary>
    /// Story score, set only in Start, so it spans all three rounds; each droplet costs 1 and each
    /// second costs 1.
    /// </summary>
    private float score = 0;
    /// <summary>
    /// Time trial score: one point per droplet left when a round is won.
    /// </summary>
    private float timeTrialScore = 0;


    /// <summary>
    /// Seconds left this round, lowered in Update; the round fails once its ceiling reaches 0.
    /// </summary>
    private float time = 0;

    private bool gameOver;
    /// <summary>
    /// Last droplet count shown on the counter, so Update refreshes the counter only when count
    /// drops.
    /// </summary>
    private float prevcount;

    /// <summary>
    /// Droplets left this round; float only so it divides cleanly into the fill ratio.
    /// </summary>
    private float count;


    /// <summary>
    /// Seconds until the next droplet while the pointer is held.
    /// </summary>
    private float spawnTimer = 0;

    /// <summary>
    /// False from SetupLevel until the countdown's GO, which blocks the answer buttons, Update and
    /// FixedUpdate.
    /// </summary>
    private bool _started;

    private List<int> _dropIndices;


    /// <summary>
    /// Set when play starts and used by Success and Fail to report whole seconds played.
    /// </summary>
    private DateTime _startTime;

    /// <summary>
    /// Cleared once the arrows have been faded out, so Update starts that fade only once per round.
    /// </summary>
    private bool _arrowsVisible = true;

    void Start()
    {
        // Fixed physics step of 1/60 s to match the 60 fps target; FixedUpdate's per-step rotation
        // therefore runs 60 times a second.
        Application.targetFrameRate = 60;
        Time.fixedDeltaTime = 0.016666668f;
        Time.timeScale = 1;

        // In story mode the level is loaded once and the score budget is set here rather than in
        // SetupLevel, so both carry across the three rounds. Example: time 20 and 30 droplets give
        // a score of 150.
        if (isStory)
        {
            Stars.SetActive(true);

            level = LevelManager.Instance.GetLevel(LevelIndex);
            score = (level.time + level.numDroplets) * 3;
        }

        // level must already be set for story mode; the time trial loads its own level inside
        // SetupLevel.
        SetupLevel();
    }

    void OnApplicationPause(Boolean paused)
    {
        // Sending the app to the background opens the pause menu, so the timer stays stopped on
        // return.
        if (paused)
        {
            PausePressed();
        }
    }

    void OnEnable()
    {
        // Switches the Jukebox object to gameplay music and fades it to full volume each time this
        // component is enabled.
        GameObject.Find("Jukebox").GetComponent<Jukebox>().Play(Jukebox.Tracks.Gameplay);
        GameObject.Find("Jukebox").GetComponent<Jukebox>().FadeVolume(1.0f, 1.0f);
    }

    bool isStory
    {
        get
        {
            return gameMode == 1;
        }
    }

    bool isTimeTrial
    {
        get
        {
            return gameMode == 2;
        }
    }

    /// <summary>
    /// Resets and rebuilds one round: timer and droplet budget, hidden shapes, answer buttons and
    /// indicators. It ends by calling StartGame, either at once or after an ad closes. Success
    /// calls it again for every new round.
    /// </summary>
    void SetupLevel()
    {
        _started = false;
        gameOver = false;
        _arrowsVisible = true;

        if (isStory)
        {
            // Story rounds each restart with the level's full time and droplet count.
            time = level.time;
            count = level.numDroplets;
            prevcount = level.numDroplets;
            TimeCircle.fillAmount = 1;
        }
        else if (isTimeTrial)
        {
            // The 30-second clock is set only on the first round; later rounds keep the time left
            // over plus the refill added in Success.
            if (round == 1)
            {
                time = 30;
                TimeCircle.fillAmount = 1;
            }

            // Difficulty follows LevelIndex*3, so round 4 loads level 12. Past the level count, a
            // level between 55 and 64 is picked at random, because the integer Random.Range
            // excludes its upper bound.
            if (LevelIndex*3 > LevelManager.Instance.NumberOfLevels)
            {
                level = LevelManager.Instance.GetLevel(UnityEngine.Random.Range(55, 65));
            }
            else
            {
                level = LevelManager.Instance.GetLevel(Mathf.Min(LevelManager.Instance.NumberOfLevels, LevelIndex*3));
            }

            // Every time trial round gets the same 30-second scale and 100 droplets, whatever the
            // loaded level says.
            level.time = 30;
            level.numDroplets = 100;

            count = level.numDroplets;
            prevcount = level.numDroplets;

            ScoreText.gameObject.SetActive(true);
            score = (level.time + level.numDroplets) * 3;
        }

        Counter.text = "" + count;

        TimeText.text = "" + Mathf.CeilToInt(time);

        CounterCircle.fillAmount = 1;

        // Colours: {46, 204, 133}, {241, 196, 15}, {231, 76, 60}
        Color32 green = new Color32(46, 204, 133, 255);
        Color32 yellow = new Color32(241, 196, 15, 255);
        Color32 red = new Color32(231, 76, 60, 255);

        // At a fill of 0.5 or more the ring blends yellow to green, and below that red to yellow.
        // Example: a fill of 0.75 sits halfway between yellow and green.
        if (TimeCircle.fillAmount >= 0.5)
        {
            TimeCircle.color = Color32.Lerp(yellow, green, (TimeCircle.fillAmount - 0.5f)/0.5f);
        }
        else
        {
            TimeCircle.color = Color32.Lerp(red, yellow, TimeCircle.fillAmount/0.5f);
        }

        // Builds the droplet types this level allows from its drops list; MouseDown and Update
        // pick among them at random.
        _dropIndices = new List<int>();
        if (level.drops.Contains("circle"))
        {
            _dropIndices.Add(0);
        }
        if (level.drops.Contains("poly"))
        {
            _dropIndices.Add(1);
        }
        if (level.drops.Contains("rounded"))
        {
            _dropIndices.Add(2);
        }
        if (level.drops.Contains("square"))
        {
            _dropIndices.Add(3);
        }
        if (level.drops.Contains("triangle"))
        {
            _dropIndices.Add(4);
        }

        // Logs the loaded level's settings for debugging.
        Debug.Log("---------------------------------------------------------");

        Debug.Log("Level " + level.level);
        
        Debug.Log("numShapes " + level.numShapes);
        Debug.Log("numSolutions " + level.numSolutions);
        Debug.Log("shapeGroups " + String.Join("; ", level.shapeGroups.ToArray()));
        Debug.Log("time " + level.time);
        Debug.Log("numDroplets " + level.numDroplets);

        foreach (var rotation in level.rotations)
        {
            Debug.Log("rotation " + rotation);
        }

        Debug.Log("---------------------------------------------------------");

        CurrentShapes = new List<GameObject>();

        // Adds distinct prefabs until numSolutions are chosen. A new random bucket is drawn after
        // each addition, so candidates can mix groups, and duplicates are simply redrawn.
        var randomBucket = GetRandomBucket();

        while (CurrentShapes.Count < level.numSolutions)
        {
            var random = randomBucket[UnityEngine.Random.Range(0, randomBucket.Count)];
            if (!CurrentShapes.Contains(random))
            {
                CurrentShapes.Add(random);
                randomBucket = GetRandomBucket();
            }
        }

        if (Shape != null)
        {
            Destroy(Shape);
        }

        if (Shape2 != null)
        {
            Destroy(Shape2);
        }

        // The solution is instantiated with its sprite hidden, at the origin when it is the only
        // shape.
        solution = UnityEngine.Random.Range(0, CurrentShapes.Count);
        Shape = Instantiate(CurrentShapes[solution]);
        Shape.GetComponent<SpriteRenderer>().enabled = false;
        Shape.transform.position = Vector3.zero - new Vector3(0, 0, 0);
        Shape.name = "Shape";

        // The distractor is any bucket prefab not offered on the buttons, so it can never be a
        // correct answer. The two shapes sit at x = -2.1 and +2.1, and their sides are swapped
        // half the time.
        if (level.numShapes > 1)
        {
            while (true)
            {
                randomBucket = GetRandomBucket();
                var random = randomBucket[UnityEngine.Random.Range(0, randomBucket.Count)];
                if (!CurrentShapes.Contains(random))
                {
                    Shape2 = Instantiate(random);
                    Shape2.GetComponent<SpriteRenderer>().enabled = false;
                    Shape2.transform.position = Vector3.zero + new Vector3(2.1f, 0, 0);
                    Shape.transform.position = Vector3.zero - new Vector3(2.1f, 0, 0);
                    Shape2.name = "Shape2";
                    break;
                }
            }

            if (UnityEngine.Random.value > 0.5f)
            {
                Shape2.transform.position = Vector3.zero - new Vector3(2.1f,0,0);
                Shape.transform.position = Vector3.zero + new Vector3(2.1f,0,0);
            }
        }

        List<Sprite> sprites = new List<Sprite>();

        // Indexes 0 and 1 are read unconditionally, so a round needs at least two candidates.
        sprites.Add(CurrentShapes[0].GetComponent<SpriteRenderer>().sprite);
        sprites.Add(CurrentShapes[1].GetComponent<SpriteRenderer>().sprite);
        if (CurrentShapes.Count > 2)
        {
            sprites.Add(CurrentShapes[2].GetComponent<SpriteRenderer>().sprite);
        }
        if (CurrentShapes.Count > 3)
        {
            sprites.Add(CurrentShapes[3].GetComponent<SpriteRenderer>().sprite);
        }

        ShapeA.sprite = sprites[0];
        ShapeB.sprite = sprites[1];
        if (level.numSolutions > 2)
        {
            ShapeC.gameObject.SetActive(true);
            ShapeC.sprite = sprites[2];
        }
        else
        {
            ShapeC.gameObject.SetActive(false);            
        }
        if (level.numSolutions > 3)
        {
            ShapeD.gameObject.SetActive(true);
            ShapeD.sprite = sprites[3];
        }
        else
        {
            ShapeD.gameObject.SetActive(false);
        }
        	
        // Spreads the visible buttons evenly around the centre for two, three or four answers.
        if (level.numSolutions == 2)
        {
            ShapeA.GetComponent<RectTransform>().anchoredPosition = new Vector2(-150, 0);
            ShapeB.GetComponent<RectTransform>().anchoredPosition = new Vector2(150, 0);
        }
        else if (level.numSolutions == 3)
        {
            ShapeA.GetComponent<RectTransform>().anchoredPosition = new Vector3(-300, 0, 0);
            ShapeB.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
            ShapeC.GetComponent<RectTransform>().anchoredPosition = new Vector3(300, 0, 0);
        }
        else if (level.numSolutions == 4)
        {
            ShapeA.GetComponent<RectTransform>().anchoredPosition = new Vector2(-360, 0);
            ShapeB.GetComponent<RectTransform>().anchoredPosition = new Vector2(-120, 0);
            ShapeC.GetComponent<RectTransform>().anchoredPosition = new Vector2(120, 0);
            ShapeD.GetComponent<RectTransform>().anchoredPosition = new Vector2(360, 0);
        }

        // A nonzero rotation shows the arrow and zero shows the no-rotation circle. A positive
        // rotation mirrors the arrow on X, because FixedUpdate turns positive values clockwise.
        if (level.rotations[0] != 0)
        {
            Arrow = Instantiate(RotationArrow);
        }
        else
        {
            Arrow = Instantiate(NoRotationCircle);
        }

        Arrow.transform.SetParent(Shape.transform);
        Arrow.transform.localPosition = new Vector3(0,0,0);

        if (level.rotations[0] > 0)
        {
            Arrow.transform.localScale = new Vector3(-1,1,1);
        }

        // A distractor gets its own indicator only when the level lists a second rotation.
        if (Shape2 != null && level.rotations.Count > 1)
        {
            if (level.rotations[1] != 0)
            {
                Arrow2 = Instantiate(RotationArrow);
            }
            else
            {
                Arrow2 = Instantiate(NoRotationCircle);
            }
                    
            Arrow2.transform.SetParent(Shape2.transform);
            Arrow2.transform.localPosition = new Vector3(0,0,0);

            if (level.rotations[1] > 0)
            {
                Arrow2.transform.localScale = new Vector3(-1,1,1);
            }
        }

        // Makes the overlay opaque white, so the fade in StartGame always starts fully covered.
        GameObject.Find("FadeToWhite").GetComponent<Image>().color = Color.white;

        // Globals.ShowInterstitial is set by ShowInterstitial before a scene reload. When an ad is
        // cached, StartGame waits until the ad is dismissed or fails to load.
        if (Globals.ShowInterstitial && !Settings.Instance.HideAds)
        {
            if (Chartboost.hasInterstitial(CBLocation.GameScreen))
            {
                Debug.Log("Show Interstitial: Game.SetupLevel()");

                Globals.ShowInterstitial = false;

                // Both handlers are declared before they are assigned, so each lambda can
                // unsubscribe both and neither fires on a later ad.
                Action<CBLocation> onDismiss = null;
                Action<CBLocation, CBImpressionError> onFailToLoad = null;

                onDismiss = (CBLocation location) => 
                    {
                        Debug.Log("Did dismiss ad -> start game");
                        Chartboost.didDismissInterstitial -= onDismiss;
                        Chartboost.didFailToLoadInterstitial -= onFailToLoad;

                        LeanTween.delayedCall(0.5f, (obj)=>
                            {
                                StartGame();
                            });
                    };

                onFailToLoad = (CBLocation location, CBImpressionError error) => 
                    {
                        Debug.Log("Did fail to load ad -> start game");
                        Chartboost.didDismissInterstitial -= onDismiss;
                        Chartboost.didFailToLoadInterstitial -= onFailToLoad;
                        StartGame();
                    };

                Chartboost.didDismissInterstitial += onDismiss;
                Chartboost.didFailToLoadInterstitial += onFailToLoad;

                // Caches the next ad right after showing this one; every branch recaches.
                Chartboost.showInterstitial(CBLocation.GameScreen);
                Chartboost.cacheInterstitial(CBLocation.GameScreen);
            }
            else
            {
                StartGame();
                Chartboost.cacheInterstitial(CBLocation.GameScreen);
            }
        }
        else
        {
            StartGame();
            Chartboost.cacheInterstitial(CBLocation.GameScreen);
        }
    }

    /// <summary>
    /// Picks one of the level's shapeGroups at random and maps its name to a prefab list. It
    /// returns null for an unknown name or when no level is loaded.
    /// </summary>
    List<GameObject> GetRandomBucket()
    {

        if (level == null)
        {
            return null;
        }

        var bucket = level.shapeGroups[UnityEngine.Random.Range(0, level.shapeGroups.Count)];

        if (bucket.Equals("circles"))
        {
            return Circles;
        }

        if (bucket.Equals("crosses"))
        {
            return Crosses;
        }

        if (bucket.Equals("cross_angled"))
        {
            return AngledCrosses;
        }

        if (bucket.Equals("rects"))
        {
            return Rects;
        }

        return null;
    }

    /// <summary>
    /// Fades in from white and plays a 3, 2, 1, GO countdown as nested tween callbacks. Each number
    /// pulses for 0.1 s there and back, then waits 0.6 s. Play unlocks 0.2 s after GO.
    /// </summary>
    void StartGame()
    {       
        // Keeps input and timers stopped during the countdown; the innermost callback clears it.
        Game.Paused = true;

        if (PauseMenu != null)
        {
            PauseMenu.SetActive(false);
        }

        //fade from white
        LeanTween.alpha(GameObject.Find("FadeToWhite").GetComponent<RectTransform>(), 0f, 0.2f).setOnComplete(() =>
        {
            LeanTween.scale(Countdown, new Vector3(1,1,1), 0f);
            if (Countdown.GetComponent<RectTransform>() != null)
            {
                
                LeanTween.alphaText(Countdown.GetComponent<RectTransform>(), 1, 0.1f);
            }

            if (Countdown.GetComponent<Text>() != null)
            {
                Countdown.GetComponent<Text>().text = "3";
            }
           
            if (GetComponent<AudioSource>() != null)
            {
                GetComponent<AudioSource>().volume = Settings.Instance.SFXVolume;
                GetComponent<AudioSource>().pitch = 0.8f;
                GetComponent<AudioSource>().PlayOneShot(CountdownFX);
            }

            LeanTween.scale(Countdown, new Vector3(1.2f, 1.2f, 1f), 0.1f).setLoopPingPong(1).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
            {
                LeanTween.delayedCall(0.6f, () =>
                {
                    Countdown.GetComponent<Text>().text = "2";
                    GetComponent<AudioSource>().volume = Settings.Instance.SFXVolume;
                    GetComponent<AudioSource>().pitch = 0.8f;
                    GetComponent<AudioSource>().PlayOneShot(CountdownFX);
                    LeanTween.scale(Countdown, new Vector3(1.2f, 1.2f, 1f), 0.1f).setLoopPingPong(1).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
                    {
                        LeanTween.delayedCall(0.6f, () =>
                        {
                            Countdown.GetComponent<Text>().text = "1";
                            GetComponent<AudioSource>().volume = Settings.Instance.SFXVolume;
                            GetComponent<AudioSource>().pitch = 0.8f;
                            GetComponent<AudioSource>().PlayOneShot(CountdownFX);
                            LeanTween.scale(Countdown, new Vector3(1.2f, 1.2f, 1f), 0.1f).setLoopPingPong(1).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
                                {
                                    LeanTween.delayedCall(0.6f, () =>
                                        {
                                            Countdown.GetComponent<Text>().text = "GO!";
                                            GetComponent<AudioSource>().volume = Settings.Instance.SFXVolume;
                                            GetComponent<AudioSource>().pitch = 1f;
                                            GetComponent<AudioSource>().PlayOneShot(CountdownFX);
                                            LeanTween.scale(Countdown, new Vector3(1.8f, 1.8f, 1f), 0.3f).setEase(LeanTweenType.easeOutCirc);
                                            LeanTween.alphaText(Countdown.GetComponent<RectTransform>(), 0, 0.3f);

                                            LeanTween.delayedCall(0.2f, () =>
                                            {
                                                // Play begins: buttons and input unlock, the start
                                                // time is recorded, and the arrows fade to half
                                                // alpha over one second.
                                                _started = true;
                                                Game.Paused = false;
                                                _startTime = DateTime.Now;
                                                LeanTween.alpha(Arrow, 0.5f, 1);
                                                if (Shape2 != null)
                                                {
                                                    LeanTween.alpha(Arrow2, 0.5f, 1);
                                                }
                                            });
                                        });
                                });
                        });
                    });
                });
            });
        });
    }

    /// <summary>
    /// Each answer button wins only when its index matches solution, and it is ignored before GO or
    /// after the round ended.
    /// </summary>
    public void ButtonAPressed()
    {
        if (gameOver || !_started)
        {
            return;
        }

        if (solution == 0)
        {
            Success();
        }
        else
        {
            Fail();
        }
    }

    public void ButtonBPressed()
    {
        if (gameOver || !_started)
        {
            return;
        }

        if (solution == 1)
        {
            Success();
        }
        else
        {
            Fail();
        }
    }

    public void ButtonCPressed()
    {
        if (gameOver || !_started)
        {
            return;
        }

        if (solution == 2)
        {
            Success();
        }
        else
        {
            Fail();
        }
    }

    public void ButtonDPressed()
    {
        if (gameOver || !_started)
        {
            return;
        }

        if (solution == 3)
        {
            Success();
        }
        else
        {
            Fail();
        }
    }

    #region In Game Menu

    /// <summary>
    /// Also reached from OnApplicationPause and the Escape key. It shows the round info, stops all
    /// tweens, including pending countdown and round-transition callbacks, and lowers the music to
    /// 0.3.
    /// </summary>
    public void PausePressed()
    {
        PauseMenu.SetActive(true);     

        Game.Paused = true;

        if (isStory)
        {
            GameInfo.text = string.Format("Level {0}\nRound {1} of 3", level.level, round);
        }
        else
        {
            GameInfo.text = string.Format("Time Trial\nRound {0}", round);
        }
      
        LeanTween.pause(this.gameObject);

        LeanTween.pause(Countdown);

        LeanTween.pauseAll();

        GameObject.Find("Jukebox").GetComponent<Jukebox>().FadeVolume(0.3f, 1.0f);
    }

    /// <summary>
    /// Undoes PausePressed; resuming all tweens lets any interrupted countdown or transition
    /// finish.
    /// </summary>
    public void ResumePressed()
    {
        if (PauseMenu != null)
        {
            PauseMenu.SetActive(false);
        }

        Game.Paused = false;

        LeanTween.resume(this.gameObject);

        LeanTween.resume(Countdown);

        LeanTween.resumeAll();

        if (GameObject.Find("Jukebox") != null && GameObject.Find("Jukebox").GetComponent<Jukebox>() != null)
        {
            GameObject.Find("Jukebox").GetComponent<Jukebox>().FadeVolume(1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Restarting a time trial returns LevelIndex to 1, so difficulty starts over; story replays
    /// the same level. Either way the scene reloads after a 0.2 s fade to white.
    /// </summary>
    public void RestartPressed()
    {
        ShowInterstitial();

        if (isTimeTrial)
        {
            LevelIndex = 1;
        }

        LeanTween.alpha(GameObject.Find("FadeToWhite").GetComponent<RectTransform>(), 1f, 0.2f).setOnComplete(() =>
        {
            SceneManager.LoadScene("Gameplay");
        });
    }

    /// <summary>
    /// LevelIndex is raised before the reload, so the new scene's Start loads the next level.
    /// </summary>
    public void NextLevelPressed()
    {
        LevelIndex++;
      
        ShowInterstitial();

        LeanTween.alpha(GameObject.Find("FadeToWhite").GetComponent<RectTransform>(), 1f, 0.2f).setOnComplete(() =>
        {
            SceneManager.LoadScene("Gameplay");
        });
    }

    public void ExitGamePressed()
    {
        Globals.FadeIn = true;

        LeanTween.alpha(GameObject.Find("FadeToWhite").GetComponent<RectTransform>(), 1f, 0.2f).setOnComplete(() =>
        {  
            // Story exits to the play menu and the time trial to the main menu.
            if (isStory)
            {
                SceneManager.LoadScene("PlayMenu");
            }
            else
            {
                SceneManager.LoadScene("MainMenu");
            }
        });

        Debug.Log("Last interstitial shown at: " + Globals.LastInterstitial + "( " + (DateTime.Now - Globals.LastInterstitial).TotalMinutes + " )");

        ShowInterstitial();
    }

    /// <summary>
    /// Flags an ad only when more than 3 minutes have passed since the last flagged one. The
    /// timestamp is taken when flagged, not when the ad is actually shown.
    /// </summary>
    void ShowInterstitial()
    {
        if ((DateTime.Now - Globals.LastInterstitial).TotalMinutes > 3)
        {
            Globals.ShowInterstitial = true;
            Globals.LastInterstitial = DateTime.Now;
        }
    }

    #endregion

    /// <summary>
    /// Handles a correct answer: it reveals the shapes, fades the indicators and explodes every
    /// droplet. After 2 s it finishes the level, starts the next story round, or scores and refills
    /// a time trial round. Achievement and streak updates run immediately, before the delayed part.
    /// </summary>
    void Success()
    {
        LeanAudio.play(WinFX);

        gameOver = true;

        Shape.GetComponent<SpriteRenderer>().enabled = true;

        if (Shape2 != null)
        {
            Shape2.GetComponent<SpriteRenderer>().enabled = true;
        }

        LeanTween.alpha(Arrow, 0f, 0.3f);
        if (Shape2 != null)
        {
            LeanTween.alpha(Arrow2, 0f, 0.3f);
        }
        LeanTween.delayedCall(2f, () =>
        {
            round++;

            // The three-round story level is done. part is the remaining score over a third of the
            // starting budget, so it runs from 0 to 3 and its ceiling gives the stars. Example:
            // budget 150 with 80 left gives 1.6 and 2 stars.
            if (isStory && round > 3)
            {
                float part = score / (level.time + level.numDroplets);

                LevelProgress.Instance.SetStarsForLevel(LevelIndex, Mathf.CeilToInt(part));

                SocialManager.Instance.UpdateChapterProgress();
                LeanTween.alpha(Star1Complete, 1f, 0.3f);
                

                LeanTween.scale(Star1Complete, new Vector3(1.3f, 1.3f, 1f), 0.3f).setLoopPingPong(1);
                GetComponent<AudioSource>().volume = Settings.Instance.SFXVolume;
                GetComponent<AudioSource>().pitch = 0.8f;
                GetComponent<AudioSource>().PlayOneShot(StarFX);

                // Extra stars are staggered by 0.3 s each, and each plays a higher pitch.
                if (part > 1)
                {
                    LeanTween.alpha(Star2Complete, 1f, 0.3f).setDelay(0.3f);             
                    LeanTween.scale(Star2Complete, new Vector3(1.3f, 1.3f, 1f), 0.3f).setLoopPingPong(1).setDelay(0.3f);
                    LeanTween.delayedCall(0.3f, () =>
                        {
                            GetComponent<AudioSource>().volume = Settings.Instance.SFXVolume;
                            GetComponent<AudioSource>().pitch = 0.9f;
                            GetComponent<AudioSource>().PlayOneShot(StarFX);
                        });
                }

                if (part > 2)
                {
                    LeanTween.alpha(Star3Complete, 1f, 0.3f).setDelay(0.6f);
                    LeanTween.scale(Star3Complete, new Vector3(1.3f, 1.3f, 1f), 0.3f).setLoopPingPong(1).setDelay(0.6f);
                    LeanTween.delayedCall(0.6f, () =>
                        {
                            GetComponent<AudioSource>().volume = Settings.Instance.SFXVolume;
                            GetComponent<AudioSource>().pitch = 1f;
                            GetComponent<AudioSource>().PlayOneShot(StarFX);
                        });
                }

                LevelCompleteMenu.SetActive(true);
                // The object named RestartButton is hidden once LevelIndex reaches the level
                // count.
                if (LevelIndex >= LevelManager.Instance.NumberOfLevels)
                {
                    GameObject.Find("RestartButton").SetActive(false);
                }
                GameObject.Find("LevelText").GetComponent<Text>().text = "Level " + LevelIndex;
            }
            else if (isStory)
            {
                LeanTween.delayedCall(0.2f, () =>
                    {
                        SetupLevel();
                    });
            }
            else if (isTimeTrial)
            {
                // Each droplet left is turned into one score point, one tick at a time.
                // dropsLeft is taken before the ticks start lowering count.
                int dropsLeft = Mathf.CeilToInt(count);
                LeanTween.delayedCall(0.005f, () =>
                    {
                        timeTrialScore++;

                        ScoreText.text = ""+timeTrialScore;
                                               
                        count--;
                        count = Mathf.Max(0, count);

                        LeanAudio.play(AddScoreFX, Vector3.zero, Settings.Instance.SFXVolume * 0.3f);


                        float part = count / level.numDroplets;
                        
                        Counter.text = "" + count;
                       
                        CounterCircle.fillAmount = part;        
                        
                    }).setRepeat(dropsLeft);

                // The clock is floored and refilled in whole seconds. The refill is max(5, 20 -
                // 2*round), capped so the clock does not pass 30. Example: round 3 gives 14, and
                // with 22 s left the cap makes it 8.
                time = Mathf.FloorToInt(time);
                int refill = Mathf.Max(5, (20 - round * 2));

                refill = Mathf.CeilToInt(Mathf.Min(refill, 30 - time));

                // The time refill starts only after the droplet ticks have had time to run; each
                // tick adds one second and redraws the ring colour.
                LeanTween.delayedCall(dropsLeft * 0.03f, () =>
                    {
                        LeanTween.delayedCall(0.02f, () =>
                            {
                                time++;

                                LeanAudio.play(AddTimeFX, Vector3.zero, Settings.Instance.SFXVolume * 0.3f);

                                TimeCircle.fillAmount = time / 30; 

                                TimeText.text = "" + time;

                                Color32 green = new Color32(46, 204, 133, 255);
                                Color32 yellow = new Color32(241, 196, 15, 255);
                                Color32 red = new Color32(231, 76, 60, 255);

                                if (TimeCircle.fillAmount >= 0.5)
                                {
                                    TimeCircle.color = Color32.Lerp(yellow, green, (TimeCircle.fillAmount - 0.5f)/0.5f);
                                }
                                else
                                {
                                    TimeCircle.color = Color32.Lerp(red, yellow, TimeCircle.fillAmount/0.5f);
                                }
                            }).setRepeat(refill);
                    });

                // Round milestone achievements are checked once per won time trial round.
                if (isTimeTrial)
                {
                    if (round >= 10)
                    {
                        SocialManager.Instance.GetToLevel10inTimeTrial();
                    }
                    if (round >= 20)
                    {
                        SocialManager.Instance.GetToLevel20inTimeTrial();
                    }
                    if (round >= 30)
                    {
                        SocialManager.Instance.GetToLevel30inTimeTrial();
                    }
                    if (round >= 40)
                    {
                        SocialManager.Instance.GetToLevel40inTimeTrial();
                    }
                }

                LevelIndex++;

                // The next round waits long enough for both the droplet and time animations,
                // scaled by their counts.
                LeanTween.delayedCall(dropsLeft * 0.04f + refill * 0.2f, () =>
                    {
                        SetupLevel();
                    });
            }
        });

        Drop[] drops = GameObject.FindObjectsOfType<Drop>();

        foreach (var drop in drops)
        {
            drop.Explode();
        }

        // Whole seconds from GO to the answer, also used for the under-5-seconds achievement.
        int timeTaken = (int)(DateTime.Now - _startTime).TotalSeconds;
        SocialManager.Instance.PostTimePlayed(timeTaken);

        if (timeTaken < 5)
        {
            SocialManager.Instance.BeatLevelInUnder5Seconds();
        }

        // Checked now, before the time trial ticks start lowering count after the 2 s delay.
        if (count == level.numDroplets)
        {
            SocialManager.Instance.BeatLevelWithoutUsingDrops();
        }

        // The win streak persists in PlayerPrefs across sessions and is reset to 0 by Fail.
        int streak = PlayerPrefs.GetInt("streak", 0);
        streak++;

        PlayerPrefs.SetInt("streak", streak);
        PlayerPrefs.Save();

        if (streak >= 10)
        {
            SocialManager.Instance.Beat10LevelsInARow();
        }

        if (streak >= 20)
        {
            SocialManager.Instance.Beat20LevelsInARow();
        }
    }

    /// <summary>
    /// Handles a wrong answer or the timer running out. It reveals the shapes, explodes the
    /// droplets and shows the game-over menu 2 s later. A time trial also posts its score and round
    /// to the leaderboard and analytics.
    /// </summary>
    void Fail()
    {
        LeanAudio.play(LoseFX);

        gameOver = true;

        Shape.GetComponent<SpriteRenderer>().enabled = true;

        if (Shape2 != null)
        {
            Shape2.GetComponent<SpriteRenderer>().enabled = true;
        }

        LeanTween.alpha(Arrow, 0f, 0.3f);

        if (Shape2 != null)
        {
            LeanTween.alpha(Arrow2, 0f, 0.3f);
        }

        LeanTween.delayedCall(2f, () =>
            {
                GameoOverMenu.SetActive(true);
            });

        Drop[] drops = GameObject.FindObjectsOfType<Drop>();
        
        foreach (var drop in drops)
        {
            drop.Explode();
        }

        if (isTimeTrial)
        {
            SocialManager.Instance.PostHighscore((int)timeTrialScore);

            Analytics.CustomEvent("GameOver - Time Trial", 
                new Dictionary<string, object>
                {
                    { "round", round },
                    { "score", timeTrialScore },
                });
        }

        PlayerPrefs.SetInt("streak", 0);

        int timeTaken = (int)(DateTime.Now - _startTime).TotalSeconds;
        SocialManager.Instance.PostTimePlayed(timeTaken);
    }

    private bool _mouseDown = false;

    /// <summary>
    /// A press spawns one droplet at once and sets a 0.1 s delay before the held repeat in Update
    /// begins. _mouseDown is set before the guard, so holding through GO still starts the repeat.
    /// </summary>
    public void MouseDown()
    {
        _mouseDown = true;

        if (gameOver || Shape == null || !_started || Game.Paused)
        {
            return;
        }

        if (count > 0 && !gameOver)
        {
            GameObject drop = Instantiate(Drops[_dropIndices[UnityEngine.Random.Range(0, _dropIndices.Count)]]);
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            // Droplets appear at the pointer's x and 5 units above the hidden shape, at z 0.
            pos.y = Shape.transform.position.y + 5;
            drop.transform.position = pos;

            count--;
            if (isStory)
            {
                score--;
            }
        }

        spawnTimer = 0.1f;
    }

    public void MouseUp()
    {
        _mouseDown = false;
    }

    /// <summary>
    /// Runs only during live play. Each frame it drains the timer, fails the round at zero, hides
    /// the indicators once they have been read, repeats droplets while held, and refreshes the
    /// counter and star bars.
    /// </summary>
    void Update()
    {
        if (gameOver || Shape == null || !_started || Game.Paused)
        {
            return;
        }

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            PausePressed();
        }

        time -= Time.deltaTime;

        // The ceiling keeps the display at 1 until time actually reaches 0. Example: 0.2 s shows
        // 1, and -0.01 s gives 0 and fails the round.
        int timeInt = Mathf.CeilToInt(time);

        TimeText.text = "" + (timeInt);

        if (level != null)
        {
            TimeCircle.fillAmount = time / level.time;
        }
        else
        {
            TimeCircle.fillAmount = time / 30;
        }

        // Colours: {46, 204, 133}, {241, 196, 15}, {231, 76, 60}
        Color32 green = new Color32(46, 204, 133, 255);
        Color32 yellow = new Color32(241, 196, 15, 255);
        Color32 red = new Color32(231, 76, 60, 255);

        if (TimeCircle.fillAmount >= 0.5)
        {
            TimeCircle.color = Color32.Lerp(yellow, green, (TimeCircle.fillAmount - 0.5f)/0.5f);
        }
        else
        {
            TimeCircle.color = Color32.Lerp(red, yellow, TimeCircle.fillAmount/0.5f);
        }

        if (timeInt <= 0)
        {
            Fail();
            return;
        }

        // The indicators fade once 3 s have passed and at least one droplet has been used.
        if (time < level.time - 3 && count < level.numDroplets && _arrowsVisible)
        {
            LeanTween.alpha(Arrow, 0f, 0.3f);
            if (Shape2 != null)
            {
                LeanTween.alpha(Arrow2, 0f, 0.3f);
            }
            _arrowsVisible = false;
        }

        // While held, a new droplet comes every 0.02 s, at most one per frame.
        if (_mouseDown && count > 0 && !gameOver)
        {
            spawnTimer -= Time.deltaTime;
            if (spawnTimer <= 0)
            {
                GameObject drop = Instantiate(Drops[_dropIndices[UnityEngine.Random.Range(0, _dropIndices.Count)]]);
                Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                pos.z = 0;
                pos.y = Shape.transform.position.y + 5;
                drop.transform.position = pos;

                count--;
                if (isStory)
                {
                    score--;
                }
                spawnTimer = 0.02f;
            }
        }

        if (count < prevcount)
        {
            float part = count / level.numDroplets;

            Counter.text = "" + count;

            CounterCircle.fillAmount = part;

            prevcount = count;
        }
        
        if (isStory)
        {
            score -= Time.deltaTime;
            // The same budget split into three bars: 80 of 150 gives 0.533, so Star1 is full,
            // Star2 is 60% filled and Star3 is empty.
            float part = score / ((level.time + level.numDroplets) * 3);

            Star1.fillAmount = Mathf.Clamp((part)/0.333f, 0, 1);
            Star2.fillAmount = Mathf.Clamp((part-0.333f)/0.333f, 0, 1);
            Star3.fillAmount = Mathf.Clamp((part-0.666f)/0.333f, 0, 1);
        }
    }

    /// <summary>
    /// Each physics step turns a shape by -0.1 degrees times its rotation value. At 60 steps a
    /// second, a rotation of 2 gives 12 degrees a second clockwise, and negative values turn
    /// counter-clockwise.
    /// </summary>
    void FixedUpdate()
    {
        if (!_started || Game.Paused)
        {
            return;
        }

        if (Shape != null)
        {
            Shape.GetComponent<Rigidbody2D>().MoveRotation(Shape.GetComponent<Rigidbody2D>().rotation-0.1f * level.rotations[0]);
        }

        if (Shape2 != null && level.rotations.Count > 1)
        {
            Shape2.GetComponent<Rigidbody2D>().MoveRotation(Shape2.GetComponent<Rigidbody2D>().rotation-0.1f * level.rotations[1]);
        }
    }
}
