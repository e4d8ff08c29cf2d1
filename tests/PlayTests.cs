using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GameLogic;
using StateManager;
using XNAEngine;
using XNAEngine.XNACameras;
using Xunit;

namespace Tests
{
    public class PlayTests
    {
        /// <summary>Where the active camera shows a point, in pixels.</summary>
        internal static Point Screen(Vector3 p)
        {
            // Uses whatever camera is active now, so callers switch views and let frames pass
            // before projecting.
            XNACamera c = XNACameraManager.ActiveCamera;
            Matrix m = c.View * c.Projection;
            // XNA multiplies row vectors by matrices, so x, y and w are the point times the first,
            // second and fourth columns of View*Projection; depth is not needed for a pixel.
            float x = p.X * m.M11 + p.Y * m.M21 + p.Z * m.M31 + m.M41;
            float y = p.X * m.M12 + p.Y * m.M22 + p.Z * m.M32 + m.M42;
            float w = p.X * m.M14 + p.Y * m.M24 + p.Z * m.M34 + m.M44;
            // The perspective divide gives device coordinates in -1..1, which are mapped to pixels
            // with y flipped, because screen rows grow downward. On an 800x600 viewport, x/w = 0
            // gives column 400 and y/w = 1 gives row 0. The point must lie in front of the camera
            // (w > 0) for the result to be a pixel on screen.
            return new Point((int)((x / w + 1) / 2 * c.Viewport.Width), (int)((1 - y / w) / 2 * c.Viewport.Height));
        }

        /// <summary>A point on screen with no unit under it.</summary>
        internal static Point Empty()
        {
            // Scans a 40-pixel grid row by row, 20 columns (x 20..780) by 15 rows (y 20..580), and
            // returns the first point whose picking ray hits no object.
            for (int y = 20; y < 600; y += 40)
                for (int x = 20; x < 800; x += 40)
                    if (Simulation.Singleton.GetIntersectedObject(XNACameraManager.ActiveCamera.CreateRayFromPos(x, y)) == null)
                        return new Point(x, y);
            // All 300 grid points lie over some unit.
            throw new InvalidOperationException("no empty spot");
        }

        /// <summary>
        /// Starts play and presses Space to reach the tactical view, waiting the same 40 frames the
        /// zoom test uses before it reads the tactical screen.
        /// </summary>
        internal static Harness Tactical()
        {
            Harness h = Harness.Play();
            h.Press(Keys.Space);
            h.Frames(40);
            return h;
        }

        /// <summary>A left-button drag from a to b, with the keys held throughout.</summary>
        internal static void Drag(Harness h, Point a, Point b, params Keys[] held)
        {
            // Held keys go down before the button press and come up only after the release, so
            // every frame of the gesture sees them.
            foreach (Keys k in held) Keyboard.SetKey(k, true);
            Mouse.SetPosition(a.X, a.Y);
            Mouse.SetButton(0, ButtonState.Pressed);
            // One frame with the button down at a registers the start of the drag before the
            // cursor moves.
            h.Frames(1);
            Mouse.SetPosition(b.X, b.Y);
            // Two frames at b let the drag end be read, and the frame after the release completes
            // it.
            h.Frames(2);
            Mouse.SetButton(0, ButtonState.Released);
            h.Frames(1);
            foreach (Keys k in held) Keyboard.SetKey(k, false);
        }

        [Fact]
        public void BriefingThenTheTacticalTipEachCloseAndPlayGoesOn()
        {
            Harness h = Harness.Start();
            h.Press(Keys.Enter);
            h.Frames(2);
            // After Enter the briefing message is up; the click at (590, 425) is the same spot
            // that closes the help message on the start screen.
            Assert.Contains("Welcome Pilot!", h.Shown());
            h.Click(590, 425);
            h.Frames(6 * 60);
            Assert.Contains("We've detailed some light tanks", h.Shown());
            // While the tactical tip is up, simulation time must not advance; Escape closes it,
            // and the clock must then move without the game being left paused.
            float fPaused = Simulation.Singleton.TotalSeconds;
            h.Frames(10);
            Assert.Equal(fPaused, Simulation.Singleton.TotalSeconds);
            h.Press(Keys.Escape);
            h.Frames(10);
            Assert.True(Simulation.Singleton.TotalSeconds > fPaused);
            Assert.DoesNotContain("Paused", h.Shown());
        }

