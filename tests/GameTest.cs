using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a fresh engine and a fresh set of the game's statics, as a new run of the game
/// would, with the host's settings and scenes and its own save folder.
/// </summary>
public abstract class GameTest : IDisposable {
    protected readonly string dataDir;

    protected GameTest() {
        Engine.Reset();
        Steamworks.SteamUserStats.ResetAll();
        dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataDir);
        GameScenes.Configure(dataDir);
        ResetStatics(typeof(GameMaster).Assembly);
        UnityEngine.Random.InitState(12345);
    }

    public void Dispose() {
        Input.ReleaseAll();
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
    }

    static List<(FieldInfo field, object value)> initialStatics;

    /// <summary>Gives every static field of the game the value it had when its type was first
    /// initialized (collections as fresh copies), as a new run of the game would.</summary>
    protected static void ResetStatics(Assembly assembly) {
        if (initialStatics == null) {
            initialStatics = new List<(FieldInfo, object)>();
            foreach (Type t in assembly.GetTypes()) {
                if (t.IsGenericTypeDefinition || t.GetCustomAttribute<CompilerGeneratedAttribute>() != null) continue;
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (!f.IsLiteral && !f.IsInitOnly) initialStatics.Add((f, Copy(f.GetValue(null))));
                }
            }
        }
        foreach (var (field, value) in initialStatics) field.SetValue(null, Copy(value));
    }

    static object Copy(object value) {
        if (value is Array a) return a.Clone();
        if (value is ICollection && value.GetType().IsGenericType) return Activator.CreateInstance(value.GetType(), value);
        return value;
    }

    /// <summary>Loads the scene as the game does at a start or a single scene switch.</summary>
    protected static void Load(string scene) {
        Engine.LoadNow(scene, false);
        Engine.Step();
    }

    /// <summary>Holds a key for some frames, then releases it for one frame.</summary>
    protected static void Press(KeyCode key, int frames = 1) {
        Input.SetKey(key, true);
        Engine.Steps(frames);
        Input.SetKey(key, false);
        Engine.Step();
    }

    /// <summary>Holds a key for some seconds, then releases it for one frame.</summary>
    protected static void Hold(KeyCode key, float seconds) {
        Input.SetKey(key, true);
        Engine.Seconds(seconds);
        Input.SetKey(key, false);
        Engine.Step();
    }

    protected static bool Playing(AudioClip clip) => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip == clip);

    protected static Transform Root => GameObject.Find(GameScenes.FirstLevel).transform;

    /// <summary>Loads the first level with extra objects built into it, as a scene would hold them.</summary>
    protected static void Level(Action extra) {
        Engine.SceneBuilders[GameScenes.FirstLevel] = () => { GameScenes.BuildLevel(); extra(); };
        Load(GameScenes.FirstLevel);
    }

    protected Transform screen;

    /// <summary>The first level with a screen box round the start holding the test's content.</summary>
    protected void LoadLevel() {
        Load(GameScenes.FirstLevel);
        Engine.Build(() => {
            screen = GameScenes.Go("Screen", Root).transform;
            screen.position = GameScenes.StartPos;
            GameScenes.Add<ScreenBox>(screen.gameObject, "width", 30f, "height", 16f, "center", GameScenes.StartPos, "camOrtho", 5f);
        });
    }

    protected GameObject At(string name, float x, float y = 0) {
        GameObject go = GameScenes.Go(name, screen);
        go.transform.position = GameScenes.StartPos + new Vector2(x, y);
        return go;
    }

    protected static void NoErrors() => Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors));
}
