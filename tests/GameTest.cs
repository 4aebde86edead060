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

    protected static void NoErrors() => Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors));
}
