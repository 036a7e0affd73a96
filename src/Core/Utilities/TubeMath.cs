using UnityEngine;

namespace _Project.Code.Core.Utilities
{
    /// <summary>
    /// Lane and surface maths for a tube along Z. Angles are radians from +X towards +Y, the way
    /// TubeGenerator builds its faces: face i spans i·2π/sides to (i+1)·2π/sides, and lane i is
    /// that face, centred on its middle.
    /// </summary>
    public static class TubeMath
    {
        private static readonly float TwoPi = Mathf.PI * 2f;

        /// <summary>
        /// Angle of the middle of a lane: with 8 sides, lane 0 is at 22.5°.
        /// </summary>
        public static float LaneToAngle(int lane, int sides)
        {
            return (lane + 0.5f) * GetLaneWidth(sides);
        }

        /// <summary>
        /// The lane whose face contains the angle, for any angle; the nearest lane centre.
        /// </summary>
        public static int AngleToLane(float angle, int sides)
        {
            int lane = Mathf.FloorToInt(NormalizeAngle(angle) / GetLaneWidth(sides));
            // Rounding can put an angle just under 2π on lane == sides.
            return lane % sides;
        }

        /// <summary>
        /// Angular width of one lane in radians.
        /// </summary>
        public static float GetLaneWidth(int sides)
        {
            return TwoPi / sides;
        }

        /// <summary>
        /// Distance from the axis to the middle of a face, for a tube whose corners sit at radius.
        /// </summary>
        public static float GetApothem(float radius, int sides)
        {
            return radius * Mathf.Cos(Mathf.PI / sides);
        }

        public static Vector3 GetPositionOnTube(float angle, float radius, float z)
        {
            return new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, z);
        }

        /// <summary>
        /// A turn about the tube axis that points the object's up at the axis, so content stands
        /// on the inner wall; at the bottom (angle -π/2) it is the identity.
        /// </summary>
        public static Quaternion GetRotationOnTube(float angle)
        {
            return Quaternion.Euler(0f, 0f, angle * Mathf.Rad2Deg + 90f);
        }

        /// <summary>
        /// Wraps an angle into [0, 2π).
        /// </summary>
        public static float NormalizeAngle(float angle)
        {
            angle %= TwoPi;
            if (angle < 0f)
            {
                angle += TwoPi;
            }

            return angle >= TwoPi ? 0f : angle;
        }
    }
}
