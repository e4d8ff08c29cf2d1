using System;
using Microsoft.Xna.Framework;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using XNAEngine;

namespace GameLogic
{
	/// <summary>
	/// Flying saucer that serves as both its own controller and unit. It cycles Live -&gt; Abduct
	/// -&gt; Returning -&gt; Live, and any state can move to Crashing once hit points drop to
	/// zero.
	/// </summary>
	public class UFOYellow : ArmedObject, IController
	{
		enum UFOState
		{
			Live,
			Crashing,
			Abduct,
			Returning
		}

		const float AbductRange = 50.0f;
		const float AbductTargetOffset = 15.0f;
		const float AbductRatio = 2.0f;
		const float WreckTimeout = 5.0f;
		const float FallSpeed = 20.0f;
		const float CrashFlameInterval = 0.2f;
		const float AbductSpeed = 1.5f;

		IXNASceneNode m_node;
		UFOState m_ufostate;
		float m_fWreckTime = 0.0f, m_fCrashFlameTime = 0.0f;
		Truck m_truckTargeted = null;
		bool m_bApplyCollisions = true;

		public UFOYellow()
		{
			// Set up the model.
			m_model = new XNAModel("Resources/UFOYellow");
			m_node = Simulation.Singleton.Scene.AddObject(m_model);
			m_model.SetShader("BasicShader");
			m_model.Rotation = Quaternion.Identity;

			Team = 1;
		}

		/// <summary>
		/// Keeps the saucer 50 units above the ground under it, so a truck carried
		/// off sits 50 - AbductTargetOffset = 35 units above terrain.
		/// </summary>
		protected void AdjustHeight()
		{
			FollowTerrain();
			m_model.Position.Y += 50.0f;
		}

		public override void Update()
		{
			// This resets to true on every tick and only the Abduct state turns it off, so
			// collisions are skipped for just the ticks in which the saucer is moved directly.
			m_bApplyCollisions = true;

			// This has to run before the switch. A truck that has reached safety is dropped first,
			// so Abduct and Returning never read a null m_truckTargeted after the truck is
			// released.
			ValidateTruckTarget();

			switch (m_ufostate)
			{
				case UFOState.Live:
				{
					base.Update();

					AdjustHeight();
					break;
				}
				case UFOState.Crashing:
				{
					// Check for wreckage being complete
					Vector3 pos = GetPosition();
					float terrainHeight = Simulation.Terrain.GetHeightAt(pos.X, pos.Z);
					// A wreck under the terrain waits WreckTimeout (5) seconds before it is
					// removed. It falls at FallSpeed (20) units per second until it gets there.
					if (pos.Y < terrainHeight)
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
						// Let gravity apply
						pos.Y -= UFOYellow.FallSpeed * Simulation.Singleton.UpdateSeconds;
						m_model.Position = pos;

						// Maintain explosion flames
						if (m_fCrashFlameTime > 0.0f)
						{
							m_fCrashFlameTime -= Simulation.Singleton.UpdateSeconds;
						}
						else
						{
							// Adding the interval rather than setting it keeps one flame burst
							// about every 0.2 s even when a tick overshoots the timer.
							m_fCrashFlameTime += UFOYellow.CrashFlameInterval;
							Explosion expnew = Explosion.Create(10.0f, 10.0f, false);
							expnew.GetObject().Position = GetObject().Position;
							expnew.GetObject().Rotation = GetObject().Rotation;
							Simulation.Singleton.Add(expnew);
						}
					}
					break;
				}
				case UFOState.Abduct:
				{
					AdjustHeight();

					// Artifical moves in this states remove some collisions
					m_bApplyCollisions = false;

					// Notify truck of abduction
					m_truckTargeted.OnMessage(Object.Message.AbductingYou,this);

					Vector3 truckpos = m_truckTargeted.GetObject().Position;
					// The truck's height is ignored here, so the saucer closes in only across the
					// ground plane before it starts lifting.
					truckpos.Y = GetObject().Position.Y;

					Vector3 dpos = truckpos - GetObject().Position;
					float heightdistsq = dpos.LengthSquared();

					float travel = m_fMaxForwardSpeed*Simulation.Singleton.UpdateSeconds;

					if (heightdistsq > 0.0f)
					{
						// Tell truck to run
						SendMountMessage(Object.Message.AbductBeam,m_truckTargeted.GetObject().Position);

						// This snaps onto the truck once the remaining distance is within one
						// tick's travel, so the saucer never overshoots and the beam-wide branch
						// is reached.
						if (heightdistsq > travel*travel)
						{
							dpos.Normalize();
							GetObject().Position += dpos*travel;
						}
						else
						{
							GetObject().Position = truckpos;
						}
					}
					else
					{
						SendMountMessage(Object.Message.AbductBeamWide,m_truckTargeted.GetObject().Position);

						// Artifically move truck upwards
						float abductheight = GetObject().Position.Y-AbductTargetOffset;

						// The truck rises at 1.5 units per second and is held at
						// AbductTargetOffset (15) below the saucer. Once it gets there the saucer
						// heads home.
						m_truckTargeted.GetObject().Position.Y += AbductSpeed*Simulation.Singleton.UpdateSeconds;
						if (m_truckTargeted.GetObject().Position.Y >= abductheight)
						{
							m_truckTargeted.GetObject().Position.Y = abductheight;
							m_ufostate = UFOState.Returning;
						}
					}
					break;
				}
				case UFOState.Returning:
				{
					SendMountMessage(Object.Message.AbductBeamWide,m_truckTargeted.GetObject().Position);
					base.Update();

					AdjustHeight();
					break;
				}
			}

