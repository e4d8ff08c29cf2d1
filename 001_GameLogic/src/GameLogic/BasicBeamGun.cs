using Microsoft.Xna.Framework;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using XNAEngine;

namespace GameLogic
{
	/// <summary>
	/// This weapons renders an instant hit beam from one object to another
	/// The beam is localized around a center, so that any source objects can
	/// source it from other nodes (turrets)
	/// </summary>
	class BasicBeamGun : Attachment
	{
		public const float FiringDelay = 0.1f;
		public const float DamagePerSecond = 0.5f;
		public const float MinTimeBeforeSound = 0.1f;
		public const float Range = 300.0f;

		public static Attachment.Descriptor s_Descriptor = new Attachment.Descriptor("Basic Beam Gun",500,10.0f,
			"Basic beam weapon. Instant hit, but weak damage.","Resources/UI/RedBeamIcon");

		XNAModel m_model;
		IXNASceneNode m_node;
		Vector3 m_vAimAt;
		Vector3 m_vNormal;
		Object m_Parent;

		float m_fWeaponHeat;
		bool m_bFiring = false;
		bool m_bHit = false;

		XNABillboardQuad m_Beam = new XNABillboardQuad("Resources/RedBeam",false);
		IXNASceneNode m_nodeBeam = null;
		Vector3 m_vHitPos;

		XNABillboardQuad m_BeamImpact = new XNABillboardQuad("Resources/RedBeamFlare");
		IXNASceneNode m_nodeBeamImpact = null;

		XNABillboardQuad m_BeamHeat = new XNABillboardQuad("Resources/Heat");
		IXNASceneNode m_nodeBeamHeat = null;

		XNABillboardQuad m_BeamHeat2 = new XNABillboardQuad("Resources/Heat");
		IXNASceneNode m_nodeBeamHeat2 = null;

		/// <summary>
		/// This value is fed into the beam color's green channel and grows by 0.66 each frame that
		/// the beam is shown.
		/// </summary>
		float m_fBeamWobble = 0;
		
		// Shows/hides the beam vertexdata
		void ShowBeam(Vector3 vTarget)
		{
			// The beam ends at m_vHitPos, which FireAt works out. The vTarget argument is not
			// used.
			Vector3 target = m_vHitPos;

			if (m_bHit)
			{
				if (m_nodeBeamImpact == null)
				{
					m_nodeBeamImpact = Simulation.Singleton.Scene.AddObject(m_BeamImpact);
				}

				m_BeamImpact.Position = m_vHitPos;

				m_BeamImpact.FaceCamera();
			}
			else
			{
				HideImpact();
			}

			if (m_nodeBeam == null)
			{
				m_nodeBeam = Simulation.Singleton.Scene.AddObject(m_Beam);
			}

			// Because the beam is localized at the center of the weapon, calculate the end beyond the start so that it looks good
			float len = m_Beam.Beam(GetObject().Position,target,4.0f);

			// The red channel carries the beam length divided by 10. For example, a 300-unit beam
			// gives 30.
			m_Beam.ObjectColor = new Vector4(len/10.0f,m_fBeamWobble,0,1);

			m_fBeamWobble += 0.66f;

			if (m_nodeBeamHeat == null)
			{
				m_nodeBeamHeat = Simulation.Singleton.Scene.AddObject(m_BeamHeat);
			}

			m_BeamHeat.Scaling.X += Simulation.Singleton.UpdateSeconds;

			// Heat sprites grow by 1 per second from 1 to 11 and then restart. Their alpha (11 -
			// scale)/5 fades from 2 down to 0 over that cycle.
			if (m_BeamHeat.Scaling.X > 11)
			{
				m_BeamHeat.Scaling.X = 1;
			}

			m_BeamHeat.Scaling.Y = m_BeamHeat.Scaling.X;
			m_BeamHeat.Scaling.Z = m_BeamHeat.Scaling.X;

			// Jump out 5 units from the source
			m_BeamHeat.Position = GetObject().Position + (target - GetObject().Position)*5/len;

			m_BeamHeat.ObjectColor.W = (11-m_BeamHeat.Scaling.X)/5;

			m_BeamHeat.FaceCamera(Simulation.Singleton.TotalSeconds*2);

			if (m_nodeBeamHeat2 == null)
			{
				m_nodeBeamHeat2 = Simulation.Singleton.Scene.AddObject(m_BeamHeat2);
			}

			m_BeamHeat2.Scaling.X += Simulation.Singleton.UpdateSeconds;

			if (m_BeamHeat2.Scaling.X > 11)
			{
				m_BeamHeat2.Scaling.X = 1;
			}

			m_BeamHeat2.Scaling.Y = m_BeamHeat2.Scaling.X;
			m_BeamHeat2.Scaling.Z = m_BeamHeat2.Scaling.X;

			// Jump out 5 units from the source
			m_BeamHeat2.Position = GetObject().Position + (target - GetObject().Position)*5/len;

			m_BeamHeat2.ObjectColor.W = (11-m_BeamHeat2.Scaling.X)/5;

			m_BeamHeat2.FaceCamera(Simulation.Singleton.TotalSeconds*-2);
		}

