/*
 * Moves a pooled plasma bolt straight ahead from its spawn rotation. It is removed after
 * ProjectileRange, or on the first hit against another collider or the terrain, where it damages
 * the collider and spawns an explosion. Create pops a free projectile from the static Allocator
 * list linked through Next. OnDestroyed removes its scene nodes and pushes it back through
 * Destroy. OnCreated must run after Create: it derives the travel direction and resets the
 * travelled distance, which a reused instance would otherwise carry over.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using XNAEngine.XNAScene;
using XNAEngine.XNAObjects;
using Microsoft.Xna.Framework.Audio;
using XNAEngine;

namespace GameLogic
{
	class Projectile : Object
	{
		public const float ProjectileRange = 200.0f;
		public const float ProjectileSpeed = 300.0f;

		/// <summary>
		/// Head of the free list of destroyed projectiles, chained through Next.
		/// </summary>
		protected static Projectile Allocator = null;

		XNABillboardQuad m_quad = new XNABillboardQuad("Resources/GreenFlare");
		XNAModel m_model = new XNAModel("Resources/GreenBolt");

		IXNASceneNode m_node;
		IXNASceneNode m_nodeFlare;

		float m_fPower = 1.0f;

		ICollider m_colliderSource;

		Vector3 m_vDir;
		float m_fTotalDist;

		/// <summary>
		/// Reused instances keep the shader and flare setup from construction; only pose, power and
		/// source are overwritten here.
		/// </summary>
		public static Projectile Create(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
		{
			Projectile proj;
			if (Allocator != null)
			{
				proj = Allocator;
				Allocator = (Projectile)proj.Next;

				proj.m_model.Position = vPos;
				proj.m_model.Rotation = qDir;
				proj.m_fPower = fPower;
				proj.m_colliderSource = colliderSource;
			}
			else
			{
				proj = new Projectile(vPos, qDir, fPower, colliderSource);
			}
			return proj;
		}

		/// <summary>
		/// Called from OnDestroyed; the next Create hands this instance out again.
		/// </summary>
		public void Destroy()
		{
			Next = Allocator;
			Allocator = this;
		}

		private Projectile(Vector3 vPos, Quaternion qDir, float fPower, ICollider colliderSource)
		{
			m_model.Position = vPos;
			m_model.Rotation = qDir;
			m_colliderSource = colliderSource;

			m_fPower = fPower;

			m_model.Transparent = true;
			m_model.SetShader("PlasmaBoltShader");

			m_quad.Transparent = true;
			m_quad.SetShader("PlasmaBoltShader");
			m_quad.Scaling.X = m_quad.Scaling.Y = m_quad.Scaling.Z = 11.0f;
		}

		public override void Update()
		{
			// At ProjectileSpeed 300 and a 1/60 s frame this moves 5 units, so the 200-unit range
			// is exceeded on the 41st frame.
			m_model.Position += m_vDir * (Simulation.Singleton.UpdateSeconds * ProjectileSpeed);
			m_model.FaceCameraConstrained(m_vDir);

			// test for collision
			m_fTotalDist += Simulation.Singleton.UpdateSeconds * ProjectileSpeed;

			m_quad.Position = m_model.Position;
			m_quad.FaceCamera();

			// Removal is requested, but the collision tests below still run this frame.
			if (m_fTotalDist > ProjectileRange)
			{
				Simulation.Singleton.Remove(this);
			}

			bool bHit = false;
			float fYOffset = 0;

			// First test collision with scene objects
			ICollider collider = Simulation.Singleton.TestCollision(m_model.Position);
			// Skipping the source collider stops the bolt from hitting the object that fired it.
			if ((collider != null) && (collider != m_colliderSource))
			{
				Object obj = (Object)collider;
				// Tell our target about the damage
				obj.OnDamage(m_fPower, (Object)m_colliderSource);
				bHit = true;
			}

			float fHeight = Simulation.Terrain.GetHeightAt(m_model.Position.X, m_model.Position.Z);
			if (m_model.Position.Y < fHeight)
			{
				bHit = true;
				// Terrain hits raise the explosion 5 units above the bolt's position.
				fYOffset = 5.0f;
			}

			if (bHit)
			{
				Simulation.Singleton.Remove(this);
				Explosion explosion = Explosion.Create(10, 10.0f, false);
				Vector3 vPos = GetObject().Position;
				vPos.Y += fYOffset;
				explosion.GetObject().Position = vPos;
				explosion.GetObject().Rotation = this.GetObject().Rotation;
				Simulation.Singleton.Add(explosion);
			}
		}

		public override void OnCreated()
		{
			// Forward is local +Z rotated by the spawn orientation.
			m_vDir = Vector3.Transform(Vector3.UnitZ, Matrix.CreateFromQuaternion(m_model.Rotation));
			m_node = Simulation.Singleton.Scene.AddObject(m_model);

			m_fTotalDist = 0.0f;

			m_nodeFlare = Simulation.Singleton.Scene.AddObject(m_quad);
		}

		public override void OnDestroyed()
		{
			Simulation.Singleton.Scene.RemoveObject(m_node);
			Simulation.Singleton.Scene.RemoveObject(m_nodeFlare);

			Destroy();
		}

		public override XNAObject GetObject()
		{
			return m_model;
		}
	}
}
