/*
 * Holds hard-coded layout data for two scenarios as static fields. Each nested class's Load fills
 * its TruckDepots and PathNodes lists with integer points, and Scenario1's Load also sets StartPos
 * and configures terrain constants. The lists stay null until Load runs, so readers must call the
 * matching Load first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GameLogic
{
    public class RawResources
    {
        /// <summary>
        /// Its StartPos is a Point assigned in Load, unlike Scenario2's Vector3, which is set at
        /// type initialisation.
        /// </summary>
        public class Scenario1
        {
            /// <summary>
            /// Passed to the terrain at the start of Load, before any points are added.
            /// </summary>
            public const int LandTacticalSize = 512;

            /// <summary>
            /// Fixed at type initialisation; Load does not change it.
            /// </summary>
            public static Vector3 UFOStartPos = new Vector3(959.8047f, 164.2746f, 61.34863f);
            /// <summary>
            /// Holds the default Point (0, 0) until Load assigns it.
            /// </summary>
            public static Point StartPos;

            /// <summary>
            /// Public and mutable, and null before Load.
            /// </summary>
            public static List<Point> TruckDepots = null;
            public static List<Point> PathNodes = null;

            public static void Load()
            {
                // Runs before the lists are built. Scenario2.Load makes no such call.
                Simulation.Terrain.SetConstantsUsingTextureSize(LandTacticalSize);

                // Each Load allocates new lists, replacing the old ones, so repeated loads do not
                // duplicate entries. A reference kept from an earlier call still sees the old
                // list.
                TruckDepots = new List<Point>();
                PathNodes = new List<Point>();

                TruckDepots.Add(new Point(53, 53));
                // Set between the two depot adds; that order affects neither list.
                StartPos = new Point(78, 83);
                TruckDepots.Add(new Point(420, 485));

                // Points are stored in the order added, 45 in all, and list indices follow that
                // order.
                PathNodes.Add(new Point(-656, -712));
                PathNodes.Add(new Point(-730, -404));
                PathNodes.Add(new Point(-707, -128));
                PathNodes.Add(new Point(-611, 29));
                PathNodes.Add(new Point(-600, 154));
                PathNodes.Add(new Point(-787, 283));
                PathNodes.Add(new Point(-768, 500));
                PathNodes.Add(new Point(-749, 750));
                PathNodes.Add(new Point(-526, 813));
                PathNodes.Add(new Point(-294, 801));
                PathNodes.Add(new Point(-319, 598));
                PathNodes.Add(new Point(-325, 400));
                PathNodes.Add(new Point(-88, 252));
                PathNodes.Add(new Point(-253, 140));
                PathNodes.Add(new Point(-243, -28));
                PathNodes.Add(new Point(-330, -176));
                PathNodes.Add(new Point(-296, -315));
                PathNodes.Add(new Point(-213, -436));
                PathNodes.Add(new Point(-280, -577));
                PathNodes.Add(new Point(-431, -734));
                PathNodes.Add(new Point(109, -467));
                PathNodes.Add(new Point(295, -536));
                PathNodes.Add(new Point(609, -527));
                PathNodes.Add(new Point(707, -675));
                PathNodes.Add(new Point(828, -818));
                PathNodes.Add(new Point(685, -313));
                PathNodes.Add(new Point(611, -175));
                PathNodes.Add(new Point(464, -129));
                PathNodes.Add(new Point(295, -162));
                PathNodes.Add(new Point(213, -76));
                PathNodes.Add(new Point(269, 50));
                PathNodes.Add(new Point(343, 135));
                PathNodes.Add(new Point(338, 216));
                PathNodes.Add(new Point(372, 386));
                PathNodes.Add(new Point(125, 226));
                PathNodes.Add(new Point(66, 629));
                PathNodes.Add(new Point(324, 820));
                PathNodes.Add(new Point(494, 834));
                PathNodes.Add(new Point(684, 820));
                PathNodes.Add(new Point(715, 701));
                PathNodes.Add(new Point(794, 522));
                PathNodes.Add(new Point(803, 290));
                PathNodes.Add(new Point(720, 137));
                PathNodes.Add(new Point(583, 45));
                // Added last, so it sits at index 44.
                PathNodes.Add(new Point(-202, 533));
            }
        }

        /// <summary>
        /// Same pattern as Scenario1, but its start positions are Vector3 values fixed at type
        /// initialisation.
        /// </summary>
        public class Scenario2
        {
            public static Vector3 StartPos = new Vector3(-767.5439f, 8.833426f, -650.8047f);
            public static Vector3 UFOStartPos = new Vector3(946.744f, 198.0424f, -70.33758f);

            public static List<Point> TruckDepots = null;
            public static List<Point> PathNodes = null;

            /// <summary>
            /// Only rebuilds the two lists and touches neither the terrain nor the start positions.
            /// </summary>
            public static void Load()
            {
                // Calling Load again discards the previous contents rather than appending.
                TruckDepots = new List<Point>();
                PathNodes = new List<Point>();

                // Two depots, at indices 0 and 1 in add order.
                TruckDepots.Add(new Point(-811, -816));
                TruckDepots.Add(new Point(-662, 472));

                // 53 points, kept in insertion order.
                PathNodes.Add(new Point(-788, -744));
                PathNodes.Add(new Point(-734, -631));
                PathNodes.Add(new Point(-761, -514));
                PathNodes.Add(new Point(-736, -391));
                PathNodes.Add(new Point(-694, -297));
                PathNodes.Add(new Point(-625, -203));
                PathNodes.Add(new Point(-580, -61));
                PathNodes.Add(new Point(-496, -139));
                PathNodes.Add(new Point(-333, -248));
                PathNodes.Add(new Point(-289, -272));
                PathNodes.Add(new Point(-241, -274));
                PathNodes.Add(new Point(-219, -350));
                PathNodes.Add(new Point(-180, -516));
                PathNodes.Add(new Point(-140, -688));
                PathNodes.Add(new Point(-33, -765));
                PathNodes.Add(new Point(46, -785));
                PathNodes.Add(new Point(167, -781));
                PathNodes.Add(new Point(291, -743));
                PathNodes.Add(new Point(436, -732));
                PathNodes.Add(new Point(570, -789));
                PathNodes.Add(new Point(665, -804));
                PathNodes.Add(new Point(757, -704));
                PathNodes.Add(new Point(787, -626));
                PathNodes.Add(new Point(737, -565));
                PathNodes.Add(new Point(725, -444));
                PathNodes.Add(new Point(611, -317));
                PathNodes.Add(new Point(530, -256));
                PathNodes.Add(new Point(476, -217));
                PathNodes.Add(new Point(367, -231));
                PathNodes.Add(new Point(293, -246));
                PathNodes.Add(new Point(237, -136));
                PathNodes.Add(new Point(236, 95));
                PathNodes.Add(new Point(159, -29));
                PathNodes.Add(new Point(53, 13));
                PathNodes.Add(new Point(359, 183));
                PathNodes.Add(new Point(466, 241));
                PathNodes.Add(new Point(574, 331));
                PathNodes.Add(new Point(672, 375));
                PathNodes.Add(new Point(666, 472));
                PathNodes.Add(new Point(642, 565));
                PathNodes.Add(new Point(619, 650));
                PathNodes.Add(new Point(515, 699));
                PathNodes.Add(new Point(451, 759));
                PathNodes.Add(new Point(350, 749));
                PathNodes.Add(new Point(238, 716));
                PathNodes.Add(new Point(151, 671));
                PathNodes.Add(new Point(69, 546));
                PathNodes.Add(new Point(0, 465));
                PathNodes.Add(new Point(-122, 417));
                PathNodes.Add(new Point(-179, 478));
                PathNodes.Add(new Point(-261, 570));
                PathNodes.Add(new Point(-368, 625));
                PathNodes.Add(new Point(-575, 612));
            }
        }
    }
}
