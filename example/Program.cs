// The start: does the engine's part for the game's scripts and no more. It builds the scene in
// code, runs frames and turns typed lines into touches and button presses.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the objects that Run's commands press or move and that Status reads. Build fills it, and
/// every field is set there before the first frame.
/// </summary>
public class Scene
{
    public ConeBehaviour Cone;
    public AdsManager Ads;
    public TouchBehaviour TouchArea;
    public GameObject Ball, MainCamera, BallCamera, StartMenu, Menu, EndMenu, Offer, EndPanel, MyAdPanel, TarePanel;
    public Image DistanceBar, VideoFill;
    public TextMeshProUGUI Level;
    public Renderer Sky;

    public static void Main(string[] args)
    {
        // With no arguments the levels come from example/Levels and the saved integers from
        // prefs.txt in the working folder.
        var scene = Load(args.Length > 0 ? args[0] : "example/Levels", args.Length > 1 ? args[1] : "prefs.txt");
        Console.WriteLine(scene.Status());
        // Each typed line is run and answered with one status line. A "quit" line returns here
        // because Run has already called Engine.Quit. When input ends without "quit", the loop
        // falls through to Engine.Quit, so OnApplicationQuit is still sent and the prefs file is
        // still written.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Console.WriteLine(scene.Run(line));
            if (line.Trim() == "quit") return;
        }
        Engine.Quit();
    }

    // The maps level0.ppm, level1.ppm and on, and colors.ppm, from the folder.
    public static Scene Load(string folder, string prefsFile)
    {
        // Looks for level0 up to level99 and stops at the first missing file. With level0, level1
        // and level3 present, only two maps load; with no level0 the array is empty.
        var maps = Enumerable.Range(0, 100).Select(i => Path.Combine(folder, $"level{i}.ppm")).TakeWhile(File.Exists).Select(ReadMap).ToArray();
        return Build(maps, ReadMap(Path.Combine(folder, "colors.ppm")), prefsFile);
    }

    // Plain-text PPM; the file's first row is the top of the texture.
    public static Texture2D ReadMap(string file)
    {
        // Lines starting with '#' are dropped, and Skip(1) drops the format tag that opens the
        // file. After that, t[0] is the width, t[1] the height, t[2] the largest channel value,
        // and then come red, green and blue for each pixel. For example, with a largest value of
        // 255, a channel of 255 gives 1.0.
        var t = File.ReadAllLines(file).Where(l => !l.StartsWith("#")).SelectMany(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Skip(1).Select(float.Parse).ToArray();
        int width = (int)t[0], height = (int)t[1];
        var map = new Texture2D(width, height);
        // Pixel i lies in column i % width of file row i / width, and file rows count down from
        // the top. In a 4 by 2 map, i = 5 goes to (1, 0) and i = 0 to (0, 1).
        for (int i = 0; i < width * height; i++)
            map.SetPixel(i % width, height - 1 - i / width, new Color(t[3 + 3 * i] / t[2], t[4 + 3 * i] / t[2], t[5 + 3 * i] / t[2]));
        return map;
    }

    // The scene the scripts expect, with their serialized values; ends with the first frame.
    public static Scene Build(Texture2D[] maps, Texture2D colorMap, string prefsFile)
    {
        // Clear drops the previous scene, its prefabs, the touch state and the rewarded-video
        // singleton, so building twice starts afresh.
        Engine.Clear();
        PlayerPrefs.Load(prefsFile);
        var s = new Scene();
        // Register takes each ring out of the scene, so the rings get no frames or trigger checks
        // until they are instantiated. The three 8-bar names are separate but alike rings.
        foreach (var n in new[] { 3, 4, 6 }) Resources.Register(n + "Object", Ring(n));
        foreach (var shape in new[] { "Up", "Pic", "Flat" }) Resources.Register("8Object" + shape, Ring(8));

        var cone = Make("Cone", "Cone");
        var pole = Make("Pole", parent: cone);
        var end = Make("CylinderMini", "End", cone);
        // Both rings and End are triggers, so the ball's box is tested against them each frame.
        Box(end, true, new Vector3(6, 0.2f, 6));
        var point = Make("Point", parent: cone);
        s.Sky = Make("Sky").AddComponent<MeshRenderer>();

        foreach (var tag in new[] { "AudioManager", "AudioManager2" })
        {
            var audio = Make(tag, tag);
            audio.AddComponent<AudioSource>();
            Set(audio.AddComponent<AudioManager>(), "bar", new AudioClip("bar"), "jump", new AudioClip("jump"), "fall", new AudioClip("fall"));
        }
        s.Ads = Make("AdsManager", "AdsManager").AddComponent<AdsManager>();

        s.StartMenu = Make("start");
        s.Menu = Make("menu", active: false);
        s.EndMenu = Make("end", active: false);
        // Offer and EndPanel are children of EndMenu, so they count as shown only while EndMenu is
        // active too. Press relies on that through GameObject.active.
        s.Offer = Make("offer", parent: s.EndMenu);
        s.VideoFill = Make("videofill", parent: s.Offer).AddComponent<Image>();
        s.EndPanel = Make("endpanel", parent: s.EndMenu, active: false);
        // Field names are given exactly as the scripts declare them; a name that is not a field of
        // the type makes Set throw.
        Set(s.EndMenu.AddComponent<EndMenuBehaviour>(), "rewadedGameObject", s.Offer, "EndObject", s.EndPanel, "videoImg", s.VideoFill);
        s.DistanceBar = Make("distancebar").AddComponent<Image>();
        s.Level = Make("level1").AddComponent<TextMeshProUGUI>();
        var next = Make("level2").AddComponent<TextMeshProUGUI>();
        (s.MyAdPanel = Make("myad")).AddComponent<MyAd>();
        (s.TarePanel = Make("tare", active: false)).AddComponent<TareBehaviour>();
        s.TouchArea = Make("toucharea").AddComponent<TouchBehaviour>();

        s.Ball = Make("Ball");
        s.Ball.AddComponent<Rigidbody>();
        Box(s.Ball, false, new Vector3(0.5f, 0.5f, 0.5f));
        Make("Cutter", parent: s.Ball).AddComponent<CutSimpleConvex>();
        Set(s.Ball.AddComponent<Ball>(), "jumpSpeed", 5f, "minimamVelocity", 10f, "startMenu", s.StartMenu, "menu", s.Menu, "endMenu", s.EndMenu);

        s.MainCamera = Make("MainCamera", "MainCamera");
        Set(s.MainCamera.AddComponent<CameraBehaviour>(), "ball", s.Ball.transform, "smoothTime", 0.3f, "y", 5f);
        s.BallCamera = Make("BallCamera");
        Set(s.BallCamera.AddComponent<BallCamera>(), "ball", s.Ball.transform);

        // The cone's level pieces are built from the flat 8-bar ring prefab.
        s.Cone = Set(cone.AddComponent<ConeBehaviour>(), "myAd", s.MyAdPanel, "EndMenu", s.EndMenu, "tare", s.TarePanel, "ball", s.Ball,
            "cylinder", pole, "CylinderMini", end, "rotationSpeed", 60f, "distance", 2f, "y_rotation", 15f, "coneObjest", Resources.Load<GameObject>("8ObjectFlat"),
            "point", point, "sky", s.Sky, "mapList", maps, "colorMap", colorMap, "distanceBarImg", s.DistanceBar, "level1", s.Level, "level2", next);

        // A rig of three bones, each under the one before.
        var rig = Make("Rig");
        rig.AddComponent<DrawBones>();
        // Each bone is parented first and then placed, so bone i sits at world (-5, i, 0) whatever
        // its parent's place. Status reports the count of lines drawn in the last frame as
        // "bones".
        var bones = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            bones[i] = Make("Bone" + i, parent: i == 0 ? rig : bones[i - 1].gameObject).transform;
            bones[i].position = new Vector3(-5, i, 0);
        }
        Make("Skin", parent: rig).AddComponent<SkinnedMeshRenderer>().bones = bones;

        // This first frame wakes and enables the behaviours, runs their Start and one Update, so
        // Status can read values the scripts set up.
        Engine.Frame();
        return s;
    }

    // A ring of n bars round the pole; each bar's trigger box reaches its neighbours', so a ring
    // leaves no gap under the ball.
    static GameObject Ring(int n)
    {
        var ring = Make(n + "Object");
        var container = ring.AddComponent<BarContainer>();
        // The width is the chord between neighbouring bar centres. For n = 4 it is 2 × 2.35 × sin
        // 45° ≈ 3.32; for n = 8 it is ≈ 1.80.
        float radius = 2.35f, width = 2 * radius * (float)Math.Sin(Math.PI / n);
        container.childs = new Bar[n];
        for (int k = 0; k < n; k++)
        {
            var bar = Make("Bar" + k, "Bar", ring);
            // The bar is turned before it is placed, so forward points out from the pole. A yaw of
            // θ gives forward (sin θ, 0, cos θ): bar 0 sits at (0, 0, 2.35), and bar 1 of 4 at
            // (2.35, 0, 0).
            bar.transform.eulerAngles = new Vector3(0, 360f * k / n, 0);
            bar.transform.position = bar.transform.forward * radius;
            // Half sizes are passed, so the mesh is exactly one chord wide.
            bar.AddComponent<MeshFilter>().mesh = BoxMesh(width / 2, 0.2f, 0.5f);
            bar.AddComponent<MeshRenderer>();
            Box(bar, true, new Vector3(width, 0.4f, width));
            container.childs[k] = bar.AddComponent<Bar>();
            // Each bar points back at its container, and the container's childs array lists the
            // bars in order of angle.
            container.childs[k].bC = container;
        }
        return ring;
    }

    // A box of half sizes x, y, z, its faces turned outward.
    public static Mesh BoxMesh(float x, float y, float z)
    {
        var mesh = new Mesh();
        // Bit 0 of i picks the sign of x, bit 1 of y and bit 2 of z. For example, i = 5 (binary
        // 101) gives (x, -y, z).
        mesh.vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) == 0 ? -x : x, (i & 2) == 0 ? -y : y, (i & 4) == 0 ? -z : z)).ToArray();
        // Four corner indices per face, in the order x-, x+, y-, y+, z-, z+.
        int[] quads = { 0, 4, 6, 2, 1, 3, 7, 5, 0, 1, 5, 4, 2, 6, 7, 3, 0, 2, 3, 1, 4, 5, 7, 6 };
        // Each face's quad a, b, c, d is split into triangles a, b, c and a, c, d.
        mesh.triangles = Enumerable.Range(0, 6).SelectMany(f => new[] { 0, 1, 2, 0, 2, 3 }.Select(j => quads[4 * f + j])).ToArray();
        return mesh;
    }

    static GameObject Make(string name, string tag = "Untagged", GameObject parent = null, bool active = true)
    {
        var g = new GameObject(name) { tag = tag };
        g.transform.parent = parent?.transform;
        // SetActive is called only to hide an object. A shown object's Awake and OnEnable wait for
        // the next Frame, or for a later Refresh.
        if (!active) g.SetActive(false);
        return g;
    }

    static void Box(GameObject g, bool trigger, Vector3 size)
    {
        // Trigger boxes get a MeshCollider and solid ones a plain Collider. Engine.Physics finds
        // either one through GetComponent<Collider>.
        var c = trigger ? g.AddComponent<MeshCollider>() : g.AddComponent<Collider>();
        c.isTrigger = trigger;
        c.size = size;
    }

    // What Unity's loader does with serialized fields: names and values in pairs.
    static T Set<T>(T component, params object[] fields) where T : Component
    {
        // Names sit at even indices and values at the odd index after each. GetField looks only on
        // T, so a misspelt name gives null and SetValue then throws.
        for (int i = 0; i < fields.Length; i += 2)
            typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, fields[i + 1]);
        return component;
    }

    public string Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A second word gives the frame count: "hold 30" runs 30 frames. If the word is missing or
        // not a number, one frame runs.
        int frames = words.Length > 1 && int.TryParse(words[1], out var n) ? n : 1;
        // An empty line yields null here and falls to the unknown-line answer.
        switch (words.FirstOrDefault())
        {
            case "hold": return Touch(true, frames);
            case "lift": return Touch(false, frames);
            case "video": return Press(Offer, Ads.ShowVideoAd);
            case "retry": return Press(EndPanel, Cone.ReStart);
            case "download": return Press(MyAdPanel, MyAdPanel.GetComponent<MyAd>().Download);
            case "close": return Press(MyAdPanel, MyAdPanel.GetComponent<MyAd>().Close);
            case "via": return Press(TarePanel, TarePanel.GetComponent<TareBehaviour>().Via);
            case "closeapp": return Press(TarePanel, TarePanel.GetComponent<TareBehaviour>().CloseApp);
            case "interstitial": return Press(null, Ads.ShowFullScreenAd);
            case "hidebanner": return Press(null, Ads.HideBanner);
            // The pause message goes to every live behaviour at once, outside any frame.
            case "pause": Engine.Send("OnApplicationPause", true); return Status();
            case "quit": Engine.Quit(); return Status();
            default: return "unknown line: " + line;
        }
    }

    // The finger down or up for n frames; the touch area hears the change as its event trigger would.
    string Touch(bool down, int frames)
    {
        // The touch area is told only when the finger's state flips, and only in the first of the
        // frames. Input.touching is set before that frame, so Updates already see one touch. Its
        // phase is Began there because wasTouching is updated only at the frame's end. For
        // example, "hold 3" from up calls TouchDown once and gives phases Began, Stationary,
        // Stationary; a second "hold" calls nothing.
        bool change = Input.touching != down;
        Input.touching = down;
        for (int i = 0; i < frames; i++)
            Engine.Frame(i > 0 || !change ? null : down ? TouchArea.TouchDown : TouchArea.TouchUp);
        return Status();
    }

    // A button is pressed in a frame, and only while its panel is shown.
    string Press(GameObject panel, Action click)
    {
        // The panel is checked again inside the frame, because that frame's Updates run before the
        // click and may hide it. A null panel means the button can always be pressed.
        if (panel != null && !panel.active) return $"the {panel.name} panel is not shown";
        Engine.Frame(() => { if (panel == null || panel.active) click(); });
        return Status();
    }

    /// <summary>
    /// Counts the enabled ring containers on live, shown objects; disabled ones and the registered
    /// prefabs are left out.
    /// </summary>
    public int RingsLeft => UnityEngine.Object.FindObjectsOfType<BarContainer>().Count(c => c.enabled);

    public string Status() =>
        $"level {Level.text} | ball {(Ball.active ? Ball.transform.position.y.ToString("0.00") : "hidden")} | rings {RingsLeft}"
        + $" | turn {Cone.transform.eulerAngles.y:0.0} | distance {DistanceBar.fillAmount:0.00}"
        + $" | camera {MainCamera.transform.position.y:0.00} ballcamera {BallCamera.transform.position.y:0.00}"
        + $" | panels {string.Join(",", new[] { StartMenu, Menu, EndMenu, Offer, EndPanel, MyAdPanel, TarePanel }.Where(p => p.active).Select(p => p.name))}"
        + $" | touch {(TouchArea.GetTouch() ? "held" : "up")}{(TouchArea.GetFirstTouch() ? " first" : "")} | bones {Debug.lines.Count}";
}