			UpdateMounts();
		}

		public override void OnCreated()
		{
			// Set unit properties
			m_fMaxForwardSpeed = 50.0f;
			m_fMaxReverseSpeed = 50.0f;
			m_fAcceleration = 5.0f;
			m_fTurnRate = 0.2f;
			m_fMaxHitPoints = 4;						// UFOs don't last long
			m_fHitPoints = m_fMaxHitPoints;
			m_fRange = 200.0f;
			m_fSearchRange = float.PositiveInfinity;	// They're everywhere

			m_ufostate = UFOState.Live;

			// Attach hardpoints
			Mount mount = new Mount();
			mount.Position = new Vector3(0,-1,-1);	// 0, -1, -1
			mount.Normal = -Vector3.UnitY;			// 0, -1, 0
			Mounts.Add("Main",mount);

			// Attach weapons
			Attach("Main",new UFOGun());

			// Add to knowledge
			Knowledge.Singleton.AddTargetable(this);	// So Trucks can be targets

			// Increment known UFO count
			Knowledge.Singleton.NumUFOs++;

			// Assign controll
			SetController(this);
		}

		public override void OnDamage(float fDamage,Object objInitiator)
		{
			base.OnDamage(fDamage,objInitiator);

			// A hit that leaves 0 hit points or fewer starts a crash. The state check makes sure the
			// crash rewards and explosions happen only once.
			if (m_fHitPoints <= 0)
			{
				// Check current state
				if (m_ufostate != UFOState.Crashing)
				{
					// This will start the backup cycling
					m_ufostate = UFOState.Crashing;

					// Remove being targetable (a corpse)
					ClearFlag(FlagTypes.Targetable);

					// Log the fact we've found it!
					StateManager.PlayState.Singleton.Log("UFO destroyed",StateManager.PlayState.LogGreen);
					if (m_objLastAttacker is HoverTank)
					{
						StateManager.PlayerData.Singleton.Score += 60.0f;
						StateManager.PlayerData.Singleton.Credits += 60.0f;
					}

					// Detach mounts
					DetachAll();

					// Do an initial explosion
					Explosion expnew = Explosion.Create(100.0f,10.0f,false);
					expnew.GetObject().Position = GetObject().Position;
					expnew.GetObject().Rotation = GetObject().Rotation;
					Simulation.Singleton.Add(expnew);

					// Do a white explosion
					WhiteExplosion whitenew = WhiteExplosion.Create(200.0f);
					whitenew.GetObject().Position = GetObject().Position;
					whitenew.GetObject().Rotation = GetObject().Rotation;
					Simulation.Singleton.Add(whitenew);
				}
			}
		}

