/*
 * Drives fire-level game components through the engine frame by frame and checks what they visibly
 * do: particle emission rates, active flags, played clips, messages sent through SceneMessenger
 * and events raised. Each test builds its scene inside Engine.Build, moves time forward with
 * Engine.Step or Engine.Run, and feeds in pointer input or messages before it asserts.
 * EngineTest's helpers turn world points into screen presses, and its constructor resets the
 * engine and the SceneMessenger singleton, so one test's subscriptions do not reach the next. Clip
 * and Fireman build the audio clips and the draggable fireman that several tests share.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FireTests : EngineTest
{
    /// <summary>
    /// Makes a one-channel clip at 44100 Hz that lasts the given seconds, so 1 s gives 44100
    /// samples and 0.1 s gives 4410; the tests tell clips apart by identity in AudioSource.Played.
    /// </summary>
    static AudioClip Clip(string name, float seconds = 1) => AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false, false);

    [Fact]
    public void WaterOnTheFireFadesItThenItsSmoke()
    {
        // Declared outside the Build lambda so the objects made inside it are still reachable by
        // the assertions afterwards.
        ParticleSystem water = null, fire = null, smoke = null;
        GameObject fireCollider = null;
        Extintion extintion = null;
        Engine.Build(() =>
        {
            water = Obj("Nozzle", default, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            water.transform.rotation = Quaternion.Euler(0, 90, 0); // spraying along +x
            water.startSpeed = 10;
            fireCollider = Obj("FireZone", new Vector3(3, 0, 0), typeof(BoxCollider));
            fire = Obj("Fire", new Vector3(3, 0, 0), typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            fire.emissionRate = 5;
            smoke = Obj("Smoke", new Vector3(3, 1, 0), typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            smoke.emissionRate = 3;
            extintion = water.gameObject.AddComponent<Extintion>();
            var other = new Extintion.FireSmokePair // earlier in the list and never sprayed
            {
                Fire = Obj("Fire2", new Vector3(3, 5, 0), typeof(ParticleSystem)).GetComponent<ParticleSystem>(),
                Smoke = Obj("Smoke2", new Vector3(3, 6, 0), typeof(ParticleSystem)).GetComponent<ParticleSystem>(),
                FireCollider = Obj("FireZone2", new Vector3(3, 5, 0), typeof(BoxCollider)),
            };
            extintion.FireSmokePairs = new[] { other, new Extintion.FireSmokePair { Fire = fire, Smoke = smoke, FireCollider = fireCollider, ExtintionTime = 1, SmokeFadeoutTime = 1 } };
            // The nozzle starts inactive, and the activator made next has it as its actor, so no
            // water sprays until waterOn is sent.
            water.gameObject.SetActive(false);
            Obj("Hose").AddComponent<SendMessageActivator>().Set("_message", "waterOn").Set("_actor", water.gameObject);
        });
        // Records the extinction events in order, so the test can check the paused pass (start,
        // stop) and the completed pass (start, finish) as sequences.
        var events = new List<string>();
        extintion.OnExtintionStart += f => events.Add("start");
        extintion.OnExtintionStop += f => events.Add("stop");
        extintion.OnExtintionFinish += f => events.Add("finish");
        bool finished = false;
        // Set only when the message's sender is a FireSmokePair, so a finish sent by any other
        // sender type leaves it false.
        SceneMessenger.Instance.Subscribe("ExtintionFinish", m => finished = m.Sender is Extintion.FireSmokePair);

        // Advances one frame before any message is sent.
        Engine.Step();
        SceneMessenger.Instance.Send("waterOn"); // it plays on awake
        Engine.Run(0.5f);
        // Half of the pair's 1 s ExtintionTime has passed, so the fire is expected at about half
        // its starting rate of 5, anywhere between 2 and 3.
        Assert.InRange(fire.emissionRate, 2f, 3f);
        // Stopping the spray part way raises the stop event, and 0.7 s later no finish has come
        // because the fire was never fully out.
        water.Stop();
        Engine.Run(0.7f);
        Assert.Equal(new[] { "start", "stop" }, events);
        // The rate is read after the pause and again 0.2 s later; a larger second value shows the
        // fire recovers while no water reaches it.
        var low = fire.emissionRate;
        Engine.Run(0.2f);
        Assert.True(fire.emissionRate > low, "the fire grows back");

        // Spraying resumes for 1.5 s, longer than the whole 1 s ExtintionTime, so the fire goes
        // out even from its regrown rate.
        water.Play();
        Engine.Run(1.5f);
        // Once the fire is out, the fire zone object is switched off, the finish message carries
        // the pair, and a second start followed by finish is added to the events.
        Assert.False(fireCollider.activeSelf);
        Assert.True(finished);
        Assert.Equal(new[] { "start", "stop", "start", "finish" }, events.Take(4));
        // The smoke's 1 s SmokeFadeoutTime only starts after the fire is out, so at this point its
        // rate is below 3 but it is not gone yet.
        Assert.True(smoke.emissionRate < 3, "the smoke fades after the fire");
        Engine.Run(1.2f);
        // After another 1.2 s, past the 1 s fade, the smoke object is inactive and the fire's rate
        // has not grown back.
        Assert.False(smoke.gameObject.activeSelf);
        Assert.True(fire.emissionRate <= 0, "a fire put out stays out");
    }

    /// <summary>
    /// Builds a camera, a fireman with an arm holder, a drag collider and an arm control collider
    /// as children, and a separate Seat to drop him on; it steps one frame and returns the seat
    /// along with the controller.
    /// </summary>
    GameObject Fireman(out FiremanController fireman)
    {
        FiremanController made = null;
        GameObject seat = null;
        Engine.Build(() =>
        {
            MainCamera();
            var man = Obj("Fireman", new Vector3(-3, 0, 0));
            Obj("ArmHolder", new Vector3(-3, 0.5f, 0)).transform.parent = man.transform;
            var drag = Obj("DragCollider", new Vector3(-3, 0, 0), typeof(BoxCollider));
            drag.transform.parent = man.transform;
            var control = Obj("ArmControlCollider", new Vector3(-3, 1, 0), typeof(BoxCollider));
            control.transform.parent = man.transform;
            made = man.AddComponent<FiremanController>();
            seat = Obj("Seat", new Vector3(2, 1, 0));
        });
        fireman = made;
        Engine.Step();
        return seat;
    }

    [Fact]
    public void TheFiremanIsDraggedToHisPlaceThenControlsTheHose()
    {
        var seat = Fireman(out var fireman);
        var sent = new List<string>();
        foreach (var name in new[] { "firemanDropped", "quenchingStart", "quenchingStop" })
        {
            var n = name;
            // Each handler adds the name it was subscribed under, so the list shows which of the
            // three messages arrived and in what order.
            SceneMessenger.Instance.Subscribe(n, m => sent.Add(n));
        }
        // The seat goes with the message, and the drop checks below show that the fireman ends up
        // parented to it.
        SceneMessenger.Instance.Send("firemanSwitchToDrag", null, seat);
        Assert.Equal(FiremanController.FiremanMode.dragging, fireman.Mode);
        // A press on his drag collider and a drag from x = -3 to x = 1 carry him with the pointer,
        // to two decimals.
        Press(new Vector3(-3, 0, 0));
        DragTo(new Vector3(1, 1, 0));
        Assert.Equal(1f, fireman.transform.position.x, 2);
        // On release he snaps to the seat's position rather than staying where he was let go, and
        // firemanDropped is sent exactly once.
        Release();
        Assert.Same(seat.transform, fireman.transform.parent);
        Assert.Equal(seat.transform.position, fireman.transform.position);
        Assert.Equal(new[] { "firemanDropped" }, sent);

        // Control mode swaps which collider is active: the arm control collider is on and the drag
        // collider is off.
        SceneMessenger.Instance.Send("firemanSwitchToControl");
        var control = fireman.transform.Find("ArmControlCollider");
        Assert.True(control.gameObject.activeSelf);
        Assert.False(fireman.transform.Find("DragCollider").gameObject.activeSelf);
        // Dragging the control point up and right by (2, 2) turns the arm, and any z angle from 10
        // to 70 degrees is accepted.
        Press(control.position);
        DragTo(control.position + new Vector3(2, 2, 0), 3);
        var arm = fireman.transform.Find("ArmHolder");
        Assert.InRange(arm.eulerAngles.z, 10f, 70f);
        Release();
        // Pressing and releasing the arm adds quenchingStart and then quenchingStop after the
        // earlier drop.
        Assert.Equal(new[] { "firemanDropped", "quenchingStart", "quenchingStop" }, sent);

        // Passive mode hides the arm control; firemanWaitHose then sets waitingForGadjet, and
        // dropHose returns him to doingNothing.
        SceneMessenger.Instance.Send("firemanSwitchToPassive");
        Assert.False(control.gameObject.activeSelf);
        SceneMessenger.Instance.Send("firemanWaitHose");
        Assert.Equal(FiremanController.FiremanMode.waitingForGadjet, fireman.Mode);
        SceneMessenger.Instance.Send("dropHose");
        Assert.Equal(FiremanController.FiremanMode.doingNothing, fireman.Mode);
    }

    [Fact]
    public void TheHoseIsBuiltOfJointedBonesAndCurlsRoundItsCoil()
    {
        HosePipe hose = null;
        Engine.Build(() =>
        {
            MainCamera();
            var go = Obj("Hose", default, typeof(SkinnedMeshRenderer));
            // The texture's 77 px height feeds the bone collider size that is checked below.
            go.renderer.sharedMaterial = new Material(Shader.Find("Diffuse")) { mainTexture = new Texture2D(64, 77) };
            var coil = Obj("Coil", default, typeof(CapsuleCollider)).GetComponent<CapsuleCollider>();
            // With _spinAtStart off, the bones stay unturned until Spin is called directly.
            hose = go.AddComponent<HosePipe>().Set("_coil", coil).Set("_spinAtStart", false);
        });
        // Called directly so that the bones and the mesh the assertions read exist.
        hose.Rebuild();
        var renderer = hose.GetComponent<SkinnedMeshRenderer>();
        // Twelve bones drive 100 vertices, and each vertex's four weights must sum to 1 to four
        // decimals.
        Assert.Equal(12, renderer.bones.Length);
        Assert.Equal(100, renderer.sharedMesh.vertexCount);
        Assert.All(renderer.sharedMesh.boneWeights, w => Assert.Equal(1f, w.weight0 + w.weight1 + w.weight2 + w.weight3, 4));
        Assert.Equal(98 * 3, renderer.sharedMesh.triangles.Length); // a strip of 98 triangles
        // Bone 0 has no hinge, while bone 5 is hinged to bone 4's rigidbody with an upper limit of
        // 35 degrees.
        Assert.Null(renderer.bones[0].GetComponent<HingeJoint>());
        var joint = renderer.bones[5].GetComponent<HingeJoint>();
        Assert.Same(renderer.bones[4].rigidbody, joint.connectedBody);
        Assert.Equal(35f, joint.limits.max);
        Assert.Equal(1f, renderer.bones[5].GetComponent<BoxCollider>().size.y, 2); // the texture's 77 px of 768 over 10 units
        // Bone 5 sits 5.5 bone lengths along x, where one bone length is 5/12, so the expected
        // value is 5 / 12 * 5.5 ≈ 2.292.
        Assert.Equal(5f / 12 * 5.5f, renderer.bones[5].localPosition.x, 3);

        // After Spin, bone 0 turns by a positive step and bone 2 by three times that step, to two
        // decimals.
        hose.Spin();
        float step = renderer.bones[0].localEulerAngles.z;
        Assert.True(step > 0);
        Assert.Equal(3 * step, renderer.bones[2].localEulerAngles.z, 2);
        // Straight, the last bone would lie 5 * 11.5 / 12 ≈ 4.79 from its parent's origin; curled
        // round the coil, it must lie closer.
        Assert.True(renderer.bones[11].localPosition.magnitude < 5f * 11.5f / 12, "the bones curl round");
    }

    [Fact]
    public void ABurningSpriteDarkensThenSmokesHidesAndFreesTheRack()
    {
        tk2dSprite burning = null;
        ParticleSystem smoke = null;
        GameObject rack = null, shelf = null;
        Engine.Build(() =>
        {
            burning = Obj("Curtain", default, typeof(tk2dSprite)).GetComponent<tk2dSprite>();
            smoke = Obj("Smoke", default, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            smoke.playOnAwake = false; // a burst only
            rack = Obj("Rack", new Vector3(1, 0, 0));
            rack.transform.parent = Obj("Wall").transform;
            shelf = Obj("Shelf", default, typeof(Rigidbody));
            // The shelf is held kinematic until the fire frees the rack.
            shelf.rigidbody.isKinematic = true;
            shelf.transform.parent = rack.transform;
            // _burningTime of 5 s sets the pace for the checks below: darkening first, then smoke
            // and hiding, then the release of the rack.
            Obj("Fire").AddComponent<Combustion>().Set("_burningObject", burning).Set("_smoke", smoke).Set("_rackParent", rack).Set("_burningTime", 5f);
        });
        Engine.Run(2.5f);
        Assert.InRange(burning.color.r, 0.2f, 0.9f); // still burning halfway through its 5 s
        Assert.True(burning.renderer.enabled);
        // At 6 s, past the 5 s burn, a burst of 50 smoke particles has been emitted and the sprite
        // is hidden, but the shelf is still kinematic.
        Engine.Run(3.5f);
        Assert.Equal(50, smoke.Emitted);
        Assert.False(burning.renderer.enabled);
        Assert.True(shelf.rigidbody.isKinematic);
        // The rack is released 2 s later: its shelf is no longer kinematic, and the rack is
        // unparented from the wall.
        Engine.Run(2f);
        Assert.False(shelf.rigidbody.isKinematic);
        Assert.Null(rack.transform.parent);
    }

    [Fact]
    public void AFallingBlockSoundsByWhatItHits()
    {
        GameObject block = null, floor = null, shelf = null;
        AudioClip falling = Clip("falling"), wooden = Clip("wooden");
        Engine.Build(() =>
        {
            floor = Obj("Floor", new Vector3(0, -3, 0), typeof(BoxCollider));
            shelf = Obj("Shelf", new Vector3(3, 0, 0), typeof(BoxCollider));
            Obj("Wall", new Vector3(-3, 0, 0), typeof(BoxCollider));
            block = Obj("Block", new Vector3(0, 0, 0), typeof(Rigidbody), typeof(BoxCollider), typeof(FireBlockSoundController));
            // Only the shelf is listed as a collision object and the floor is set apart; the wall
            // is in neither list, which the first throw checks.
            block.GetComponent<FireBlockSoundController>().Set("_floor", floor.collider).Set("_collisionObjects", new[] { shelf.collider })
                .Set("_fallingSound", falling).Set("_woodenCollision", wooden);
        });
        var audio = block.GetComponent<AudioSource>();
        // Thrown left into the wall, the block plays nothing, because the wall is neither the
        // floor nor a listed object.
        block.rigidbody.velocity = new Vector3(-10, 0, 0);
        Engine.Run(0.4f);
        Assert.Empty(audio.Played);
        // Thrown right at 20 units/s, the block reaches the shelf 3 units away, and only the
        // wooden clip plays.
        block.rigidbody.velocity = new Vector3(20, 0, 0);
        Engine.Run(0.4f);
        Assert.Equal(new[] { wooden }, audio.Played);
        // Put back at the origin and dropped onto the floor, the block adds the falling clip after
        // the wooden one.
        block.transform.position = Vector3.zero;
        block.rigidbody.velocity = new Vector3(0, -10, 0);
        Engine.Run(0.4f);
        Assert.Equal(new[] { wooden, falling }, audio.Played);
    }

    [Fact]
    public void ATapOnTheStandMovesThePumpWithItsSound()
    {
        GameObject pump = null, toucher = null, other = null;
        Engine.Build(() =>
        {
            MainCamera();
            var stand = Obj("Stand", default, typeof(AudioSource));
            stand.audio.clip = Clip("pump");
            stand.audio.loop = true;
            pump = Obj("Pump");
            pump.transform.parent = stand.transform;
            // This starting height is what the tap on Down must bring the pump back to.
            pump.transform.localPosition = new Vector3(0, -0.095f, 0);
            toucher = Obj("Up", new Vector3(-2, 0, 0), typeof(BoxCollider));
            other = Obj("Down", new Vector3(2, 0, 0), typeof(BoxCollider));
            // The stand owns the looping AudioSource, and Up and Down are its two touch targets.
            stand.AddComponent<StandController>().Set("_pomp", pump).Set("_toucher", toucher).Set("_toucher2", other);
        });
        var audio = pump.transform.parent.audio;
        Engine.Step();
        // A tap on Up starts the stand's sound at once.
        Tap(toucher.transform.position);
        Assert.True(audio.isPlaying);
        // The pump slides down, passing -0.2 after 0.3 s and settling near -0.42 (to one decimal)
        // by 0.8 s, by which time the sound has stopped.
        Engine.Run(0.3f);
        Assert.True(pump.transform.localPosition.y < -0.2f);
        Engine.Run(0.5f);
        Assert.Equal(-0.42f, pump.transform.localPosition.y, 1);
        Assert.False(audio.isPlaying);
        // A tap on Down brings the pump back to its starting -0.095 within a second.
        Tap(other.transform.position);
        Engine.Run(1f);
        Assert.Equal(-0.095f, pump.transform.localPosition.y, 1);
    }

    [Fact]
    public void StarsFollowTheScoreAndTheFinishShowsThePopup()
    {
        ScoreController score = null;
        GameObject back = null;
        AudioClip win = Clip("win", 0.1f), lose = Clip("lose", 0.1f), fanfare = Clip("fanfare");
        var starPrefab = Engine.Asset(() =>
        {
            var star = Obj("Star");
            var animated = Obj("AnimatedStar", default, typeof(tk2dSprite), typeof(Animation), typeof(tk2dSpriteAnimator));
            animated.transform.parent = star.transform;
            // StarPop gets a length of 0.2 s.
            animated.animation.AddClip(new AnimationClip { length = 0.2f }, "StarPop");
            var library = Obj("StarClips").AddComponent<tk2dSpriteAnimation>();
            library.transform.parent = star.transform;
            // Each clip has two frames at 10 fps and plays once, so a fade lasts 0.2 s.
            library.clips = new[]
            {
                new tk2dSpriteAnimationClip { name = "StarFadeIn", frames = new[] { 0, 1 }, fps = 10, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once },
                new tk2dSpriteAnimationClip { name = "StarFadeOut", frames = new[] { 1, 0 }, fps = 10, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once },
            };
            animated.GetComponent<tk2dSpriteAnimator>().Library = library;
            return star;
        });
        var popup = Engine.Asset(() => Obj("Popup"));
        var ending = Engine.Asset(() => Obj("Ending", default, typeof(ParticleSystem)));
        Engine.Build(() =>
        {
            MainCamera();
            back = Obj("Back");
            // There are two stars in all, and centre alignment sets the star positions checked
            // below.
            score = Obj("Score").AddComponent<ScoreController>().Set("_overallStars", 2).Set("_starPrefab", starPrefab)
                .Set("_popupPrefab", popup).Set("_starsEndingPrefab", ending).Set("_starWinSound", win).Set("_starLoseSound", lose)
                .Set("_fanFar", fanfare).Set("_backButton", back).Set("_centerAlign", true);
        });
        var finished = false;
        SceneMessenger.Instance.Subscribe(ScoreController.FINISH_SCENE_MESSAGE, m => finished = true);
        Engine.Step();
        score.enabled = false;
        score.enabled = true; // switched off and on, it still counts
        // Stars are found at the root as Star0, Star1 and so on, each with an AnimatedStar child.
        var star0 = GameObject.Find("Star0/AnimatedStar").GetComponent<tk2dSpriteAnimator>();
        float middle = (GameObject.Find("Star0").transform.position.x + GameObject.Find("Star1").transform.position.x) / 2;
        Assert.Equal(-0.057f, middle, 3); // centred on screen, less the offset from the bounds
        // An increment makes the first star fade in by the next frame.
        SceneMessenger.Instance.Send("IncrementScore");
        Engine.Step();
        Assert.True(star0.IsPlaying("StarFadeIn"));
        Engine.Run(0.5f);
        // A decrement fades the same star out, and Score's StarSoundSource child has played the
        // win clip and then the lose clip.
        SceneMessenger.Instance.Send("DecrementScore");
        Engine.Step();
        Assert.True(star0.IsPlaying("StarFadeOut"));
        var sounds = GameObject.Find("Score/StarSoundSource").audio;
        Assert.Equal(new[] { win, lose }, sounds.Played);
        Engine.Run(0.5f);
        // Two increments sent in the same frame both count, so after 1 s StarsToShow equals the
        // overall two.
        SceneMessenger.Instance.Send("IncrementScore");
        SceneMessenger.Instance.Send("IncrementScore");
        Engine.Run(1f);
        Assert.Equal(2, score.StarsToShow);

        // FinishAchieved sends the finish message at once, hides the back button, shows the popup
        // under the camera, removes the stars, plays the fanfare last and starts the ending
        // particles under Score.
        SceneMessenger.Instance.Send("FinishAchieved");
        Assert.True(finished);
        Assert.False(back.activeSelf);
        Assert.True(Camera.main.transform.Find("Popup(Clone)").gameObject.activeSelf);
        Assert.Null(GameObject.Find("Star0"));
        Assert.Same(fanfare, sounds.Played.Last());
        Assert.True(GameObject.Find("Score/Ending(Clone)").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void GameTrigerReportsEnterStayAndExit()
    {
        GameObject zone = null, ball = null;
        Engine.Build(() =>
        {
            zone = Obj("Goal", default, typeof(BoxCollider), typeof(GameTriger));
            ball = Obj("Ball", new Vector3(-3, 0, 0), typeof(Rigidbody), typeof(BoxCollider));
        });
        var seen = new List<string>();
        // The flag tells entry from exit, and the expected strings show that g is the entering
        // object and t the trigger.
        GameTriger.OnCollision += (g, t, enter) => seen.Add(g.name + (enter ? " in " : " out of ") + t.name);
        int stays = 0;
        // Stay events are only counted.
        GameTriger.OnCollisionStay += (g, t, enter) => stays++;
        // At 10 units/s, the ball starting 3 units to the left crosses the goal within 0.6 s,
        // giving one entry, one exit and some stays between them.
        ball.rigidbody.velocity = new Vector3(10, 0, 0);
        Engine.Run(0.6f);
        Assert.Equal(new[] { "Ball in Goal", "Ball out of Goal" }, seen);
        Assert.True(stays > 0);
    }

    [Fact]
    public void TheDogReactsToItsBoneAndTouchedObjectsAnimateWithSound()
    {
        GameObject dog = null, bone = null, camera = null;
        AudioClip flash = Clip("flash");
        Engine.Build(() =>
        {
            MainCamera();
            dog = Obj("Dog", new Vector3(5, 5, 0), typeof(Animator));
            bone = Obj("Bone", new Vector3(-3, -3, 0), typeof(Rigidbody), typeof(BoxCollider));
            var stick = Obj("Stick", new Vector3(-3, -3, 0), typeof(Rigidbody), typeof(BoxCollider));
            var pool = Obj("Pool", new Vector3(0, -3, 0), typeof(BoxCollider));
            // The pool is a trigger, and BoneAction is given the bone's collider to watch for.
            pool.collider.isTrigger = true;
            pool.AddComponent<BoneAction>().Set("_dog", dog).Set("_bone", bone.collider);
            // The stick crosses the pool first; it is not the bone, so the dog receives no
            // trigger.
            stick.rigidbody.velocity = new Vector3(10, 0, 0);
            camera = Obj("PhotoCamera", new Vector3(2, 1, 0), typeof(BoxCollider), typeof(Animation), typeof(AudioSource));
            camera.animation.AddClip(new AnimationClip { length = 0.5f }, "CameraFlash");
            // The Loop wrap mode applies while the object is pressed; after release the mode is
            // Once, as checked below.
            camera.AddComponent<AnimationController>().Set("_sound", flash).Set("_wapMode", WrapMode.Loop);
            Obj("Lamp").AddComponent<AnimationController>(); // silent: no AudioSource
        });
        Engine.Run(0.4f);
        Assert.Empty(dog.GetComponent<Animator>().Triggers);
        // Then the bone crosses, and the dog gets exactly one BoneInPool trigger.
        bone.rigidbody.velocity = new Vector3(10, 0, 0);
        Engine.Run(0.4f);
        Assert.Equal(new[] { "BoneInPool" }, dog.GetComponent<Animator>().Triggers);

        // Pressing the camera plays CameraFlash on a loop together with its sound.
        Press(camera.transform.position);
        Assert.True(camera.animation.IsPlaying("CameraFlash"));
        Assert.Equal(WrapMode.Loop, camera.animation.wrapMode);
        Assert.True(camera.audio.isPlaying);
        // Release stops the sound and sets the wrap mode back to Once; the final check shows that
        // nothing in the run logged an exception, the silent Lamp included.
        Release();
        Assert.False(camera.audio.isPlaying);
        Assert.Equal(WrapMode.Once, camera.animation.wrapMode);
        Assert.False(Logged("Exception", ""));
    }
}
