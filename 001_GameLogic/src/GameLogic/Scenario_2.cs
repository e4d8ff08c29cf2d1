using Microsoft.Xna.Framework;
using XNAEngine;
using XNAEngine.XNAObjects;

namespace GameLogic {
    public partial class Scenario_2 : Scenario {

        const float CalmBeforeStorm = 5.0f;
        private State m_state = State.ReleasingConvoy;

        private float m_fCalmBeforeStorm = 0.0f;                // The player can prepare for a while before the convoy / enemy gets to them.
        private int m_iMinUFOs   = 2;
        private int m_iConvoysCleared = 0;
        private int m_iTotalTrucksLaunched = 0;
        private bool m_bBriefingDisplayed = false;
        private bool m_bHelpDisplayed = false;
        private bool m_bCleanup = false;

        public Scenario_2() {

            m_skybox = new XNASkybox(Scenario.m_skyBasic);

        }

        public override ControllableObject Init() {

            Vector3 vPos = default(Vector3);
            // Clears state left by an earlier scenario before this one fills it again.
            Knowledge.Singleton.Reset();

            // Setup skybox first. Skybox must be updated *before* terrain.
            m_skybox.SetShader("SkyBox");
            m_nodeSkybox = Simulation.Singleton.Scene.AddObject(m_skybox);

            // Setup terrain.
            m_terrain = new XNATerrain("Resources/LandTut", 2000, 200, 10, "Resources/LandTut_texture", "Resources/Terrain_detail", "Resources/DirtDetail");
            m_terrain.SetShader("BasicTerrainShader");
            m_terrain.ObjectColor = new Vector4(0.34f, 0.17f, 0.11f, 1f);
            m_nodeTerrain = Simulation.Singleton.Scene.AddObject(m_terrain);
            m_terrain.Position = new Vector3(0, 0, 0);
            Simulation.Terrain = m_terrain;

            RawResources.Scenario2.Load();
            Knowledge.Singleton.StartPoint = RawResources.Scenario2.StartPos;

            // Setup truck depots.
            foreach (Point xz in RawResources.Scenario2.TruckDepots) {

                TruckDepot depot = new TruckDepot();
                // The depot's Y stays at 0 whatever the terrain height; the point's Y supplies Z.
                depot.GetObject().Position = new Vector3(xz.X, 0, xz.Y);
                Simulation.Singleton.Add(depot);

            }

            // Runs only after every depot has been added.
            Knowledge.Singleton.SetupTruckDepots();

            // Each route point becomes a path node named from its X and Z, so two points with the
            // same coordinates get the same name.
            foreach (Point xz in RawResources.Scenario2.PathNodes) {

                string s = "__pathnode__" + xz.X + "_" + xz.Y;
                PathNode p = new PathNode(s);

                vPos.X = xz.X;
                vPos.Z = xz.Y;
                // Nodes float 10 units above the terrain surface, so the terrain must already be
                // set on Simulation; a point at ground height 35 gets Y = 45.
                vPos.Y = Simulation.Terrain.GetHeightAt(vPos.X, vPos.Z) + 10;

                p.GetObject().Position = vPos;

                Simulation.Singleton.Add(p);

            }

            // Objects added above are only queued; applying them here makes the depots and path
            // nodes part of the simulation before the path matrix is built from them.
            Simulation.Singleton.ApplyAdds();

            // Now update the path lookup matrix.
            Knowledge.Singleton.CreatePathMatrix();
            SetupPathNodes();
            SetupTowers();

            // Add the currently controlled combatant. Hover tank.
            ControllableObject tank = new HoverTank();
            tank.GetObject().Position = Knowledge.Singleton.StartPoint;
            // Turns the tank a quarter turn (90 degrees) about the vertical axis from its default
            // facing.
            tank.GetObject().Rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.PiOver2);
            Simulation.Singleton.Add(tank);

            // Don't setup the camera directly. GameState will set the camera nicely.

            // Set where the UFO will spawn (used once in Scenario.Update).
            Knowledge.Singleton.UFOSpawnPoint = RawResources.Scenario2.UFOStartPos;

            return tank;
        }
    }
}
