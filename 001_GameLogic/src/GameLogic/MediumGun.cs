/*
 * Mounted weapon that turns toward an aim point supplied by messages and, once cooled down,
 * launches a ProjectileYellow toward it. OnMessage stores the aim point, mount normal and parent.
 * Update builds the gun's rotation from the aim direction and the parent-rotated normal and bleeds
 * off heat, while each shot adds FiringDelay of heat.
 */
using System;
using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using static XNAEngine.XNASound;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace GameLogic
{
    class MediumGun : Attachment
    {
        public static Attachment.Descriptor s_Descriptor =
            new Attachment.Descriptor("Medium Plasma Gun", 2000, 30, "A much more concentrated but slower firing plasma gun.", "Resources/UI/YellowBoltIcon");

        static Cue g_cue;

        public MediumGun()
        {
            // Starting at float.MinValue makes the next shot pass the sound-spacing test; this
            // resets the timestamp shared by all medium guns.
            g_fLastFireSoundTime = float.MinValue;
        }

        public override Descriptor GetDescriptor()
        {
            return s_Descriptor;
        }

        #region Attributes
        public const float FiringDelay = 0.5f;
        public const float MinTimeBeforeSound = 0.1f;
        /// <summary>
        /// Shared by all medium guns, so the fire sound plays at most once per MinTimeBeforeSound
        /// of game time however many of them shoot together.
        /// </summary>
        static float g_fLastFireSoundTime;
        #endregion

        #region Variables
        XNAModel m_model;
        IXNASceneNode m_node;
        Vector3 m_vAimAt = new Vector3();
        Vector3 m_vNormal = new Vector3();
        Object m_Parent = null;
        float m_fWeaponHeat = 0;
        #endregion

        public override void OnMessage(Object.Message message, object obj)
        {
            switch (message)
            {
                case Object.Message.AimAt:
                    m_vAimAt = (Vector3)obj;
                    break;
                case Object.Message.FireAt:
                    m_vAimAt = (Vector3)obj;
                    if (CanFire())
                    {
                        Vector3 vDir = m_vAimAt - GetObject().Position;
                        vDir.Normalize();

                        // The bolt starts 7 units along the aim direction from the gun, and the
                        // parent is passed as the collider source.
                        ProjectileYellow current = ProjectileYellow.Create(GetObject().Position + (vDir * 7), GetObject().Rotation, 2, (ICollider)m_Parent); // our own parent, not this object

                        Simulation.Singleton.Add(current);

                        // Example: after a shot heat is 0.5; Update subtracts the update time
                        // while it is positive, so CanFire is true again after roughly 0.5 s,
                        // possibly leaving heat slightly negative.
                        m_fWeaponHeat += MediumGun.FiringDelay;

                        float fSimTimeGame = Simulation.Singleton.GameTimeSeconds;

                        if (fSimTimeGame - g_fLastFireSoundTime > MediumGun.MinTimeBeforeSound)
                        {
                            g_cue = Global.PlayAt("Fire2", GetObject().Position);
                            g_fLastFireSoundTime = fSimTimeGame;
                        }
                    }
                    break;
                case Object.Message.SetNormal:
                    m_vNormal = (Vector3)obj;
                    break;
                case Object.Message.SetParent:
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
            Vector3 vForward = m_vAimAt - GetObject().Position;

            Vector3 vUp = new Vector3();
            // SetParent must arrive before the first Update, because the mount normal is rotated
            // by the parent's rotation to serve as the up vector.
            Vector3.Transform(ref m_vNormal, ref m_Parent.GetObject().Rotation, out vUp);

            XNAUtility.CreateFromFrame(ref vForward, ref vUp, out GetObject().Rotation);

            if (m_fWeaponHeat > 0)
            {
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
