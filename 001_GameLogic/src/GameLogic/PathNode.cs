/*
 * A waypoint in an undirected graph of path nodes. Static Link and Unlink update both endpoints,
 * so each node's Connections stays symmetric, and every change rebuilds that node's link quads. In
 * edit mode the node shows as a transparent sphere with one quad toward each neighbour; otherwise
 * it is taken out of the selectables. OnCreated lifts the node above the terrain and registers it
 * with Knowledge, and OnDestroyed unregisters it.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;
using static XNAEngine.XNASound;

namespace GameLogic
{
    public class PathNode : Object, ISelectable
    {
        private IXNASceneNode m_node;
        /// <summary>
        /// Exists from construction, before OnCreated. GetObject returns it, so position and scale
        /// are read from it throughout.
        /// </summary>
        private XNAModel m_model = new XNAModel("Resources/Sphere");

        List<PathNode> m_Connections;
        public List<PathNode> Connections
        {
            get { return m_Connections; }
        }

        List<IXNASceneNode> m_Links;
        BoundingSphere m_boundingsphere;

        /// <summary>
        /// Both constructors call this, and Link, Unlink and the link rebuild all need these lists
        /// to exist.
        /// </summary>
        protected void Init()
        {
            m_Connections = new List<PathNode>();
            m_Links = new List<IXNASceneNode>();
        }

        public PathNode()
        {
            m_sName = Simulation.CreateName();
            Init();
        }

        public PathNode(string sName)
        {
            m_sName = sName;
            Init();
        }

        /// <summary>
        /// Drops and redraws every quad rather than adding one, so each change costs one quad per
        /// connection. Each quad runs from this node to a neighbour, with its second corners offset
        /// by (1,1,1). Since both endpoints draw, each edge appears twice.
        /// </summary>
        protected void RecreateLinks()
        {
            ClearLinks();

            if (Simulation.EditMode)
            {
                foreach (PathNode pathnode in m_Connections)
                {
                    XNATexturedQuad texturedquad = new XNATexturedQuad("Resources/Line",
                        GetObject().Position, GetObject().Position + Vector3.UnitY + Vector3.UnitX + Vector3.UnitZ,
                        pathnode.GetObject().Position, pathnode.GetObject().Position + Vector3.UnitY + Vector3.UnitX + Vector3.UnitZ);
                    texturedquad.Transparent = true;
                    texturedquad.SetShader("PlasmaBoltShader");

                    IXNASceneNode link = Simulation.Singleton.Scene.AddObject(texturedquad);
                    m_Links.Add(link);
                }
            }
        }

        public void UnlinkAll()
        {
            // Iterates a copy because Unlink removes from m_Connections, and changing a List
            // during foreach throws.
            PathNode[] pathnodes = new PathNode[m_Connections.Count];
            m_Connections.CopyTo(pathnodes);

            foreach (PathNode pathnode in pathnodes)
            {
                // Both sides are removed, so no neighbour keeps a link back to this node.
                Unlink(this, pathnode);
            }
        }

        public static void Link(PathNode pathnode0, PathNode pathnode1)
        {
            pathnode0.Link(pathnode1);
            pathnode1.Link(pathnode0);
        }

        public static void Unlink(PathNode pathnode0, PathNode pathnode1)
        {
            pathnode0.Unlink(pathnode1);
            pathnode1.Unlink(pathnode0);
        }

        protected void Link(PathNode pathnode)
        {
            // A duplicate link is ignored and skips the rebuild.
            if (!m_Connections.Contains(pathnode))
            {
                m_Connections.Add(pathnode);

                RecreateLinks();
            }
        }

        protected void Unlink(PathNode pathnode)
        {
            // Rebuilds even when the node was not connected.
            m_Connections.Remove(pathnode);

            RecreateLinks();
        }

        public void Resize(float f)
        {
            // Grows or shrinks uniformly from the X scale, clamped to 1..200: 5 + 3 gives 8, 199 +
            // 5 gives 200, and 2 - 4 gives 1.
            float s = m_model.Scaling.X + f;
            s = System.Math.Max(s, 1);
            s = System.Math.Min(s, 200);
            m_model.Scaling = new Vector3(s, s, s);
        }

        protected void ClearLinks()
        {
            if (Simulation.EditMode)
            {
                foreach (IXNASceneNode pathnode in m_Links)
                {
                    Simulation.Singleton.Scene.RemoveObject(pathnode);
                }

                m_Links.Clear();
            }
        }

        public override void Update()
        {
        }

        public override void OnCreated()
        {
            if (Simulation.EditMode)
            {
                m_model.Transparent = true;

                m_node = Simulation.Singleton.Scene.AddObject(m_model);

                m_model.SetShader("PlasmaBoltShader");
            }
            else
            {
                Simulation.Singleton.RemoveFromSelectables(this);
            }

            Vector3 vPosition = m_model.Position;
            vPosition.Y = Simulation.Terrain.GetHeightAt(vPosition.X, vPosition.Z) + 5;
            // Sets the scale to 5 and places the node 5 units above the terrain height at its X,
            // Z, overwriting any earlier Resize.
            m_model.Scaling = new Vector3(5.0f, 5.0f, 5.0f);
            m_model.Position = vPosition;

            Knowledge.Singleton.AddPathNode(this);
        }

        public override void OnDestroyed()
        {
            Knowledge.Singleton.RemovePathNode(this);

            ClearLinks();

            Simulation.Singleton.Scene.RemoveObject(m_node);
        }

        //Selectable functions
        //This object is selectable
        public override XNAObject GetObject()
        {
            return m_model;
        }

        public void OnCollide(ICollider collider)
        {
        }

        //ISelectable
        public BoundingSphere GetBoundingSphere()
        {
            m_boundingsphere.Center = m_model.Position;
            // The radius follows the X scale, so a node after OnCreated has radius 5. The struct
            // is returned by value.
            m_boundingsphere.Radius = m_model.Scaling.X;
            return m_boundingsphere;
        }

        public Vector3 GetPosition()
        {
            return m_model.Position;
        }

        public void WriteConnections()
        {
            if (m_Connections.Count == 0)
            {
                System.Console.WriteLine("//Unlinked pathnode!!!");
            }
            // Prints each connection as the text of a Link call. A symmetric edge is printed once
            // from each end when both nodes write.
            foreach (PathNode pn in m_Connections)
            {
                System.Console.WriteLine("Link(\"" + Name + "\",\"" + pn.Name + "\");");
            }
        }
    }
}
