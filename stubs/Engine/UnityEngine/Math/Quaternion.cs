// Stand-in for UnityEngine.Quaternion (Unity): rotations, Euler angles in degrees applied Z, then X, then Y.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public Vector3 eulerAngles
        {
            get => ToEulerAngles(this);
            set => this = Euler(value);
        }

        public static Quaternion Euler(float x, float y, float z) => Euler(new Vector3(x, y, z));

        // Equals AngleAxis(y, up) * AngleAxis(x, right) * AngleAxis(z, forward).
        public static Quaternion Euler(Vector3 euler)
        {
            double toHalfRad = Math.PI / 360.0;
            double sx = Math.Sin(euler.x * toHalfRad), cx = Math.Cos(euler.x * toHalfRad);
            double sy = Math.Sin(euler.y * toHalfRad), cy = Math.Cos(euler.y * toHalfRad);
            double sz = Math.Sin(euler.z * toHalfRad), cz = Math.Cos(euler.z * toHalfRad);
            return new Quaternion(
                (float)(cy * sx * cz + sy * cx * sz),
                (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz),
                (float)(cy * cx * cz + sy * sx * sz));
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            if (n == Vector3.zero)
            {
                return identity;
            }
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 from = fromDirection.normalized;
            Vector3 to = toDirection.normalized;
            float dot = Vector3.Dot(from, to);
            if (dot < -0.999999f)
            {
                Vector3 axis = Vector3.Cross(Vector3.right, from);
                if (axis.sqrMagnitude < 1e-6f)
                {
                    axis = Vector3.Cross(Vector3.up, from);
                }

                return AngleAxis(180f, axis.normalized);
            }

            Vector3 cross = Vector3.Cross(from, to);
            var q = new Quaternion(cross.x, cross.y, cross.z, 1f + dot);
            float length = (float)System.Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            // A zero forward gives identity here with no message, unlike Unity, which also logs a
            // warning.
            if (f == Vector3.zero)
            {
                return identity;
            }
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-12f)
            {
                // Up is parallel to forward: turn the shortest way from Vector3.forward.
                return f.z < -0.999999f ? new Quaternion(0f, 1f, 0f, 0f) : Normalize(-f.y, f.x, 0f, 1f + f.z);
            }
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            double dot = (double)a.x * b.x + (double)a.y * b.y + (double)a.z * b.z + (double)a.w * b.w;
            double sign = 1.0;
            if (dot < 0.0)
            {
                dot = -dot;
                sign = -1.0;
            }
            double wa = 1.0 - t, wb = t;
            if (dot < 0.9995)
            {
                double theta = Math.Acos(dot);
                double sinTheta = Math.Sin(theta);
                wa = Math.Sin((1.0 - t) * theta) / sinTheta;
                wb = Math.Sin(t * theta) / sinTheta;
            }
            wb *= sign;
            return Normalize(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float xx = q.x * q.x * 2f, yy = q.y * q.y * 2f, zz = q.z * q.z * 2f;
            float xy = q.x * q.y * 2f, xz = q.x * q.z * 2f, yz = q.y * q.z * 2f;
            float wx = q.w * q.x * 2f, wy = q.w * q.y * 2f, wz = q.w * q.z * 2f;
            return new Vector3(
                (1f - yy - zz) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1f - xx - zz) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1f - xx - yy) * v.z);
        }

        // Unity compares rotations by their dot product.
        public static bool operator ==(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public override bool Equals(object other) => other is Quaternion q && x == q.x && y == q.y && z == q.z && w == q.w;
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }

        private static Quaternion Normalize(double x, double y, double z, double w)
        {
            double length = Math.Sqrt(x * x + y * y + z * z + w * w);
            return length < 1e-12 ? identity : new Quaternion((float)(x / length), (float)(y / length), (float)(z / length), (float)(w / length));
        }

        // Rotation whose matrix has the columns r, u and f.
        private static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
        {
            double trace = r.x + u.y + f.z;
            if (trace > 0.0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2.0;
                return Normalize((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4.0);
            }
            if (r.x > u.y && r.x > f.z)
            {
                double s = Math.Sqrt(1.0 + r.x - u.y - f.z) * 2.0;
                return Normalize(s / 4.0, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                double s = Math.Sqrt(1.0 + u.y - r.x - f.z) * 2.0;
                return Normalize((u.x + r.y) / s, s / 4.0, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            double t = Math.Sqrt(1.0 + f.z - r.x - u.y) * 2.0;
            return Normalize((f.x + r.z) / t, (f.y + u.z) / t, t / 4.0, (r.y - u.x) / t);
        }

        private static Vector3 ToEulerAngles(Quaternion q)
        {
            double length = Math.Sqrt((double)q.x * q.x + (double)q.y * q.y + (double)q.z * q.z + (double)q.w * q.w);
            if (length < 1e-12)
            {
                return Vector3.zero;
            }
            double x = q.x / length, y = q.y / length, z = q.z / length, w = q.w / length;
            double sinX = Math.Clamp(-2.0 * (y * z - w * x), -1.0, 1.0);
            double ex, ey, ez;
            if (Math.Abs(sinX) < 0.9999999)
            {
                ex = Math.Asin(sinX);
                ey = Math.Atan2(2.0 * (x * z + w * y), 1.0 - 2.0 * (x * x + y * y));
                ez = Math.Atan2(2.0 * (x * y + w * z), 1.0 - 2.0 * (x * x + z * z));
            }
            else
            {
                // Gimbal lock: the roll is folded into the yaw.
                ex = Math.PI / 2.0 * Math.Sign(sinX);
                ey = Math.Atan2(-2.0 * (x * z - w * y), 1.0 - 2.0 * (y * y + z * z));
                ez = 0.0;
            }
            return new Vector3(ToPositiveDegrees(ex), ToPositiveDegrees(ey), ToPositiveDegrees(ez));
        }

        // Into 0..360; values just under 0 stay slightly negative, as Unity's do (+ 0.0 turns -0 into 0).
        private static float ToPositiveDegrees(double radians)
        {
            double degrees = radians * 180.0 / Math.PI;
            return (float)(degrees < -0.0057 ? degrees + 360.0 : degrees + 0.0);
        }
    }
}
