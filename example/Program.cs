// The start: builds the scene, then plays it by commands typed (or piped) on standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace _Project.Code.Example
{
    /// <summary>
    /// Does Unity's part and no more: runs frames, feeds keys and clicks, prints the screens.
    /// Commands: wait S, press KEY, release KEY, click NAME, submit, screen, quit.
    /// </summary>
    public static class Program
    {
        public const float FrameTime = 1f / 60f;

        public static void Main()
        {
            var quit = false;
            Application.quitting += () => quit = true;
            GameScene.Build();

            string line;
            while (!quit && (line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', 2);
                var argument = words.Length > 1 ? words[1].Trim() : "";
                Console.WriteLine($"> {line.Trim()}");
                switch (words[0])
                {
                    case "wait": Wait(float.Parse(argument, CultureInfo.InvariantCulture)); break;
                    case "press": InputSystem.PressKey(argument); break;
                    case "release": InputSystem.ReleaseKey(argument); break;
                    case "click": if (!Click(argument)) Console.WriteLine($"no element '{argument}' on the screens shown"); break;
                    case "submit": Submit(); break;
                    case "screen": Console.Write(Screens()); break;
                    case "quit": quit = true; break;
                    case "": break;
                    default: Console.WriteLine($"unknown command '{words[0]}'"); break;
                }
            }
        }

        /// <summary>Runs frames of FrameTime for the given seconds of game time.</summary>
        public static void Wait(float seconds)
        {
            for (var frames = Math.Max(1, (int)Math.Round(seconds / FrameTime)); frames > 0; frames--)
            {
                EngineLoop.Step(FrameTime);
            }
        }

        /// <summary>Clicks the shown element of that name, or else the shown button with that text; the topmost screen first.</summary>
        public static bool Click(string name)
        {
            var element = Visible().FirstOrDefault(e => e.name == name)
                ?? Visible().FirstOrDefault(e => e is Button button && button.text == name);
            element?.SendEvent(ClickEvent.GetPooled());
            return element != null;
        }

        /// <summary>A navigation submit on the focused element, or on the topmost screen when none has focus.</summary>
        public static void Submit()
        {
            var top = UIDocument.Shown.LastOrDefault()?.rootVisualElement;
            (top?.focusController.focusedElement ?? top)?.SendEvent(NavigationSubmitEvent.GetPooled());
        }

        /// <summary>Each shown screen, then each of its shown elements that has a name or text.</summary>
        public static string Screens()
        {
            var text = new StringBuilder();
            foreach (var document in UIDocument.Shown)
            {
                text.AppendLine($"[{document.gameObject.name}]");
                foreach (var element in Shown(document.rootVisualElement))
                {
                    var label = (element as TextElement)?.text;
                    if (!string.IsNullOrEmpty(element.name) || !string.IsNullOrEmpty(label))
                    {
                        text.AppendLine($"  {element.name ?? "-"} ({element.GetType().Name}): {label}");
                    }
                }
            }

            return text.ToString();
        }

        private static System.Collections.Generic.IEnumerable<VisualElement> Visible()
            => UIDocument.Shown.Reverse().SelectMany(document => Shown(document.rootVisualElement));

        private static System.Collections.Generic.IEnumerable<VisualElement> Shown(VisualElement parent)
            => parent.Children()
                .Where(child => child.style.display.value != DisplayStyle.None)
                .SelectMany(child => new[] { child }.Concat(Shown(child)));
    }
}
