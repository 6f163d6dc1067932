/*
 * Tests touch-driven dragging and attaching. It covers EasyTouchDrag and EasyTouchDrag2D pulling
 * tagged bodies, attractors that pull a released item into a slot and join or parent it,
 * AutoAttracted, AttractingObject moved by a message, a door-gated ActiveKinematicObject, and
 * truck hitches in 3D and 2D. Each test builds its own scene with Engine.Build, drives it through
 * Press, DragTo, Release, Tap and SceneMessenger messages, and then checks joints, kinematic
 * flags, layers, positions and messages. Slot and CarryIntoSlot share the _item, _slot and _base
 * fields and have to be called in that order.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DragAttachTests : EngineTest
{
    [Fact]
    public void OneFingerDragsATaggedBodyThroughAJointedDragger()
    {
        GameObject box = null, heavy = null, pinned = null;
        EasyTouchDrag drag = null;
        Engine.Build(() =>
        {
            MainCamera();
            drag = Obj("Drag").AddComponent<EasyTouchDrag>().Set("_forTag", "Box").Set("_fixUpDrag", 1f);
            box = Obj("Box", new Vector3(-2, 0, 0), typeof(Rigidbody), typeof(BoxCollider));
            box.tag = "Box";
            heavy = Obj("Other", new Vector3(2, 0, 0), typeof(Rigidbody), typeof(BoxCollider));
            // Pinned is also tagged Box, but it carries a DragAxisFixer with its x axis fixed.
            pinned = Obj("Pinned", new Vector3(0, -3, 0), typeof(Rigidbody), typeof(BoxCollider), typeof(DragAxisFixer));
            pinned.tag = "Box";
            pinned.GetComponent<DragAxisFixer>().XAxisFixed = true;
        });
        GameObject started = null, finished = null;
        EasyTouchDrag.OnDragStart += g => started = g;
        EasyTouchDrag.OnDragFinish += g => finished = g;

        // Pressing the tagged box at (−2, 0) starts the drag, and the static OnDragStart reports
        // the box.
        Press(box.transform.position);
        Assert.Same(box, started);
        // Dragging to (0, 3) over 20 steps moves the box to x = 0, but only up to y = 1.
        DragTo(new Vector3(0, 3, 0), 20);
        Engine.Step(5);
        Assert.Equal(0f, box.transform.position.x, 1);
        Assert.Equal(1f, box.transform.position.y, 1); // held within one unit of where the drag began
        // ChangeSpring, with 50 as its payload, sets the dragger joint's xDrive position spring.
        SceneMessenger.Instance.Send("ChangeSpring", null, 50f);
        Assert.Equal(50f, drag.Dragger.GetComponent<ConfigurableJoint>().xDrive.positionSpring);
        Release();
        Assert.Same(box, finished);
        var rest = box.transform.position;
        // After the release, moving the pointer no longer moves the box.
        DragTo(new Vector3(-3, 0, 0));
        Assert.Equal(rest, box.transform.position);

        started = null;
        // Neither an untagged body nor a kinematic tagged one starts a drag.
        Tap(heavy.transform.position);
        box.rigidbody.isKinematic = true;
        Tap(box.transform.position);
        Assert.Null(started);

        Press(pinned.transform.position);
        // Dragged toward x = 3, the pinned body's x stays at 0.
        DragTo(new Vector3(3, -2.5f, 0));
        Engine.Step(3);
        Assert.Equal(0f, pinned.transform.position.x, 2);
        // DropBody ends the drag before any release. It reports the body through OnDragFinish and
        // clears the static ConnectedBody.
        SceneMessenger.Instance.Send("DropBody");
        Assert.Same(pinned, finished);
        Assert.Null(EasyTouchDrag.ConnectedBody);

        // The pointer, still held, is released before the centre-of-mass case.
        Release();
        box.rigidbody.isKinematic = false;
        box.transform.eulerAngles = new Vector3(0, 0, 90);
        // centerOfMass is in the body's local space. With a 90° turn about z, local (1, 0, 0)
        // becomes (0, 1, 0), so the joint anchor must lie one unit above the pressed point.
        box.rigidbody.centerOfMass = new Vector3(1, 0, 0);
        drag.Set("_attachToCenterOfMass", true);
        var at = box.transform.position;
        Press(at);
        var anchor = drag.Dragger.transform.TransformPoint(drag.Dragger.GetComponent<ConfigurableJoint>().anchor);
        Assert.True(Vector2.Distance(at + new Vector3(0, 1, 0), anchor) < 1e-3f); // the body's own turn places its centre of mass
        Release();
    }

    [Fact]
    public void TheDragIn2DRestoresDragAndGravity()
    {
        GameObject ball = null, rock = null;
        EasyTouchDrag2D drag = null;
        Engine.Build(() =>
        {
            MainCamera();
            // During a drag the ball's drag becomes 5 and its gravity scale 0. On release, its own
            // drag of 0.3 and a gravity scale of 1 come back.
            drag = Obj("Drag").AddComponent<EasyTouchDrag2D>().Set("_forTag", "Ball").Set("_drag", 5f).Set("_garavityScale", 0f);
            ball = Obj("Ball", new Vector3(-2, 0, 0), typeof(Rigidbody2D), typeof(CircleCollider2D));
            ball.tag = "Ball";
            ball.rigidbody2D.drag = 0.3f;
            rock = Obj("Rock", new Vector3(3, 3, 0), typeof(Rigidbody2D), typeof(CircleCollider2D));
            rock.rigidbody2D.isKinematic = true;
        });
        GameObject finished = null;
        EasyTouchDrag2D.OnDragFinish += g => finished = g;
        // The press is 0.2 to the right of the ball's centre. Dragging the pointer to (1.2, 1)
        // leaves the ball at (1, 1), keeping that grab offset.
        Press(ball.transform.position + new Vector3(0.2f, 0, 0));
        Assert.Equal(5f, ball.rigidbody2D.drag);
        Assert.Equal(0f, ball.rigidbody2D.gravityScale);
        DragTo(new Vector3(1.2f, 1, 0), 20);
        Engine.Step(30);
        Assert.Equal(1f, ball.transform.position.x, 1);
        Assert.Equal(1f, ball.transform.position.y, 1);
        Release();
        Assert.Equal(0.3f, ball.rigidbody2D.drag);
        Assert.Equal(1f, ball.rigidbody2D.gravityScale);

        // With _carDrag set, a short drag leaves the ball where it was.
        drag.Set("_carDrag", true);
        var at = ball.transform.position;
        Press(at);
        DragTo(at + new Vector3(0.2f, 0, 0), 5); // within 0.4 of the start the car is let go
        Engine.Step(5);
        Assert.Equal(at.x, ball.transform.position.x, 3);
        Release();
        Assert.Equal(0.3f, ball.rigidbody2D.drag); // restored though the joint was let go

        finished = null;
        Tap(rock.transform.position);
        Assert.Null(finished); // a body of another tag is never taken up
    }

    /// <summary>
    /// Set by Slot, then read by CarryIntoSlot and the theory.
    /// </summary>
    GameObject _item, _slot, _base;

    void Slot(System.Type attractorType)
    {
        Engine.Build(() =>
        {
            // Layer 8 is left out of the pickable layers mask, and the tests expect a locked item
            // to move to layer 8.
            MainCamera().GetComponent<EasyTouch>().pickableLayers = ~(1 << 8);
            // The base sits kinematic at (2, −2). Its slot child at (2, 0) has a 2 × 2 box
            // spanning x 1 to 3 and y −1 to 1.
            _base = Obj("Truck", new Vector3(2, -2, 0), typeof(Rigidbody));
            _base.rigidbody.isKinematic = true;
            _item = Obj("Ladder", new Vector3(-3, 0, 0), typeof(Rigidbody), typeof(BoxCollider));
            _item.rigidbody.isKinematic = true;
            var attracted = _item.AddComponent<AttractedObject>();
            attracted.AnchorPoint = _item.transform;
            attracted.MovementSpeed = 0.2f;
            _slot = Obj("Slot", new Vector3(2, 0, 0), typeof(BoxCollider));
            _slot.transform.parent = _base.transform;
            _slot.GetComponent<BoxCollider>().size = new Vector3(2, 2, 1);
            // The attractor type comes from the theory's data. The joint attractors also get the
            // base rigidbody and the unhook message, and the fixed one also gets the ladderOn lock
            // message.
            var attractor = (BaseAttractor)_slot.AddComponent(attractorType);
            attractor.AttractedObject = attracted;
            if (attractor is FixedJointAttractor f) f.Set("Rigidbody", _base.rigidbody).Set("_destroyJointMessage", "unhook").Set("_lockedMessage", "ladderOn");
            if (attractor is HingeJointAttractor h) h.Set("Rigidbody", _base.rigidbody).Set("_destroyJointMessage", "unhook");
        });
        Engine.Step();
    }

    /// <summary>Picks the item up, carries it over the slot and lets go.</summary>
    void CarryIntoSlot()
    {
        // Pressing the kinematic item makes it dynamic within three steps.
        Press(_item.transform.position);
        Engine.Step(3);
        Assert.False(_item.rigidbody.isKinematic);
        // The item is moved straight to (1.5, 0.4), inside the slot box, and the held pointer
        // follows it so that the release happens over the slot.
        _item.transform.position = new Vector3(1.5f, 0.4f, 0);
        Engine.Pointer(Screen(_item.transform.position), true);
        Engine.Step(2);
        Release();
        Engine.Run(1f);
        // One second after the release, the item sits exactly at the slot's (2, 0, 0).
        Assert.Equal(new Vector3(2, 0, 0), _item.transform.position);
    }

    [Theory]
    [InlineData(typeof(FixedJointAttractor))]
    [InlineData(typeof(HingeJointAttractor))]
    [InlineData(typeof(KinematicAttractor))]
    public void AnItemReleasedOverItsSlotSlidesInAndConnects(System.Type attractorType)
    {
        Slot(attractorType);
        var attracted = _item.GetComponent<AttractedObject>();
        object locked = null;
        bool complete = false;
        SceneMessenger.Instance.Subscribe("ladderOn", m => locked = m.Data);
        SceneMessenger.Instance.Subscribe("connectionComplete", m => complete = true);
        CarryIntoSlot();
        // The kinematic attractor adds no joint. Instead the item turns kinematic, is parented to
        // the base, and connectionComplete is sent.
        if (attractorType == typeof(KinematicAttractor))
        {
            Assert.True(_item.rigidbody.isKinematic);
            Assert.Same(_base.transform, _item.transform.parent);
            Assert.True(complete);
            return;
        }
        // For the joint attractors, the joint is on the base and holds the item, and the locked
        // item moves to layer 8.
        Joint joint = _base.GetComponent<Joint>();
        Assert.Same(_item.rigidbody, joint.connectedBody);
        Assert.True(attracted.IsLocked);
        Assert.Equal(8, _item.layer);
        // Only the fixed variant sends ladderOn with the item and reports IsConnected at once; the
        // hinge turns about z.
        if (joint is FixedJoint)
        {
            Assert.Same(_item, locked);
            Assert.True(attracted.IsConnected);
        }
        else Assert.Equal(new Vector3(0, 0, 1), ((HingeJoint)joint).axis);

        // unhook removes the joint on the next step and unlocks the item. IsConnected clears only
        // after about a second.
        SceneMessenger.Instance.Send("unhook");
        Engine.Step();
        Assert.Null(_base.GetComponent<Joint>());
        Assert.False(attracted.IsLocked);
        Engine.Run(1.1f);
        Assert.False(attracted.IsConnected);
        // connectionComplete keeps the item on layer 8, and connectionBreak returns it to layer 0.
        SceneMessenger.Instance.Send("connectionComplete");
        Assert.Equal(8, _item.layer);
        SceneMessenger.Instance.Send("connectionBreak");
        Assert.Equal(0, _item.layer);
    }

    [Fact]
    public void AutoAttractedJoinsWhenAPickableObjectIsTouchedInside()
    {
        GameObject hook = null, handle = null, item = null;
        Engine.Build(() =>
        {
            MainCamera();
            // The hook is a kinematic trigger at (0, 1), and the bucket at y = 0.5 sits on its
            // lower edge.
            hook = Obj("Hook", new Vector3(0, 1, 0), typeof(Rigidbody), typeof(BoxCollider));
            hook.rigidbody.isKinematic = true;
            hook.collider.isTrigger = true;
            handle = Obj("Handle", new Vector3(3, 3, 0), typeof(BoxCollider));
            item = Obj("Bucket", new Vector3(0, 0.5f, 0), typeof(Rigidbody), typeof(BoxCollider));
            // The handle is one of the _pickableObjects, so touching it, rather than the bucket,
            // starts the attraction.
            var auto = item.AddComponent<AutoAttracted>().Set("_collider", hook.collider).Set("_pickableObjects", new[] { handle });
            auto.AnchorPoint = item.transform;
            auto.MovementSpeed = 0.2f;
            var slot = Obj("Slot", new Vector3(0, 0.8f, 0), typeof(BoxCollider), typeof(FixedJointAttractor));
            slot.GetComponent<FixedJointAttractor>().AttractedObject = auto;
            slot.GetComponent<FixedJointAttractor>().Rigidbody = hook.rigidbody;
            slot.transform.parent = hook.transform;
        });
        Engine.Step(2);
        // A tap on empty space at (−3, −3) makes no joint.
        Tap(new Vector3(-3, -3, 0));
        Assert.Null(hook.GetComponent<FixedJoint>());
        Press(handle.transform.position);
        // After a 1 s press on the handle and a release, the hook holds the bucket with a fixed
        // joint, and the bucket sits at the slot's y = 0.8.
        Engine.Run(1f);
        Release();
        Assert.Same(item.rigidbody, hook.GetComponent<FixedJoint>().connectedBody);
        Assert.True(item.GetComponent<AutoAttracted>().IsConnected);
        Assert.Equal(0.8f, item.transform.position.y, 2);
    }

    [Fact]
    public void TheAttractMessageTurnsAndMovesTheObjectOntoTheAttractor()
    {
        GameObject mouse = null, cage = null, texture = null;
        Engine.Build(() =>
        {
            MainCamera();
            mouse = Obj("Mouse", new Vector3(-2, -1, 0), typeof(Rigidbody), typeof(BoxCollider));
            mouse.transform.eulerAngles = new Vector3(0, 0, 30);
            texture = Obj("MouseSprite", new Vector3(0, 0, 1), typeof(tk2dSprite));
            texture.transform.parent = mouse.transform;
            cage = Obj("Cage", new Vector3(2, 1, 0));
            // _angularOfFinishState 10 and _spriteSizeAfterJointing (2, 2, 2) are the final z
            // angle and sprite scale checked below. The two message names are among those recorded
            // in sent.
            mouse.AddComponent<AttractingObject>().Set("_textureObject", texture.transform).Set("_countPointForFinish", 10)
                .Set("_translateTexture", true).Set("_giveStarForJointing", true).Set("_sendAfterJointMessage", true)
                .Set("_afterJointMessage", "mouseCaught").Set("_spriteSizeAfterJointing", new Vector3(2, 2, 2)).Set("_angularOfFinishState", 10f)
                .Set("_sendAfterBreakJointMessage", true).Set("_afterBreakJointMessage", "mouseFreed");
        });
        var sent = new System.Collections.Generic.List<string>();
        // Each name in the list records itself when its message arrives, so sent keeps the order
        // of arrival.
        foreach (var name in new[] { "Cage", "IncrementScore", "DecrementScore", "mouseCaught", "mouseFreed" })
        {
            var n = name;
            SceneMessenger.Instance.Subscribe(n, m => sent.Add(n));
        }
        Engine.Step();
        // The message is sent under the mouse object's name, with an array holding the cage, the
        // mouse, a Depth object at z = −3 and a null.
        var attract = new[] { cage, mouse, Obj("Depth", new Vector3(0, 0, -3)), null };
        SceneMessenger.Instance.Send("Mouse", null, attract);
        // The mouse turns kinematic as soon as the message is handled.
        Assert.True(mouse.rigidbody.isKinematic);
        Engine.Step(15);
        // After 15 steps the mouse's x and y match the cage's (2, 1), and the texture's z is −2.
        // The z of the body itself is not compared.
        Assert.True(Vector3.Distance(new Vector3(2, 1, -2), new Vector3(mouse.transform.position.x, mouse.transform.position.y, texture.transform.position.z)) < 1e-3f);
        Assert.Equal(10f, mouse.transform.eulerAngles.z, 1);
        Assert.True(Vector3.Distance(new Vector3(2, 2, 2), texture.GetComponent<tk2dSprite>().scale) < 1e-3f);
        // The capture sends Cage, IncrementScore and mouseCaught, in that order.
        Assert.Equal(new[] { "Cage", "IncrementScore", "mouseCaught" }, sent);

        // A tap frees the mouse: it is dynamic again, the texture is back at z = 1, and
        // DecrementScore then mouseFreed are sent.
        Tap(mouse.transform.position);
        Assert.False(mouse.rigidbody.isKinematic);
        Assert.Equal(1f, texture.transform.position.z, 3);
        Assert.Equal(new[] { "DecrementScore", "mouseFreed" }, sent.Skip(3));

        // The second capture runs with _translateTexture off and the same message array.
        mouse.GetComponent<AttractingObject>().Set("_translateTexture", false);
        SceneMessenger.Instance.Send("Mouse", null, attract);
        Engine.Step(15);
        Assert.True(Vector3.Distance(new Vector3(2, 2, 2), texture.GetComponent<tk2dSprite>().scale) < 1e-3f); // no second growth
        Tap(mouse.transform.position);
        Assert.Equal(new[] { "DecrementScore", "mouseFreed" }, sent.Skip(sent.Count - 2)); // the star is taken back without a texture shift
    }
}

/// <summary>
/// Tests for the door-gated kinematic object and for truck hitches.
/// </summary>
public class DragAttachTests2 : EngineTest
{
    [Fact]
    public void AKinematicObjectLeavesItsSlotOnlyThroughAnOpenDoorAndReturnsWhenReleasedOverIt()
    {
        GameObject hose = null, door = null;
        Engine.Build(() =>
        {
            // Layer 8 is again left out of picking.
            MainCamera().GetComponent<EasyTouch>().pickableLayers = ~(1 << 8);
            door = Obj("Door", new Vector3(3, 3, 0), typeof(Animation));
            door.animation.AddClip(new AnimationClip { length = 0.1f }, "DoorOpen");
            door.AddComponent<DoorController>().Set("_doorAnimation", door.animation).Set("_doorCollider", door);
            hose = Obj("Hose", new Vector3(0, 0, 0), typeof(Rigidbody), typeof(BoxCollider));
            // DeltaZ 1 and _activeScale (2, 2) are what a pick applies: z goes from 0 to −1 and
            // the scale to (2, 2, 1), with the z scale kept at 1.
            hose.AddComponent<ActiveKinematicObject>().Set("DeltaZ", 1f).Set("_doorObject", door).Set("_activeScale", new Vector2(2, 2));
        });
        int connected = 0;
        Engine.Step();
        hose.GetComponent<ActiveKinematicObject>().OnConnectionComplete += () => connected++;
        // While the door is shut, a tap leaves the hose kinematic.
        Tap(hose.transform.position);
        Assert.True(hose.rigidbody.isKinematic); // the door is shut

        // OpenDoor opens the door, and after that a press makes the hose dynamic.
        SceneMessenger.Instance.Send("OpenDoor");
        Press(hose.transform.position);
        Engine.Step(3);
        Assert.False(hose.rigidbody.isKinematic);
        Assert.Equal(new Vector3(2, 2, 1), hose.transform.localScale);
        Assert.Equal(-1f, hose.transform.position.z);
        hose.GetComponent<ActiveKinematicObject>().enabled = false; // switched off and on again, it still returns
        hose.GetComponent<ActiveKinematicObject>().enabled = true;
        // Moved to (−3, 0, −1) and released there, away from its slot, the hose stays dynamic and
        // OnConnectionComplete is not raised.
        hose.transform.position = new Vector3(-3, 0, -1);
        Engine.Pointer(Screen(hose.transform.position), true);
        Engine.Step(2);
        Release();
        Assert.False(hose.rigidbody.isKinematic); // released away from its slot
        Assert.Equal(0, connected);

        Press(hose.transform.position);
        // Released at (0.3, 0.2, −1), near its start, the hose is back at the origin after 1 s. It
        // is kinematic again with a scale of one, and OnConnectionComplete has been raised once.
        hose.transform.position = new Vector3(0.3f, 0.2f, -1);
        Engine.Pointer(Screen(hose.transform.position), true);
        Engine.Step(2);
        Release();
        Engine.Run(1f);
        Assert.True(hose.rigidbody.isKinematic);
        Assert.Equal(Vector3.one, hose.transform.localScale);
        Assert.Equal(1, connected);
        Assert.True(Vector3.Distance(Vector3.zero, hose.transform.position) < 1e-4f);
    }

    [Fact]
    public void ABackingTruckPullsInItsTrailerAndJoinsIt()
    {
        GameObject truck = null, hitch = null, trailer = null;
        Engine.Build(() =>
        {
            truck = Obj("Truck", new Vector3(2, 0, 0), typeof(Rigidbody));
            // The hitch is placed in the truck's space, so it sits at x = 2.5. The trailer's
            // coupling is a 0.4 trigger at x = 0.
            hitch = Obj("Hitch", new Vector3(0.5f, 0, 0), typeof(BoxCollider));
            hitch.transform.SetParent(truck.transform, false);
            hitch.collider.isTrigger = true;
            trailer = Obj("Trailer", new Vector3(0, 0, 0), typeof(Rigidbody));
            var coupling = Obj("Coupling", default, typeof(BoxCollider));
            coupling.transform.SetParent(trailer.transform, false);
            coupling.GetComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 1);
            coupling.collider.isTrigger = true;
            // _fixedJoint gives a FixedJoint on the truck, and _onlyFirstTimeMessage limits the
            // hitched message to the first join.
            hitch.AddComponent<HitchBase>().Set("_baseRigidbody", truck.rigidbody).Set("_movedRigidbody", trailer.rigidbody)
                .Set("_movedBodyTrigger", coupling.collider).Set("_fixedJoint", true).Set("_onConnectionMessage", "hitched").Set("_onlyFirstTimeMessage", true);
        });
        int hitched = 0;
        SceneMessenger.Instance.Subscribe("hitched", m => hitched++);
        // Backing at 2 units/s for 2 s brings the hitch to the coupling. The truck gains a
        // FixedJoint to the trailer, hitched is sent once, and the trailer stays dynamic.
        truck.rigidbody.velocity = new Vector3(-2, 0, 0);
        Engine.Run(2f);
        var joint = truck.GetComponent<FixedJoint>();
        Assert.Same(trailer.rigidbody, joint.connectedBody);
        Assert.Equal(1, hitched);
        Assert.False(trailer.rigidbody.isKinematic);

        truck.rigidbody.velocity = Vector3.zero;
        // destroyHitchJoint removes the joint on the next step.
        SceneMessenger.Instance.Send("destroyHitchJoint");
        Engine.Step();
        Assert.Null(truck.GetComponent<FixedJoint>());
        // The trailer is moved away and then placed at the hitch while the truck drives forward;
        // no joint forms.
        trailer.transform.position += new Vector3(-3, 0, 0);
        Engine.Step(2);
        truck.rigidbody.velocity = new Vector3(2, 0, 0); // going forward: no joint
        trailer.transform.position = hitch.transform.position;
        Engine.Run(0.5f);
        Assert.Null(truck.GetComponent<FixedJoint>());
        trailer.transform.position += new Vector3(-6, 0, 0);
        Engine.Step(2);
        truck.rigidbody.velocity = new Vector3(-2, 0, 0);
        // Backing again, with the coupling 0.3 behind the hitch, joins them, but no second hitched
        // message is sent.
        trailer.transform.position = hitch.transform.position + new Vector3(-0.3f, 0, 0);
        Engine.Run(0.5f);
        Assert.NotNull(truck.GetComponent<FixedJoint>());
        Assert.Equal(1, hitched); // the message only the first time
    }

    [Fact]
    public void In2DTheTrailerIsJoinedWithAHinge()
    {
        GameObject truck = null, trailer = null;
        Engine.Build(() =>
        {
            truck = Obj("Truck", new Vector3(2, 0, 0), typeof(Rigidbody2D));
            var hitch = Obj("Hitch", new Vector3(0.5f, 0, 0), typeof(BoxCollider2D));
            hitch.transform.SetParent(truck.transform, false);
            hitch.collider2D.isTrigger = true;
            // In 2D the trailer's own collider is the trigger, and the trailer moves toward the
            // stationary truck at 4 units/s.
            trailer = Obj("Trailer", new Vector3(-2, 0, 0), typeof(Rigidbody2D), typeof(BoxCollider2D));
            hitch.AddComponent<HitchBase2D>().Set("_baseRigidbody", truck.rigidbody2D).Set("_movedRigidbody", trailer.rigidbody2D)
                .Set("_movedBodyTrigger", trailer.collider2D).Set("_onConnectionMessage", "hitched");
        });
        int hitched = 0;
        SceneMessenger.Instance.Subscribe("hitched", m => hitched++);
        trailer.rigidbody2D.velocity = new Vector2(4, 0);
        Engine.Run(1.5f);
        // The join is a HingeJoint2D on the truck holding the trailer, and hitched is sent once.
        Assert.Same(trailer.rigidbody2D, truck.GetComponent<HingeJoint2D>().connectedBody);
        Assert.True(Mathf.Abs(truck.GetComponent<HingeJoint2D>().anchor.x - 0.5f) < 0.2f); // at the hitch, in the truck's own space
        Assert.Equal(1, hitched);
        // destroyHitchJoint removes the 2D hinge as well.
        SceneMessenger.Instance.Send("destroyHitchJoint");
        Engine.Step();
        Assert.Null(truck.GetComponent<HingeJoint2D>());
    }
}