		void HideImpact()
		{
			if (m_nodeBeamImpact != null)
			{
				Simulation.Singleton.Scene.RemoveObject(m_nodeBeamImpact);
				m_nodeBeamImpact = null;
			}
		}

		void HideBeam()
		{
			if(m_nodeBeam != null)
			{
				Simulation.Singleton.Scene.RemoveObject(m_nodeBeam);
				m_nodeBeam = null;
			}

			HideImpact();

			// This does not check for null, unlike the other nodes, so it is called on every idle
			// Update even when the heat nodes were never added.
			Simulation.Singleton.Scene.RemoveObject(m_nodeBeamHeat);
			m_nodeBeamHeat = null;

			Simulation.Singleton.Scene.RemoveObject(m_nodeBeamHeat2);
			m_nodeBeamHeat2 = null;
		}

		/// <summary>
		/// Get the descriptor for this system
		/// </summary>
		public override Attachment.Descriptor GetDescriptor()
		{
			return s_Descriptor;
		}

		void DetonationEffectAt(Vector3 vPos,bool bSoft)
		{
			// Heat here only throttles how often explosion effects appear. Damage in FireAt is
			// applied on every FireAt, scaled by the tick time.
			if (CanFire())
			{
				// Start weapon heat
				m_fWeaponHeat += BasicBeamGun.FiringDelay;

				Explosion expnew = Explosion.Create(5.0f,5.0f,bSoft);
				expnew.GetObject().Position = vPos;
				Simulation.Singleton.Add(expnew);
			}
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

					// The start of the beam is relative to the radius of the source object
					Vector3 beamdir = m_vAimAt - GetObject().Position;
					beamdir.Normalize();
					float start = 0;

					if (m_Parent is ISelectable)
					{
						// The ray starts at twice the parent's bounding radius so the beam does
						// not hit its own shooter.
						start = ((ISelectable)m_Parent).GetBoundingSphere().Radius*2;
					}

					// Calculate if it hit anything
					Ray ray = new Ray(GetObject().Position + beamdir*start, beamdir);
					// If nothing is hit, the beam's default end is full Range (300) along the ray.
					m_vHitPos = ray.Position + ray.Direction*BasicBeamGun.Range;

					// Get terrain intersection
					Vector3 vTerrIntr = Simulation.Terrain.GetIntersection(ray,500.0f,10.0f);

					// If sky, then OK
					float fTerrainRangeSq = float.MaxValue;
					if (!float.IsNaN(vTerrIntr.X))
					{
						fTerrainRangeSq = Vector3.DistanceSquared(GetObject().Position,vTerrIntr);
					}

					// Get object intersection
					float fTargetRange = float.MaxValue;
					Vector3 vHitpos = new Vector3();
					ISelectable select = Simulation.Singleton.GetIntersectedObject(ray,ref fTargetRange);

					if (select is Object)
					{
						// The target must be within Range and closer than any terrain hit. The
						// ranges are compared as squares because the terrain distance is stored
						// squared.
						if (fTargetRange < BasicBeamGun.Range && fTargetRange*fTargetRange < fTerrainRangeSq)
						{
							// Figure out hit ratio and fire entire beam
							m_bHit = true;

							// Inflict damage
							Object target = (Object)select;
							target.OnDamage(BasicBeamGun.DamagePerSecond*Simulation.Singleton.UpdateSeconds,m_Parent);

							// Create detonation at target site
							vHitpos = ray.Position + ray.Direction*fTargetRange;
							DetonationEffectAt(vHitpos,false);
						}
					}

					float fObjectRangeSq = fTargetRange*fTargetRange;

					// When nothing is hit, fTargetRange may stay at MaxValue, whose square
					// overflows to infinity. Infinity is not <= MaxValue, so a miss falls into the
					// terrain branch.
					if (fObjectRangeSq <= fTerrainRangeSq)
					{
						if (fTargetRange < BasicBeamGun.Range)
						{
							m_vHitPos = vHitpos;
						}
					}
					else
					{
						if (fTerrainRangeSq < Range*Range)
						{
							// Go to Terrain hit point
							m_bHit = true;
							// The impact point is pulled back 5 units toward the gun so the flare
							// sits in front of the terrain surface.
							m_vHitPos = vTerrIntr - 5.0f*beamdir;

							DetonationEffectAt(m_vHitPos,true);
						}
					}

					// Firing lasts one frame. Update consumes the flag and clears it, so the beam
					// only stays visible while FireAt arrives every tick.
					m_bFiring = true;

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
			return m_fWeaponHeat <= 0;
		}

