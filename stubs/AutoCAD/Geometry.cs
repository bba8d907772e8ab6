// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Geometry): points, vectors and 4x4
// matrices with real arithmetic.
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y);
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public Point3d TransformBy(Matrix3d m)
        {
            var r = m.Apply(X, Y, Z, 1);
            return new Point3d(r[0] / r[3], r[1] / r[3], r[2] / r[3]);
        }

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        public static Vector3d YAxis => new Vector3d(0, 1, 0);

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool IsZeroLength() => Length < 1e-10;

        public Vector3d GetNormal() => new Vector3d(X / Length, Y / Length, Z / Length);

        public Vector3d CrossProduct(Vector3d v) =>
            new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    /// <summary>
    /// A 4x4 matrix in row-major order that acts on column vectors (x, y, z, 1).
    /// </summary>
    public struct Matrix3d
    {
        private readonly double[] _m;

        public Matrix3d(double[] data)
        {
            if (data == null || data.Length != 16)
                throw new ArgumentException("A 3D matrix needs 16 values.", nameof(data));
            _m = (double[])data.Clone();
        }

        private double[] M => _m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        internal double[] Apply(double x, double y, double z, double w)
        {
            var m = M;
            var r = new double[4];
            for (var i = 0; i < 4; i++)
                r[i] = m[i * 4] * x + m[i * 4 + 1] * y + m[i * 4 + 2] * z + m[i * 4 + 3] * w;
            return r;
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] ma = a.M, mb = b.M, r = new double[16];
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                    for (var k = 0; k < 4; k++)
                        r[i * 4 + j] += ma[i * 4 + k] * mb[k * 4 + j];
            return new Matrix3d(r);
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        public Matrix3d Inverse()
        {
            var a = (double[])M.Clone();
            var inv = new Matrix3d(new double[16]).M;
            for (var i = 0; i < 4; i++) inv[i * 4 + i] = 1;
            for (var col = 0; col < 4; col++)
            {
                var pivot = col;
                for (var row = col + 1; row < 4; row++)
                    if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = row;
                if (Math.Abs(a[pivot * 4 + col]) < 1e-14)
                    throw new InvalidOperationException("The matrix is singular.");
                for (var k = 0; k < 4; k++)
                {
                    Swap(a, col * 4 + k, pivot * 4 + k);
                    Swap(inv, col * 4 + k, pivot * 4 + k);
                }
                var p = a[col * 4 + col];
                for (var k = 0; k < 4; k++)
                {
                    a[col * 4 + k] /= p;
                    inv[col * 4 + k] /= p;
                }
                for (var row = 0; row < 4; row++)
                {
                    if (row == col) continue;
                    var f = a[row * 4 + col];
                    for (var k = 0; k < 4; k++)
                    {
                        a[row * 4 + k] -= f * a[col * 4 + k];
                        inv[row * 4 + k] -= f * inv[col * 4 + k];
                    }
                }
            }
            return new Matrix3d(inv);
        }

        private static void Swap(double[] a, int i, int j)
        {
            var t = a[i];
            a[i] = a[j];
            a[j] = t;
        }

        public static Matrix3d Displacement(Vector3d v) =>
            new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        /// <summary>
        /// Rotation by angle (radians, counter-clockwise looking against the axis) about the axis
        /// through center.
        /// </summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            var u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new double[]
            {
                t * u.X * u.X + c,       t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y, 0,
                t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c,       t * u.Y * u.Z - s * u.X, 0,
                t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c,       0,
                0, 0, 0, 1,
            });
            return Displacement(center - Point3d.Origin) * r * Displacement(Point3d.Origin - center);
        }

        /// <summary>
        /// Maps the coordinate system (fromOrigin, fromX, fromY, fromZ) onto (toOrigin, toX, toY,
        /// toZ).
        /// </summary>
        public static Matrix3d AlignCoordinateSystem(
            Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return Frame(toOrigin, toXAxis, toYAxis, toZAxis) * Frame(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();
        }

        private static Matrix3d Frame(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
    }
}
