/*
 * Fixed marker in the scene, drawn with the green bolt model and the plasma shader. Its
 * constructor fixes a direction from the starting rotation. Each Update only turns the model
 * toward the camera around that direction. It keeps a collider source but never tests collisions.
 * OnCreated adds the model to the scene and OnDestroyed removes it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

using XNAEngine;
using XNAObjects = XNAEngine.XNAObjects;
using XNAScene = XNAEngine.XNAScene;


namespace GameLogic
{
    internal class Marker : Object
    {
        private XNAScene.IXNASceneNode m_node;
        private XNAObjects.XNAModel m_model = new XNAObjects.XNAModel("Resources/GreenBolt");

        private ICollider m_colliderSource;
        private Vector3 m_vDir;

        public Marker(Vector3 vPos, Quaternion qDir, ICollider colliderSource)
        {
            m_model.Position = vPos;
            m_model.Rotation = qDir;
            m_colliderSource = colliderSource;
            // The model's local +Z rotated by qDir. For example, the identity rotation gives
            // (0,0,1).
            m_vDir = Vector3.Transform(Vector3.UnitZ, Matrix.CreateFromQuaternion(m_model.Rotation));
            m_vDir.Normalize();
        }



        public override void Update()
        {
            // The model turns to face the camera but stays lined up with the fixed direction.
            m_model.FaceCameraConstrained(m_vDir);
        }

        public override void OnCreated()
        {
            m_model.Transparent = true;
            m_node = Simulation.Singleton.Scene.AddObject(m_model);
            m_model.SetShader("PlasmaBoltShader");
        }

        public override void OnDestroyed()
        {
            Simulation.Singleton.Scene.RemoveObject(m_node);
        }

        public override XNAObjects.XNAObject GetObject()
        {
            return m_model;
        }
    }
}
