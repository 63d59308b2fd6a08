/*
 * Runs the game as a state machine: intro and controls screens on a first play, then alternating
 * dream and nightmare phases, ending in a lost or won state. Each LateUpdate forwards to the
 * current state, ends the game as lost when the key count goes negative, and advances the phase
 * timer scaled by a slowly growing difficulty multiplier. The dream and nightmare states hand over
 * to each other when that timer reaches maxTime. SetDreamMode and SetNightmareMode swap sprites,
 * grain, key visibility and the pathfinding enemy. isEndGame is the shared latch that lets only
 * one end state be entered and stops the score clock and phase switching.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;

public partial class StateMachine : MonoBehaviour
{
    /// <summary>
    /// Its LateUpdate is forwarded every frame; starts as introState in Awake.
    /// </summary>
    private State _currentState;
    /// <summary>
    /// Length of each dream or nightmare phase in seconds at multiplier 1; also the full scale of
    /// the timer fill.
    /// </summary>
    [SerializeField] private float maxTime = 20;
    /// <summary>
    /// Added once per frame, not per second: with 0.000001 the multiplier reaches 1.1 after 100,000
    /// frames, and phases then end about 9% sooner.
    /// </summary>
    [SerializeField] private float difficultyIncreaseRate = 0.000001f;
    private float difficultyMultiplier = 1.00f;
    [SerializeField] private TimerUI timerUI;
    [SerializeField] private ScoreTextUI scoreText;
    [SerializeField] private IntroScreenUI introUI;
    [SerializeField] private IntroScreenUI controlsUI;
    [SerializeField] private LoseScreenUI loseScreenUI;
    [SerializeField] private WinScreenUI winScreenUI;
    [SerializeField] private KeyUI keyUI;
    /// <summary>
    /// Every entry must be non-null, since the sprite swap loops call each one without a check.
    /// </summary>
    [SerializeField] private SwitchableSprite[] switchableSprites;
    [SerializeField] private KeySpawn keySpawner;
    [SerializeField] private PlayerControler playerController;
    [SerializeField] private Animator playerAnimartor;
    [SerializeField] private Gate gate;

    [SerializeField] private GameObject currentKey;
    /// <summary>
    /// Cached from currentKey by the CurrentKey setter; the mode methods enable them in dream and
    /// disable them in nightmare, so the key can only be collected while dreaming.
    /// </summary>
    private BoxCollider2D currentKeyCollider;
    private SpriteRenderer currentKeyRend;

    /// <summary>
    /// Write-only. A null value clears currentKey but leaves the old cached components in place;
    /// they stay unused because both mode methods check currentKey first.
    /// </summary>
    public GameObject CurrentKey { set
        {
            currentKey = value;
            if (currentKey)
            {
                currentKeyCollider = value.GetComponent<BoxCollider2D>();
                currentKeyRend = value.GetComponent<SpriteRenderer>();
            }
        } }


    [SerializeField] private PostProcessVolume postProcessingVolume;
    /// <summary>
    /// Filled from the post-processing profile in IntroState.OnEnter. It stays null if the profile
    /// has no Grain setting.
    /// </summary>
    private Grain grain;

    /// <summary>
    /// Below zero ends the game as lost in LateUpdate; 10 or more unlocks the gate while dreaming.
    /// </summary>
    [SerializeField] private int collectedKeys;
    public int CollectedKeys { get { return collectedKeys; } set { collectedKeys = value; } }

    [SerializeField] private GameObject pathfindingEnemy;
    

    /// <summary>
    /// May be null; the mode methods only toggle the object when one is set.
    /// </summary>
    public GameObject PathfindingEnemy { set { pathfindingEnemy = value; } }

    /// <summary>
    /// Elapsed play seconds shown as the score; zeroed at the first dream phase only and frozen
    /// once isEndGame is set.
    /// </summary>
    private float scoreTime;

    #region States
    private IntroState introState;
    private Controls_State controls_state;
    private Idle_Dream idle_dream;
    private Idle_Nightmare idle_nightmare;
    private GameLostState gameLostState;
    private GameWonState gameWonState;
    #endregion

    /// <summary>
    /// Scaled time spent in the current phase; the idle states compare it with maxTime and zero it
    /// through ResetSwitchTimer.
    /// </summary>
    private float currentTime;
    private bool didDreamOccurAlready;

    private bool isEndGame;

    /// <summary>
    /// Read from PlayerPrefs once in Awake; true skips the intro and controls screens.
    /// </summary>
    private bool playedBefore;

    public bool IsDreamMode;

    /// <summary>
    /// Lets the timer shake start only once per dream phase; cleared in Idle_Dream.OnEnter.
    /// </summary>
    private bool didTimerShake;


    #region StateMachineAllocation
    public State CurrentState { get { return _currentState; } set { _currentState = value; } }

    /// <summary>
    /// Builds every state with this machine as context, so they read and write its private fields.
    /// It then calls OnEnter on introState directly, because there is no previous state to exit.
    /// </summary>
    protected void Awake()
    {
        introState = new IntroState(this);
        controls_state = new Controls_State(this);
        idle_dream = new Idle_Dream(this);
        idle_nightmare = new Idle_Nightmare(this);
        gameLostState = new GameLostState(this);
        gameWonState = new GameWonState(this);
        if (PlayerPrefs.HasKey("PlayedBefore"))
        {
            playedBefore = true;
        }
        else
        {
            playedBefore = false;
        }
        CurrentKey = currentKey;
        _currentState = introState;
        _currentState.OnEnter();
    }
    #endregion

    /// <summary>
    /// The current state runs before the loss check, so a key count that drops below zero during
    /// this frame ends the game in the same frame.
    /// </summary>
    protected void LateUpdate()
    {
        _currentState.LateUpdate();
        if (collectedKeys < 0)
        {
            if (!isEndGame)
            {
                isEndGame = true;
                ProvisoryGlobalTransitTo(gameLostState);
            }
        }

        // Example: at 60 frames per second with multiplier 1.05, one second of play adds 1.05 to
        // currentTime.
        currentTime += Time.deltaTime * difficultyMultiplier;
        difficultyMultiplier += difficultyIncreaseRate;

    }

    /// <summary>
    /// Wins only with at least 10 keys while the dream state is current. Entering during nightmare
    /// or with fewer keys does nothing, and isEndGame blocks a second win.
    /// </summary>
    public void OnPlayerEnteredGate()
    {
        if (collectedKeys >= 10)
        {
            if (_currentState == idle_dream)
            {
                if (!isEndGame)
                {
                    isEndGame = true;
                    ProvisoryGlobalTransitTo(gameWonState);
                }                
            }
        }
    }

    /// <summary>
    /// Calls OnExit on the old state and OnEnter on the new one before assigning it, so during
    /// OnEnter _currentState still refers to the state being left.
    /// </summary>
    private void ProvisoryGlobalTransitTo(State newState)
    {
        Debug.Log("Transiting to " + newState);
        _currentState.OnExit();
        newState.OnEnter();
        _currentState = newState;

    }

    private void ResetSwitchTimer()
    {
        currentTime = 0;
    }
    private void UpdateScoreTimeWithText()
    {
        if (!isEndGame)
        {
            scoreTime += Time.deltaTime;
        }



        // Splits whole seconds into mm:ss. 45 gives 00:45. 120 takes the middle branch for 02:00.
        // 125 takes the last branch, with seconds 5 and minutes (125-5)/60 = 2, for 02:05.
        int sc = (int)scoreTime;
        float seconds;
        float minutes;

        if (sc < 60)
        {
            seconds = sc;
            minutes = 0;
        }
        else if (sc % 60 == 0)
        {
            seconds = 0;
            minutes = sc / 60;
        }
        else
        {
            seconds = sc % 60;
            minutes = (sc - seconds) / 60;
        }



        // The "00" format pads to two digits but never truncates, so 100 minutes prints as 100:00.
        string txt = minutes.ToString("00") + ":" + seconds.ToString("00");

        scoreText.SetText(txt);
    }

    /// <summary>
    /// Resets and shows the timer bar, makes the current key visible and collectable, hides the
    /// enemy and turns grain off. The score clock is zeroed only the first time, so the score
    /// counts from the first dream phase across all later switches.
    /// </summary>
    private void SetDreamMode()
    {
        IsDreamMode = true;
        Debug.Log("Switching to Dream mode!");

        timerUI.ResetFill();
        timerUI.SetImageEnabled(true);
        if (!didDreamOccurAlready)
        {
            scoreTime = 0;
            didDreamOccurAlready = true;
        }
        scoreText.EnsureTextIsEnabled();
        ToggleGrainEffect(false);

        // currentKeyCollider and currentKeyRend are filled by the CurrentKey setter; Awake passes
        // a key assigned in the inspector through it too.
        if (currentKey)
        {
            currentKeyCollider.enabled = true;
            currentKeyRend.enabled = true;

        }

        if (pathfindingEnemy)
        {
            pathfindingEnemy.SetActive(false);
        }

        // The sprite swap runs in the fade-out callback, so sprites change while the view is faded
        // out; the fade back in starts only after that.
        CameraFading.CameraFade.Out(() =>
        {
            SwitchSpritesToDream();
            CameraFading.CameraFade.In();
        });
    }

    /// <summary>
    /// Hides the timer images and stops their shake, hides and disables the current key so it
    /// cannot be collected, activates the enemy and turns grain on.
    /// </summary>
    private void SetNightmareMode()
    {
        IsDreamMode = false;

        timerUI.SetImageEnabled(false);
        timerUI.SetIsShaking(false);
        timerUI.ResetFill();


        scoreText.EnsureTextIsEnabled();
        if (currentKey)
        {
            currentKeyCollider.enabled = false;
            currentKeyRend.enabled = false;
        }

        if (pathfindingEnemy)
        {
            pathfindingEnemy.SetActive(true);
        }

        ToggleGrainEffect(true);
        Debug.Log("Switching to Nightmare mode");

        CameraFading.CameraFade.Out(() =>
        {
            SwitchSpritesToNightmare();
            CameraFading.CameraFade.In();
        });
    }

    /// <summary>
    /// Sets grain.active to isOn; a null grain leaves the effect untouched.
    /// </summary>
    private void ToggleGrainEffect(bool isOn)
    {
        if (isOn)
        {
            if (grain)
            {
                grain.active = true;
            }
        }
        else
        {
            if (grain)
            {
                grain.active = false;
            }
        }
    }

    private void SwitchSpritesToDream()
    {
        for (int i = 0; i < switchableSprites.Length; i++)
        {
            switchableSprites[i].SwitchSpriteToDream();
        }
    }

    private void SwitchSpritesToNightmare()
    {
        for (int i = 0; i < switchableSprites.Length; i++)
        {
            switchableSprites[i].SwitchSpriteToNightmare();
        }
    }

    /// <summary>
    /// Keeps the lowest finishing time in PlayerPrefs under TimeScore: the first win stores it, and
    /// later wins replace it only when strictly faster.
    /// </summary>
    private void ShowYouWonScreen()
    {

        int sc = (int)scoreTime;
        float seconds;
        float minutes;

        if (sc < 60)
        {
            seconds = sc;
            minutes = 0;
        }
        else if (sc % 60 == 0)
        {
            seconds = 0;
            minutes = sc / 60;
        }
        else
        {
            seconds = sc % 60;
            minutes = (sc - seconds) / 60;
        }

        // Example: with 150 stored and this run at 130, both lines read 02:10. With 130 stored and
        // this run at 150, the lines read 02:30 and 02:10.
        float newSc;

        if (!PlayerPrefs.HasKey("TimeScore"))
        {
            newSc = sc;
            PlayerPrefs.SetInt("TimeScore", (int)newSc);
        }
        else
        {
            if (sc < PlayerPrefs.GetInt("TimeScore"))
            {
                newSc = sc;
                PlayerPrefs.SetInt("TimeScore", (int)newSc);
            }
            else
            {
                newSc = PlayerPrefs.GetInt("TimeScore");
            }
        }


        // Same mm:ss split as above, applied to the best time.
        float seconds2;
        float minutes2;

        if (newSc < 60)
        {
            seconds2 = newSc;
            minutes2 = 0;
        }
        else if (newSc % 60 == 0)
        {
            seconds2 = 0;
            minutes2 = newSc / 60;
        }
        else
        {
            seconds2 = newSc % 60;
            minutes2 = (newSc - seconds2) / 60;
        }


        winScreenUI.SetYourScoreText("Your Time: " + minutes.ToString("00") + ":" + seconds.ToString("00"));
        winScreenUI.SetBestScoreText("Best Time: " + minutes2.ToString("00") + ":" + seconds2.ToString("00"));
        winScreenUI.Show();
    }

    private void ShowYouLostScreen()
    {
        loseScreenUI.Show();
    }





    #region Idle splitscreen
    /// <summary>
    /// Shows the intro screen on a first play and waits for a key. On later plays it hides both
    /// screens and goes straight on to the dream phase.
    /// </summary>
    private class IntroState : State
    {
        private bool didPressAnyKey;

        public IntroState(StateMachine context) : base(context)
        {
        }

        public override void OnEnter()
        {
            _context.keyUI.HideText();
            // Caches the Grain setting here, before any mode switch can call ToggleGrainEffect.
            _context.postProcessingVolume.profile.TryGetSettings(out _context.grain);

            
            // The score text stays hidden and empty until a mode switch re-enables it.
            _context.scoreText.DisableText();
            _context.scoreText.ResetTimer();

            if (!_context.playedBefore)
            {
                _context.introUI.Show();
                _context.controlsUI.Hide();
            }
            else
            {
                _context.introUI.Hide();
                _context.controlsUI.Hide();
                TransitTo(_context.idle_dream);
            }
            
        }

        public override void LateUpdate()
        {
            // Input.anyKey stays true while a key is held; didPressAnyKey makes a held key cause
            // only one transition.
            if (Input.anyKey)
            {
                if (!_context.playedBefore)
                {
                    if (!didPressAnyKey)
                    {
                        didPressAnyKey = true;
                        TransitTo(_context.controls_state);
                    }
                }
            }
        }

        public override void OnExit()
        {
            _context.introUI.Hide();
        }
    }

    /// <summary>
    /// Shows the controls screen and leaves for the dream phase on the next key press.
    /// </summary>
    private class Controls_State : State
    {
        private bool didPressAnyKey;

        public Controls_State(StateMachine context) : base(context)
        {
        }

        public override void OnEnter()
        {
            _context.controlsUI.Show();
        }

        public override void LateUpdate()
        {
            // Only a new key press leaves, so the key that opened this screen does not close it.
            if (Input.anyKeyDown)
            {
                if (!didPressAnyKey)
                {
                    TransitTo(_context.idle_dream);
                    didPressAnyKey = true;
                }
            }
        }

        public override void OnExit()
        {
            // Hides the intro screen as well, so neither screen remains whichever way this state
            // was reached.
            _context.introUI.Hide();
            _context.controlsUI.Hide();
        }
    }

    /// <summary>
    /// Dream phase: keys are visible and collectable, the timer bar fills, and the gate shows
    /// whether enough keys are held. It switches to nightmare when the phase time runs out.
    /// </summary>
    private class Idle_Dream : State
    {
        public Idle_Dream(StateMachine context) : base(context)
        {
        }

        public override void OnEnter()
        {
            // Marks the game as played; Awake reads this key on the next launch to skip the intro
            // and controls screens.
            if (!PlayerPrefs.HasKey("PlayedBefore"))
            {
                PlayerPrefs.SetInt("PlayedBefore", 1);
            }

            for (int i = 0; i < _context.keysInMap.Count; i++)
            {
                if (_context.keysInMap[i])
                {
                    _context.keysInMap[i].Show();
                }
            }

            // Cleared before SetDreamMode so the timer can shake again in this phase.
            _context.didTimerShake = false;
            _context.SetDreamMode();
            _context.keyUI.ShowText();
        }

        public override void LateUpdate()
        {
            // The gate sprite is re-picked every frame, so it unlocks as soon as the tenth key is
            // counted.
            if (_context.collectedKeys < 10)
            {
                _context.gate.SwitchSpriteToLocked();
            }
            else
            {
                _context.gate.SwitchSpriteToUnlocked();
            }

            ManageTimerUI();
            _context.UpdateScoreTimeWithText();


            // Example: 7 keys shows 07/10.
            string txt = _context.collectedKeys.ToString("00");
            _context.keyUI.SetText(txt + "/10");

            // The timer is reset even when isEndGame blocks the switch, so currentTime starts from
            // zero again.
            if (_context.currentTime >= _context.maxTime)
            {
                _context.ResetSwitchTimer();

                if (!_context.isEndGame)
                {
                    TransitTo(_context.idle_nightmare);
                }
            }
        }

        /// <summary>
        /// InverseLerp clamps to 0..1. With maxTime 20 and currentTime 16 the fill is 0.8, which
        /// starts the shake once for this phase.
        /// </summary>
        private void ManageTimerUI()
        {
            float maxT = _context.maxTime;
            float currentT = _context.currentTime;

            float percentage = Mathf.InverseLerp(0, maxT, currentT);
            _context.timerUI.SetFillPercentage(percentage);

            if (percentage >= 0.8f && !_context.didTimerShake)
            {
                _context.timerUI.SetIsShaking(true);
                _context.didTimerShake = true;
            }

        }

        public override void OnExit()
        {
        }
    }

    /// <summary>
    /// Nightmare phase: the gate is locked in its nightmare art, map keys are hidden, and the score
    /// keeps running. It returns to dream when the phase time runs out.
    /// </summary>
    private class Idle_Nightmare : State
    {
        public Idle_Nightmare(StateMachine context) : base(context)
        {
        }

        public override void OnEnter()
        {
            // Gate sprites are set once here, since this state's LateUpdate never touches the
            // gate.
            _context.gate.SwitchSpriteToLocked();
            _context.keyUI.ShowText();
            _context.SetNightmareMode();
            _context.gate.SwitchSpriteToNightmare();

            for (int i = 0; i < _context.keysInMap.Count; i++)
            {
                if (_context.keysInMap[i])
                {
                    _context.keysInMap[i].Hide();
                }
            }
        }

        public override void LateUpdate()
        {
            _context.UpdateScoreTimeWithText();

            if (_context.currentTime >= _context.maxTime)
            {
                _context.ResetSwitchTimer();

                if (!_context.isEndGame)
                {
                    TransitTo(_context.idle_dream);
                }
            }
        }

        public override void OnExit()
        {
        }
    }

    /// <summary>
    /// Entered from LateUpdate when collectedKeys goes negative. It disables the ScoreTextUI
    /// component itself and shows the lose screen.
    /// </summary>
    private class GameLostState : State
    {
        public GameLostState(StateMachine context) : base(context)
        {
        }

        public override void OnEnter()
        {
            _context.scoreText.enabled = false;
            _context.ShowYouLostScreen();
        }

        public override void LateUpdate()
        {
        }

        public override void OnExit()
        {
        }
    }

    /// <summary>
    /// Entered from OnPlayerEnteredGate. It disables the player controller and animator before
    /// showing the times, so the player stays still behind the win screen.
    /// </summary>
    private class GameWonState : State
    {
        public GameWonState(StateMachine context) : base(context)
        {
        }

        public override void OnEnter()
        {
            _context.playerController.enabled = false;
            _context.playerAnimartor.enabled = false;
            _context.ShowYouWonScreen();
        }

        public override void LateUpdate()
        {

        }

        public override void OnExit()
        {
        }
    }

    #endregion
}
