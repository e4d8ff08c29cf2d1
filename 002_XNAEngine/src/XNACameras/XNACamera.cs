/*
 * Keeps a free-flying perspective camera as a position plus a quaternion orientation and rebuilds
 * its view, projection and frustum from them. Every mutator ends in Update, so the matrices and
 * frustum always match the last change made through a method. Writing the public Position or
 * Rotation fields directly needs a manual Update call afterwards. Rotate, Translate and Revolve
 * take axes and distances in the camera's own local frame and convert them to world space through
 * the current rotation. The picking and projection helpers turn screen pixels into world rays and
 * world points back into pixels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAEngine.XNACameras
{
    public class XNACamera
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Matrix World;
        public Matrix View;
        public Matrix Projection;

        /// <summary>
        /// Rebuilt only in Update, so it can lag behind directly edited fields.
        /// </summary>
        private BoundingFrustum m_frustum;
        public BoundingFrustum Frustum
        {
            get
            {
                return m_frustum;
            }
        }
        public Viewport Viewport;

        public XNACamera(Viewport viewport)
        {
            Position = new Vector3(0.0f, 0.0f, 1.0f);
            Rotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
            SetViewport(viewport);
        }

        public void SetViewport(Viewport viewport)
        {
            Viewport = viewport;
            // The viewport depth fields carry the near and far plane distances that Update passes
            // to the perspective projection.
            Viewport.MinDepth = 10.0f;
            Viewport.MaxDepth = 3000f;
            Update();
        }
        public void Rotate(Vector3 axis, float angle)
        {
            // Compute the axis of rotation and create the quaternion.
            axis = Vector3.Transform(axis, Matrix.CreateFromQuaternion(Rotation));
            // Normalizing after each multiply keeps repeated small rotations from drifting away
            // from a unit quaternion.
            Rotation = Quaternion.Normalize(Quaternion.CreateFromAxisAngle(axis, angle) * Rotation);
            Update();
        }

        public void Translate(Vector3 distance)
        {
            // The distance is local, so (0,0,-1) moves one unit along the camera's forward
            // direction.
            Position += Vector3.Transform(distance, Matrix.CreateFromQuaternion(Rotation));
            Update();
        }

        public void Revolve(Vector3 target, Vector3 axis, float angle)
        {
            // Calculate and apply the new orientation.
            Vector3 axis2 = Vector3.Transform(axis, Matrix.CreateFromQuaternion(Rotation));
            Quaternion rot1 = Quaternion.CreateFromAxisAngle(axis2, angle);
            // Swings the position about the target using the camera-local axis converted to world
            // space, so the distance to the target stays the same.
            Position = target + Vector3.Transform(Position - target, Matrix.CreateFromQuaternion(rot1));

            // Set the eye position and target.
            Rotate(axis, angle);
        }

        public void Update()

        {
            // Set up the view and projection matrices.
            World = Matrix.Identity;
            // The view matrix is the inverse of the camera's own world transform, which is
            // rotation followed by translation to Position.
            View = Matrix.Invert(
                Matrix.CreateFromQuaternion(Rotation) *
                Matrix.CreateTranslation(Position));

            // Uses a 60-degree vertical field of view; an 800 by 600 viewport gives an aspect
            // ratio of about 1.333.
            Projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.PiOver3, (float)Viewport.Width / Viewport.Height,
                Viewport.MinDepth, Viewport.MaxDepth);

            m_frustum = new BoundingFrustum(Matrix.Multiply(View, Projection));
        }

        public Ray CreateRayFromPos(float fX, float fY)
        {

            // get the projection matrix
            Matrix xnaMatProj = XNACameraManager.ActiveCamera.Projection;

            // Compute the vector of the pick ray in screen space
            Vector3 v;
            // Maps the pixel to the -1..1 range and divides by the projection scale; for example
            // fX equal to Width/2 gives 0, the screen centre.
            v.X = -(((2.0f * fX) / Viewport.Width) - 1) / xnaMatProj.M11;
            v.Y = (((2.0f * fY) / Viewport.Height) - 1) / xnaMatProj.M22;
            v.Z = 1.0f;

            // get the inverse view matrix
            Matrix matView, m;
            Matrix.Multiply(ref View, ref World, out m);
            // With World as identity this is the camera's world transform, whose fourth row holds
            // the camera position.
            matView = Matrix.Invert(m);


            // Transform the screen space pick ray into 3D space
            Vector3 vPickRayDir;
            Vector3 vPickRayOrig;
            // Only the upper 3x3 rotation part is applied to the direction, so the ray direction
            // is not moved by the translation.
            vPickRayDir.X = v.X * matView.M11 + v.Y * matView.M21 + v.Z * matView.M31;
            vPickRayDir.Y = v.X * matView.M12 + v.Y * matView.M22 + v.Z * matView.M32;
            vPickRayDir.Z = v.X * matView.M13 + v.Y * matView.M23 + v.Z * matView.M33;
            vPickRayOrig.X = matView.M41;
            vPickRayOrig.Y = matView.M42;
            vPickRayOrig.Z = matView.M43;

            // The whole direction is negated before normalizing, so a centre-screen pick points
            // along the camera's forward axis.
            vPickRayDir = -vPickRayDir;
            vPickRayDir.Normalize();

            return new Ray(vPickRayOrig, vPickRayDir);
        }

        public Vector3 WorldToScreen(Vector3 vPos)
        {
            Matrix wv = World * View;
            Vector3 vp = Vector3.Transform(vPos, wv);

            // Divides by view-space depth and scales to pixels, so a point with view-space X of 0
            // lands at Width/2; a view-space Z of 0 divides by zero.
            vp.X = -vp.X * Projection.M11 / vp.Z * Viewport.Width / 2.0f + Viewport.Width / 2.0f;
            vp.Y = vp.Y * Projection.M22 / vp.Z * Viewport.Height / 2.0f + Viewport.Height / 2.0f;

            // The returned Z is still the view-space depth, not a pixel value.
            return vp;
        }

        public Vector3 GetCameraForward()
        {
            // The camera looks down -Z in its local frame, which matches the view matrix built in
            // Update.
            return Vector3.Transform(-Vector3.UnitZ, Rotation);
        }

    }
}
