using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StateManager;
using XNAEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game as Demo.ActualMain joins it, without the window's loop: frames run one at a
    /// time, input is set on the stand-in devices and the screen is read from what SpriteBatch writes.
    /// </summary>
    class Harness : Demo
    {
        public XNAGame Game;
        public StartState StartScreen;
        public StringWriter Screen = new StringWriter();

        public Harness(IXNAGameState first)
        {
            Keyboard.ReleaseAll();
            Mouse.Reset();
            SpriteBatch.Output = Screen;
            XNASound.Enable = true;
            new XNASound("Resources/Sounds/XACT.xgs", "Resources/Sounds/Wave Bank.xwb", "Resources/Sounds/Sound Bank.xsb");
            Game = g_game = new XNAGame();
            Game.Input.OnUpdate += DisplayControls;
            if (first != null)
                Game.PushState(first);
        }

        /// <summary>StartState as Demo.ActualMain pushes it.</summary>
        public static Harness Start()
        {
            StartState.MusicEnabled = true;
            StartState.MaxScore = 0;
            Harness h = new Harness(null);
            h.StartScreen = new StartState();
            h.Game.PushState(h.StartScreen);
            h.Frames(1);
            return h;
        }

        /// <summary>A mission started from the start screen, its briefing and the tip after it closed.</summary>
        public static Harness Play()
        {
            Harness h = Start();
            h.Press(Keys.Enter);
            h.Frames(2);
            h.Press(Keys.Escape);
            h.Frames(6 * 60);
            h.Press(Keys.Escape);
            return h;
        }

        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                Game.RunOneFrame();
        }

        /// <summary>Holds the key for one update.</summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys k in keys) Keyboard.SetKey(k, true);
            Frames(1);
            foreach (Keys k in keys) Keyboard.SetKey(k, false);
            Frames(1);
        }

        public void Click(int x, int y, int button = 0)
        {
            Mouse.SetPosition(x, y);
            Mouse.SetButton(button, ButtonState.Pressed);
            Frames(1);
            Mouse.SetButton(button, ButtonState.Released);
            Frames(1);
        }

        /// <summary>The units of a kind that are in the game and can be selected.</summary>
        public static T[] Live<T>() where T : GameLogic.Object
        {
            return ((System.Collections.Generic.List<GameLogic.ISelectable>)typeof(GameLogic.Simulation)
                .GetField("m_Selectables", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(GameLogic.Simulation.Singleton)).OfType<T>().ToArray();
        }

        /// <summary>What the game writes to the console while the action runs.</summary>
        public static string ConsoleOf(System.Action action)
        {
            TextWriter console = System.Console.Out;
            StringWriter log = new StringWriter();
            System.Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                System.Console.SetOut(console);
            }
            return log.ToString();
        }

        /// <summary>What was written to the screen since the last call.</summary>
        public string Shown()
        {
            string s = Screen.ToString();
            Screen.GetStringBuilder().Clear();
            return s;
        }
    }
}
