using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: loads build scene 0, then runs frames at 60 per second of game time as typed
/// commands say (a key held for N frames, "wait N", "quit"), printing what the game logged and a
/// status line after each command.
/// </summary>
static class Program {
    static void Main() {
        TextWriter output = Console.Out;
        // The stand-in echoes logs and errors as they happen; they are printed per command instead.
        Console.SetOut(TextWriter.Null);
        Console.SetError(TextWriter.Null);
        GameScenes.Configure();
        Engine.LoadNow(Engine.BuildScenes[0], false);
        Engine.Step();
        int logged = 0, failed = 0;
        string line;
        while (!Engine.QuitRequested && (line = Console.In.ReadLine()) != null) {
            string[] words = line.Trim().ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) {
                continue;
            }
            if (words[0] == "quit") {
                break;
            }
            int frames = words.Length > 1 && int.TryParse(words[1], out int n) ? n : 1;
            if (words[0] == "wait") {
                Run(frames);
            } else if (TryKey(words[0], out KeyCode key)) {
                Input.SetKey(key, true);
                Run(frames);
                Input.SetKey(key, false);
                Run(1);
            } else {
                output.WriteLine("unknown command: " + line);
                continue;
            }
            foreach (string log in Engine.Log.Skip(logged)) {
                output.WriteLine("  log: " + log.Replace("\n", " | "));
            }
            foreach (string error in Engine.Errors.Skip(failed)) {
                output.WriteLine("  error: " + string.Join(" | ", error.Split('\n').Take(2).Select(s => s.Trim())));
            }
            logged = Engine.Log.Count;
            failed = Engine.Errors.Count;
            output.WriteLine(Status());
        }
        if (Engine.QuitRequested) {
            output.WriteLine("The game quit.");
        }
    }

    /// <summary>Steps frames until done or until the game asks to quit.</summary>
    static void Run(int frames) {
        for (int i = 0; i < frames && !Engine.QuitRequested; i++) {
            Engine.Step();
        }
    }

    static bool TryKey(string name, out KeyCode key) {
        switch (name) {
            case "up": key = KeyCode.UpArrow; return true;
            case "down": key = KeyCode.DownArrow; return true;
            case "left": key = KeyCode.LeftArrow; return true;
            case "right": key = KeyCode.RightArrow; return true;
            case "enter": key = KeyCode.Return; return true;
            case "shift": key = KeyCode.LeftShift; return true;
        }
        if (name.Length == 1 && char.IsDigit(name[0])) {
            key = KeyCode.Alpha0 + (name[0] - '0');
            return true;
        }
        return Enum.TryParse(name, true, out key) && char.IsLetter(name[0]);
    }

    /// <summary>Scene, what the screen shows (dialogue or the selected menu button), player, paused.</summary>
    static string Status() {
        string shown = "";
        if (PlayerStats.inDialogue && DialogueHandler.dh) {
            shown = "say \"" + DialogueHandler.dh.sayBox.text.Replace("\n", " ") + "\"";
            if (DialogueHandler.currentDialogue) {
                shown += string.Concat(DialogueHandler.currentDialogue.choices.Select((c, i) => (i == DialogueHandler.selected ? " [" : " ") + c + (i == DialogueHandler.selected ? "]" : "")));
            }
        } else {
            MenuHandler menu = UnityEngine.Object.FindObjectsOfType<MenuHandler>().FirstOrDefault(m => m.menuEnabled);
            if (menu && menu.index >= 0 && menu.index < menu.buttons.Count) {
                shown = "menu " + menu.name + " > " + Label(menu.buttons[menu.index]);
            }
        }
        string player = "no player";
        if (NewPlayer.Instance) {
            Vector3 p = NewPlayer.Instance.transform.position;
            player = string.Format("player ({0:F2}, {1:F2}) health {2}/{3}", p.x, p.y, NewPlayer.Instance.health, NewPlayer.Instance.maxHealth);
        }
        string coins = PlayerStats.Instance ? " coins " + PlayerStats.Instance.coins : "";
        string paused = GameMaster.Instance && GameMaster.Instance.isPaused ? " PAUSED" : "";
        return string.Format("[frame {0}] {1} | {2} | {3}{4}{5}", Time.frameCount, SceneManager.GetActiveScene().name, shown, player, coins, paused);
    }

    /// <summary>The button's label, or its name and the texts it shows (a save slot's date, hours, scene).</summary>
    static string Label(ButtonHandler button) {
        Text label = (Text)typeof(ButtonHandler).GetField("buttonText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(button);
        if (label) {
            return label.text + (button is Slider slider ? " " + slider.sliderValue.ToString("F1") : "");
        }
        return string.Join(" ", new[] { button.name }.Concat(button.GetComponentsInChildren<Text>().Select(t => t.text).Where(s => s.Length > 0)));
    }
}
