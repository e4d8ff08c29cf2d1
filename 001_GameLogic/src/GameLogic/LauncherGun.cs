/*
 * Aims a weapon model each tick toward the last point it was sent and, on FireAt, spawns a homing
 * projectile at the parent's target once its heat has cooled. SetParent and SetNormal must arrive
 * before Update runs, since Update reads the parent's rotation. OnCreated must run first too,
 * because GetObject returns the model it creates. Fire sounds are throttled through static fields
 * shared by every launcher.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using static XNAEngine.XNASound;

namespace GameLogic
{
    class LauncherGun : Attachment
    {
        public const float FiringDelay = 0.5f;
        public const float MinTimeBeforeSound = 0.1f;

        public static Descriptor s_Descriptor = new Descriptor("Guided Plasma Launcher", float.NaN, float.NaN, "Plasma launcher with an embedded seeking emitter", "Resources/UI/YellowBoltIcon");
        public override Descriptor GetDescriptor()
        {
            return s_Descriptor;
        }

        private static Cue g_cue = null;

        private static float g_fLastFireSoundTime;

        XNAModel m_model;
        IXNASceneNode m_node;

        private Vector3 m_vAimAt;
        private Vector3 m_vNormal;
        private Object m_Parent;

        private float m_fWeaponHeat;

        public LauncherGun()
        {
            // Resets the shared sound timer for every launcher, so the next shot from any instance
            // plays its sound.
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
                    if (CanFire())
                    {
                        Vector3 vDirection = m_vAimAt - GetObject().Position;
                        vDirection.Normalize();

                        // Spawns 7 units along the aim direction from the gun. The parent must be
                        // an ICollider here and a MotorizedObject below, or the casts throw.
                        HomingProjectile homingprojectile = HomingProjectile.Create(GetObject().Position + vDirection * 7, GetObject().Rotation, 2.0f, (ICollider)m_Parent);

                        homingprojectile.Target = ((MotorizedObject)m_Parent).Target;

                        Simulation.Singleton.Add(homingprojectile);

                        // Heat cooldown: a shot from zero heat leaves 0.5. With an UpdateSeconds
                        // of 0.25, two Updates bring it to 0 and CanFire is true again.
                        m_fWeaponHeat += FiringDelay;

                        float fGameTimeSeconds = Simulation.Singleton.GameTimeSeconds;
                        // Plays at most one sound per 0.1 seconds across all launchers.
                        // Subtracting float.MinValue gives a huge difference, so the first check
                        // passes.
                        if (fGameTimeSeconds - g_fLastFireSoundTime > MinTimeBeforeSound)
                        {
                            g_cue = XNAEngine.XNASound.Global.PlayAt("Fire2", GetObject().Position);
                            g_fLastFireSoundTime = fGameTimeSeconds;
                        }
                    }
                    break;

                case Message.SetNormal:
                    m_vNormal = (Vector3)obj;
                    break;
                case Message.SetParent:
                    m_Parent = (Object)obj;
                    break;
            }
        }

        public bool CanFire()
        {
            return m_fWeaponHeat <= 0;
        }

        public override void Update()
        {
            Vector3 vLook = m_vAimAt - GetObject().Position;
            Vector3 vNormal;
            // m_vNormal is held in the parent's frame. Rotating it by the parent's rotation gives
            // the world up vector that is used with the look direction to write the model's
            // rotation.
            Vector3.Transform(ref m_vNormal, ref m_Parent.GetObject().Rotation, out vNormal);
            XNAUtility.CreateFromFrame(ref vLook, ref vNormal, out GetObject().Rotation);

            if (m_fWeaponHeat > 0)
            {
                // Heat can end slightly below zero, and the next shot adds 0.5 to that value.
                m_fWeaponHeat -= Simulation.Singleton.UpdateSeconds;
            }
        }

        public override void OnCreated()
        {
            m_model = new XNAModel("Resources/BasicGun");
            m_node = Simulation.Singleton.Scene.AddObject(m_model);
            m_model.SetShader("BasicShaderCCW");
            m_model.Rotation = Quaternion.Identity;
            m_fWeaponHeat = 0;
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
