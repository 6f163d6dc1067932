using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a new world: the engine is reset and the game's static events drop the handlers of objects that are
/// gone.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        Engine.Reset();
        Engine.Console = System.Environment.GetEnvironmentVariable("ENGINE_LOG") is string log ? s => System.IO.File.AppendAllText(log, s + "\n") : null;
        foreach (var type in typeof(CarEngine).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType) && f.GetValue(null) is Delegate d)
                    f.SetValue(null, Delegate.Combine(d.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object o) || o).ToArray()));
        // The game's plain singletons start anew, as in a new run of the player.
        foreach (var type in new[] { typeof(SceneMessenger), typeof(SceneManager), typeof(HandController) })
            type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        UnityEngine.Advertisements.Advertisement.Reset();
        AppMetrica.Instance.Events.Clear();
    }

    public virtual void Dispose() => Engine.Reset();

    /// <summary>A new object with the given components, not yet woken (build it inside Engine.Build).</summary>
    protected static GameObject Obj(string name, Vector3 position = default, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = position;
        return go;
    }

    /// <summary>An orthographic main camera at z = -10 looking down +z, 5 units half-height, and EasyTouch.</summary>
    protected static Camera MainCamera(float x = 0, float y = 0)
    {
        var go = Obj("Main Camera", new Vector3(x, y, -10), typeof(Camera), typeof(EasyTouch));
        go.tag = "MainCamera";
        var cam = go.GetComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 5;
        return cam;
    }

    protected static Vector2 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

    /// <summary>Presses at a world point, holds for the given seconds, then releases.</summary>
    protected static void Tap(Vector3 world, float hold = 0.05f)
    {
        Engine.Pointer(Screen(world), true);
        Engine.Run(hold);
        Engine.Pointer(Screen(world), false);
        Engine.Step(2);
    }

    protected static void Press(Vector3 world) { Engine.Pointer(Screen(world), true); Engine.Step(); }
    protected static void Release() { Engine.Pointer(Input.mousePosition, false); Engine.Step(); }

    /// <summary>Moves the held pointer to a world point over the given frames.</summary>
    protected static void DragTo(Vector3 world, int frames = 10)
    {
        Vector2 from = Input.mousePosition, to = Screen(world);
        for (int i = 1; i <= frames; i++) { Engine.Pointer(Vector2.Lerp(from, to, (float)i / frames), true); Engine.Step(); }
    }

    static StudioServer.Server _server;
    /// <summary>The studio server stand-in, made the HTTP proxy so the game's host names reach it.</summary>
    protected static StudioServer.Server Server
    {
        get
        {
            if (_server == null)
            {
                _server = new StudioServer.Server();
                System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy(_server.ProxyAddress);
            }
            return _server;
        }
    }

    /// <summary>Steps frames until the condition holds (background downloads take real time).</summary>
    protected static void StepUntil(Func<bool> done, float seconds = 10)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds) { Engine.Step(); System.Threading.Thread.Sleep(1); }
        Assert.True(done(), "timed out");
    }

    protected static bool Logged(string kind, string text) => Engine.Log.Any(l => l.kind == kind && l.message.Contains(text));
}
