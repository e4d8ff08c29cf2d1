/*
 * Base 3D scene object holding a transform (position, scale, quaternion rotation), a colour, a
 * draw cookie and a transparency flag. Draw discovers extra behaviour by testing which interfaces
 * the runtime type implements. It first sets material properties, then, if the object is
 * renderable and has a shader, sets shader parameters from the object and calls Render once inside
 * each pass of the shader's current technique. Child renderers draw last. The shader is looked up
 * by name through the shader manager. The utility methods orient the object toward the active
 * camera, and Beam lays it out along a segment.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using XNAEngine.XNACameras;
using XNAEngine.XNAShaders;
using XNAEngine.XNAObjects;
using XNAEngine.XNAObjects.XNAObjectComponents;

namespace XNAEngine.XNAObjects
{
    public class XNAObject
    {
        public Vector3 Position;
        public Vector3 Scaling;
        public Quaternion Rotation;
        public Vector4 ObjectColor = new Vector4(1.0f);
        public int DrawCookie = 0;
        /// <summary>
        /// Read by the scene graph's sort to put transparent objects after opaque ones.
        /// </summary>
        public bool Transparent = false;

        protected XNAShader m_shader;

        public XNAObject()
        {
            Position = new Vector3(0.0f, 0.0f, 0.0f);
            Scaling = new Vector3(1.0f, 1.0f, 1.0f);
            Rotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
        }
        public void SetShader(string newShader)
        {
            m_shader = XNAShaderManager.GetShader(newShader);
        }

        public void Draw(GraphicsDevice device)
        {
            // If it has its own material properties, update them
            if (this is IXNAHasMaterial)
                ((IXNAHasMaterial)this).SetMaterialProperties();

            // Do I render myself?
            if (this is IXNARenderable)
            {
                // Do I have a shader?
                if (m_shader != null)
                {
                    // Set Matrices
                    m_shader.SetParameters(this);

                    // Start the effect Begin
                    m_shader.Effect.Begin();

                    // EffectPass, a pass of my effect
                    foreach (EffectPass pass in m_shader.Effect.CurrentTechnique.Passes)
                    {
                        // Starts the Pass
                        pass.Begin();

                        // Issue Draw Primitives
                        ((IXNARenderable)this).Render(device);

                        // Ends the pass
                        pass.End();
                    }

                    // Ends the Effects, completes the drawing process
                    m_shader.Effect.End();
                }
            }

            // Do I spawn any children that render themselves
            if (this is IXNAChildRenderer)
                ((IXNAChildRenderer)this).RenderChildren(device);
        }

        #region Utility Functions


        /// <summary>
        /// Skipped when the object is within 0.01 units of the camera, since the test compares
        /// squared distance with Epsilon (0.0001).
        /// </summary>
        public void FaceCamera(float fAngle)
        {
            float fDistSquared = Vector3.DistanceSquared(Position, XNACameraManager.ActiveCamera.Position);

            if (fDistSquared > XNAUtility.Epsilon)
            {
                Quaternion q = XNACameraManager.ActiveCamera.Rotation;

                // Combines the camera's rotation with a roll of fAngle about the Z axis.
                Rotation = Quaternion.Multiply(q, Quaternion.CreateFromAxisAngle(Vector3.UnitZ, fAngle));
            }
        }
        public void FaceCamera()
        {
            Rotation = XNACameraManager.ActiveCamera.Rotation;
        }
        /// <summary>
        /// Keeps vZ as the object's axis and turns it about that axis toward the camera. fCosAngSqr
        /// is the squared cosine of the angle between vZ and the direction to the camera.
        /// Orientation is left unchanged when the two are nearly parallel, and also when the object
        /// sits on the camera, because the NaN from a zero length fails the comparison.
        /// </summary>
        public void FaceCameraConstrained(Vector3 vZ)
        {
            Vector3 vCam = XNACameraManager.ActiveCamera.Position;
            Vector3 vZp = vCam - Position;
            float fDot;
            Vector3.Dot(ref vZp, ref vZ, out fDot);
            float fCosAngSqr = fDot * fDot / (vZp.LengthSquared() * vZ.LengthSquared());

            if (fCosAngSqr < 0.9999f)
                XNAUtility.CreateFromFrame(ref vZ, ref vZp, out Rotation);
        }

        #region Misc functions

        public float Beam(Vector3 vSource, Vector3 vDest, float fWidth)
        {
            Vector3 vD = vDest - vSource;
            vD.Normalize();

            float fLen = Vector3.Distance(vSource, vDest);
            Position = (vSource + vDest) / 2.0f;

            // Setup scale
            Scaling = new Vector3(fWidth, 0.0f, fLen);
            // Lays the object along the segment. For example, source (0,0,0), destination (0,0,10)
            // and width 2 give Position (0,0,5), Scaling (2,0,10) and a return value of 10.
            FaceCameraConstrained(vD);

            return fLen;
        }
        #endregion
        #endregion
    }
}
