// The host's part, as the Unity scene, its prefabs and the player would do it: builds the scene,
// runs the frames and plays the player's typed commands, one a line, printing what they see.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Game
{
    /// <summary>
    /// Colour values shared by the scene's materials and the name lookup below. Alpha is left at
    /// the constructor's default of 1.
    /// </summary>
    private static readonly Color red = new Color(1, 0, 0), green = new Color(0, 1, 0), blue = new Color(0, 0, 1);
    private static readonly Color black = new Color(0, 0, 0), grey = new Color(0.5f, 0.5f, 0.5f), white = new Color(1, 1, 1);
    private static readonly Color yellow = new Color(1, 1, 0), purple = new Color(0.5f, 0, 0.5f);
    /// <summary>
    /// Keys compare on all four channels, alpha included, so a lookup has to pass alpha 1, which is
    /// why ColorName rebuilds the colour. Grey and white also decide the Neutral and Finish tags in
    /// Platform.
    /// </summary>
    public static readonly Dictionary<Color, string> colorNames = new Dictionary<Color, string>
    {
        [red] = "Red", [green] = "Green", [blue] = "Blue", [black] = "Black", [grey] = "Grey",
        [white] = "White", [yellow] = "Yellow", [purple] = "Purple"
    };

    /// <summary>
    /// Looked up by name on every use instead of being kept. A scene load kills the old objects and
    /// Build makes a new MainCamera, and Find returns the first object of that name in
    /// Engine.objects.
    /// </summary>
    public MainController Controller => GameObject.Find("MainCamera").GetComponent<MainController>();
    /// <summary>
    /// Hit and Fall are refused while the ball's Rigidbody is kinematic.
    /// </summary>
    private bool Frozen => Controller.ball.GetComponent<Rigidbody>().isKinematic;

    public static void Main()
    {
        // Start has already run the first frame, so the first printed line shows the freshly built
        // scene.
        Game game = Start();
        Console.WriteLine(game.Line());
        string command;
        // Reads until the input ends and prints one answer for each command.
        while ((command = Console.ReadLine()) != null)
        {
            Console.WriteLine(game.Run(command));
        }
    }

    public static Game Start()
    {
        // The builder has to be registered before the first frame, because LoadScene only records
        // the name and Frame then runs scenes["Game"]. That one frame builds the scene and starts
        // its scripts. Clearing played keeps any startup sound out of the first line.
        Engine.Register("Game", Build);
        SceneManager.LoadScene("Game");
        Game game = new Game();
        game.Frames(1);
        Engine.played.Clear();
        return game;
    }

    public string Run(string command)
    {
        // RemoveEmptyEntries lets several spaces separate words. An empty line gives no words, so
        // FirstOrDefault gives null, which matches no case and falls to default.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.FirstOrDefault())
            {
                case "frames": Frames(int.Parse(words[1])); break;
                case "drag": Drag(float.Parse(words[1])); break;
                // Guarded cases are tried in order. While Frozen, "hit" and "fall" skip these two
                // and reach the bare labels below, which answer without running a frame.
                case "hit" when !Frozen: Hit(int.Parse(words[1]), words[2]); break;
                case "fall" when !Frozen: Fall(int.Parse(words[1])); break;
                case "hit":
                case "fall": return "the ball is frozen";
                // Click gives null on success, so the state line follows; otherwise its own
                // message replaces the state line.
                case "click": return Click(words[1]) ?? Line();
                case "show": return string.Join("\n", Sections()) + "\n" + Line();
                default: return "unknown command: " + command;
            }
        }
        catch (Exception e)
        {
            // A missing word (IndexOutOfRangeException), an unparsable number or a failed lookup
            // such as Section finding no match ends up here, and the loop carries on.
            return "cannot do \"" + command + "\": " + e.Message;
        }
        // frames, drag, hit and fall all end with the state line.
        return Line();
    }

    public void Frames(int count)
    {
        // Each frame advances Engine.time by Time.deltaTime, 0.02, so "frames 50" runs one second
        // of coroutines and delayed destroys.
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    /// <summary>
    /// Presses at the screen's centre, moves dx pixels over four frames and releases.
    /// </summary>
    public void Drag(float dx)
    {
        Camera camera = Controller.GetComponent<Camera>();
        // Five pressed frames, i = 0 to 4, then one released frame. The first call sets Input.down
        // because nothing was held, and Frame clears it, so the later calls only hold. With the
        // 1080-pixel width and dx 100, x runs 540, 565, 590, 615, 640 at height 960.
        for (int i = 0; i <= 4; i++)
        {
            Engine.Pointer(true, camera.pixelWidth / 2f + dx * i / 4, camera.pixelHeight / 2f);
            Frames(1);
        }
        Engine.Pointer(false, camera.pixelWidth / 2f + dx, camera.pixelHeight / 2f);
        Frames(1);
    }

    /// <summary>
    /// The ball lands on the child name of the section at height x sectionsStep, bounces and leaves.
    /// </summary>
    public void Hit(int height, string name)
    {
        // Section picks the latest section at that height that holds the named child, such as
        // "RedPlatform" or "NeutralPlatform" as Platform names them.
        Transform platform = Section(height, name).Find(name);
        GameObject ball = Controller.ball;
        // Only y changes: the ball is put half a unit above the platform and keeps its x and z.
        ball.transform.position = new Vector3(ball.transform.position.x, platform.position.y + 0.5f, ball.transform.position.z);
        // Enter and exit go out on separate frames, so the ball's scripts see the landing, one
        // frame of Update, then the leaving.
        Engine.Collide(ball, platform.gameObject, true);
        Frames(1);
        Engine.Collide(ball, platform.gameObject, false);
        Frames(1);
    }

    public void Fall(int height)
    {
        // Start and finish sections have no trigger. A height holding only those makes Section
        // throw, and Run reports the error.
        Transform trigger = Section(height, "PlatformTrigger").Find("PlatformTrigger");
        GameObject ball = Controller.ball;
        ball.transform.position = new Vector3(ball.transform.position.x, trigger.position.y, ball.transform.position.z);
        // OnTriggerEnter goes to the trigger's scripts, with the ball's Collider as argument. The
        // ball itself gets no message.
        Engine.Trigger(trigger.gameObject, ball);
        Frames(1);
    }

    /// <summary>
    /// A button that does not show can't be clicked: it says so instead.
    /// </summary>
    public string Click(string name)
    {
        // Each name maps to the object whose visibility gates it. SoundSwitch and RestartLevel are
        // gated only by the controller's own object. The name is also the MainController method
        // invoked below.
        GameObject button = name == "ShowRewardVideo" ? Controller.UIAdsButton
            : name == "NoAds" ? Controller.UINoAdsButton
            : name == "NextLevel" ? Controller.panelNextLevel
            : new[] { "SoundSwitch", "RestartLevel" }.Contains(name) ? Controller.gameObject : null;
        if (button == null) return "unknown button: " + name;
        // Uses activeInHierarchy, so a button under a hidden panel counts as not showing.
        if (!button.activeInHierarchy) return name + " does not show";
        // Calls the public MainController method of that name with no arguments. One frame then
        // runs so that its effects reach the state line.
        typeof(MainController).GetMethod(name).Invoke(Controller, null);
        Frames(1);
        return null;
    }

    public Transform Section(int height, string child)
    {
        SpinnerController spinner = Controller.spinnerController;
        // The float match is exact: with sectionsStep 2, height 3 needs y 6. Last lets the child
        // added latest win when several share the height and child. With no match, Last throws
        // InvalidOperationException.
        return Children(spinner.transform).Last(s => s.position.y == height * spinner.sectionsStep && s.Find(child) != null);
    }

    private static IEnumerable<Transform> Children(Transform parent)
    {
        return Enumerable.Range(0, parent.childCount).Select(parent.GetChild);
    }

    private static string ColorName(Color color)
    {
        // Alpha is dropped, so a faded colour still gets its name. An unlisted RGB gives "?".
        return colorNames.TryGetValue(new Color(color.r, color.g, color.b), out string name) ? name : "?";
    }

    private IEnumerable<string> Sections()
    {
        // One line per spinner child: the height as y divided by sectionsStep, the section's name,
        // then each child with its colour if it has a MeshRenderer, the cylinder included.
        return Children(Controller.spinnerController.transform).Select(s => "  height " + s.position.y / Controller.spinnerController.sectionsStep + " " + s.name + ": "
            + string.Join(", ", Children(s).Select(c => c.name + (c.GetComponent<MeshRenderer>() == null ? "" : " " + ColorName(c.GetComponent<MeshRenderer>().material.color)))));
    }

    public string Line()
    {
        MainController main = Controller;
        // The continue button is a child of the game-over panel, so it is listed only while both
        // are active.
        var shown = new[] { ("start", main.panelStart), ("next-level", main.panelNextLevel), ("game-over", main.panelGameOver),
            ("continue", main.UIAdsButton), ("no-ads", main.UINoAdsButton) }.Where(p => p.Item2.activeInHierarchy).Select(p => p.Item1);
        // Lists every TextMesh still in the scene with its height and alpha. The FlyingText
        // template has left Engine.objects, so only its copies appear.
        var texts = Engine.objects.Select(o => o.GetComponent<TextMesh>()).Where(t => t != null)
            .Select(t => $"{t.text} at {t.transform.position.y:0.00} alpha {t.color.a:0.00}");
        string line = $"level {main.UILevel.text} | score {main.UIScore.text} | best {main.UIHighScore.text} | progress {main.UIProgress.fillAmount:0.00}"
            + $" | showing: {string.Join(", ", shown)} | sound {(main.UISoundOn.gameObject.activeSelf ? "on" : "off")}"
            + $" | ball {ColorName(main.ball.GetComponent<MeshRenderer>().material.color)} at {main.ball.transform.position.y:0.0}"
            + $" | camera at {main.transform.position.y:0.0} | spinner {main.spinnerController.transform.eulerAngles.y:0} deg"
            + $" | sections {main.spinnerController.transform.childCount} | played: {string.Join(", ", Engine.played)} | texts: {string.Join(", ", texts)}";
        // Emptied so that each line names only the sounds played since the previous line.
        Engine.played.Clear();
        return line;
    }

    private static GameObject Make(string name, Transform parent = null, string tag = "Untagged")
    {
        // The new GameObject joins Engine.objects at once. A null parent leaves it a root.
        GameObject obj = new GameObject(name) { tag = tag };
        obj.transform.parent = parent;
        return obj;
    }

    private static void Platform(GameObject section, Color color)
    {
        // Grey and white platforms carry the tags Neutral and Finish and are named after the tag.
        // The others stay Untagged and take the colour's name, such as "BluePlatform".
        string tag = color == grey ? "Neutral" : color == white ? "Finish" : "Untagged";
        GameObject platform = Make((tag == "Untagged" ? colorNames[color] : tag) + "Platform", section.transform, tag);
        // childCount already counts the cylinder and this platform. In BaseSection, red sits at x
        // -1, green at 0, blue at 1 and grey at 2, all at z -1.
        platform.transform.localPosition = new Vector3(section.transform.childCount - 3, 0, -1);
        platform.AddComponent<MeshRenderer>().material.color = color;
        Rigidbody body = platform.AddComponent<Rigidbody>();
        body.useGravity = false;
        // Platforms are kinematic and gravity-free, so they hold still; collisions come only from
        // Hit.
        body.isKinematic = true;
        platform.AddComponent<Collider>();
    }

    /// <summary>
    /// A section prefab: the cylinder, a platform of each colour, named after it or its tag, and
    /// the trigger unless triggerTag is null.
    /// </summary>
    private static GameObject Section(string name, string triggerTag, params Color[] colors)
    {
        // Children end up in this order: Cylinder, the platforms in colour order, then the
        // trigger.
        GameObject section = Make(name);
        section.AddComponent<SectionController>();
        Make("Cylinder", section.transform).AddComponent<MeshRenderer>();
        foreach (Color color in colors)
        {
            Platform(section, color);
        }
        if (triggerTag != null)
        {
            GameObject trigger = Make("PlatformTrigger", section.transform, triggerTag);
            trigger.AddComponent<Collider>();
            trigger.AddComponent<PlatformTriggerController>();
        }
        // Prefab takes the whole tree out of the scene. The template gets no frames and only
        // serves as something to copy.
        return Engine.Prefab(section);
    }

    private static GameObject Panel(string name)
    {
        GameObject panel = Make(name);
        // Panels start hidden, and Line lists them only once something activates them.
        panel.SetActive(false);
        return panel;
    }

    /// <summary>
    /// The scene, as the Unity scene and its prefabs would hold it.
    /// </summary>
    public static void Build()
    {
        // Built inside a Frame, after the previous scene's roots were killed. Each object made
        // here is a root unless given a parent.
        GameObject cameraObject = Make("MainCamera");
        cameraObject.transform.position = new Vector3(0, 30, -10);
        Camera camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<AudioSource>();
        MainController main = cameraObject.AddComponent<MainController>();
        GameObject spinnerObject = Make("Spinner");
        TouchController touch = cameraObject.AddComponent<TouchController>();
        touch.spinner = spinnerObject.transform;
        touch.speed = 3;
        CameraController follow = cameraObject.AddComponent<CameraController>();
        follow.offset = 3;
        // Frames skip disabled behaviours, so CameraController gets no Start or Update until
        // something enables it.
        follow.enabled = false;

        // Tagged "Ball". Prefab below takes it out of the scene, so it serves only as
        // spinner.ballPrefab.
        GameObject ball = Make("Ball", null, "Ball");
        ball.AddComponent<MeshRenderer>().material.color = red;
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<Collider>();
        ball.AddComponent<AudioSource>();
        BallController ballController = ball.AddComponent<BallController>();
        ballController.impuls = 5;
        ballController.colors = new[] { red, green, blue };

        SpinnerController spinner = spinnerObject.AddComponent<SpinnerController>();
        spinner.mainCamera = camera;
        spinner.sectionsStep = 2;
        spinner.ballPrefab = Engine.Prefab(ball);
        // Only the base and trap sections get a PlatformTrigger, tagged Untagged and TrapTrigger
        // respectively. The trap section also carries a black platform.
        spinner.sectionStart = Section("StartSection", null, grey);
        spinner.sectionFinish = Section("FinishSection", null, white);
        spinner.baseSections = new[] { Section("BaseSection", "Untagged", red, green, blue, grey) };
        spinner.trapSections = new[] { Section("TrapSection", "TrapTrigger", red, green, blue, black, grey) };
        spinner.cylindersColors = new[] { yellow, purple };

        GameObject flyingText = Make("FlyingText");
        flyingText.AddComponent<TextMesh>();
        FlyingTextController flying = flyingText.AddComponent<FlyingTextController>();
        flying.Speed = 2;
        flying.MoveDirection = new Vector3(0, 1, 0);
        flying.opacitySpeed = 20;

        main.spinnerController = spinner;
        main.flyingText = Engine.Prefab(flyingText);
        main.panelStart = Panel("PanelStart");
        main.panelNextLevel = Panel("PanelNextLevel");
        main.panelGameOver = Panel("PanelGameOver");
        main.UIScore = Make("Score").AddComponent<Text>();
        main.UIHighScore = Make("HighScore").AddComponent<Text>();
        main.UILevel = Make("Level").AddComponent<Text>();
        main.UIProgress = Make("Progress").AddComponent<Image>();
        // The continue button sits inside the game-over panel and is also hidden on its own.
        main.UIAdsButton = Make("ContinueButton", main.panelGameOver.transform);
        main.UIAdsButton.SetActive(false);
        GameObject scale = Make("ContinueScale", main.UIAdsButton.transform);
        main.UIAdsScale = scale.AddComponent<Image>();
        scale.AddComponent<ContinueScale>();
        main.UISoundOn = Make("SoundOn").AddComponent<Image>();
        main.UISoundOff = Make("SoundOff").AddComponent<Image>();
        main.UINoAdsButton = Make("NoAdsButton");
        // AudioSource.Play writes these names into Engine.played, so they appear in the state
        // line's played list.
        main.jumpSound = new AudioClip { name = "jump" };
        main.destroySectionSound = new AudioClip { name = "break" };
        main.errorSound = new AudioClip { name = "error" };
        main.finishSound = new AudioClip { name = "finish" };

        GameObject bubble = Make("Bubble");
        bubble.AddComponent<MeshRenderer>();
        bubble.AddComponent<BublleController>();
        BublleGenerator generator = Make("BubbleGenerator").AddComponent<BublleGenerator>();
        generator.dotPrefab = Engine.Prefab(bubble);
        // Half-transparent white and light blue.
        generator.colors = new[] { new Color(1, 1, 1, 0.5f), new Color(0.5f, 0.8f, 1, 0.5f) };
        generator.opacity = 1;
        generator.minSize = 0.1f;
        generator.maxSize = 0.4f;
        generator.minDropSpeed = 2;
        generator.maxDropSpeed = 4;
        generator.minDelay = 0.2f;
        generator.maxDelay = 1;
        generator.minXpos = -1;
        generator.maxXpos = 1;
    }
}
