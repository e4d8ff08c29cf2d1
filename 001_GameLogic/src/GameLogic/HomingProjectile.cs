/*
 * Simulates a pooled plasma bolt that flies straight along its spawn rotation, bends toward a live
 * Target at a turn rate that shrinks as it travels, and ends on range, collision or terrain.
 * Create pops a retired instance from a static free list chained through Next, or builds a new
 * one. OnCreated derives the flight direction from the model rotation and adds the bolt and flare
 * to the scene. Each Update steers, moves both visuals and, on a hit, removes the bolt and spawns
 * an Explosion. OnDestroyed takes the visuals out of the scene and pushes the instance back onto
 * the free list.
 */
using System;
using System.Collections.Generic;
using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using Microsoft.Xna.Framework;

namespace GameLogic
{
    class HomingProjectile : Object
    {
        /// <summary>
        /// Distance in world units after which the bolt removes itself; at a speed of 100 units per
        /// second that is about three seconds of flight.
        /// </summary>
        public const float HomingProjectileRange = 300;
        public const float HomingProjectileSpeed = 100;
        /// <summary>
        /// Maximum turn in radians per second at launch, scaled linearly down to zero as the
        /// travelled distance approaches HomingProjectileRange.
        /// </summary>
        public const float TurnRate = 0.02f;

        /// <summary>
        /// Head of the free list of retired bolts, shared by every HomingProjectile and chained
        /// through the inherited Next field.
        /// </summary>
        protected static HomingProjectile Allocator = null;

        XNABillboardQuad m_quad = new XNABillboardQuad("Resources/GreenFlare");
        XNAModel m_model = new XNAModel("Resources/GreenBolt");
        IXNASceneNode m_node = null;
        IXNASceneNode m_nodeFlare = null;
        ICollider m_colliderSource = null;
        Vector3 m_vDir = new Vector3();
        float m_fTotalDist = 0;

        public Object Target = null;

