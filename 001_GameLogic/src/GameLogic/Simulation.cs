using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;

namespace GameLogic
{
    /// <summary>
    /// logical given to each game object - Simulation world interface
    /// </summary>
    /// 
    public class Simulation
    {
        /// <summary>
        /// The most recently constructed Simulation is stored here, and Dust and Tower reach the
        /// scene through it, so only one instance should be live at a time.
        /// </summary>
        public static Simulation Singleton;

        public static bool EditMode = false;

        public static XNATerrain Terrain = null;

        private Object m_Objects;
        protected List<ISelectable> m_Selectables;
        protected List<ICollider> m_Colliders;
        protected int m_iTotalFrames;

        // Timer related members
        protected GameTime m_gametime;
        protected float m_fGameTimeSeconds;
        protected float m_fLastGameTimeSeconds;
		protected float m_fUpdateSeconds;
        protected float m_fTotalSeconds;
        public int TotalFrames { get { return m_iTotalFrames; } }
        public GameTime GameTime { get { return m_gametime; } }
        public float TotalSeconds { get { return m_fTotalSeconds; } }
        public float GameTimeSeconds { get { return m_fGameTimeSeconds; } }
        public float UpdateSeconds { get { return m_fUpdateSeconds; } }
        protected Random m_random = new Random();
        public float GetRandom { get { return (float)m_random.NextDouble(); } }

        /// <summary>
        /// global object id tracker for naming
        /// </summary>
        public static int g_iLastID = 0;

        /// <summary>
        /// Ids increase across all simulations and are not reset by Reset, so every generated name
        /// stays unique for the life of the process.
        /// </summary>
        public static string CreateName()
        {
            string sName = "_unnamed_";
            int id = g_iLastID++;
            return sName + id;
        }
        
