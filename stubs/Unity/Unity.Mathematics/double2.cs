// Stand-in for double2 (Unity.Mathematics): a 2-component double vector with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public partial struct double2 : IEquatable<double2> {
        public double x, y;

        public static readonly double2 zero;

        public double2(double x, double y) { this.x = x; this.y = y; }
        public double2(double v) { x = v; y = v; }

        public static implicit operator double2(double v) => new double2(v);
        public static implicit operator double2(float2 v) => new double2((double)v.x, (double)v.y);
        public static implicit operator double2(int2 v) => new double2((double)v.x, (double)v.y);

        public static double2 operator +(double2 a, double2 b) => new double2(a.x + b.x, a.y + b.y);
        public static double2 operator +(double2 a, double b) => new double2(a.x + b, a.y + b);
        public static double2 operator +(double a, double2 b) => new double2(a + b.x, a + b.y);
        public static double2 operator -(double2 a, double2 b) => new double2(a.x - b.x, a.y - b.y);
        public static double2 operator -(double2 a, double b) => new double2(a.x - b, a.y - b);
        public static double2 operator -(double a, double2 b) => new double2(a - b.x, a - b.y);
        public static double2 operator *(double2 a, double2 b) => new double2(a.x * b.x, a.y * b.y);
        public static double2 operator *(double2 a, double b) => new double2(a.x * b, a.y * b);
        public static double2 operator *(double a, double2 b) => new double2(a * b.x, a * b.y);
        public static double2 operator /(double2 a, double2 b) => new double2(a.x / b.x, a.y / b.y);
        public static double2 operator /(double2 a, double b) => new double2(a.x / b, a.y / b);
        public static double2 operator /(double a, double2 b) => new double2(a / b.x, a / b.y);
        public static double2 operator %(double2 a, double2 b) => new double2(a.x % b.x, a.y % b.y);
        public static double2 operator %(double2 a, double b) => new double2(a.x % b, a.y % b);
        public static double2 operator %(double a, double2 b) => new double2(a % b.x, a % b.y);
        public static double2 operator -(double2 a) => new double2(-a.x, -a.y);
        public static double2 operator ++(double2 a) => a + 1;
        public static double2 operator --(double2 a) => a - 1;
        public static bool2 operator <(double2 a, double2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator <(double2 a, double b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator <(double a, double2 b) => new bool2(a < b.x, a < b.y);
        public static bool2 operator <=(double2 a, double2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator <=(double2 a, double b) => new bool2(a.x <= b, a.y <= b);
        public static bool2 operator <=(double a, double2 b) => new bool2(a <= b.x, a <= b.y);
        public static bool2 operator >(double2 a, double2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator >(double2 a, double b) => new bool2(a.x > b, a.y > b);
        public static bool2 operator >(double a, double2 b) => new bool2(a > b.x, a > b.y);
        public static bool2 operator >=(double2 a, double2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static bool2 operator >=(double2 a, double b) => new bool2(a.x >= b, a.y >= b);
        public static bool2 operator >=(double a, double2 b) => new bool2(a >= b.x, a >= b.y);
        public static bool2 operator ==(double2 a, double2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(double2 a, double b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator ==(double a, double2 b) => new bool2(a == b.x, a == b.y);
        public static bool2 operator !=(double2 a, double2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(double2 a, double b) => new bool2(a.x != b, a.y != b);
        public static bool2 operator !=(double a, double2 b) => new bool2(a != b.x, a != b.y);

        public double this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new ArgumentException("index must be between[0...1]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentException("index must be between[0...1]"); } }
        }

        public bool Equals(double2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is double2 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"double2({x}, {y})";
    }
}