        [Fact]
        public void WASDDriveAndTurnTheTankOnTheTerrainInsideTheWorld()
        {
            Harness h = Harness.Play();
            XNAEngine.XNAObjects.XNAObject tank = PlayState.Singleton.GetAvatar().GetObject();
            Vector3 vStart = tank.Position;
            Keyboard.SetKey(Keys.W, true);
            h.Frames(60);
            Keyboard.SetKey(Keys.W, false);
            // Sixty frames of W must carry the tank more than 5 units.
            Assert.True(Vector3.Distance(vStart, tank.Position) > 5);
            // The camera follows 7.5 behind and 2.5 above the tank.
            Assert.Equal(7.906f, Vector3.Distance(XNACameraManager.GetCamera("Avatar").Position, tank.Position), 2);

            // Holding A for 30 frames must change the heading.
            Quaternion qHeading = tank.Rotation;
            Keyboard.SetKey(Keys.A, true);
            h.Frames(30);
            Keyboard.SetKey(Keys.A, false);
            Assert.NotEqual(qHeading, tank.Rotation);

            h.Frames(2 * 60);
            Vector3 vBack = tank.Position;
            // Driving with S must also move the tank more than 5 units, measured from where it
            // stood after the idle gap.
            Keyboard.SetKey(Keys.S, true);
            h.Frames(60);
            Keyboard.SetKey(Keys.S, false);
            Assert.True(Vector3.Distance(vBack, tank.Position) > 5);

            Keyboard.SetKey(Keys.W, true);
            // 2700 frames of W would carry the tank far; it must still end inside the world
            // rectangle, whose Top and Bottom bound Z, and ride 5 units above the terrain height,
            // compared to 3 decimals.
            h.Frames(45 * 60);
            Keyboard.SetKey(Keys.W, false);
            Rectangle world = Simulation.Terrain.WorldLimits;
            Assert.InRange(tank.Position.X, world.Left, world.Right);
            Assert.InRange(tank.Position.Z, world.Top, world.Bottom);
            Assert.Equal(Simulation.Terrain.GetHeightAt(tank.Position.X, tank.Position.Z) + 5, tank.Position.Y, 3);
        }

        [Fact]
        public void TheMouseAimsAndTheHeldButtonFiresUntilTheUfoFallsAndPays()
        {
            Harness h = Harness.Play();
            h.Frames(2);
            XNACamera camera = XNACameraManager.GetCamera("Avatar");
            Quaternion qLook = camera.Rotation;
            Mouse.SetPosition(400, 250);
            h.Frames(1);
            // Moving the cursor alone, with no button, turns the avatar camera.
            Assert.NotEqual(qLook, camera.Rotation);

            UFO ufo = new UFO();
            Simulation.Singleton.Add(ufo);
            h.Shown();
            Mouse.SetButton(0, ButtonState.Pressed);
            // The loop ends as soon as HitPoints drops below zero, or after 600 frames if it never
            // does.
            for (int i = 0; i < 600 && ufo.HitPoints >= 0; i++)
            {
                // Kept in the crosshair, as a player would.
                ufo.GetObject().Position = camera.Position + camera.GetCameraForward() * 60;
                h.Frames(1);
            }
            Mouse.SetButton(0, ButtonState.Released);
            h.Frames(1);

            Assert.True(ufo.HitPoints < 0);
            Assert.Contains("UFO destroyed", h.Shown());
            // The game starts at 0 credits, so 50 is the whole reward for the one kill.
            Assert.Equal(50, PlayerData.Singleton.Credits);
        }

        [Fact]
        public void SpaceTogglesTacticalViewAndTheWheelZoomsBetween50And400()
        {
            Harness h = Tactical();
            Assert.Contains("\"Tactical\"", h.Shown());
            XNACamera tactical = XNACameraManager.GetCamera("Tactical");
            // Scroll amounts far beyond the range force the zoom to its clamp in a single frame:
            // scrolling down lifts the camera to MAX_ZOOMHEIGHT, and scrolling up lowers it to
            // MIN_ZOOMHEIGHT.
            Mouse.Scroll(-100000);
            h.Frames(1);
            Assert.Equal(PlayState.MAX_ZOOMHEIGHT, tactical.Position.Y);
            Mouse.Scroll(100000);
            h.Frames(1);
            Assert.Equal(PlayState.MIN_ZOOMHEIGHT, tactical.Position.Y);
            // Space again returns to the tank's own camera.
            h.Press(Keys.Space);
            h.Frames(40);
            Assert.Contains("\"Hovertank\"", h.Shown());
        }

