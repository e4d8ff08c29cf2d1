/*
 * Plasma-bolt turret attachment: messages set its aim point, mount normal and parent, and FireAt
 * spawns a ProjectileRed whenever weapon heat is at or below zero. Each shot adds FiringDelay to
 * the heat and Update drains it by the frame time, so one gun fires about five times a second at
 * most. Update also turns the model toward the aim point using the normal rotated by the parent,
 * so SetParent must arrive before the first Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using XNAEngine;

namespace GameLogic
{
	class BasicGun : Attachment
	{
		public const float FiringDelay = 0.2f;
		public const float MinTimeBeforeSound = 0.1f;

		public static Attachment.Descriptor s_Descriptor = new Attachment.Descriptor("Basic Gun",1000,15.0f,
			"Your basic plasma bolter. Fast rate of fire, weak damage","Resources/UI/RedBoltIcon");

		static Cue g_cue;
		static float g_fLastFireSoundTime;

		XNAModel m_model;
		IXNASceneNode m_node;
		Vector3 m_vAimAt;
		Vector3 m_vNormal;
		Object m_Parent;

		float m_fWeaponHeat;

		public BasicGun()
		{
			// The sound timer is static, so each new gun resets it for every BasicGun;
			// float.MinValue lets the next shot always play its sound.
			g_fLastFireSoundTime = float.MinValue;
		}

		/// <summary>
		/// Get the descriptor for this system
		/// </summary>
		public override Attachment.Descriptor GetDescriptor()
		{
			return s_Descriptor;
		}

		public override void OnMessage(Object.Message message,object obj)
		{
			switch (message)
			{
				case Object.Message.AimAt:
				{
					m_vAimAt = (Vector3)obj;
					break;
				}
				case Object.Message.FireAt:
				{
					m_vAimAt = (Vector3)obj;

					// Control rate of firing
					if (CanFire())
					{
						// Fire a weapons
						Vector3 bulletdir = m_vAimAt - GetObject().Position;
						bulletdir.Normalize();
						// The bolt starts 7 units out along the aim direction and is given the
						// parent, cast to ICollider.
						ProjectileRed red = ProjectileRed.Create(GetObject().Position+bulletdir*7,GetObject().Rotation,0.5f,(ICollider)m_Parent);
						Simulation.Singleton.Add(red);

						// Start weapon heat
						m_fWeaponHeat += BasicGun.FiringDelay;

						// Only play sounds in clumps to prevent exessive unit sounds
						float now = Simulation.Singleton.GameTimeSeconds;
						// The throttle is shared by all guns: if two fire within 0.1 seconds, only
						// the first plays Fire2.
						if (now - g_fLastFireSoundTime > BasicGun.MinTimeBeforeSound)
						{
							g_cue = XNASound.Global.PlayAt("Fire2",GetObject().Position);
							g_fLastFireSoundTime = now;
						}
					}
					break;
				}
				case Object.Message.SetNormal:
				{
					m_vNormal = (Vector3)obj;
					break;
				}
				case Object.Message.SetParent:
				{
					m_Parent = (Object)obj;
					break;
				}
			}
		}

		public bool CanFire()
		{
			return m_fWeaponHeat <= 0.0f;
		}

		/// <summary>
		/// Updates the attachment.
		/// </summary>
		public override void Update()
		{
			Vector3 target = m_vAimAt - GetObject().Position;
			Vector3 normal;

			Vector3.Transform(ref m_vNormal,ref m_Parent.GetObject().Rotation,out normal);
			XNAUtility.CreateFromFrame(ref target,ref normal,out GetObject().Rotation);

			// Heat can end slightly below zero and the next shot adds 0.2 to that, so leftover
			// time carries over: -0.01 becomes 0.19.
			if (m_fWeaponHeat > 0.0f)
			{
				m_fWeaponHeat -= Simulation.Singleton.UpdateSeconds;
			}
		}

		public override void OnCreated()
		{
			// Set up the model.
			m_model = new XNAModel("Resources/BasicGun");
			m_node = Simulation.Singleton.Scene.AddObject(m_model);
			m_model.SetShader("BasicShaderCCW");
			m_model.Rotation = Quaternion.Identity;

			m_fWeaponHeat = 0.0f;
		}

		/// <summary>
		/// Called when this object gets destroyed.
		/// </summary>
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
