/*
 * An enemy saucer that flies at a fixed height over the terrain, fights, and tries to carry trucks
 * off to its spawn point. When shot down, it falls and burns. Update first lets go of a truck that
 * has become safe or left the game, then runs a four-state machine. Live and Returning fly
 * normally, Abduct slides over the truck and lifts it with a beam, and Crashing falls to the
 * ground and then counts down to removal. Control picks a truck when there are enough saucers per
 * targeted truck, switches to Abduct when close, and in Returning flies home with the truck.
 * OnCreated, OnDestroyed, CleanupTruck and ValidateTruckTarget keep the shared Knowledge counters
 * and targeted-truck list in step.
 */
using System;
using Microsoft.Xna.Framework;
using XNAEngine;
using XNAEngine.XNAObjects;

namespace GameLogic
{
	public class UFO : ArmedObject, IController
	{
		private XNAEngine.XNAScene.IXNASceneNode m_node;
		/// <summary>
		/// At this planar distance from its truck, the saucer stops chasing and starts abducting.
		/// </summary>
		private const float AbductRange = 50.0f;
		/// <summary>
		/// The truck is held this far below the saucer while it is lifted and carried.
		/// </summary>
		private const float AbductTargetOffset = 15.0f;
		/// <summary>
		/// A new truck is picked only if NumUFOs is greater than twice the number of targeted
		/// trucks. With 2 trucks targeted, 5 saucers pass (5 &gt; 4) but 4 do not.
		/// </summary>
		private const float AbductRatio = 2.0f;
		/// <summary>
		/// Seconds a crashed saucer lies below terrain height before it is removed.
		/// </summary>
		private const float WreckTimeout = 5;
		private const float FallSpeed = 20.0f;
		private const float CrashFlameInterval = 0.2f;
		private float m_fWreckTime = 0.0f;
		private float m_fCrashFlameTime = 0.0f;
		/// <summary>
		/// Units per second the truck rises during an abduction.
		/// </summary>
		private const float AbductSpeed = 2.0f;

		/// <summary>
		/// Seconds between smoke puffs from a badly damaged saucer.
		/// </summary>
		private const float SmokeRate = 0.3f;
		private float m_fSmokeTime = 0.0f;

		public UFO() : base()
		{
			m_model = new XNAModel("Resources/UFO");
			m_node = Simulation.Singleton.Scene.AddObject(m_model);
			m_model.SetShader("BasicShader");
			m_model.Rotation = Quaternion.Identity;
			Team = 1;
		}

		protected void AdjustHeight()
		{
			FollowTerrain();
			// The saucer flies 60 units above the terrain under it.
			m_model.Position.Y += 60.0f;
		}

