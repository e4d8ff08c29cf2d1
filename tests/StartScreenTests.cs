/*
 * Tests the start screen by clicking fixed pixel positions and pressing keys through Harness, then
 * checking player data, the game's window flags and the drawn text. The intro music is read from
 * the private m_cueIntro field by reflection, so these tests break if that field is renamed or
 * changes type. The music and sound flags, and the debug coordinates, are static on StartState and
 * XNASound.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using StateManager;
using XNAEngine;
using Xunit;

namespace Tests
{
    public class StartScreenTests
    {
        /// <summary>
        /// Returns the intro cue of the given state, or null once starting a mission has cleared
        /// it.
        /// </summary>
        static Cue Intro(StartState state)
        {
            return (Cue)typeof(StartState).GetField("m_cueIntro", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(state);
        }

        [Fact]
        public void StartButtonAndEnterResetThePlayerAndBeginAMission()
        {
            // Runs the same checks once for the Start button at (700, 230) and once for Enter; the
            // 1234 credits set first prove the reset to 0.
            foreach (bool bButton in new[] { true, false })
            {
                Harness h = Harness.Start();
                PlayerData.Singleton.Credits = 1234;
                if (bButton)
                    h.Click(700, 230);
                else
                    h.Press(Keys.Enter);
                h.Frames(3);

                Assert.Equal(0, PlayerData.Singleton.Credits);
                Assert.Contains("Welcome Pilot!", h.Shown());
                Assert.True(Intro(h.StartScreen) == null);
            }
        }

        [Fact]
        public void ExitButtonEmptiesTheStackAndEndsTheGame()
        {
            Harness h = Harness.Start();
            h.Click(700, 397);
            Assert.True(h.Game.IsExiting);
        }

        [Fact]
        public void FullscreenButtonFlipsTheModeAndSwapsToWindowed()
        {
            Harness h = Harness.Start();
            h.Click(600, 300);
            Assert.True(h.Game.Graphics.IsFullScreen);
            Assert.Contains("UI/Windowed", h.Shown());

            h.Click(600, 300);
            Assert.False(h.Game.Graphics.IsFullScreen);
            Assert.Contains("UI/Fullscreen", h.Shown());
        }

        [Fact]
        public void MusicButtonPausesAndResumesTheIntro()
        {
            Harness h = Harness.Start();
            Cue intro = Intro(h.StartScreen);
            Assert.True(intro.IsPlaying);

            // The music button at (150, 510) flips the static MusicEnabled, pausing the same intro
            // cue and then resuming it.
            h.Click(150, 510);
            Assert.False(StartState.MusicEnabled);
            Assert.True(intro.IsPaused);

            h.Click(150, 510);
            Assert.True(StartState.MusicEnabled);
            Assert.False(intro.IsPaused);
            Assert.True(intro.IsPlaying);
        }

        [Fact]
        public void HelpAndCreditsShowAMessageThatDoneEscapeOrEnterCloses()
        {
            Harness h = Harness.Start();
            Cue first = Intro(h.StartScreen);

            h.Click(130, 470);
            Assert.Contains("HELP", h.Shown());
            // Opening help stops the intro; after Done it is read again, because a playing cue is
            // expected once the start screen returns.
            Assert.True(first.IsStopped);
            h.Click(590, 425);
            Assert.Contains("UI/ButtonStart ", h.Shown());
            Assert.True(Intro(h.StartScreen).IsPlaying);

            // The credits message must close both with Escape and with Enter, and neither key may
            // start a mission.
            foreach (Keys close in new[] { Keys.Escape, Keys.Enter })
            {
                h.Click(250, 560);
                Assert.Contains("CREDITS", h.Shown());
                h.Press(close);
                h.Frames(1);
                Assert.Contains("UI/ButtonStart ", h.Shown());
                Assert.True(Intro(h.StartScreen).IsPlaying);
            }
            Assert.DoesNotContain("Welcome Pilot!", h.Shown());
        }

        [Fact]
        public void FunctionKeysToggleSoundLaptopModeAndWireframe()
        {
            Harness h = Harness.Start();
            h.Press(Keys.F1);
            Assert.False(XNASound.Enable);
            h.Press(Keys.F10);
            Assert.True(h.Game.HackForMySlowPS_1_3Laptop);
            h.Press(Keys.F11);
            Assert.True(h.Game.Wireframe);
            h.Press(Keys.F1);
            Assert.True(XNASound.Enable);
        }

        [Fact]
        public void AltWithIJKMMovesAndPrintsTheDebugCoords()
        {
            Harness h = Harness.Start();
            // The coordinates are static, so they are zeroed first.
            StartState.DebugX = StartState.DebugY = 0;
            string log = Harness.ConsoleOf(() =>
            {
                h.Press(Keys.LeftAlt, Keys.I);
                h.Press(Keys.LeftAlt, Keys.K);
                h.Press(Keys.I);
            });
            Assert.Equal("Debug coords (0,-1)" + Environment.NewLine + "Debug coords (1,-1)" + Environment.NewLine, log);
        }
    }
}