		/// <summary>
		/// Updates the attachment.
		/// </summary>
		public override void Update()
		{
			// Rotate normally
			Vector3 target = m_vAimAt - GetObject().Position;
			Vector3 normal;

			Vector3.Transform(ref m_vNormal,ref m_Parent.GetObject().Rotation,out normal);
			XNAUtility.CreateFromFrame(ref target,ref normal,out GetObject().Rotation);

			// Decrease heat
			if (m_fWeaponHeat > 0)
			{
				m_fWeaponHeat -= Simulation.Singleton.UpdateSeconds;
			}

			// Only apply firing if we can
			if (m_bFiring)
			{
				ShowBeam(m_vAimAt);
			}
			else
			{
				HideBeam();
			}

			m_bFiring = false;
			m_bHit = false;
		}

		public override void OnCreated()
		{
			// Set up the model.
			m_model = new XNAModel("Resources/BasicGun");
			m_node = Simulation.Singleton.Scene.AddObject(m_model);
			m_model.SetShader("BasicShaderCCW");
			m_model.Rotation = Quaternion.Identity;

			m_Beam.SetShader("BeamShader");
			m_Beam.Transparent = true;

			m_BeamImpact.SetShader("AlphaShader");
			m_BeamImpact.Scaling = new Vector3(10);
			m_BeamImpact.Transparent = true;

			m_BeamHeat.SetShader("AlphaShader");
			m_BeamHeat.Scaling = new Vector3(1);
			m_BeamHeat.Transparent = true;

			m_BeamHeat2.SetShader("AlphaShader");
			m_BeamHeat2.Scaling = new Vector3(6);
			m_BeamHeat2.Transparent = true;

			m_fWeaponHeat = 0;
		}

		/// <summary>
		/// Called when this object gets destroyed.
		/// </summary>
		public override void OnDestroyed()
		{
			HideBeam();
			Simulation.Singleton.Scene.RemoveObject(m_node);
		}

		public override XNAObject GetObject()
		{
			return m_model;
		}
	}
}
