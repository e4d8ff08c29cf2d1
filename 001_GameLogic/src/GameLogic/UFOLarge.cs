/*
 * Runs a large alien UFO through a state machine: Live flies and fights while hovering 60 units
 * above the terrain, Abduct moves over a chosen truck and lifts it, Returning carries the truck to
 * the spawn point, and Crashing drops the wreck after hit points run out. Control, the UFO's own
 * controller, picks targets through the shared Knowledge registry, claiming a truck only while
 * there are more than AbductRatio UFOs per claimed truck, and switches between Live, Abduct and
 * Returning. Update first drops a claimed truck that became safe or died, then runs the current
 * state, then updates the four mounted guns and the shield billboard. OnCreated sets stats, mounts
 * and registrations and OnDestroyed undoes them, keeping the shared UFO count and targeted-truck
 * list in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GameLogic;
using XNAEngine;
using XNAScene = XNAEngine.XNAScene;
using XNAEngine.XNAObjects;

namespace GameLogic
{
    public class UFOLarge : ArmedObject, IController   
    {
        /// <summary>
        /// Live is the default; only OnDamage enters Crashing, and leaving Abduct or Returning
        /// happens in Update, Control or ValidateTruckTarget.
        /// </summary>
        enum UFOState
        {
            Live,
            Crashing,
            Abduct,
            Returning
        }
        const float AbductRange = 50.0f;
        const float AbductTargetOffset = 15.0f;   // this is how far below the UFO we want the truck
        const float AbductRatio = 2.0f;      // wider than range so we KEEP trucks.
        const float WreckTimeout = 5.0f;
        const float FallSpeed = 20.0f;      // when we're crashing, how slow do we fall and drift.
        const float CrashFlameInterval = 0.2f;

        const float AbductSpeed = 2.0f;     // speed for moving trucks up

        /// <summary>
        /// Scene node of the model, added in the constructor and removed in OnDestroyed.
        /// </summary>
        XNAScene.IXNASceneNode m_node;
        XNABillboardQuad m_GreenShield = new XNABillboardQuad("Resources/GreenShield");
        XNAScene.IXNASceneNode m_nodeGreenShield = null;

        // Controller interface
        UFOState m_ufostate;
        /// <summary>
        /// Seconds spent below the terrain while crashing; the wreck is removed after WreckTimeout.
        /// </summary>
        float m_fWreckTime = 0.0f;
        /// <summary>
        /// Countdown to the next trailing explosion while falling.
        /// </summary>
        float m_fCrashFlameTime = 0.0f;

        // Mounts
        Truck m_truckTargeted = null;
        /// <summary>
        /// Recomputed each Update: cleared only in Abduct, so the UFO ignores collisions while
        /// hovering over a truck.
        /// </summary>
        bool m_bApplyCollisions = true;

        // Create an empty model and mounts
        public UFOLarge()
        {
            // Model
            m_model = new XNAModel("Resources/UFOLarge");
            // The model joins the scene in the constructor, while the shield waits for OnCreated.
            m_node = Simulation.Singleton.Scene.AddObject(m_model);
            m_model.SetShader("BasicShader");
            m_model.Rotation = Quaternion.Identity;

            // Shield
            m_GreenShield.SetShader("AlphaShader");
            m_GreenShield.Scaling = new Vector3(60.0f, 60.0f, 60.0f);

            // Stettings
            m_boundingsphere.Radius = 20.0f;

            Team = 1;   // Alien team
        }

        protected void AdjustHeight()
        {
            FollowTerrain();
            // The UFO rides a fixed 60 units above whatever height FollowTerrain gives.
            m_model.Position.Y += 60.0f;
        }

        protected void UpdateShield()
        {
            // The shield colour, alpha included, is set to zero every frame, and the billboard
            // follows the model and faces the camera.
            m_GreenShield.ObjectColor.X = 0.0f;
            m_GreenShield.ObjectColor.Y = 0.0f;
            m_GreenShield.ObjectColor.Z = 0.0f;
            m_GreenShield.ObjectColor.W = 0.0f;

            m_GreenShield.Position = m_model.Position;
            m_GreenShield.FaceCamera();
        }


        #region State machine

        public override void Update()
        {
            // Reset first so collisions apply in every state except Abduct.
            m_bApplyCollisions = true;
            // Runs before the state switch, so a truck that turned safe or died sends Abduct or
            // Returning back to Live before anything uses it.
            ValidateTruckTarget();

            switch (m_ufostate)
            {
                case UFOState.Live:
                    base.Update();
                    AdjustHeight();
                    break;


                case UFOState.Crashing:
                    m_GreenShield.ObjectColor.Z = 0.0f;

                    Vector3 vPos = GetPosition();
                    float fTerrainHeight = Simulation.Terrain.GetHeightAt(vPos.X, vPos.Z);
                    // Once the wreck sinks below the terrain it stops falling and waits
                    // WreckTimeout seconds before removing itself.
                    if (vPos.Y < fTerrainHeight)
                    {
                        if (m_fWreckTime >= WreckTimeout)
                        {
                            Simulation.Singleton.Remove(this);
                        }
                        else
                        {
                            m_fWreckTime += Simulation.Singleton.UpdateSeconds;
                        }
                    }
                    else
                    {
                        // Falls straight down at FallSpeed, 20 units per second.
                        vPos.Y -= FallSpeed * Simulation.Singleton.UpdateSeconds;
                        m_model.Position = vPos;

                        if (m_fCrashFlameTime > 0.0f)
                        {
                            m_fCrashFlameTime -= Simulation.Singleton.UpdateSeconds;
                        }
                        else
                        {
                            // The first crashing frame spawns an explosion at once; after that one
                            // spawns every 0.2 seconds while the wreck falls.
                            m_fCrashFlameTime += CrashFlameInterval;
                            Explosion explosion = Explosion.Create(10.0f, 10.0f, false);
                            explosion.GetObject().Position = GetObject().Position;
                            explosion.GetObject().Rotation = GetObject().Rotation;
                            Simulation.Singleton.Add(explosion);
                        }
                    }
                    break;
                case UFOState.Abduct:
                    AdjustHeight();
                    m_bApplyCollisions = false;

                    // Tells the truck it is being abducted on every frame of this state.
                    m_truckTargeted.OnMessage(Message.AbductingYou, this);
                    Vector3 vTruckTargeted = m_truckTargeted.GetObject().Position;
                    // Setting the truck's height to the UFO's makes vDiff purely horizontal.
                    vTruckTargeted.Y = GetObject().Position.Y;
                    Vector3 vDiff = vTruckTargeted - GetObject().Position;
                    float fMove = m_fMaxForwardSpeed * Simulation.Singleton.UpdateSeconds;

                    // beam up
                    if (vDiff.LengthSquared() > 0.0f)
                    {
                        // While not yet directly above the truck, fire the narrow beam and close
                        // in horizontally at up to m_fMaxForwardSpeed per second.
                        SendMountMessage(Message.AbductBeam, m_truckTargeted.GetObject().Position);

                        // Close in!
                        if (vDiff.LengthSquared() > fMove * fMove)
                        {
                            vDiff.Normalize();
                            GetObject().Position = GetObject().Position + vDiff * fMove;
                        }
                        else
                        {
                            // Snapping onto the point makes vDiff exactly zero next frame, which
                            // starts the lift phase.
                            GetObject().Position = vTruckTargeted;
                        }
                    }
                    else
                    {
                        SendMountMessage(Message.AbductBeamWide, m_truckTargeted.GetObject().Position);

                        // vertical!
                        float fAbductUntil = GetObject().Position.Y - AbductTargetOffset;
                        // Lifts the truck 2 units per second until it is 15 below the UFO: a UFO
                        // at 100 stops it at 85, and the state then becomes Returning.
                        m_truckTargeted.GetObject().Position.Y += AbductSpeed * Simulation.Singleton.UpdateSeconds;
                        if (m_truckTargeted.GetObject().Position.Y >= fAbductUntil)
                        {
                            m_truckTargeted.GetObject().Position.Y = fAbductUntil;
                            m_ufostate = UFOState.Returning;
                        }
                    }
                    break;
                case UFOState.Returning:
                    // The wide beam stays on while carrying the truck; Control moves the UFO and
                    // pins the truck below it.
                    SendMountMessage(Message.AbductBeamWide, m_truckTargeted.GetObject().Position);
                    base.Update();
                    AdjustHeight();
                    break;
                
            }

            // Runs in every state, including Crashing, after the state step.
            UpdateMounts();
            UpdateShield();
        }

        #endregion


        #region Allocation

        public override void OnCreated()
        {
            m_nodeGreenShield = Simulation.Singleton.Scene.AddObject(m_GreenShield);

            // Stats
            m_fMaxForwardSpeed = 15.0f;    // should equal OUR abduct speed
            m_fMaxReverseSpeed = 15.0f;
            m_fAcceleration = 5.0f;
            m_fTurnRate = 0.4f;
            m_fMaxHitPoints = 100.0f;
            m_fHitPoints = m_fMaxHitPoints;

            // Sensors and Combat
            m_fRange = 200.0f;
            // An infinite search range means the UFO never loses sight of targets for distance.
            m_fSearchRange = float.PositiveInfinity;
            
            // Controller
            m_ufostate = UFOState.Live;

            // Create a map mapping actual world points to attachment points
            Mount mount;
            mount = new Mount();
            // Four mounts sit 20 units out along -Z, -X, +Z and +X with normals pointing down, and
            // each gets a UFOGun as its up reference.
            mount.Position = Vector3.UnitZ * -20.0f;
            mount.Normal = -Vector3.UnitY;
            Mounts.Add("One", mount);
            mount = new Mount();
            mount.Position = -Vector3.UnitX * 20.0f;
            mount.Normal = -Vector3.UnitY;
            Mounts.Add("Two", mount);
            mount = new Mount();
            mount.Position = Vector3.UnitZ * 20.0f;
            mount.Normal = -Vector3.UnitY;
            Mounts.Add("Three", mount);
            mount = new Mount();
            mount.Position = Vector3.UnitX * 20.0f;
            mount.Normal = -Vector3.UnitY;
            Mounts.Add("Four", mount);

            // Create attachments
            Attach("One", new UFOGun());
            Attach("Two", new UFOGun());
            Attach("Three", new UFOGun());
            Attach("Four", new UFOGun());

            // Registers as a target and raises the shared UFO count that Control compares with the
            // number of claimed trucks.
            Knowledge.Singleton.AddTargetable(this);
            Knowledge.Singleton.NumUFOs++;

            // IController
            SetController(this);
        }

        public override void OnDamage(float fDamage, Object objInitiator)
        {
            base.OnDamage(fDamage, objInitiator);
            if (m_fHitPoints <= 0.0f)
            {
                // Further damage during the crash does not repeat the reward, log or explosions.
                if(m_ufostate!=UFOState.Crashing)
                {
                    m_ufostate = UFOState.Crashing;
                    ClearFlag(FlagTypes.Targetable);
                    StateManager.PlayState.Singleton.Log("UFO destroyed", StateManager.PlayState.LogGreen);
                    // Only a kill whose last attacker is a HoverTank pays 1000 score and 1000
                    // credits.
                    if (m_objLastAttacker is HoverTank)
                    {
                        StateManager.PlayerData.Singleton.Score += 1000;
                        StateManager.PlayerData.Singleton.Credits += 1000;
                    }
                    
                    // Guns are detached so they stop aiming, firing and beaming while the wreck
                    // falls.
                    DetachAll();
                    Explosion explosion = Explosion.Create(100.0f, 10.0f, false);
                    explosion.GetObject().Position = GetObject().Position;
                    explosion.GetObject().Rotation = GetObject().Rotation;
                    Simulation.Singleton.Add(explosion);

                    WhiteExplosion whiteexplosion = WhiteExplosion.Create(200.0f);
                    whiteexplosion.GetObject().Position = GetObject().Position;
                    whiteexplosion.GetObject().Rotation = GetObject().Rotation;
                    Simulation.Singleton.Add(whiteexplosion);
                }
            }
        }

        protected void CleanupTruck()
        {
            // Releases the claim in Knowledge so another UFO can target the truck; does nothing
            // when no truck is held.
            if (m_truckTargeted != null)
            {
                Knowledge.Singleton.RemoveTargetedTruck(m_truckTargeted);
                m_truckTargeted = null;
            }
        }

        public override void OnDestroyed()
        {
            // Undoes OnCreated and the constructor: shield and model nodes, guns, truck claim,
            // targetable entry and UFO count.
            Simulation.Singleton.Scene.RemoveObject(m_nodeGreenShield);
            DetachAll();
            CleanupTruck();
            Simulation.Singleton.Scene.RemoveObject(m_node);
            Knowledge.Singleton.RemoveTargetable(this);
            Knowledge.Singleton.NumUFOs--;
        }

        public override void OnCollide(GameLogic.ICollider collider)
        {
            // m_bApplyCollisions is false only after an Update in the Abduct state.
            if (m_bApplyCollisions)
            {
                base.OnCollide(collider);
            }
        }
        #endregion

        private void ValidateTruckTarget()
        {
            if (m_truckTargeted != null)
            {
                // A truck flagged TruckIsSafe or no longer Live is unclaimed.
                if (m_truckTargeted.HasFlag(FlagTypes.TruckIsSafe) == true || !m_truckTargeted.Live)
                {
                    Knowledge.Singleton.RemoveTargetedTruck(m_truckTargeted);
                    m_truckTargeted = null;

                    // Without a truck these states have nothing to work on, so the UFO returns to
                    // Live; Crashing is left as it is.
                    if (m_ufostate == UFOState.Abduct || m_ufostate == UFOState.Returning)
                    {
                        m_ufostate = UFOState.Live;
                    }
                }
            }
        }

        public override void Control(ControllableObject obj)
        {
            ClearAllCommands();
            UFOLarge ufoSelf = (UFOLarge)obj;

            // Returning flies to the spawn point and keeps the truck AbductTargetOffset below the
            // UFO each control step.
            if (ufoSelf.m_ufostate == UFOState.Returning)
            {
                AirMoveTo(Knowledge.Singleton.UFOSpawnPoint);
                m_truckTargeted.GetObject().Position = GetObject().Position + -Vector3.UnitY * AbductTargetOffset;

                // When we reach the target, we lose the truck (sob)
                if (XNAUtility.GetPlanarDistanceSquared(GetObject().Position, Knowledge.Singleton.UFOSpawnPoint) < 100.0f * 100.0f)
                {
                    // Within 100 planar units of the spawn point the truck is removed, the player
                    // loses 500 score and credits, and the UFO goes back to Live.
                    Simulation.Singleton.Remove(m_truckTargeted);
                    CleanupTruck();
                    StateManager.PlayState.Singleton.Log("Truck was lost", StateManager.PlayState.LogRed);
                    StateManager.PlayerData.Singleton.Score -= 500;
                    StateManager.PlayerData.Singleton.Credits -= 500;
                    ufoSelf.m_ufostate = UFOState.Live;
                    Knowledge.Singleton.TrucksCaptured++;
                }
            }
            else
            {
                if (m_truckTargeted != null)
                {
                    AirMoveTo(m_truckTargeted.GetObject().Position);
                    DoOpportunityCombat(obj);
                    // Within 50 planar units of the claimed truck, the UFO switches to Abduct and
                    // Update takes over the approach.
                    if (XNAUtility.GetPlanarDistanceSquared(obj.GetObject().Position, m_truckTargeted.GetObject().Position) < AbductRange * AbductRange)
                    {
                        ufoSelf.m_ufostate = UFOState.Abduct;
                    }
                }
                else
                {
                    // A UFO may claim a truck only while UFOs outnumber twice the claimed trucks:
                    // with 3 UFOs and 1 claimed truck 3 > 2 allows a claim, with 2 UFOs it does
                    // not.
                    if (Knowledge.Singleton.NumUFOs > (Knowledge.Singleton.GetTargetedTrucks().Count * AbductRatio) && Knowledge.Singleton.GetTrucks().Count > 0)
                    {
                        // asisgn ONE UFO to each truck
                        int iRandomTruck = (int)((Simulation.Singleton.GetRandom) * (Knowledge.Singleton.GetTrucks().Count));
                        // The random value is scaled by the truck count and truncated to pick an
                        // index.
                        Truck truckTest = Knowledge.Singleton.GetTrucks()[iRandomTruck];

                        if (Knowledge.Singleton.GetTargetedTrucks().Contains(truckTest))
                        {
                            // If the pick is already claimed, this UFO fights this step and may
                            // try again on a later one.
                            AirCombat(this);
                        }
                        else
                        {
                            // Claiming also registers the truck in Knowledge so the ratio check
                            // above counts it.
                            m_truckTargeted = truckTest;
                            Knowledge.Singleton.AddTargetedTruck(m_truckTargeted);
                        }
                    }
                    else
                    {
                        AirCombat(obj);
                    }
                }
            }
        }

    }
}