        [Fact]
        public void ClicksShiftClicksAndBoxesSelectOnlyWhatIsUnderThem()
        {
            Harness h = Tactical();
            // Zoomed out to the maximum height so that the tank and the escorts are all on screen
            // before they are projected.
            Mouse.Scroll(-100000);
            h.Frames(2);
            GameLogic.Object tank = PlayState.Singleton.GetAvatar();
            Point pTank = Screen(tank.GetObject().Position);
            h.Click(pTank.X, pTank.Y);
            Assert.True(PlayState.Singleton.IsSelected(tank));

            EscortTruck escort = Harness.Live<EscortTruck>()[0];
            Point pEscort = Screen(escort.GetObject().Position);
            Keyboard.SetKey(Keys.LeftShift, true);
            // With Shift a click adds to the selection instead of replacing it.
            h.Click(pEscort.X, pEscort.Y);
            Keyboard.SetKey(Keys.LeftShift, false);
            Assert.True(PlayState.Singleton.IsSelected(tank));
            Assert.True(PlayState.Singleton.IsSelected(escort));

            Point pEmpty = Empty();
            // A plain click on empty ground clears the selection.
            h.Click(pEmpty.X, pEmpty.Y);
            Assert.False(PlayState.Singleton.IsSelected(tank));
            h.Shown();
            // A 30x30-pixel box centred on the tank must pick up the tank alone; the last assert
            // checks that no other live object is selected.
            Drag(h, new Point(pTank.X - 15, pTank.Y - 15), new Point(pTank.X + 15, pTank.Y + 15));
            Assert.Contains("1 unit selected", h.Shown());
            Assert.True(PlayState.Singleton.IsSelected(tank));
            Assert.False(PlayState.Singleton.IsSelected(escort));
            Assert.DoesNotContain(Harness.Live<GameLogic.Object>(), o => o != tank && PlayState.Singleton.IsSelected(o));
        }

        [Fact]
        public void RightClickSendsSelectedEscortsAlongThePathAndTrucksIgnoreIt()
        {
            Harness h = Tactical();
            Mouse.Scroll(-100000);
            h.Frames(2);
            EscortTruck[] escorts = Harness.Live<EscortTruck>();
            Truck truck = Harness.Live<Truck>().First();
            // The truck is shift-clicked along with the escorts, so the right-click order below
            // reaches a selection that contains it.
            foreach (GameLogic.Object o in escorts.Concat(new GameLogic.Object[] { truck }))
            {
                Point p = Screen(o.GetObject().Position);
                Keyboard.SetKey(Keys.LeftShift, true);
                h.Click(p.X, p.Y);
            }
            // Shift stays down across every click in the loop and is released only once, after it.
            Keyboard.SetKey(Keys.LeftShift, false);
            Assert.All(escorts, e => Assert.True(PlayState.Singleton.IsSelected(e)));

            Vector3 vTruckBefore = truck.GetObject().Position;
            Mouse.SetPosition(700, 100);
            // Mouse button 2 is the right button; the order targets pixel (700, 100).
            Mouse.SetButton(2, ButtonState.Pressed);
            h.Frames(1);
            Mouse.SetButton(2, ButtonState.Released);
            // The ray for the first target is built while the same camera is active, so vDest
            // below is the ground point that the order was given for.
            Ray ray = XNACameraManager.ActiveCamera.CreateRayFromPos(700, 100);
            // With Shift a second order waits behind the first.
            h.Frames(1);
            Keyboard.SetKey(Keys.LeftShift, true);
            Mouse.SetPosition(100, 500);
            Mouse.SetButton(2, ButtonState.Pressed);
            h.Frames(1);
            Mouse.SetButton(2, ButtonState.Released);
            Keyboard.SetKey(Keys.LeftShift, false);
            Vector3 vDest = Simulation.Terrain.GetIntersection(ray, 1000f, 10f);
            // Distances are planar, so terrain height does not count; the baseline is taken after
            // both orders.
            float[] before = escorts.Select(e => XNAUtility.GetPlanarDistance(e.GetObject().Position, vDest)).ToArray();
            h.Frames(4 * 60);
            for (int i = 0; i < escorts.Length; i++)
                Assert.True(XNAUtility.GetPlanarDistance(escorts[i].GetObject().Position, vDest) < before[i] - 50);
            Assert.True(XNAUtility.GetPlanarDistance(truck.GetObject().Position, vDest) > 100);
        }