        /// scene graph
        protected IXNAScene m_scene = null;
        public IXNAScene Scene { get { return m_scene; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public Simulation()
        {
            Singleton = this;
            m_Objects = null;
            m_Colliders = new List<ICollider>();
            m_Selectables = new List<ISelectable>();

            // Reset runs while m_Objects is still null, so no OnDestroyed callback fires during
            // construction.
            Reset();

            new Knowledge();
        }

        /// <summary>
        /// attach the scene graph to the simulation world
        /// </summary>
        /// <param name="scene">the scene graph super class (3d scene manager library)</param>
        public void SetSceneGraph(IXNAScene scene)
        {
            m_scene = scene;
        }

        public void ApplyAdds()
        {
        }

        /// <summary>
        /// single simulation update (performed most frames)
        /// </summary>
        /// <param name="gametime">the xna time frame object</param>

        public void Update(GameTime gametime)
        {
            m_gametime = gametime;
            // The previous game time is kept before being overwritten, and UpdateSeconds is the
            // per-frame step that TotalSeconds accumulates.
            m_fLastGameTimeSeconds = m_fGameTimeSeconds;
            m_fGameTimeSeconds = (float)gametime.TotalGameTime.TotalSeconds;
            m_fUpdateSeconds = (float)gametime.ElapsedGameTime.TotalSeconds;
            m_fTotalSeconds += m_fUpdateSeconds;
            m_iTotalFrames++;

            Object o = m_Objects;
            Object last = null;
            Object next = null;
            while (o != null)
            {
                // Next is read before Update runs, because Update or OnDestroyed may relink or
                // remove the current object.
                next = o.Next;
                // An object with Live false is only unlinked from the list here, on the next
                // Update after Remove, so its OnDestroyed runs one frame late.
                if (o.Live)
                {
                    o.Update();
                    last = o;
                }
                else
                {
                    // commit the update logic killing by extracting the object from the simulation
                    if (last != null)
                        last.Next = next;
                    else {
                        // Objects added earlier in this loop sit in front of o, so o is unlinked
                        // from whatever now precedes it.
                        Object prev = m_Objects;
                        if (prev == o)
                            m_Objects = next;
                        else {
                            while (prev.Next != o)
                                prev = prev.Next;
                            prev.Next = next;
                        }
                        last = null;
                    }
                    o.OnDestroyed();
                }
                o = next;
            }

            // Collisions are tested after every object has moved this frame, and only colliders
            // that are still registered take part.
            ApplyCollisions();
            ApplyAdds();
        }

        /// <summary>
        /// add object to the simulation
        /// </summary>
        /// <param name="o">the game object</param>
        public void Add(Object o)
        {
            // Adding an object that is already live does nothing, so it is never linked twice or
            // registered twice in the selectable and collider lists.
            if (o.Live == false)
            {
                o.Live = true;
                // A removed object that the next Update has not unlinked yet is still in the list,
                // so it is not linked again.
                Object p = m_Objects;
                while (p != null && p != o)
                    p = p.Next;
                // Inserting at the head means the newest object is updated first, and FindByName
                // returns the newest match.
                if (p == null)
                {
                    o.Next = m_Objects; // insert at head of list
                    m_Objects = o;
                }
                if (o is ISelectable)
                {
                    m_Selectables.Add((ISelectable)o);
                }
                if (o is ICollider)
                {
                    m_Colliders.Add((ICollider)o);
                }
                o.OnCreated();
            }
        }

        /// <summary>
        /// remove object from the simulation (marks the object for destruction)
        /// </summary>
        /// <param name="o">the game object</param>
        public void Remove(Object o)
        {
            // The object stays in the update list until the next Update finds it not live, but it
            // stops being pickable and collidable at once.
            if (o.Live == true)
            {
                o.Live = false; // marks it for destruction
                if (o is ISelectable)
                {
                    m_Selectables.Remove((ISelectable)o);
                }
                if (o is ICollider)
                {
                    m_Colliders.Remove((ICollider)o);
                }
            }
        }

        /// <summary>
        /// hard reset the simulation world - instant cleanup of all objects in the world
        /// </summary>
        public void Reset()
        {
            // Remove game objects
            Object o = m_Objects;
            Object next = null;
            while (o != null)
            {
                // OnDestroyed here is called on every linked object, including ones already
                // removed but not yet unlinked, so it can run for objects whose Live was already
                // false.
                next = o.Next;
                o.Live = false;
                o.OnDestroyed();
                o = next;
            }
            m_Objects = null;
            m_Selectables.Clear();
            m_Colliders.Clear();
            m_fTotalSeconds = 0.0f;
            m_iTotalFrames = 0;
        }
        /// <summary>
        /// Only selection is dropped here; the object stays live, keeps updating and keeps
        /// colliding.
        /// </summary>
        public void RemoveFromSelectables(Object o)
        {
            if (o is ISelectable)
            {
                m_Selectables.Remove((ISelectable)o);
            }
        }
        /// <summary>
        /// Search for the first object that has a given name
        /// </summary>
        /// <param name="sName">the game object user name to search for</param>
        /// <returns>the first object found (null if not matched)</returns>
        public Object FindByName(string sName)
        {
            Object o = m_Objects;
            Object next = null;
            // Dead objects that have not yet been unlinked are searched too, so a removed object
            // can still be returned until the next Update.
            while (o != null)
            {
                next = o.Next;
                if ( o.Name == sName ) 
                    break; // stop
                o = next;
            }
            return o;
        }

        /// <summary>
        /// Find all objects within the intersection region of a given set of planes (assumes some normal offsets)
        /// </summary>
        /// <param name="planes">planes that define a convex shape (a box or a frustrum)</param>
        /// <returns>a list of objects which are within the 3d region</returns>
        public List<ISelectable> GetIntersectedObjects(List<Plane> planes)
        {
            List<ISelectable> intersected = new List<ISelectable>();
            foreach (ISelectable obj in m_Selectables)
            {
                BoundingSphere sphere = obj.GetBoundingSphere();
                // do frustrum regional intersection: the normals point inwards, so a sphere behind
                // any plane lies outside
                bool bCulled = false;
                foreach (Plane p in planes)
                {
                    if (sphere.Intersects(p) == PlaneIntersectionType.Back)
                    {
                        bCulled = true; 
                        break;
                    }
                }
                if (!bCulled)
                {
                    // The cast is redundant, since obj is already an ISelectable.
                    intersected.Add(obj);
                }
            }
            return intersected;
        }

        /// <summary>
        /// Find an object which intersects a given ray (and is closest to the ray origin)
        /// </summary>
        /// <param name="ray">the ray to do game world intersection with</param>
        public ISelectable GetIntersectedObject(Ray ray)
        {
            float ret = 0.0f;
            return GetIntersectedObject(ray, ref ret);
        }

        /// <summary>
        /// Find an object which intersects a given ray (and is closest to the ray origin)
        /// </summary>
        /// <param name="ray">the ray to do game world intersection with</param>
        /// <param name="fRetDist">the distance from the ray origin to the nearest intersected object</param>
        public ISelectable GetIntersectedObject(Ray ray, ref float fRetDist)
        {
            // With no hit, the result is null and fRetDist comes back as float.MaxValue.
            float fDist = float.MaxValue;
            ISelectable nearobj = null;

            foreach (ISelectable obj in m_Selectables)
            {
                BoundingSphere sphere = obj.GetBoundingSphere();
                // A ray starting inside a sphere reports distance 0, so the object containing the
                // origin wins.
                float? fColDist = sphere.Intersects(ray);
                if (fColDist != null)
                {
                    if (fColDist < fDist)
                    {
                        nearobj = obj;
                        fDist = (float)fColDist;
                    }
                }
            }
            fRetDist = fDist;
            return nearobj;
        }

        public void ApplyCollisions()
        {
            // Each unordered pair is tested once, for example 4 colliders give 6 tests, and both
            // members are notified. The count is read on every pass, because a handler may remove
            // a collider.
            for (int j = 0; j < m_Colliders.Count; j++)
            {
                ICollider objA = m_Colliders[j];
                int i = j + 1; // keep track of unique (reflexive) collision pairs
                for (; i < m_Colliders.Count; i++)
                {
                    ICollider objB = m_Colliders[i];
                    BoundingSphere sphereA = objA.GetBoundingSphere();
                    if (sphereA.Intersects(objB.GetBoundingSphere()))
                    {
                        objA.OnCollide(objB);
                        objB.OnCollide(objA);
                    }
                }
            }
        }

        /// <summary>
        /// test whether a point intersects with a game object in the world
        /// </summary>
        /// <param name="vPos">the end point for intersection testings</param>
        public ICollider TestCollision(Vector3 vPos)
        {
            ICollider colliding = null;
            foreach (ICollider obj in m_Colliders)
            {
                BoundingSphere sphereA = obj.GetBoundingSphere();
                // Only full containment counts, and a point lying exactly on a sphere's surface is
                // not a hit; the first match in registration order is returned.
                if (sphereA.Contains(vPos) == ContainmentType.Contains)
                {
                    colliding = obj;
                    break;
                }
            }
            return colliding;
        }

        // Dump PathNode connections for use in level construction
        public void DumpPathNodeConnections()
        {
            Object o = m_Objects;

            while (o != null)
            {
                if (o.Live)
                {
                    if (o is PathNode)
                    {
                        PathNode pathNode = o as PathNode;
                        pathNode.WriteConnections();
                    }
                }
                o = o.Next;
            }
			// The path matrix is recalculated after every live node has written its connections,
			// so the dump reflects the current graph.
			Knowledge.Singleton.CalcPathMatrix();
			Knowledge.Singleton.DumpPathMatrix ();
        }
    }
}
