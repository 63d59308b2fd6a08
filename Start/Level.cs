// The host's part of the engine: the project settings, the scene built in code (as the loader
// builds it from a scene file, serialized fields set before Awake), the frames, and what a player
// sees of them. Sprites are blank placeholders named for what they show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds one level in code and drives it frame by frame. Current is reassigned each time Build
/// runs.
/// </summary>
public class Level
{
    public static Level Current;

    public StateMachine machine;
    public PlayerControler player;
    public GameObject enemy, camera, vcam;
    public SpriteRenderer gate;
    public SpriteRenderer[] sprites;
    public List<SpriteRenderer> keys = new List<SpriteRenderer>();
    public Transform[] spawnPoints;
    public ParallaxEfectScript[] layers;
    public TMP_Text keyText, scoreText, yourTime, bestTime;
    public Image introPanel, controlsPanel, winPanel, losePanel, meterFill;
    public Image[] timerImages;
    public Slider timer, meterSlider;
    public Animator timerAnimator, keyAnimator;
    public EndGameWindowUI win, lose;
    public MeterButtons meter;
    public Grain grain;
    public readonly List<(string name, Image panel, List<TMP_Text> texts)> screens = new List<(string, Image, List<TMP_Text>)>();
    public Vignette vignette;
    public DepthOfField depthOfField;

    /// <summary>Sets the project settings, registers the scene and loads it.</summary>
    public static void Load()
    {
        // Set before the scene loads, since Build looks up PlayableGround by name to form the
        // ground mask.
        LayerMask.names = new[] { "Default", "PlayableGround" };
        // Build is the only entry, so scene index 0 refers to it.
        SceneManager.scenes = new Action[] { Build };
        SceneManager.LoadScene(0);
    }

