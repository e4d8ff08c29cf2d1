/*
 * Runs one gun turret mounted on a parent object, driven by messages: AimAt and FireAt set the
 * point to face, FireAt also launches a projectile when the heat has cooled, and the two abduct
 * messages turn on a beam toward a target. Update turns the gun toward the aim point, using the
 * mount normal rotated by the parent's rotation as up, cools the heat, and shows the beam only if
 * a beam message arrived since the previous Update, since the beaming flag is cleared at the end
 * of every Update. The beam is three billboards, a stretched beam plus flares at source and
 * target, whose scene nodes are added on first use and removed when beaming stops or the gun is
 * destroyed. The fire sound timestamp is static, so all guns together play the fire sound at most
 * once per MinTimeBeforeSound seconds of game time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using XNAEngine;
using XNAScene = XNAEngine.XNAScene;
using XNAEngine.XNAObjects;

namespace GameLogic
{
    class UFOGun : Attachment
    {
        public const float FiringDelay = 1.0f;
        public const float MinTimeBeforeSound = 0.1f;
        const float MaxBeamWidth = 7.0f;

        /// <summary>
        /// Shared by every gun: holds the latest fire sound cue.
        /// </summary>
        static Cue g_cue = null;
        /// <summary>
        /// Shared game-time stamp of the last fire sound, checked against MinTimeBeforeSound.
        /// </summary>
        static float g_fLastFireSoundTime;
        
        // XNA interface
        XNAObject m_xnaobject = null;
        XNABillboardQuad m_Beam = new XNABillboardQuad("Resources/GreenBeam", false);
        XNAScene.IXNASceneNode m_nodeBeam = null;
        XNABillboardQuad m_BeamImpact = new XNABillboardQuad("Resources/GreenBeamFlare");
        XNAScene.IXNASceneNode m_nodeBeamImpact = null;
        XNABillboardQuad m_BeamSource = new XNABillboardQuad("Resources/GreenBeamFlare");
        XNAScene.IXNASceneNode m_nodeBeamSource = null;
        float m_fBeamWidth = 1.0f;

        // Attach
        Vector3 m_vAimAt;
        Vector3 m_vNormal;
        Object m_Parent;
        float m_fWeaponHeat = 0.0f;  // 0.0f to 1.0f
        float m_fBeamWobble = 0.0f;
        /// <summary>
        /// Set by the abduct messages and cleared at the end of every Update, so the beam stays
        /// visible only while those messages keep coming each frame.
        /// </summary>
        bool m_bBeaming = false;
        Vector3 m_vBeamTarget;
        
        public UFOGun()
        {
            // Each new gun resets the shared stamp, so the next shot from any gun plays its sound
            // at once.
            g_fLastFireSoundTime = float.MinValue;
        }

        public override void OnMessage(Message message, object obj)
        {
            switch (message)
            {
                case Message.AimAt:
                    m_vAimAt = (Vector3)obj;
                    break;
                case Message.FireAt:
                    m_vAimAt = (Vector3)obj;
                    if (CanFire()==true)
                    {
                        // The projectile starts at the gun's own position and rotation, and the
                        // parent is cast to ICollider, so the parent object must implement that
                        // interface.
                        Projectile projectile = Projectile.Create(GetObject().Position,
                                                                        GetObject().Rotation,
                                                                        1.0f,
                                                                        (ICollider)m_Parent);
                        Simulation.Singleton.Add(projectile);
                        
                        // Heat goes from 0 to 1 and Update takes off one frame's seconds at a
                        // time, so the gun can fire again after about a second of simulation time.
                        m_fWeaponHeat++;

                        float SoundTime = Simulation.Singleton.GameTimeSeconds;
                        // If four guns fire in the same frame, only the first passes this check
                        // and the others stay silent.
                        if(SoundTime-g_fLastFireSoundTime>MinTimeBeforeSound)
                        {
                            g_cue = XNASound.Global.PlayAt("Fire2", GetObject().Position);
                            g_fLastFireSoundTime = SoundTime;
                        }
                    }
                    break;
                case Message.SetNormal:
                    m_vNormal = (Vector3)obj;
                    break;
                case Message.SetParent:
                    m_Parent = (Object)obj;
                    break;

                case Message.AbductBeam:
                    // A narrow beam always starts back at width 1, whatever width a wide beam had
                    // reached.
                    m_fBeamWidth = 1.0f;
                    m_bBeaming = true;
                    m_vBeamTarget = (Vector3)obj;
                    break;

                case Message.AbductBeamWide:
                    // Widens by 10 units per second up to 7: at 1/60 second per frame it grows
                    // about 0.167 per frame and goes from 1 to 7 in 36 frames.
                    float fWidenAdd = 10.0f * Simulation.Singleton.UpdateSeconds;
                    if (m_fBeamWidth + fWidenAdd >= MaxBeamWidth)
                    {
                        m_fBeamWidth = MaxBeamWidth;
                    }
                    else
                    {
                        m_fBeamWidth += fWidenAdd;
                    }

                    m_bBeaming = true;
                    m_vBeamTarget = (Vector3)obj;
                    break;
            }
        }

        public bool CanFire()
        {
            return m_fWeaponHeat <= 0.0f;
        }

        public override void Update()
        {
            Vector3 vAimDir = m_vAimAt - GetObject().Position;
            Vector3 vUp;
            // m_Parent is dereferenced here, so SetParent must arrive before the first Update.
            Vector3.Transform(ref m_vNormal, ref m_Parent.GetObject().Rotation, out vUp);
            XNAUtility.CreateFromFrame(ref vAimDir, ref vUp, out GetObject().Rotation);

            if (m_fWeaponHeat > 0.0f)
            {
                m_fWeaponHeat -= Simulation.Singleton.UpdateSeconds;
            }

            if (m_bBeaming == true)
            {
                ShowBeam(m_vBeamTarget);
                // Heat is held at 1 while beaming, so the gun cannot fire until about a second
                // after the beam stops.
                m_fWeaponHeat = 1.0f;
            }
            else
            {
                HideBeam();
            }
            m_bBeaming = false;
        }

        void ShowBeam(Vector3 vTarget)
        {
            float fLength = 1.0f;

            // Each beam part joins the scene only the first time it is shown; later frames just
            // move and reorient it.
            if (m_nodeBeamImpact == null)
            {
                m_nodeBeamImpact = Simulation.Singleton.Scene.AddObject(m_BeamImpact);
            }
            m_BeamImpact.Position = vTarget;
            m_BeamImpact.FaceCamera();

            if (m_nodeBeamSource == null)
            {
                m_nodeBeamSource = Simulation.Singleton.Scene.AddObject(m_BeamSource);
            }
            m_BeamSource.Position = GetObject().Position;
            m_BeamSource.FaceCamera();

            if (m_nodeBeam == null)
            {
                m_nodeBeam = Simulation.Singleton.Scene.AddObject(m_Beam);
            }
            // Beam stretches the quad between the two points at the given width and returns the
            // length that feeds the shader colour below.
            fLength = m_Beam.Beam(GetObject().Position, vTarget, m_fBeamWidth);
            // The red channel carries the beam length scaled down by 10 and the green channel
            // carries the wobble phase, which rises 0.66 per frame, for the beam shader.
            m_Beam.ObjectColor = new Vector4(fLength / 10.0f, m_fBeamWobble, 0.0f, 1.0f);
            m_fBeamWobble += 0.66f;
        }

        /// <summary>
        /// Each node is removed only while it exists and is then set to null, so this can run on
        /// every non-beaming frame without removing anything twice.
        /// </summary>
        void HideImpact()
        {
            if (m_nodeBeamImpact != null)
            {
                Simulation.Singleton.Scene.RemoveObject(m_nodeBeamImpact);
                m_nodeBeamImpact = null;
            }

            if (m_nodeBeamSource != null)
            {
                Simulation.Singleton.Scene.RemoveObject(m_nodeBeamSource);
                m_nodeBeamSource = null;
            }
        }

        void HideBeam()
        {
            if (m_nodeBeam != null)
            {
                Simulation.Singleton.Scene.RemoveObject(m_nodeBeam);
                m_nodeBeam = null;
            }
            HideImpact();
        }

        public override void OnCreated()
        {
            // GetObject returns null until this runs, so Update and firing both depend on
            // OnCreated having been called.
            m_xnaobject = new XNAObject();

            m_Beam.SetShader("BeamShader");
            m_Beam.Transparent = true;

            m_BeamImpact.SetShader("AlphaShader");
            // Both flares are scaled up tenfold once here; ShowBeam only moves and turns them.
            m_BeamImpact.Scaling = new Vector3(10.0f);
            m_BeamImpact.Transparent = true;

            m_BeamSource.SetShader("AlphaShader");
            m_BeamSource.Scaling = new Vector3(10.0f);
            m_BeamSource.Transparent = true;

            m_fWeaponHeat = 0.0f;
        }

        public override void OnDestroyed()
        {
            HideBeam();
        }

        public override XNAObject GetObject()
        {
            return m_xnaobject;
        }
    }
}
