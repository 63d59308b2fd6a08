/*
 * Plays the game scene through Level and checks the results: panels, sprites, timers, saved prefs
 * and the name of the state machine's current state. Each test starts with Load, which clears
 * PlayerPrefs and sets only the prefs it is given, so tests share no saved state unless one loads
 * twice on purpose. The helpers build on one another: PlayUntil steps Play(1) until a condition
 * holds, WalkTo holds an arrow key, TakeSpawnedKey waits for a key clone and jumps on it, and Win
 * grants ten keys and walks to the gate. Some tests reach private StateMachine fields by
 * reflection or replace SceneManager.scenes, so those field names and that list must stay in step
 * with the game.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The jobs played on the start program's scene, then the rules they rest on.</summary>
public class GameTests
{
    /// <summary>
    /// Short aliases for the keys passed to Play, so calls read as the input held for those steps.
    /// </summary>
    private const KeyCode Right = KeyCode.RightArrow, Left = KeyCode.LeftArrow, Space = KeyCode.Space;

    /// <summary>
    /// Clearing every pref first keeps earlier tests and earlier loads from leaking in. Passing
    /// playedBefore false leaves "PlayedBefore" unset, so the intro shows. The default timeScore of
    /// -1 stores no best time, while any value of 0 or more is saved as the best time before the
    /// scene loads.
    /// </summary>
    private static Level Load(bool playedBefore = true, int timeScore = -1)
    {
        PlayerPrefs.DeleteAll();
        if (playedBefore) PlayerPrefs.SetInt("PlayedBefore", 1);
        if (timeScore >= 0) PlayerPrefs.SetInt("TimeScore", timeScore);
        Level.Load();
        return Level.Current;
    }

    /// <summary>
    /// Compares states by the runtime type's simple name, such as "Idle_Dream", so renaming a state
    /// class breaks every string check here.
    /// </summary>
    private static string State(Level l) => l.machine.CurrentState.GetType().Name;
    private static Rigidbody2D Body(Component c) => c.GetComponent<Rigidbody2D>();
    /// <summary>
    /// Turns off the enemy's following so it cannot reach the player and take keys while a test is
    /// timing phases.
    /// </summary>
    private static void StopEnemy(Level l) => l.enemy.GetComponent<EnemyPathfindingAIScript>().followEnable = false;

    /// <summary>
    /// The condition is checked before each step, so an already true condition returns 0. The final
    /// assert makes a timeout fail the test instead of quietly returning most. The returned step
    /// count is what the timing ranges in the tests check.
    /// </summary>
    private static int PlayUntil(Level l, Func<bool> done, int most = 3000)
    {
        int frames = 0;
        for (; !done() && frames < most; frames++) l.Play(1);
        Assert.True(done());
        return frames;
    }

    /// <summary>
    /// The direction is chosen once, from the start position. The loop stops within 0.1 of x, or as
    /// soon as the player is past x, so an overshoot or a knockback never turns the walk around.
    /// The 30 idle steps that follow let pickups and triggers settle before the caller asserts.
    /// </summary>
    private static void WalkTo(Level l, float x)
    {
        var t = l.player.transform;
        var key = x > t.position.x ? Right : Left;
        while (Math.Abs(x - t.position.x) > 0.1f && (key == Right) == (x > t.position.x)) l.Play(1, key);
        l.Play(30);
    }

    /// <summary>
    /// Waits for a spawned clone, walks under it and presses Space once. It then waits up to 100
    /// steps until Unity's null check reports the key destroyed, and idles 80 more steps.
    /// </summary>
    private static void TakeSpawnedKey(Level l)
    {
        PlayUntil(l, () => GameObject.Find("Key(Clone)"));
        var key = GameObject.Find("Key(Clone)");
        WalkTo(l, key.transform.position.x);
        l.Play(1, Space);
        PlayUntil(l, () => !key, 100);
        l.Play(80);
    }

    /// <summary>
    /// Sets CollectedKeys to 10 directly instead of collecting keys, then walks to x 12, the gate,
    /// and expects the win state at once.
    /// </summary>
    private static void Win(Level l)
    {
        l.machine.CollectedKeys = 10;
        WalkTo(l, 12);
        Assert.Equal("GameWonState", State(l));
    }

    [Fact]
    public void IntroThenControlsUntilTheNextPressThenDream()
    {
        var l = Load(playedBefore: false);
        Assert.True(l.introPanel.enabled);
        Assert.False(l.keyText.enabled);
        Assert.False(l.scoreText.enabled);
        // Return is held for 4 steps and then 30 idle steps pass, so one further press must be
        // enough to leave the controls panel for the dream.
        l.Play(4, KeyCode.Return);
        l.Play(30);
        Assert.True(l.controlsPanel.enabled);
        Assert.False(l.introPanel.enabled);
        l.Play(1, KeyCode.Return);
        Assert.Equal("Idle_Dream", State(l));
        Assert.False(l.controlsPanel.enabled);
        Assert.False(l.introPanel.enabled);
        Assert.Equal(1, PlayerPrefs.GetInt("PlayedBefore"));
    }

    [Fact]
    public void ReturningPlayerStartsInTheDream()
    {
        var l = Load();
        Assert.Equal("Idle_Dream", State(l));
        Assert.False(l.introPanel.enabled);
    }

    [Fact]
    public void DreamAndNightmareAlternate()
    {
        var l = Load();
        StopEnemy(l);
        // Expects the timer slider at half after 500 steps, with no shaking yet, and shaking by
        // 810 steps in total.
        l.Play(500);
        Assert.InRange(l.timer.value, 0.49f, 0.51f);
        Assert.False(l.timerAnimator.GetBool("shaking"));
        l.Play(310);
        Assert.True(l.timerAnimator.GetBool("shaking"));
        PlayUntil(l, () => State(l) == "Idle_Nightmare", 200);
        var spawned = GameObject.Find("Key(Clone)");
        Assert.DoesNotContain(l.timerImages, i => i.enabled);
        Assert.True(l.grain.active);
        Assert.DoesNotContain(l.keys, k => k.enabled);
        Assert.False(spawned.GetComponent<BoxCollider2D>().enabled || spawned.GetComponent<SpriteRenderer>().enabled);
        Assert.True(l.enemy.activeSelf);
        Assert.Equal("GateNightmare", l.gate.sprite.name);
        Assert.Equal(new[] { "SkyNightmare", "TreeNightmare" }, l.sprites.Select(s => s.sprite.name));
        // The nightmare is expected to last about 1000 steps from its first step. Afterwards the
        // map keys and the spawned clone's collider come back on.
        Assert.InRange(PlayUntil(l, () => State(l) == "Idle_Dream"), 990, 1010);
        Assert.False(l.grain.active || l.enemy.activeSelf);
        Assert.True(l.keys.All(k => k.enabled) && spawned.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(new[] { "SkyDream", "TreeDream" }, l.sprites.Select(s => s.sprite.name));
    }

    [Fact]
    public void AKeyTheSceneGivesAsCurrentSwitchesWithThePhases()
    {
        Load();
        // Keeps the first scene builder and wraps it, so that after building, the private
        // currentKey is forced to keys[7]. LoadScene(0) then runs the wrapper, and that key's
        // collider must follow the phases.
        var build = SceneManager.scenes[0];
        SceneManager.scenes = new Action[] { () =>
        {
            build();
            typeof(StateMachine).GetField("currentKey", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Level.Current.machine, Level.Current.keys[7].gameObject);
        } };
        SceneManager.LoadScene(0);
        var l = Level.Current;
        StopEnemy(l);
        l.player.KeySpawner.keyAmount = 1;
        var collider = l.keys[7].GetComponent<BoxCollider2D>();
        PlayUntil(l, () => State(l) == "Idle_Nightmare");
        Assert.False(collider.enabled);
        PlayUntil(l, () => State(l) == "Idle_Dream");
        Assert.True(collider.enabled);
    }

    [Fact]
    public void MoveFlipAndJumpOncePerLanding()
    {
        var l = Load();
        var t = l.player.transform;
        l.Play(10, Right);
        Assert.InRange(t.position.x, 0.9f, 1.1f);
        Assert.True(t.localScale.x > 0);
        l.Play(5, Left);
        Assert.True(t.localScale.x < 0);
        Assert.InRange(t.position.x, 0.4f, 0.6f);
        l.Play(1, Space);
        // A jump sets vertical velocity to exactly 8. A second Space 5 steps later must not jump
        // again while airborne, and after 100 steps on the ground it jumps again.
        Assert.Equal(8, Body(l.player).velocity.y);
        l.Play(5);
        l.Play(1, Space);
        Assert.True(Body(l.player).velocity.y < 7.5f);
        l.Play(100);
        l.Play(1, Space);
        Assert.Equal(8, Body(l.player).velocity.y);
    }

    [Fact]
    public void TouchingAKeyInTheDreamTakesIt()
    {
        var l = Load();
        var key = l.keys[0];
        // Walking to x 2 passes keys[0]. The destroyed object tests false, the count reads "01/10"
        // and the counter shakes.
        WalkTo(l, 2);
        Assert.False(key);
        Assert.Equal(1, l.machine.CollectedKeys);
        Assert.Equal("01/10", l.keyText.text);
        Assert.True(l.keyAnimator.GetBool("shake"));
    }

    [Fact]
    public void KeySpawnsAfterFiveSecondsAndAgainAfterAPickup()
    {
        var l = Load();
        // No clone exists after 245 steps, but one does by 255, placed at a spawn point matched by
        // x and y.
        l.Play(245);
        Assert.False(GameObject.Find("Key(Clone)"));
        l.Play(10);
        var key = GameObject.Find("Key(Clone)");
        Assert.Contains(l.spawnPoints, p => p.position.x == key.transform.position.x && p.position.y == key.transform.position.y);
        WalkTo(l, key.transform.position.x);
        l.Play(1, Space);
        PlayUntil(l, () => !key, 100);
        Assert.Equal(1, l.machine.CollectedKeys);
        // The next spawn is counted from the pickup, so it takes about 250 steps again.
        Assert.InRange(PlayUntil(l, () => GameObject.Find("Key(Clone)"), 300), 245, 255);
    }

    [Fact]
    public void EnemyHitCostsOneKeyAndBelowZeroLoses()
    {
        var l = Load();
        // Walking to 3.5 collects three map keys. Each enemy hit removes one and pushes the player
        // back faster than MoveSpeed. Hits are at least 5 steps apart, and going from 0 to -1
        // shows the lose panel.
        WalkTo(l, 3.5f);
        Assert.Equal(3, l.machine.CollectedKeys);
        PlayUntil(l, () => l.machine.CollectedKeys < 3);
        Assert.Equal(2, l.machine.CollectedKeys);
        Assert.True(Body(l.player).velocity.x < -l.player.MoveSpeed);
        Assert.Equal("Idle_Nightmare", State(l));
        Assert.False(l.losePanel.enabled);
        Assert.True(PlayUntil(l, () => l.machine.CollectedKeys < 2) >= 5);
        PlayUntil(l, () => l.losePanel.enabled);
        Assert.Equal("GameLostState", State(l));
        Assert.Equal(-1, l.machine.CollectedKeys);
    }

    [Fact]
    public void EnemyChasesInTheNightmare()
    {
        var l = Load();
        l.Play(600);
        // During the dream the enemy stays at x 30. It only closes in and faces right-scale once
        // the nightmare starts.
        Assert.Equal(30, l.enemy.transform.position.x);
        PlayUntil(l, () => State(l) == "Idle_Nightmare");
        l.Play(100);
        Assert.True(l.enemy.transform.position.x < 27);
        Assert.True(l.enemy.transform.localScale.x > 0);
    }

    [Fact]
    public void TenKeysOpenTheGateAndWin()
    {
        var l = Load();
        // Eight map keys lie before 9.5, and the two spawned keys make ten, which switches the
        // gate sprite to unlocked.
        WalkTo(l, 9.5f);
        Assert.Equal(8, l.machine.CollectedKeys);
        Assert.Equal("GateLocked", l.gate.sprite.name);
        TakeSpawnedKey(l);
        TakeSpawnedKey(l);
        Assert.Equal("GateUnlocked", l.gate.sprite.name);
        WalkTo(l, 12);
        Assert.Equal("GameWonState", State(l));
        Assert.False(l.player.enabled);
        var time = PlayerPrefs.GetInt("TimeScore");
        // The first win has no earlier best, so the best time equals this time, both with
        // two-digit seconds.
        Assert.Equal($"Your Time: 00:{time:00}", l.yourTime.text);
        Assert.Equal($"Best Time: 00:{time:00}", l.bestTime.text);
        l.Play(100);
        var x = l.player.transform.position.x;
        // The player component is disabled after winning, so held arrows no longer move it.
        l.Play(20, Right);
        Assert.Equal(x, l.player.transform.position.x);
    }

    [Fact]
    public void PlayClockStartsWithTheDreamAndStopsAtTheEnd()
    {
        var l = Load(playedBefore: false);
        l.Play(100);
        // The first Return leaves the intro and the second leaves the controls. The clock is only
        // expected to start there, reading "00:08" 420 steps later.
        l.Play(1, KeyCode.Return);
        l.Play(1);
        l.Play(1, KeyCode.Return);
        l.Play(420);
        Assert.Equal("00:08", l.scoreText.text);
        Win(l);
        var end = l.scoreText.text;
        l.Play(100);
        Assert.Equal(end, l.scoreText.text);
    }

    [Fact]
    public void RestartKeepsPrefsAndQuitEnds()
    {
        var l = Load();
        Win(l);
        // Restart builds a new Level.Current but keeps the prefs. A non-restart click must raise
        // Application.quitting, and the handler is removed so it does not outlast this test.
        l.Click(restart: true);
        Assert.NotSame(l, Level.Current);
        l = Level.Current;
        Assert.Equal("Idle_Dream", State(l));
        Assert.True(PlayerPrefs.HasKey("TimeScore"));
        Win(l);
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        l.Click(restart: false);
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void CameraZoneFollowsThePlayersBody()
    {
        var l = Load();
        WalkTo(l, 5);
        Assert.True(l.vcam.activeSelf);
        WalkTo(l, 9.5f);
        Assert.False(l.vcam.activeSelf);
    }

    [Fact]
    public void ParallaxLayersFollowTheCamera()
    {
        var l = Load();
        WalkTo(l, 5);
        var x = l.camera.transform.position.x;
        // The far layer moves at 0.8 of the camera's x and the near one at 0.4, compared to three
        // decimals.
        Assert.Equal(x * 0.8f, l.layers[0].transform.position.x, 3);
        Assert.Equal(x * 0.4f, l.layers[1].transform.position.x, 3);
    }

    [Fact]
    public void MeterFollowsTheKeysInTheMapAndTheVignetteFadesToIt()
    {
        var l = Load();
        l.Play(1);
        // The meter starts at 80 and the vignette at 0.99. Taking keys[0] drops the meter to 70
        // and colours the fill by lerping red to green at 70/80. The vignette then eases toward
        // 0.7.
        Assert.Equal(0.99f, l.vignette.intensity.value, 4);
        Assert.Equal(80, l.meterSlider.value);
        WalkTo(l, 2);
        l.Play(1);
        Assert.Equal(70, l.meterSlider.value);
        Assert.Equal(Color.Lerp(Color.red, Color.green, 70 / 80f), l.meterFill.color);
        l.Play(30);
        Assert.InRange(l.vignette.intensity.value, 0.69f, 0.7f);
        // Two decreases and one increase net one step of 10, so 70 becomes 60.
        l.meter.Decrease();
        l.meter.Decrease();
        l.meter.Increase();
        l.Play(1);
        Assert.Equal(60, l.meterSlider.value);
    }

    [Fact]
    public void BlurTakesExactValuesAndTransitGateShowsTheNightmare()
    {
        var l = Load();
        var focus = l.depthOfField.focusDistance;
        // Only the inputs 1 and -1 are expected to give 1.1 and -0.9. Both 0 and 0.5 leave the
        // focus distance at 3.
        l.machine.BlurPostProcessingEffect(1);
        Assert.Equal(1.1f, focus.value, 5);
        l.machine.BlurPostProcessingEffect(-1);
        Assert.Equal(-0.9f, focus.value, 5);
        l.machine.BlurPostProcessingEffect(0);
        Assert.Equal(3, focus.value);
        l.machine.BlurPostProcessingEffect(0.5f);
        Assert.Equal(3, focus.value);
        l.machine.TransitGate();
        Assert.Equal("GateNightmare", l.gate.sprite.name);
    }

    [Fact]
    public void ClockAndBestTimeSplitIntoMinutesAndSeconds()
    {
        // A saved best of 60 seconds shows as "01:00", and the clock carries seconds into minutes
        // the same way.
        var l = Load(timeScore: 60);
        StopEnemy(l);
        l.Play(3010);
        Assert.Equal("01:00", l.scoreText.text);
        l.Play(3250);
        Assert.Equal("02:05", l.scoreText.text);
        Win(l);
        Assert.Matches("^Your Time: 02:0[5-9]$", l.yourTime.text);
        Assert.Equal("Best Time: 01:00", l.bestTime.text);
    }

    [Fact]
    public void BestTimeIsReplacedOnlyByALowerTime()
    {
        // A win slower than the saved best of 1 keeps it. After reloading with a best of 100, a
        // two-second win replaces it and is saved.
        var l = Load(timeScore: 1);
        Win(l);
        Assert.Equal("Best Time: 00:01", l.bestTime.text);
        l = Load(timeScore: 100);
        Win(l);
        Assert.Equal("Best Time: 00:02", l.bestTime.text);
        Assert.Equal(2, PlayerPrefs.GetInt("TimeScore"));
    }

    [Fact]
    public void GateWinsOnlyWithTenKeysInTheDream()
    {
        var l = Load();
        StopEnemy(l);
        // Standing in the gate with nine keys does nothing, and ten keys during the nightmare
        // still do not win. The win only comes when the dream returns.
        WalkTo(l, 12);
        l.machine.CollectedKeys = 9;
        l.Play(10);
        Assert.Equal("Idle_Dream", State(l));
        PlayUntil(l, () => State(l) == "Idle_Nightmare");
        l.machine.CollectedKeys = 10;
        l.Play(10);
        Assert.Equal("Idle_Nightmare", State(l));
        PlayUntil(l, () => State(l) == "GameWonState");
        Assert.True(l.winPanel.enabled);
    }

    [Fact]
    public void TheGameEndsOnce()
    {
        // Console output is captured and restored in finally so later tests still print. Counting
        // "Transiting to" lines shows each end state is entered only once.
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            var l = Load();
            PlayUntil(l, () => l.losePanel.enabled);
            // Keys keep dropping after the loss, yet no second lost transition may be logged.
            PlayUntil(l, () => l.machine.CollectedKeys < -2);
            l = Load();
            Win(l);
            l.Play(100);
        }
        finally
        {
            Console.SetOut(console);
        }
        var lines = log.ToString().Split('\n');
        Assert.Single(lines, s => s.StartsWith("Transiting to StateMachine+GameLostState"));
        Assert.Single(lines, s => s.StartsWith("Transiting to StateMachine+GameWonState"));
    }

    [Fact]
    public void TimerShakesOnceADreamPhase()
    {
        var l = Load();
        StopEnemy(l);
        // Once shaking is cleared by hand it must not return in the same dream. The next dream
        // sets it again between 790 and 810 steps in.
        l.Play(810);
        Assert.True(l.timerAnimator.GetBool("shaking"));
        l.timerAnimator.SetBool("shaking", false);
        l.Play(150);
        Assert.False(l.timerAnimator.GetBool("shaking"));
        PlayUntil(l, () => State(l) == "Idle_Nightmare");
        PlayUntil(l, () => State(l) == "Idle_Dream");
        l.Play(790);
        Assert.False(l.timerAnimator.GetBool("shaking"));
        l.Play(20);
        Assert.True(l.timerAnimator.GetBool("shaking"));
    }

    [Fact]
    public void DifficultyMakesPhasesShorter()
    {
        var l = Load();
        // Setting the private difficultyIncreaseRate to 0.001 should bring the first nightmare
        // within 700 to 760 steps.
        typeof(StateMachine).GetField("difficultyIncreaseRate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(l.machine, 0.001f);
        Assert.InRange(PlayUntil(l, () => State(l) == "Idle_Nightmare"), 700, 760);
    }

    [Fact]
    public void KeysAreNotTakenInTheNightmare()
    {
        var l = Load();
        StopEnemy(l);
        PlayUntil(l, () => State(l) == "Idle_Nightmare");
        // Passing keys[0] and keys[2] during the nightmare leaves both in place and the count at
        // zero.
        WalkTo(l, 3.5f);
        Assert.Equal(0, l.machine.CollectedKeys);
        Assert.True(l.keys[0] && l.keys[2]);
    }

    [Fact]
    public void EnemyChasesOnlyInReachFacesItsWayAndJumpsUp()
    {
        var l = Load();
        // With the player far left the enemy stays at 30, and with the player far right it moves
        // right with negative x scale. With the player 10 above it, it must jump within 30 steps.
        l.player.transform.position = new Vector3(-25, 0.5f, 0);
        PlayUntil(l, () => State(l) == "Idle_Nightmare");
        l.Play(100);
        Assert.Equal(30, l.enemy.transform.position.x);
        l.player.transform.position = new Vector3(45, 0.5f, 0);
        l.Play(50);
        Assert.True(l.enemy.transform.position.x > 30);
        Assert.True(l.enemy.transform.localScale.x < 0);
        Body(l.enemy.transform).velocity = Vector2.zero;
        l.player.transform.position = l.enemy.transform.position + new Vector3(0, 10, 0);
        PlayUntil(l, () => Body(l.enemy.transform).velocity.y > 1, 30);
    }

    [Fact]
    public void CameraZoneIgnoresTriggersAndOtherTags()
    {
        var l = Load();
        // Neither the enemy's body nor a player collider set as a trigger may switch on the camera
        // zone.
        l.enemy.transform.position = new Vector3(6, 0.5f, 0);
        l.enemy.SetActive(true);
        l.Play(2);
        Assert.False(l.vcam.activeSelf);
        l.player.GetComponent<BoxCollider2D>().isTrigger = true;
        l.player.transform.position = new Vector3(6, 2, 0);
        l.Play(1);
        Assert.False(l.vcam.activeSelf);
    }

    [Fact]
    public void ParallaxLayersShiftByTheirWidthBothWays()
    {
        var l = Load();
        var near = l.layers[1].transform;
        // At x 90 the near layer sits at 40 plus 90 times 0.4. The 40 is the layer width it
        // shifted by, and the same happens mirrored at -90.
        l.player.transform.position = new Vector3(90, 0.5f, 0);
        l.Play(5);
        Assert.Equal(40 + 90 * 0.4f, near.position.x, 3);
        l.player.transform.position = new Vector3(-90, 0.5f, 0);
        l.Play(8);
        Assert.Equal(-40 - 90 * 0.4f, near.position.x, 3);
    }
}
