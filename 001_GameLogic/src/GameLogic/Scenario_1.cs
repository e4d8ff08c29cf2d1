/*
 * Builds the first scenario's world and returns the player's hover tank as the object to control.
 * Init clears the shared Knowledge state and adds the skybox and terrain to the scene. It then
 * loads the scenario data and places truck depots, path nodes, towers and the tank from it. Depot
 * and start positions are converted from terrain texture coordinates to world space, while path
 * node points are used directly as world X and Z.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using XNAEngine;
using GameLogic;
using XNAEngine.XNAObjects;

namespace GameLogic
{
    /// <summary>
    /// The skeleton of the first scenario
    /// </summary>
    public partial class Scenario_1 : Scenario
    {
        private const float CalmBeforeStorm = 5f; // seconds

        private State m_state = State.ReleasingConvoy;
        private float m_fCalmBeforeStorm = 0f;
        private int m_iMinUFOs = 2;
        private int m_iConvoysCleared = 0;
        private int m_iTotalTrucksLaunched = 0;
        private bool m_bBriefingDisplayed = false;
        private bool m_bHelpDisplayed = false;
        private bool m_bCleanup = false;

        public Scenario_1()
        {
            m_skybox = new XNASkybox(m_skyBasic);
        }

        public override ControllableObject Init()
        {
            Vector3 vec;
            // Clears shared knowledge before this scenario writes its start point, depots, path
            // matrix and UFO spawn point into it.
            Knowledge.Singleton.Reset();
            Scenario.m_bOverPower = false;

            // Initialise the skybox
            m_skybox.SetShader("SkyBox");
            m_nodeSkybox = Simulation.Singleton.Scene.AddObject(m_skybox);

            // Initialise the terrain
            m_terrain = new XNATerrain("Resources/Land",
                2000.0f,
                200.0f,
                10,
                "Resources/Land_texture",
                "Resources/Terrain_detail",
                "Resources/DirtDetail");
            m_terrain.SetShader("BasicTerrainShader");
            m_terrain.ObjectColor = new Vector4(0.34f, 0.17f, 0.11f, 1.0f); // Earth
            m_nodeTerrain = Simulation.Singleton.Scene.AddObject(m_terrain);
            m_terrain.Position = new Vector3(0.0f, 0.0f, 0.0f);
            // Published through Simulation so that the TextureToWorld and GetHeightAt calls below
            // use this terrain.
            Simulation.Terrain = m_terrain;

            // Add the objects specified by this scenario to the game world.
            RawResources.Scenario1.Load();
            Knowledge.Singleton.StartPoint = Simulation.Terrain.TextureToWorld(RawResources.Scenario1.StartPos);

            // Lots of truck depots
            foreach (Point p in RawResources.Scenario1.TruckDepots)
            {
                TruckDepot dep = new TruckDepot();
                dep.GetObject().Position = Simulation.Terrain.TextureToWorld(p);
                Simulation.Singleton.Add(dep);
            }
            Knowledge.Singleton.SetupTruckDepots();

            foreach (Point p in RawResources.Scenario1.PathNodes)
            {
                // The name is built from the coordinates, so two entries with the same point get
                // the same name; for example (120, 45) gives "__pathnode__120_45".
                string nodeName = "__pathnode__" + p.X + "_" + p.Y;
                PathNode pn = new PathNode(nodeName);
                vec.X = p.X;
                vec.Z = p.Y;
                // Each node sits 10 units above the terrain height at its X and Z.
                vec.Y = Simulation.Terrain.GetHeightAt(vec.X, vec.Z) + 10;
                pn.GetObject().Position = vec;
                Simulation.Singleton.Add(pn);
            }
            // Queued adds are applied before the path matrix is built.
            Simulation.Singleton.ApplyAdds();
            Knowledge.Singleton.CreatePathMatrix();

            // All scenarios have the same towers etc - create them now
            SetupPathNodes();
            SetupTowers();

            HoverTank tank = new HoverTank();
            tank.GetObject().Position = Knowledge.Singleton.StartPoint;
            // Adds a quarter turn (Pi/2 radians) about the vertical axis on top of the tank's
            // current rotation.
            tank.GetObject().Rotation *= Quaternion.CreateFromAxisAngle(Vector3.UnitY, MathHelper.Pi / 2);

            Simulation.Singleton.Add(tank);

            // Stored as given, without the TextureToWorld conversion used for the start point.
            Knowledge.Singleton.UFOSpawnPoint = RawResources.Scenario1.UFOStartPos;
            return tank;
        }
    }
}
