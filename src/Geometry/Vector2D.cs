/*
 * A double-precision 2D vector value type that protobuf-net can serialize and that converts to and
 * from Unity's Vector2. Most operations come in pairs: a by-value static method or operator
 * forwards to a ref/out variant that does the arithmetic, so both give the same result. The
 * mutating methods (Set, Negate, NormalizeInPlace, SetZero, SetComponent) change only the struct
 * copy they are called on.
 */
using ProtoBuf;
using UnityEngine;

namespace Geometry
{
    [ProtoContract]
    [System.Reflection.DefaultMemberAttribute("Item")]
    public struct Vector2D
    {
        /// <summary>
        /// The static constructor fills in these preset vectors; Minimum and Maximum hold
        /// double.MinValue and double.MaxValue in both components.
        /// </summary>
        public static readonly Vector2D Down;
        public static readonly Vector2D Right;
        public static readonly Vector2D Maximum;
        public static readonly Vector2D Minimum;
        public static readonly Vector2D One;
        public static readonly Vector2D Left;
        public static readonly Vector2D Up;
        public static readonly Vector2D Zero;
        /// <summary>
        /// These are not readonly and can be reassigned within the assembly; ZeroAlias starts as a
        /// struct copy of Zero, so reassigning it leaves Zero unchanged.
        /// </summary>
        internal static Vector2D UnitScale;
        internal static Vector2D ZeroAlias;

        /// <summary>
        /// Threshold for IsNearZero, compared against the squared length, not the length.
        /// </summary>
        private const double Epsilon = 1.4210854726936669E-24;

        /// <summary>
        /// Tags 1 and 2 identify X and Y in serialized data and must stay fixed for existing data
        /// to read back.
        /// </summary>
        [ProtoMember(1)]
        public double X;

        [ProtoMember(2)]
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Puts one value in both components, so new Vector2D(0.5) is (0.5, 0.5).
        /// </summary>
        public Vector2D(double value)
        {
            X = value;
            Y = value;
        }

        /// <summary>
        /// Widens Unity's float components to double; ToVector2 narrows them back and may lose
        /// precision.
        /// </summary>
        public Vector2D(Vector2 vector)
        {
            X = vector.x;
            Y = vector.y;
        }

        static Vector2D()
        {
            One = new Vector2D(1.0, 1.0);
            Zero = new Vector2D(0.0);
            Right = new Vector2D(1.0, 0.0);
            Left = new Vector2D(-1.0, 0.0);
            Up = new Vector2D(0.0, 1.0);
            Down = new Vector2D(0.0, -1.0);
            Minimum = new Vector2D(double.MinValue);
            Maximum = new Vector2D(double.MaxValue);
            UnitScale = new Vector2D(1.0, 1.0);
            ZeroAlias = Zero;
        }

