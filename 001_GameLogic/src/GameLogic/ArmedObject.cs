/*
 * Gives a motorized unit named weapon mounts and an automatic combat loop. Attached items live in
 * the Mounts dictionary. Attaching sends each one the mount normal and this object as parent
 * before OnCreated, and AimAt and FireAt messages received here go out to every attached item.
 * Update runs the inherited motion chain first and then counts down the weapon and scan timers.
 * Control drops queued commands and runs AirCombat, which picks a target with a rate-limited
 * nearest-enemy scan, chases it and sends FireAt once it is inside weapon range.
 */
using System;
using System.Collections.Generic;
using XNAEngine.XNAScene;
using Microsoft.Xna.Framework;

namespace GameLogic
{
    public abstract class ArmedObject : MotorizedObject, IController
    {
        /// <summary>
        /// One weapon slot. Position is an offset in this object's local frame, rotated by the
        /// parent's rotation in UpdateMounts. Normal is sent to the attachment as SetNormal when it
        /// is attached.
        /// </summary>
        public class Mount
        {
            public Vector3 Position;
            public Vector3 Normal;
            public float MaxAngle;
            public Attachment Attachment;
            public Point IconOffset;
        }
        /// <summary>
        /// Keyed by mount name. Attach throws KeyNotFoundException for a name that is not present,
        /// so a mount must be added here before anything is attached to it.
        /// </summary>
        public Dictionary<String, Mount> Mounts = new Dictionary<string, Mount>();

        public string UpgradeBackdrop = "";

        public void Attach(string sMount, Attachment obj)
        {
            Mount mount = Mounts[sMount];

            // An occupied slot is replaced: the old attachment gets OnDestroyed before the new one
            // takes its place.
            if (mount.Attachment != null)
            {
                mount.Attachment.OnDestroyed();
            }

            mount.Attachment = obj;
            // Normal and parent are sent before OnCreated, so the attachment already has both when
            // OnCreated runs.
            obj.OnMessage(Message.SetNormal, mount.Normal);
            obj.OnMessage(Message.SetParent, this);
            obj.OnCreated();
        }

        public void Detach(Attachment obj)
        {
            // Only the first mount holding obj is cleared. If obj is on no mount, nothing happens
            // and OnDestroyed is not called.
            String key = null;
            foreach (var mount in Mounts)
            {
                if (mount.Value.Attachment == obj)
                {
                    key = mount.Key;
                    break;
                }
            }
            if (key != null)
            {
                obj.OnDestroyed();
                Mounts[key].Attachment = null;
            }
        }

        public void DetachAll()
        {
            foreach (var mount in Mounts.Values)
            {
                if (mount.Attachment != null)
                {
                    mount.Attachment.OnDestroyed();
                }
            }
            // Removes the mounts themselves, not just their attachments. After this, Attach with
            // any earlier mount name throws until that mount is added again.
            Mounts.Clear();
        }

        protected void UpdateMounts()
        {
            foreach (var mount in Mounts.Values)
            {
                if (mount.Attachment != null)
                {
                    // Example: a parent at (10,0,5) with identity rotation and a mount offset of
                    // (0,2,0) places the attachment at (10,2,5).
                    mount.Attachment.GetObject().Position = GetObject().Position + Vector3.Transform(mount.Position, GetObject().Rotation);

                    mount.Attachment.Update();
                }
            }
        }

        protected void SendMountMessage(Message message, object obj)
        {
            foreach (var mount in Mounts.Values)
            {
                if (mount.Attachment != null)
                {
                    mount.Attachment.OnMessage(message, obj);
                }
            }
        }

        protected float m_fWeaponCooldown = 0.0f;
        protected float m_fScanCooldown = 0.0f;

        protected float m_fScanInterval = 3.0f;
        public Object m_oTarget = null;
        protected float m_fRange;
        protected float m_fSearchRange;

        public bool CanFire()
        {
            return m_fWeaponCooldown <= 0.0f;
        }
        public bool CanScan()
        {
            return m_fScanCooldown <= 0.0f;
        }

        public override void Update()
        {
            base.Update();

            // Timers only decrement while positive, so they can end slightly below zero.
            // ScanForTargets adds the interval to that value, e.g. -0.1 + 3 gives 2.9 seconds
            // until the next scan.
            if (m_fWeaponCooldown > 0.0f)
            {
                m_fWeaponCooldown -= Simulation.Singleton.UpdateSeconds;
            }
            if (m_fScanCooldown > 0.0f)
            {
                m_fScanCooldown -= Simulation.Singleton.UpdateSeconds;
            }
        }

