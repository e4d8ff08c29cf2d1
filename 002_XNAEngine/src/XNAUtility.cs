/*
 * Static helpers shared across the engine: an epsilon constant, copies of the unit axes, one
 * shared random generator, quaternion construction from axis vectors, choice of an up vector, and
 * distances measured in the horizontal plane.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAEngine
{
    public class XNAUtility
    {
        public const float Epsilon = 0.0001f;

        #region Static Fields

        public static Vector3 UnitX = Vector3.UnitX;
        public static Vector3 UnitY = Vector3.UnitY;
        public static Vector3 UnitZ = Vector3.UnitZ;

        #endregion

        #region Protected Fields
        /// <summary>
        /// One generator for the whole program, so values do not repeat the way several Random
        /// objects created at once could.
        /// </summary>
        protected static Random m_random = new Random();
        #endregion
        #region Static Functions

        /// <summary>
        /// Keeps vZ's direction and treats vY only as a hint. It rebuilds X as Y cross Z and then Y
        /// as Z cross X to get an orthonormal frame. Both ref arguments are overwritten, and a vY
        /// parallel to vZ makes the cross product zero and the result NaN.
        /// </summary>
        public static void CreateFromFrame(ref Vector3 vZ, ref Vector3 vY, out Quaternion q)
        {
            // Figure out a basis for X
            Vector3 vX;
            Vector3.Cross(ref vY, ref vZ, out vX);

            vX.Normalize();
            vZ.Normalize();

            Vector3.Cross(ref vZ, ref vX, out vY);
            vY.Normalize();

            CreateFromRotationMatrix(ref vX, ref vY, ref vZ, out q);
        }
        public static void CreateFromRotationMatrix(ref Vector3 vX, ref Vector3 vY, 
                                                ref Vector3 vZ, out Quaternion q)
        {
            // Build a matrix
            Matrix matRot = new Matrix(
                vX.X, vX.Y, vX.Z, 0.0f,
                vY.X, vY.Y, vY.Z, 0.0f, 
                vZ.X, vZ.Y, vZ.Z, 0.0f, 
                0.0f, 0.0f, 0.0f, 1.0f);

            // Generate a quaternion from it
            Quaternion.CreateFromRotationMatrix(ref matRot, out q);
        }

        /// <summary>
        /// Picks a reference up axis that is not nearly parallel to v, using X when v lies close to
        /// +Y or -Y.
        /// </summary>
        public static Vector3 CreateUp(Vector3 v)
        {
            v.Normalize();

            // Squared distance below 0.1 means v is near either pole; for example, (0.2,0.98,0) is
            // about 0.04 from +Y, so X is returned.
            if ((v - Vector3.UnitY).LengthSquared() < 0.1f || (v + Vector3.UnitY).LengthSquared() < 0.1f)
                return Vector3.UnitX;
            return Vector3.UnitY;
        }

        public static float GetPlanarDistanceSquared(Vector3 v0, Vector3 v1)
        {
            // Lifts v0 to v1's height; for example, (0,5,0) and (3,0,4) give 25, and
            // GetPlanarDistance gives 5.
            v0.Y = v1.Y;
            return Vector3.DistanceSquared(v0, v1);
        }
        public static float GetPlanarDistance(Vector3 v0, Vector3 v1)
        {
            v0.Y = v1.Y;
            return Vector3.Distance(v0, v1);
        }

        public static float GetRandom
        {
            get
            {
                // Returns a value in the range 0 (inclusive) to 1 (exclusive).
                return (float)m_random.NextDouble();
            }
        }
        #endregion
    }
}