    /// <summary>One frame with these keys held; the camera follows the player, as the active virtual camera does.</summary>
    public void Play(int frames, params KeyCode[] held)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Frame(held);
            // The camera is placed after the frame has moved the player. z -10 keeps it off the z
            // 0 plane the scene is built on.
            var p = player.transform.position;
            camera.transform.position = new Vector3(p.x, p.y, -10);
        }
    }

    /// <summary>Clicks the Restart or Quit button of the end screen that shows.</summary>
    public void Click(bool restart)
    {
        // The win panel takes precedence if both end panels are enabled.
        var window = winPanel.enabled ? win : losePanel.enabled ? lose : null;
        if (window == null)
            Console.WriteLine("no end screen shows");
        else if (restart)
            window.OnRestartButtonClicked();
        else
            window.OnQuitButtonClicked();
    }

    /// <summary>
    /// One line of state, enabled screens with their enabled texts, HUD values, positions and the
    /// live camera. Hidden HUD texts print as hidden instead of their content.
    /// </summary>
    public string Status()
    {
        string Text(TMP_Text t) => t.enabled ? "\"" + t.text + "\"" : "hidden";
        var shown = screens.Where(s => s.panel.enabled).Select(s => $"{s.name} [{string.Join(" | ", s.texts.Where(t => t.enabled).Select(t => t.text))}]").ToList();
        // Spawned keys are found by their clone name, so only one is reported even if several
        // exist.
        var key = GameObject.Find("Key(Clone)");
        return $"{machine.CurrentState.GetType().Name} | screens: {(shown.Count > 0 ? string.Join(", ", shown) : "none")}"
            + $" | keys {Text(keyText)} | score {Text(scoreText)} | timer {timer.value:0.00}{(timerImages[0].enabled ? "" : " hidden")}"
            + $" | player {player.transform.position} | enemy {enemy.transform.position} {(enemy.activeSelf ? "active" : "inactive")}"
            + $" | gate {gate.sprite.name} | sprites {string.Join(", ", sprites.Select(s => s.sprite.name))}"
            + $" | spawned key {(key ? key.transform.position.ToString() : "none")} | camera {(vcam.activeSelf ? vcam : camera).name}";
    }

    private static void Build()
    {
        // Current is assigned first because Screen<T> adds each screen to Current.screens.
        var l = Current = new Level();
        int ground = LayerMask.NameToLayer("PlayableGround");
        var machineObject = Obj("StateMachine", 0, 0);
        // Its fields are wired at the end of Build. That final Wire must come before Awake, which
        // enters IntroState and reads keyUI, scoreText, introUI, controlsUI and
        // postProcessingVolume.
        var m = l.machine = machineObject.AddComponent<StateMachine>();

        // 140 wide centred at x 35 spans x -35 to 105. 2 high centred at y -1 puts its top at y 0,
        // where the 1-high player box centred at 0.5 rests.
        Box(Obj("Ground", 35, -1), 140, 2).gameObject.layer = ground;

        var playerObject = Obj("Player", 0, 0.5f, "Player");
        var body = playerObject.AddComponent<Rigidbody2D>();
        Box(playerObject, 1, 1);
        var playerAnimator = playerObject.AddComponent<Animator>();
        // Feet at x ±0.4, y 0 sit at the bottom corners of the 1 by 1 player box, inside its ±0.5
        // edges.
        var feet = new[] { -0.4f, 0.4f }.Select(x => Obj("Foot", x, 0).transform).ToArray();
        foreach (var foot in feet) foot.SetParent(playerObject.transform);
        // Created before the player because PlayerControler takes it as KeySpawner. Its remaining
        // fields are wired once keyUI, the spawn points and the key template exist.
        var spawner = Add<KeySpawn>(Obj("KeySpawn", 0, 0), "stateMachine", m, "distanceFromKey", 1.5f);
        // Names are passed exactly as the components spell their fields, since Wire looks them up
        // by name. The ground mask is 1 << layer of PlayableGround.
        l.player = Add<PlayerControler>(playerObject, "MoveSpeed", 5f, "JumpFroce", 8f, "CheckPointLeft", feet[0], "CheckPointRight", feet[1],
            "RayLength", 0.1f, "GroundLayer", (LayerMask)(1 << ground), "animator", playerAnimator, "KeySpawner", spawner, "stateMachine", m);

        var timerObject = Obj("Timer", 0, 0);
        l.timer = timerObject.AddComponent<Slider>();
        l.timerImages = new[] { Obj("TimerFrame", 0, 0).AddComponent<Image>(), Obj("TimerIcon", 0, 0).AddComponent<Image>() };
        l.timerAnimator = timerObject.AddComponent<Animator>();
        var timerUI = Add<TimerUI>(timerObject, "slider", l.timer, "images", l.timerImages, "animator", l.timerAnimator);
        l.scoreText = Text("ScoreText", "");
        var scoreUI = Add<ScoreTextUI>(l.scoreText.gameObject, "text", l.scoreText);
        // Intro and controls share IntroScreenUI. The texts list is both wired into the screen and
        // collected by Screen for hiding.
        var intro = Screen<IntroScreenUI>("Intro", out l.introPanel, "texts", new List<TMP_Text> { Text("IntroText", "Collect ten keys and reach the gate. Press any key.") });
        var controls = Screen<IntroScreenUI>("Controls", out l.controlsPanel, "texts", new List<TMP_Text> { Text("ControlsText", "Left/Right to move, Space to jump. Press any key.") });
        l.lose = Screen<LoseScreenUI>("Lose", out l.losePanel);
        // Made hidden and passed as loose TMP_Text values, so Screen lists them after the end
        // screen's own text.
        l.yourTime = Text("YourTime", "", false);
        l.bestTime = Text("BestTime", "", false);
        l.win = Screen<WinScreenUI>("Win", out l.winPanel, "yourScoreText", l.yourTime, "bestScoreText", l.bestTime);
        l.keyText = Text("KeyText", "");
        l.keyAnimator = l.keyText.gameObject.AddComponent<Animator>();
        var keyUI = Add<KeyUI>(l.keyText.gameObject, "anim", l.keyAnimator, "text", l.keyText);
        // keyUI exists only from here on, so the spawner gets it now.
        Wire(spawner, "keyUI", keyUI);

        // Sky sits at x 0 and Tree at x 10, both at y 6. Each starts on its dream sprite, which is
        // also kept as dreamSprite.
        l.sprites = new[] { "Sky", "Tree" }.Select((name, i) =>
        {
            var r = Renderer(Obj(name, 10 * i, 6), name + "Dream", 1);
            Add<SwitchableSprite>(r.gameObject, "spriteRenderer", r, "dreamSprite", r.sprite, "nightmareSprite", new Sprite(name + "Nightmare", Vector3.one));
            return r;
        }).ToArray();

        // Eight keys on the ground line at x 2 through 9.
        for (int i = 0; i < 8; i++)
            l.keys.Add(Key(Obj("Key", 2 + i, 0.5f, "Key"), m, keyUI).GetComponent<SpriteRenderer>());
        // The template is inactive so it takes no part in play. The spawner gets it as KeyPrefab,
        // and its copies show as Key(Clone) in Status.
        var template = Obj("Key", 0, 0, "Key");
        template.SetActive(false);
        // Spawn points at x -2 and -4, behind the start, 2.5 units above the ground's top.
        l.spawnPoints = new[] { Obj("SpawnPoint", -2, 2.5f).transform, Obj("SpawnPoint", -4, 2.5f).transform };
        Wire(spawner, "playerTransform", playerObject.transform, "SpawnPoints", l.spawnPoints, "KeyPrefab", Key(template, m, keyUI).gameObject);

        // The 1 by 2 gate centred at y 1 stands on the ground from y 0 to 2.
        var gateObject = Obj("Gate", 12, 1);
        Box(gateObject, 1, 2).isTrigger = true;
        l.gate = Renderer(gateObject, "GateLocked", 1);
        var gate = Add<Gate>(gateObject, "statemachine", m, "spriteRenderer", l.gate, "lockedSprite", l.gate.sprite,
            "unlockedSprite", new Sprite("GateUnlocked", Vector3.one), "night", new Sprite("GateNightmare", Vector3.one));

        var enemy = l.enemy = Obj("Enemy", 30, 0.5f, "Enemy");
        enemy.AddComponent<Rigidbody2D>();
        Box(enemy, 1, 1);
        // The solid 1 by 1 box collides, and the 1.2 trigger reaches 0.1 past each side of it.
        Box(enemy, 1.2f, 1.2f).isTrigger = true;
        enemy.AddComponent<Seeker>();
        Add<EnemyPathfindingAIScript>(enemy, "playerTransform", playerObject.transform, "playerRigidbody2D", body, "stateMachine", m, "speed", 400f);
        // At y 1.2 the head is 0.7 above the body centre, just over its top edge at 1.0. It is
        // positioned in world coordinates before parenting.
        var head = Obj("EnemyHead", 30, 1.2f, "EnemyHead");
        Box(head, 0.8f, 0.4f).isTrigger = true;
        head.transform.SetParent(enemy.transform);
        // Deactivated only after its child and components are in place. SetNightmareMode turns it
        // on and SetDreamMode turns it off.
        enemy.SetActive(false);

        // The 4 by 4 trigger at (6, 2) covers x 4 to 8 and y 0 to 4. vcam starts inactive so the
        // main camera shows.
        var zone = Obj("CameraZone", 6, 2);
        Box(zone, 4, 4).isTrigger = true;
        l.vcam = Obj("ZoneCam", 6, 2);
        l.vcam.SetActive(false);
        zone.AddComponent<CameraSwitcher>().vcam = l.vcam;
        l.camera = Obj("Main Camera", 0, 0.5f);
        // Parallax factors are 0.8 for the far hills and 0.4 for the near trees. Both layers get
        // 20-wide sprites.
        l.layers = new[] { ("FarHills", 0.8f), ("NearTrees", 0.4f) }.Select(p =>
            Add<ParallaxEfectScript>(Renderer(Obj(p.Item1, 0, 5), p.Item1, 20).gameObject, "cam", l.camera, "parallaxEffect", p.Item2)).ToArray();

        // Grain lives on the machine's volume and starts inactive. IntroState.OnEnter reads it
        // back from this profile for the dream and nightmare toggles.
        var effects = machineObject.AddComponent<PostProcessVolume>();
        l.grain = effects.profile.AddSettings<Grain>();
        l.grain.active = false;
        l.depthOfField = effects.profile.AddSettings<DepthOfField>();
        l.depthOfField.focusDistance.value = 3;
        var vignetteObject = Obj("Vignette", 0, 0);
        // The vignette gets its own volume, on the object that also carries VignetteController.
        l.vignette = vignetteObject.AddComponent<PostProcessVolume>().profile.AddSettings<Vignette>();
        l.vignette.intensity.value = 1;
        var meterObject = Obj("Meter", 0, 0);
        l.meterSlider = meterObject.AddComponent<Slider>();
        l.meterFill = Obj("MeterFill", 0, 0).AddComponent<Image>();
        // Fill colour runs from red at 0 to green at 1.
        var gradient = new Gradient { colorKeys = new[] { new GradientColorKey(Color.red, 0), new GradientColorKey(Color.green, 1) } };
        var meterScript = Add<MeterScript>(meterObject, "slider", l.meterSlider, "gradient", gradient, "fill", l.meterFill);
        l.meter = Add<MeterButtons>(meterObject, "healthMeter", meterScript);

        // Wired last so every referenced component exists. postProcessingVolume and postEffect
        // both point to the same volume.
        Wire(m, "timerUI", timerUI, "scoreText", scoreUI, "introUI", intro, "controlsUI", controls, "loseScreenUI", l.lose,
            "winScreenUI", l.win, "keyUI", keyUI, "switchableSprites", l.sprites.Select(r => r.GetComponent<SwitchableSprite>()).ToArray(),
            "keySpawner", spawner, "playerController", l.player, "playerAnimartor", playerAnimator, "gate", gate,
            "postProcessingVolume", effects, "pathfindingEnemy", enemy, "allGates", new List<Gate> { gate }, "postEffect", effects,
            "vignette", vignetteObject.AddComponent<VignetteController>(), "meter", l.meter);
    }

    private static GameObject Obj(string name, float x, float y, string tag = "Untagged")
    {
        var g = new GameObject(name) { tag = tag };
        g.transform.position = new Vector3(x, y, 0);
        return g;
    }

    private static BoxCollider2D Box(GameObject g, float width, float height)
    {
        var box = g.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        return box;
    }

    private static SpriteRenderer Renderer(GameObject g, string sprite, float width)
    {
        var r = g.AddComponent<SpriteRenderer>();
        // Square placeholder sprite of the given width, named for what it shows.
        r.sprite = new Sprite(sprite, new Vector2(width, width));
        return r;
    }

    private static KeyY Key(GameObject g, StateMachine m, KeyUI keyUI)
    {
        // A key is a 0.6 trigger with a matching 0.6 sprite.
        Box(g, 0.6f, 0.6f).isTrigger = true;
        return Add<KeyY>(g, "statem", m, "rend", Renderer(g, "Key", 0.6f), "keyUI", keyUI);
    }

    private static TMP_Text Text(string name, string text, bool enabled = true)
    {
        var t = Obj(name, 0, 0).AddComponent<TMP_Text>();
        t.text = text;
        t.enabled = enabled;
        return t;
    }

    /// <summary>A screen that starts hidden: its panel, texts and, for an end screen, its two buttons.</summary>
    private static T Screen<T>(string name, out Image panel, params object[] fields) where T : MonoBehaviour, new()
    {
        var g = Obj(name, 0, 0);
        panel = g.AddComponent<Image>();
        panel.enabled = false;
        // panelImage is appended to whatever fields the caller gives.
        var screen = Add<T>(g, fields.Concat(new object[] { "panelImage", panel }).ToArray());
        // Only texts passed inside a List<TMP_Text> are hidden here; loose TMP_Text values were
        // already created hidden by Text.
        var texts = fields.OfType<List<TMP_Text>>().SelectMany(list => list).ToList();
        texts.ForEach(t => t.enabled = false);
        if (screen is EndGameWindowUI)
        {
            var buttons = new[] { "Restart", "Quit" }.Select(b => Obj(b, 0, 0).AddComponent<Button>()).ToArray();
            foreach (var b in buttons) b.gameObject.SetActive(false);
            // End screens get no list, so this line lands at texts[0] and becomes sprievodnyText.
            // yourTime and bestTime follow it.
            texts.Add(Text(name + "Text", name == "Win" ? "You escaped!" : "The nightmare caught you.", false));
            texts.AddRange(fields.OfType<TMP_Text>());
            Wire(screen, "restartButton", buttons[0], "quitButton", buttons[1], "sprievodnyText", texts[0]);
        }
        // Status lists the screen under this name while its panel is enabled.
        Current.screens.Add((name, panel, texts));
        return screen;
    }

    private static T Add<T>(GameObject g, params object[] fields) where T : Component, new()
    {
        var c = g.AddComponent<T>();
        Wire(c, fields);
        return c;
    }

    /// <summary>Sets fields, serialized private ones too, as the scene file gives them.</summary>
    private static void Wire(object c, params object[] fields)
    {
        // fields alternates name and value. An odd count throws on the last name.
        for (int i = 0; i < fields.Length; i += 2)
        {
            // The lookup climbs base types to reach private fields declared higher up. A name
            // declared nowhere ends with t null and throws.
            var t = c.GetType();
            FieldInfo f;
            while ((f = t.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) == null)
                t = t.BaseType;
            // The value must be assignable to the field's type, e.g. 5f for a float field.
            f.SetValue(c, fields[i + 1]);
        }
    }
}
