/*
 * Defines a stationary armed tower that fights from two mounts and offers an upgrade screen when
 * acted on. The constructor adds its model to the scene at once, so Simulation.Singleton and its
 * scene must exist first. OnCreated sets zero movement stats, registers the tower with Knowledge
 * as actionable and targetable and makes it its own controller; OnDestroyed undoes those
 * registrations and removes the scene node.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using XNAEngine.XNAObjects;
using static XNAEngine.XNAGame;

using GameLogic;

namespace GameLogic
{
    public class Tower : ArmedObject, IController, Knowledge.IActionable
	{
		public const float Range = 300; // tower ranges

        private XNAEngine.XNAScene.IXNASceneNode m_node;

        private TowerState m_Towerstate = TowerState.Live;

        public Tower() : base()
        {
            m_model = new XNAModel("Resources/Tower");
            m_node = Simulation.Singleton.Scene.AddObject(m_model);
            m_model.SetShader("BasicShader");
            m_model.Rotation = Quaternion.Identity;
			UpgradeBackdrop = "Resources/UI/TowerBack";
        }

        public override void Update()
        {
            // TowerState has only Live, so base.Update runs on each Update, while UpdateMounts
            // runs in any state.
            switch (m_Towerstate)
            {
                case TowerState.Live:
                    base.Update();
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
                
            // stats
            m_fMaxForwardSpeed = 0;
            m_fMaxReverseSpeed = 0;
            m_fAcceleration = 0;
            m_fTurnRate = 0;
            m_fHitPoints = 500.0f;
            // Weapon and search range both come from Range, 300 units, six times the action radius
            // of 50.
            m_fRange = Range;
            m_fSearchRange = Range;

            ClearFlag(FlagTypes.Targetable);

            m_Towerstate = TowerState.Live;
            Team = 0;
            
            // Setup Mounts
            ArmedObject.Mount m = new ArmedObject.Mount();
            
            m.Position = new Vector3(2, 9, 2); 
            m.Normal = Vector3.UnitY;
            Mounts.Add("First", m);
            
            m = new ArmedObject.Mount();
            
            m.Position = new Vector3(-2, 9, -2);
            m.Normal = Vector3.UnitY;
            m.IconOffset = new Point(0,100);
            Mounts.Add("Second", m);

            Knowledge.Singleton.AddTargetable(this);
            SetController(this);

            FollowTerrain();
            // Lifts the model 10 units above the terrain height that FollowTerrain set.
            m_model.Position.Y += 10;
        }

        public override void OnDamage(float fDamage, Object objInitiator)
        {
			base.OnDamage(fDamage, objInitiator);
        }

        public override void OnDestroyed()
        {
            Knowledge.Singleton.RemoveActionable(this);
            DetachAll();
            // remove from the scene graph
            Simulation.Singleton.Scene.RemoveObject(m_node);
            Knowledge.Singleton.RemoveTargetable(this);
        }

        public override void OnCollide(ICollider collider)
        {
        }

        public override void Control(ControllableObject obj)
        {
            // SetController(this) in OnCreated routes control here, so with its zero speeds the
            // tower only does opportunity combat from where it stands.
            DoOpportunityCombat(obj);
        }

		public float GetActionRadius()
		{
		 	return 50;
		}

		public string GetActionString()
		{
			return "Press 'U' to configure this power station";
		}

		public void DoAction(Object objInitiator)
		{
			// Opens the upgrade screen for this tower by pushing a new state onto the global state
			// stack.
			StateManager.UpgradeState state = new StateManager.UpgradeState (this);
			Global.PushState (state);
		}

        private enum TowerState
        {
            Live
        }
    }
}