        /// <summary>
        /// Index 0 is X and 1 is Y; any other index returns NaN instead of throwing.
        /// </summary>
        public double GetComponent(int index)
        {
            switch (index)
            {
                case 0:
                    return X;
                case 1:
                    return Y;
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Indices other than 0 and 1 are ignored without error.
        /// </summary>
        public void SetComponent(int index, double value)
        {
            if (index == 0)
            {
                X = value;
            }
            if (index == 1)
            {
                Y = value;
            }
        }

        public Vector2 ToVector2()
        {
            return new Vector2((float)X, (float)Y);
        }

        public void Set(double x, double y)
        {
            X = x;
            Y = y;
        }

        public void Negate()
        {
            X = -X;
            Y = -Y;
        }

        /// <summary>
        /// value arrives as a copy, so the caller's vector stays as it was.
        /// </summary>
        public static Vector2D Negated(Vector2D value)
        {
            NegateTo(ref value, out Vector2D result);
            return result;
        }

        public static void NegateTo(ref Vector2D value, out Vector2D result)
        {
            double x = -value.X;
            double y = -value.Y;
            result.X = x;
            result.Y = y;
        }

        public static Vector2D Normalized(Vector2D value)
        {
            NormalizeTo(ref value, out Vector2D result);
            return result;
        }

        /// <summary>
        /// Divides both components by the value f.MathUtil.Sqrt returns for the squared length and
        /// returns that value. When the value is not above the small threshold, the vector becomes
        /// (0,0) and 0 is returned.
        /// </summary>
        public double NormalizeInPlace()
        {
            double squared = X * X + Y * Y;
            double length = f.MathUtil.Sqrt(squared);
            if (length > 1.192092896E-12)
            {
                double inverse = 1.0 / length;
                X *= inverse;
                Y *= inverse;
            }
            else
            {
                length = 0.0;
                X = 0.0;
                Y = 0.0;
            }
            return length;
        }

        /// <summary>
        /// Unlike NormalizeInPlace, this applies no small-length check before dividing.
        /// </summary>
        public static void NormalizeTo(ref Vector2D value, out Vector2D result)
        {
            double squared = value.X * value.X + value.Y * value.Y;
            double inverse = 1.0 / f.MathUtil.Sqrt(squared);
            result.X = value.X * inverse;
            result.Y = value.Y * inverse;
        }

        /// <summary>
        /// (3,4) gives 25; comparing squared lengths avoids calling f.MathUtil.Sqrt.
        /// </summary>
        public double SquaredLength()
        {
            double squared = X * X + Y * Y;
            return squared;
        }

        public double Length()
        {
            double squared = X * X + Y * Y;
            double result = f.MathUtil.Sqrt(squared);
            return result;
        }

        public static void Swap(ref Vector2D first, ref Vector2D second)
        {
            double temp = first.X;
            first.X = second.X;
            second.X = temp;
            temp = first.Y;
            first.Y = second.Y;
            second.Y = temp;
        }

        public static Vector2D Scaled(Vector2D value, double factor)
        {
            ScaleTo(ref value, factor, out Vector2D result);
            return result;
        }

        public static void ScaleTo(ref Vector2D value, double factor, out Vector2D result)
        {
            result.X = value.X * factor;
            result.Y = value.Y * factor;
        }

        /// <summary>
        /// Each component goes through DoubleFormatter.Format, giving a string of the form X=… Y=….
        /// </summary>
        public override string ToString()
        {
            return "X=" + DoubleFormatter.Format(X) + " Y=" + DoubleFormatter.Format(Y);
        }

        /// <summary>
        /// Compares components exactly with no tolerance, as operator == does, so a vector holding
        /// NaN equals nothing, not even itself; a boxed value of any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Vector2D))
            {
                return false;
            }
            Vector2D other = (Vector2D)obj;
            return X == other.X && Y == other.Y;
        }

        public static Vector2D Min(Vector2D first, Vector2D second)
        {
            MinTo(ref first, ref second, out Vector2D result);
            return result;
        }

        /// <summary>
        /// Picks per component, so Min((1,5),(3,2)) is (1,2), which need not equal either input.
        /// </summary>
        public static void MinTo(ref Vector2D first, ref Vector2D second, out Vector2D result)
        {
            result.X = ((first.X < second.X) ? first.X : second.X);
            result.Y = ((first.Y < second.Y) ? first.Y : second.Y);
        }

        public static Vector2D Max(Vector2D first, Vector2D second)
        {
            MaxTo(ref first, ref second, out Vector2D result);
            return result;
        }

        public static void MaxTo(ref Vector2D first, ref Vector2D second, out Vector2D result)
        {
            result.X = ((first.X > second.X) ? first.X : second.X);
            result.Y = ((first.Y > second.Y) ? first.Y : second.Y);
        }

        public void SetZero()
        {
            X = 0.0;
            Y = 0.0;
        }

        /// <summary>
        /// True when X*X + Y*Y is below Epsilon; IsZero instead requires exactly zero.
        /// </summary>
        public bool IsNearZero()
        {
            return SquaredLength() < Epsilon;
        }

        public bool IsZero()
        {
            return SquaredLength() == 0.0;
        }

        public static Vector2D Transformed(Vector2D value, AxisFrame frame)
        {
            TransformTo(ref value, ref frame, out Vector2D result);
            return result;
        }

        /// <summary>
        /// Row vector times matrix: x uses M11 and M21, and y uses M12 and M22. Both results go
        /// into locals before anything is written, so passing the same variable as value and result
        /// still transforms correctly.
        /// </summary>
        public static void TransformTo(ref Vector2D value, ref AxisFrame frame, out Vector2D result)
        {
            double x = value.X * frame.M11 + value.Y * frame.M21;
            double y = value.X * frame.M12 + value.Y * frame.M22;
            result.X = x;
            result.Y = y;
        }

        public static double Dot(Vector2D first, Vector2D second)
        {
            return DotRef(ref first, ref second);
        }

        /// <summary>
        /// Example: (1,2)·(3,4) = 3 + 8 = 11.
        /// </summary>
        public static double DotRef(ref Vector2D first, ref Vector2D second)
        {
            double dot = first.X * second.X + first.Y * second.Y;
            return dot;
        }

        public static Vector2D Sum(Vector2D first, Vector2D second)
        {
            SumTo(ref first, ref second, out Vector2D result);
            return result;
        }

        public static void SumTo(ref Vector2D first, ref Vector2D second, out Vector2D result)
        {
            double x = first.X + second.X;
            double y = first.Y + second.Y;
            result.X = x;
            result.Y = y;
        }

        public static Vector2D Difference(Vector2D first, Vector2D second)
        {
            DifferenceTo(ref first, ref second, out Vector2D result);
            return result;
        }

        public static void DifferenceTo(ref Vector2D first, ref Vector2D second, out Vector2D result)
        {
            double x = first.X - second.X;
            double y = first.Y - second.Y;
            result.X = x;
            result.Y = y;
        }

        public static Vector2D Cross(Vector2D first, Vector2D second)
        {
            CrossTo(ref first, ref second, out Vector2D result);
            return result;
        }

        /// <summary>
        /// X gets first.X*second.Y - first.Y*second.X and Y gets its negation, so (1,0) and (0,1)
        /// give (1,-1).
        /// </summary>
        public static void CrossTo(ref Vector2D first, ref Vector2D second, out Vector2D result)
        {
            double x = first.X * second.Y - first.Y * second.X;
            double y = first.Y * second.X - first.X * second.Y;
            result.X = x;
            result.Y = y;
        }

        /// <summary>
        /// XOR of the component hashes, so (a,b) and (b,a) get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public static Vector2D operator -(Vector2D value)
        {
            NegateTo(ref value, out Vector2D result);
            return result;
        }

        /// <summary>
        /// Here % means Cross and returns the CrossTo vector, not a remainder.
        /// </summary>
        public static Vector2D operator %(Vector2D first, Vector2D second)
        {
            CrossTo(ref first, ref second, out Vector2D result);
            return result;
        }

        /// <summary>
        /// Vector times vector is the dot product and returns a double; with a double on either
        /// side, * scales instead.
        /// </summary>
        public static double operator *(Vector2D first, Vector2D second)
        {
            return DotRef(ref first, ref second);
        }

        public static Vector2D operator *(Vector2D value, double factor)
        {
            ScaleTo(ref value, factor, out Vector2D result);
            return result;
        }

        public static Vector2D operator *(double factor, Vector2D value)
        {
            ScaleTo(ref value, factor, out Vector2D result);
            return result;
        }

        public static Vector2D operator -(Vector2D first, Vector2D second)
        {
            DifferenceTo(ref first, ref second, out Vector2D result);
            return result;
        }

        public static Vector2D operator +(Vector2D first, Vector2D second)
        {
            SumTo(ref first, ref second, out Vector2D result);
            return result;
        }

        /// <summary>
        /// Exact comparison, like Equals; != is its per-component negation.
        /// </summary>
        public static bool operator ==(Vector2D first, Vector2D second)
        {
            return first.X == second.X && first.Y == second.Y;
        }

        public static bool operator !=(Vector2D first, Vector2D second)
        {
            return first.X != second.X || first.Y != second.Y;
        }
    }
}
