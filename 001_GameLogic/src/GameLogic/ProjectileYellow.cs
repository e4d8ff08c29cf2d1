/*
 * Moves a pooled yellow plasma bolt along a straight line on each update. It damages the first
 * collider it meets other than its shooter, or explodes on the terrain, and it removes itself
 * after travelling its range. Instances come from a static free list: Create reuses one when
 * available, and OnDestroyed removes the scene nodes and pushes the instance back through Destroy.
 * OnCreated recomputes the flight direction, clears the travelled distance and adds the model and
 * flare to the scene, so it must run before Update on both new and reused instances.
 */
using System;
using Microsoft.Xna.Framework;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;

namespace GameLogic
{
	class ProjectileYellow : GameLogic.Object
	{
        /// <summary>
        /// A reused instance keeps its constructor setup, such as the shaders and the quad scale.
        /// Only position, rotation, power and shooter are reset here.
        /// </summary>
        public static ProjectileYellow Create(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
        {
            ProjectileYellow ret;

            if (Allocator != null)
            {
                ret = Allocator;
                Allocator = (ProjectileYellow)ret.Next;

                ret.m_model.Position = vPos;
                ret.m_model.Rotation = qDir;
                ret.m_fPower = fPower;
                
                ret.m_colliderSource = colliderSource;
            }
            else
                ret = new ProjectileYellow(vPos, qDir, fPower, colliderSource);

            return (ret);
        }

        /// <summary>
        /// Pushes this instance onto the head of the free list, linked through Next. It must not be
        /// used again until Create hands it out.
        /// </summary>
        public void Destroy()
        {
            Next = Allocator;
            Allocator = this;
        }

        private ProjectileYellow(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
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

        // update pos
        // check collision
        public override void Update()
        {
            // At speed 150 and range 300, a bolt lives about 2 seconds of simulation time.
            m_model.Position += m_vDir * Simulation.Singleton.UpdateSeconds * ProjectileYellowSpeed;
            m_model.FaceCameraConstrained(m_vDir);

            m_fTotalDist += Simulation.Singleton.UpdateSeconds * ProjectileYellowSpeed;

            m_quad.Position = m_model.Position;
            m_quad.FaceCamera();

            if (m_fTotalDist > ProjectileYellowRange)
            {
                Simulation.Singleton.Remove(this);
            }

            bool bExploded = false;
            float fHeightOffset = 0;

            // test collision
            ICollider colliderTest = Simulation.Singleton.TestCollision(m_model.Position);
            bool bSoft = true;
            // Skipping the source collider keeps the bolt from damaging the object that fired it.
            if (colliderTest != null && colliderTest != m_colliderSource)
            {
                GameLogic.Object obj = (GameLogic.Object)colliderTest;
                obj.OnDamage(m_fPower, (GameLogic.Object)m_colliderSource);
                bExploded = true;
                // bSoft ends up true only for ground impacts, and false when an object was hit.
                bSoft = false;
            }

            // test ground collision
            float fHeight = Simulation.Terrain.GetHeightAt(m_model.Position.X, m_model.Position.Z);
            if (m_model.Position.Y < fHeight)
            {
                bExploded = true;
                // Explosions from ground hits are raised 5 units above the impact point.
                fHeightOffset = 5;
            }

            if (bExploded)
            {
                Simulation.Singleton.Remove(this);

                // Create Explosion
                Explosion explosion = Explosion.Create(10, 10, bSoft);
                Vector3 vPos = GetObject().Position;
                vPos.Y += fHeightOffset;
                explosion.GetObject().Position = vPos;
                explosion.GetObject().Rotation = GetObject().Rotation;
                Simulation.Singleton.Add(explosion);

            }
        }

        public override void OnCreated()
        {
            // Rotating local +Z by the model's rotation gives the forward direction, which stays
            // fixed for the whole flight.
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
        
        public override XNAObject GetObject()
        {
            return m_model;
        }

        protected static ProjectileYellow Allocator = null;

        XNABillboardQuad m_quad = new XNABillboardQuad("Resources/YellowFlare");
        XNAModel m_model = new XNAModel("Resources/YellowBolt");
        IXNASceneNode m_node;
        IXNASceneNode m_nodeFlare;

        float m_fPower = 1.0f;

        public const float ProjectileYellowRange = 300.0f;
        public const float ProjectileYellowSpeed = 150.0f;

        ICollider m_colliderSource;

        Vector3 m_vDir;

        float m_fTotalDist = 0;
	}
}
