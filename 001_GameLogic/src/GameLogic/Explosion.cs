/*
 * Animates a one-second explosion made of two alpha-blended billboard quads that share one
 * position and fade together while the back quad grows, and plays a shockwave sound when it
 * starts. Create hands out an instance from a free list chained through the inherited Next link,
 * or builds one if the list is empty, so a reused object keeps its quads and only gets a new
 * scale, growth and sound choice. OnCreated adds both quads to the scene, resets the timer and
 * runs one Update. Update removes the explosion from the simulation once the timer runs out, and
 * OnDestroyed then takes the quads out of the scene and pushes the object back onto the free list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GameLogic;
using XNAEngine;
using XNAScene = XNAEngine.XNAScene;
using Microsoft.Xna.Framework.Audio;

namespace GameLogic
{
    public class Explosion : Object
    {
        XNAEngine.XNAObjects.XNABillboardQuad m_quad;
        XNAScene.IXNASceneNode m_node;

        XNAEngine.XNAObjects.XNABillboardQuad m_quadBack;
        XNAScene.IXNASceneNode m_nodeBack;

        /// <summary>
        /// Counts down from 1 to 0 in seconds of simulation time and drives both the fade and the
        /// growth.
        /// </summary>
        float m_fTimer;

        float m_fScale;
        float m_fAdd;
        /// <summary>
        /// Drawn once per start in OnCreated and fed into FaceCamera, so explosions started
        /// together are not turned the same way.
        /// </summary>
        float m_fRandom;

        Cue m_cueExplosion;

        bool m_bSoft = false;

        #region Allocation

        /// <summary>
        /// Head of the free list of finished explosions, linked through Next; null means a new
        /// object must be built.
        /// </summary>
        protected static Explosion Allocator = null;

        public static Explosion Create(float fScale, float fAdd, bool bSoft = false)
        {
            Explosion obj;

            if (Allocator != null)
            {
                obj = Allocator;
                // Pops the head, and the fields passed in overwrite whatever the previous use left
                // behind.
                Allocator = (Explosion)Allocator.Next;

                obj.m_fScale = fScale;
                obj.m_fAdd = fAdd;
                obj.m_bSoft = bSoft;
            }
            else
            {
                obj = new Explosion(fScale, fAdd, bSoft);
            }

            return obj;
        }

        public void Destroy()
        {
            // Pushes this object onto the free list; OnDestroyed removes the scene nodes first, so
            // a pooled object is not left in the scene.
            Next = Allocator;
            Allocator = this;
        }

        #endregion

        private Explosion(float fScale, float fAdd, bool bSoft)
        {
            m_bSoft = bSoft;

            m_quad = new XNAEngine.XNAObjects.XNABillboardQuad("Resources/Textures/Explosion");
            m_quadBack = new XNAEngine.XNAObjects.XNABillboardQuad("Resources/Textures/Explosion");

            m_quad.Transparent = true;
            m_quad.SetShader("AlphaShader");

            m_quadBack.Transparent = true;
            m_quadBack.SetShader("AlphaShader");

            m_fScale = fScale;
            m_fAdd = fAdd;
        }

        public override void Update()
        {
            // Callers place the explosion through GetObject, which returns the front quad, so the
            // back quad copies that position every frame.
            m_quadBack.Position = m_quad.Position;
            m_fTimer -= Simulation.Singleton.UpdateSeconds;

            m_quad.FaceCamera(m_fTimer - m_fRandom);
            m_quadBack.FaceCamera(-m_fTimer + m_fRandom);

            // All four channels equal the timer, so both quads fade from full strength at 1 to
            // nothing at 0.
            m_quad.ObjectColor.X = m_fTimer;
            m_quad.ObjectColor.Y = m_fTimer;
            m_quad.ObjectColor.Z = m_fTimer;
            m_quad.ObjectColor.W = m_fTimer;

            m_quadBack.ObjectColor.X = m_fTimer;
            m_quadBack.ObjectColor.Y = m_fTimer;
            m_quadBack.ObjectColor.Z = m_fTimer;
            m_quadBack.ObjectColor.W = m_fTimer;

            m_quad.Scaling.X = m_fScale;
            m_quad.Scaling.Y = m_fScale;
            m_quad.Scaling.Z = m_fScale;

            // Make it grow
            float fBackScale = m_fAdd + m_fScale*(1.0f - m_fTimer);
            // The back quad grows linearly from m_fAdd to m_fAdd + m_fScale: with Create(10, 10)
            // it is 10 at timer 1, 15 at 0.5 and 20 at 0.
            m_quadBack.Scaling.X = fBackScale;
            m_quadBack.Scaling.Y = fBackScale;
            m_quadBack.Scaling.Z = fBackScale;

            if (m_fTimer <= 0.0f)
            {
                Simulation.Singleton.Remove(this);
            }
        }

        public override void OnCreated()
        {
            m_fRandom = Simulation.Singleton.GetRandom;
            m_node = Simulation.Singleton.Scene.AddObject(m_quad);
            m_nodeBack = Simulation.Singleton.Scene.AddObject(m_quadBack);
            // The timer is reset here rather than in Create, so a pooled object gets a full second
            // again.
            m_fTimer = 1.0f;

            if (m_bSoft == true)
            {
                m_cueExplosion = XNASound.Global.PlayAt("ShockwaveSoft", m_quad.Position);
            }
            else
            {
                m_cueExplosion = XNASound.Global.PlayAt("Shockwave", m_quad.Position);
            }

            // One Update right away sets colour, scale and facing instead of waiting for the next
            // simulation step.
            Update();
        }

        public override void OnDestroyed()
        {
            Simulation.Singleton.Scene.RemoveObject(m_node);
            Simulation.Singleton.Scene.RemoveObject(m_nodeBack);
            Destroy();
        }

        public override XNAEngine.XNAObjects.XNAObject GetObject()
        {
            return m_quad;
        }
    }
}
