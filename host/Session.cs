// Host: runs the game as Unity's player does, one frame about every 1/60 s of real time, and
// passes the player's clicks, taps and keys to it.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Assets.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    public class Session
    {
        private const double FrameSeconds = 1.0 / 60;
        private readonly Stopwatch _clock = new Stopwatch();
        private double _lastFrame;

        public bool Ended { get; private set; }

        /// <summary>
        /// Loads the scene and runs its first frame.
        /// </summary>
        public void Start()
        {
            Engine.Reset();
            Scene.Build();
            _clock.Restart();
            _lastFrame = 0;
            Frame();
        }

        /// <summary>
        /// One frame, after waiting for the rest of its 1/60 s.
        /// </summary>
        public void Frame()
        {
            var wait = _lastFrame + FrameSeconds - _clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            var now = _clock.Elapsed.TotalSeconds;
            Engine.Step((float)Math.Min(now - _lastFrame, 0.1));
            _lastFrame = now;
            if (Application.QuitRequested && !Ended)
            {
                Quit();
            }
        }

        public void Wait(double seconds)
        {
            var until = _clock.Elapsed.TotalSeconds + seconds;
            while (!Ended && _clock.Elapsed.TotalSeconds < until)
            {
                Frame();
            }
        }

        /// <summary>
        /// Clicks the active button of that name, in the open form first, else anywhere under
        /// Canvas, as the event system does: it becomes the selected object, then its onClick runs.
        /// </summary>
        public bool Click(string name)
        {
            var form = OpenForm();
            var button = (form == null ? null : Find(form, name)) ?? Find(World.Gui.Canvas, name);
            if (button == null)
            {
                return false;
            }
            EventSystem.current.currentSelectedGameObject = button.gameObject;
            button.onClick.Invoke();
            Frame();
            return true;
        }

        private static Button Find(GameObject root, string name)
        {
            return root.GetComponentsInChildren<Button>().FirstOrDefault(b => b.enabled && b.name == name);
        }

        /// <summary>
        /// A touch at pixel x, y (origin bottom left) for one frame.
        /// </summary>
        public void Tap(float x, float y)
        {
            Input.Touch(new Vector2(x, y));
            Frame();
        }

        public void Key(KeyCode key)
        {
            Input.PressKey(key);
            Frame();
        }

        public void Pause(bool paused)
        {
            Engine.SendMessageToAll("OnApplicationPause", paused);
            Frame();
        }

        public void Quit()
        {
            Engine.SendMessageToAll("OnApplicationQuit");
            Ended = true;
        }

        public static GameObject OpenForm()
        {
            return World.Gui.Canvas.transform.OfType<Transform>()
                .Select(t => t.gameObject)
                .FirstOrDefault(g => g.activeSelf && g.name.StartsWith("GUI_"));
        }

        /// <summary>
        /// The screen as text: the open form, each active text under Canvas, and each ball with
        /// its id, type and screen position.
        /// </summary>
        public string Show()
        {
            var sb = new StringBuilder();
            var form = OpenForm();
            sb.AppendLine("form " + (form == null ? "(none)" : form.name));
            var canvas = World.Gui.Canvas.transform;
            foreach (var text in canvas.GetComponentsInChildren<Text>().Where(t => t.enabled))
            {
                sb.AppendLine("text " + PathOf(text.transform, canvas) + " = " + (text.text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", " | "));
            }
            foreach (var ball in World.Balls.Values.Where(b => b != null && !b.IsDestroyed).OrderBy(b => b.Id))
            {
                var p = Camera.main.WorldToScreenPoint(ball.CachedTransform.position);
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "ball {0} {1} {2:0} {3:0}", ball.Id, ball.BallType, p.x, p.y));
            }
            return sb.ToString();
        }

        private static string PathOf(Transform t, Transform root)
        {
            var path = t.name;
            for (var p = t.parent; p != null && p != root; p = p.parent)
            {
                path = p.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Runs one command line and returns what it prints.
        /// </summary>
        public string Execute(string line)
        {
            var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return string.Empty;
            }
            try
            {
                switch (parts[0] + "/" + parts.Length)
                {
                    case "wait/2":
                        Wait(double.Parse(parts[1], CultureInfo.InvariantCulture));
                        return string.Empty;
                    case "click/2":
                        return Click(parts[1]) ? string.Empty : "no active button " + parts[1] + "\n";
                    case "tap/3":
                        Tap(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
                        return string.Empty;
                    case "key/2":
                        Key((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                        return string.Empty;
                    case "pause/1":
                        Pause(true);
                        return string.Empty;
                    case "resume/1":
                        Pause(false);
                        return string.Empty;
                    case "show/1":
                        return Show();
                    case "quit/1":
                        Quit();
                        return string.Empty;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                return "bad command: " + line + "\n";
            }
            return "unknown command: " + line + "\n";
        }
    }
}
