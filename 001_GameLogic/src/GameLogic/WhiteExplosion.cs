/*
 * A white flash billboard that turns to face the active camera and fades out over one second.
 * Instances are reused through a static list linked by Next. Create takes one from Allocator or
 * builds a new one. OnCreated adds it to the scene and starts the timer, and Update dims it and
 * removes it at zero. OnDestroyed returns it to the list through Destroy.
 */
using XNAEngine.XNACameras;
using XNAEngine.XNAObjects;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameLogic
{
	public class WhiteExplosion : Object
	{
		protected static WhiteExplosion Allocator = null;
		private float m_fScale = 1.0f;

		public static WhiteExplosion Create(float fScale)
		{
			WhiteExplosion ret;
			if(Allocator != null)
			{
				ret = Allocator;
				Allocator = (WhiteExplosion)ret.Next;
				ret.m_fScale = fScale;
			}
			else
			{
				ret = new WhiteExplosion(fScale);
			}
			return ret;
		}

		public void Destroy()
		{
			Next = Allocator;
			Allocator = this;
		}

		private XNAEngine.XNAObjects.XNABillboardQuad m_quad;
		private XNAEngine.XNAScene.IXNASceneNode m_node;
		private float m_fTimer;

		private WhiteExplosion(float fScale)
		{
			m_quad = new XNAEngine.XNAObjects.XNABillboardQuad("Resources/WhiteFlare");
			m_quad.Transparent = true;
			m_quad.SetShader("AlphaShader");
			m_fScale = fScale;
		}

		public override void Update()
		{
			m_fTimer -= Simulation.Singleton.UpdateSeconds;
			m_quad.Rotation = XNAEngine.XNACameras.XNACameraManager.ActiveCamera.Rotation;
			// The timer sets all four colour channels, alpha included, so at 0.5 seconds left the
			// colour is (0.5, 0.5, 0.5, 0.5).
			m_quad.ObjectColor = new Vector4(m_fTimer);

			if (m_fTimer <= 0.0f)
			{
				Simulation.Singleton.Remove(this);
			}
		}

		public override void OnCreated()
		{
			m_quad.Scaling = new Vector3(m_fScale);
			m_node = Simulation.Singleton.Scene.AddObject(m_quad);
			m_fTimer = 1.0f;
			Update();
		}

		public override void OnDestroyed()
		{
			Simulation.Singleton.Scene.RemoveObject(m_node);
			Destroy();
		}

		public override XNAObject GetObject()
		{
			return m_quad;
		}
	}
}