        [Fact]
        public void CtrlDigitFormsAGroupAndTheDigitRecallsIt()
        {
            Harness h = Tactical();
            Point pEmpty = Empty();
            h.Click(pEmpty.X, pEmpty.Y);
            // Ctrl+digit with nothing selected only reports the error.
            h.Press(Keys.LeftControl, Keys.D2);
            Assert.Contains("Select units first before forming group", h.Shown());

            GameLogic.Object tank = PlayState.Singleton.GetAvatar();
            Point pTank = Screen(tank.GetObject().Position);
            h.Click(pTank.X, pTank.Y);
            h.Press(Keys.LeftControl, Keys.D1);
            Assert.Contains("Group 1 formed (1 unit)", h.Shown());

            h.Click(pEmpty.X, pEmpty.Y);
            Assert.False(PlayState.Singleton.IsSelected(tank));
            // The bare digit selects group 1 again after the click on empty ground has cleared
            // everything.
            h.Press(Keys.D1);
            Assert.Contains("Group 1 selected (1 unit)", h.Shown());
            Assert.True(PlayState.Singleton.IsSelected(tank));
            // An unused digit reports an empty group.
            h.Press(Keys.D3);
            Assert.Contains("There are no units in Group 3", h.Shown());
        }

        [Fact]
        public void PausingStopsPlayAndQuittingShowsTheDaysHighScore()
        {
            Harness h = Harness.Play();
            h.Press(Keys.P);
            Assert.Contains("Paused", h.Shown());
            float fPaused = Simulation.Singleton.TotalSeconds;
            h.Frames(5);
            Assert.Equal(fPaused, Simulation.Singleton.TotalSeconds);
            h.Press(Keys.Escape);
            h.Frames(5);
            Assert.True(Simulation.Singleton.TotalSeconds > fPaused);

            // Ctrl+Q quits to a screen showing the high score taken from the current credits.
            PlayerData.Singleton.Credits = 700;
            h.Press(Keys.LeftControl, Keys.Q);
            h.Frames(1);
            Assert.Contains("High score of the Day 700", h.Shown());

            // A new game starts and is left again with Ctrl+X; the start screen must still show
            // 700, so the score outlives the credit reset at each new game.
            h.Press(Keys.Enter);
            h.Frames(2);
            h.Press(Keys.Escape);
            h.Press(Keys.LeftControl, Keys.X);
            h.Frames(1);
            string s = h.Shown();
            Assert.Contains("UI/ButtonStart", s);
            Assert.Contains("High score of the Day 700", s);
        }

        [Fact]
        public void HudShowsArmourCreditsCrystalsObjectiveAndLog()
        {
            Harness h = Harness.Play();
            h.Frames(1);
            string s = h.Shown();
            // The health bar sprite and a credits value of "0" are drawn at the start of play.
            Assert.Contains("sprite Resources/UI/HealthBar at (107,511 100x32)", s);
            Assert.Contains("\"CREDITS\"", s);
            Assert.Contains("\"0\"", s);

            PlayState.Singleton.Log("first", PlayState.LogGreen);
            for (int i = 2; i <= 5; i++)
                PlayState.Singleton.Log("line " + i, PlayState.LogGreen);
            h.Press(Keys.Space);
            h.Frames(40);
            h.Press(Keys.LeftAlt, Keys.C);
            s = h.Shown();
            Assert.Contains("\"CRYSTALS\"", s);
            // The 10 crystals and 1000 credits come from the Alt+C cheat.
            Assert.Contains("\"10\"", s);
            Assert.Contains("\"1000\"", s);
            Assert.Contains("\"line 2\"", s);
            Assert.DoesNotContain("\"first\"", s);

            // After 2700 frames the escort objective appears.
            h.Frames(45 * 60);
            Assert.Contains("Escort the convoy of trucks", h.Shown());
        }

