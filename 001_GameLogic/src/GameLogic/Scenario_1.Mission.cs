/*
 * Drives the intro mission. Each Update shows timed briefing and help messages, tops up the UFO
 * population through DoSpawn, then steps the convoy state machine. Each cycle launches ten trucks
 * from the primary depot with three escorts and waits until Knowledge.TrucksLaunched catches up
 * with the launched total. It then waits for every truck to be gone before OnConvoyCleared hands
 * out rewards and messages. m_iConvoysCleared, advanced only by OnConvoyCleared, also sets the
 * size and mix of UFO waves. The fourth clearance sets m_bOverPower, so later escorts are hover
 * tanks.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using XNAEngine;
using XNAEngine.XNAObjects;
using Microsoft.Xna.Framework.Audio;
using StateManager;
using System.Collections;

namespace GameLogic
{
	// Intro scenario
	public partial class Scenario_1 : Scenario
	{
		/// <summary>
		/// Runs ReleasingConvoy, then WaitingForTrucksToAppear, then WaitingForConvoyToClear, and
		/// loops back to ReleasingConvoy until m_bCleanup sends it to CleanupRemaining, which ends
		/// in AreaSecured once no UFOs remain.
		/// </summary>
		enum State
		{
			ReleasingConvoy,
			WaitingForTrucksToAppear,
			WaitingForConvoyToClear,
			CleanupRemaining,
			AreaSecured,
		}

		/// <summary>
		/// Places two towers and one tower quad at fixed map positions.
		/// </summary>
		protected void SetupTowers()
		{
			Tower tower = new Tower();
			tower.GetObject().Position = new Vector3(-100.5697f, 2.489882f, -500.8294f);
			Simulation.Singleton.Add(tower);

			TowerQuad tq = new TowerQuad();
			tq.GetObject().Position = new Vector3(-180.3555f, 2.826846f, -87.19735f);
			Simulation.Singleton.Add(tq);

			tower = new Tower();
			tower.GetObject().Position = new Vector3(271.0386f, -0.6518083f, 869.8192f);
			Simulation.Singleton.Add(tower);
		}

		// Spawn a wave of UFOs
		protected void DoSpawn()
		{
			// The live UFO count is reduced by m_iConvoysCleared before the comparison, so each
			// cleared convoy raises the population needed to hold off a wave by one; with 2
			// cleared, 5 UFOs alive count as 3.
			if (Knowledge.Singleton.NumUFOs - m_iConvoysCleared < m_iMinUFOs)
			{
				// The countdown is reset only while the population is at or above the minimum, so
				// once it has run out, every call that still finds too few UFOs spawns another
				// full wave.
				if (m_fCalmBeforeStorm <= 0)
				{
					// A wave holds 10 minus cleared basic UFOs, cleared yellow UFOs, and one large
					// UFO after the third clearance; with 3 cleared that is 7, 3 and 1.
					for (int i = 0; i < 10-m_iConvoysCleared; i++)
					{
						UFO ufo = new UFO();
						// X and Z use separate random values and scale with i in steps of 20, so i
						// = 0 lands exactly on the spawn point.
						ufo.GetObject().Position = Knowledge.Singleton.UFOSpawnPoint + new Vector3((float)(Math.Cos(Simulation.Singleton.GetRandom) * i * 20), 0.0f, (float)(Math.Sin(Simulation.Singleton.GetRandom) * i * 20));
						Simulation.Singleton.Add(ufo);
					}

					for (int i = 0; i < m_iConvoysCleared; i++)
					{
						UFOYellow ufo = new UFOYellow();
						// The Z multiplier uses i + 10, so it starts at 200 rather than 0.
						ufo.GetObject().Position = Knowledge.Singleton.UFOSpawnPoint + new Vector3((float)(Math.Cos(Simulation.Singleton.GetRandom) * i * 20), 0.0f, (float)(Math.Sin(Simulation.Singleton.GetRandom) * (i+10) * 20));
						Simulation.Singleton.Add(ufo);
					}
					if (m_iConvoysCleared > 2)
					{
						UFOLarge ufo = new UFOLarge();
						ufo.GetObject().Position = Knowledge.Singleton.UFOSpawnPoint + new Vector3((float)(Math.Cos(Simulation.Singleton.GetRandom) * m_iConvoysCleared * 20), 0.0f, (float)(Math.Sin(Simulation.Singleton.GetRandom) * 25 * 20));
						Simulation.Singleton.Add(ufo);
					}
				}
				else
				{
					m_fCalmBeforeStorm -= Simulation.Singleton.UpdateSeconds;
				}
			}
			else
			{
				m_fCalmBeforeStorm = CalmBeforeStorm;
			}
		}

		// Update this scenario
		public override void Update()
		{
			if (m_bBriefingDisplayed == false)
			{
				// Holds the briefing until the first update after simulation time has started.
				if (Simulation.Singleton.TotalSeconds > 0)
				{
					m_bBriefingDisplayed = true;
					IXNAGameState state = new MissionBriefingState(
						"Welcome Pilot!\n\n"+
						"We need someone to escort our convoy\n"+
						"of hovertrucks to the local starport.\n\n"+
						"You're the only freelancer we could afford,\n"+
						"but please do your best.\n\n"+
						"Thanks!");

					XNAGame.Global.PushState(state);
				}
			}
			else
			{
				// Runs only after the briefing was pushed, and starts the music again whenever BGM
				// is null.
				if (PlayState.Singleton.BGM == null)
				{
					PlayState.Singleton.BGM = XNASound.Global.Play("BGM");
				}
			}

			if (!m_bHelpDisplayed)
			{
				// Help is pushed once, on the first update past six seconds.
				if (Simulation.Singleton.TotalSeconds > 6)
				{
					m_bHelpDisplayed = true;

					IXNAGameState state = new MessageState(
						"We've detailed some light tanks\n" +
						"under your command.\n\n" +
						"Press <Space> to switch to tactical view,\n" +
						"select them with your mouse and\n" +
						"order around them via right-click.\n" +
						"Your mousewheel zooms in and out\n" +
						"when in tactical mode.\n" +
						"You can form groups with Ctrl-<Num>.\n\n" +
						"Only the tanks will follow your orders,\n" +
						"as the trucks have union rules.");

					XNAGame.Global.PushState(state);
				}
			}

			// Spawning runs on every update in every state, including after AreaSecured.
			DoSpawn();

			switch (m_state)
			{
				case State.ReleasingConvoy:

					// Added to m_iTotalTrucksLaunched so the next state can compare running
					// totals.
					int iTrucks = 10;

					// Launch a batch of trucks
					ControllableObject.Command command = new ControllableObject.Command();
					command.CommandType = ControllableObject.Command.Type.SendTrucksTo;
					// The parameter list is destination first, then truck count.
					ArrayList parameter = new ArrayList();
					parameter.Add(Knowledge.Singleton.SecondaryTruckDepot.GetObject().Position);
					parameter.Add(iTrucks);
					m_iTotalTrucksLaunched += iTrucks;
					command.Parameter = parameter;
					Knowledge.Singleton.PrimaryTruckDepot.EnqueueCommand(command);

					// The state changes in the same update, so each cycle enqueues exactly one
					// batch.
					m_state = State.WaitingForTrucksToAppear;

					// Three EscortTrucks, or three HoverTanks once m_bOverPower is set, each
					// offset along Z from the depot and ordered to the same fixed point.
					if (!Scenario.m_bOverPower)
					{
						EscortTruck escort = new EscortTruck();
						escort.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 7;
						OrderMoveTo(escort, new Vector3(-440.0f, 0.0f, -706.0f));
						Simulation.Singleton.Add(escort);

						escort = new EscortTruck();
						escort.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 5;
						OrderMoveTo(escort, new Vector3(-440.0f, 0.0f, -706.0f));
						Simulation.Singleton.Add(escort);

						escort = new EscortTruck();
						escort.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 10;
						OrderMoveTo(escort, new Vector3(-440.0f, 0.0f, -706.0f));
						Simulation.Singleton.Add(escort);
					}
					else
					{
						HoverTank escort = new HoverTank();
						escort.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 7;
						OrderMoveTo(escort, new Vector3(-440.0f, 0.0f, -706.0f));
						Simulation.Singleton.Add(escort);

						escort = new HoverTank();
						escort.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 5;
						OrderMoveTo(escort, new Vector3(-440.0f, 0.0f, -706.0f));
						Simulation.Singleton.Add(escort);

						escort = new HoverTank();
						escort.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 10;
						OrderMoveTo(escort, new Vector3(-440.0f, 0.0f, -706.0f));
						Simulation.Singleton.Add(escort);
					}
					break;

				case State.WaitingForTrucksToAppear:
					// Both counts are cumulative across cycles, so this holds once the depot has
					// released every truck ordered so far.
					if (m_iTotalTrucksLaunched <= Knowledge.Singleton.TrucksLaunched)
					{
						PlayState.Singleton.SetObjective("Escort the convoy of trucks");
						PlayState.Singleton.ShowObjectivePosition = false;
						m_state = State.WaitingForConvoyToClear;
					}
					break;

				case State.WaitingForConvoyToClear:
					// OnConvoyCleared runs once per emptied convoy because the state leaves
					// WaitingForConvoyToClear in the same update.
					if (Knowledge.Singleton.GetTrucks().Count == 0)
					{
						OnConvoyCleared();
						// m_bCleanup chooses between ending the loop and launching another convoy.
						if (m_bCleanup)
						{
							m_state = State.CleanupRemaining;
						}
						else
						{
							m_state = State.ReleasingConvoy;
						}
					}
					break;

				// The message is pushed once, when no UFOs remain.
				case State.CleanupRemaining:
					if (Knowledge.Singleton.NumUFOs == 0)
					{
						IXNAGameState state = new MessageState("Area has been secured.");
						XNAGame.Global.PushState(state);
						m_state = State.AreaSecured;
					}
					break;

			}

		}

		/// <summary>
		/// Advances the clearance count and reacts to its new value; values above 5 match no case
		/// and do nothing.
		/// </summary>
		public void OnConvoyCleared()
		{
			m_iConvoysCleared++;
			switch (m_iConvoysCleared)
			{
				// Clearances 1 to 3 add 20, 40 and 60 crystals, 120 in all, and point the player
				// back to base.
				case 1:

					XNAGame.Global.PushState(new MessageState(
							"You've cleared your first convoy. Not bad.\n"+
							"We found 20 alien crystals amongst\n"+
							"the wreckage. We think you\n"+
							"can use these to modify the power stations\n" +
							"along your route.\n" +
							"Just drive up to them\n" +
							"and ask.\n\n" +
							"Their engineers love to tinker with things\n" +
							"anyway.\n\n"
							));

					PlayerData.Singleton.Crystals += 20;
					PlayState.Singleton.SetObjective("Return to base");
					PlayState.Singleton.ShowObjectivePosition = true;
					break;

				case 2:

					XNAGame.Global.PushState(new MessageState(
					"We've received the convoy.\n" +
					"If you need to upgrade your hovertank,\n" +
					"you can do so at the truck bases.\n\n" +
					"You'll need to wait until all\n" +
					"deliveries are complete though\n" +
					"to repair your hovertank, as we\n" +
					"need to ship your hardened armor in from\n" +
					"off-planet, and it takes weeks.\n\n" +
					"PS. We found another 40 crystals."));

					PlayerData.Singleton.Crystals += 40;
					PlayState.Singleton.SetObjective("Return to base");
					PlayState.Singleton.ShowObjectivePosition = true;
					break;

				case 3:

					XNAGame.Global.PushState(new MessageState(
						"Be careful out there\n"+
						" We've picked up some really weird\n" +
						"readings on our scanners.\n\n"));

					PlayerData.Singleton.Crystals += 60;
					PlayState.Singleton.SetObjective("Return to base");
					PlayState.Singleton.ShowObjectivePosition = true;
					break;

				case 4:

					XNAGame.Global.PushState(new MessageState(
					"We only need one more\n" +
					"convoy before we lift off.\n\n" +
					"We finally have some\n" +
					"real hardware here.\n" +
					"There are 3 hovertanks\n" +
					"at the base awaiting\n" +
					"your command."));

					PlayState.Singleton.SetObjective("Return to base");
					// From here on, ReleasingConvoy spawns hover tanks instead of escort trucks.
					Scenario.m_bOverPower = true;
					PlayState.Singleton.ShowObjectivePosition = true;
					break;

				case 5:

					// The HIGH SCORE line appears only when credits strictly exceed
					// StartState.MaxScore.
					if (PlayerData.Singleton.Credits > StartState.MaxScore)
					{
						XNAGame.Global.PushState(new MessageState(
							"SUMMARY\n\n" +
							"Credits earned " + PlayerData.Singleton.Credits+"\n" +
							"Trucks Saved " + Knowledge.Singleton.TrucksFinished+"\n"+
							"Trucks Lost " + Knowledge.Singleton.TrucksCaptured+"\n\n"+
							"HIGH SCORE"));
					}
					else
					{
						XNAGame.Global.PushState(new MessageState(
							"SUMMARY\n\n" +
						"Credits earned " + PlayerData.Singleton.Credits + "\n" +
						"Trucks Saved " + Knowledge.Singleton.TrucksFinished+"\n" +
						"Trucks Lost " + Knowledge.Singleton.TrucksCaptured));
					}

					XNAGame.Global.PushState(new MessageState(
						"You have finished your contract for this base.\n"+
						"Unfortunately, your hovertank was stolen while\n"+
						"you were depositing your cheque.\n"+PlayState.GetEndingMessage(PlayerData.Singleton.Credits)));

					// Marks play as finished after both the summary and the ending message have
					// been pushed.
					PlayState.Singleton.IsDone = true;
					break;
			}
		}
	}
}
