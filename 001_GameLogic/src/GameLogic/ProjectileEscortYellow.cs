/*
 * Yellow plasma bolt that flies in a straight line along its starting rotation. It damages the
 * first collider it touches other than its shooter, or bursts when it goes below the terrain, and
 * in either case spawns an explosion. Instances are reused through a static free list. Create
 * takes one from the list or builds a new one, and OnDestroyed removes the scene nodes and puts
 * the object back through Next. Direction and distance travelled are reset in OnCreated, so a
 * reused bolt picks up its new rotation only when it is added to the simulation again.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

using XNAEngine;
using XNAObjects = XNAEngine.XNAObjects;
using XNAScene = XNAEngine.XNAScene;


namespace GameLogic
{
    internal class ProjectileEscortYellow : Object
    {
        /// <summary>
        /// At 300 units per second over a 300 unit range, a bolt lives about one second.
        /// </summary>
        public const float ProjectileYellowRange = 300;
        public const float ProjectileYellowSpeed = 300;
        private XNAScene.IXNASceneNode m_node;
        private XNAScene.IXNASceneNode m_nodeFlare;
        private XNAObjects.XNABillboardQuad m_quad = new XNAObjects.XNABillboardQuad("Resources/YellowFlare");
        private XNAObjects.XNAModel m_model = new XNAObjects.XNAModel("Resources/YellowBolt");
        private float m_fPower = 1.0f;
        /// <summary>
        /// Head of the free list; entries are linked through the Next field inherited from Object.
        /// </summary>
        protected static ProjectileEscortYellow Allocator = null;

        private ICollider m_colliderSource;
        private Vector3 m_vDir;
        private float m_fTotalDist;

        /// <summary>
        /// Private, so bolts come only from Create. Shaders, transparency and flare size are set
        /// only here, and reused bolts keep them.
        /// </summary>
        private ProjectileEscortYellow(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
        {
            m_model.Position = vPos;
            m_model.Rotation = qDir; 
            m_colliderSource = colliderSource;
            m_fPower = fPower;
            m_model.Transparent = true;
            m_model.SetShader("PlasmaBoltShader");
            m_quad.Transparent = true;
            m_quad.SetShader("PlasmaBoltShader");
            m_quad.Scaling.X = 11;
            m_quad.Scaling.Y = 11;
            m_quad.Scaling.Z = 11;
        }

        public static ProjectileEscortYellow Create(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
        {
            ProjectileEscortYellow p;
            if (ProjectileEscortYellow.Allocator != null)
            {
                p = ProjectileEscortYellow.Allocator;
                // Takes the head off the free list; only position, rotation, power and source are
                // reassigned.
                ProjectileEscortYellow.Allocator = (ProjectileEscortYellow)p.Next;
                p.m_model.Position = vPos;
                p.m_model.Rotation = qDir;
                p.m_fPower = fPower;
                p.m_colliderSource = colliderSource;
            }
            else
            {
                p = new ProjectileEscortYellow(vPos, qDir, fPower, colliderSource);
            }
           
            return p;
        }
        

        public void Destroy()
        {
            // Pushes this bolt onto the head of the free list. It is called from OnDestroyed after
            // both scene nodes are removed.
            Next = ProjectileEscortYellow.Allocator;
            ProjectileEscortYellow.Allocator = this;
        }

        public override void Update()
        {
            // At 1/60 s per frame the bolt moves 5 units each update.
            m_model.Position += m_vDir * Simulation.Singleton.UpdateSeconds * ProjectileYellowSpeed;
            m_model.FaceCameraConstrained(m_vDir);
            m_fTotalDist += Simulation.Singleton.UpdateSeconds * ProjectileYellowSpeed;
            m_quad.Position = m_model.Position;
            m_quad.FaceCamera();
            // Removal is only requested here; the rest of Update still runs, so a bolt at the end
            // of its range can still hit something this frame.
            if (m_fTotalDist > ProjectileYellowRange)
            {
                Simulation.Singleton.Remove(this);
            }

            bool bExploded = false;
            float offset = 0.0f;
            //find our if we hit an object
            ICollider collider = Simulation.Singleton.TestCollision(m_model.Position);
            bool bSoft = true;
            // Ignores its own shooter, so a bolt that starts inside the firing ship does not hit
            // it.
            if (null != collider && collider != m_colliderSource)
            {
                // Assumes that every collider returned is an Object.
                Object buddy = (Object)collider;
                buddy.OnDamage(m_fPower, (Object)m_colliderSource);
                bExploded = true;
                // Object hits play the full shockwave; only terrain bursts play the soft one.
                bSoft = false;
            }

            //check if we hit the terrain
            float height = Simulation.Terrain.GetHeightAt(m_model.Position.X, m_model.Position.Z);
            if (m_model.Position.Y < height)
            {
                bExploded = true;
                // Raises the explosion 5 units because the bolt is already below the ground
                // surface.
                offset = 5.0f;
            }

            //if we exploded
            if (bExploded)
            {
                Simulation.Singleton.Remove(this);
                // bSoft is false whenever an object was hit, even if the bolt also went below the
                // terrain that frame.
                Explosion exp = Explosion.Create(10, 10, bSoft);
                Vector3 v = GetObject().Position;
                v.Y += offset;
                exp.GetObject().Position = v;
                exp.GetObject().Rotation = GetObject().Rotation;
                Simulation.Singleton.Add(exp);
            }
        }

        public override void OnCreated()
        {
            // Direction comes from the rotation given at Create time, so every bolt flies
            // straight.
            m_vDir = Vector3.Transform(Vector3.UnitZ, Matrix.CreateFromQuaternion(m_model.Rotation));
            m_node = Simulation.Singleton.Scene.AddObject(m_model);
            // Resets the distance that reused bolts still carry from their earlier flight.
            m_fTotalDist = 0;
            m_nodeFlare = Simulation.Singleton.Scene.AddObject(m_quad);
        }

        public override void OnDestroyed()
        {
            Simulation.Singleton.Scene.RemoveObject(m_node);
            Simulation.Singleton.Scene.RemoveObject(m_nodeFlare);
            Destroy();
        }

        public override XNAObjects.XNAObject GetObject()
        {
            return m_model;
        }

       
    }
}