		public override void Update()
		{
			// Collisions are turned back on every update and turned off only in the Abduct branch,
			// so they are off only while abducting.
			m_bApplyCollisions = true;

			// Runs before the switch, so a lost truck sends Abduct or Returning back to Live
			// before those branches use m_truckTargeted.
			ValidateTruckTarget();
			switch (m_ufostate)
			{
				case UFOState.Live:
				{
					base.Update();
					AdjustHeight();
				}
				break;

				case UFOState.Crashing:
				{
					Vector3 v = GetPosition();
					float vFloor = Simulation.Terrain.GetHeightAt(v.X, v.Z);
					// The saucer falls until it is below the terrain, then waits up to
					// WreckTimeout seconds before removing itself.
					if(v.Y < vFloor)
					{
						if(m_fWreckTime >= WreckTimeout)
							Simulation.Singleton.Remove(this);
						else
							m_fWreckTime += Simulation.Singleton.UpdateSeconds;
					}
					else
					{
						// Just fall
						v.Y -= FallSpeed * Simulation.Singleton.UpdateSeconds;
						m_model.Position = v;

						if (m_fCrashFlameTime > 0.0f)
						{
							m_fCrashFlameTime -= Simulation.Singleton.UpdateSeconds;
						}
						else
						{
							// The interval is added rather than assigned, so any overshoot carries
							// into the next wait.
							m_fCrashFlameTime += CrashFlameInterval;
							Explosion e = Explosion.Create(10, 10);
							e.GetObject().Position = GetObject().Position;
							e.GetObject().Rotation = GetObject().Rotation;
							Simulation.Singleton.Add(e);
						}
					}
				}
				break;

				case UFOState.Abduct:
				{
					AdjustHeight();

					m_bApplyCollisions = false;

					m_truckTargeted.OnMessage(Message.AbductingYou, this);
					Vector3 v = m_truckTargeted.GetObject().Position;
					// The target is moved to the saucer's own height, so vDir is horizontal and
					// the saucer only slides sideways.
					v.Y = GetObject().Position.Y;
					Vector3 vDir = v - GetObject().Position;

					// The step per update is the maximum speed times the update time; at 30 and
					// 0.1 s that is 3 units. When closer than one step, the saucer snaps exactly
					// over the truck.
					float fBeamLength = m_fMaxForwardSpeed * Simulation.Singleton.UpdateSeconds;
					// Only when the saucer is exactly above the truck is vDir zero, and only then
					// does the lift start.
					if (vDir.LengthSquared() > 0)
					{
						SendMountMessage(Message.AbductBeam, m_truckTargeted.GetObject().Position);
						if (vDir.LengthSquared() > fBeamLength * fBeamLength)
						{
							vDir.Normalize();
							GetObject().Position += vDir * fBeamLength;
						}
						else
						{
							GetObject().Position = v;
						}
					}
					else
					{
						SendMountMessage(Message.AbductBeamWide, m_truckTargeted.GetObject().Position);
						float fThresholdHeight = GetObject().Position.Y - AbductTargetOffset;
						// Example: with the saucer at Y 100 the limit is 85. The truck rises 2
						// units per second, is clamped at 85, and the state becomes Returning.
						m_truckTargeted.GetObject().Position.Y += AbductSpeed * Simulation.Singleton.UpdateSeconds;
						if (m_truckTargeted.GetObject().Position.Y >= fThresholdHeight)
						{
							m_truckTargeted.GetObject().Position.Y = fThresholdHeight;
							m_ufostate = UFOState.Returning;
						}
					}
				}
				break;

				case UFOState.Returning:
				{
					// The wide beam stays on while normal flight resumes; Control moves the truck
					// along.
					SendMountMessage(Message.AbductBeamWide, m_truckTargeted.GetObject().Position);
					base.Update();
					AdjustHeight();
				}
				break;

				default:
				break;
			}

			UpdateMounts();

			// Smoke appears only while the saucer is not crashing, has under 2 hit points and
			// moves faster than 1.
			if (m_ufostate != UFOState.Crashing && m_fHitPoints < 2.0f && m_fSpeed > 1.0f)
			{
				m_fSmokeTime -= Simulation.Singleton.UpdateSeconds;
				if (m_fSmokeTime < 0)
				{
					m_fSmokeTime += SmokeRate;
					Smoke s = Smoke.Create(10, 10);
					s.GetObject().Position = GetObject().Position;
					s.GetObject().Rotation = GetObject().Rotation;
					Simulation.Singleton.Add(s);
				}
			}
		}

		private enum UFOState
		{
			Live,
			Crashing,
			Abduct,
			Returning
		}
		private UFOState m_ufostate;

		public override void OnCreated()
		{
			m_fMaxForwardSpeed = 30.0f;
			m_fMaxReverseSpeed = 30.0f;
			m_fAcceleration = 5.0f;
			m_fTurnRate = 0.4f;
			m_fMaxHitPoints = 5.0f;
			m_fHitPoints = m_fMaxHitPoints;
			m_fRange = 200.0f;
			// Infinite, so the search for targets has no distance limit.
			m_fSearchRange = float.PositiveInfinity;
			m_ufostate = UFOState.Live;

			Mount m = new Mount();
			m.Position = new Vector3(0.0f, -1.0f, -1.0f);
			m.Normal = -Vector3.UnitY;
			Mounts.Add("Main", m);
			Attach("Main", new UFOGun());

			Knowledge.Singleton.AddTargetable(this);
			// This count feeds the truck ratio in Control, and OnDestroyed lowers it again.
			Knowledge.Singleton.NumUFOs++;

			SetController(this);
		}

		public override void OnDamage(float fDamage, Object objInitiator)
		{
			base.OnDamage(fDamage, objInitiator);

			// A saucer left at 0 hit points or fewer crashes.
			if (m_fHitPoints <= 0.0f)
			{
				// The Crashing check stops the crash effects and the reward from running again on
				// later hits.
				if(m_ufostate != UFOState.Crashing)
				{
					m_ufostate = UFOState.Crashing;
					ClearFlag(FlagTypes.Targetable);
					StateManager.PlayState.Singleton.Log("UFO destroyed", StateManager.PlayState.LogGreen);
					if (m_objLastAttacker is HoverTank)
					{
						// The reward comes only from a hovertank kill: 50 score and 50 credits.
						StateManager.PlayerData.Singleton.Score += 50.0f;
						StateManager.PlayerData.Singleton.Credits += 50.0f;
					}
					// The gun is detached as the crash starts. OnDestroyed calls DetachAll again
					// later.
					DetachAll();
					Explosion e = Explosion.Create(100, 10);
					e.GetObject().Position = GetObject().Position;
					e.GetObject().Rotation = GetObject().Rotation;
					Simulation.Singleton.Add(e);
					WhiteExplosion w = WhiteExplosion.Create(200.0f);
					w.GetObject().Position = GetObject().Position;
					w.GetObject().Rotation = GetObject().Rotation;
					Simulation.Singleton.Add(w);
				}
			}
		}