        public static HomingProjectile Create(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
        {
            HomingProjectile Active;
            if (HomingProjectile.Allocator != null)
            {
                Active = HomingProjectile.Allocator;
                HomingProjectile.Allocator = (HomingProjectile)Active.Next;
                Active.m_model.Position = vPos;
                Active.m_model.Rotation = qDir;
                Active.m_fPower = fPower;
                Active.m_colliderSource = colliderSource;
            }
            else
            {
                Active = new HomingProjectile(vPos, qDir, fPower, colliderSource);
            }

            return Active;
        }

        public void Destroy()
        { // Place this instance back in the allocator's free list
            Next = HomingProjectile.Allocator;
            HomingProjectile.Allocator = this;
        }

        float m_fPower = 1;

        private HomingProjectile(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
        {
            m_model.Position = vPos;
            m_model.Rotation = qDir;

            m_colliderSource = colliderSource;

            m_fPower = fPower;

            m_model.Transparent = true;
            m_model.SetShader("PlasmaBoltShader");

            m_quad.Transparent = true;
            m_quad.SetShader("PlasmaBoltShader");
            m_quad.Scaling.X = 11.0f;
            m_quad.Scaling.Y = 11.0f;
            m_quad.Scaling.Z = 11.0f;
        }

        public override void Update()
        {        
            if (Target != null)
            {
                if (Target.Live)
                {
                    // Crossing the flight direction with the vector to the target gives an axis
                    // perpendicular to both, and rotating the direction about that axis by a
                    // positive angle turns it toward the target.
                    Vector3 vCross = Target.GetObject().Position - m_model.Position;
                    
                    Vector3 vCrossOut = Vector3.Cross(m_vDir, vCross);

                    float fLenA = m_vDir.Length();
                    float fLenB = vCross.Length();
                    float fLenC = vCrossOut.Length();
                    float fBottom = (fLenA * fLenB);

                    // |a×b| / (|a||b|) is the sine of the angle between direction and target
                    // vector; rounding can push it just over 1, which would make Asin return NaN,
                    // hence the clamp.
                    float fSin = (fLenC / fBottom);
                    if (fSin > 1)
                    {
                        fSin = 1;
                    }

                    float fTheta = (float)Math.Asin(fSin);

                    // A near-zero cross product means the bolt points straight at or straight away
                    // from the target, so there is no usable axis and no turn is applied.
                    if (vCrossOut.LengthSquared() > XNAUtility.Epsilon)
                    {
                        // Example: after 150 units fScale is 0.02 * (300 - 150) / 300 = 0.01
                        // rad/s; with a 0.02 s update fAngle is 0.0002 rad, and the turn is the
                        // smaller of that and the angle to the target.
                        float fScale = TurnRate * ((HomingProjectileRange - m_fTotalDist) / HomingProjectileRange);
                        float fAngle = fScale * Simulation.Singleton.UpdateSeconds;

                        if (fTheta > fAngle)
                        {
                            fTheta = fAngle;
                        }

                        Quaternion qNew = Quaternion.CreateFromAxisAngle(Vector3.Normalize(vCrossOut), fTheta);

                        Vector3.Transform(ref m_vDir, ref qNew, out m_vDir);
                    }
                }
                else // Target is destroyed, no need for us to keep tracking it then
                {
                    Target = null;
                }
            }

            m_model.Position += m_vDir * Simulation.Singleton.UpdateSeconds * HomingProjectileSpeed;
            m_model.FaceCameraConstrained(m_vDir);

            m_fTotalDist += Simulation.Singleton.UpdateSeconds * HomingProjectileSpeed;

            m_quad.Position = m_model.Position;
            m_quad.FaceCamera();

            // Reaching range only asks the simulation to remove the bolt; the collision and
            // terrain checks below still run in this same update.
            if (m_fTotalDist > HomingProjectileRange)
            {
                Simulation.Singleton.Remove(this);
            }


            bool bDestroy = false;
            float fDestroyHeight = 0;

            ICollider collider = Simulation.Singleton.TestCollision(m_model.Position);
            // The collider that fired the bolt is ignored; any other collider is cast to Object
            // and damaged by m_fPower, with the source passed as the attacker.
            if (collider != null && collider != m_colliderSource)
            {
                Object obj = (Object)collider;
                obj.OnDamage(m_fPower, (Object)m_colliderSource);

                bDestroy = true;
            }

            float fHeight = Simulation.Terrain.GetHeightAt(m_model.Position.X, m_model.Position.Z);
            // Sinking below the terrain height at its X/Z also ends the bolt, and the explosion is
            // then placed 5 units above the bolt's position.
            if (m_model.Position.Y < fHeight)
            {
                bDestroy = true;
                fDestroyHeight = 5.0f;
            }

            if (bDestroy)
            {
                Simulation.Singleton.Remove(this);

                // boom!
                Explosion explosion = Explosion.Create(10, 10, true);

                Vector3 vNewPosDestroy = GetObject().Position;
                vNewPosDestroy.Y += fDestroyHeight;
                explosion.GetObject().Position = vNewPosDestroy;
                explosion.GetObject().Rotation = GetObject().Rotation;

                Simulation.Singleton.Add(explosion);
            }
        }

        public override void OnCreated()
        {
            // Transforming UnitZ by the spawn rotation gives the unit launch direction, so the
            // rotation must already be set by Create or the constructor when this runs.
            m_vDir = Vector3.Transform(Vector3.UnitZ, Matrix.CreateFromQuaternion(m_model.Rotation));

            m_node = Simulation.Singleton.Scene.AddObject(m_model);            
            m_fTotalDist = 0;

            m_nodeFlare = Simulation.Singleton.Scene.AddObject(m_quad);            
        }

        public override void OnDestroyed()
        {
            Simulation.Singleton.Scene.RemoveObject(m_node);
            Simulation.Singleton.Scene.RemoveObject(m_nodeFlare);

            // Clearing Target before returning to the free list keeps a reused bolt from homing on
            // an earlier target.
            Target = null;

            Destroy();
        }

        public override XNAObject GetObject()
        {
            return m_model;
        }
    }
}