        /// <summary>
        /// A target stays valid only while it exists, still carries the Targetable flag and is
        /// within m_fSearchRange, whatever range the caller scanned with.
        /// </summary>
        protected bool IsValidTarget(Object obj)
        {
            bool bValid = true;

            if (obj == null)
            {
                bValid = false;
            }
            else if (!obj.HasFlag(FlagTypes.Targetable))
            {
                bValid = false;
            }
            else if (Vector3.DistanceSquared(GetObject().Position, obj.GetObject().Position) > m_fSearchRange * m_fSearchRange)
            {
                bValid = false;
            }

            return bValid;
        }
        protected Object ScanForTargets(float fRange)
        {
            Object oRet = null;

            // Returns null without searching while the scan cooldown runs, so a search happens at
            // most once per m_fScanInterval seconds.
            if (CanScan())
            {
                m_fScanCooldown += m_fScanInterval;

                // Only the single closest Targetable object outside this team is considered. If it
                // lies beyond fRange, the scan yields null.
                oRet = Knowledge.Singleton.GetClosestOutsideTeam(GetObject().Position, Team, (int)FlagTypes.Targetable);
                if (oRet != null)
                {
                    if (Vector3.DistanceSquared(oRet.GetObject().Position, GetObject().Position) > fRange * fRange)
                    {
                        oRet = null;
                    }
                }
            }

            return oRet;
        }

        public override void OnMessage(Message message, object obj)
        {
            // Only AimAt and FireAt are handled, both forwarded unchanged to every attachment;
            // other messages are ignored here.
            switch(message)
            {
                case Message.AimAt:
                    {
                        SendMountMessage(message, obj);
                        break;
                    }
                case Message.FireAt:
                    {
                        SendMountMessage(message, obj);
                        break;
                    }
            }
        }

        public override void OnCollide(ICollider collider)
        {
            base.OnCollide(collider);
            // Mounts are repositioned after the collision push, so attachments follow the moved
            // body.
            UpdateMounts();
        }

        protected void ChooseTarget(float fRange)
        {
            Object oTest = ScanForTargets(fRange);

            // A fresh scan result always replaces the target. When the scan is cooling down or
            // finds nothing, a still-valid target is kept, while an invalid one is replaced even
            // by null.
            if (oTest != null || !IsValidTarget(m_oTarget))
            {
                m_oTarget = oTest;
            }
        }

        /// <summary>
        /// Chases the target in a straight line with AirMoveTo. It fires only within m_fRange, a
        /// value separate from the m_fSearchRange used for choosing and keeping targets.
        /// </summary>
        protected void AirCombat(ControllableObject obj)
        {            
            ChooseTarget(m_fSearchRange);

            if (m_oTarget != null)
            {
                AirMoveTo(m_oTarget.GetObject().Position);

                if (Vector3.DistanceSquared(GetObject().Position, m_oTarget.GetObject().Position) < m_fRange * m_fRange)
                {
                    SendMountMessage(Message.FireAt, m_oTarget.GetObject().Position);
                }
            }
            else
            {
                // Without a target only the target speed is zeroed; ApplyMotor then slows the unit
                // at its acceleration rate.
                SetSpeed(0.0f);
            }
        }

        protected void GroundCombat(ControllableObject obj)
        {
            ChooseTarget(m_fSearchRange);

            if (m_oTarget != null)
            {
                GroundMoveTo(m_oTarget.GetObject().Position);

                if (Vector3.DistanceSquared(GetObject().Position, m_oTarget.GetObject().Position) < m_fRange * m_fRange)
                {
                    SendMountMessage(Message.FireAt, m_oTarget.GetObject().Position);
                }
            }
            else
            {
                SetSpeed(0.0f);
            }
        }

        /// <summary>
        /// Fires at targets already within weapon range without moving, and scans only within
        /// m_fRange.
        /// </summary>
        protected void DoOpportunityCombat(ControllableObject obj)
        {
            ChooseTarget(m_fRange);

            if (m_oTarget != null)
            {
                if (Vector3.DistanceSquared(GetObject().Position, m_oTarget.GetObject().Position) < m_fRange * m_fRange)
                {
                    SendMountMessage(Message.FireAt, m_oTarget.GetObject().Position);
                }
            }
        }

        public virtual void Control(ControllableObject obj)
        {
            // Queued commands are dropped every tick, so they never take effect while this
            // controller is active.
            ClearAllCommands();

            AirCombat(obj);
        }
    }
}
