/*
 * Red plasma bolt that moves at 300 units per second along the rotation it was given. It deals
 * damage to the first collider it hits, other than its source, or bursts on terrain, and then adds
 * an explosion to the simulation. Bolts are reused through a static free list linked by Next.
 * Create takes a bolt from the list or builds one and marks it live, and Destroy, called from
 * OnDestroyed, returns it. The live flag lets each bolt be returned only once per Create, and a
 * second return throws. OnCreated recomputes direction and resets distance, so reused bolts behave
 * like new ones.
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
    internal class ProjectileRed : Object
    {
        public const float ProjectileRedRange = 300;
        public const float ProjectileRedSpeed = 300;
        private XNAScene.IXNASceneNode m_node;
        private XNAScene.IXNASceneNode m_nodeFlare;
        private XNAObjects.XNABillboardQuad m_quad = new XNAObjects.XNABillboardQuad("Resources/RedFlare");
        private XNAObjects.XNAModel m_model = new XNAObjects.XNAModel("Resources/RedBolt");
        private float m_fPower = 1.0f;
        /// <summary>
        /// Free list head; a null value means Create must build a new bolt.
        /// </summary>
        protected static ProjectileRed Allocator = null;
        /// <summary>
        /// True from Create until Destroy returns the bolt to the free list.
        /// </summary>
        private bool bLive = false;
        
        private ICollider m_colliderSource;
        private Vector3 m_vDir;
        private float m_fTotalDist;

        /// <summary>
        /// Only Create calls this. Shader, transparency and the 11-unit flare size are set once and
        /// survive reuse.
        /// </summary>
        private ProjectileRed(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
        {
            m_model.Position = vPos;
            m_model.Rotation = qDir;
            m_colliderSource = colliderSource;
            m_model.Transparent = true;
            m_model.SetShader("PlasmaBoltShader");
            m_quad.Transparent = true;
            m_quad.SetShader("PlasmaBoltShader");
            m_quad.Scaling.X = 11;
            m_quad.Scaling.Y = 11;
            m_quad.Scaling.Z = 11;
            m_fPower = fPower;
        }

        public static ProjectileRed Create(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
        {
            ProjectileRed p;
            if (ProjectileRed.Allocator != null)
            {
                p = ProjectileRed.Allocator;
                ProjectileRed.Allocator = (ProjectileRed)p.Next;
                p.m_model.Position = vPos;
                p.m_model.Rotation = qDir;
                p.m_fPower = fPower;
                p.m_colliderSource = colliderSource;
            }
            else
            {
                p = new ProjectileRed(vPos, qDir, fPower, colliderSource);
            }
            // Set on both the reused and the new path, so Destroy accepts the bolt exactly once.
            p.bLive = true;
            return p;
        }

        public void Destroy()
        {
            // A second Destroy without a Create between them throws instead of putting the bolt on
            // the list twice.
            if (bLive)
            {
                Next = ProjectileRed.Allocator;
                ProjectileRed.Allocator = this;
                bLive = false;
            }
            else
            {
                throw new Exception("Double");
            }
        }

        public override void Update()
        {
            // Distance per update is speed times frame seconds, for example 300 × 0.02 = 6 units.
            m_model.Position += m_vDir * Simulation.Singleton.UpdateSeconds * ProjectileRedSpeed;
            m_model.FaceCameraConstrained(m_vDir);
            m_fTotalDist += Simulation.Singleton.UpdateSeconds * ProjectileRedSpeed;
            m_quad.Position = m_model.Position;
            m_quad.FaceCamera();
            // The removal request does not return, so the collision and terrain tests below still
            // run this frame.
            if (m_fTotalDist > ProjectileRed.ProjectileRedRange)
            {
                Simulation.Singleton.Remove(this);
            }

            bool bExploded = false;
            float offset = 0.0f;
            //find our if we hit an object
            ICollider collider = Simulation.Singleton.TestCollision(m_model.Position);
            bool bSoft = true;
            // A hit on the bolt's own source is ignored; any other collider is cast to Object and
            // damaged.
            if (null != collider && collider != m_colliderSource)
            {
                Object buddy = (Object)collider;
                buddy.OnDamage(m_fPower, (Object)m_colliderSource);
                bExploded = true;
                // Only terrain bursts play the soft shockwave; a hit on an object plays the full one.
                bSoft = false;
            }

            //check if we hit the terrain
            float height = Simulation.Terrain.GetHeightAt(m_model.Position.X, m_model.Position.Z);
            // Compares against the terrain height under the bolt's X and Z position.
            if (m_model.Position.Y < height)
            {
                bExploded = true;
                // Lifts the explosion 5 units above the point where the bolt went below the
                // terrain.
                offset = 5.0f;
            }

            //if we exploded
            if(bExploded)
            {
                Simulation.Singleton.Remove(this);
                // The explosion takes the bolt's position plus any terrain offset, and the bolt's
                // rotation.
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
            // Rotates +Z by the bolt's rotation; the speed applied in Update assumes this is a
            // unit-length vector.
            m_vDir = Vector3.Transform(Vector3.UnitZ, Matrix.CreateFromQuaternion(m_model.Rotation));
            m_node = Simulation.Singleton.Scene.AddObject(m_model);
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
