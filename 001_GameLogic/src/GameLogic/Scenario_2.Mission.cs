/*
 * Runs a convoy-escort mission as a state machine that advances once per Update call. Each update
 * shows the briefing and help messages at set times, tops up the UFO count through DoSpawn, and
 * then moves the mission state forward. The primary depot is told to send ten trucks, and three
 * escort trucks are spawned. The mission then waits until the depot has launched that many trucks,
 * and then until no trucks remain. Each cleared convoy goes through OnConvoyCleared, which sets
 * the cleanup flag on the third, so the mission then waits for zero UFOs and stops in AreaSecured.
 */
using System;
using System.Collections;
using System.Linq;
using XNAEngine;
using Microsoft.Xna.Framework;

namespace GameLogic
{
    public partial class Scenario_2 : Scenario
    {
        /// <summary>
        /// ReleasingConvoy lasts a single update because its case sets the next state at once;
        /// AreaSecured has no case in Update's switch, so reaching it ends mission progress.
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
        /// Places two Tower objects and one TowerQuad at fixed world positions; t is reused, and
        /// each instance is added to the simulation before the next one is created.
        /// </summary>
        protected void SetupTowers()
        {
            Tower t = new Tower();
            t.GetObject().Position = new Vector3(-100.5697f, 2.489882f, -500.8294f);
            Simulation.Singleton.Add(t);

            TowerQuad tq = new TowerQuad();
            tq.GetObject().Position = new Vector3(-180.3555f, 2.826846f, -87.19735f);
            Simulation.Singleton.Add(tq);

            t = new Tower();
            t.GetObject().Position = new Vector3(271.0386f, -0.6518083f, 869.8192f);
            Simulation.Singleton.Add(t);
        }

        /// <summary>
        /// While fewer than m_iMinUFOs exist, the calm timer counts down by frame time, and then
        /// one UFOLarge spawns per update until the minimum is met; the timer resets only once the
        /// count reaches the minimum, so every refill waits the full CalmBeforeStorm delay.
        /// </summary>
        protected void DoSpawn()
        {
            if (Knowledge.Singleton.NumUFOs < m_iMinUFOs )
            {
                if (m_fCalmBeforeStorm > 0f)
                    m_fCalmBeforeStorm -= Simulation.Singleton.UpdateSeconds;
                else
                {
                    UFOLarge ufo = new UFOLarge();
                    // Spawns on an ellipse around the spawn point: the X offset is cos(random)
                    // times 300 and the Z offset is sin(random) times 500, so it stays within ±300
                    // on X and ±500 on Z.
                    ufo.GetObject().Position = Knowledge.Singleton.UFOSpawnPoint + new Vector3((float)(Math.Cos(Simulation.Singleton.GetRandom) * 15*20) , 0, (float)(Math.Sin(Simulation.Singleton.GetRandom) * (25 * 20)));

                    Simulation.Singleton.Add(ufo);
                }
            }
            else
            {
                m_fCalmBeforeStorm = CalmBeforeStorm;
            }
        }

