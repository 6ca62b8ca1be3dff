// Stand-in for the Unity player executable: boots the game and runs its player loop, fed by a script of input steps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Garrato.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Garrato.Player
{
    public static class Program
    {
        const string Usage =
            "usage: Player [--data DIR] [SCRIPT | -]\n" +
            "  --data DIR   folder for Application.persistentDataPath (default ./PlayerData)\n" +
            "  SCRIPT       file of steps, one a line ('-' or piped input: standard input); without one the game boots for 3 s\n" +
            "steps: press KEY | hold KEY SECONDS | down KEY | up KEY | click NAME | wait N (frames) | wait Ns (seconds) | # comment\n" +
            "  KEY is a KeyCode name (W, Space, Escape, Mouse0...); NAME is the name of a button's object";

        public static int Main(string[] args)
        {
            string data = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "-h" || args[i] == "--help") { Console.WriteLine(Usage); return 0; }
                else script = args[i];
            }

            var lines = new List<string>();
            if (script == "-" || (script == null && Console.IsInputRedirected)) lines.AddRange(ReadAll(Console.In));
            else if (script != null) lines.AddRange(File.ReadAllLines(script));
            // With no steps, the game runs for three seconds of frames and then quits, unlike
            // Unity's player, which keeps running until it is closed.
            if (!lines.Any(l => l.Trim().Length > 0 && !l.Trim().StartsWith("#"))) lines.Add("wait 3s");

            GameContent.Start(data);
            Console.WriteLine(Status("boot"));
            foreach (string line in lines)
            {
                string step = line.Trim();
                if (step.Length == 0 || step.StartsWith("#")) continue;
                Run(step);
                Console.WriteLine(Status(step));
                if (Application.isQuitting) break;
            }
            // The end of the script closes the player's window, which quits the game as Unity's player does.
            if (!Application.isQuitting) Application.Quit();
            return 0;
        }

        static IEnumerable<string> ReadAll(TextReader reader)
        {
            string l;
            while ((l = reader.ReadLine()) != null) yield return l;
        }

        // Performs one script step, running frames of the player loop as it goes.
        public static void Run(string step)
        {
            string[] p = step.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = p[0].ToLowerInvariant(), arg = p.Length > 1 ? p[1].Trim() : "";
            switch (verb)
            {
                case "press":
                    InputState.Press(Key(arg));
                    PlayerLoop.Step();
                    InputState.Release(Key(arg));
                    PlayerLoop.Step();
                    break;
                case "hold":
                    string[] h = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (h.Length != 2) throw new FormatException("hold KEY SECONDS: " + step);
                    InputState.Press(Key(h[0]));
                    PlayerLoop.Run(Seconds(h[1]));
                    InputState.Release(Key(h[0]));
                    PlayerLoop.Step();
                    break;
                case "down": InputState.Press(Key(arg)); PlayerLoop.Step(); break;
                case "up": InputState.Release(Key(arg)); PlayerLoop.Step(); break;
                case "click":
                    Click(arg);
                    PlayerLoop.Step();
                    break;
                case "wait":
                    if (arg.EndsWith("s")) PlayerLoop.Run(Seconds(arg.TrimEnd('s')));
                    else for (int i = int.Parse(arg, CultureInfo.InvariantCulture); i > 0; i--) PlayerLoop.Step();
                    break;
                default: throw new FormatException("unknown step: " + step + "\n" + Usage);
            }
        }

        static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        static float Seconds(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // Clicks the active button whose object has this name, as a left mouse click on it would.
        public static void Click(string name)
        {
            Button button = Resources.FindObjectsOfTypeAll<Button>().FirstOrDefault(b => b.name == name && b.gameObject.activeInHierarchy);
            if (button == null) throw new InvalidOperationException("no active button named " + name);
            // Unlike a real mouse click in Unity's player, this sends the click straight to the
            // named button without the EventSystem raycast, so a button covered by another UI
            // element still receives it.
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);
        }

        // A line from the game's own state: frame, active scene, open UI layer, player position.
        public static string Status(string step)
        {
            GUIManager gui = GarratoGame.instance != null && GarratoGame.instance.gameUI != null
                ? (GUIManager)GarratoGame.instance.gameUI
                : UnityEngine.Object.FindObjectOfType<MenuGUIManager>();
            LayerUI layer = gui != null ? gui.CurrentLayer : null;
            string player = PlayerCharacter.instance != null ? PlayerCharacter.instance.transform.position.ToString("F2") : "none";
            return string.Format(CultureInfo.InvariantCulture, "[{0} | frame {1}, t={2:F2}s] scene={3} layer={4} player={5}",
                step, Time.frameCount, Time.time, SceneManager.GetActiveScene().name, layer != null ? layer.GetType().Name : "none", player);
        }
    }
}
