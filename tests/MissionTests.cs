/*
 * Plays whole missions through Harness.Play, which leaves the game in the first mission once the
 * briefing and tip are closed, then drives it with key presses, clicks at fixed screen positions
 * and direct changes to singletons such as PlayerData, Knowledge and Simulation. Results are read
 * back from the text the game draws (Harness.Shown), from counters on Knowledge and PlayerData,
 * and from private fields fetched by reflection. Time is counted in frames, with 60 frames taken
 * as one second in the test names, so 5 * 60 is the five-second gap between trucks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GameLogic;
using StateManager;
using XNAEngine;
using Xunit;

namespace Tests
{
    public class MissionTests
    {
        // The shop lists Basic Gun, Basic Beam Gun, Medium Plasma Gun and EMP cannon, 40 pixels apart.
        static readonly Point BasicBeamGun = new Point(544, 202);
        /// <summary>
        /// RightMount is clicked only in the depot hangar; Install is used both there and on the
        /// power station screen.
        /// </summary>
        static readonly Point RightMount = new Point(342, 317);
        static readonly Point Install = new Point(618, 203);

        [Fact]
        public void TheDepotHangarSellsWeaponsForCreditsAndTheyFire()
        {
            Harness h = Harness.Play();
            HoverTank tank = (HoverTank)PlayState.Singleton.GetAvatar();
            // Placing the tank 100 units from the primary depot brings up the hangar prompt within
            // two frames.
            tank.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position + new Vector3(100, 0, 0);
            h.Frames(2);
            Assert.Contains("Press 'U' to enter this depot's hangar", h.Shown());

            h.Press(Keys.U);
            h.Click(BasicBeamGun.X, BasicBeamGun.Y);
            h.Click(RightMount.X, RightMount.Y);
            h.Click(Install.X, Install.Y);
            // With the starting credits, choosing the item, a mount and then Install fails with
            // this message.
            Assert.Contains("Not enough credits for Basic Beam Gun", h.Shown());
            // A message over the hangar pauses it; once it closes, choosing the item brings Install back.
            XNAGame.Global.PushState(new MessageState("Hold on"));
            h.Frames(1);
            // Enter closes the message and the hangar under it resumes; the item is chosen again
            // so that Install is offered.
            h.Press(Keys.Enter);
            h.Click(BasicBeamGun.X, BasicBeamGun.Y);

            PlayerData.Singleton.Credits = 600;
            h.Click(Install.X, Install.Y);
            Assert.Contains("Installed Basic Beam Gun", h.Shown());
            // 600 credits before the install and 100 after give a price of 500 for the Basic Beam
            // Gun.
            Assert.Equal(100, PlayerData.Singleton.Credits);
            Assert.IsType<GameLogic.BasicBeamGun>(tank.Mounts["Right"].Attachment);

            // Escape leaves the hangar; holding the left button for five frames fires the new gun,
            // and its private m_nodeBeam field having been set is the evidence that it fired.
            h.Press(Keys.Escape);
            Mouse.SetButton(0, ButtonState.Pressed);
            h.Frames(5);
            Mouse.SetButton(0, ButtonState.Released);
            Assert.NotNull(typeof(GameLogic.BasicBeamGun).GetField("m_nodeBeam", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(tank.Mounts["Right"].Attachment));
        }

        [Fact]
        public void PowerStationsAreArmedWithCrystalsAndFireAtUfos()
        {
            Harness h = Harness.Play();
            TowerQuad station = Harness.Live<TowerQuad>().First();
            HoverTank tank = (HoverTank)PlayState.Singleton.GetAvatar();
            // Forty units from the station is close enough for its configuration prompt.
            tank.GetObject().Position = station.GetObject().Position + new Vector3(40, 0, 0);
            h.Frames(2);
            Assert.Contains("Press 'U' to configure this power station", h.Shown());

            h.Press(Keys.U);
            h.Click(BasicBeamGun.X, BasicBeamGun.Y);
            h.Click(Install.X, Install.Y);
            Assert.Contains("Not enough crystals for Basic Beam Gun", h.Shown());
            // Going from 15 crystals to 5 puts the gun's price at 10 crystals; no mount is clicked
            // before Install on this screen.
            PlayerData.Singleton.Crystals = 15;
            h.Click(Install.X, Install.Y);
            Assert.Contains("Installed Basic Beam Gun", h.Shown());
            Assert.Equal(5, PlayerData.Singleton.Crystals);
            h.Click(590, 501);

            // The tank is moved off to the depot, so it is away from the station while the UFO is
            // held beside it.
            tank.GetObject().Position = Knowledge.Singleton.PrimaryTruckDepot.GetObject().Position;
            UFO ufo = new UFO();
            Simulation.Singleton.Add(ufo);
            float fHit = ufo.HitPoints;
            // The UFO is put back at the same spot every frame, for at most 300 frames (five
            // seconds), until its hit points first drop.
            for (int i = 0; i < 300 && ufo.HitPoints == fHit; i++)
            {
                ufo.GetObject().Position = station.GetObject().Position + new Vector3(0, 50, 100);
                h.Frames(1);
            }
            Assert.True(ufo.HitPoints < fHit);
        }
    
        static Scenario_1 Scenario()
        {
            // PlayState's private m_scenario is read by reflection, so renaming that field breaks
            // these tests at run time, not at build time.
            return (Scenario_1)typeof(PlayState).GetField("m_scenario", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(PlayState.Singleton);
        }

        [Fact]
        public void AConvoyIsTenTrucksFiveSecondsApartWithThreeEscortsAndArrivalsAreDelivered()
        {
            Harness h = Harness.Play();
            // Three escort trucks are live as soon as play starts.
            Assert.Equal(3, Harness.Live<EscortTruck>().Length);
            int launched = Knowledge.Singleton.TrucksLaunched;
            h.Frames(5 * 60);
            // One more truck has launched after five seconds; after 45 more the total is 10, so
            // the ten trucks go out five seconds apart.
            Assert.Equal(launched + 1, Knowledge.Singleton.TrucksLaunched);
            h.Frames(45 * 60);
            Assert.Equal(10, Knowledge.Singleton.TrucksLaunched);
            Assert.Contains("Escort the convoy of trucks", h.Shown());

            Truck truck = Harness.Live<Truck>().Last();
            // Moving the last truck to 30 units from the secondary depot delivers it within two
            // frames: it leaves play and TrucksFinished becomes 1.
            truck.GetObject().Position = Knowledge.Singleton.SecondaryTruckDepot.GetObject().Position + new Vector3(30, 0, 0);
            h.Frames(2);
            Assert.False(truck.Live);
            Assert.Equal(1, Knowledge.Singleton.TrucksFinished);
        }

        [Fact]
        public void ClearedConvoysPayCrystalsAndTheFifthEndsTheContract()
        {
            Harness h = Harness.Play();
            Scenario_1 scenario = Scenario();
            // Calling OnConvoyCleared directly counts a convoy as cleared without any truck being
            // destroyed.
            scenario.OnConvoyCleared();
            h.Frames(1);
            string s = h.Shown();
            Assert.Contains("You've cleared your first convoy. Not bad.", s);
            // The first clear pays 20 crystals; after the third the total is 120, and the
            // over-power flag is still off.
            Assert.Equal(20, PlayerData.Singleton.Crystals);
            h.Press(Keys.Enter);
            Assert.Contains("Return to base", h.Shown());
            Assert.True(PlayState.Singleton.ShowObjectivePosition);
            scenario.OnConvoyCleared();
            h.Press(Keys.Enter);
            scenario.OnConvoyCleared();
            h.Press(Keys.Enter);
            Assert.Equal(120, PlayerData.Singleton.Crystals);
            Assert.False(GameLogic.Scenario.m_bOverPower);

            // The convoy counts as cleared once none of its trucks is left; the fourth brings
            // hovertank escorts for the next.
            h.Frames(46 * 60);
            // The hovertank count is taken before the fourth clear so that the three added escorts
            // can be counted.
            int tanks = Harness.Live<HoverTank>().Length;
            foreach (Truck t in Knowledge.Singleton.GetTrucks().ToArray())
                Simulation.Singleton.Remove(t);
            // Removing every truck and running three frames lets the game itself notice the empty
            // convoy as the fourth clear.
            h.Frames(3);
            Assert.Contains("We only need one more", h.Shown());
            h.Press(Keys.Enter);
            Assert.True(GameLogic.Scenario.m_bOverPower);
            Assert.Equal(tanks + 3, Harness.Live<HoverTank>().Length);

            // A MaxScore of 100 and 3000 credits make this run a new high score; the Shown call
            // throws away the text captured so far.
            StartState.MaxScore = 100;
            PlayerData.Singleton.Credits = 3000;
            h.Shown();
            scenario.OnConvoyCleared();
            h.Frames(1);
            s = h.Shown();
            Assert.Contains("You have finished your contract for this base.", s);
            Assert.Contains("NOT BAD", s);
            // Enter moves from the contract message to the summary, and the next Enter returns to
            // the start screen, which then shows the day's high score of 3000.
            h.Press(Keys.Enter);
            s = h.Shown();
            Assert.Contains("SUMMARY", s);
            Assert.Contains("Credits earned 3000", s);
            Assert.Contains("HIGH SCORE", s);
            h.Press(Keys.Enter);
            h.Frames(2);
            Assert.Contains("High score of the Day 3000", h.Shown());
        }

        [Theory]
        [InlineData(typeof(UFOLarge))]
        [InlineData(typeof(UFOYellow))]
        public void UfosClaimEveryTruckNotOnlyTheFirst(Type kind)
        {
            // Abduction leaves one truck; all UFOs are then removed so that only the three UFOs of
            // the theory's kind choose targets, with a second truck placed nearby.
            Harness h = Harness.Play();
            Abduction(h);
            foreach (UFO o in Harness.Live<UFO>())
                Simulation.Singleton.Remove(o);
            Truck second = new Truck();
            second.GetObject().Position = Knowledge.Singleton.UFOSpawnPoint + new Vector3(-40, 0, 40);
            Simulation.Singleton.Add(second);
            for (int i = 0; i < 3; i++)
            {
                GameLogic.Object ufo = (GameLogic.Object)Activator.CreateInstance(kind);
                ufo.GetObject().Position = Knowledge.Singleton.UFOSpawnPoint + new Vector3(-60, 0, 20 * i);
                Simulation.Singleton.Add(ufo);
            }
            h.Frames(60);
            // After one second the second truck must also be among the targeted trucks, not only
            // the first.
            Assert.Contains(second, Knowledge.Singleton.GetTargetedTrucks());
        }

        /// <summary>A lone truck and a UFO beside it near the UFOs' base.</summary>
        static Truck Abduction(Harness h)
        {
            // Every UFO and truck in play is removed and one frame is run before the new pair is
            // added.
            foreach (GameLogic.Object o in Harness.Live<UFO>().Concat<GameLogic.Object>(Harness.Live<Truck>()))
                Simulation.Singleton.Remove(o);
            h.Frames(1);
            Truck truck = new Truck();
            truck.GetObject().Position = Knowledge.Singleton.UFOSpawnPoint + new Vector3(-40, 0, 0);
            UFO ufo = new UFO();
            ufo.GetObject().Position = Knowledge.Singleton.UFOSpawnPoint + new Vector3(-60, 0, 0);
            Simulation.Singleton.Add(truck);
            Simulation.Singleton.Add(ufo);
            // Throws away the screen text captured so far, so later checks see only what follows
            // this setup.
            h.Shown();
            return truck;
        }

        [Fact]
        public void AUfoCarriesOffATruckUnlessItIsShotDown()
        {
            Harness h = Harness.Play();
            Truck truck = Abduction(h);
            // Lifted by the beam.
            for (int i = 0; i < 30 * 60 && truck.GetObject().Position.Y < 10; i++)
                h.Frames(1);
            // Waiting up to 30 seconds for the truck to rise 10 units must bring up the
            // interception warning.
            Assert.Contains("MAYDAY: Truck is being intercepted", h.Shown());
            foreach (UFO abductor in Harness.Live<UFO>())
                abductor.OnDamage(100, PlayState.Singleton.GetAvatar());
            h.Frames(2);
            Assert.Contains("Truck was rescued", h.Shown());
            Assert.True(truck.Live);

            truck = Abduction(h);
            float fCredits = PlayerData.Singleton.Credits;
            // Left alone for up to a minute, the second truck is carried off: it leaves play,
            // TrucksCaptured becomes 1 and the player loses 500 credits.
            for (int i = 0; i < 60 * 60 && truck.Live; i++)
                h.Frames(1);
            Assert.Contains("Truck was lost", h.Shown());
            Assert.False(truck.Live);
            Assert.Equal(1, Knowledge.Singleton.TrucksCaptured);
            Assert.Equal(fCredits - 500, PlayerData.Singleton.Credits);
        }

        [Fact]
        public void AUfoLetsGoOfATruckThatHasLeftTheGame()
        {
            Harness h = Harness.Play();
            Truck truck = Abduction(h);
            h.Frames(1);
            // The truck is removed after the UFO has had one frame beside it; over the next 40
            // seconds no capture and no loss of credits may be recorded.
            Simulation.Singleton.Remove(truck);
            float fCredits = PlayerData.Singleton.Credits;
            h.Frames(40 * 60);
            Assert.Equal(0, Knowledge.Singleton.TrucksCaptured);
            Assert.Equal(fCredits, PlayerData.Singleton.Credits);
        }

        [Fact]
        public void ANewWaveOfTenComesFiveSecondsAfterTheUfosAreGone()
        {
            Harness h = Harness.Play();
            foreach (UFO ufo in Harness.Live<UFO>())
                Simulation.Singleton.Remove(ufo);
            // After four seconds with no UFOs the count is still 0; by six seconds a wave of 10
            // has arrived, which fits a five-second delay.
            h.Frames(4 * 60);
            Assert.Equal(0, Knowledge.Singleton.NumUFOs);
            h.Frames(2 * 60);
            Assert.Equal(10, Knowledge.Singleton.NumUFOs);
        }

        [Fact]
        public void UfoKillsPayByKindOnlyWhenAHovertankFired()
        {
            Harness h = Harness.Play();
            GameLogic.Object tank = PlayState.Singleton.GetAvatar();
            GameLogic.Object escort = Harness.Live<EscortTruck>().First();
            MotorizedObject[] ufos = { new UFO(), new UFOYellow(), new UFOLarge(), new UFO() };
            GameLogic.Object[] shooters = { tank, tank, tank, escort };
            float[] pay = { 50, 60, 1000, 0 };
            for (int i = 0; i < ufos.Length; i++)
            {
                Simulation.Singleton.Add(ufos[i]);
                // One frame runs after each Add, before the kill. Kills by the tank pay 50, 60 and
                // 1000 for UFO, UFOYellow and UFOLarge, and a kill by an escort truck pays
                // nothing.
                h.Frames(1);
                float fBefore = PlayerData.Singleton.Credits;
                ufos[i].OnDamage(10000, shooters[i]);
                Assert.Equal(fBefore + pay[i], PlayerData.Singleton.Credits);
            }
            Assert.Contains("UFO destroyed", h.Shown());
        }

        [Fact]
        public void LosingTheTankShowsTheEndingByCreditsThenTheStartScreen()
        {
            Harness h = Harness.Play();
            PlayerData.Singleton.Credits = 1500;
            // A thousand damage from an escort destroys the tank; 1500 credits falls in the 1000
            // to 1999 band, which picks the ending checked below.
            PlayState.Singleton.GetAvatar().OnDamage(1000, Harness.Live<EscortTruck>().First());
            h.Frames(1);
            Assert.Contains("Your hovertank was destroyed", h.Shown());
            h.Frames(9 * 60);
            // The notice shown first lacks the full stop checked here, so this proves the ending
            // screen has not appeared after nine seconds; by eleven seconds it has.
            Assert.DoesNotContain("Your hovertank was destroyed.", h.Shown());
            h.Frames(2 * 60);
            string s = h.Shown();
            Assert.Contains("Your hovertank was destroyed.", s);
            Assert.Contains("You have just enough to buy a new hovertank.", s);
            h.Press(Keys.Enter);
            h.Frames(2);
            // Enter leaves the ending, and the start screen is recognised by the UI/ButtonStart
            // texture it draws.
            Assert.Contains("UI/ButtonStart", h.Shown());
        }

        [Fact]
        public void TheEndingFollowsTheCreditBands()
        {
            // The values sit on each side of the band edges 0, 1000, 2000, 5000 and 10000:
            // anything below 0 gives message 0, and each edge moves one message up, so 999 gives 1
            // and 1000 gives 2.
            float[] credits = { -1, 0, 999, 1000, 1999, 2000, 4999, 5000, 9999, 10000 };
            int[] ending = { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5 };
            for (int i = 0; i < credits.Length; i++)
            {
                PlayerData.Singleton.Credits = credits[i];
                // Assert.Same requires the very entry from EndingMessages, not just an equal
                // string.
                Assert.Same(PlayState.EndingMessages[ending[i]], PlayState.GetEndingMessage(0));
            }
        }
    }
}