        public override void Update()
        {
            // Requiring TotalSeconds above zero holds the briefing until simulated time has
            // started, and the flag makes sure it is pushed only once.
            if (m_bBriefingDisplayed == false && Simulation.Singleton.TotalSeconds > 0f)
            {
                m_bBriefingDisplayed = true;
                XNAEngine.XNAGame.Global.PushState(new StateManager.MissionBriefingState(
"Welcome Pilot!\n\n" +
"We need someone to escort our convoy\n" +
"of hovertrucks to the local starport.\n\n" +
"You're the only freelancer we could afford,\n" +
"but please do your best.\n\n" +
"Thanks!" ));
            }

            // Pushed once, on the first update after six simulated seconds.
            if (m_bHelpDisplayed == false && Simulation.Singleton.TotalSeconds > 6f)
            {
                m_bHelpDisplayed = true;
                XNAEngine.XNAGame.Global.PushState(new StateManager.MessageState(
"We've detailed some light tanks\n" +
"under your command.\n\n" +
"Press <Space> to switch to tactical view,\n" +
"select them with your mouse and\n" +
"order around them via right-click.\n" +
"Your mousewheel zooms in and out\n" +
"when in tactical mode.\n\n" +
"Only the tanks will follow your orders,\n" +
"as the trucks have union rules." ));
            }

            // Spawning runs on every update whatever the state, including after the area is
            // secured.
            DoSpawn();

            switch (m_state)
            {
                case State.ReleasingConvoy:
                    // The command parameter holds the secondary depot position first and the truck
                    // count second.
                    int iTrucks = 10;
                    ControllableObject.Command cmd = new ControllableObject.Command();
                    cmd.CommandType = ControllableObject.Command.Type.SendTrucksTo;
                    ArrayList al = new ArrayList();
                    al.Add(Knowledge.Singleton.SecondaryTruckDepot.GetObject().Position);
                    al.Add(iTrucks);
                    // The total is cumulative so it can be compared with the depot's running
                    // TrucksLaunched; for example, the second convoy waits until 20 trucks have
                    // been launched.
                    m_iTotalTrucksLaunched += iTrucks;
                    cmd.Parameter = al;
                    Knowledge.Singleton.PrimaryTruckDepot.EnqueueCommand(cmd);
                    m_state = State.WaitingForTrucksToAppear;

                    // Three escorts spawn 7, 5 and 10 units along Z from the primary depot, and
                    // all are ordered to the same point.
                    EscortTruck et = new EscortTruck();
                    et.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 7;
                    OrderMoveTo(et, new Vector3(-440,0,-706));
                    Simulation.Singleton.Add(et);

                    et = new EscortTruck();
                    et.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 5;
                    OrderMoveTo(et, new Vector3(-440, 0, -706));
                    Simulation.Singleton.Add(et);

                    et = new EscortTruck();
                    et.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + Vector3.UnitZ * 10;
                    OrderMoveTo(et, new Vector3(-440, 0, -706));
                    Simulation.Singleton.Add(et);
                    break;


                case State.WaitingForTrucksToAppear:
                    //Convoy has deployed.
                    if (m_iTotalTrucksLaunched <= Knowledge.Singleton.TrucksLaunched)
                    {
                        StateManager.PlayState.Singleton.SetObjective("Escort the convoy of trucks");
                        m_state = State.WaitingForConvoyToClear;
                    }
                    break;


                case State.WaitingForConvoyToClear://Waiting for convoy to clear the border.
                    // The convoy counts as cleared as soon as GetTrucks returns an empty
                    // collection.
                    if (Knowledge.Singleton.GetTrucks().Count == 0)
                    {
                        OnConvoyCleared();

                        // OnConvoyCleared sets m_bCleanup on the third convoy before this check
                        // runs, so that convoy moves straight to cleanup instead of releasing a
                        // fourth convoy.
                        if (m_bCleanup)
                            m_state = State.CleanupRemaining;
                        else
                            m_state = State.ReleasingConvoy;
                    }
                    break;

                    case State.CleanupRemaining:
                    // Once the area is empty this message is pushed once, and the scenario stops there.
                    if (Knowledge.Singleton.NumUFOs == 0)
                    {
                        XNAEngine.XNAGame.Global.PushState(new StateManager.MessageState("Area has been secured."));
                        m_state = State.AreaSecured;
                    }
                    break;
            }
        }
        
        public void OnConvoyCleared()
        {
            m_iConvoysCleared += 1;
            // Counts of 1, 2 and 3 each have a message; any higher count matches no case and
            // changes nothing.
            switch (m_iConvoysCleared)
            {
                case 1:
                    XNAEngine.XNAGame.Global.PushState(new StateManager.MessageState(
"You've cleared your first convoy. Not bad.\n" +
"We found 20 alien crystals amongst\n" +
"the wreckage. We think you\n" +
"can use these to modify the power stations\n" +
"along your route.\n" +
"Just drive up to them\n" +
"and ask.\n\n" +
"Their engineers love to tinker with things\n" +
"anyway.\n\n"));
                    // Together with the second convoy's 40, the player gets 60 crystals over the
                    // first two convoys.
                    StateManager.PlayerData.Singleton.Crystals += 20f;
                    StateManager.PlayState.Singleton.SetObjective("Return to base");
                    break;
                case 2:
                    XNAEngine.XNAGame.Global.PushState(new StateManager.MessageState(
"We've received the convoy.\n" +
"If you need to upgrade your hovertank,\n" +
"you can do so at the truck bases.\n\n" +
"You'll need to wait until all\n" +
"deliveries are complete though\n" +
"to repair your hovertank, as we\n" +
"need to ship your hardened armor in from\n" +
"off-planet, and it takes weeks.\n\n" +
"PS. We found another 40 crystals."));
                    StateManager.PlayerData.Singleton.Crystals += 40f;
                    StateManager.PlayState.Singleton.SetObjective("Return to base");
                    break;
                case 3:
                    XNAEngine.XNAGame.Global.PushState(new StateManager.MessageState(
"Okay pilot. The convoy is complete.\n" +
"We just need to clean this area\n" +
"of the remaining intruders."));
                    StateManager.PlayState.Singleton.SetObjective("Secure the area");
                    m_bCleanup = true;
                    break;
            }
        }

        /// <summary>
        /// Removes only the skybox and terrain scene nodes, and skips each one that is null.
        /// </summary>
        public override void Cleanup()
        {
            if (m_nodeSkybox != null)
                Simulation.Singleton.Scene.RemoveObject(m_nodeSkybox);
            if (m_nodeTerrain != null)
                Simulation.Singleton.Scene.RemoveObject(m_nodeTerrain);
        }
    }
}
