/*
 * A player-team ground vehicle with two guns that hovers above the terrain, steers itself and
 * becomes a burning wreck when its hit points run out. OnCreated sets its stats, starts a hum
 * sound at an audio emitter and attaches the guns. Update moves the emitter and sets the sound's
 * pitch from speed, then runs either normal movement or the wreck countdown. OnDamage is where
 * Live turns into Wreck, and when the wreck timer runs out the tank removes itself. OnDestroyed
 * stops the sound and unregisters the tank. Control turns queued MoveTo commands into ground
 * movement and falls back to combat when nothing is queued.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using XNAEngine;
using XNAEngine.XNAObjects;
using static XNAEngine.XNASound;

namespace GameLogic
{
	class HoverTank : ArmedObject
	{
		private XNAEngine.XNAScene.IXNASceneNode m_node;
		/// <summary>
		/// Seconds between small explosions while the wreck burns.
		/// </summary>
		private const float CrashFlameInterval = 0.2f;
		private Cue m_cue;
		private AudioEmitter m_emitter;
		protected Vector3 m_vDest;
		/// <summary>
		/// Seconds the wreck stays in the world before the tank removes itself; it counts down only
		/// in the Wreck state.
		/// </summary>
		private float m_fWreckTime = 10.0f;
		/// <summary>
		/// Starts at zero, so the first Wreck update spawns a flame at once.
		/// </summary>
		private float m_fCrashFlameTime = 0.0f;

		protected int m_iState = 0;

		public HoverTank() : base()
		{
			m_model = new XNAModel("Resources/hovertank");
			// The node is kept so OnDestroyed can take the model out of the scene.
			m_node = Simulation.Singleton.Scene.AddObject(m_model);
			m_model.SetShader("BasicShader");
			m_model.Rotation = Quaternion.Identity;
			UpgradeBackdrop = "Resources/UI/Hovertank";
			Team = 0;
			// The tank is its own controller, so Control below is what steers it.
			SetController(this);
		}

		public override void Update()
		{
			// m_emitter is created in OnCreated, so Update depends on OnCreated having run first.
			m_emitter.Position = m_model.Position;
			// Pitch example: at speed 20 with a maximum of 40, the value is 1000 * 20 / 40 = 500.
			// Abs keeps the value positive when reversing.
			m_cue?.SetVariable("Pitch", Math.Abs(1000 * m_fSpeed / m_fMaxForwardSpeed));

			switch (m_hovertankstate)
			{
				case HovertankState.Live:
				{
					base.Update();
					FollowTerrain();
					// The tank is lifted 5 units above the height FollowTerrain gave it, so it
					// floats instead of sitting on the ground.
					m_model.Position.Y += 5.0f;
					LimitHeight();
				}
				break;

				case HovertankState.Wreck:
				{
					if (m_fWreckTime > 0.0f)
					{
						m_fWreckTime -= Simulation.Singleton.UpdateSeconds;
						if (m_fCrashFlameTime > 0.0f)
						{
							m_fCrashFlameTime -= Simulation.Singleton.UpdateSeconds;
						}
						else
						{
							// The interval is added rather than assigned, so any time overshot
							// below zero is kept for the next wait.
							m_fCrashFlameTime += CrashFlameInterval;
							Explosion e = Explosion.Create(10, 10);
							e.GetObject().Position = GetObject().Position;
							e.GetObject().Rotation = GetObject().Rotation;
							Simulation.Singleton.Add(e);
						}
					}
					else
					{
						Simulation.Singleton.Remove(this);
					}
				}
				break;

				default:
				break;
			}

			// Runs in every state, including Wreck, after the state's own step.
			UpdateMounts();
		}

		private enum HovertankState
		{
			Live,
			Wreck
		}
		private HovertankState m_hovertankstate;

		public override void OnDamage(float fDamage, Object objInitiator)
		{
			base.OnDamage(fDamage, objInitiator);

			// The Live check stops a wreck from being destroyed twice. Later hits still reach
			// base.OnDamage but log nothing and spawn nothing.
			if (m_hovertankstate == HovertankState.Live)
			{
				if (m_fHitPoints <= 0.0f)
				{
					m_hovertankstate = HovertankState.Wreck;
					ClearFlag(FlagTypes.Targetable);
					StateManager.PlayState.Singleton.Log("Your hovertank was destroyed", Color.Red);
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

		public override void OnCreated()
		{
			m_emitter = new AudioEmitter();
			// The cue plays at the emitter, and Update drives its Pitch variable.
			m_cue = Global.PlayAt("Hum", m_emitter);

			m_fMaxForwardSpeed = 40.0f;
			m_fMaxReverseSpeed = 40.0f;
			m_fAcceleration = 20.0f;
			m_fTurnRate = 3.0f;
			m_fMaxHitPoints = 100.0f;
			m_fHitPoints = m_fMaxHitPoints;
			m_fRange = 300.0f;
			m_fSearchRange = 600;
			m_hovertankstate = HovertankState.Live;

			Mount m = new Mount();
			m.Position = new Vector3(2.0f, 1.0f, -1.0f);
			m.Normal = Vector3.UnitY;
			m.IconOffset = new Point(80, 130);
			// The names "Right" and "Left" are the keys passed to Attach at the end of this
			// method.
			Mounts.Add("Right", m);
			m = new Mount();
			m.Position = new Vector3(-2.0f, 1.0f, -1.0f);
			m.Normal = Vector3.UnitY;
			m.IconOffset = new Point(-80, 130);
			Mounts.Add("Left", m);

			Knowledge.Singleton.AddTargetable(this);

			Attach("Right", new BasicGun());
			Attach("Left", new BasicGun());
		}

		public override void OnDestroyed()
		{
			// The ?. skips Stop when there is no cue.
			m_cue?.Stop(AudioStopOptions.AsAuthored);
			m_cue = null;
			m_emitter = null;

			DetachAll();
			Simulation.Singleton.Scene.RemoveObject(m_node);
			Knowledge.Singleton.RemoveTargetable(this);
			Target = null;
		}

		public override void OnMessage(Object.Message message, object obj)
		{
			base.OnMessage(message, obj);
		}

		public override void Control(ControllableObject obj)
		{
			Command cmd = GetCurrentCommand();

			if(cmd != null)
			{
				switch(cmd.CommandType)
				{
					case Command.Type.MoveTo:
					m_vDest = (Vector3)cmd.Parameter;
					// The move ends once the tank is within m_fMaxForwardSpeed units. At 40 the
					// squared distance must be over 1600, so a target 30 units away (900) clears
					// the command at once.
					if((m_vDest - GetObject().Position).LengthSquared() > (m_fMaxForwardSpeed  * m_fMaxForwardSpeed))
					{
							GroundMoveTo(m_vDest);
					}
					else
					{ 
						ClearCurrentCommand();
					}
					break;

					default:
					ClearCurrentCommand();
					break;
				}

				// DoOpportunityCombat runs only while a command exists; with an empty queue,
				// GroundCombat is called instead.
				DoOpportunityCombat(obj);
			}
			else
			{
				GroundCombat(obj);
			}


		}

		public override void ControlCamera(XNAEngine.XNACameras.XNACamera camera)
		{
			Vector3 v = m_model.Position;
			Quaternion q = camera.Rotation;
			Vector3 xlat;
			Matrix m = Matrix.CreateFromQuaternion(q);

			float fScale = 0.5f;
			// With fScale 0.5 the camera sits 7.5 units along its own Z axis and 2.5 along its own
			// Y axis from the tank.
			xlat = Vector3.Transform(Vector3.UnitZ * 15.0f * fScale, m);
			xlat += Vector3.Transform(Vector3.UnitY * 5.0f * fScale, m);

			v += xlat;

			// Adjust height to terrain minimum
			float h = Simulation.Terrain.GetHeightAt(v.X, v.Z);

			// The terrain is also sampled 10 units to each side along the camera's flattened X
			// axis. This keeps the camera above ridges next to it as well as the ground under it.
			Vector3 horz = Vector3.Transform(Vector3.UnitX, m);
			horz.Y = 0.0f;
			horz.Normalize();
			horz *= 10.0f;

			h = Math.Max(h, Simulation.Terrain.GetHeightAt(v.X + horz.X, v.Z + horz.Z));
			h = Math.Max(h, Simulation.Terrain.GetHeightAt(v.X - horz.X, v.Z - horz.Z));

			// The camera stays at least 5 units above the highest of the three samples.
			v.Y = Math.Max(v.Y, h + 5.0f);

			camera.Position = v;
			camera.Rotation = q;
		}
	}
}
