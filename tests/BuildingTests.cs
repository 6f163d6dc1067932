/*
 * Drives small scenes through the simulated engine to check the crane hook, a castle piece that
 * takes its place, and the components that move pieces between depths, layers and ignored
 * collision pairs. Each test builds its objects inside Engine.Build and fills the components'
 * private fields through the chained Set calls. It then steps the engine once and feeds presses,
 * drags and taps. Asserts on parents, kinematic flags, positions, layers and sent messages follow.
 * Later stages in a test start from the state the earlier ones left, so their order matters.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BuildingTests : EngineTest
{
    /// <summary>
    /// One block is grabbed, carried home and dropped in sequence, so each stage starts where the
    /// last left the hook; the park sits at (0, 2, 0) and the hook starts one unit nearer the
    /// camera in z, at (0, 2, -1).
    /// </summary>
    [Fact]
    public void TheCraneHookGrabsAPieceCarriesItHomeAndLetsGo()
    {
        GameObject hook = null, park = null, piece = null;
        Engine.Build(() =>
        {
            MainCamera();
            park = Obj("Park", new Vector3(0, 2, 0), typeof(BoxCollider));
            park.GetComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
            hook = Obj("Hook", new Vector3(0, 2, -1), typeof(Rigidbody), typeof(BoxCollider));
            hook.rigidbody.isKinematic = true;
            hook.collider.isTrigger = true;
            // Two units deep, the hook's trigger spans z from -2 to 0 around its z of -1, so it
            // reaches the block standing at z 0.
            hook.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 2f);
            piece = Obj("Block", new Vector3(0.5f, 0.3f, 0), typeof(Rigidbody), typeof(BoxCollider));
            hook.AddComponent<NewHookController>().Set("_park", park).Set("_toucher", hook).Set("_stuff", new[] { piece })
                .Set("_maxLenght", 3f);
        });
        Engine.Step();
        Press(hook.transform.position);
        // Pressing on the hook and dragging in ten steps to just above the block at (0.5, 0.3)
        // brings the trigger onto it; the grab shows as the block parented to the hook and made
        // kinematic.
        DragTo(new Vector3(0.5f, 0.6f, 0), 10);
        Engine.Run(1.5f);
        Assert.Same(hook.transform, piece.transform.parent);
        Assert.True(piece.rigidbody.isKinematic);

        // The finger is still down after the drag, so it is put on the hook's current screen spot
        // for one step and the release lands on the hook; three seconds later the hook is back
        // over the park at x 0, y 2 with the block still attached.
        Engine.Pointer(Screen(hook.transform.position), true);
        Engine.Step();
        Release();
        Engine.Run(3f);
        Assert.Equal(0f, hook.transform.position.x, 1);
        Assert.Equal(2f, hook.transform.position.y, 1);
        Assert.Same(hook.transform, piece.transform.parent);

        // A tap 0.4 below the carried block lets it go: it is unparented and handed back to
        // physics.
        Tap(piece.transform.position + new Vector3(0, -0.4f, 0));
        Assert.Null(piece.transform.parent);
        Assert.False(piece.rigidbody.isKinematic);

        Press(new Vector3(3, 3, 0)); // a finger elsewhere moves nothing
        Engine.Run(0.5f);
        Release();
        Assert.Equal(2f, hook.transform.position.y, 1);

        // For the speed check the block is made kinematic and pressed far off at (2, -2) so that
        // it counts as held, then moved next to the parked hook; two steps let the approach begin
        // before the single measured step.
        piece.rigidbody.isKinematic = true;
        piece.transform.position = new Vector3(2, -2, 0);
        Press(piece.transform.position);
        piece.transform.position = new Vector3(0.3f, 1.4f, 0); // a held piece pushed into the hook at its park
        Engine.Step(2);
        var from = hook.transform.position;
        Engine.Step();
        // Vector2.Distance compares x and y only; at a step of 1/60 s the hook must cover 8/60,
        // about 0.133 units, to three decimals.
        Assert.Equal(8 * Time.deltaTime, Vector2.Distance(from, hook.transform.position), 3); // the approach runs at 8 units a second
    }

    /// <summary>
    /// The piece has one place trigger at (2, 1, 0), and the test counts "placed" messages through
    /// SceneMessenger to see when the piece takes it.
    /// </summary>
    [Fact]
    public void ATouchedPieceSlidesOntoItsPlace()
    {
        GameObject piece = null, place = null;
        Engine.Build(() =>
        {
            MainCamera();
            place = Obj("Place", new Vector3(2, 1, 0), typeof(BoxCollider));
            place.collider.isTrigger = true;
            Obj("Yard", new Vector3(-3, 0, 0), typeof(BoxCollider)).collider.isTrigger = true;
            piece = Obj("Tower", new Vector3(0, 0, -2), typeof(Rigidbody), typeof(BoxCollider), typeof(tk2dSprite), typeof(cinematicZchange));
            var sprites = Obj("Sprites").AddComponent<tk2dSpriteCollectionData>();
            sprites.spriteNames = new[] { "tower", "tower_built" };
            piece.GetComponent<tk2dSprite>().Collection = sprites;
            // Set hands back the component, so the chain can end by assigning its public speed
            // field.
            piece.AddComponent<CastlePartController>().Set("_message", "placed").Set("_positionTriggers", new[] { place })
                .Set("_scale", 1.5f).Set("_zOffset", 1f).Set("_changeSpriteInTheEnd", true).Set("_spriteName", "tower_built")
                .Set("_destroyColliders", true).Set("_QtruckFixPleaseNotUseItInOtherScene", true) // no exit: colliders switched off
                .Set("_disableCinematicZchanger", true).speed = 0.05f;
        });
        int placed = 0;
        SceneMessenger.Instance.Subscribe("placed", m => placed++);
        Engine.Step();
        piece.transform.position = new Vector3(1.8f, 0.9f, -0.3f); // dropped over its place untouched
        Engine.Step(3);
        // Lying over its place without a touch, the piece still has not sent the message after
        // three steps.
        Assert.Equal(0, placed);
        var part = piece.GetComponent<CastlePartController>().Set("_QtruckFixPleaseNotUseItInOtherScene", false);
        piece.transform.position = new Vector3(-3, 0, -0.3f);
        Press(piece.transform.position);
        Engine.Step(2);
        Assert.Equal(0, placed); // held over another trigger, it does not go back to the place it left
        Release();
        part.Set("_QtruckFixPleaseNotUseItInOtherScene", true);
        piece.transform.position = new Vector3(1.8f, 0.9f, -0.3f);
        Engine.Step();
        // Only a press while the piece is over its place sends the message, and it goes out once.
        Press(piece.transform.position);
        Engine.Step(2);
        Assert.Equal(1, placed);
        Assert.True(piece.rigidbody.isKinematic);
        // The sprite is scaled by _scale, 1.5 on each axis, and with _destroyColliders both the
        // piece's and the place's colliders are off.
        Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), piece.GetComponent<tk2dSprite>().scale);
        Assert.False(piece.collider.enabled || place.collider.enabled);
        Assert.False(piece.GetComponent<cinematicZchange>().enabled);
        Release();
        Engine.Run(0.5f);
        // Half a second after the release the piece stands at the place's x 2, y 1 with z 0 +
        // _zOffset 1 = 1, and _changeSpriteInTheEnd has switched it to the tower_built sprite.
        Assert.True(new Vector3(2, 1, 1) == piece.transform.position);
        Assert.Equal("tower_built", piece.GetComponent<tk2dSprite>().CurrentSpriteName);
    }

    /// <summary>
    /// Four setups share one scene: a block that a zone sends to a spot, a cube that stops
    /// colliding with an inner part while inside a sleeve, a lid whose depth and layer follow the
    /// touch, and an IgnoresCollision object pairing A and B.
    /// </summary>
    [Fact]
    public void PiecesChangeDepthLayerAndCollisionsByTheirTriggers()
    {
        GameObject block = null, zone = null, spot = null, cube = null, inner = null, lid = null, far = null, fix = null;
        Engine.Build(() =>
        {
            MainCamera();
            zone = Obj("Zone", new Vector3(-3, 0, 0), typeof(BoxCollider));
            zone.collider.isTrigger = true;
            spot = Obj("Spot", new Vector3(-3, 2, 1));
            block = Obj("Block", new Vector3(-5, 0, 0), typeof(Rigidbody), typeof(BoxCollider));
            // KinematicAfterTrigge watches the zone's trigger at (-3, 0, 0) and has the spot at
            // (-3, 2, 1) as the block's destination.
            block.AddComponent<KinematicAfterTrigge>().Set("_trigger", zone.collider).Set("_positionTrigger", spot);

            var sleeve = Obj("Sleeve", new Vector3(3, 0, 0), typeof(BoxCollider));
            sleeve.collider.isTrigger = true;
            inner = Obj("Inner", new Vector3(3, 3, 0), typeof(BoxCollider));
            cube = Obj("Cube", new Vector3(3, -3, 0), typeof(Rigidbody), typeof(BoxCollider));
            cube.AddComponent<TelescopicCubesAntiCollider>().Set("_trigger", sleeve.collider).Set("_uncolliderable", new[] { inner.collider });

            lid = Obj("Lid", new Vector3(0, -2, 0), typeof(Rigidbody), typeof(BoxCollider));
            lid.rigidbody.isKinematic = true;
            far = Obj("Far", new Vector3(0, 3, 0), typeof(BoxCollider));
            fix = Obj("Fix", new Vector3(0, 6, 0), typeof(BoxCollider));
            lid.AddComponent<TouchZChanger>().Set("_farZtrigger", far.collider).Set("_fixZtrigger", fix.collider).Set("_changeLayer", true);
            var a = Obj("A", new Vector3(9, 9, 0), typeof(BoxCollider), typeof(SphereCollider));
            var b = Obj("B", new Vector3(9, -9, 0), typeof(BoxCollider));
            Obj("Ignorer").AddComponent<IgnoresCollision>().Set("_foundAllColliders", true)
                .Set("colliders", new[] { new IgnorableObjects { FirstObj = new[] { a.collider }, SecondObj = new[] { b.collider } } });
        });
        Engine.Step();
        // With _foundAllColliders set, A's SphereCollider is expected to ignore B after the first
        // step, though the pair names A only through a.collider.
        Assert.True(Physics.GetIgnoreCollision(GameObject.Find("A").GetComponent<SphereCollider>(), GameObject.Find("B").collider));

        // At x -3.2 the block lies in the zone's box around x -3; two steps move it to layer 9 and
        // make it kinematic, and half a second more puts it exactly on the spot.
        block.transform.position = new Vector3(-3.2f, 0, 0);
        Engine.Step(2);
        Assert.Equal(9, block.layer); // zMoved
        Assert.True(block.rigidbody.isKinematic);
        Engine.Run(0.5f);
        Assert.Equal(spot.transform.position, block.transform.position);

        // At y 0.2 the cube lies inside the sleeve around (3, 0, 0), so its collisions with the
        // inner part are ignored; taken back to y -3, they count again.
        cube.transform.position = new Vector3(3, 0.2f, 0);
        Engine.Step(2);
        Assert.True(Physics.GetIgnoreCollision(cube.collider, inner.collider));
        cube.transform.position = new Vector3(3, -3, 0);
        Engine.Step(2);
        Assert.False(Physics.GetIgnoreCollision(cube.collider, inner.collider));

        // The press lifts the lid to z -10 on layer 29 with no step in between, and the release
        // puts it back at z 0.
        Press(lid.transform.position);
        Assert.Equal(-10f, lid.transform.position.z);
        Assert.Equal(29, lid.layer);
        Release();
        Assert.Equal(0f, lid.transform.position.z);
        Assert.Equal(29, lid.layer); // a kinematic lid keeps the moved layer
    }
}