		/// <summary>
		/// Releases the truck reservation so other saucers can choose that truck again.
		/// </summary>
		protected void CleanupTruck()
		{
			// Release truck if we have one
			if (m_truckTargeted != null)
			{
				Knowledge.Singleton.RemoveTargetedTruck(m_truckTargeted);
				m_truckTargeted = null;
			}
		}

		/// <summary>
		/// This reverses OnCreated, including NumUFOs, which the saucers' targeting ratio depends
		/// on.
		/// </summary>
		public override void OnDestroyed()
		{
			// Detach from mounts
			DetachAll();

			CleanupTruck();

			// Remove model
			Simulation.Singleton.Scene.RemoveObject(m_node);

			// Remove from knowledge
			Knowledge.Singleton.RemoveTargetable(this);	// So Trucks can stop targeting

			// Decrement known UFO count
			Knowledge.Singleton.NumUFOs--;
		}

		public override void OnCollide(ICollider collider)
		{
			if (m_bApplyCollisions)
			{
				base.OnCollide(collider);
			}
		}

		void ValidateTruckTarget()
		{
			// Check if we have a target
			if (m_truckTargeted != null)
			{
				// If this truck has gone safe or left the game, drop it
				if (m_truckTargeted.HasFlag(FlagTypes.TruckIsSafe) || !m_truckTargeted.Live)
				{
					Knowledge.Singleton.RemoveTargetedTruck(m_truckTargeted);
					m_truckTargeted = null;

					// Check if it's one of our trucks returning from the heights
					if (m_ufostate == UFOState.Abduct
						|| m_ufostate == UFOState.Returning)
					{
						m_ufostate = UFOState.Live;
					}
				}
			}
		}

		public override void Control(ControllableObject obj)
		{
			ClearAllCommands();

			UFOYellow ufo = (UFOYellow)obj;

			// The captured truck is placed 15 units under the saucer each tick until the saucer
			// comes within 100 planar units of the spawn point. Then the truck is removed and the
			// player loses 500 score and 500 credits.
			if (ufo.m_ufostate == UFOState.Returning)
			{
				AirMoveTo(Knowledge.Singleton.UFOSpawnPoint);

				// And keep captured truck in between us
				m_truckTargeted.GetObject().Position = GetObject().Position + -Vector3.UnitY*AbductTargetOffset;

				if (XNAUtility.GetPlanarDistanceSquared(GetObject().Position,Knowledge.Singleton.UFOSpawnPoint) < 100*100)
				{
					// Whisk away truck when we get to the spawn point
					Simulation.Singleton.Remove(m_truckTargeted);

					CleanupTruck();

					StateManager.PlayState.Singleton.Log("Truck was lost",StateManager.PlayState.LogRed);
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

					// Even when going at a truck, use any targets available
					DoOpportunityCombat(obj);

					// If close to a truck, abduct
					if (XNAUtility.GetPlanarDistanceSquared(obj.GetObject().Position,m_truckTargeted.GetObject().Position) < AbductRange*AbductRange)
					{
						ufo.m_ufostate = UFOState.Abduct;
					}
				}
				else
				{
					// If we have enough UFOs, then find a truck and kill it
					if (Knowledge.Singleton.NumUFOs > Knowledge.Singleton.GetTargetedTrucks().Count*UFOYellow.AbductRatio
						&& Knowledge.Singleton.GetTrucks().Count > 0)
					{
						// Attempt acquisition
						int random = (int)(Simulation.Singleton.GetRandom*(Knowledge.Singleton.GetTrucks().Count));
						Truck targeting = Knowledge.Singleton.GetTrucks()[random];

						// Check if someone else is already going for it
						if (Knowledge.Singleton.GetTargetedTrucks().Contains(targeting))
						{
							AirCombat(this);
						}
						else
						{
							// Otherwise, acquire and go for it
							m_truckTargeted = targeting;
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
