// Stand-in for UnityEngine.Quaternion with Unity conventions: Euler(x, y, z) applies Z, then X, then Y
// (q = Ry * Rx * Rz), eulerAngles returned in 0..360, LookRotation builds the basis z = forward,
// x = up × forward, y = z × x (left-handed). Written from the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public const float kEpsilon = 1E-06f;
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public void Set(float newX, float newY, float newZ, float newW) { x = newX; y = newY; z = newZ; w = newW; }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float num = rotation.x * 2f;
            float num2 = rotation.y * 2f;
            float num3 = rotation.z * 2f;
            float num4 = rotation.x * num;
            float num5 = rotation.y * num2;
            float num6 = rotation.z * num3;
            float num7 = rotation.x * num2;
            float num8 = rotation.x * num3;
            float num9 = rotation.y * num3;
            float num10 = rotation.w * num;
            float num11 = rotation.w * num2;
            float num12 = rotation.w * num3;
            Vector3 result;
            result.x = (1f - (num5 + num6)) * point.x + (num7 - num12) * point.y + (num8 + num11) * point.z;
            result.y = (num7 + num12) * point.x + (1f - (num4 + num6)) * point.y + (num9 - num10) * point.z;
            result.z = (num8 - num11) * point.x + (num9 + num10) * point.y + (1f - (num4 + num5)) * point.z;
            return result;
        }

        public static bool operator ==(Quaternion lhs, Quaternion rhs) { return Dot(lhs, rhs) > 1f - kEpsilon; }
        public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

        public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        public static float Angle(Quaternion a, Quaternion b)
        {
            float num = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return num > 1f - kEpsilon ? 0f : (float)(Math.Acos(num) * 2.0 * (180.0 / Math.PI));
        }

        public static Quaternion Normalize(Quaternion q)
        {
            double mag = Math.Sqrt((double)q.x * q.x + (double)q.y * q.y + (double)q.z * q.z + (double)q.w * q.w);
            if (mag < Mathf.Epsilon) return identity;
            return new Quaternion((float)(q.x / mag), (float)(q.y / mag), (float)(q.z / mag), (float)(q.w / mag));
        }
        public void Normalize() { this = Normalize(this); }
        public Quaternion normalized { get { return Normalize(this); } }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n <= 0f) return identity;
            float inv = 1f / n;
            return new Quaternion(-q.x * inv, -q.y * inv, -q.z * inv, q.w * inv);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            if (n.sqrMagnitude == 0f) return identity;
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        public void ToAngleAxis(out float angle, out Vector3 axis)
        {
            Quaternion q = Normalize(this);
            if (q.w < 0f) { q.x = -q.x; q.y = -q.y; q.z = -q.z; q.w = -q.w; }
            angle = (float)(2.0 * Math.Acos(Math.Min(1.0, q.w)) * (180.0 / Math.PI));
            double s = Math.Sqrt(Math.Max(0.0, 1.0 - (double)q.w * q.w));
            if (s < 1e-6) axis = new Vector3(1f, 0f, 0f);
            else axis = new Vector3((float)(q.x / s), (float)(q.y / s), (float)(q.z / s));
        }

        // Unity order: Z first, then X, then Y (q = qy * qx * qz); angles in degrees.
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Math.PI / 360.0, hy = y * Math.PI / 360.0, hz = z * Math.PI / 360.0;
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            // qy * qx
            double ax = cy * sx, ay = sy * cx, az = -sy * sx, aw = cy * cx;
            // (qy*qx) * qz, qz = (0, 0, sz, cz)
            double rx = aw * 0 + ax * cz + ay * sz - az * 0;
            double ry = aw * 0 + ay * cz + az * 0 - ax * sz;
            double rz = aw * sz + az * cz + ax * 0 - ay * 0;
            double rw = aw * cz - ax * 0 - ay * 0 - az * sz;
            return new Quaternion((float)rx, (float)ry, (float)rz, (float)rw);
        }
        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        static float wrap360(double deg)
        {
            double r = deg % 360.0;
            if (r < 0) r += 360.0;
            float f = (float)r;
            if (f >= 360f) f = 0f;
            return f;
        }

        public Vector3 eulerAngles
        {
            get
            {
                double qx = x, qy = y, qz = z, qw = w;
                double n = qx * qx + qy * qy + qz * qz + qw * qw;
                if (n > 0 && Math.Abs(n - 1.0) > 1e-9) { double m = Math.Sqrt(n); qx /= m; qy /= m; qz /= m; qw /= m; }
                double r00 = 1 - 2 * (qy * qy + qz * qz);
                double r02 = 2 * (qx * qz + qy * qw);
                double r10 = 2 * (qx * qy + qz * qw);
                double r11 = 1 - 2 * (qx * qx + qz * qz);
                double r12 = 2 * (qy * qz - qx * qw);
                double r20 = 2 * (qx * qz - qy * qw);
                double r22 = 1 - 2 * (qx * qx + qy * qy);
                double sx = -r12;
                if (sx > 1) sx = 1; else if (sx < -1) sx = -1;
                double ex, ey, ez;
                ex = Math.Asin(sx);
                if (Math.Abs(sx) < 0.9999995)
                {
                    ey = Math.Atan2(r02, r22);
                    ez = Math.Atan2(r10, r11);
                }
                else
                {
                    ey = Math.Atan2(-r20, r00);
                    ez = 0;
                }
                const double k = 180.0 / Math.PI;
                return new Vector3(wrap360(ex * k), wrap360(ey * k), wrap360(ez * k));
            }
            set { this = Euler(value); }
        }

        public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero or near-zero forward gives identity here with no message; Unity also returns
            // identity in that case but logs that the look rotation viewing vector is zero.
            if (forward.sqrMagnitude < 1e-12f)
            {
                return identity;
            }
            Vector3 zAxis = forward.normalized;
            Vector3 xAxis = Vector3.Cross(upwards, zAxis);
            if (xAxis.sqrMagnitude < 1e-12f)
            {
                // up parallel to forward: rotate from +Z onto forward along the shortest arc
                return FromToRotation(Vector3.forward, zAxis);
            }
            xAxis = xAxis.normalized;
            Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
            return FromBasis(xAxis, yAxis, zAxis);
        }

        // Rotation whose columns are the given orthonormal axes.
        internal static Quaternion FromBasis(Vector3 xa, Vector3 ya, Vector3 za)
        {
            double m00 = xa.x, m01 = ya.x, m02 = za.x;
            double m10 = xa.y, m11 = ya.y, m12 = za.y;
            double m20 = xa.z, m21 = ya.z, m22 = za.z;
            double trace = m00 + m11 + m22;
            double qx, qy, qz, qw;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2;
                qw = 0.25 * s; qx = (m21 - m12) / s; qy = (m02 - m20) / s; qz = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
                qw = (m21 - m12) / s; qx = 0.25 * s; qy = (m01 + m10) / s; qz = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
                qw = (m02 - m20) / s; qx = (m01 + m10) / s; qy = 0.25 * s; qz = (m12 + m21) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
                qw = (m10 - m01) / s; qx = (m02 + m20) / s; qy = (m12 + m21) / s; qz = 0.25 * s;
            }
            double n = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
            return new Quaternion((float)(qx / n), (float)(qy / n), (float)(qz / n), (float)(qw / n));
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 f = fromDirection.normalized, t = toDirection.normalized;
            if (f.sqrMagnitude == 0f || t.sqrMagnitude == 0f) return identity;
            double d = Vector3.Dot(f, t);
            if (d >= 1.0 - 1e-7) return identity;
            if (d <= -1.0 + 1e-7)
            {
                Vector3 axis = Vector3.Cross(Vector3.right, f);
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, f);
                return AngleAxis(180f, axis.normalized);
            }
            Vector3 c = Vector3.Cross(f, t);
            double s = Math.Sqrt((1.0 + d) * 2.0);
            double inv = 1.0 / s;
            return Normalize(new Quaternion((float)(c.x * inv), (float)(c.y * inv), (float)(c.z * inv), (float)(s * 0.5)));
        }

        public void SetFromToRotation(Vector3 fromDirection, Vector3 toDirection) { this = FromToRotation(fromDirection, toDirection); }
        public void SetLookRotation(Vector3 view) { this = LookRotation(view); }
        public void SetLookRotation(Vector3 view, Vector3 up) { this = LookRotation(view, up); }

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            double ax = a.x, ay = a.y, az = a.z, aw = a.w;
            double bx = b.x, by = b.y, bz = b.z, bw = b.w;
            double cos = ax * bx + ay * by + az * bz + aw * bw;
            if (cos < 0) { bx = -bx; by = -by; bz = -bz; bw = -bw; cos = -cos; }
            double k0, k1;
            if (cos > 0.9999)
            {
                k0 = 1 - t; k1 = t;
            }
            else
            {
                double sin = Math.Sqrt(1 - cos * cos);
                double ang = Math.Atan2(sin, cos);
                k0 = Math.Sin((1 - t) * ang) / sin;
                k1 = Math.Sin(t * ang) / sin;
            }
            return Normalize(new Quaternion((float)(ax * k0 + bx * k1), (float)(ay * k0 + by * k1), (float)(az * k0 + bz * k1), (float)(aw * k0 + bw * k1)));
        }
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float sign = Dot(a, b) < 0f ? -1f : 1f;
            return Normalize(new Quaternion(a.x + (b.x * sign - a.x) * t, a.y + (b.y * sign - a.y) * t, a.z + (b.z * sign - a.z) * t, a.w + (b.w * sign - a.w) * t));
        }
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float num = Angle(from, to);
            if (num == 0f) return to;
            return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / num));
        }

        public override bool Equals(object other) { return other is Quaternion && Equals((Quaternion)other); }
        public bool Equals(Quaternion o) { return x == o.x && y == o.y && z == o.z && w == o.w; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F5", c) + ", " + y.ToString("F5", c) + ", " + z.ToString("F5", c) + ", " + w.ToString("F5", c) + ")";
        }
    }
}
