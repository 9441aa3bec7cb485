// Stand-in for double3 (Unity.Mathematics): a 3-component double vector with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public partial struct double3 : IEquatable<double3> {
        public double x, y, z;

        public static readonly double3 zero;

        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double3(double v) { x = v; y = v; z = v; }
        public double3(double2 xy, double z) { x = xy.x; y = xy.y; this.z = z; }
        public double3(double x, double2 yz) { this.x = x; y = yz.x; z = yz.y; }

        public static implicit operator double3(double v) => new double3(v);
        public static implicit operator double3(float3 v) => new double3((double)v.x, (double)v.y, (double)v.z);
        public static implicit operator double3(int3 v) => new double3((double)v.x, (double)v.y, (double)v.z);

        public static double3 operator +(double3 a, double3 b) => new double3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static double3 operator +(double3 a, double b) => new double3(a.x + b, a.y + b, a.z + b);
        public static double3 operator +(double a, double3 b) => new double3(a + b.x, a + b.y, a + b.z);
        public static double3 operator -(double3 a, double3 b) => new double3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static double3 operator -(double3 a, double b) => new double3(a.x - b, a.y - b, a.z - b);
        public static double3 operator -(double a, double3 b) => new double3(a - b.x, a - b.y, a - b.z);
        public static double3 operator *(double3 a, double3 b) => new double3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static double3 operator *(double3 a, double b) => new double3(a.x * b, a.y * b, a.z * b);
        public static double3 operator *(double a, double3 b) => new double3(a * b.x, a * b.y, a * b.z);
        public static double3 operator /(double3 a, double3 b) => new double3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static double3 operator /(double3 a, double b) => new double3(a.x / b, a.y / b, a.z / b);
        public static double3 operator /(double a, double3 b) => new double3(a / b.x, a / b.y, a / b.z);
        public static double3 operator %(double3 a, double3 b) => new double3(a.x % b.x, a.y % b.y, a.z % b.z);
        public static double3 operator %(double3 a, double b) => new double3(a.x % b, a.y % b, a.z % b);
        public static double3 operator %(double a, double3 b) => new double3(a % b.x, a % b.y, a % b.z);
        public static double3 operator -(double3 a) => new double3(-a.x, -a.y, -a.z);
        public static double3 operator ++(double3 a) => a + 1;
        public static double3 operator --(double3 a) => a - 1;
        public static bool3 operator <(double3 a, double3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator <(double3 a, double b) => new bool3(a.x < b, a.y < b, a.z < b);
        public static bool3 operator <(double a, double3 b) => new bool3(a < b.x, a < b.y, a < b.z);
        public static bool3 operator <=(double3 a, double3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator <=(double3 a, double b) => new bool3(a.x <= b, a.y <= b, a.z <= b);
        public static bool3 operator <=(double a, double3 b) => new bool3(a <= b.x, a <= b.y, a <= b.z);
        public static bool3 operator >(double3 a, double3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator >(double3 a, double b) => new bool3(a.x > b, a.y > b, a.z > b);
        public static bool3 operator >(double a, double3 b) => new bool3(a > b.x, a > b.y, a > b.z);
        public static bool3 operator >=(double3 a, double3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator >=(double3 a, double b) => new bool3(a.x >= b, a.y >= b, a.z >= b);
        public static bool3 operator >=(double a, double3 b) => new bool3(a >= b.x, a >= b.y, a >= b.z);
        public static bool3 operator ==(double3 a, double3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator ==(double3 a, double b) => new bool3(a.x == b, a.y == b, a.z == b);
        public static bool3 operator ==(double a, double3 b) => new bool3(a == b.x, a == b.y, a == b.z);
        public static bool3 operator !=(double3 a, double3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static bool3 operator !=(double3 a, double b) => new bool3(a.x != b, a.y != b, a.z != b);
        public static bool3 operator !=(double a, double3 b) => new bool3(a != b.x, a != b.y, a != b.z);

        public double this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new ArgumentException("index must be between[0...2]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentException("index must be between[0...2]"); } }
        }

        public bool Equals(double3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is double3 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"double3({x}, {y}, {z})";
    }
}
