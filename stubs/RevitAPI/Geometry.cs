// Stand-in for the host's geometry types (Autodesk.Revit.DB): real vector and line math in feet,
// written from what the add-in calls. The host program itself is not part of this project.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>A point or vector in feet. Equality is by reference, as the add-in compares with null.</summary>
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);

        public XYZ Add(XYZ o) => this + o;
        public XYZ Multiply(double d) => this * d;
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => (this - o).GetLength();

        public XYZ Normalize()
        {
            double len = GetLength();
            return len < 1e-12 ? new XYZ(0, 0, 0) : this / len;
        }

        /// <summary>Angle between the two vectors, in [0, π].</summary>
        public double AngleTo(XYZ o)
        {
            double d = GetLength() * o.GetLength();
            if (d < 1e-12) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(o) / d)));
        }

        /// <summary>Angle from this vector to <paramref name="right"/> counter-clockwise about <paramref name="normal"/>, in [0, 2π).</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            XYZ n = normal.Normalize();
            XYZ a = this - n * DotProduct(n);
            XYZ b = right - n * right.DotProduct(n);
            double angle = Math.Atan2(a.CrossProduct(b).DotProduct(n), a.DotProduct(b));
            if (angle < 0) angle += 2 * Math.PI;
            return angle >= 2 * Math.PI ? 0 : angle;
        }

        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) =>
            Math.Abs(X - o.X) <= tolerance && Math.Abs(Y - o.Y) <= tolerance && Math.Abs(Z - o.Z) <= tolerance;

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
    }

    public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Equal = 64 }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
        public double Parameter { get; internal set; }
        public double Distance { get; internal set; }
    }

    public class IntersectionResultArray
    {
        internal readonly List<IntersectionResult> items = new List<IntersectionResult>();
        public int Size => items.Count;
        public IntersectionResult this[int index] => items[index];
    }

    public abstract class Curve
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
    }

    /// <summary>A bound segment or an unbound line through Origin along Direction.</summary>
    public class Line : Curve
    {
        private XYZ start, end;
        public XYZ Origin { get; private set; }
        public XYZ Direction { get; private set; }
        public bool IsBound { get; private set; }

        /// <summary>Like the host, refuses a segment shorter than its short-curve tolerance.</summary>
        public static Line CreateBound(XYZ p0, XYZ p1)
        {
            if (p0.DistanceTo(p1) < 0.00256)
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line { start = p0, end = p1, Origin = p0, Direction = (p1 - p0).Normalize(), IsBound = true };
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction) =>
            new Line { Origin = origin, Direction = direction.Normalize(), IsBound = false };

        /// <summary>
        /// Any index other than 0 gives the end point here, while Revit accepts only 0 or 1 and
        /// throws for anything else.
        /// </summary>
        public override XYZ GetEndPoint(int index)
        {
            if (!IsBound) throw new Exceptions.InvalidOperationException("An unbound line has no end points.");
            return index == 0 ? start : end;
        }

        public override double Length => IsBound ? start.DistanceTo(end) : double.PositiveInfinity;

        private double ParameterOf(XYZ p) => (p - Origin).DotProduct(Direction);

        private XYZ Evaluate(double t)
        {
            if (IsBound) t = Math.Max(0, Math.Min(Length, t));
            return Origin + Direction * t;
        }

        /// <summary>The nearest point of the line (clamped to the ends of a bound one).</summary>
        public IntersectionResult Project(XYZ point)
        {
            double t = ParameterOf(point);
            XYZ q = Evaluate(t);
            return new IntersectionResult { XYZPoint = q, Parameter = ParameterOf(q), Distance = q.DistanceTo(point) };
        }

        public double Distance(XYZ point) => Project(point).Distance;

        /// <summary>Overlap with one result for a single crossing point; Equal for collinear lines that share a part.</summary>
        public SetComparisonResult Intersect(Curve other, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            // Only a Line works here, and any other curve throws InvalidCastException, while Revit
            // intersects general curves. Collinear lines where either one is unbound give Equal
            // without any overlap check.
            Line o = (Line)other;
            XYZ w = Origin - o.Origin;
            XYZ n = Direction.CrossProduct(o.Direction);
            const double tol = 1e-6;
            if (n.GetLength() < 1e-9)
            {
                if (w.CrossProduct(Direction).GetLength() > tol) return SetComparisonResult.Disjoint;
                if (IsBound && o.IsBound)
                {
                    double a0 = ParameterOf(o.start), a1 = ParameterOf(o.end);
                    if (Math.Max(a0, a1) < -tol || Math.Min(a0, a1) > Length + tol) return SetComparisonResult.Disjoint;
                }
                return SetComparisonResult.Equal;
            }
            double nn = n.DotProduct(n);
            double t = (o.Origin - Origin).CrossProduct(o.Direction).DotProduct(n) / nn;
            double s = (o.Origin - Origin).CrossProduct(Direction).DotProduct(n) / nn;
            XYZ p = Origin + Direction * t, q = o.Origin + o.Direction * s;
            if (p.DistanceTo(q) > tol) return SetComparisonResult.Disjoint;
            if (IsBound && (t < -tol || t > Length + tol)) return SetComparisonResult.Disjoint;
            if (o.IsBound && (s < -tol || s > o.Length + tol)) return SetComparisonResult.Disjoint;
            results.items.Add(new IntersectionResult { XYZPoint = p, Parameter = t });
            return SetComparisonResult.Overlap;
        }
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        /// <summary>A new identity transform on every call, as the host hands out.</summary>
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };
        public XYZ OfPoint(XYZ p) => Origin + BasisX * p.X + BasisY * p.Y + BasisZ * p.Z;
        /// <summary>This transform applied after the given one.</summary>
        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin),
            BasisX = OfPoint(right.BasisX) - Origin,
            BasisY = OfPoint(right.BasisY) - Origin,
            BasisZ = OfPoint(right.BasisZ) - Origin,
        };
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public class Outline
    {
        public Outline(XYZ min, XYZ max) { MinimumPoint = min; MaximumPoint = max; }
        public XYZ MinimumPoint { get; }
        public XYZ MaximumPoint { get; }

        public bool Intersects(Outline o, double tolerance) =>
            MinimumPoint.X <= o.MaximumPoint.X + tolerance && o.MinimumPoint.X <= MaximumPoint.X + tolerance &&
            MinimumPoint.Y <= o.MaximumPoint.Y + tolerance && o.MinimumPoint.Y <= MaximumPoint.Y + tolerance &&
            MinimumPoint.Z <= o.MaximumPoint.Z + tolerance && o.MinimumPoint.Z <= MaximumPoint.Z + tolerance;
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    /// <summary>A picked element and the point picked on it.</summary>
    public class Reference
    {
        internal Reference(ElementId id, XYZ point) { ElementId = id; GlobalPoint = point; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
    }

    /// <summary>A rectangle in window coordinates.</summary>
    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.Exception
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }

    public class ArgumentsInconsistentException : ApplicationException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
}
