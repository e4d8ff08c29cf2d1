/*
 * Gun attachment that turns toward an aim point, fires yellow plasma bolts when its heat has
 * cooled, and limits how often the firing sound plays. Messages set the aim point, the mount
 * normal and the parent object. Update turns the model to face the aim point, using the normal
 * rotated by the parent as its up vector, and cools the heat by the frame time. OnCreated loads
 * the model into the scene, so it has to run before Update or FireAt use GetObject. The time of
 * the last sound is static, so all guns share one sound limit.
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
    // description of the gun in the shop
    internal class EscortBasicGun : Attachment
    {
        public static Descriptor s_Descriptor = new Descriptor("Medium Plasma Gun", float.NaN, float.NaN,
            "A more concentrated, slower firing plasma gun.", "Resources/UI/YellowBoltIcon");
        public override Descriptor GetDescriptor() { return s_Descriptor; }


        /// <summary>
        /// Heat added by each shot, in seconds of cooldown, because Update subtracts the frame
        /// seconds from it.
        /// </summary>
        public const float FiringDelay = 0.5f;
        /// <summary>
        /// Minimum gap in game seconds between firing sounds, checked against a timestamp that
        /// every gun shares.
        /// </summary>
        public const float MinTimeBeforeSound = 0.1f;

        private XNAObjects.XNAModel m_model;
        private XNAScene.IXNASceneNode m_node;

        private Vector3 m_vAimAt;
        private Vector3 m_vNormal;
        private Object m_Parent;
        /// <summary>
        /// Cooldown left; it can go a little below zero after cooling, and CanFire only needs it to
        /// be at most zero.
        /// </summary>
        private float m_fWeaponHeat = 0;
        private static Microsoft.Xna.Framework.Audio.Cue g_cue;
        private static float g_fLastFireSoundTime;

        public EscortBasicGun()
        {
            // MinValue makes the next shot always play its sound, but because the field is static,
            // building any gun resets the limit for all guns.
            g_fLastFireSoundTime = float.MinValue;
        }

        //what to do with messages
        public override void OnMessage(Message message, object obj)
        {
            switch(message)
            {
                case Message.AimAt:
                    // The payload must be a boxed Vector3, or the unboxing cast throws.
                    m_vAimAt = (Vector3)obj;
                break;
                case Message.FireAt:
                    m_vAimAt = (Vector3)obj;
                    if(CanFire())
                    {
                        Vector3 vDir = m_vAimAt - GetObject().Position;
                        vDir.Normalize();
                        //create a projectile
                        ProjectileEscortYellow p = ProjectileEscortYellow.Create(GetObject().Position + vDir * 7, GetObject().Rotation, 0.1f, (ICollider)m_Parent);
                        Simulation.Singleton.Add(p);
                        // From zero heat a shot sets 0.5, which blocks firing for about 30 frames
                        // at 1/60 s per frame.
                        m_fWeaponHeat += FiringDelay;
                        //create the firing sound if it hasn't been created recently: its a machine gun noise, so that's mostly what we want.
                        float fCurrentTime = Simulation.Singleton.GameTimeSeconds;
                        // Example: guns firing at 2.00 s and 2.05 s play only one sound, because
                        // 0.05 is not more than 0.1.
                        if(fCurrentTime - g_fLastFireSoundTime > MinTimeBeforeSound)
                        {
                            g_cue = XNASound.Global.PlayAt("Fire2", GetObject().Position);
                            g_fLastFireSoundTime = fCurrentTime;
                        }
                    }
                break;
                case Message.SetNormal:
                    m_vNormal = (Vector3)obj;
                break;
                case Message.SetParent:
                    // The parent must also implement ICollider, because FireAt casts it to
                    // ICollider for the projectile.
                    m_Parent = (Object)obj;
                break;
            }
        }

        //can we fire?
        public bool CanFire()
        {
            return m_fWeaponHeat <= 0;
        }

        //update the gun
        public override void Update()
        {
            Vector3 vForward = m_vAimAt - GetObject().Position;
            Vector3 vUp;
            // Rotates the mount normal into world space by the parent's rotation, so SetParent has
            // to come before the first Update.
            Vector3.Transform(ref m_vNormal, ref m_Parent.GetObject().Rotation, out vUp);
            XNAUtility.CreateFromFrame(ref vForward, ref vUp, out GetObject().Rotation);
            // Cools by the elapsed frame time only while heat remains.
            if (m_fWeaponHeat > 0) m_fWeaponHeat -= Simulation.Singleton.UpdateSeconds;
        }

        public override void OnCreated()
        {
            m_model = new XNAObjects.XNAModel("Resources/BasicGun");
            m_node = Simulation.Singleton.Scene.AddObject(m_model);
            m_model.SetShader("BasicShaderCCW");
            m_model.Rotation = Quaternion.Identity;
            m_fWeaponHeat = 0;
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
