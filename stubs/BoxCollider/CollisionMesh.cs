// Stand-in for the BoxCollider library: a collision mesh that is a model's box in model space. Its
// segment tests report a hit strictly before the segment's far end.
using Microsoft.Xna.Framework;

namespace BoxCollider
{
    public class CollisionMesh
    {
        readonly BoundingBox box;

        public CollisionMesh(BoundingBox box)
        {
            this.box = box;
        }

        /// <summary>
        /// Whether the segment from start to end enters the box before its end: the distance to the
        /// entry point (0 when start is inside), that point and the face's normal.
        /// </summary>
        public bool PointIntersect(Vector3 start, Vector3 end, ref float intersectionDistance,
            ref Vector3 intersectionPosition, ref Vector3 intersectionNormal)
        {
            float fraction;
            if (!Intersect(start, end, out fraction, out intersectionNormal))
                return false;
            intersectionPosition = Vector3.Lerp(start, end, fraction);
            intersectionDistance = Vector3.Distance(start, intersectionPosition);
            return true;
        }

        public bool PointIntersect(Vector3 start, Vector3 end, out float intersectionDistance,
            out Vector3 intersectionNormal, out Vector2 textureCoordinates)
        {
            float fraction;
            textureCoordinates = Vector2.Zero;
            bool isHit = Intersect(start, end, out fraction, out intersectionNormal);
            intersectionDistance = isHit ? fraction * Vector3.Distance(start, end) : 0f;
            return isHit;
        }

        /// <summary>
        /// A point moving from start to end: where it first meets the box and the face's normal. The
        /// caller works out the bounce itself, so elasticity, friction and iterations do not change
        /// the answer.
        /// </summary>
        public bool PointMove(Vector3 start, Vector3 end, float elasticity, float friction, uint iterations,
            ref Vector3 intersectionPosition, ref Vector3 intersectionNormal)
        {
            float fraction;
            if (!Intersect(start, end, out fraction, out intersectionNormal))
                return false;
            intersectionPosition = Vector3.Lerp(start, end, fraction);
            return true;
        }

        /// <summary>
        /// Slab test: the fraction of the segment at which it enters the box, and the normal of the
        /// face it enters through. A segment that only touches a face does not hit.
        /// </summary>
        bool Intersect(Vector3 start, Vector3 end, out float fraction, out Vector3 normal)
        {
            float[] origin = { start.X, start.Y, start.Z };
            float[] delta = { end.X - start.X, end.Y - start.Y, end.Z - start.Z };
            float[] min = { box.Min.X, box.Min.Y, box.Min.Z };
            float[] max = { box.Max.X, box.Max.Y, box.Max.Z };
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0;
            fraction = 0;
            normal = Vector3.Zero;
            for (int axis = 0; axis < 3; axis++)
            {
                if (delta[axis] == 0)
                {
                    if (origin[axis] <= min[axis] || origin[axis] >= max[axis])
                        return false;
                    continue;
                }
                float near = (min[axis] - origin[axis]) / delta[axis];
                float far = (max[axis] - origin[axis]) / delta[axis];
                float sign = -1;
                if (near > far)
                {
                    float swap = near; near = far; far = swap;
                    sign = 1;
                }
                if (near > enter)
                {
                    enter = near;
                    enterAxis = axis;
                    enterSign = sign;
                }
                exit = System.Math.Min(exit, far);
            }
            if (enter >= exit || exit <= 0 || enter >= 1)
                return false;
            fraction = System.Math.Max(enter, 0);
            if (enterAxis == 0) normal.X = enterSign;
            else if (enterAxis == 1) normal.Y = enterSign;
            else if (enterAxis == 2) normal.Z = enterSign;
            return true;
        }
    }
}
