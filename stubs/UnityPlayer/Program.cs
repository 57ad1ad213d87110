// Stand-in for the Unity player (not the engine's code): it does the engine's part of the start and
// no more. It calls the game's [RuntimeInitializeOnLoadMethod] methods, registers the two scenes with
// their bootstrap objects, loads "MainMenu", runs frames at 60 per second and reads a plain script.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TacticsFootball.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TacticsFootball.Player
{
    public static class Program
    {
        private static readonly RuntimeInitializeLoadType[] BeforeScene =
        {
            RuntimeInitializeLoadType.SubsystemRegistration,
            RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen,
            RuntimeInitializeLoadType.BeforeSceneLoad,
        };

        public static int Main(string[] args)
        {
            // Only the game's own assembly is searched for [RuntimeInitializeOnLoadMethod]
            // methods, in the order GetTypes and GetMethods return them. Unity also runs such
            // methods from the other loaded assemblies, such as packages.
            Assembly game = typeof(MainMenuBootstrap).Assembly;
            foreach (RuntimeInitializeLoadType loadType in BeforeScene)
            {
                RunInitializers(game, loadType);
            }

            SceneManager.RegisterScene("MainMenu", () => new GameObject("MainMenu").AddComponent<MainMenuBootstrap>());
            SceneManager.RegisterScene("Game", () => new GameObject("Game").AddComponent<GameBootstrap>());
            SceneManager.LoadScene("MainMenu");
            RunInitializers(game, RuntimeInitializeLoadType.AfterSceneLoad);

            TextReader script = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while (!PlayerLoopDriver.QuitRequested && (line = script.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                int space = line.IndexOf(' ');
                string command = space < 0 ? line : line.Substring(0, space);
                string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
                Console.WriteLine("> " + line);
                if (!Run(command.ToLowerInvariant(), argument))
                {
                    break;
                }
            }

            // The end of the script quits as the engine does: OnApplicationQuit, then every object is destroyed.
            if (!PlayerLoopDriver.QuitRequested)
            {
                Application.Quit();
            }

            PlayerLoopDriver.RunFrame();
            return 0;
        }

        private static void RunInitializers(Assembly game, RuntimeInitializeLoadType loadType)
        {
            foreach (Type type in game.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute == null || attribute.loadType != loadType)
                    {
                        continue;
                    }

                    try
                    {
                        method.Invoke(null, null);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Debug.LogException(ex.InnerException ?? ex);
                    }
                }
            }
        }

        private static bool Run(string command, string argument)
        {
            switch (command)
            {
                case "wait":
                    Frames(Mathf.Max(1, Mathf.RoundToInt(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture) * 60f)));
                    return true;
                case "click":
                    Selectable button = FindButton(argument);
                    if (button == null)
                    {
                        Console.WriteLine("no active button with the label " + argument);
                    }
                    else
                    {
                        // Press, release and click, as a pointer does: the press selects the control.
                        var pointer = new PointerEventData(EventSystem.current) { position = Centre(button) };
                        // The three events go straight to the button that was found by its label,
                        // with no pointer enter or exit. In Unity the input module sends them to
                        // whatever object its raycast hits under the pointer.
                        ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerDownHandler);
                        ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerUpHandler);
                        ExecuteEvents.Execute(button.gameObject, pointer, ExecuteEvents.pointerClickHandler);
                    }

                    Frames(1);
                    return true;
                case "key":
                    InputSimulation.Press((Key)Enum.Parse(typeof(Key), argument, true));
                    Frames(2);
                    return true;
                case "pad":
                    InputSimulation.PressGamepad(argument);
                    Frames(2);
                    return true;
                case "type":
                    GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
                    InputField field = selected != null ? selected.GetComponent<InputField>() : null;
                    if (field == null)
                    {
                        Console.WriteLine("no input field is selected");
                    }
                    else
                    {
                        InputSimulation.TypeText(argument);
                    }

                    Frames(1);
                    return true;
                case "screen":
                    foreach (Text text in ActiveTexts())
                    {
                        if (!string.IsNullOrWhiteSpace(text.text))
                        {
                            Console.WriteLine("  | " + text.text.Replace("\n", " / "));
                        }
                    }

                    return true;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("unknown command " + command);
                    return true;
            }
        }

        /// <summary>Runs frames at the engine's pace of 60 a second, so network replies arrive in time.</summary>
        private static void Frames(int count)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < count && !PlayerLoopDriver.QuitRequested; i++)
            {
                PlayerLoopDriver.RunFrame();
                int ahead = (int)((i + 1) * 1000L / 60 - clock.ElapsedMilliseconds);
                if (ahead > 0)
                {
                    Thread.Sleep(ahead);
                }
            }
        }

        private static Selectable FindButton(string label)
        {
            return ActiveTexts()
                .Where(text => text.text != null && text.text.IndexOf(label, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(text => text.GetComponentInParent<Selectable>())
                .FirstOrDefault(button => button != null && button.isActiveAndEnabled && button.interactable && Reachable(button));
        }

        /// <summary>True when a pointer at the control's centre lands on it, not on a screen drawn over it.</summary>
        private static bool Reachable(Selectable button)
        {
            if (EventSystem.current == null || !(button.transform is RectTransform))
            {
                return true;
            }
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Centre(button) }, hits);
            return hits.Count > 0 && hits[0].gameObject.GetComponentInParent<Selectable>() == button;
        }

        /// <summary>The control's centre in screen pixels (world units are pixels on an overlay canvas).</summary>
        private static Vector2 Centre(Selectable button)
        {
            RectTransform rect = button.transform as RectTransform;
            Vector3 centre = rect != null ? rect.TransformPoint(rect.rect.center) : button.transform.position;
            GraphicRaycaster raycaster = button.GetComponentInParent<GraphicRaycaster>();
            Camera camera = raycaster != null ? raycaster.eventCamera : null;
            return camera != null ? (Vector2)camera.WorldToScreenPoint(centre) : (Vector2)centre;
        }

        /// <summary>Every active UI text, in hierarchy order (the order Find gives): the headless screen.</summary>
        private static IEnumerable<Text> ActiveTexts()
        {
            return Object.FindObjectsByType<Text>(FindObjectsSortMode.None).Where(text => text.isActiveAndEnabled);
        }
    }
}
