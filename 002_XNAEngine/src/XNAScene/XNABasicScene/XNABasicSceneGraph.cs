/*
 * Holds scene objects in a tree of nodes and draws them in a sorted order each frame. Leaf nodes
 * wrap one XNAObject. AddObject hangs each new leaf directly under the root and returns it as a
 * handle for RemoveObject. Draw walks the tree to collect every object into one list, sorts it
 * with this class's own Compare, then draws each object. The sort puts opaque objects first,
 * nearest first, then transparent objects farthest first, with distance measured to the active
 * camera. After LoadGraphicsContent has run once, objects added later load their content
 * immediately instead of waiting for a bulk load.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNAObjects.XNAObjectComponents;
using XNAEngine.XNACameras;

namespace XNAEngine.XNAScene.XNABasicScene
{
    public class XNANode
    {
        protected XNANodeCollection m_nodes;

        public XNANode()
        {
            m_nodes = new XNANodeCollection();
        }

        public void AddNode(XNANode newNode)
        {
            // Duplicates are allowed; a node added twice is visited twice.
            m_nodes.Add(newNode);
        }
        public void RemoveNode(XNANode node)
        {
            // Removes the first matching entry and does nothing if the node is absent.
            m_nodes.Remove(node);
        }
        public virtual void Update()
        {
            foreach (XNANode node in m_nodes)
                node.Update();
        }
        /// <summary>
        /// Load the graphics content of all child nodes.
        /// </summary>
        public virtual void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            foreach (XNANode node in m_nodes)
                node.LoadGraphicsContent(device, loader);
        }

        /// <summary>
        /// The list is shared down the recursion, so every node appends to the same list.
        /// </summary>
        public virtual void Draw(ref List<XNAObject> objects)
        {
            foreach (XNANode node in m_nodes)
                node.Draw(ref objects);
        }
    }
    /// <summary>
    /// Its overrides do not recurse, so child nodes added to an object node are neither loaded nor
    /// drawn.
    /// </summary>
    public class XNAObjectNode : XNANode, IXNASceneNode
    {
        private XNAObject m_object;

        public XNAObjectNode(XNAObject newObject)
        {
            m_object = newObject;
        }

        public override void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            if (m_object is IXNALoadable)
                ((IXNALoadable)m_object).LoadGraphicsContent(device, loader);
        }
        public override void Draw(ref List<XNAObject> objects)
        {
            // Only collects the object; drawing order is decided later by the sort.
            objects.Add(m_object);
        }
    }
    public class XNANodeCollection : System.Collections.ObjectModel.Collection<XNANode>
    {
        public XNANodeCollection() { }

    }
    public class XNABasicSceneGraph : IXNAScene, IComparer<XNAObject>
    {
        // Data to draw
        #region Declarations

        protected bool m_bSafeToLoad = false;

        /// <summary>
        /// Reused every frame to avoid a new allocation.
        /// </summary>
        protected List<XNAObject> m_ObjectsDraw = new List<XNAObject>();

        #endregion
        private XNANode m_root;

        public XNABasicSceneGraph()
        {
            m_root = new XNANode();
        }

        public virtual void Update()
        {

        }

        public void LoadGraphicsContent(GraphicsDevice device, ContentManager loader)
        {
            m_root.LoadGraphicsContent(device, loader);
            m_bSafeToLoad = true;
        }
        public void Draw(GraphicsDevice device)
        {
            // Clearing stops the previous frame's objects from being drawn twice.
            m_ObjectsDraw.Clear();
            m_root.Draw(ref m_ObjectsDraw);

            m_ObjectsDraw.Sort(this);

            foreach (XNAObject obj in m_ObjectsDraw)
                obj.Draw(device);
        }
        public IXNASceneNode AddObject(XNAObject obj)
        {

            if (obj is IXNALoadable && m_bSafeToLoad)
                ((IXNALoadable)obj).LoadGraphicsContent(XNAGame.Global.Graphics.GraphicsDevice, XNAGame.Global.Content);


            XNAObjectNode node = new XNAObjectNode(obj);
            m_root.AddNode(node);

            return node;
        }
        public void RemoveObject(IXNASceneNode node)
        {
            // A handle that is not an XNAObjectNode throws InvalidCastException.
            m_root.RemoveNode((XNAObjectNode)node);
            
        }
        public void Clear()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        /// <summary>
        /// Squared distances give the same order as real distances without a square root. For
        /// example, opaque objects at squared distances 4 and 9 return -1, nearer first.
        /// Transparent ones at the same distances return 1, farther first. Equal distances return
        /// 0.
        /// </summary>
        public int Compare(XNAObject x, XNAObject y)
        {
            // Determine how to order the objects
            // Draw Array sorted Order: Opaque near to far -> Transparent far to near

            //Draw opaque objects first
            if (x.Transparent == false && y.Transparent == true)
                return -1;
            if (x.Transparent == true && y.Transparent == false)
                return 1;

         
            // Both objects the same type draw them sorted first
            float fdX = Vector3.DistanceSquared(x.Position, XNACameraManager.ActiveCamera.Position);
            float fdY = Vector3.DistanceSquared(y.Position, XNACameraManager.ActiveCamera.Position);

            if (x.Transparent == true) // Objects are transparent
            {
                // Closest last
                if (fdX < fdY) return 1;
                else if (fdX > fdY) return -1;
                else return 0;
            }
            else // Objects are opaque
            {
                // close first
                if (fdX < fdY) return -1;
                else if (fdX > fdY) return 1;
                else return 0;
            }
        }
    }
}