		private bool m_bApplyCollisions = true;
		private Truck m_truckTargeted = null;
		/// <summary>
		/// Takes the truck off the shared targeted list and forgets it. It does nothing when no
		/// truck is held, and unlike ValidateTruckTarget it leaves the state as it is.
		/// </summary>
		protected void CleanupTruck()
		{
			if (m_truckTargeted != null)
			{
				Knowledge.Singleton.RemoveTargetedTruck(m_truckTargeted);
				m_truckTargeted = null;
			}
		}

		public override void OnDestroyed()
		{
			DetachAll();
			CleanupTruck();
			Simulation.Singleton.Scene.RemoveObject(m_node);
			Knowledge.Singleton.RemoveTargetable(this);
			Knowledge.Singleton.NumUFOs--;
		}

		public override void OnCollide(ICollider collider)
		{
			if (m_bApplyCollisions)
			{
				base.OnCollide(collider);
			}
		}

		private void ValidateTruckTarget()
		{
			// A truck that has become safe or left the game is let go, and a saucer in the middle
			// of an abduction goes back to normal behaviour.
			if (m_truckTargeted != null)
			{
				if (m_truckTargeted.HasFlag(Object.FlagTypes.TruckIsSafe) || !m_truckTargeted.Live)
				{
					Knowledge.Singleton.RemoveTargetedTruck(m_truckTargeted);
					m_truckTargeted = null;
					if(m_ufostate == UFOState.Abduct || m_ufostate == UFOState.Returning)
					{
						m_ufostate = UFOState.Live;
					}
				}
			}
		}

		public override void Control(ControllableObject obj)
		{
			// The queue is cleared on every call, so only this method decides what the saucer
			// does.
			ClearAllCommands();
			// The state is read and written through ufo, which the cast requires to be a UFO.
			UFO ufo = (UFO)obj;
			if (ufo.m_ufostate == UFOState.Returning)
			{
				AirMoveTo(Knowledge.Singleton.UFOSpawnPoint);
				// The truck is put back 15 units below the saucer on each call, so it travels with
				// it.
				m_truckTargeted.GetObject().Position = GetObject().Position + -Vector3.UnitY * AbductTargetOffset;
				// Home counts as reached within 100 planar units, which is a squared distance
				// under 10000.
				if (XNAUtility.GetPlanarDistanceSquared(GetObject().Position, Knowledge.Singleton.UFOSpawnPoint) < 100.0f * 100.0f)
				{
					// return truck
					Simulation.Singleton.Remove(m_truckTargeted);
					CleanupTruck();
					StateManager.PlayState.Singleton.Log("Truck was lost", StateManager.PlayState.LogRed);
					// Losing a truck costs 500 score and 500 credits.
					StateManager.PlayerData.Singleton.Score -= 500.0f;
					StateManager.PlayerData.Singleton.Credits -= 500.0f;
					ufo.m_ufostate = UFOState.Live;
					Knowledge.Singleton.TrucksCaptured++;
				}
			}
			else
			{
				if (m_truckTargeted != null)
				{
					AirMoveTo(m_truckTargeted.GetObject().Position);
					DoOpportunityCombat(obj);
					// A planar distance is used because the saucer flies 60 units above the truck.
					if (XNAUtility.GetPlanarDistanceSquared(obj.GetObject().Position, m_truckTargeted.GetObject().Position) < AbductRange * AbductRange)
					{
						// abduct truck
						ufo.m_ufostate = UFOState.Abduct;
					}
				}
				else
				{
					if (Knowledge.Singleton.NumUFOs > (Knowledge.Singleton.GetTargetedTrucks().Count * AbductRatio)
						&& Knowledge.Singleton.GetTrucks().Count > 0)
					{
						// The random value is below 1, so every truck in the list can be picked.
						int iIndex = ((int)(Simulation.Singleton.GetRandom * (Knowledge.Singleton.GetTrucks().Count)));
						Truck t = Knowledge.Singleton.GetTrucks()[iIndex];
						// If the random truck is already targeted, this call only fights, and a
						// new pick is tried on a later call.
						if (Knowledge.Singleton.GetTargetedTrucks().Contains(t))
						{
							AirCombat(this);
							return;
						}
						// Adding the truck to the shared list lets the ratio check and other
						// saucers see it.
						m_truckTargeted = t;
						Knowledge.Singleton.AddTargetedTruck(m_truckTargeted);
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
