using System;
using Microsoft.Xna.Framework;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;

namespace GameLogic
{
	/// <summary>
	/// This is a building or something, as opposed to a piece of vegetation
	/// </summary>
	class RandomBuilding : Object, ICollider, ISelectable
	{
		XNAModel m_model;
		IXNASceneNode m_node;
		BoundingSphere m_boundingsphere;

		/// <summary>
		/// The building is only placed in the scene in OnCreated. The position passed in sets X and
		/// Z, and Y is replaced by the terrain height there.
		/// </summary>
		public RandomBuilding(Vector3 vPos,Quaternion qDir,float fRadius,string sResource)
		{
			m_model = new XNAModel(sResource);
			m_model.Position = vPos;
			m_model.Rotation = qDir;

			// Sharing a bounding sphere with tree, so have to copy it
			m_boundingsphere.Radius = fRadius;
		}

		public override void Update()
		{
		}

		public override void OnCreated()
		{
			m_node = Simulation.Singleton.Scene.AddObject(m_model);
			m_model.SetShader("BasicShader");

			m_model.Position.Y = Simulation.Terrain.GetHeightAt(m_model.Position.X,m_model.Position.Z);

			// Centre the sphere at halfway the radius( to include things like a flagpole)
			m_boundingsphere.Center = m_model.Position + Vector3.Down*m_boundingsphere.Radius*0.25f;
		}

		public override void OnDestroyed()
		{
			Simulation.Singleton.Scene.RemoveObject(m_node);
		}

		public override XNAObject GetObject()
		{
			return m_model;
		}

		public void OnCollide(ICollider collider)
		{

		}

		public BoundingSphere GetBoundingSphere()
		{
			return m_boundingsphere;
		}

		public Vector3 GetPosition()
		{
			return m_model.Position;
		}
	}
}
