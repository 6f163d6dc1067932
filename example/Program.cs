// The start: plays Unity's part for the fire-truck scene. It starts the studio server stand-in, builds the scene from the
// game's real components (serialized fields set as the scene file would), then steps frames and feeds the pointer:
// hold the truck until the engine starts, tap the horn, siren, lights and door, drag to drive, tap the key to stop.
using System;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Set by BuildScene and read by Where and the drag, so the scene must be loaded before either
    /// runs.
    /// </summary>
    static GameObject _truck;
    static Camera _camera;

    static void Main()
    {
        // The server is disposed when Main returns, after the whole run.
        using var server = new StudioServer.Server();
        // Points the default proxy of HttpClient at the server, so requests that use the default
        // proxy settings go through it.
        System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy(server.ProxyAddress);
        Engine.Reset();
        // Lines that start with AppMetrica are dropped, and every other log line is printed
        // indented.
        Engine.Console = line => { if (!line.StartsWith("AppMetrica")) Console.WriteLine("  [log] " + line); };
        AudioSource.OnSound = (source, clip, started) => Console.WriteLine($"  sound {(started ? "started" : "stopped")}: {clip.name} ({source.name})");
        Engine.RegisterScene("FireTruck", BuildScene);
        Engine.LoadScene("FireTruck");
        // The subscriptions are made after the scene loads, and each handler prints the message
        // name it was registered for.
        foreach (var message in new[] { "onEngineStart", "onEngineStop", "hornStart", "hornStop", "LightOn", "LightOff", "DoorNowOpen", "DoorNowClose" })
        {
            var name = message;
            SceneMessenger.Instance.Subscribe(name, m => Console.WriteLine($"  message: {name}"));
        }
        Engine.Step(2);

        Say("Hold the truck body for 2.5 s");
        // One unit left of the centre is on the truck's 3.2-wide collider (x from -1.6 to 1.6). It
        // misses every part, because all part colliders lie right of x = 0.05 and the wheel
        // colliders end at y = -0.15, so the hold lands on the body itself.
        Engine.Pointer(ScreenOf(_truck.transform.position + new Vector3(-1f, 0, 0)), true);
        Engine.Run(2.5f);
        // Releasing at the current pointer position leaves it where it was, so the release adds no
        // movement.
        Engine.Pointer(Input.mousePosition, false);
        Engine.Step(2);

        // The horn is held 0.2 s instead of the default 0.05 s, which is still under EasyTouch's
        // 0.3 s tap limit.
        Say("Tap the horn"); Tap("FireTruck/Horn", 0.2f);
        Say("Tap the siren"); Tap("FireTruck/Siren");
        Engine.Run(0.5f);
        Say("Tap the siren again"); Tap("FireTruck/Siren");
        Say("Tap the front lights"); Tap("FireTruck/Lights");
        Say("Tap the door"); Tap("FireTruck/Door");
        Engine.Run(1f);
        Say("Tap the door again"); Tap("FireTruck/Door");
        Engine.Run(1f);

        Say("Drag the truck to the right");
        Vector2 start = ScreenOf(_truck.transform.position + new Vector3(-1f, 0, 0));
        Engine.Pointer(start, true);
        // One frame with the pointer down at the start point makes EasyTouch raise TouchStart
        // there. The moves that follow then arrive as TouchDown with their deltas.
        Engine.Step();
        // Frame i puts the pointer min(i, 20) × 10 px right of the start. That is 10 px per frame
        // for 20 frames, then it stays at 200 px for the other 70 frames. One report every 15
        // frames prints six positions.
        for (int i = 1; i <= 90; i++)
        {
            Engine.Pointer(start + new Vector2(Math.Min(i, 20) * 10, 0), true);
            Engine.Step();
            if (i % 15 == 0) Where();
        }
        Engine.Pointer(Input.mousePosition, false);
        Engine.Step();
        // Four half-second runs print positions for two seconds after the release.
        for (int i = 0; i < 4; i++) { Engine.Run(0.5f); Where(); }

        Say("Tap the key to stop the engine"); Tap("FireTruck/Key");
        Engine.Run(1f);
        Where();
        Say("Done");
    }

    /// <summary>
    /// Each step is prefixed with the game time to two decimals.
    /// </summary>
    static void Say(string text) => Console.WriteLine($"[{Time.time:F2}s] {text}");
    static void Where() => Console.WriteLine($"  truck x = {_truck.transform.position.x:F2} (speed {_truck.rigidbody.velocity.x:F2}), camera x = {_camera.transform.position.x:F2}");
    /// <summary>
    /// Camera.main is the camera tagged MainCamera in BuildScene.
    /// </summary>
    static Vector2 ScreenOf(Vector3 world) => Camera.main.WorldToScreenPoint(world);

    /// <summary>
    /// Presses on the target's screen point, holds, and releases at the same spot. With the default
    /// 0.05 s the touch stays within EasyTouch's simple-tap limits of 0.3 s and 10 px, and two more
    /// frames run afterwards.
    /// </summary>
    static void Tap(string path, float hold = 0.05f)
    {
        // A path such as FireTruck/Horn finds the child through its parent's name.
        var target = GameObject.Find(path);
        Engine.Pointer(ScreenOf(target.transform.position), true);
        Engine.Run(hold);
        Engine.Pointer(Input.mousePosition, false);
        Engine.Step(2);
    }

    /// <summary>
    /// Mono clip at 44100 Hz whose sample count sets the length: 0.6 s gives 26460 samples.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false, false);

    /// <summary>
    /// Puts a sprite of type T on go, backed by a collection that lives on its own object named
    /// after go and holds the given sprite names.
    /// </summary>
    static T Collection<T>(GameObject go, params string[] names) where T : tk2dBaseSprite
    {
        var collection = new GameObject(go.name + " sprites").AddComponent<tk2dSpriteCollectionData>();
        collection.spriteNames = names;
        var sprite = go.AddComponent<T>();
        sprite.Collection = collection;
        return sprite;
    }

    /// <summary>
    /// The box collider of this child is what EasyTouch picks. Parts sit at local z = -1, so their
    /// colliders (z -1.25 to -0.75) lie in front of the truck's (z -0.5 to 0.5) as seen from the
    /// camera at z = -10.
    /// </summary>
    static GameObject Part(string name, Transform parent, Vector3 local, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = local;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static void BuildScene()
    {
        var ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0, -1.5f, 0);
        // The ground's top is at y = -1, and it spans x from -100 to 100, past both camera bounds.
        ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 4);

        _truck = new GameObject("FireTruck") { tag = "Player" };
        var body = _truck.AddComponent<Rigidbody>();
        body.drag = 1f;
        // Only x stays free, so the truck moves along the ground and never falls.
        body.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezePositionY;
        _truck.AddComponent<BoxCollider>().size = new Vector3(3.2f, 1.2f, 1);
        var t = _truck.transform;

        var starter = new GameObject("Starter");
        starter.transform.parent = t;
        var key = Part("Key", t, new Vector3(0.2f, 0.3f, -1), new Vector3(0.3f, 0.3f, 0.5f));

        var engine = _truck.AddComponent<CarEngine>();
        engine.Set("_carBody", new[] { _truck }).Set("_drowner", key).Set("_engineStarter", starter)
            .Set("_untouchableObjects", new GameObject[0]).Set("_noDragCollectionMoving", true)
            .Set("_starterSound", Clip("starter", 0.6f)).Set("_engineStartSound", Clip("engine start", 0.8f))
            .Set("_engineWorkSound", Clip("engine work", 1.5f)).Set("_engineStopSound", Clip("engine stop", 0.7f))
            .Set("_starterStopSound", Clip("starter stop", 0.3f));
        _truck.AddComponent<SmoothStopper>().Set("_player", body);

        // Each wheel gets a collider holder at x = ±1.1, y = -0.55 and a child WheelController of
        // the same 0.4 radius, reaching down to y = -0.95.
        foreach (var (name, x) in new[] { ("FrontWheel", 1.1f), ("BackWheel", -1.1f) })
        {
            var holder = new GameObject(name + "Collider");
            holder.transform.parent = t;
            holder.transform.localPosition = new Vector3(x, -0.55f, 0);
            holder.AddComponent<WheelCollider>().radius = 0.4f;
            var wheel = new GameObject(name);
            wheel.transform.parent = holder.transform;
            wheel.transform.localPosition = Vector3.zero;
            wheel.AddComponent<WheelController>().WheelRadius = 0.4f;
        }

        var exhaust = new GameObject("Exhaust");
        exhaust.transform.parent = t;
        exhaust.transform.localPosition = new Vector3(-1.7f, -0.3f, 0);
        exhaust.AddComponent<ParticleSystem>().Play();
        exhaust.AddComponent<SmokeController>();

        var horn = Part("Horn", t, new Vector3(1.3f, 0.4f, -1), new Vector3(0.4f, 0.4f, 0.5f));
        horn.AddComponent<Horn>().Set("_hornColliderGameObject", horn).Set("_hornSound", Clip("horn", 0.5f));

        var siren = Part("Siren", t, new Vector3(0.8f, 0.8f, -1), new Vector3(0.6f, 0.3f, 0.5f));
        Collection<tk2dSprite>(siren, "0", "1", "2");
        var animation = new GameObject("Siren animations").AddComponent<tk2dSpriteAnimation>();
        // Sprite ids 1 and 2 alternate at 4 fps, 0.25 s each, and the clip loops under the default
        // wrap mode.
        animation.clips = new[] { new tk2dSpriteAnimationClip { name = "LightsOn", frames = new[] { 1, 2 }, fps = 4 } };
        var animator = siren.AddComponent<tk2dSpriteAnimator>();
        animator.Library = animation;
        siren.AddComponent<SignalController>().Set("_signalColliderGameObject", siren).Set("_signalSpriteAnimator", animator)
            .Set("_signalSound", Clip("siren", 1f));

        var lights = Part("Lights", t, new Vector3(1.5f, -0.1f, -1), new Vector3(0.3f, 0.3f, 0.5f));
        var lightSprite = Collection<tk2dSprite>(lights, "off", "on");
        lights.AddComponent<FrontLigthController>().Set("_lightsSprite", lightSprite).Set("_lightsCollider", lights.GetComponent<Collider>());

        var door = Part("Door", t, new Vector3(0.6f, 0f, -1), new Vector3(0.5f, 0.6f, 0.5f));
        var doorAnimation = door.AddComponent<Animation>();
        // Both clips last 0.4 s, shorter than the 1 s that Main waits between door taps.
        doorAnimation.AddClip(new AnimationClip { length = 0.4f }, "DoorOpen");
        doorAnimation.AddClip(new AnimationClip { length = 0.4f }, "DoorClose");
        door.AddComponent<DoorController>().Set("_doorAnimation", doorAnimation).Set("_doorCollider", door)
            .Set("_openDoorSound", Clip("door open", 0.4f)).Set("_closeDoorSound", Clip("door close", 0.4f)).Set("_affectsEngine", true);

        // The camera bounds run from x = -20 to x = 60.
        var left = new GameObject("LeftBound");
        left.transform.position = new Vector3(-20, 0, 0);
        var right = new GameObject("RightBound");
        right.transform.position = new Vector3(60, 0, 0);

        // The MainCamera tag makes this Camera.main, which EasyTouch also uses because its own
        // camera is not set.
        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cameraObject.transform.position = new Vector3(0, 0, -10);
        _camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<EasyTouch>();
        cameraObject.AddComponent<tk2dUIManager>();
        cameraObject.AddComponent<Ortho2dCamera>().Set("_playerBody", _truck).Set("_playerBodyCollider", _truck)
            .Set("_bounds", new CameraBounds { Left = left, Right = right });
    }
}
