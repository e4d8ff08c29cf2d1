/*
 * Exercises engine pieces through the test harness: the order of calls on the game-state stack and
 * the game ending when the stack empties, counting of held keys and mouse buttons per update, the
 * scene graph's draw-order comparer, picking rays cast from screen pixels, and terrain height
 * blended from the surrounding samples. Each test that needs a game builds a fresh Harness, whose
 * constructor releases the keyboard, resets the mouse and installs a new global game. The camera
 * manager and input devices are static, so these tests rely on running one at a time, which the
 * assembly attribute in Harness.cs sets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAEngine;
using XNAEngine.XNACameras;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene.XNABasicScene;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Writes each lifecycle call as "name.Method" into a list shared by all the states, so one
        /// list shows how several states' calls interleave.
        /// </summary>
        class LoggingState : IXNAGameState
        {
            readonly string m_name;
            readonly List<string> m_log;
            public LoggingState(string name, List<string> log) { m_name = name; m_log = log; }
            public void Enter() { m_log.Add(m_name + ".Enter"); }
            public void Update(GameTime gametime) { m_log.Add(m_name + ".Update"); }
            public void Pause() { m_log.Add(m_name + ".Pause"); }
            public void Resume() { m_log.Add(m_name + ".Resume"); }
            public void Exit() { m_log.Add(m_name + ".Exit"); }
        }

        [Fact]
        public void StateStackEntersPausesResumesAndEndsTheGameWhenEmpty()
        {
            List<string> log = new List<string>();
            XNAGame game = new Harness(new LoggingState("A", log)).Game;
            // The constructor's push of A logged only A.Enter because the stack was empty; pushing
            // B over A logs A.Pause before B.Enter.
            game.PushState(new LoggingState("B", log));
            game.RunOneFrame();
            // Popping B logs B.Exit and then A.Resume, and the next frame updates only the state
            // now on top, A.
            game.PopState();
            game.RunOneFrame();
            Assert.False(game.IsExiting);
            // The assertion just above shows the game keeps running while A remains; popping the
            // last state is what ends it.
            game.PopState();

            Assert.Equal(new[] { "A.Enter", "A.Pause", "B.Enter", "B.Update", "B.Exit", "A.Resume", "A.Update", "A.Exit" }, log);
            Assert.True(game.IsExiting);
        }

        [Fact]
        public void InputCountsHeldUpdatesAndClicksOnlyOnTheFirst()
        {
            Harness h = new Harness(null);
            // RecenterMouse is static, and Harness's constructor does not reset it, so it stays
            // false for any later test in the same run.
            XNAInput.RecenterMouse = false;
            Keyboard.SetKey(Keys.W, true);
            Mouse.SetButton(0, ButtonState.Pressed);
            h.Frames(1);
            Assert.True(h.Game.Input.KeyClicked(Keys.W));
            Assert.True(h.Game.Input.MouseClicked(0));
            h.Frames(2);
            // The count is the number of updates the key has been held: one frame plus two more
            // gives 3, and KeyClicked is true only on the first of them.
            Assert.Equal(3, h.Game.Input.KeyPressCode(Keys.W));
            Assert.False(h.Game.Input.KeyClicked(Keys.W));
            Assert.Equal(3, h.Game.Input.MousePressCode(0));
            Assert.Contains(Keys.W, h.Game.Input.Keys);

            Keyboard.SetKey(Keys.W, false);
            Mouse.SetButton(0, ButtonState.Released);
            h.Frames(1);
            // One update after release, the key's count and the mouse button's count are both back
            // to 0.
            Assert.Equal(0, h.Game.Input.KeyPressCode(Keys.W));
            Assert.Equal(0, h.Game.Input.MousePressCode(0));
        }

        [Fact]
        public void SceneDrawsOpaqueNearToFarThenTransparentFarToNear()
        {
            new Harness(null);
            // With the camera at the origin, the opaque objects are 10 and 50 away and the glass
            // ones 5 and 80, so the expected order is opaque near to far (10, 50), then
            // transparent far to near (80, 5).
            XNACameraManager.ActiveCamera.Position = Vector3.Zero;
            XNAObject near = new XNAObject { Position = new Vector3(0, 0, -10) };
            XNAObject far = new XNAObject { Position = new Vector3(0, 0, -50) };
            XNAObject glassNear = new XNAObject { Position = new Vector3(0, 0, -5), Transparent = true };
            XNAObject glassFar = new XNAObject { Position = new Vector3(0, 0, -80), Transparent = true };
            List<XNAObject> order = new List<XNAObject> { glassNear, far, glassFar, near };

            // The scene graph object serves as the comparer for the sort.
            order.Sort(new XNABasicSceneGraph());

            Assert.Equal(new[] { near, far, glassFar, glassNear }, order);
        }

        [Fact]
        public void RayFromTheViewportCentrePointsAlongTheCameraForward()
        {
            new Harness(null);
            XNACamera camera = XNACameraManager.ActiveCamera;
            camera.Position = new Vector3(10, 20, 30);
            camera.Rotate(Vector3.UnitY, 0.7f);
            camera.Rotate(Vector3.UnitX, -0.4f);

            Ray ray = camera.CreateRayFromPos(camera.Viewport.Width / 2, camera.Viewport.Height / 2);

            Vector3 forward = camera.GetCameraForward();
            // The ray through the centre pixel must point along the camera's forward vector, with
            // the dot product checked to 4 places, and start at the camera, checked to 3 places.
            Assert.Equal(1f, Vector3.Dot(ray.Direction, forward), 4);
            Assert.Equal(0f, Vector3.Distance(ray.Position, camera.Position), 3);

            // A point on the ray through a pixel is drawn back at that pixel.
            ray = camera.CreateRayFromPos(600, 150);
            // The point 20 units along the ray through pixel (600, 150) is projected back, and
            // each screen coordinate must equal the pixel when rounded to one decimal.
            Vector3 vScreen = camera.WorldToScreen(ray.Position + ray.Direction * 20);
            Assert.Equal(600f, vScreen.X, 1);
            Assert.Equal(150f, vScreen.Y, 1);
        }

        class RampTerrain : XNATerrain
        {
            // A 2 by 2 height map over a 100 unit square: 0 on the left column, 255 on the right.
            public RampTerrain() : base("Land", 100, 40, 1, "Color", "Detail", "Detail2")
            {
                // The size field and the size given to SetConstantsUsingTextureSize are both 2,
                // matching the two rows of the map.
                m_iHeightMapSize = 2;
                m_HeightMap = new byte[][] { new byte[] { 0, 0 }, new byte[] { 255, 255 } };
                SetConstantsUsingTextureSize(2);
            }
        }

        [Fact]
        public void TerrainHeightBlendsTheFourSurroundingSamples()
        {
            RampTerrain terrain = new RampTerrain();
            // Height map x = 0.5: halfway between the 0 and 255 columns.
            Assert.Equal(20f, terrain.GetHeightAt(-25, -50), 3);
            // At x -50 the lookup sits on the 0 column, so the height is 0.
            Assert.Equal(0f, terrain.GetHeightAt(-50, -50), 3);
            terrain.Position = new Vector3(0, 7, 0);
            // World x 0 lands on the 255 column, which maps to 40, as the halfway case of 20
            // shows; the terrain's Position.Y of 7 is added on top, giving 47.
            Assert.Equal(47f, terrain.GetHeightAt(0, -50), 3);
        }
    }
}
