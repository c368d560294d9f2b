// The host's part, in place of the Unity editor's scene and the player's device: it builds the placeholder scene
// that the game's scripts expect (art is an empty object with the name), then reads the player's input lines.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Example {
    /// <summary>
    /// Set by Build to the scene's PursuitManager; Do sends every command it does not handle itself
    /// to this object, and the tests read its fields.
    /// </summary>
    public static PursuitManager Manager;

    public static void Main(string[] args) {
        // Level and car come from the first two arguments, each defaulting to 1, and a non-numeric
        // argument makes int.Parse throw; input lines are then run one by one until the end of
        // input.
        Build(args.Length > 0 ? int.Parse(args[0]) : 1, args.Length > 1 ? int.Parse(args[1]) : 1);
        for (string line; (line = Console.ReadLine()) != null;) Do(line);
    }

    // The chosen level and car are set as the car-choice screen would; the PursuitManager comes last.
    public static void Build(int level, int car) {
        // Set before any component is added, because the stub engine runs each script's Awake
        // inside AddComponent, so those Awakes already see the chosen level and car.
        GameManager.currentLevel = level;
        GameManager.ChoosedCar = car;
        // Empties the scene, prefabs, pending invokes and time, so Build can run again in the same
        // process, as the tests do.
        Engine.Clear();
        TextWriter output = Console.Out;
        // Muted while building, since every object added hidden prints a hidden line; the saved
        // writer is restored just before the PursuitManager is added, so its own output shows.
        Console.SetOut(TextWriter.Null);

        GameObject levelPrefab = Add("level" + level);
        Add("Thief", levelPrefab).AddComponent<AICar_Script>();
        Add("VStart", levelPrefab, new Vector3(0, 0, 20));
        Add("PStart", levelPrefab, new Vector3(0, 0, 5));
        // z steps by 50 before each use: the two CivileCarStart markers sit at z 50 and 100,
        // BrakeZone at 150 and Arrivee at 200.
        float z = 0;
        foreach (string tag in new[] { "CivileCarStart", "CivileCarStart", "BrakeZone", "Arrivee" }) {
            GameObject marker = Add(tag, levelPrefab, new Vector3(3, 0, z += 50));
            // FindGameObjectsWithTag matches this tag, not the name, so both are set to the same
            // string.
            marker.tag = tag;
            // Only BrakeZone and Arrivee get a MeshRenderer; the tests expect both renderers to be
            // inactive once the level starts.
            if (tag != "CivileCarStart") marker.AddComponent<MeshRenderer>();
        }
        // Registering takes the prefab out of the scene roots, so its markers exist in the scene
        // only through copies.
        Resources.Add(levelPrefab);

        GameObject police = Add("Police_" + car);
        police.AddComponent<CarControl>();
        police.AddComponent<Rigidbody>();
        Add("PoliceLight", police);
        AntiRollBar antiRoll = police.AddComponent<AntiRollBar>();
        // Both wheel centres are at most 0.7 (radius plus suspension) above the ground, so both
        // touch it; their 0.1 height difference is what the anti-roll test measures.
        antiRoll.WheelL = Wheel("WheelL", police, new Vector3(-1, 0.5f, 0));
        antiRoll.WheelR = Wheel("WheelR", police, new Vector3(1, 0.6f, 0));
        Resources.Add(police);
        Resources.Add(Add("Civile_1"));
        Resources.Add(Add("Civile_2"));
        GameObject explosion = Add("Explosion");
        Resources.Add(explosion);

        Add("Main Camera").AddComponent<CarCamera>();
        // MapPoint looks its car up by exactly this name once MapStart is called.
        Add("Vp").AddComponent<MapPoint>().carName = "Police";
        Add("Tp").AddComponent<MapPoint>().carName = "Thief";
        Add("TXTTime").AddComponent<TextMesh>();
        // The inner call creates the Controles parent, and RightBT becomes its child.
        GameObject right = Add("RightBT", Add("Controles"));
        right.AddComponent<RightBT>();
        // The button spans x 700 to 800 and y 0 to 100 in screen pixels: a touch at (750, 50) hits
        // it, one at (10, 10) misses.
        right.AddComponent<GUITexture>().pixelInset = new Rect(700, 0, 100, 100);
        foreach (string name in new[] { "Arrow", "Pause", "TimeLeft", "MiniMap", "ControlesBT" }) Add(name);
        Add("ScreenShotMaker").AddComponent<ScreenShotMaker>();
        Add("PlusOne").AddComponent<PlusOne>();
        GameObject countdown = Add("CountdownWindow");
        Add("TXTCompteARebour", countdown).AddComponent<TextMesh>();
        // GameObject.Find skips a hidden object and everything under it, so these stay unfindable
        // until they are shown.
        GameObject endWindow = Add("EndGameWindow", shown: false);
        foreach (string name in new[] { "WellDone", "Stars", "GameOver" }) Add(name, endWindow, shown: false);
        Add("GameOverText", endWindow, shown: false).AddComponent<TextMesh>();
        GameObject buttons = Add("Buttons", shown: false);
        Add("NextLevel", buttons);
        Add("ViewReplay", buttons);
        StarDisplayer stars = Add("StarDisplayer").AddComponent<StarDisplayer>();
        // The stars are added as children of the displayer's own transform, which is also its
        // Layers.
        stars.Layers = stars.transform;
        foreach (string name in new[] { "Star1", "Star2", "Star3" }) Add(name, stars.gameObject, shown: false);

        GameObject pauseWindow = Add("PauseWindow", shown: false);
        LifeBar lifeBar = Add("LifeBar").AddComponent<LifeBar>();
        // effects keeps the order of the names: FlashBlanc, GetItOne, pola.
        GameObject[] effects = Array.ConvertAll(new[] { "FlashBlanc", "GetItOne", "pola" }, name => Add(name, shown: false));

        Console.SetOut(output);
        // Added last, so its Awake runs with the whole scene present; its fields are assigned only
        // after Awake returns, so only its Start, run in the first frame, can rely on them.
        Manager = Add("PursuitManager").AddComponent<PursuitManager>();
        Manager.CountdownWindow = countdown;
        Manager.EndGameWindow = endWindow;
        Manager.PauseWindow = pauseWindow;
        Manager.Buttons = buttons;
        Manager.ThiefLifeBar = lifeBar;
        Manager.ExplosionPrefab = explosion.transform;
        Manager.StarDisplayer = stars;
        Manager.FlashBlanc = effects[0];
        Manager.GetItOne = effects[1];
        Manager.pola = effects[2];
    }

    /// <summary>
    /// The constructor puts the object at the scene root, and setting a parent moves it under that
    /// parent; SetActive(true) prints nothing, since new objects start active.
    /// </summary>
    static GameObject Add(string name, GameObject parent = null, Vector3 position = default, bool shown = true) {
        var g = new GameObject(name);
        if (parent != null) g.transform.parent = parent.transform;
        g.transform.position = position;
        g.SetActive(shown);
        return g;
    }

    static WheelCollider Wheel(string name, GameObject car, Vector3 position) {
        WheelCollider wheel = Add(name, car, position).AddComponent<WheelCollider>();
        wheel.radius = 0.4f;
        wheel.suspensionDistance = 0.3f;
        return wheel;
    }

    // One input line: wait S, touch X Y / touch, show NAME, or a message with its value to the PursuitManager.
    public static void Do(string line) {
        // At most two parts: the command, and everything after its first space or null when there
        // is none.
        string[] words = line.Split(' ', 2);
        string value = words.Length > 1 ? words[1] : null;
        // Runs seconds / 0.02 frames, rounded: wait 6.1 is 305 frames.
        if (words[0] == "wait") Engine.Run(float.Parse(value));
        else if (words[0] == "touch") {
            string[] xy = value?.Split(' ');
            // touch with no coordinates clears the touches, as when the finger is lifted; a single
            // pair sets one touch.
            Input.touches = xy == null ? new Touch[0] : new[] { new Touch { position = new Vector2(float.Parse(xy[0]), float.Parse(xy[1])) } };
        }
        else if (words[0] == "show") Show(value);
        else Manager.SendMessage(words[0], float.TryParse(value, out float number) ? number : value);
    }

    // The inspector: each public field and property that the object's components declare.
    static void Show(string name) {
        // Find sees only active objects, so a hidden object is reported as not found.
        GameObject g = GameObject.Find(name);
        if (g == null) Console.WriteLine(name + " not found");
        else foreach (Component c in g.components)
            foreach (MemberInfo m in c.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if (m is FieldInfo || m is PropertyInfo)
                    Console.WriteLine(c.GetType().Name + "." + m.Name + " = " + (m is FieldInfo f ? f.GetValue(c) : ((PropertyInfo) m).GetValue(c)));
    }
}
