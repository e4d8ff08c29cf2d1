/*
 * Pooled smoke puff drawn as two camera-facing quads that fade out over about one second. Create
 * reuses an instance from a free list chained through Next or builds one. OnCreated picks a random
 * offset, adds both quads to the scene, starts the timer at 1 and runs Update once. Each Update
 * fades both quads, grows the back quad and removes the puff when the timer runs out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using XNAEngine;
using XNAEngine.XNAObjects;
using XNAEngine.XNAScene;

namespace GameLogic
{
    public class Smoke : Object
    {
        /// <summary>
        /// Head of the free list of retired puffs, shared by all Smoke instances.
        /// </summary>
        protected static Smoke Allocator = null;

        XNABillboardQuad m_quad;
        IXNASceneNode m_node;

        XNABillboardQuad m_quadBack;
        IXNASceneNode m_nodeBack;

        float m_fTimer = 0;
        float m_fScale = 0;
        float m_fAdd = 0;
        float m_fRandom = 0;

        public static Smoke Create(float fScale, float fAdd, bool bSoft = false)
        {
            Smoke Active;
            if (Smoke.Allocator != null)
            {
                Active = Smoke.Allocator;
                Smoke.Allocator = (Smoke)Active.Next;
                Active.m_fScale = fScale;
                Active.m_fAdd = fAdd;
                Active.m_bSoft = bSoft;
            }
            else
            {
                Active = new Smoke(fScale, fAdd, bSoft);
            }

            return Active;
        }

        public void Destroy()
        { // Place this instance back in the allocator's free list
            Next = Smoke.Allocator;
            Smoke.Allocator = this;
        }

        bool m_bSoft = false;

        private Smoke(float fScale, float fAdd, bool bSoft)
        {
            m_bSoft = bSoft;

            m_quad = new XNABillboardQuad("Resources/Textures/Smoke");
            m_quadBack = new XNABillboardQuad("Resources/Textures/Smoke");

            m_quad.Transparent = true;
            m_quad.SetShader("AlphaShaderBlend");

            m_quadBack.Transparent = true;
            m_quadBack.SetShader("AlphaShaderBlend");

            m_fScale = fScale;
            m_fAdd = fAdd;
        }

        public override void Update()
        {
            // The back quad copies the front one's position, so callers place the puff only
            // through GetObject.
            m_quadBack.Position = m_quad.Position;
            m_fTimer -= Simulation.Singleton.UpdateSeconds;
            // The two quads receive opposite-signed values built from the timer and this puff's
            // random offset.
            m_quad.FaceCamera(m_fTimer - m_fRandom);
            m_quadBack.FaceCamera(-m_fTimer + m_fRandom);

            // Colour and alpha both equal the timer, so each quad fades from 1 to 0 as the timer
            // counts down.
            float fOutsideAlpha = m_fTimer;

            m_quad.ObjectColor.X = fOutsideAlpha;
            m_quad.ObjectColor.Y = fOutsideAlpha;
            m_quad.ObjectColor.Z = fOutsideAlpha;
            m_quad.ObjectColor.W = m_fTimer;

            m_quadBack.ObjectColor.X = m_fTimer;
            m_quadBack.ObjectColor.Y = m_fTimer;
            m_quadBack.ObjectColor.Z = m_fTimer;
            m_quadBack.ObjectColor.W = m_fTimer;

            m_quad.Scaling.X = m_fScale;
            m_quad.Scaling.Y = m_fScale;
            m_quad.Scaling.Z = m_fScale;

            // The back quad grows linearly as the timer falls: with scale 10 and add 10 it goes
            // from 10 at timer 1 to 20 at timer 0, while the front quad stays at m_fScale.
            float fScale = m_fAdd + (m_fScale * (1 - m_fTimer));            

            m_quadBack.Scaling.X = fScale;
            m_quadBack.Scaling.Y = fScale;
            m_quadBack.Scaling.Z = fScale;

            if (m_fTimer <= 0)
            {
                Simulation.Singleton.Remove(this);
            }
        }

        public override void OnCreated()
        {
            m_fRandom = Simulation.Singleton.GetRandom;
            m_node = Simulation.Singleton.Scene.AddObject(m_quad);            
            m_nodeBack = Simulation.Singleton.Scene.AddObject(m_quadBack);            
            m_fTimer = 1;

            // Running Update once here sets the quads' colour, scale and orientation from the
            // moment they are added.
            Update();
        }

        public override void OnDestroyed()
        {
            Simulation.Singleton.Scene.RemoveObject(m_node);
            Simulation.Singleton.Scene.RemoveObject(m_nodeBack);

            Destroy();
        }

        public override XNAObject GetObject()
        {
            return m_quad;
        }
    }
}
