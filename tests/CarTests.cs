/*
 * Exercises the truck's CarEngine and the parts mounted on the truck. Each test builds a small
 * scene, drives it with simulated presses, drags, taps, buttons and SceneMessenger messages, and
 * then checks sounds, tags, drag, velocity and events. The Truck helper builds the shared body,
 * key and starter and stores them in fields that the tests read afterwards, so it has to run
 * before any of those fields are used. The engine is started either by holding the body or through
 * StartByKeys, and stopped by tapping the key. Most later checks depend on the engine being in one
 * of those states.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CarTests : EngineTest
{
    /// <summary>
    /// Filled in by Truck and null until it has run in the current test.
    /// </summary>
    GameObject _truck, _key, _starter;
    CarEngine _engine;
    Rigidbody _body;
    /// <summary>
    /// Short clips shared by the truck. The assertions compare CarAudio.Played against these exact
    /// instances, so each sound has to be a distinct object.
    /// </summary>
    readonly AudioClip _starterSound = Clip("starter"), _startSound = Clip("start"), _workSound = Clip("work"),
        _stopSound = Clip("stop"), _starterStopSound = Clip("starter stop");

    /// <summary>
    /// Builds a silent mono clip at 44100 Hz. The default 0.5 s gives 22050 samples, and
    /// Clip("horn", 5) gives 220500, which is long enough to still be playing while the horn is
    /// held.
    /// </summary>
    static AudioClip Clip(string name, float seconds = 0.5f) { var c = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false, false); return c; }

    /// <summary>
    /// Creates a named child of parent at a local offset, with a box collider of the given size, to
    /// give the test a touchable target on the truck.
    /// </summary>
    static GameObject Part(string name, Transform parent, Vector3 local, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = local;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>A truck body (tag Player) with its CarEngine, a key (the drowner), a starter, and the main camera.</summary>
    void Truck(System.Action<GameObject> more = null)
    {
        // Everything is created inside Engine.Build, so the optional more callback can add parts
        // or override CarEngine fields before the build completes.
        Engine.Build(() =>
        {
            MainCamera();
            _truck = Obj("Truck", Vector3.zero, typeof(Rigidbody), typeof(BoxCollider));
            _truck.tag = "Player";
            // A 3 × 1 × 1 box spans x −1.5 to 1.5. Presses at x = −1 therefore land on the body
            // and not on the key, which spans x 0.35 to 0.65.
            _truck.GetComponent<BoxCollider>().size = new Vector3(3, 1, 1);
            _body = _truck.rigidbody;
            _body.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ; // it rests on the ground
            _starter = new GameObject("Starter");
            _starter.transform.parent = _truck.transform;
            _key = Part("Key", _truck.transform, new Vector3(0.5f, 0.3f, -1), new Vector3(0.3f, 0.3f, 0.5f));
            // _startTime of 1 s is the hold needed to crank the engine. StartByKeys holds for 1.2
            // s and the first test releases after 1.3 s, while a 0.5 s hold falls short.
            _engine = _truck.AddComponent<CarEngine>().Set("_carBody", new[] { _truck }).Set("_drowner", _key)
                .Set("_engineStarter", _starter).Set("_untouchableObjects", new GameObject[0]).Set("_startTime", 1f)
                .Set("_starterSound", _starterSound).Set("_engineStartSound", _startSound).Set("_engineWorkSound", _workSound)
                .Set("_engineStopSound", _stopSound).Set("_starterStopSound", _starterStopSound);
            // Runs last so that a test can replace fields set above, such as _untouchableObjects,
            // or attach more components to the truck.
            more?.Invoke(_truck);
        });
        // Lets the built scene run one step before the test simulates any input.
        Engine.Step();
    }

    /// <summary>
    /// The truck is built without an AudioSource, so this reads one added at run time. Played lists
    /// each clip started on it, in order.
    /// </summary>
    AudioSource CarAudio => _truck.GetComponent<AudioSource>();

    /// <summary>
    /// Cranks the engine by holding the Right button for 1.2 s, 0.2 s past the 1 s _startTime. It
    /// then releases the button and steps once so the release is seen.
    /// </summary>
    void StartByKeys()
    {
        Engine.Button("Right", true);
        Engine.Run(1.2f);
        Engine.Button("Right", false);
        Engine.Step();
    }

    [Fact]
    public void HoldingTheBodyStartsTheEngineAndATapOnTheKeyStopsIt()
    {
        // The ladder is listed as untouchable through the more callback, replacing the empty array
        // set in Truck.
        GameObject ladder = null;
        Truck(t =>
        {
            ladder = new GameObject("Ladder") { tag = "Ladder" };
            t.GetComponent<CarEngine>().Set("_untouchableObjects", new[] { ladder });
        });
        // While the engine is off, untouchable objects carry the tag Untouchable. The tag returns
        // to Ladder once the engine runs and goes back after the stop.
        Assert.Equal("Untouchable", ladder.tag);
        int started = 0, stopped = 0;
        // Static events, counted for the rest of this test.
        CarEngine.OnEngineStart += () => started++;
        CarEngine.OnEngineStop += () => stopped++;
        bool message = false;
        // The onEngineStart message must come from this truck's own engine instance.
        SceneMessenger.Instance.Subscribe("onEngineStart", m => message = m.Sender == (object)_engine);
        var y0 = _truck.transform.position.y;
        float maxShake = 0;

        // x = −1 is on the body, away from the key.
        Press(new Vector3(-1, 0, 0));
        // Fifty steps of 0.02 s cover 1.0 s of holding. The largest vertical speed seen is the
        // starter's shake.
        for (int i = 0; i < 50; i++) { Engine.Step(); maxShake = Mathf.Max(maxShake, Mathf.Abs(_body.velocity.y)); }
        Assert.Equal(new[] { _starterSound }, CarAudio.Played);
        Assert.True(maxShake > 0, "the starter shakes the car");
        // At exactly the 1 s _startTime the engine has not yet started. The further 0.3 s below
        // completes the crank.
        Assert.Equal(0, started);
        Engine.Run(0.3f);
        Release();

        Assert.Equal(1, started);
        Assert.True(message);
        // A running engine hides the starter, and stopping it shows the starter again.
        Assert.False(_starter.activeSelf);
        Assert.Equal("Ladder", ladder.tag);
        // A full start plays the starter, start and work sounds, in that order.
        Assert.Equal(new[] { _starterSound, _startSound, _workSound }, CarAudio.Played);

        // A tap on the body while the engine runs does not stop it; the tap on the key does.
        Tap(_truck.transform.position + new Vector3(-1, 0, 0));
        Assert.Equal(0, stopped);
        Tap(_key.transform.position);
        Assert.Equal(1, stopped);
        Assert.True(_starter.activeSelf);
        Assert.Equal("Untouchable", ladder.tag);
        Assert.Same(_stopSound, CarAudio.Played.Last());
    }

    [Fact]
    public void TheStarterShakesA2DCarWithTheStartingForce()
    {
        GameObject car = null;
        // A 2D variant built without Truck, using Rigidbody2D and BoxCollider2D with _2D set.
        Engine.Build(() =>
        {
            MainCamera();
            car = Obj("Car2D", Vector3.zero, typeof(Rigidbody2D), typeof(BoxCollider2D));
            car.tag = "Player";
            car.GetComponent<BoxCollider2D>().size = new Vector2(3, 1);
            car.AddComponent<CarEngine>().Set("_2D", true).Set("_carBody", new[] { car }).Set("_drowner", new GameObject("Key"))
                .Set("_engineStarter", new GameObject("Starter")).Set("_untouchableObjects", new GameObject[0])
                .Set("_starterSound", _starterSound).Set("_starterStopSound", _starterStopSound).Set("_noDragCollectionMoving", true)
                .Set("_engineStartSound", _startSound).Set("_engineWorkSound", _workSound);
        });
        Engine.Step();
        Press(car.transform.position);
        Engine.Run(0.16f);
        // The first push of the starting shake: 400 N on 1 kg for one 0.02 s step.
        Assert.Equal(8f, car.rigidbody2D.velocity.y, 3);
        // A further 2 s keeps the press going so the engine starts. The velocity is then cleared
        // so that the drag alone accounts for the later motion.
        Engine.Run(2f);
        Release();
        car.rigidbody2D.velocity = Vector2.zero;
        Press(car.transform.position);
        DragTo(car.transform.position + new Vector3(1, 0, 0), 10);
        Assert.True(car.rigidbody2D.velocity.x > 0.05f, "a drag pushes the running 2D car");
        Release();
        // No exception may have been logged during the whole 2D run.
        Assert.False(Logged("Exception", ""));
    }

    [Fact]
    public void ReleasingEarlyPlaysTheStarterStopAndKeysCrankToo()
    {
        Truck();
        // A 0.5 s hold is half the 1 s _startTime, so the crank is cut short. The starter stop
        // sound follows the starter sound, and the starter stays visible.
        Press(new Vector3(-1, 0, 0));
        Engine.Run(0.5f);
        Release();
        Assert.Equal(new[] { _starterSound, _starterStopSound }, CarAudio.Played);
        Assert.True(_starter.activeSelf);

        // The keys then start the same engine from that interrupted state.
        StartByKeys();
        Assert.False(_starter.activeSelf);
        Assert.Equal(_workSound, CarAudio.Played.Last());
    }

    [Fact]
    public void BrakeDoorsPitchAndSpeedRules()
    {
        // A drag of 0.5, set before the build completes, is the value that unBrakeCar must later
        // restore.
        Truck(t => t.rigidbody.drag = 0.5f);
        SceneMessenger.Instance.Send("brakeCar");
        // brakeCar raises the drag to 100 at once, even with the engine off.
        Assert.Equal(100f, _body.drag);
        SceneMessenger.Instance.Send("unBrakeCar");
        Assert.Equal(100f, _body.drag); // the engine is off: the brake stays
        StartByKeys();
        SceneMessenger.Instance.Send("unBrakeCar");
        // With the engine running, unBrakeCar puts the earlier 0.5 back.
        Assert.Equal(0.5f, _body.drag);

        // With _affectsEngine set, this door's messages change the engine volume: it rises by 0.3
        // while the door is open and returns to the starting volume when it closes.
        var door = Obj("Door").AddComponent<DoorController>().Set("_affectsEngine", true);
        float volume = CarAudio.volume;
        SceneMessenger.Instance.Send("DoorNowOpen", door);
        Assert.Equal(volume + 0.3f, CarAudio.volume, 3);
        SceneMessenger.Instance.Send("DoorNowClose", door);
        Assert.Equal(volume, CarAudio.volume, 3);

        _body.velocity = new Vector3(5, 0, 0);
        Engine.Step();
        // Pitch follows speed. At 5 units/s the expected value is 1 + 5/50 = 1.1, checked to one
        // decimal place.
        Assert.Equal(1 + 5f / 50, CarAudio.pitch, 1);
        // WheelPitch raises the pitch above 2 after one step, and DefaultPitch returns it to the
        // speed rule.
        SceneMessenger.Instance.Send("WheelPitch");
        Engine.Step();
        Assert.True(CarAudio.pitch > 2);
        SceneMessenger.Instance.Send("DefaultPitch");

        _body.velocity = new Vector3(30, 0, 0);
        Engine.Run(0.05f);
        // Set to 30 units/s, the car is held to at most 12 units/s, with 0.01 slack, within 0.05
        // s.
        Assert.True(_body.velocity.x <= 12.01f);
    }

    [Fact]
    public void DragFromTheCarPushesItAndAKinematicObjectFreezesIt()
    {
        GameObject block = null;
        // Counters for the engine's private _onForward, _onBack and _onSlow UnityEvents, which are
        // read through Get and cast after the build.
        int forward = 0, back = 0, slow = 0;
        Truck(t =>
        {
            // The block sits on the body at local (−0.5, −0.3, −1). Tagged kinemObj, with
            // _isCarCanBeKinematic set, pressing it freezes the car's x position.
            block = Part("Block", t.transform, new Vector3(-0.5f, -0.3f, -1), new Vector3(0.3f, 0.3f, 0.5f));
            block.tag = "kinemObj";
            t.GetComponent<CarEngine>().Set("_noDragCollectionMoving", true).Set("_isCarCanBeKinematic", true);
        });
        ((UnityEngine.Events.UnityEvent)_engine.Get("_onForward")).AddListener(() => forward++);
        ((UnityEngine.Events.UnityEvent)_engine.Get("_onBack")).AddListener(() => back++);
        ((UnityEngine.Events.UnityEvent)_engine.Get("_onSlow")).AddListener(() => slow++);
        StartByKeys();
        // Starting the engine with the car at rest fires onSlow at least once.
        Assert.True(slow > 0);

        Press(new Vector3(-1, 0, 0));
        // A drag from x = −1 to x = 1 over 30 steps must leave the car moving right at more than 1
        // unit/s and fire onForward.
        DragTo(new Vector3(1, 0, 0), 30);
        Assert.True(_body.velocity.x > 1, "dragging to the right pushes the car right");
        Assert.True(forward > 0);
        Release();

        // Moving left at 3 units/s for two steps fires onBack without any touch.
        _body.velocity = new Vector3(-3, 0, 0);
        Engine.Step(2);
        Assert.True(back > 0);

        Press(block.transform.position);
        // Holding the kinemObj part adds FreezePositionX on top of the Y and Z freezes set in
        // Truck, and releasing it clears that X flag.
        Assert.True((_body.constraints & RigidbodyConstraints.FreezePositionX) != 0);
        Release();
        Assert.True((_body.constraints & RigidbodyConstraints.FreezePositionX) == 0);
    }

    [Fact]
    public void ExhaustSmokesOnlyWhileTheEngineRuns()
    {
        ParticleSystem smoke = null;
        Truck(t =>
        {
            // The exhaust's SmokeController is a child of the truck. Emission is off until the
            // engine runs and off again once the key stops it.
            var exhaust = new GameObject("Exhaust", typeof(ParticleSystem), typeof(SmokeController));
            exhaust.transform.parent = t.transform;
            smoke = exhaust.GetComponent<ParticleSystem>();
        });
        Assert.False(smoke.enableEmission);
        StartByKeys();
        Assert.True(smoke.enableEmission);
        // Emitted counts the particles emitted so far; it must grow over 0.5 s of running.
        int emitted = smoke.Emitted;
        Engine.Run(0.5f);
        Assert.True(smoke.Emitted > emitted); // playing since its object woke
        Tap(_key.transform.position);
        Assert.False(smoke.enableEmission);
    }

    [Fact]
    public void WheelsTurnWithSpeedSitOnTheGroundAndDirtAndTracksFollow()
    {
        GameObject wheel = null, holder = null, trackTemplate = null;
        ParticleSystem dirt = null;
        Renderer tread = null;
        Truck(t =>
        {
            // The ground box is centred at y = −2 with a height of 1, so its top is at y = −1.5.
            // It spans 100 units in x.
            Obj("Ground", new Vector3(0, -2, 0), typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(100, 1, 4);
            holder = new GameObject("WheelHolder");
            holder.transform.parent = t.transform;
            // The holder sits 0.8 below the body's centre, with a 0.4 radius WheelCollider that
            // matches the WheelController's WheelRadius.
            holder.transform.localPosition = new Vector3(1, -0.8f, 0);
            holder.AddComponent<WheelCollider>().radius = 0.4f;
            wheel = new GameObject("Wheel");
            wheel.transform.parent = holder.transform;
            wheel.transform.localPosition = Vector3.zero;
            wheel.AddComponent<WheelController>().WheelRadius = 0.4f;
            var dirtObject = new GameObject("Dirt", typeof(ParticleSystem), typeof(DirtController));
            // DirtController gets the holder and the truck. playOnAwake is off, so isPlaying later
            // shows that something started the dirt at run time.
            dirtObject.GetComponent<DirtController>().Set("_wheel", holder).Set("_car", t);
            dirt = dirtObject.GetComponent<ParticleSystem>();
            dirt.playOnAwake = false;
            var trackObject = new GameObject("Track", typeof(MeshRenderer), typeof(TrackController));
            trackObject.renderer.sharedMaterial = new Material(Shader.Find("Diffuse")) { mainTexture = new Texture2D(4, 4) };
            // The tread material has a texture, so its mainTextureOffset can be read after the
            // wheel turns.
            trackObject.GetComponent<TrackController>().Set("_wheel", holder).Set("_freeCoef", 1f);
            tread = trackObject.renderer;
            trackTemplate = new GameObject("TrackEmitter", typeof(ParticleSystem));
            // The test finds the clones of _track by the name Unity gives them,
            // TrackEmitter(Clone), and expects two of them for the single wheel.
            t.AddComponent<WheelTracks>().Set("_track", trackTemplate).Set("_floor", GameObject.Find("Ground"))
                .Set("_wheels", new System.Collections.Generic.List<GameObject> { holder }).Set("_disableTrackMessage", "tracksOff");
        });
        Engine.Step(2);
        // The ground's top is at y = -1.5, so the wheel centre sits one radius above it.
        Assert.Equal(-1.1f, wheel.transform.position.y, 2);
        var emitters = Object.FindObjectsOfType<ParticleSystem>().Where(p => p.name == "TrackEmitter(Clone)").ToArray();
        Assert.Equal(2, emitters.Length);
        // With the car at rest, no track emitter emits.
        Assert.All(emitters, e => Assert.False(e.enableEmission));

        var still = wheel.transform.localRotation;
        // At 2 units/s to the right for three steps, the wheel turns and the tread scrolls to a
        // negative x offset. The emitters switch on, and the first one stays under the holder
        // within 0.01 in x.
        _body.velocity = new Vector3(2, 0, 0);
        Engine.Step(3);
        Assert.NotEqual(still, wheel.transform.localRotation);
        Assert.True(tread.sharedMaterial.mainTextureOffset.x < 0, "the tread scrolls with rpm");
        Assert.All(emitters, e => Assert.True(e.enableEmission));
        Assert.True(Mathf.Abs(emitters[0].transform.position.x - holder.transform.position.x) < 0.01f);

        // The acceleration message with Data false leaves NoAcceleration false.
        SceneMessenger.Instance.Send("acceleration", new SceneMessage { Data = false });
        Assert.False(wheel.GetComponent<WheelController>().NoAcceleration);
        Engine.Step();
        Assert.True(dirt.isPlaying);
        // Moving right, the dirt faces y = 108°; moving left, it turns to 285°. Each angle is
        // checked to one decimal place.
        Assert.Equal(108f, dirt.transform.localEulerAngles.y, 1);
        _body.velocity = new Vector3(-2, 0, 0);
        Engine.Step();
        Assert.Equal(285f, dirt.transform.localEulerAngles.y, 1);

        // tracksOff is the name set through _disableTrackMessage. After it the emitters stop, even
        // though the car is still moving.
        SceneMessenger.Instance.Send("tracksOff");
        Engine.Step();
        Assert.All(emitters, e => Assert.False(e.enableEmission));

        _body.velocity = Vector3.zero;
        // The kerb is centred at y = −1.5 with a height of 0.4, so its top is at −1.3 and the
        // wheel centre sits at −1.3 + 0.4 = −0.9.
        Obj("Kerb", new Vector3(holder.transform.position.x, -1.5f, 0), typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(1, 0.4f, 4);
        Engine.Step();
        Assert.Equal(-0.9f, wheel.transform.position.y, 2); // on the kerb's top, the nearest ground
    }

    [Fact]
    public void SmoothStopperSlowsTheUntouchedCarUnlessAKeyIsHeld()
    {
        // SmoothStopper brakes the rigidbody given as _player.
        Truck(t => t.AddComponent<SmoothStopper>().Set("_player", t.rigidbody));
        _body.velocity = new Vector3(4, 0, 0);
        // While Left is held, the car keeps more than 3.9 of its 4 units/s after five steps.
        Engine.Button("Left", true);
        Engine.Step(5);
        Assert.True(_body.velocity.x > 3.9f);
        Engine.Button("Left", false);
        Engine.Step(5);
        // Untouched, five steps must bring it below 4 × 0.9³ ≈ 2.92.
        Assert.True(_body.velocity.x < 4 * 0.9f * 0.9f * 0.9f);

        _body.velocity = new Vector3(4, 0, 0);
        // A press on the body stops the braking. Dragging to (4, 4, 0), off the truck, and
        // releasing brings the braking back: below 3.9 × 0.9 ≈ 3.51 after five steps.
        Press(_truck.transform.position);
        Engine.Step(5);
        Assert.True(_body.velocity.x > 3.9f, "a held car is not braked");
        DragTo(new Vector3(4, 4, 0), 3);
        Release(); // lifted off the car
        Engine.Step(5);
        Assert.True(_body.velocity.x < 3.9f * 0.9f, "braking resumes");
    }

    [Fact]
    public void HornPlaysWhileHeld()
    {
        GameObject horn = null;
        Horn component = null;
        Truck(t =>
        {
            horn = Part("Horn", t.transform, new Vector3(1, 0.3f, -1), new Vector3(0.3f, 0.3f, 0.5f));
            // The horn gets a 5 s clip so that its sound is still playing after the 0.5 s hold.
            component = horn.AddComponent<Horn>().Set("_hornColliderGameObject", horn).Set("_hornSound", Clip("horn", 5));
        });
        var messages = new System.Collections.Generic.List<string>();
        // hornStop carries the horn's GameObject as Data. The list records the order of the start
        // and stop messages.
        SceneMessenger.Instance.Subscribe("hornStart", m => messages.Add("start"));
        SceneMessenger.Instance.Subscribe("hornStop", m => messages.Add("stop:" + ((GameObject)m.Data).name));
        GameObject tapped = null;
        // OnHornTap is static and reports the horn object that was pressed.
        Horn.OnHornTap += g => tapped = g;

        Press(horn.transform.position);
        Engine.Run(0.5f);
        Assert.True(horn.GetComponent<AudioSource>().isPlaying);
        Assert.Same(horn, tapped);
        Release();
        Assert.False(horn.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(new[] { "start", "stop:Horn" }, messages);
        // Pressing the horn and sliding off before the release still stops the sound and sends
        // another hornStop.
        Press(horn.transform.position);
        DragTo(new Vector3(4, 4, 0), 3); // slid off the horn before the release
        Release();
        Assert.False(horn.GetComponent<AudioSource>().isPlaying);
        Assert.Equal("stop:Horn", messages.Last());

        // With _notStopWhenThrow set, the release at the end of a tap leaves the horn playing.
        component.Set("_notStopWhenThrow", true);
        Tap(horn.transform.position);
        Assert.True(horn.GetComponent<AudioSource>().isPlaying);

        // The 3D truck is destroyed before a 2D body with a horn child is built.
        Object.DestroyImmediate(_truck);
        GameObject horn2D = null;
        Engine.Build(() =>
        {
            var body = Obj("Car2D", Vector3.zero, typeof(Rigidbody2D), typeof(BoxCollider2D)); // made first, behind the horn
            body.GetComponent<BoxCollider2D>().size = new Vector2(3, 1);
            horn2D = Obj("Horn2D", new Vector3(1, 0.3f, -1), typeof(BoxCollider2D));
            horn2D.transform.parent = body.transform;
            horn2D.AddComponent<Horn>().Set("_hornColliderGameObject", horn2D).Set("_hornSound", Clip("horn", 5));
        });
        // No step runs between this build and the press, yet the 2D horn plays at once.
        Press(horn2D.transform.position);
        Assert.True(horn2D.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void SirenTapTogglesSoundAndLights()
    {
        GameObject siren = null;
        tk2dSpriteAnimator animator = null;
        Truck(t =>
        {
            siren = Part("Siren", t.transform, new Vector3(0, 0.6f, -1), new Vector3(0.5f, 0.3f, 0.5f));
            var collection = new GameObject("Sprites").AddComponent<tk2dSpriteCollectionData>();
            // The sprite names and the LightsOn frames index into this collection. The test only
            // compares the resulting spriteId.
            collection.spriteNames = new[] { "x", "0", "1", "2" };
            siren.AddComponent<tk2dSprite>().Collection = collection;
            var library = new GameObject("Clips").AddComponent<tk2dSpriteAnimation>();
            library.clips = new[] { new tk2dSpriteAnimationClip { name = "LightsOn", frames = new[] { 2, 3 }, fps = 10 } };
            animator = siren.AddComponent<tk2dSpriteAnimator>();
            animator.Library = library;
            siren.AddComponent<SignalController>().Set("_signalColliderGameObject", siren).Set("_signalSpriteAnimator", animator)
                .Set("_signalSound", Clip("siren"));
        });
        var audio = siren.GetComponent<AudioSource>();
        // A tap starts a looping siren sound and the LightsOn animation. A second tap stops both
        // and leaves spriteId 1.
        Tap(siren.transform.position);
        Engine.Run(1f);
        Assert.True(audio.isPlaying && audio.loop);
        Assert.True(animator.IsPlaying("LightsOn"));
        Tap(siren.transform.position);
        Assert.False(audio.isPlaying);
        Assert.False(animator.Playing);
        Assert.Equal(1, animator.Sprite.spriteId);
    }

    [Fact]
    public void FrontLightsToggleByTapTouchOrKey()
    {
        GameObject lights = null;
        FrontLigthController controller = null;
        Truck(t =>
        {
            // The lights sit at local x = 1.2, so a tap 2 units to their left lands on the body at
            // x = −0.8 and must not toggle them.
            lights = Part("Lights", t.transform, new Vector3(1.2f, 0, -1), new Vector3(0.3f, 0.3f, 0.5f));
            var collection = new GameObject("Sprites").AddComponent<tk2dSpriteCollectionData>();
            collection.spriteNames = new[] { "off", "on" };
            var sprite = lights.AddComponent<tk2dSprite>();
            sprite.Collection = collection;
            // _useKeyControl lets the Light button toggle the lights as well.
            controller = lights.AddComponent<FrontLigthController>().Set("_lightsSprite", sprite)
                .Set("_lightsCollider", lights.collider).Set("_useKeyControl", true);
        });
        var sent = new System.Collections.Generic.List<string>();
        SceneMessenger.Instance.Subscribe("LightOn", m => sent.Add("on"));
        SceneMessenger.Instance.Subscribe("LightOff", m => sent.Add("off"));
        var sprite = lights.GetComponent<tk2dSprite>();

        // A tap switches the lights on: spriteId becomes 1 and a LightOn message is sent.
        Tap(lights.transform.position);
        Assert.Equal(1, sprite.spriteId);
        Tap(lights.transform.position + new Vector3(-2, 0, 0));
        Assert.Equal(new[] { "on" }, sent);
        // Pressing and releasing Light over two steps switches the lights off, setting spriteId to
        // 0 and sending LightOff.
        Engine.Button("Light", true); Engine.Step(); Engine.Button("Light", false); Engine.Step();
        Assert.Equal(0, sprite.spriteId);

        // With _touchStart set, the press alone switches the lights on before any release. The
        // release sends nothing more, leaving on, off, on.
        controller.Set("_touchStart", true);
        Press(lights.transform.position);
        Assert.Equal(1, sprite.spriteId);
        Release();
        Assert.Equal(new[] { "on", "off", "on" }, sent);
    }

    [Fact]
    public void DoorOpensAndClosesUnlessSwinging()
    {
        GameObject door = null;
        Animation swing = null;
        DoorController controller = null;
        var open = Clip("open");
        Truck(t =>
        {
            door = Part("Door", t.transform, new Vector3(0.5f, 0, -1), new Vector3(0.5f, 0.5f, 0.5f));
            swing = door.AddComponent<Animation>();
            // Both swing clips last 0.5 s, so each Run(0.6 s) below waits past a swing.
            swing.AddClip(new AnimationClip { length = 0.5f }, "DoorOpen");
            swing.AddClip(new AnimationClip { length = 0.5f }, "DoorClose");
            controller = door.AddComponent<DoorController>().Set("_doorAnimation", swing).Set("_doorCollider", door)
                .Set("_openDoorSound", open).Set("_closeDoorSound", Clip("close"));
        });
        var events = new System.Collections.Generic.List<string>();
        // Each message's Sender is the door, and its state is read through IDoor when the message
        // is handled.
        SceneMessenger.Instance.Subscribe("DoorNowOpen", m => events.Add("open:" + (m.Sender is IDoor d && d.GetDoorState())));
        SceneMessenger.Instance.Subscribe("DoorNowClose", m => events.Add("close:" + ((IDoor)m.Sender).GetDoorState()));

        // A tap opens the door, plays DoorOpen and puts the open clip on the door's AudioSource.
        Tap(door.transform.position);
        Assert.True(controller.GetDoorState());
        Assert.True(swing.IsPlaying("DoorOpen"));
        Assert.Same(open, door.GetComponent<AudioSource>().clip);
        Tap(door.transform.position); // still swinging
        Assert.True(controller.GetDoorState());
        Engine.Run(0.6f);
        SceneMessenger.Instance.Send("OpenDoor"); // already open: nothing
        Tap(door.transform.position);
        Assert.False(controller.GetDoorState());
        Engine.Run(0.6f);
        SceneMessenger.Instance.Send("CloseDoor"); // already closed: nothing
        SceneMessenger.Instance.Send("OpenDoor");
        // OpenDoor and CloseDoor that match the current state send nothing, so exactly three
        // events are recorded.
        Assert.Equal(new[] { "open:True", "close:False", "open:True" }, events);
    }

    [Fact]
    public void ShadowStaysFlatUnderItsParentOnTheFloor()
    {
        GameObject shadow = null;
        Truck(t =>
        {
            Obj("Ground", new Vector3(0, -2, 0));
            shadow = new GameObject("Shadow", typeof(MeshRenderer), typeof(Shadow));
            shadow.renderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
            shadow.GetComponent<Animation>().AddClip(new AnimationClip(), "shadow");
            shadow.transform.parent = t.transform;
            shadow.transform.localPosition = new Vector3(0, 0, 0.2f);
        });
        // Building with the Diffuse shader must log a warning that names it.
        Assert.True(Logged("Warning", "'Diffuse' shader"));
        // The parent moves to x = 3 and tilts 20° about z. After one step the shadow is expected
        // at x = 3 and y = −1.7, with no tilt.
        _truck.transform.position = new Vector3(3, 1, 0);
        _truck.transform.eulerAngles = new Vector3(0, 0, 20);
        Engine.Step();
        Assert.Equal(3f, shadow.transform.position.x, 3);
        Assert.Equal(-1.7f, shadow.transform.position.y, 3);
        Assert.Equal(0f, shadow.transform.eulerAngles.z, 3);
    }
}