        [Fact]
        public void WithSoundOffAGameStartsPlaysAndReturns()
        {
            Harness h = Harness.Start();
            h.Press(Keys.F1);
            // F1 on the start screen turns sound off, and the whole game, driving and firing
            // included, then runs without it.
            Assert.False(XNASound.Enable);
            h.Press(Keys.Enter);
            h.Frames(2);
            h.Press(Keys.Escape);
            Keyboard.SetKey(Keys.W, true);
            Mouse.SetButton(0, ButtonState.Pressed);
            h.Frames(120);
            Keyboard.SetKey(Keys.W, false);
            Mouse.SetButton(0, ButtonState.Released);
            h.Press(Keys.LeftControl, Keys.Q);
            h.Frames(5);
            Assert.Contains("UI/ButtonStart", h.Shown());
            // The setting is static, so a second F1 on the returned start screen turns sound back
            // on.
            h.Press(Keys.F1);
            h.Frames(1);
            Assert.True(XNASound.Enable);
        }

        [Fact]
        public void TacticalAltKeysCheatHandOverTheTankAndPlaceThings()
        {
            Harness h = Tactical();
            h.Press(Keys.LeftAlt, Keys.C);
            Assert.Equal(1000, PlayerData.Singleton.Credits);
            Assert.Equal(10, PlayerData.Singleton.Crystals);

            // Under its own AI the tank no longer takes the keys; handed back, it does.
            GameLogic.Object tank = PlayState.Singleton.GetAvatar();
            Vector3 vBefore = tank.GetObject().Position;
            // Alt+G hands the tank to its AI; with W held for 60 frames its position must stay
            // exactly the same.
            h.Press(Keys.LeftAlt, Keys.G);
            Keyboard.SetKey(Keys.W, true);
            h.Frames(60);
            Assert.Equal(vBefore, tank.GetObject().Position);
            Keyboard.SetKey(Keys.W, false);
            // A second Alt+G gives the keys back, and W moves the tank again.
            h.Press(Keys.LeftAlt, Keys.G);
            Keyboard.SetKey(Keys.W, true);
            h.Frames(60);
            Keyboard.SetKey(Keys.W, false);
            Assert.NotEqual(vBefore, tank.GetObject().Position);

            int towers = Harness.Live<Tower>().Length, buildings = Harness.Live<RandomBuilding>().Length;
            Mouse.SetPosition(300, 200);
            // The placement keys act at the cursor at (300, 200); together they must add one tower
            // and two buildings.
            h.Press(Keys.LeftAlt, Keys.D);
            h.Press(Keys.LeftAlt, Keys.A);
            h.Press(Keys.LeftAlt, Keys.B);
            Assert.Equal(towers + 1, Harness.Live<Tower>().Length);
            Assert.Equal(buildings + 2, Harness.Live<RandomBuilding>().Length);

            // A selected depot sends five trucks to the far depot: from the far depot itself they
            // arrive at once.
            TruckDepot depot = Knowledge.Singleton.SecondaryTruckDepot;
            // The tank is set 100 units off the depot along Z, then two frames pass before the
            // depot is projected to pixels for the click.
            tank.GetObject().Position = depot.GetObject().Position + new Vector3(0, 0, 100);
            h.Frames(2);
            Point pDepot = Screen(depot.GetObject().Position);
            h.Click(pDepot.X, pDepot.Y);
            Assert.True(PlayState.Singleton.IsSelected(depot));
            h.Press(Keys.LeftAlt, Keys.T);
            // Alt+T on the selected depot must bring all five trucks to TrucksFinished within 1500
            // frames.
            h.Frames(25 * 60);
            Assert.Equal(5, Knowledge.Singleton.TrucksFinished);

            // Only console output is captured; one of the four Alt keys prints the selected
            // depot's name followed by a line starting "Position is at".
            string log = Harness.ConsoleOf(() =>
            {
                h.Press(Keys.LeftAlt, Keys.N);
                h.Press(Keys.LeftAlt, Keys.F);
                h.Press(Keys.LeftAlt, Keys.D1);
                h.Press(Keys.LeftAlt, Keys.D2);
            });
            Assert.Contains(depot.Name + Environment.NewLine + "Position is at", log);
        }
    }
}
