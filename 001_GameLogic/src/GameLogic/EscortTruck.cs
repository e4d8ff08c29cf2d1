/*
 * Drives an escort truck on team 0 that acts as its own controller: OnCreated sets its speeds, hit
 * points and ranges, mounts one gun at "Top", registers it as targetable and hands control to
 * Control. Update moves it along the terrain while Live. Once OnDamage drops hit points to zero or
 * below, it becomes a Wreck that spawns small explosions for a few seconds and then removes itself
 * from the simulation. OnDestroyed detaches its weapons, removes its scene node and unregisters
 * it, undoing the constructor and OnCreated.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;


using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;

namespace GameLogic {
  public class EscortTruck : ArmedObject, IController {
    /// <summary>
    /// The only transition is Live to Wreck, made in OnDamage; a wreck no longer moves or takes
    /// commands and only burns down until removal.
    /// </summary>
    enum EscortTruckState {
      Live,
      Wreck
    }

    /// <summary>
    /// Scene node returned when the model was added in the constructor, kept so OnDestroyed removes
    /// exactly that node.
    /// </summary>
    IXNASceneNode m_node;

    /// <summary>
    /// Target of the current MoveTo command, read again from the command on every Control call.
    /// </summary>
    Vector3 m_vDest;

    EscortTruckState m_escorttruckstate;

    const float CrashFlameInterval = 0.2f;

    /// <summary>
    /// Seconds the wreck keeps burning, counted down only in the Wreck state.
    /// </summary>
    float m_fWreckTime = 5f;
    float m_fCrashFlameTime = 0f;
    public bool m_bFollow = false;
    protected int m_iState = 0;

    /// <summary>
    /// Only the model, scene node and team are set here; speeds, hit points, state and weapons are
    /// set in OnCreated.
    /// </summary>
    public EscortTruck() {
      m_model = new XNAModel("Resources/EscortTruck");
      m_node = Simulation.Singleton.Scene.AddObject(m_model);
      m_model.SetShader("BasicShader");
      m_model.Rotation = Quaternion.Identity;

      m_vDest = new Vector3();

      Team = 0;
    }

    public override void Update() {
      if (m_escorttruckstate == EscortTruckState.Live) {
        base.Update();

        FollowTerrain();

        // Lifts the model 4 units after terrain following and before the height limit is applied.
        m_model.Position.Y += 4f;

        LimitHeight();
      } else if (m_escorttruckstate == EscortTruckState.Wreck) {
        if (m_fWreckTime > 0) {
          m_fWreckTime -= Simulation.Singleton.UpdateSeconds;
          if (m_fCrashFlameTime > 0)
            m_fCrashFlameTime -= Simulation.Singleton.UpdateSeconds;
          else {
            // Adding the interval rather than assigning it carries any overshoot forward, so at
            // 0.05 s per update an explosion spawns every fourth update, about 25 over the 5 wreck
            // seconds.
            m_fCrashFlameTime += CrashFlameInterval;
            Explosion e = Explosion.Create(10f, 10f, false);
            e.GetObject().Position = GetObject().Position;
            e.GetObject().Rotation = GetObject().Rotation;
            Simulation.Singleton.Add(e);
          }
        }
        else
          Simulation.Singleton.Remove(this);
      }

      // Runs in both states, after the state-specific work.
      UpdateMounts();
    }

    public override void OnDamage(float fDamage, Object objInitiator) {
      // The base call applies the damage first, so the hit point check below sees the new value.
      base.OnDamage(fDamage, objInitiator);

      // Only a Live truck reacts, so the wreck switch, log line and explosions happen once even if
      // a wreck keeps taking damage.
      if (m_escorttruckstate == EscortTruckState.Live) {
        if (m_fHitPoints <= 0) {
          m_escorttruckstate = EscortTruckState.Wreck;

          ClearFlag(Object.FlagTypes.Targetable);

          StateManager.PlayState.Singleton.Log("Escort truck destroyed", StateManager.PlayState.LogRed);
          Explosion e = Explosion.Create(100f, 10f, false);
          e.GetObject().Position = GetObject().Position;
          e.GetObject().Rotation = GetObject().Rotation;
          Simulation.Singleton.Add(e);
          WhiteExplosion e2 = WhiteExplosion.Create(200f);
          e2.GetObject().Position = GetObject().Position;
          e2.GetObject().Rotation = GetObject().Rotation;
          Simulation.Singleton.Add(e2);
        }
      }
    }

    public override void OnCreated() {
      m_fMaxForwardSpeed = 35f;
      m_fMaxReverseSpeed = 35f;
      m_fAcceleration = 10f;
      m_fTurnRate = 2f;
      m_fMaxHitPoints = 10f;
      m_fHitPoints = 10f;

      m_fRange = 300f;
      m_fSearchRange = 600f;

      m_escorttruckstate = EscortTruckState.Live;

      Mount top = new ArmedObject.Mount();
      top.Position = new Vector3(0, 2, -1.7f);
      top.Normal = Vector3.UnitY;
      Mounts.Add("Top", top);
      Attach("Top", new EscortBasicGun());

      Knowledge.Singleton.AddTargetable(this);

      SetController(this);
    }

    public override void OnDestroyed() {
      DetachAll();
      Simulation.Singleton.Scene.RemoveObject(m_node);

      Knowledge.Singleton.RemoveTargetable(this);
    }

     public override void Control(ControllableObject obj) {
      Command cmd = GetCurrentCommand();

      if (cmd != null) {
        switch (cmd.CommandType) {
          case ControllableObject.Command.Type.MoveTo:
            m_vDest = (Vector3)cmd.Parameter;
            // Arrival test compares squared distance with the squared top speed: within 35 units
            // the command is cleared, e.g. 30 units away gives 900, below 1225.
            if (Vector3.DistanceSquared(GetObject().Position, m_vDest) > m_fMaxForwardSpeed * m_fMaxForwardSpeed)
              GroundMoveTo(m_vDest);
            else
              this.ClearCurrentCommand();
            break;
          default:
            this.ClearCurrentCommand();
            break;
        }

        // With a command active the truck only fights targets of opportunity; with none it falls
        // back to full ground combat.
        DoOpportunityCombat(obj);
      }
      else
        GroundCombat(obj);
    }
  }
}
