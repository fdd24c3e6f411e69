/*
 * Exercises a game scene through a text-driven harness: each test builds the scene from the
 * "Levels" folder or from maps drawn as strings, steps it with commands such as "hold N" and "lift
 * N", and checks object state, returned status lines and console output. Preferences go through a
 * temporary file that Start writes and Scene.Load reads. The quit test reads that file back. Every
 * line written to the console is captured so that tests can count sound, ad and warning messages.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The scene is shared state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit makes a new instance for each test, so every test gets its own output writer and its own
/// preferences file.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Collects everything written to the console from the constructor onward; Count and the event
    /// checks search all of it.
    /// </summary>
    readonly StringWriter output = new StringWriter();
    readonly string prefs = Path.GetTempFileName();

    /// <summary>
    /// The console is redirected for each instance, so a test only sees lines written since it
    /// started.
    /// </summary>
    public GameTests() => Console.SetOut(output);

    Scene Start(params string[] prefLines)
    {
        // Each argument becomes one line of the preferences file, for example "lavel 1". With no
        // arguments the file is empty.
        File.WriteAllLines(prefs, prefLines);
        return Scene.Load("Levels", prefs);
    }

    // Each level the same map: first row on top, x a dark piece.
    Scene StartMaps(int levels, params string[] rows)
    {
        // Width comes from the first string and height from the number of strings, so all rows
        // must be the same length.
        var map = new Texture2D(rows[0].Length, rows.Length);
        // Walks the map row by row. With width 4 and 3 rows, i = 5 gives x = 1 and string 1,
        // written at pixel y = 3 - 1 - 1 = 1, so the first string lands on the top pixel row. An
        // 'x' sets red to 1 and anything else to 0.
        for (int i = 0; i < map.width * map.height; i++)
            map.SetPixel(i % map.width, map.height - 1 - i / map.width, new Color(rows[i / map.width][i % map.width] == 'x' ? 1 : 0, 0, 0));
        // The same texture object is repeated once per level.
        return Scene.Build(Enumerable.Repeat(map, levels).ToArray(), Scene.ReadMap("Levels/colors.ppm"), prefs);
    }

    // A dark ring on top of a plain one.
    Scene Dark() => StartMaps(1, "xxxxxxxx", "........");

    static void Until(Scene s, string line, Func<bool> done)
    {
        // Stops as soon as the condition holds. A condition never reached fails the assert after
        // 2000 steps instead of looping forever.
        for (int i = 0; i < 2000 && !done(); i++) s.Run(line);
        Assert.True(done());
    }

    static float Y(Component c) => c.transform.position.y;
    static float Y(GameObject g) => g.transform.position.y;
    /// <summary>
    /// Sorted by height, lowest first, so r[0] is the bottom ring and the last entry is the top
    /// one.
    /// </summary>
    static BarContainer[] Rings() => Object.FindObjectsOfType<BarContainer>().OrderBy(Y).ToArray();
    /// <summary>
    /// Cast to bytes so colours compare exactly against Color32 values.
    /// </summary>
    static Color32 ColorOf(Bar bar) => bar.GetComponent<Renderer>().material.color;
    int Count(string text) => output.ToString().Split('\n').Count(l => l.Contains(text));

    [Fact]
    public void Tower_is_built_from_the_map()
    {
        var s = StartMaps(2, "....", "x...", ".x..");
        var r = Rings();
        // The tags read bottom ring first. ".x.." gives Bar Enemy Bar Bar, then "x..." gives Enemy
        // Bar Bar Bar, then "...." gives four Bars, so the last map string is the lowest ring.
        Assert.Equal("Bar Enemy Bar Bar Enemy Bar Bar Bar Bar Bar Bar Bar", string.Join(" ", r.SelectMany(c => c.childs.Select(b => b.gameObject.tag))));
        // The enemy piece in ring 0 is opaque black.
        Assert.Equal(new Color32(0, 0, 0, 255), ColorOf(r[0].childs[1]));

        // Ring 0 has column 0 or 1 of a colour-map row; the sky has columns 2 and 3 of that row.
        var colors = Scene.ReadMap("Levels/colors.ppm");
        // Single fails unless exactly one colour-map row has the first bar's colour in column 0 or
        // 1.
        int row = Enumerable.Range(0, colors.height).Single(y => new[] { 0, 1 }.Any(x => ((Color32)colors.GetPixel(x, y)).Equals(ColorOf(r[0].childs[0]))));
        Assert.Equal(colors.GetPixel(2, row), s.Sky.material.GetColor("_ColorA"));
        Assert.Equal(colors.GetPixel(3, row), s.Sky.material.GetColor("_ColorB"));

        Assert.Equal(new[] { "0", "1" }, Object.FindObjectsOfType<TextMeshProUGUI>().Select(t => t.text));
        // The last argument is a count of decimal places. The ball must sit 3 units above the top
        // ring to one decimal place, and the camera 8 above it to three.
        Assert.Equal(Y(r[2]) + 3, Y(s.Ball), 1);
        Assert.Equal(Y(r[2]) + 8, Y(s.MainCamera), 3);

        // Another width keeps the serialized 8-bar ring and the ball where it was.
        s = StartMaps(1, ".....");
        // The map row has 5 cells, yet the ring keeps 8 bars.
        Assert.Equal(8, Rings().Single().childs.Length);
        Assert.Equal(0, s.Ball.transform.position.x);
    }

    [Fact]
    public void Tower_spins_and_the_distance_bar_fills()
    {
        var s = Start();
        float turn = s.Cone.transform.eulerAngles.y, fill = s.DistanceBar.fillAmount;
        s.Run("hold 30");
        // After 30 held steps the cone has turned 30 degrees, checked to two decimal places.
        Assert.Equal(turn + 30, s.Cone.transform.eulerAngles.y, 2);
        Assert.True(s.DistanceBar.fillAmount > fill + 0.2f);
    }

    [Fact]
    public void First_touch_hides_the_start_menu()
    {
        // The status line names the visible panels before the next "|".
        Assert.Contains("panels start,myad |", Start().Status());
        Assert.Contains("panels menu,myad |", Start().Run("hold 1"));
    }

    [Fact]
    public void Lifted_ball_bounces_on_the_rings()
    {
        var s = Start();
        float low = 99, high = 0;
        // The step runs after each check. A new minimum resets high to 0, so high ends as the
        // highest point reached after the lowest one, that is, a rebound.
        for (int i = 0; i < 150; i++, s.Run("lift 1"))
            (low, high) = Y(s.Ball) < low ? (Y(s.Ball), 0) : (low, Math.Max(high, Y(s.Ball)));
        Assert.True(high > low + 1);
        // Lifting alone breaks no ring.
        Assert.Equal(6, s.RingsLeft);
        Assert.True(Count("sound jump") >= 2);
    }

    [Fact]
    public void Held_ball_smashes_rings_and_their_pieces_fall_away()
    {
        var s = Start();
        // Holding until three rings remain should give one break sound per ring.
        Until(s, "hold 1", () => s.RingsLeft == 3);
        Assert.Equal(3, Count("sound bar"));
        Assert.True(Object.FindObjectsOfType<MeshFilter>().Count(f => f.gameObject.name.EndsWith(" cut")) >= 3);
        // Loose bars are those with no parent left.
        Assert.Equal(24, Object.FindObjectsOfType<Bar>().Count(b => b.transform.parent == null));
        s.Run("lift 400");
        Assert.Equal(24, Object.FindObjectsOfType<Bar>().Length);
    }

    [Fact]
    public void A_ring_breaks_away_only_once()
    {
        Start().Run("lift 1");
        var ring = Rings().Last();
        // Controlla is called twice. The second call must leave every bar's velocity as the first
        // call set it.
        ring.Controlla();
        var speeds = ring.childs.Select(b => b.GetComponent<Rigidbody>().velocity).ToArray();
        ring.Controlla();
        Assert.Equal(speeds, ring.childs.Select(b => b.GetComponent<Rigidbody>().velocity));
    }

    [Fact]
    public void A_cut_leaves_each_part_closed_on_its_side_and_a_miss_leaves_the_piece_whole()
    {
        // The Single calls below count only the objects this test creates.
        Engine.Clear();
        var piece = new GameObject("piece");
        piece.AddComponent<MeshRenderer>();
        var whole = piece.AddComponent<MeshFilter>().mesh = Scene.BoxMesh(1, 0.2f, 0.5f);
        // A 90-degree turn about y points the piece's x axis along world -z, so world z maps to
        // the piece's -x.
        piece.transform.eulerAngles = new Vector3(0, 90, 0);
        var cutter = new GameObject("cutter").AddComponent<CutSimpleConvex>();
        cutter.transform.position = new Vector3(0, 0, 5);
        // With the cutter at z = 5, outside the half-metre box, the piece must keep its original
        // mesh object.
        cutter.Taglia(piece);
        Assert.Same(whole, Object.FindObjectsOfType<MeshFilter>().Single().mesh);

        // World z = 0.3 is the piece's x = -0.3: the piece keeps x below it, its new child the rest.
        cutter.transform.position = new Vector3(0, 0, 0.3f);
        cutter.Taglia(piece);
        var parts = Object.FindObjectsOfType<MeshFilter>().Select(f => f.mesh.vertices).ToArray();
        for (int side = 0; side < 2; side++)
        {
            var v = parts[side];
            // The factor is -1 for side 0, so every vertex must have x ≤ -0.3, and +1 for side 1,
            // so x ≥ -0.3. For example, p.x = -0.5 on side 0 gives (-0.2)(-1) = 0.2. The tolerance
            // is 1e-4.
            Assert.All(v, p => Assert.True((p.x + 0.3f) * (side * 2 - 1) >= -1e-4f));
            // Closed: the faces' area vectors cancel.
            var area = Enumerable.Range(0, v.Length / 3).Aggregate(Vector3.zero, (a, i) => a + Vector3.Cross(v[3 * i + 1] - v[3 * i], v[3 * i + 2] - v[3 * i]));
            Assert.True(Vector3.Dot(area, area) < 1e-8f);
        }
    }

    [Fact]
    public void Dark_piece_under_a_held_ball_pins_it_then_ends_the_run()
    {
        var s = Dark();
        // A stopped cone is taken as the pinned state.
        Until(s, "hold 1", () => s.Cone.rotationSpeed == 0);
        float y = Y(s.Ball);
        s.Run("hold 1");
        Assert.True(!s.Ball.active && s.EndMenu.active);
        Assert.Equal(1, Count("sound fall"));
        Assert.Equal(1, PlayerPrefs.GetInt("morto", 0));
        // After the run ends the ball sits 1.5 units higher, checked to three decimal places.
        Assert.Equal(y + 1.5f, Y(s.Ball), 3);
    }

    [Fact]
    public void Lifting_in_time_bounces_but_a_press_still_pending_ends_the_run()
    {
        var s = Dark();
        Until(s, "hold 1", () => s.Cone.rotationSpeed == 0);
        float y = Y(s.Ball);
        s.Run("lift 10");
        // Lifting from the pinned state bounces the ball upward and restores a rotation speed of
        // 60.
        Assert.True(s.Ball.active && Y(s.Ball) > y && s.Cone.rotationSpeed == 60);

        s = Dark();
        s.Run("hold 1");
        // A single hold followed only by lifts still ends the run, with no jump sound on the way.
        Until(s, "lift 1", () => s.EndMenu.active);
        Assert.Equal(0, Count("sound jump"));
        Assert.Equal(60, s.Cone.rotationSpeed);
    }

    [Fact]
    public void Reaching_the_end_raises_the_level_and_builds_the_next_map()
    {
        var s = Start();
        // The level label turning "1" marks the level-up.
        Until(s, "hold 1", () => s.Level.text == "1");
        Assert.Equal(1, PlayerPrefs.GetInt("lavel", 0));
        Assert.Equal(0, PlayerPrefs.GetInt("morto", 1));
        Assert.All(Rings(), r => Assert.Equal(3, r.childs.Length));
        Assert.Equal(Y(s.Ball) + 5, Y(s.MainCamera), 3);
        Assert.True(s.TarePanel.active);

        // Past the last map the first is built again.
        s = StartMaps(1, "....");
        Until(s, "hold 1", () => s.Level.text == "1");
    }

    [Fact]
    public void The_next_start_builds_the_saved_level()
    {
        var s = Start();
        // Raises the level directly. A fresh load from the same file must then show level 1.
        s.Cone.LevelUpdate();
        s.Run("quit");
        Assert.Equal("1", Scene.Load("Levels", prefs).Level.text);
        Assert.All(Rings(), r => Assert.Equal(3, r.childs.Length));
    }

    [Fact]
    public void Retry_rebuilds_the_level_after_a_death()
    {
        var s = StartMaps(1, "........", "xxxxxxxx");
        Until(s, "hold 1", () => !s.Ball.active);
        s.Run("lift 250");
        // After the retry the status must report a ball height, 2 rings and the menu panel.
        Assert.Matches(@"ball [\d.]+ \| rings 2 .* panels menu,myad \|", s.Run("retry"));
    }

    [Fact]
    public void Cameras_follow_the_ball_down_only()
    {
        var s = Start();
        float start = Y(s.MainCamera);
        for (int i = 0; i < 150; i++)
        {
            float camera = Y(s.MainCamera), ballCamera = Y(s.BallCamera), ball = Y(s.Ball);
            s.Run(i < 20 ? "hold 1" : "lift 1");
            Assert.True(Y(s.MainCamera) <= camera);
            // The ball camera ends each step at the lower of its own previous height and the
            // ball's height before the step.
            Assert.Equal(Math.Min(ballCamera, ball), Y(s.BallCamera));
            // After the 20 holds the main camera has dropped at least half a unit yet stays at
            // least 5.5 above the ball.
            if (i == 19) Assert.InRange(Y(s.MainCamera), Y(s.Ball) + 5.5f, start - 0.5f);
        }
    }

    [Fact]
    public void End_menu_offers_the_video_for_four_seconds_at_each_opening()
    {
        var s = Dark();
        Until(s, "hold 1", () => !s.Ball.active);
        s.Run("lift 120");
        // After 120 steps the video timer is about half full, to one decimal place.
        Assert.Equal(0.5f, s.VideoFill.fillAmount, 1);
        Assert.True(s.Offer.active && !s.EndPanel.active);
        s.Run("lift 125");
        Assert.True(!s.Offer.active && s.EndPanel.active);
        s.Run("retry");
        Until(s, "hold 1", () => !s.Ball.active);
        // The offer appears again after the retry's death.
        Assert.True(s.Offer.active && !s.EndPanel.active);
    }

    [Fact]
    public void Rewarded_video_revives_the_ball_each_time()
    {
        var s = Dark();
        for (int death = 1; death <= 2; death++)
        {
            Until(s, "hold 1", () => !s.Ball.active);
            float y = Y(s.Ball);
            s.Run("video");
            Assert.True(s.Ball.active && !s.EndMenu.active);
            // The ball comes back within 0.2 of its height at death.
            Assert.Equal(y, Y(s.Ball), 0.2);
            Assert.Equal(0, PlayerPrefs.GetInt("morto", 1));
        }
        // Drops the first 22 characters of each event line's first word and keeps the remainder as
        // the event name.
        var events = output.ToString().Split('\n').Where(l => l.Contains("event received")).Select(l => l.Split(' ')[0][22..]);
        // Covers one full rewarded cycle followed by the next load.
        Assert.Equal("Loaded Opened Started Rewarded Closed Loaded", string.Join(" ", events.Take(6)));
    }

    [Fact]
    public void Banner_shows_once_after_seven_seconds_and_hides_on_call()
    {
        var s = Start();
        s.Run("lift 400");
        // No banner has shown after 400 steps.
        Assert.Equal(0, Count("banner shown"));
        s.Run("lift 400");
        s.Run("hidebanner");
        Assert.Equal(1, Count("banner shown"));
        Assert.Equal(1, Count("banner hidden"));
    }

    [Fact]
    public void Interstitial_shows_when_loaded_else_starts_a_load()
    {
        var s = Start();
        s.Run("interstitial");
        s.Run("interstitial");
        // The first call shows nothing, and the next two each show one ad.
        Assert.Equal(1, Count("interstitial shown"));
        s.Run("interstitial");
        Assert.Equal(2, Count("interstitial shown"));
    }

    [Fact]
    public void Sounds_play_their_clips_and_unknown_keys_nothing()
    {
        Start();
        var audio = GameObject.FindGameObjectWithTag("AudioManager").GetComponent<AudioManager>();
        // "splash" must produce no line.
        foreach (var key in new[] { "bar", "jump", "fall", "splash" }) audio.PlaySound(key);
        var lines = output.ToString().Split('\n').Where(l => l.StartsWith("play") || l.StartsWith("sound"));
        // The two play lines come before the three sounds.
        Assert.Equal("play AudioManager,play AudioManager2,sound bar,sound jump,sound fall", string.Join(",", lines));
    }

    [Fact]
    public void Promo_panels_open_their_pages_and_close()
    {
        var s = StartMaps(4, "........");
        s.Run("download");
        Assert.DoesNotContain("myad", s.Run("close"));
        Until(s, "hold 1", () => s.Level.text == "1");
        Assert.DoesNotContain("tare", s.Run("closeapp"));
        Until(s, "hold 1", () => s.Level.text == "2");
        Assert.DoesNotContain("tare", s.Run("via"));
        Until(s, "hold 1", () => s.Level.text == "3");
        Assert.False(s.TarePanel.active);
        // Two of the promo actions open a store page.
        Assert.Equal(2, Count("open https://play.google.com/store/apps/details?"));
    }

    [Fact]
    public void Promo_panel_shows_from_level_one_after_a_level_up_only()
    {
        // The panel shows only when both the saved level and tareLevel are 1.
        Assert.False(Start("tareLevel 1").TarePanel.active);
        Assert.True(Start("lavel 1", "tareLevel 1").TarePanel.active);
        Assert.False(Start("lavel 1", "tareLevel 0").TarePanel.active);
    }

    [Fact]
    public void Touch_area_holds_and_marks_the_first_frame()
    {
        var s = Start();
        Assert.Contains("touch held first |", s.Run("hold 1"));
        Assert.Contains("touch held |", s.Run("hold 1"));
        Assert.Contains("touch up |", s.Run("lift 1"));
    }

    [Fact]
    public void Bones_are_drawn_and_a_rig_without_skin_removes_itself()
    {
        var s = Start();
        // Three lines are drawn, compared by the y of each start and end.
        Assert.Equal(new[] { (0f, 0f), (1f, 0f), (2f, 1f) }, Debug.lines.Select(l => (l.start.y, l.end.y)));
        var bare = new GameObject("bare");
        bare.AddComponent<DrawBones>();
        s.Run("lift 2");
        // The bare object has no skinned mesh, so the warning appears once and the component is
        // gone.
        Assert.Equal(1, Count("warning: No SkinnedMeshRenderer found, script removed"));
        Assert.Null(bare.GetComponent<DrawBones>());
    }

    [Fact]
    public void Pause_and_quit_clear_morto()
    {
        var s = Start();
        PlayerPrefs.SetInt("morto", 1);
        s.Run("pause");
        Assert.Equal(0, PlayerPrefs.GetInt("morto", 1));
        PlayerPrefs.SetInt("morto", 1);
        s.Run("quit");
        // Quit writes the cleared value back to the preferences file.
        Assert.Contains("morto 0", File.ReadAllLines(prefs));
    }
}
