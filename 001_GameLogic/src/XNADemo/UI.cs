/*
 * Holds UI elements and forwards the per-frame Update to each one. It also provides a button that
 * can toggle, press only while held, or be dragged and snap to fixed drag points. AddElement calls
 * OnAdded after it inserts an element, and RemoveElement calls OnRemoved before it removes one.
 * Button uses these calls to add and remove its three sprites with the global game. MoveTo places
 * elements by their lower-right corner. Dragging is driven by mouse press codes: a click records
 * where it started, moving more than 10 pixels while held starts the drag, and release snaps to a
 * drag point or returns to the start. ButtonShaky shakes the mouse-over sprite and plays click
 * sounds when the state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XNAEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace XNADemo
{
    public class UI
    {
        private List<Element> m_Elements = new List<Element>();

        public UI()
        {
        }

        public void AddElement(Element element)
        {
            m_Elements.Add(element);
            element.OnAdded();
        }

        public void RemoveElement(Element element)
        {
            element.OnRemoved();
            m_Elements.Remove(element);
        }

        public void Clear()
        {
            // Every element gets OnRemoved before the list is emptied in one step.
            foreach (Element element in m_Elements)
            {
                element.OnRemoved();
            }
            m_Elements.Clear();
        }

        public void Update()
        {
            // Elements must not add or remove UI elements during Update, because changing a List
            // while a foreach loops over it throws.
            foreach (Element element in m_Elements)
            {
                element.Update();
            }
        }

        public abstract class Element
        {
            public Rectangle Rect;
            public object Tag;
            public Element(Rectangle rect) { Rect = rect; }
            public abstract void Update();
            public abstract void OnAdded();
            public abstract void OnRemoved();

            /// <summary>
            /// (fX, fY) is the lower-right corner. For example, a 40×20 rect moved to (100,50) gets
            /// X=60 and Y=30, with values truncated to int.
            /// </summary>
            public virtual void MoveTo(float fX, float fY)
            {
                fX -= Rect.Width;
                fY -= Rect.Height;
                Rect.X = (int)fX;
                Rect.Y = (int)fY;
            }
        }

        public abstract class Dragable : Element
        {
            /// <summary>
            /// Snap radius in pixels. It is compared squared, so a value of zero never snaps.
            /// </summary>
            public float DragMagnetDist;
            
            private List<Vector2> DragPoints = new List<Vector2>();
            public Dragable(Rectangle rect) : base(rect) { }

            public void AddDragPoint(Vector2 v)
            {
                DragPoints.Add(v);
            }

            /// <summary>
            /// Removes only the first point equal to v.
            /// </summary>
            public void ClearDragPoint(Vector2 v)
            {
                DragPoints.Remove(v);
            }

            public void ClearDragPoints()
            {
                DragPoints.Clear();
            }

            /// <summary>
            /// Returns the point with the smallest squared distance to the mouse. Ties keep the
            /// earlier point, and an empty list returns Vector2.Zero.
            /// </summary>
            protected Vector2 GetNearestDragPoint()
            {
                float fDist = float.MaxValue;
                float fBest = float.MaxValue;
                Vector2 vClosest = Vector2.Zero;
                Vector2 v = new Vector2(XNAGame.Global.Input.MousePosition.X, XNAGame.Global.Input.MousePosition.Y);
                foreach (Vector2 dp in DragPoints)
                {
                    fDist = Vector2.DistanceSquared(v, dp);
                    if (fDist < fBest)
                    {
                        fBest = fDist;
                        vClosest = dp;
                    }
                }

                return vClosest;
            }

            protected bool IsDragPointCloseEnough(Vector2 v)
            {
                bool b = false;
                Vector2 vMouse = new Vector2(XNAGame.Global.Input.MousePosition.X, XNAGame.Global.Input.MousePosition.Y);
                // Squared distances avoid a square root; for example, with a radius of 8 the limit
                // is 64.
                if (Vector2.DistanceSquared(vMouse, v) < DragMagnetDist * DragMagnetDist)
                {
                    b = true;
                }

                return b;
            }
        }

        public class Button : Dragable
        {
            protected XNASprite m_Off;
            protected XNASprite m_On;
            protected XNASprite m_MouseOver;
            public bool Pushed = false;
            public bool Dragable = false;
            public bool ForceOn = false;
            protected Point m_pMouseDownPos;
            protected Point m_pPreDragPosition;
            protected bool m_bStartOfDrag = false;
            protected bool m_bIsDragging = false;

            public bool Momentary = false;

            /// <summary>
            /// All three sprites must be non-null, because their rects are set right away.
            /// </summary>
            public Button(Rectangle rect, XNASprite spriteOn, XNASprite spriteOff, XNASprite spriteMouseOver)
                : base(rect)
            {
                m_On = spriteOn;
                m_Off = spriteOff;
                m_MouseOver = spriteMouseOver;
                UpdateSpritePos();
            }

            protected void UpdateSpritePos()
            {
                m_On.SetRect(Rect);
                m_Off.SetRect(Rect);
                m_MouseOver.SetRect(Rect);
            }

            public override void Update()
            {
                //if the mouse is over us, its a click, and its a new click (code == 0), then toggle
                if (Rect.Contains(XNAGame.Global.Input.MousePosition))
                {
                    // Momentary buttons also count any positive press code, so they stay pushed
                    // while the mouse is held.
                    if (XNAGame.Global.Input.MouseClicked(0) || (Momentary && XNAGame.Global.Input.MousePressCode(0) > 0))
                    {
                        //push it
                        if (Dragable) // Only drag dragable things.
                        {
                            m_pMouseDownPos = XNAGame.Global.Input.MousePosition;
                            m_bStartOfDrag = true;
                        }
                        // Toggle buttons flip state on each click, while momentary buttons only
                        // turn on here and are cleared when released.
                        if (!Momentary)
                            Pushed = !Pushed;
                        else
                            Pushed = true;
                        m_MouseOver.Visible = true;
                        m_Off.Visible = !Pushed;
                        m_On.Visible = Pushed;
                    }
                    else if (m_bIsDragging && XNAGame.Global.Input.MousePressCode(0) > 1) // is dragging and the mouse is still down, drag the item.
                    {
                        Point mPOS = XNAGame.Global.Input.MousePosition;
                        Vector2 nearestDragPoint = GetNearestDragPoint();

                        if (IsDragPointCloseEnough(nearestDragPoint))
                        {
                            MoveTo(nearestDragPoint.X, nearestDragPoint.Y);
                        }
                        else
                        {
                            // Centred on the mouse, so the pointer stays over the button.
                            MoveTo(mPOS.X + Rect.Width / 2f, mPOS.Y + Rect.Height / 2f);
                        }
                    }
                    else if (Dragable && m_bStartOfDrag && XNAGame.Global.Input.MousePressCode(0) > 1) // is not dragging, but the mouse is held down. If the user moves the mouse just a little, begin dragging.
                    {
                        Point mPOS = XNAGame.Global.Input.MousePosition;

                        // For example, a press at (100,100) that moves to (111,100) starts a drag,
                        // while one that moves to (110,100) does not.
                        if (Math.Abs(mPOS.X - m_pMouseDownPos.X) > 10 || Math.Abs(mPOS.Y - m_pMouseDownPos.Y) > 10) // lenient dragging, so if you are not directly on the dragable, the user will still get the control they want to.
                        {
                            m_bIsDragging = true;
                            // Recorded as the lower-right corner that MoveTo takes, so the button
                            // can return here on release when no drag point is close enough.
                            m_pPreDragPosition = new Point(Rect.X + Rect.Width, Rect.Y + Rect.Height);
                        }
                    }
                    else
                    {
                        // This branch runs when the mouse is over the button but not pressed or
                        // dragging, which includes the frame the button is released.
                        if (m_bIsDragging) // was dragging on mouse up. Stop dragging!
                        {
                            m_bIsDragging = false;
                            Vector2 nearestDragPoint = GetNearestDragPoint();

                            if (IsDragPointCloseEnough(nearestDragPoint))
                            {
                                MoveTo(nearestDragPoint.X, nearestDragPoint.Y);
                            }
                            else
                            {
                                // With no drag point in range, the button goes back to the corner
                                // it had before the drag.
                                MoveTo(m_pPreDragPosition.X, m_pPreDragPosition.Y);
                            }
                        }

                        m_bStartOfDrag = false;

                        if (Momentary)
                        {
                            Pushed = false;
                        }
                        // When the button is off and the mouse is over it, only the mouse-over
                        // sprite shows. A pushed toggle button keeps the sprites set when it was
                        // clicked.
                        if (!Pushed)
                        {
                            m_Off.Visible = false;
                            m_On.Visible = false;
                            m_MouseOver.Visible = true;
                        }
                    }
                }
                else
                {
                    // With the mouse away, exactly one of the on or off sprites shows, depending
                    // on Pushed.
                    if (Pushed)
                    {
                        m_Off.Visible = false;
                        m_MouseOver.Visible = false;
                        m_On.Visible = true;
                    }
                    else
                    {
                        m_MouseOver.Visible = false;
                        m_On.Visible = false;
                        m_Off.Visible = true;
                    }
                }

                // Applied last, so it overrides every visibility choice above without changing
                // Pushed.
                if (ForceOn)
                {
                    m_On.Visible = true;
                    m_MouseOver.Visible = false;
                    m_Off.Visible = false;
                }
            }


            public override void OnAdded()
            {
                // Resets Pushed so a button that is added again starts in the off state.
                Pushed = false;
                XNAGame.Global.Add(m_On);
                XNAGame.Global.Add(m_Off);
                XNAGame.Global.Add(m_MouseOver);
            }

            public override void MoveTo(float fX, float fY)
            {
                // The sprites are moved after the base rect changes, so all three stay lined up
                // with it.
                base.MoveTo(fX, fY);
                UpdateSpritePos();
            }

            public override void OnRemoved()
            {
                XNAGame.Global.Remove(m_On);
                XNAGame.Global.Remove(m_Off);
                XNAGame.Global.Remove(m_MouseOver);
            }
        }

        public class ButtonShaky : Button
        {
            /// <summary>
            /// Total range of the shake in pixels around the button's rect.
            /// </summary>
            private float m_fShake;
            private Cue m_cue = null;

            public ButtonShaky(Rectangle rect, XNASprite xnaspriteon, XNASprite xnaspriteoff, XNASprite xnaspritemouseover, float fShake)
                : base(rect, xnaspriteon, xnaspriteoff, xnaspritemouseover)
            {
                m_fShake = fShake;
            }

            public override void Update()
            {
                //cache stuff off so we know if it's a new state
                bool bWasMouseOver = m_MouseOver.Visible;
                bool bWasPushed = Pushed;

                base.Update();
                Rectangle rect = this.Rect;

                //randomize the location
                rect.X += (int)(XNAUtility.GetRandom * m_fShake - m_fShake / 2);
                rect.Y += (int)(XNAUtility.GetRandom * m_fShake - m_fShake / 2);
                // Only the mouse-over sprite is shaken; the on and off sprites keep the rects that
                // base.Update left them.
                m_MouseOver.SetRect(rect);

                //play the sound associated with changing state.
                if (m_MouseOver.Visible && !bWasMouseOver)
                {
                    // Plays when the mouse-over sprite has just become visible.
                    m_cue = XNASound.Global.Play("ClickShort");
                }
                if (Pushed && !bWasPushed)
                {
                    // Plays on a change from not pushed to pushed, which for toggle buttons
                    // happens on every other click.
                    m_cue = XNASound.Global.Play("ClickTwo");
                }
            }
        }
    }
}
