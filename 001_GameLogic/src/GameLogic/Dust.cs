/*
 * Places a transparent dust model, drawn with DustShader, in the scene and keeps it on the ground:
 * OnCreated sets up the model and adds it to the scene graph, Update resets its height to the
 * terrain each frame, and OnDestroyed removes the stored node.
 */
using System;
using Microsoft.Xna.Framework;

using XNAEngine.XNAObjects;

namespace GameLogic
{
    public class Dust : Object
    {
        private XNAModel m_model = new XNAModel("Resources/Dust");
        private XNAEngine.XNAScene.IXNASceneNode m_node;
        
        public Dust() : base()
        {
        }

        public override void Update()
        {
            // terrain following
            Vector3 v = m_model.Position;
            // Simulation.Terrain must be assigned before the first Update.
            v.Y = Simulation.Terrain.GetHeightAt(v.X, v.Z);
            m_model.Position = v;
        }

        public override void OnCreated()
        {
            m_model.Transparent = true;
            m_model.SetShader("DustShader");
            m_model.Scaling = new Vector3(1, 1, 1);
            m_node = Simulation.Singleton.Scene.AddObject(m_model);
        }

        public override void OnDestroyed()
        {
            Simulation.Singleton.Scene.RemoveObject(m_node);
        }

        public override XNAObject GetObject()
        {
            return m_model;
        }
    }
}
