/*
 * Drives an unarmed ground unit. It either follows queued TruckMoveTo commands or, with none
 * queued, shuttles between depots on its own. It acts as its own controller and registers with
 * Knowledge in OnCreated. A three-state machine governs Update: Live runs full motion and terrain
 * following, Abducted holds it still while the abductor stays Targetable, and Falling lowers it to
 * the ground before returning to Live with a forced path recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using Microsoft.Xna.Framework;

namespace GameLogic
{
    public class Truck : ArmedObject, IController
    {
        private enum TruckState { Live, Abducted, Falling }
        private TruckState m_truckstate;
        private IXNASceneNode m_node;
        /// <summary>
        /// Depot patrol step: 0 chooses a depot and 1 drives to it.
        /// </summary>
        protected int m_iState = 0;
        private Vector3 m_vDest;
        /// <summary>
        /// Maximum descent in units per second while Falling; the drop is at a constant rate and
        /// does not accelerate.
        /// </summary>
        const float Gravity = 10.0f;
        private Object m_objAbductor;

        public Truck()
        {
            m_model = new XNAModel("Resources/Truck");
            // The node is kept so OnDestroyed can remove this model from the scene.
            m_node = Simulation.Singleton.Scene.AddObject(m_model);

            m_model.SetShader("BasicShader");
            m_model.Rotation = Quaternion.Identity;

            Team = 0;
            m_vDest = new Vector3();
        }

        public override void OnCollide(ICollider collider)
        {
            // Ignore collisions with the abductor
            if (m_objAbductor != collider)
            {
                base.OnCollide(collider);
            }
        }

        public override void Update()
        {
            switch (m_truckstate)
            {
                case TruckState.Live:
                    // Live runs the whole motion chain, then sits the model on the terrain and
                    // raises it 4 units, the same offset that Falling lands on.
                    base.Update();
                    FollowTerrain();
                    m_model.Position.Y += 4;
                    break;
                case TruckState.Abducted:
                    if (m_objAbductor != null)
                    {
                        // An abductor that lost its Targetable flag counts as gone, and the truck
                        // starts to fall.
                        if (!m_objAbductor.HasFlag(FlagTypes.Targetable))
                        {
                            m_objAbductor = null;                           
                        }
                    }
                    if (m_objAbductor != null)
                    {
                        // The motor is not run in this state, so zeroing the target speed only
                        // sets up the start of the next Live tick.
                        SetSpeed(0.0f);
                    }
                    else
                    {
                        m_truckstate = TruckState.Falling;
                        StateManager.PlayState.Singleton.Log("Truck was rescued", StateManager.PlayState.LogGreen);
                    }
                    break;
                case TruckState.Falling:
                    {
                        float fHeight = Simulation.Terrain.GetHeightAt(GetObject().Position.X, GetObject().Position.Z);
                        if (m_model.Position.Y > fHeight + 4)
                        {
                            float dY = m_model.Position.Y - (fHeight + 4);
                            // Example: a 0.1 s tick limits the drop to 1 unit, and smaller gaps
                            // are closed exactly.
                            float fMaxDrop = Gravity * Simulation.Singleton.UpdateSeconds;
                            if (dY > fMaxDrop)
                            {
                                dY = fMaxDrop;
                            }
                            m_model.Position.Y -= dY;
                        }
                        else
                        {
                            // Landing forces a new path, because the truck may have been carried
                            // away from the old one.
                            m_bForceGroundRecalc = true;
                            m_truckstate = TruckState.Live;
                        }
                    }
                    break;
            }
        }

        public override void OnMessage(Message message, object obj)
        {
            base.OnMessage(message, obj);

            switch (message)
            {
                case Message.AbductingYou:
                    {
                        // The sender must pass an Object, or the cast throws InvalidCastException.
                        // The warning is logged only on entering the Abducted state; repeated
                        // messages just update the abductor.
                        m_objAbductor = (Object)obj;
                        SetSpeed(0.0f);
                        if (m_truckstate != TruckState.Abducted)
                        {
                            StateManager.PlayState.Singleton.Log("MAYDAY: Truck is being intercepted", StateManager.PlayState.LogRed);
                        }
                        m_truckstate = TruckState.Abducted;
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces the MotorizedObject constructor defaults with slower truck handling.
        /// </summary>
        public override void OnCreated()
        {
            // Top speed is 10 units per second in both directions.
            m_fMaxForwardSpeed = 10.0f;
            m_fMaxReverseSpeed = 10.0f;
            m_fAcceleration = 5.0f;
            m_fTurnRate = 0.4f;

            Knowledge.Singleton.AddTruck(this);
            Knowledge.Singleton.TrucksLaunched++;

            m_truckstate = TruckState.Live;
            FollowTerrain();

            // With itself as controller, each Live Update ends up in Control.
            SetController(this);
        }
        public override void OnDestroyed()
        {
            Simulation.Singleton.Scene.RemoveObject(m_node);
            Knowledge.Singleton.RemoveTruck(this);
        }

        /// <summary>
        /// Empty, so outside requests cannot drop the truck's queued move commands.
        /// </summary>
        public override void RequestClearCommands()
        {
            // Ignore
        }

        /// <summary>
        /// Returns true whenever a command was current, even one it only discarded, so depot patrol
        /// is skipped on that tick.
        /// </summary>
        protected bool ProcessCommands()
        {
            bool bRet = true;

            Command command = GetCurrentCommand();
            if (command != null)
            {
                switch (command.CommandType)
                {
                    // If we are receiving move to commands this should have only
                    // come from a switch from the truck depot...
                    case Command.Type.TruckMoveTo:
                        m_vDest = (Vector3)(command.Parameter);
                        // Arrival uses the 80-unit radius in full 3D distance, unlike the planar
                        // checks inside GroundMoveTo.
                        if (Vector3.DistanceSquared(m_vDest, GetObject().Position) > fMinDistSqr)
                        {
                            GroundMoveTo(m_vDest);
                        }
                        else
                        {
                            // On arrival the truck removes itself from the simulation, counts as
                            // finished and is flagged TruckIsSafe.
                            ClearCurrentCommand();
                            // Make the truck despawn here, it has arrived where we want it to be
                            Simulation.Singleton.Remove(this);
                            Knowledge.Singleton.TrucksFinished++;
                            SetFlag(Object.FlagTypes.TruckIsSafe);
                        }
                        break;
                    default:
                        // Any other command type is discarded without action.
                        ClearCurrentCommand();
                        break;
                }                
            }
            else
            {
                bRet = false;
            }

            return bRet;
        }

        public override void Control(ControllableObject obj)
        {
            // Process any communication commands
            bool bReceivedCommands = ProcessCommands();

            // Only drive between depots when not receiving
            // commands
            if (!bReceivedCommands)
            {
                switch (m_iState)
                {
                    case 0:
                        {
                            // Starting from float.MinValue and keeping larger distances selects
                            // the depot farthest from the truck. With no depots the state stays 0
                            // and the truck does not drive.
                            float fBestDistSqr = float.MinValue;

                            // Pick a new depot to check out
                            List<TruckDepot> depots = Knowledge.Singleton.GetTruckDepots();
                            foreach (TruckDepot depot in depots)
                            {
                                float fDistSqr = (m_model.Position - depot.GetObject().Position).LengthSquared();
                                if (fDistSqr > fBestDistSqr)
                                {
                                    fBestDistSqr = fDistSqr;
                                    m_vDest = depot.GetObject().Position;
                                    m_iState = 1;
                                }
                            }
                        }
                        break;
                    case 1:
                        {
                            GroundMoveTo(m_vDest);

                            float fDist = (m_model.Position - m_vDest).LengthSquared();
                            // Once the truck is within 80 units, the next tick picks a depot
                            // again.
                            if (fDist < fMinDistSqr)
                            {
                                m_iState = 0;
                            }
                        }
                        break;
                }
            }
        }
    }
}
