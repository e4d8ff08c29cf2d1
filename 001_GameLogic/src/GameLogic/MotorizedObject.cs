/*
 * Moves a model with a simple vehicle motor. Controllers set a target speed and direction, and
 * each tick ApplyMotor eases the actual speed toward that target and turns the model at a capped
 * rate. Update runs the controller first, then the motor, then clamps the position to the terrain
 * limits. GroundMoveTo caches a path from Knowledge and walks its waypoints. FollowTerrain tilts
 * and places the model on the ground and records the surface normal that LimitHeight uses.
 * Collisions push the object out by half the overlap of the two bounding spheres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using XNAEngine;

namespace GameLogic
{
    public abstract class MotorizedObject : ControllableObject, ICollider, ISelectable
    {
        public Object Target = null;

        protected Vector3 m_vNormal = Vector3.UnitY;
        protected List<Vector3> m_vDebug = new List<Vector3>();

        /// <summary>
        /// Treats surfaces whose normal has Y below 0.8 as too steep. It slides the object along
        /// the normal's horizontal part by current speed times tick length, e.g. speed 20 with a
        /// 0.05 s tick moves it 1 unit.
        /// </summary>
        protected void LimitHeight()
        {
            if (m_vNormal.Y < 0.8f)
            {
                Vector2 vPush = new Vector2(m_vNormal.X, m_vNormal.Z);
                vPush.Normalize();

                float fScale = Math.Abs(m_fSpeed) * Simulation.Singleton.UpdateSeconds;

                GetObject().Position.X += vPush.X * fScale;
                GetObject().Position.Z += vPush.Y * fScale;
            }

        }
        protected Object m_objLastAttacker = null;

        /// <summary>
        /// Sets the current speed directly, bypassing acceleration. The target speed is untouched,
        /// so ApplyMotor then eases back toward it.
        /// </summary>
        public void OnDisablerHit(float fSpeed)
        {
            m_fSpeed = fSpeed;
        }

        protected XNAModel m_model;

        protected Vector3 m_vLastValidUp = Vector3.UnitY;
        protected BoundingSphere m_boundingsphere;

        protected List<Vector3> m_GroundPath = new List<Vector3>();
        /// <summary>
        /// Starts at float.MaxValue, so the first GroundMoveTo call always computes a path.
        /// </summary>
        protected Vector3 m_vGroundPathFinalDest = new Vector3(float.MaxValue);
        protected bool m_bForceGroundRecalc = false;

        protected float m_fMaxForwardSpeed;
        protected float m_fMaxReverseSpeed;
        protected float m_fAcceleration;
        protected float m_fTurnRate;

        protected float m_fTargetSpeed;
        protected Vector3 m_vTargetDir;

        protected float m_fSpeed;

        protected float m_fHitPoints;
        protected float m_fMaxHitPoints;

        public float HitPoints { get { return m_fHitPoints; } }
        public float MaxHitPoints { get { return m_fMaxHitPoints; } }

        /// <summary>
        /// These are defaults that subclasses overwrite, as Truck does in OnCreated. Every
        /// motorized object starts Targetable.
        /// </summary>
        public MotorizedObject()
        {
            Target = null;
            m_boundingsphere.Radius = 5.0f;

            m_fMaxForwardSpeed = 20.0f;
            m_fMaxReverseSpeed = 10.0f;
            m_fAcceleration = 10.0f;
            m_fTurnRate = 1.0f;

            m_fMaxHitPoints = 1.0f;
            m_fHitPoints = m_fMaxHitPoints;

            m_fTargetSpeed = 0.0f;
            m_fSpeed = 0.0f;

            m_vTargetDir = Vector3.UnitZ;
            SetFlag(FlagTypes.Targetable);
        }

        /// <summary>
        /// 80 units, squared to 6400. It serves both as the waypoint arrival radius and as the
        /// destination shift that triggers a new path.
        /// </summary>
        protected const float fMinDistSqr = 80.0f * 80.0f;

        protected void GroundMoveTo(Vector3 vDest)
        {
            // Distances here are planar, so height differences are ignored for both the
            // destination and waypoint checks.
            bool bRecalc = m_bForceGroundRecalc || XNAUtility.GetPlanarDistanceSquared(vDest, m_vGroundPathFinalDest) >= fMinDistSqr;
            if (!bRecalc)
            {
                Vector3 vTarget;

                if (m_GroundPath.Count > 0)
                {
                    if (XNAUtility.GetPlanarDistanceSquared(GetPosition(), m_GroundPath[0]) < fMinDistSqr)
                    {
                        // At most one waypoint is dropped per call, once the unit is within 80
                        // units of it.
                        m_GroundPath.RemoveAt(0);
                    }

                    if (m_GroundPath.Count > 0)
                    {
                        vTarget = m_GroundPath[0];
                    }
                    else
                    {
                        // When the waypoints run out, the unit heads straight for the last
                        // requested destination.
                        vTarget = m_vGroundPathFinalDest;
                    }
                    
                }
                else
                {
                    vTarget = m_vGroundPathFinalDest;
                }

                FacePosition(vTarget);
                GoForward();
            }
            else
            {
                // A recalculating call only builds the path. It neither steers nor changes speed,
                // so driving resumes on the next call.
                m_vGroundPathFinalDest = vDest;
                m_GroundPath = Knowledge.Singleton.CreatePath(GetPosition(), vDest);
                m_bForceGroundRecalc = false;
            }
        }

        protected void AirMoveTo(Vector3 vDest)
        {
            // Within 1 unit of planar distance nothing is changed, so the previous target speed
            // and direction stay in effect.
            const float fMindistSqr = 1.0f;
            if (XNAUtility.GetPlanarDistanceSquared(GetObject().Position, vDest) > fMindistSqr)
            {
                FacePosition(vDest);
                GoForward();
            }
        }

        public override Vector3 GetDir()
        {
            return Vector3.Transform(Vector3.UnitZ, Matrix.CreateFromQuaternion(m_model.Rotation));
        }
        public override void FacePosition(Vector3 vPos)
        {
            FaceDir(vPos - m_model.Position);
        }
        public override void FaceDir(Vector3 v)
        {
            m_vTargetDir = v;
            // Near-zero directions get 1 added to Z before normalising, so facing the current
            // position still yields a valid vector, e.g. (0,0,0) becomes (0,0,1).
            if (m_vTargetDir.LengthSquared() < 0.1f)
            {
                m_vTargetDir.Z += 1.0f;
            }
            m_vTargetDir.Normalize();
        }
        public override void SetSpeed(float fSpeed)
        {
            m_fTargetSpeed = fSpeed;
        }
        public override void Update()
        {
            // Order matters: the controller sets target speed and direction inside base.Update
            // before ApplyMotor moves the model, and the world clamp runs last on the moved
            // position.
            base.Update();

            ApplyMotor();

            // Clamp position to Terrain boundry
            GetObject().Position.X = Math.Max(GetObject().Position.X, Simulation.Terrain.WorldLimits.Left);
            GetObject().Position.X = Math.Min(GetObject().Position.X, Simulation.Terrain.WorldLimits.Right);
            GetObject().Position.Z = Math.Max(GetObject().Position.Z, Simulation.Terrain.WorldLimits.Top);
            GetObject().Position.Z = Math.Min(GetObject().Position.Z, Simulation.Terrain.WorldLimits.Bottom);
        }
        public void ApplyMotor()
        {
            float elapsedSeconds = Simulation.Singleton.UpdateSeconds;

            Vector3 vPosition = m_model.Position;

            // Direction
            Vector3 vDir = Vector3.Transform(Vector3.UnitZ, Matrix.CreateFromQuaternion(m_model.Rotation));

            // Speed
            float fDiff = m_fTargetSpeed - m_fSpeed;

            // Accelerate or decelerate
            if (m_fSpeed < m_fTargetSpeed)
            {
                // Speed changes by acceleration times tick length and stops at the target. For
                // example, acceleration 10 and a 0.1 s tick raise speed from 0 toward 20 by 1.
                m_fSpeed += elapsedSeconds * m_fAcceleration;

                if (m_fSpeed > m_fTargetSpeed)
                {
                    m_fSpeed = m_fTargetSpeed;
                }
            }
            else if (m_fSpeed > m_fTargetSpeed)
            {
                m_fSpeed -= elapsedSeconds * m_fAcceleration;

                if (m_fSpeed < m_fTargetSpeed)
                {
                    m_fSpeed = m_fTargetSpeed;
                }
            }

            // The hard caps apply after acceleration, so targets beyond them are never reached.
            if (m_fSpeed > m_fMaxForwardSpeed) m_fSpeed = m_fMaxForwardSpeed;
            if (m_fSpeed < -m_fMaxReverseSpeed) m_fSpeed = -m_fMaxReverseSpeed;

            float fNewDiff = m_fTargetSpeed - m_fSpeed;
            // Overshot the target
            // Oscillate: moving then target switched to zero then switched back to moving
            // This led to it jittering about the target instead of being at the target
            if ((fDiff < 0.0f && fNewDiff > 0.0f) || (fDiff > 0.0f && fNewDiff < 0.0f))
            {
                // If the gap to the target speed changed sign during this tick, the speed snaps to
                // the target.
                m_fSpeed = m_fTargetSpeed;
            }


            // Move
            vPosition += vDir * m_fSpeed * elapsedSeconds;

            // Turn
            Vector3 vCross = Vector3.Cross(vDir, m_vTargetDir);

            float fLenA = vDir.Length();          
            float fLenB = m_vTargetDir.Length();

            float fLenCross = vCross.Length();

            // Sine of the angle between facing and target direction, taken from the cross product
            // length. It is clamped to 1 because rounding can push it slightly above, and Asin
            // would then return NaN.
            float fSin = fLenCross / (fLenA * fLenB);

            if (fSin > 1.0f)
            {
                fSin = 1.0f;
            }

            float fAngle = (float)Math.Asin(fSin);

            // Near-parallel directions give a negligible cross product, and no rotation is
            // applied.
            if (vCross.LengthSquared() > XNAUtility.Epsilon)
            {
                // The turn per tick is capped at turn rate times tick length. For example, rate 1
                // with a 0.1 s tick allows 0.1 radians, and Asin never exceeds 90 degrees.
                float fTurnAmt = m_fTurnRate * elapsedSeconds;
                if (fAngle > fTurnAmt)
                {
                    fAngle = fTurnAmt;
                }

                m_model.Rotation *= Quaternion.CreateFromAxisAngle(Vector3.Normalize(vCross), fAngle);
            }

            m_model.Position = vPosition;
        }

        public override void GoForward()
        {
            m_fTargetSpeed = m_fMaxForwardSpeed;
        }
        public override void GoBackward()
        {
            m_fTargetSpeed = -m_fMaxReverseSpeed;
        }

        /// <summary>
        /// Sets the target direction to the model's local -X axis; GoLeft below uses +X.
        /// </summary>
        public override void GoRight()
        {
            m_vTargetDir = Vector3.Transform(-Vector3.UnitX, Matrix.CreateFromQuaternion(m_model.Rotation));
        }
        public override void GoLeft()
        {
            m_vTargetDir = Vector3.Transform(Vector3.UnitX, Matrix.CreateFromQuaternion(m_model.Rotation));
        }

        public override XNAObject GetObject()
        {
            return m_model;
        }

        /// <summary>
        /// Only records the damage and the attacker; nothing here reacts to hit points reaching
        /// zero.
        /// </summary>
        public override void OnDamage(float fDamage, Object objInitiator)
        {
            m_fHitPoints -= fDamage;
            m_objLastAttacker = objInitiator;
        }

        /// <summary>
        /// Samples terrain height at four corners of a square whose half-width is the bounding
        /// radius, aligned with the current heading. Forward runs from the back corners' midpoint
        /// to the front midpoint, and up is perpendicular to forward and right. On flat ground at
        /// height 3, forward (0,0,1) and right (1,0,0) give up (0,1,0) and a height of 3.
        /// </summary>
        public void FollowTerrain()
        {
            Vector3 vPos = m_model.Position;

            Vector3 vRight;
            Vector3.Transform(ref XNAUtility.UnitX, ref m_model.Rotation, out vRight);

            Vector3 vUp;
            Vector3.Transform(ref XNAUtility.UnitY, ref m_model.Rotation, out vUp);

            Vector3 vForward;
            Vector3.Transform(ref XNAUtility.UnitZ, ref m_model.Rotation, out vForward);

            // Flattening forward and right keeps the sample square horizontal and preserves
            // heading when the model is already tilted.
            vForward.Y = 0.0f;
            vForward.Normalize();

            vRight.Y = 0.0f;
            vRight.Normalize();

            float fRadius = m_boundingsphere.Radius;

            Vector3 vLeftFront = vPos + vRight * fRadius + vForward * fRadius;
            Vector3 vRightFront = vPos - vRight * fRadius + vForward * fRadius;
            Vector3 vLeftBack = vPos + vRight * fRadius - vForward * fRadius;
            Vector3 vRightBack = vPos - vRight * fRadius - vForward * fRadius;

            vLeftFront.Y = Simulation.Terrain.GetHeightAt(vLeftFront.X, vLeftFront.Z);
            vRightFront.Y = Simulation.Terrain.GetHeightAt(vRightFront.X, vRightFront.Z);
            vLeftBack.Y = Simulation.Terrain.GetHeightAt(vLeftBack.X, vLeftBack.Z);
            vRightBack.Y = Simulation.Terrain.GetHeightAt(vRightBack.X, vRightBack.Z);

            Vector3 vFront = (vLeftFront + vRightFront) / 2.0f;

            vForward = vFront - ((vLeftBack + vRightBack) / 2.0f);
            vForward.Normalize();

            vRight = vLeftBack - vRightBack;

            Vector3.Cross(ref vForward, ref vRight, out vUp);
            vUp.Normalize();

            // Stored for LimitHeight, which pushes the object off steep slopes.
            m_vNormal = vUp;

            // fix forward and up to be orthoganal
            Vector3.Cross(ref vUp, ref vForward, out vRight);
            // Right is recomputed from up and forward, so all three axes are mutually
            // perpendicular before the rotation matrix is built.
            vRight.Normalize();

            Quaternion qSlope = Quaternion.CreateFromRotationMatrix(new Matrix(vRight.X, vRight.Y, vRight.Z, 0,
                                                                               vUp.X, vUp.Y, vUp.Z, 0,
                                                                               vForward.X, vForward.Y, vForward.Z, 0,
                                                                               0,0,0,1));
            m_model.Rotation = qSlope;

            // Set position
            float fAvgHeight = (vFront.Y + vLeftBack.Y + vRightBack.Y) / 3;
            // Height is the mean of the front midpoint and the two back corners, e.g. 2, 4 and 6
            // give 4.
            m_model.Position.X = vPos.X;
            m_model.Position.Y = fAvgHeight;
            m_model.Position.Z = vPos.Z;
        }

        

        

        public virtual void OnCollide(ICollider collider)
        {
            // Example: radii of 5 and 5 with centres 8 apart overlap by 2, so this object moves 1
            // unit directly away from the other.
            float fTotalRadii = m_boundingsphere.Radius + collider.GetBoundingSphere().Radius;
            float fIntersectDistance = fTotalRadii - Vector3.Distance(GetPosition(), collider.GetPosition());

            Vector3 vPush = GetPosition() - collider.GetPosition();
            // If both centres coincide, the push has no direction, so this object is not moved.
            if (vPush == Vector3.Zero)
                return;
            vPush.Normalize();

            m_model.Position += vPush * (fIntersectDistance * 0.5f);
        }

        public BoundingSphere GetBoundingSphere()
        {
            // The sphere centre is refreshed from the model position on each call, and the struct
            // is returned as a copy.
            m_boundingsphere.Center = m_model.Position;
            return m_boundingsphere;
        }

        public Vector3 GetPosition()
        {
            return m_model.Position;
        }
    }
}
