/*
 * A fixed armed tower with four gun mounts, which the player can open for upgrades by walking up
 * and pressing a key. OnCreated zeroes its movement stats, registers it as both actionable and
 * targetable, lays out the mounts and lifts it 10 units above the terrain. Control only does
 * opportunity combat. DoAction pushes an upgrade screen built for this tower. OnDestroyed undoes
 * the registrations and removes the scene node.
 */
using System;
using Microsoft.Xna.Framework;
using XNAEngine;
using XNAEngine.XNAObjects;
using static XNAEngine.XNAGame;

namespace GameLogic
{
	public class TowerQuad : ArmedObject, IController, Knowledge.IActionable
	{
		private XNAEngine.XNAScene.IXNASceneNode m_node;
		/// <summary>
		/// Live is the only state, so Update always runs base.Update.
		/// </summary>
		private enum TowerState
		{
			Live,
		}
		private TowerState m_Towerstate;
		public const float Range = 300.0f;

		public TowerQuad() : base()
		{
			m_model = new XNAModel("Resources/Tower");
			m_node = Simulation.Singleton.Scene.AddObject(m_model);
			m_model.SetShader("BasicShader");
			m_model.Rotation = Quaternion.Identity;
			UpgradeBackdrop = "Resources/UI/TowerBack";
		}

		public override void Update()
		{
			switch(m_Towerstate)
			{
				case TowerState.Live:
				{
					base.Update();
				}
				break;

				default:
				break;
			}

			UpdateMounts();
		}

		public override void OnCreated()
		{
			Knowledge.Singleton.AddActionable(this);
			m_boundingsphere.Radius = 20;
			// All movement values are zero, so the tower never moves.
			m_fMaxForwardSpeed = 0;
			m_fMaxReverseSpeed = 0;
			m_fAcceleration = 0.0f;
			m_fTurnRate = 0.0f;
			m_fHitPoints = 500;
			m_fRange = TowerQuad.Range;
			m_fSearchRange = TowerQuad.Range;
			ClearFlag(FlagTypes.Targetable);
			m_Towerstate = TowerState.Live;
			Team = 0;

			Mount m = new Mount();
			// The four mounts sit at height 9 on the corners of a 4 by 4 square. "First" is the
			// only one with no IconOffset set.
			m.Position = new Vector3(-2.0f, 9.0f, -2.0f);
			m.Normal = Vector3.UnitY;
			Mounts.Add("First", m);
			m = new Mount();
			m.Position = new Vector3(2.0f, 9.0f, -2.0f);
			m.Normal = Vector3.UnitY;
			m.IconOffset = new Point(100, 50);
			Mounts.Add("Second", m);
			m = new Mount();
			m.Position = new Vector3(2.0f, 9.0f, 2.0f);
			m.Normal = Vector3.UnitY;
			m.IconOffset = new Point(0, 100);
			Mounts.Add("Third", m);
			m = new Mount();
			m.Position = new Vector3(-2.0f, 9.0f, 2.0f);
			m.Normal = Vector3.UnitY;
			m.IconOffset = new Point(-100, 50);
			Mounts.Add("Fourth", m);

			Knowledge.Singleton.AddTargetable(this);
			SetController(this);

			// The terrain snap runs once here because the tower never moves. The extra 10 units
			// lift it above the ground.
			FollowTerrain();
			m_model.Position.Y += 10.0f;
		}

		public override void OnDamage(float fDamage, Object objInitiator)
		{
			base.OnDamage(fDamage, objInitiator);

		}

		public override void OnDestroyed()
		{
			Knowledge.Singleton.RemoveActionable(this);
			DetachAll();
			Simulation.Singleton.Scene.RemoveObject(m_node);
			Knowledge.Singleton.RemoveTargetable(this);
		}

		public override void OnCollide(ICollider collider)
		{

		}

		public override void Control(ControllableObject obj)
		{
			DoOpportunityCombat(obj);
		}

		/// <summary>
		/// A fixed radius of 50 is reported through the IActionable interface.
		/// </summary>
		public float GetActionRadius()
		{
			return 50.0f;
		}

		public string GetActionString()
		{
			return "Press 'U' to configure this power station";
		}

		/// <summary>
		/// Opens the upgrade screen for this tower by pushing a new state. objInitiator is not
		/// used.
		/// </summary>
		public void DoAction(Object objInitiator)
		{
			StateManager.UpgradeState us = new StateManager.UpgradeState(this);
			Global.PushState(us);
		}
	}
}
