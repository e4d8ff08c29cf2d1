// Stand-in for the player's hands: reads commands from standard input, one a line, on a thread of
// its own, and applies them to the stand-in keyboard and mouse before each update.
//   hold KEY | release KEY | press KEY   (KEY is a Keys name; press holds it for one update)
//   move X Y                            (pointer position)
//   down BUTTON | up BUTTON | click BUTTON   (left, middle or right; click is down for one update)
//   wheel N                             (turns the wheel by N)
//   wait N                              (N updates pass before the next command)
// A press, click or wait ends the commands taken in one update. Blank lines and lines starting
// with # are skipped. End of input closes the window once every command has run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    internal class InputFeed
    {
        private readonly ConcurrentQueue<string> m_lines = new ConcurrentQueue<string>();
        private volatile bool m_ended;
        private int m_wait;
        private readonly List<Action> m_releaseNext = new List<Action>();

        public InputFeed(TextReader reader)
        {
            Thread thread = new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    m_lines.Enqueue(line);
                m_ended = true;
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Applies the commands due before this update; false once input has ended and all ran.</summary>
        public bool Step()
        {
            foreach (Action release in m_releaseNext)
                release();
            bool released = m_releaseNext.Count > 0;
            m_releaseNext.Clear();

            if (m_wait > 0)
            {
                m_wait--;
                return true;
            }

            bool ended = m_ended;
            string line;
            while (m_lines.TryDequeue(out line))
            {
                if (Apply(line.Trim()))
                    return true;
            }
            return !(ended && m_lines.IsEmpty) || released;
        }

        // True when the command ends this update's commands.
        private bool Apply(string line)
        {
            if (line.Length == 0 || line.StartsWith("#")) return false;
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "hold": Keyboard.SetKey(KeyOf(words[1]), true); return false;
                    case "release": Keyboard.SetKey(KeyOf(words[1]), false); return false;
                    case "press":
                        Keys key = KeyOf(words[1]);
                        Keyboard.SetKey(key, true);
                        m_releaseNext.Add(() => Keyboard.SetKey(key, false));
                        return true;
                    case "move": Mouse.SetPosition(int.Parse(words[1]), int.Parse(words[2])); return false;
                    case "down": Mouse.SetButton(ButtonOf(words[1]), ButtonState.Pressed); return false;
                    case "up": Mouse.SetButton(ButtonOf(words[1]), ButtonState.Released); return false;
                    case "click":
                        int button = ButtonOf(words[1]);
                        Mouse.SetButton(button, ButtonState.Pressed);
                        m_releaseNext.Add(() => Mouse.SetButton(button, ButtonState.Released));
                        return true;
                    case "wheel": Mouse.Scroll(int.Parse(words[1])); return false;
                    case "wait": m_wait = Math.Max(0, int.Parse(words[1]) - 1); return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
            }
            Console.Error.WriteLine("input: can't read \"" + line + "\"");
            return false;
        }

        private static Keys KeyOf(string name) { return (Keys)Enum.Parse(typeof(Keys), name, true); }

        private static int ButtonOf(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "left": return 0;
                case "middle": return 1;
                case "right": return 2;
            }
            throw new ArgumentException(name);
        }
    }
}
