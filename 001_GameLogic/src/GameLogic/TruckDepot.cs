/*
 * Defines a stationary truck depot that registers with Knowledge as a depot and as an actionable
 * when created, and unregisters when destroyed. It acts as its own controller: each Control call
 * handles the current command, and a SendTrucksTo command spawns trucks one at a time, five
 * seconds apart, each carrying a TruckMoveTo command. A player within the action radius can open
 * the hangar, which pushes an UpgradeState for the initiating object.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using StateManager;
using XNAEngine;

namespace GameLogic
{
    public class TruckDepot : ControllableObject, ICollider, ISelectable, IController, Knowledge.IActionable
    {
        const float   TruckSendInterval = 5f;

        XNAModel m_model;
        IXNASceneNode m_node;
        BoundingSphere m_boundingsphere;

        float m_fTrucksSendCooldown = 0f;
        /// <summary>
        /// The model is added to the scene here, before OnCreated runs, and OnDestroyed removes
        /// that node.
        /// </summary>
        public TruckDepot()
        {
            m_model = new XNAModel("Resources/TruckDepot");

            m_node = Simulation.Singleton.Scene.AddObject(m_model);

            m_model.SetShader("BasicShader");

            m_model.Rotation = Quaternion.Identity;

            m_boundingsphere.Radius = 60;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void OnCreated()
        {
            Knowledge.Singleton.AddActionable(this);

            // make sure the model is on the terrain
            Vector3 vPos = m_model.Position;
            float height = Simulation.Terrain.GetHeightAt(vPos.X, vPos.Z);
            // The model is placed 40 units above the terrain height at its X and Z.
            height += 40.0f;
            vPos.Y = height;
            m_model.Position = vPos;

            SetController(this);

            Knowledge.Singleton.AddTruckDepot(this);
        }

        public override void OnDestroyed()
        {
            Knowledge.Singleton.RemoveActionable(this);
            Knowledge.Singleton.RemoveTruckDepot(this);
            Simulation.Singleton.Scene.RemoveObject(m_node);
        }

        public override XNAObject GetObject()
        {
            return m_model;
        }

        public void SendTrucksTo(Vector3 vPos, int iNum)
        {
        }

        public void OnCollide(ICollider collider)
        {
        }

        #region ISelectable Members
        public BoundingSphere GetBoundingSphere()
        {
            m_boundingsphere.Center = m_model.Position;
            return (m_boundingsphere);
        }
        #endregion

        public Vector3 GetPosition()
        {
            return m_model.Position;
        }

        public override void RequestClearCommands()
        {
        }

        #region IController Members

        /// <summary>
        /// Expects the command parameter to be an ArrayList with the target Vector3 at index 0 and
        /// an Int32 count at index 1. The cooldown only counts down on calls where a SendTrucksTo
        /// command is current, and it is not reset when the command ends. Example with a count of
        /// 3: the first call spawns a truck, stores 2 and sets the cooldown to 5. About 5 seconds
        /// later the second truck spawns and 1 is stored. After another 5 the third spawns, the
        /// count reaches 0 and the command is cleared, leaving the cooldown near 5 for the next
        /// command.
        /// </summary>
        public void Control(ControllableObject obj)
        {
            Command commandCur = GetCurrentCommand();

            #region TruckDepot Commands
            if (commandCur != null)
            {
                switch (commandCur.CommandType)
                {
                    case Command.Type.SendTrucksTo:
                        if (m_fTrucksSendCooldown <= 0)
                        {
                            ArrayList parameterlist = (ArrayList)commandCur.Parameter;
                            Vector3 vPos = (Vector3)parameterlist[0];
                            Int32 iNum = (Int32)parameterlist[1];

                            #region recalculate number left to spawn, spawn that truck
                            iNum -= 1;
                            if (iNum <= 0) // all trucks done, finish this command
                                {
                                    ClearCurrentCommand();
                                }
                                else // we need to spawn more truks later, update this command
                                {
                                    parameterlist[1] = iNum;
                                    commandCur.Parameter = parameterlist;
                                }

                            // create and send a truck
                            Truck truck = new Truck();
                            // Spawned trucks start one unit along X and one along Z from the depot
                            // position.
                            truck.GetObject().Position = GetObject().Position + Vector3.UnitX + Vector3.UnitZ;

                            Command comm = new Command();
                            comm.CommandType = Command.Type.TruckMoveTo;
                            comm.Parameter = vPos;
                            truck.EnqueueCommand(comm);

                            Simulation.Singleton.Add(truck);

                            m_fTrucksSendCooldown += TruckSendInterval;
                            #endregion
                        }
                        else if (m_fTrucksSendCooldown > 0)
                        {
                            m_fTrucksSendCooldown -= Simulation.Singleton.UpdateSeconds;
                        }
                        break;
                    // Any other command type is dropped at once.
                    default:
                        ClearCurrentCommand();
                        break;

                }
            }
            #endregion
        }
        #endregion

        #region not needed anymore
        /// <summary>
        /// Every member in this region except SetSpeed throws, and SetSpeed ignores its argument,
        /// so callers must not try to move a depot.
        /// </summary>
        public override Vector3 GetDir()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override void SetSpeed(float fSpeed)
        {
        }
        public override void FacePosition(Vector3 vPos)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override void FaceDir(Vector3 vDir)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override void GoForward()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override void GoBackward()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override void GoRight()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override void GoLeft()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion

        #region Knowledge IActionable Members

        /// <summary>
        /// The bounding radius of 60 plus 50 gives an action radius of 110 units.
        /// </summary>
        public float GetActionRadius()
        {
            return GetBoundingSphere().Radius + 50;
        }

        public string GetActionString()
        {
            return "Press 'U' to enter this depot's hangar";
        }

        /// <summary>
        /// objInitiator must be an ArmedObject, or the cast throws.
        /// </summary>
        public void DoAction(GameLogic.Object objInitiator)
        {
            UpgradeState upgradestate = new UpgradeState((ArmedObject)objInitiator);

            XNAGame.Global.PushState(upgradestate);
        }

        #endregion
    }
}
