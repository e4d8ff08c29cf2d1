/*
 * Mounts a beam weapon on a parent object that slows targets instead of damaging them. Each FireAt
 * message casts a ray along the aim, takes the nearer of a terrain or object hit within Range, and
 * calls OnDisablerHit on a struck MotorizedObject. OnMessage only records the result in m_vHitPos,
 * m_bHit and m_bFiring. Update then orients the gun, cools m_fWeaponHeat, draws or hides the beam
 * and clears both flags, so the beam shows only in frames that got a FireAt since the last Update.
 * SetParent must arrive before the first Update, which reads the parent's rotation.
 */
using System;
using System.Linq;
using XNAEngine;
using static XNAEngine.XNAUtility;
using XNAEngine.XNAScene;
using XNAEngine.XNAObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace GameLogic
{
	class DisablerBeamGun : Attachment
	{
		public static Attachment.Descriptor s_Descriptor = new Descriptor("EMP cannon", 3000, 30, "Does no damage, but slows targets down.", @"Resources/UI/DisablerBeamIcon");

		public const float DamagePerSecond = 0.5f;

		/// <summary>
		/// Heat added per detonation; CanFire is true again once Update has cooled m_fWeaponHeat to
		/// zero or below.
		/// </summary>
		public const float FiringDelay = 0.1f;

		public const float MinTimeBeforeSound = 0.1f;

		/// <summary>
		/// Beam reach in world units, and also the default end point when the ray hits nothing.
		/// </summary>
		public const float Range = 300.0f;

		XNAModel m_model;
		IXNASceneNode m_node;
		/// <summary>
		/// Last point from AimAt or FireAt; Update turns the gun toward it.
		/// </summary>
		Vector3 m_vAimAt;
		/// <summary>
		/// Mount normal set by SetNormal, in the parent's frame; Update rotates it by the parent's
		/// rotation before passing it to CreateFromFrame.
		/// </summary>
		Vector3 m_vNormal;
		Object m_Parent;

		float m_fWeaponHeat;

		XNABillboardQuad m_Beam = new XNABillboardQuad("Resources/BlueBeam", false);
		/// <summary>
		/// These nodes are null while the quad is out of the scene; the null checks in ShowBeam,
		/// HideBeam and HideImpact keep each quad added at most once.
		/// </summary>
		IXNASceneNode m_nodeBeam = null;

		XNABillboardQuad m_BeamImpact = new XNABillboardQuad("Resources/BlueBeamFlare");
		IXNASceneNode m_nodeBeamImpact = null;

		bool m_bFiring = false;
		bool m_bHit = false;
		Vector3 m_vHitPos;
		/// <summary>
		/// Grows by 0.66 each frame the beam is drawn and is never reset here.
		/// </summary>
		float m_fBeamWobble = 0.0f;

		/// <summary>
		/// Draws the beam from the gun to m_vHitPos, adding the impact flare at that point when
		/// m_bHit is set and removing it otherwise.
		/// </summary>
		void ShowBeam(Vector3 vTarget)
		{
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

			// The value Beam returns, divided by ten, and the wobble counter go into ObjectColor's
			// first two channels; a 300-unit beam gives 30.
			float fDist = m_Beam.Beam(GetObject().Position, m_vHitPos, 1.0f);
			m_Beam.ObjectColor = new Vector4((fDist / 10.0f), m_fBeamWobble, 0.0f, 1.0f);
			m_fBeamWobble += 0.66f;

			// Each axis gets its own random scale every frame, 15 plus ten times GetRandom, so the
			// flare flickers.
			m_BeamImpact.Scaling.X = 15 + Simulation.Singleton.GetRandom * 10;
			m_BeamImpact.Scaling.Y = 15 + Simulation.Singleton.GetRandom * 10;
			m_BeamImpact.Scaling.Z = 15 + Simulation.Singleton.GetRandom * 10;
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
			if (m_nodeBeam != null)
			{
				Simulation.Singleton.Scene.RemoveObject(m_nodeBeam);
				m_nodeBeam = null;
			}
			HideImpact();
		}

		public override Attachment.Descriptor GetDescriptor()
		{
			return s_Descriptor;
		}

		public DisablerBeamGun()
		{
		}

		/// <summary>
		/// Adds heat only while the gun is cool, so repeated hits before it cools add FiringDelay
		/// once.
		/// </summary>
		void DetonationEffectAt(Vector3 vPos)
		{
			if (CanFire())
			{
				m_fWeaponHeat += FiringDelay;
			}
		}

		public override void OnMessage(Object.Message message, object obj)
		{
			switch (message)
			{
				case Object.Message.AimAt:
					m_vAimAt = (Vector3)obj;
					break;
				case Object.Message.FireAt:
					m_vAimAt = (Vector3)obj;
					{
						Vector3 vMyWay = m_vAimAt - GetObject().Position;
						vMyWay.Normalize();

						float fTargetGap = 0.0f;

						if (m_Parent is ISelectable)
						{
							// Make sure nothing larger than us is in the way of our shot
							// Two of our height should do it.
							fTargetGap = ((ISelectable)m_Parent).GetBoundingSphere().Radius * 2.0f;
						}

						// First, see if terrain is close in the way
						Ray ray = new Ray(GetObject().Position + vMyWay * fTargetGap, vMyWay);
						// Default end point: Range along the ray from its offset start.
						m_vHitPos = ray.Position + ray.Direction * Range;
						
						Vector3 vTerrainIntersect = Simulation.Terrain.GetIntersection(ray, 500.0f, 10.0f);
						// float.MaxValue means no terrain hit; GetIntersection reports a miss as
						// NaN in X.
						float fTerrainIntersectDistSqr = float.MaxValue;

						if (!float.IsNaN(vTerrainIntersect.X))
						{
							fTerrainIntersectDistSqr = Vector3.DistanceSquared(GetObject().Position, vTerrainIntersect);
						}

						float fObjectIntersectDist = float.MaxValue;
						Vector3 vNorm = new Vector3();
						// GetIntersectedObject fills fObjectIntersectDist by ref; if it stays
						// float.MaxValue, its square below overflows to infinity.
						ISelectable intersectedObject = Simulation.Singleton.GetIntersectedObject(ray, ref fObjectIntersectDist);

						if (intersectedObject is Object)
						{
							// An object counts only within Range and strictly nearer than the
							// terrain; the object distance is squared to match the stored terrain
							// value.
							if ((fObjectIntersectDist < Range) && (fObjectIntersectDist * fObjectIntersectDist < fTerrainIntersectDistSqr))
							{
								// We hit something...
								m_bHit = true;
								Object objHit = (Object)intersectedObject;

								if (objHit is MotorizedObject)
								{
									((MotorizedObject)objHit).OnDisablerHit(5);
								}

								vNorm = ray.Position + ray.Direction * fObjectIntersectDist;
								DetonationEffectAt(vNorm);
							}
						}

						// With no hits, infinity is not <= float.MaxValue and float.MaxValue is
						// not < 90000, so m_vHitPos keeps its default and m_bHit stays false.
						float fDistSqr = fObjectIntersectDist * fObjectIntersectDist;

						if (fDistSqr <= fTerrainIntersectDistSqr)
						{
							if (fObjectIntersectDist < Range)
							{
								m_vHitPos = vNorm;
							}
						}
						else if (fTerrainIntersectDistSqr < (Range * Range))
						{
							// We hit the terrain
							m_bHit = true;

							// Pulls the end point 5 units back toward the gun from the ground
							// contact.
							m_vHitPos = vTerrainIntersect - (vMyWay * 5.0f);
							DetonationEffectAt(m_vHitPos);
						}
					}
					// Set on a miss too, so Update draws the beam to its full-range end point.
					m_bFiring = true;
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
			return m_fWeaponHeat <= 0.0f;
		}

		public override void Update()
		{
			// Point away from the aim to keep our gun sticking off the side
			Vector3 vOffset = m_vAimAt - GetObject().Position;
			Vector3 vNormal;

			Vector3.Transform(ref m_vNormal, ref m_Parent.GetObject().Rotation, out vNormal);

			XNAUtility.CreateFromFrame(ref vOffset, ref vNormal, out GetObject().Rotation);

			// Heat can drop below zero, which CanFire still treats as ready.
			if (m_fWeaponHeat > 0.0f)
			{
				m_fWeaponHeat -= Simulation.Singleton.UpdateSeconds;
			}

			if (m_bFiring)
			{
				ShowBeam(m_vAimAt);
			}
			else
			{
				HideBeam();
			}
			// Clearing both flags means FireAt must come again before the next Update to keep the
			// beam visible.
			m_bFiring = false;
			m_bHit = false;
		}

		/// <summary>
		/// Adds only the gun model to the scene; the beam and flare quads are configured here but
		/// enter the scene when first shown.
		/// </summary>
		public override void OnCreated()
		{
			m_model = new XNAModel("Resources/DisablerBeamGun");
			m_node = Simulation.Singleton.Scene.AddObject(m_model);
			m_model.SetShader("BasicShaderCCW");
			m_model.Rotation = Quaternion.Identity;

			m_Beam.SetShader("BeamShader");
			m_Beam.Transparent = true;

			m_BeamImpact.SetShader("AlphaShader");
			m_BeamImpact.Scaling = new Vector3(10.0f);
			m_BeamImpact.Transparent = true;

			m_fWeaponHeat = 0.0f;
		}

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
