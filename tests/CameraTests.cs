/*
 * Checks the camera followers and the parts around them. These cover dragging and gliding within
 * bounds, following the player or a sent point, and temporary bounds. Also covered are a plain
 * follower, a z-offset transform, a parallax layer, a follow point chosen by holding an object,
 * and the back button's scene loading. Scene builds the shared setup into the fields and steps
 * once; later builds in a test add to that scene. Pointer input is given in screen pixels, the
 * camera's x is read through X, private fields go through Set and Get, and messages through
 * SceneMessenger.Instance.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CameraTests : EngineTest
{
    /// <summary>
    /// Filled by Scene: the player body, the left and right bound markers, the main camera and the
    /// follow component of the type under test.
    /// </summary>
    GameObject _player, _left, _right;
    Camera _camera;
    MonoBehaviour _follow;

    /// <summary>
    /// Builds a main camera carrying the given follow component, a 200-unit ground tagged
    /// Scrollable at y -2.5, a 2-unit-wide player at the origin and bound markers at x -10 and at
    /// right, then steps once before any input.
    /// </summary>
    void Scene(System.Type cameraType, float right = 3, bool showFps = true)
    {
        Engine.Build(() =>
        {
            _camera = MainCamera();
            var ground = Obj("Ground", new Vector3(0, -2.5f, 0), typeof(BoxCollider));
            ground.tag = "Scrollable";
            ground.GetComponent<BoxCollider>().size = new Vector3(200, 1, 1);
            _player = Obj("Player", new Vector3(0, 0, 0), typeof(Rigidbody), typeof(BoxCollider));
            _player.GetComponent<BoxCollider>().size = new Vector3(2, 1, 1);
            _left = Obj("Left", new Vector3(-10, 0, 0));
            _right = Obj("Right", new Vector3(right, 0, 0));
            _follow = (MonoBehaviour)_camera.gameObject.AddComponent(cameraType);
            _follow.Set("_playerBody", _player).Set("_playerBodyCollider", _player).Set("_showFPS", showFps)
                .Set("_bounds", new CameraBounds { Left = _left, Right = _right });
        });
        Engine.Step();
    }

    float X => _camera.transform.position.x;

    [Theory]
    [InlineData(typeof(Ortho2dCamera))]
    [InlineData(typeof(NativeOrtho2dCamera))]
    public void TheCameraScrollsFollowsAndStaysInBounds(System.Type cameraType)
    {
        Scene(cameraType);
        var moves = new System.Collections.Generic.List<Vector3>();
        // OnMoveCamera is found by reflection and hooked with a null target, so it is a static
        // event; List<Vector3>.Add serves as the handler and records each position passed, and it
        // is unhooked before the second build.
        var onMove = cameraType.GetEvent("OnMoveCamera");
        var handler = System.Delegate.CreateDelegate(onMove.EventHandlerType, moves, typeof(System.Collections.Generic.List<Vector3>).GetMethod("Add"));
        onMove.AddEventHandler(null, handler);
        Assert.True(_camera.orthographic);
        Assert.Equal(3f, _camera.orthographicSize); // 6 units tall
        Engine.Run(3f);
        // After three seconds the FPS label reads 60.00, so the engine steps 60 times a second.
        Assert.Contains("FPS: 60.00", GUI.Labels);

        Engine.Pointer(new Vector2(512, 50), true);
        Engine.Step();
        // Eight moves of 32 pixels make 256 pixels, and the expected 2 units means 128 pixels a
        // unit, a 6-unit-tall view over 768 pixels.
        for (int i = 1; i <= 8; i++) { Engine.Pointer(new Vector2(512 - 32 * i, 50), true); Engine.Step(); }
        Assert.Equal(2f, X, 2);
        Assert.Equal(2f, moves.Last().x, 2);
        Engine.Pointer(new Vector2(512 - 32 * 9, 50), false); // released while still moving
        Engine.Step();
        Engine.Run(0.1f);
        Assert.True(X > 2.3f, "the camera glides on after the release");
        Engine.Run(1f);
        Engine.Pointer(new Vector2(512, 50), true);
        Engine.Step();
        DragTo(_camera.ScreenToWorldPoint(new Vector3(448, 50, 0)), 4); // half a unit further out, then let go
        Release();
        // Three seconds after letting go the camera is back between 2.8 and 3.1, at the right
        // marker that Scene puts at x 3 by default.
        Engine.Run(3f);
        Assert.InRange(X, 2.8f, 3.1f); // pulled back to the right bound

        // Moving the player left at 3 units a second for one second draws the camera below x 1.
        _player.rigidbody.velocity = new Vector3(-3, 0, 0);
        Engine.Run(1f);
        Assert.True(X < 1f, "the camera follows the player");
        _player.rigidbody.velocity = Vector3.zero;

        _follow.enabled = false;
        _follow.enabled = true; // switched off and on, it still takes the messages
        var point = Obj("Point", new Vector3(-6, 0, 0)).transform;
        // The point at x -6 travels as the message's data; two seconds bring the camera there, and
        // OnFollowPlayer then returns it to the player, now moving right at 2 units a second.
        SceneMessenger.Instance.Send("OnFollowPoint", null, point);
        Engine.Run(2f);
        Assert.Equal(-6f, X, 0);
        SceneMessenger.Instance.Send("OnFollowPlayer");
        _player.rigidbody.velocity = new Vector3(2, 0, 0);
        Engine.Run(0.5f);
        Assert.True(X > -5.5f);

        // An OnBoundsTurnOn message carrying no bounds in its data is expected to log the
        // Incorrect bounds warning.
        SceneMessenger.Instance.Send("OnBoundsTurnOn", this);
        Assert.True(Logged("Warning", "Incorrect bounds"));
        onMove.RemoveEventHandler(null, handler);

        MonoBehaviour flat = null;
        Engine.Build(() =>
        {
            // A second build adds three cameras around a balloon with 2D physics: one with _2D set
            // and the balloon as its body, one with the body but without _2D, and one with no body
            // at all.
            var balloon = Obj("Balloon", new Vector3(20, 0, 0), typeof(Rigidbody2D), typeof(BoxCollider2D));
            balloon.GetComponent<BoxCollider2D>().size = new Vector2(2, 1);
            flat = ((MonoBehaviour)Obj("Camera2D", default, typeof(Camera)).AddComponent(cameraType)).Set("_2D", true)
                .Set("_playerBody", balloon).Set("_playerBodyCollider", balloon);
            ((MonoBehaviour)Obj("CameraOfAnotherKind", default, typeof(Camera)).AddComponent(cameraType)).Set("_playerBody", balloon);
            Obj("CameraWithoutPlayer", default, typeof(Camera)).AddComponent(cameraType);
        });
        SceneMessenger.Instance.Send("OnFollowPlayer");
        Engine.Step(2);
        // Half the view is 4 units for a 6-unit height at 4:3, less half the balloon's 2-unit
        // width, which gives 3.
        Assert.Equal(3f, (float)flat.Get("_delta"), 3); // led by half the view less half the 2D body
        Assert.False(Logged("Exception", "")); // a body without the matching rigidbody, or none, is not followed
    }

    [Fact]
    public void TemporaryBoundsReplaceTheCamerasBoundsAndGoBack()
    {
        // The room's markers at x -2 and 2 start inactive; TurnBoundsOn switches them on and gives
        // them to the camera as its bounds, and TurnBoundsOff switches them off and restores the
        // camera's own markers.
        Scene(typeof(Ortho2dCamera), showFps: false);
        TemporaryBoundsController temporary = null;
        Engine.Build(() =>
        {
            temporary = Obj("Room").AddComponent<TemporaryBoundsController>();
            temporary.LeftBound = Obj("RoomLeft", new Vector3(-2, 0, 0));
            temporary.RightBound = Obj("RoomRight", new Vector3(2, 0, 0));
            temporary.LeftBound.SetActive(false);
            temporary.RightBound.SetActive(false);
        });
        Engine.Step();
        SceneMessenger.Instance.Send("TurnBoundsOn");
        Assert.True(temporary.LeftBound.activeSelf && temporary.RightBound.activeSelf);
        var bounds = (CameraBounds)_follow.Get("_bounds");
        Assert.Same(temporary.RightBound, bounds.Right);
        SceneMessenger.Instance.Send("TurnBoundsOff");
        Assert.False(temporary.LeftBound.activeSelf);
        Assert.Same(_right, ((CameraBounds)_follow.Get("_bounds")).Right);
        temporary.enabled = false;
        temporary.enabled = true;
        SceneMessenger.Instance.Send("TurnBoundsOn"); // switched off and on, it still answers
        Assert.True(temporary.LeftBound.activeSelf);
    }

    [Fact]
    public void FollowCameraTransformAndParallax()
    {
        Transform target = null, follower = null, foreground = null, layer = null;
        Engine.Build(() =>
        {
            MainCamera(0, 1);
            target = Obj("Target", new Vector3(2, 5, 3)).transform;
            follower = Obj("Follower").AddComponent<Follow>().Set("_target", target).transform;
            foreground = Obj("Foreground", new Vector3(1, 1, 2)).AddComponent<CameraTransform>().Set("_zOffset", 4f).transform;
            layer = Obj("Hills", new Vector3(1, 0, 5)).AddComponent<ParallaxLayout>().transform;
            layer.GetComponent<ParallaxLayout>().Ratio = 0.5f;
        });
        Engine.Step();
        // The follower takes only the target's x: y stays 1 and z -10 both before and after the
        // target moves from (2, 5, 3) to (7, 0, 0).
        Assert.Equal(new Vector3(2, 1, -10), follower.position);
        target.position = new Vector3(7, 0, 0);
        Engine.Step();
        Assert.Equal(new Vector3(7, 1, -10), follower.position);
        Assert.Equal(new Vector3(1, 1, -4), foreground.position);

        // Scene adds the dragging camera to this scene, keeping the parallax layer; dragging from
        // pixel 512 to 256 moves the camera about 2 units.
        Scene(typeof(Ortho2dCamera), showFps: false);
        Engine.Pointer(new Vector2(512, 50), true);
        Engine.Step();
        DragTo(Camera.main.ScreenToWorldPoint(new Vector3(256, 50, 0)));
        // The layer follows the camera at Ratio 0.5 from its start at x 1, so with the camera at x
        // 2 it stands at 2, with y 0 and z 5 unchanged.
        Assert.Equal(1 + 0.5f * X, layer.position.x, 2);
        Assert.Equal(new Vector3(0, 0, 5), new Vector3(0, layer.position.y, layer.position.z));
    }

    [Fact]
    public void HoldingAListedObjectMakesTheCameraFollowItsPoint()
    {
        Scene(typeof(Ortho2dCamera), right: 20, showFps: false);
        GameObject crane = null;
        Transform point = null;
        Engine.Build(() =>
        {
            crane = Obj("Crane", new Vector3(-2, 1, -1), typeof(BoxCollider));
            point = Obj("Hook", new Vector3(-6, 2, 0)).transform;
            // The crane lists itself among the objects that set the follow point, and the point is
            // the Hook at x -6.
            crane.AddComponent<PointToFollowForCamera>().Set("_pointToFollow", point).Set("_objectsWhichSetCameraFollowPoint", new[] { crane });
        });
        var sent = new System.Collections.Generic.List<string>();
        SceneMessenger.Instance.Subscribe("OnFollowPoint", m => sent.Add("point:" + ((Transform)m.Data).name));
        SceneMessenger.Instance.Subscribe("OnFollowPlayer", m => sent.Add("player"));
        Engine.Run(3f);
        // Holding the crane sends OnFollowPoint with the Hook, and two seconds take the camera to
        // x -6.
        Press(crane.transform.position);
        Engine.Run(2f);
        Assert.Equal(-6f, X, 0);
        // The camera has moved since the press, so the crane's screen spot has moved too; the
        // finger is put back on it for a step so the release lands on the crane.
        Engine.Pointer(Screen(crane.transform.position), true); // the finger stays on the crane
        Engine.Step();
        Release();
        // The release sends OnFollowPlayer, and a later tap away from the crane adds no message.
        Assert.Equal(new[] { "point:Hook", "player" }, sent);
        Tap(new Vector3(1, 1, 0));
        Assert.Equal(2, sent.Count);
    }

    [Fact]
    public void TheBackButtonSitsTopLeftAndGoesBackThroughTheLoader()
    {
        GameObject button = null;
        Animation fade = null;
        // Loader and MainMenu are registered with empty bodies so the back button has scenes to
        // load.
        Engine.RegisterScene("Loader", () => { });
        Engine.RegisterScene("MainMenu", () => { });
        Engine.RegisterScene("Fire", () =>
        {
            MainCamera();
            button = Obj("Back", default, typeof(BoxCollider), typeof(MeshRenderer), typeof(Animation));
            fade = button.animation;
            fade.AddClip(new AnimationClip { length = 0.2f }, "BackButtonFadeOut");
            fade.AddClip(new AnimationClip { length = 0.2f }, "BackButtonFadeIn");
            Obj("BackControl").AddComponent<BackButton>().Set("_backButton", button).Set("_backButtonAnimation", fade);
        });
        Engine.LoadScene("Fire");
        Engine.Step();
        // Top-left corner (-6.67, 5) shifted right and down by half the button's width.
        Assert.True(Vector3.Distance(new Vector3(-5 * 4 / 3f + 0.5f, 4.5f, 1.3f), button.transform.position) < 1e-4f);
        // The press plays the fade-out at once; the release plays the fade-in and the fade-out
        // again, then loads Loader with MainMenu kept as SceneManager.Instanse.LastLevel.
        Press(button.transform.position);
        Assert.Equal("BackButtonFadeOut", fade.Played.Last());
        Release();
        Assert.Equal(new[] { "BackButtonFadeOut", "BackButtonFadeIn", "BackButtonFadeOut" }, fade.Played);
        Assert.Equal("Loader", Application.loadedLevelName);
        Assert.Equal("MainMenu", SceneManager.Instanse.LastLevel);
    }

    [Fact]
    public void InGuessTheDressModeTheBackButtonFades()
    {
        var loaded = new System.Collections.Generic.List<string>();
        GameObject button = null;
        Engine.RegisterScene("preloader", () => loaded.Add("preloader"));
        Engine.RegisterScene("Dresses", () => loaded.Add("Dresses"));
        Engine.RegisterScene("Fire", () =>
        {
            MainCamera();
            button = Obj("Back", default, typeof(BoxCollider), typeof(MeshRenderer), typeof(Animation));
            Obj("BackControl").AddComponent<BackButton>().Set("_backButton", button).Set("_backButtonAnimation", button.animation)
                .Set("_isGuessTheDress", true).Set("_backToMainScene", false).Set("_sceneName", "Dresses");
        });
        Engine.LoadScene("Fire");
        Engine.Step();
        Tap(button.transform.position);
        Engine.Run(1f);
        Assert.Equal(new[] { "preloader", "Dresses" }, loaded);
    }
}
