/*
 * Holds the shared world state that game objects query: registries of targetables, actionables,
 * depots, path nodes and trucks, truck counters, and a table of path distances between every
 * ordered pair of path nodes. Objects register and unregister themselves through the Add and
 * Remove methods, and the static Singleton points at the most recently constructed instance. The
 * distance table must be built after all path nodes are added and before CreatePath or
 * GetClosestFromList read it, either by CalcPathMatrix or by CreatePathMatrix followed by
 * SetPathMatrix calls. CreatePath then turns two world positions into a waypoint list by stepping
 * through node connections, guided by that table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

namespace GameLogic
{
    public class Knowledge
    {
        #region interfaces
        #region IActionable
        /// <summary>
        /// Implemented by objects the player can use when close by. GetClosestActionable casts each
        /// implementer to Object to read its position, so implementers must also derive from
        /// Object.
        /// </summary>
        public interface IActionable
        {
            float GetActionRadius();
            String GetActionString();
            void DoAction(Object objInitiator);
        }
        #endregion
        #endregion

        #region variables
        #region statics
        /// <summary>
        /// Assigned in the constructor, so it refers to whichever Knowledge was created last.
        /// </summary>
        public static Knowledge Singleton;
        #endregion

        #region variables
        /// <summary>
        /// Reference point for SetupTruckDepots, so set it before that call.
        /// </summary>
        public Vector3 StartPoint = new Vector3();
        public Vector3 UFOSpawnPoint = new Vector3();

        List<Object> m_Targetables;
        List<TruckDepot> m_TruckDepots;
        List<PathNode> m_PathNodes;
        List<Truck> m_Trucks;
        List<Truck> m_TargetedTrucks;
        List<IActionable> m_Actionables;

        /// <summary>
        /// The outer key is the source node and the inner key is the destination. The value is the
        /// path length, where float.MaxValue means unreachable or not yet set.
        /// </summary>
        Dictionary<PathNode, Dictionary<PathNode, float>> m_PathMatrix;

        // knowledge always knows the closest depot to the start, therefore the player's depot
        public TruckDepot PrimaryTruckDepot;
        /// <summary>
        /// The depot farthest from StartPoint, chosen in SetupTruckDepots. With a single depot it
        /// is the same object as PrimaryTruckDepot.
        /// </summary>
        public TruckDepot SecondaryTruckDepot;

        public int TrucksFinished = 0;
        public int TrucksLaunched = 0;
        public int TrucksCaptured = 0;

        public int NumUFOs = 0;
        #endregion
        #endregion

        #region construction
        public Knowledge()
        {
            Singleton = this;
            m_Targetables = new List<Object>();
            m_TruckDepots = new List<TruckDepot>();
            m_PathNodes = new List<PathNode>();
            m_Trucks = new List<Truck>();
            m_TargetedTrucks = new List<Truck>();
            m_Actionables = new List<IActionable>();
            Reset();
        }
        #endregion

        #region methods
        /// <summary>
        /// Clears the registries, depot picks and counters. m_Actionables, m_PathMatrix, StartPoint
        /// and UFOSpawnPoint are left as they are.
        /// </summary>
        public void Reset()
        {
            m_Targetables.Clear();
            m_TruckDepots.Clear();
            m_PathNodes.Clear();
            m_Trucks.Clear();
            m_TargetedTrucks.Clear();

            PrimaryTruckDepot = null;
            SecondaryTruckDepot = null;

            TrucksFinished = 0;
            TrucksLaunched = 0;
            TrucksCaptured = 0;

            NumUFOs = 0;
        }

        /// <summary>
        /// Makes a single pass that keeps the depot nearest to StartPoint as primary and the
        /// farthest as secondary, comparing squared distances. Ties keep the depot seen first. Both
        /// slots start from the first depot while null, so one depot fills both, and an empty list
        /// leaves them unchanged.
        /// </summary>
        public void SetupTruckDepots()
        {
            #region figure out truckdepots, primary and secondary
            foreach (TruckDepot depot in m_TruckDepots)
            {
                if (PrimaryTruckDepot == null)
                    PrimaryTruckDepot = depot;
                if (SecondaryTruckDepot == null)
                    SecondaryTruckDepot = depot;

                if (Vector3.DistanceSquared(depot.GetObject().Position, StartPoint)
                    < Vector3.DistanceSquared(PrimaryTruckDepot.GetObject().Position, StartPoint))
                    PrimaryTruckDepot = depot;
                if (Vector3.DistanceSquared(depot.GetObject().Position, StartPoint)
                    > Vector3.DistanceSquared(SecondaryTruckDepot.GetObject().Position, StartPoint))
                    SecondaryTruckDepot = depot;
            }
            #endregion
        }

        /// <summary>
        /// Runs an exhaustive depth-first search that tries every branch through Connections and
        /// keeps the shortest total. It returns float.MaxValue when no branch reaches the
        /// destination. Example: in a chain A-B-C with A–B of 10 and B–C of 5, A has no direct link
        /// to C, so it tries B and gets 10 + GetDistance(B, C) = 10 + 5 = 15.
        /// </summary>
        protected float GetDistance(PathNode pathnodeSource, PathNode pathnodeDest, List<PathNode> listpathtaken)
        {
            if (pathnodeSource == pathnodeDest)
                return (0.0f);

            // A direct link returns the straight-line length without searching further, because
            // any detour through other node positions can be no shorter than the straight line.
            if (pathnodeSource.Connections.Contains(pathnodeDest))
                return (Vector3.Distance(pathnodeSource.GetPosition(), pathnodeDest.GetPosition()));

            float fBest = float.MaxValue;
            foreach (PathNode pathnodeChild in pathnodeSource.Connections)
            {
                // Skipping nodes already on this branch is what ends the recursion on cyclic
                // graphs. Each child gets its own copy of the list, so sibling branches don't see
                // each other's nodes.
                if (!listpathtaken.Contains(pathnodeChild))
                {
                    List<PathNode> listpathnew = new List<PathNode>(listpathtaken);
                    listpathnew.Add(pathnodeChild);
                    float fDist = Vector3.Distance(pathnodeSource.GetPosition(), pathnodeChild.GetPosition());
                    fDist += GetDistance(pathnodeChild, pathnodeDest, listpathnew);
                    if (fDist < fBest)
                    {
                        fBest = fDist;
                    }
                }
            }
            return (fBest);
        }

        /// <summary>
        /// Fills the matrix by running the full search for every ordered pair. That is n*n
        /// searches, for example 400 searches for 20 nodes. The output of DumpPathMatrix can be
        /// replayed through CreatePathMatrix and SetPathMatrix to skip this cost.
        /// </summary>
        public void CalcPathMatrix()
        {
            // create empty 
            m_PathMatrix = new Dictionary<PathNode, Dictionary<PathNode, float>>();
            foreach (PathNode pathnodeSource in m_PathNodes)
            {
                m_PathMatrix[pathnodeSource] = new Dictionary<PathNode, float>();

                foreach (PathNode pathnodeDest in m_PathNodes)
                {
                    m_PathMatrix[pathnodeSource][pathnodeDest] = GetDistance(pathnodeSource, pathnodeDest, new List<PathNode>());
                }
            }
        }

        /// <summary>
        /// Fills every pair with float.MaxValue so that SetPathMatrix can overwrite entries one at
        /// a time. All path nodes must be added first, because the table only has keys for nodes
        /// present now.
        /// </summary>
        public void CreatePathMatrix()
        {
            // create empty 
            m_PathMatrix = new Dictionary<PathNode, Dictionary<PathNode, float>>();
            foreach (PathNode pathnodeSource in m_PathNodes)
            {
                m_PathMatrix[pathnodeSource] = new Dictionary<PathNode, float>();

                foreach (PathNode pathnodeDest in m_PathNodes)
                {
                    m_PathMatrix[pathnodeSource][pathnodeDest] = float.MaxValue;
                }
            }
        }

        /// <summary>
        /// Finds both nodes by name through Simulation.Singleton.FindByName. Both must be PathNodes
        /// that were in m_PathNodes when the table was created, or the cast or the dictionary
        /// lookup throws.
        /// </summary>
        public void SetPathMatrix(String sPathNodeSource, String sPathNodeDest, float fDist)
        {
            PathNode pathnodeSource = (PathNode)Simulation.Singleton.FindByName(sPathNodeSource);
            PathNode pathnodeDest = (PathNode)Simulation.Singleton.FindByName(sPathNodeDest);

            m_PathMatrix[pathnodeSource][pathnodeDest] = fDist;
        }


        /// <summary>
        /// Writes one console line per source node, holding a SetPM call for each destination. The
        /// invariant culture keeps the decimal point as '.' whatever the system locale.
        /// </summary>
        public void DumpPathMatrix()
        {
            foreach (PathNode pathnodeSource in m_PathNodes)
            {
                foreach (PathNode pathnodeDest in m_PathNodes)
                {
                    Console.Write("SetPM(\"" + pathnodeSource.Name + "\",\"" + pathnodeDest.Name + "\"," + m_PathMatrix[pathnodeSource][pathnodeDest].ToString(System.Globalization.CultureInfo.InvariantCulture) + ");");
                }
                Console.WriteLine("");
            }
        }

        /// <summary>
        /// Nodes added after the table is built have no entries in it.
        /// </summary>
        public void AddPathNode(PathNode pathnode)
        {
            m_PathNodes.Add(pathnode);
        }

        public void RemovePathNode(PathNode pathnode)
        {
            m_PathNodes.Remove(pathnode);
        }

        /// <summary>
        /// Sums the squared segment lengths, which is not the square of the total length. Segments
        /// of 3 and 4 give 9 + 16 = 25, not 49. A path with fewer than two nodes gives 0.
        /// </summary>
        protected float GetDistanceSquared(List<PathNode> Path)
        {
            float fDist = 0;
            PathNode pnLast = null;
            foreach (PathNode pn in Path)
            {
                if (pnLast != null)
                {
                    fDist += Vector3.DistanceSquared(pnLast.GetPosition(), pn.GetPosition());
                }
                pnLast = pn;
            }
            return (fDist);
        }

        /// <summary>
        /// Picks the node in list with the smallest table distance to pathnode. Because the
        /// comparison is strict less-than, ties keep the first node, and the result is null for an
        /// empty list or when every entry is float.MaxValue.
        /// </summary>
        public PathNode GetClosestFromList(List<PathNode> list, PathNode pathnode)
        {
            float fDist = float.MaxValue;
            PathNode pnBest = null;
            foreach (PathNode pn in list)
            {
                if (m_PathMatrix[pn][pathnode] < fDist)
                {
                    fDist = m_PathMatrix[pn][pathnode];
                    pnBest = pn;
                }
            }
            return (pnBest);
        }


        /// <summary>
        /// Snaps vSource and vDest to their nearest path nodes by squared distance. It then walks
        /// from the start node, moving each step to the neighbour whose table distance to the end
        /// node is smallest. The result holds each visited node position, then the end node, then
        /// vDest, and leaves out vSource. Example: in a chain A-B-C with the source near A and the
        /// destination near C, the result is [A, B, C, vDest].
        /// </summary>
        public List<Vector3> CreatePath(Vector3 vSource, Vector3 vDest)
        {
            List<Vector3> listreturn = new List<Vector3>();
            PathNode pnClosestS = null; float fDistS = float.MaxValue;
            PathNode pnClosestD = null; float fDistD = float.MaxValue;

            #region retrieve closest start node to source and closest end node to dest
            foreach (PathNode pn in m_PathNodes)
            {
                // retrieve start
                float fDist = Vector3.DistanceSquared(pn.GetPosition(), vSource);
                if (fDist < fDistS)
                {
                    fDistS = fDist;
                    pnClosestS = pn;
                }

                // retrieve end
                fDist = Vector3.DistanceSquared(pn.GetPosition(), vDest);
                if (fDist < fDistD)
                {
                    fDistD = fDist;
                    pnClosestD = pn;
                }
            }
            #endregion


            // let pathnodeStart be closest node to start of truck
            PathNode pathnodeStart = pnClosestS;


            #region calculate intermittent PathNotes

            // When source and destination snap to the same node, the loop is skipped and the
            // result is just that node and vDest.
            while (pathnodeStart != pnClosestD)
            {
                listreturn.Add(pathnodeStart.GetPosition());
                pathnodeStart = GetClosestFromList(pathnodeStart.Connections, pnClosestD);
            }
            #endregion

            listreturn.Add(pathnodeStart.GetPosition());
            listreturn.Add(vDest);

            return (listreturn);
        }


        #region GetClosest functions for ControllableObject
        /// <summary>
        /// Scans linearly for the nearest targetable on team iTeam that passes
        /// IntersectsFlags(iFlags). It compares squared lengths to avoid square roots and returns
        /// null if nothing matches.
        /// </summary>
        public Object GetClosestInsideTeam(Vector3 vPos, int iTeam, int iFlags)
        {
            Object objectBest = null;
            float fBest = float.MaxValue;
            
            foreach (Object obj in m_Targetables)
            {
                if ((obj.Team == iTeam) && (obj.IntersectsFlags(iFlags)))
                {
                    float fNew = (obj.GetObject().Position - vPos).LengthSquared();
                    if (fNew < fBest)
                    {
                        objectBest = obj;
                        fBest = fNew;
                    }

                }
            }

            return (objectBest);
        }


        /// <summary>
        /// Uses the same scan as GetClosestInsideTeam, but accepts only objects whose Team differs
        /// from iTeam.
        /// </summary>
        public Object GetClosestOutsideTeam(Vector3 vPos, int iTeam, int iFlags)
        {
            Object objectBest = null;
            float fBest = float.MaxValue;

            foreach (Object obj in m_Targetables)
            {
                if ((obj.Team != iTeam) && (obj.IntersectsFlags(iFlags)))
                {
                    float fNew = (obj.GetObject().Position - vPos).LengthSquared();
                    if (fNew < fBest)
                    {
                        objectBest = obj;
                        fBest = fNew;
                    }
                }
            }

            return (objectBest);
        }
        #endregion GetClosest functions for ControllableObject

        #region Targetables
        public void AddTargetable(Object obj)
        {
            m_Targetables.Add(obj);
        }
        public void RemoveTargetable(Object obj)
        {
            m_Targetables.Remove(obj);
        }
        #endregion

        #region Actionables
        /// <summary>
        /// Returns the nearest actionable whose distance to vPos is strictly less than its own
        /// action radius, or null if there is none. Both tests use squared values, so a radius of
        /// 110 becomes 12100 and is compared with the squared distance.
        /// </summary>
        public IActionable GetClosestActionable(Vector3 vPos)
        {
            IActionable actionableBestDist = null;
            float fBestDistSquared = float.MaxValue;

            foreach (IActionable actionableCur in m_Actionables)
            {
                float fCurDistSquared = (((Object)actionableCur).GetObject().Position - vPos).LengthSquared();
                float fRadiusSquared = actionableCur.GetActionRadius() * actionableCur.GetActionRadius();
                if (fCurDistSquared < fBestDistSquared && fCurDistSquared < fRadiusSquared)
                {
                    actionableBestDist = actionableCur;
                    fBestDistSquared = fCurDistSquared;
                }
            }

            return (actionableBestDist);
        }



        public void AddActionable(IActionable actionable)
        {
            m_Actionables.Add(actionable);
        }
        public void RemoveActionable(IActionable actionable)
        {
            m_Actionables.Remove(actionable);
        }
        #endregion

        #region TruckDepots
        /// <summary>
        /// Returns the live list, so changes made by callers alter what Knowledge holds. GetTrucks
        /// and GetTargetedTrucks do the same.
        /// </summary>
        public List<TruckDepot> GetTruckDepots()
        {
            return (m_TruckDepots);
        }
        public void AddTruckDepot(TruckDepot truckdepot)
        {
            m_TruckDepots.Add(truckdepot);
        }
        public void RemoveTruckDepot(TruckDepot truckdepot)
        {
            m_TruckDepots.Remove(truckdepot);
        }
        #endregion

        #region Trucks
        public List<Truck> GetTrucks()
        {
            return (m_Trucks);
        }
        public void AddTruck(Truck truck)
        {
            m_Trucks.Add(truck);
        }
        public void RemoveTruck(Truck truck)
        {
            m_Trucks.Remove(truck);
        }
        #endregion

        #region TargetedTrucks
        public List<Truck> GetTargetedTrucks()
        {
            return (m_TargetedTrucks);
        }
        public void AddTargetedTruck(Truck truck)
        {
            m_TargetedTrucks.Add(truck);
        }
        public void RemoveTargetedTruck(Truck truck)
        {
            m_TargetedTrucks.Remove(truck);
        }
        #endregion


        #endregion
    }
}
