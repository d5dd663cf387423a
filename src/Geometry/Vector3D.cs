/*
 * Holds a double-precision 3D vector whose three components are serialized as protobuf fields 1 to
 * 3 and convert to and from Unity's float Vector3. Most static operations come in two forms: a
 * ref/out method ending in To does the arithmetic, and a value-returning method or operator wraps
 * it by passing its copied arguments by reference. Instance helpers such as Cross, Dot and
 * Normalize work on the struct itself. The static constructor builds the named constants once.
 */
using ProtoBuf;

namespace Geometry
{
    [ProtoContract]
    public struct Vector3D
    {
        /// <summary>
        /// Compared against the squared length in IsNearZero, so it bounds the length squared
        /// rather than the length itself.
        /// </summary>
        private const double NearZeroEpsilon = 1.4210854726936669e-24;
        [ProtoMember(1)]
        public double X;
        [ProtoMember(2)]
        public double Y;
        [ProtoMember(3)]
        public double Z;

        /// <summary>
        /// These readonly constants are filled in by the static constructor, which runs before any
        /// member of the type is first used.
        /// </summary>
        public static readonly Vector3D UnitZ;
        public static readonly Vector3D NegUnitY;
        public static readonly Vector3D NegUnitZ;
        public static readonly Vector3D UnitX;
        public static readonly Vector3D Maximum;
        public static readonly Vector3D Minimum;
        public static readonly Vector3D One;
        public static readonly Vector3D NegUnitX;
        public static readonly Vector3D UnitY;
        public static readonly Vector3D Zero;
        /// <summary>
        /// Unlike the readonly constants these two can be reassigned; being struct copies, changing
        /// them leaves One and Zero as they were.
        /// </summary>
        internal static Vector3D UnitScale;
        internal static Vector3D ZeroAlias;

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Fills all three components with the same value, as the static constructor does for
        /// Minimum and Maximum with double.MinValue and double.MaxValue.
        /// </summary>
        public Vector3D(double value)
        {
            X = value;
            Y = value;
            Z = value;
        }

        /// <summary>
        /// Each float component widens to double exactly; the ref overload reads the Unity vector
        /// through a reference instead of a copy.
        /// </summary>
        public Vector3D(ref UnityEngine.Vector3 vector)
        {
            X = vector.x;
            Y = vector.y;
            Z = vector.z;
        }

        public Vector3D(UnityEngine.Vector3 vector)
        {
            X = vector.x;
            Y = vector.y;
            Z = vector.z;
        }

        public Vector3D(Vector3D other)
        {
            X = other.X;
            Y = other.Y;
            Z = other.Z;
        }

        static Vector3D()
        {
            One = new Vector3D(1.0, 1.0, 1.0);
            Zero = new Vector3D(0.0, 0.0, 0.0);
            UnitX = new Vector3D(1.0, 0.0, 0.0);
            NegUnitX = new Vector3D(-1.0, 0.0, 0.0);
            UnitY = new Vector3D(0.0, 1.0, 0.0);
            NegUnitY = new Vector3D(0.0, -1.0, 0.0);
            UnitZ = new Vector3D(0.0, 0.0, 1.0);
            NegUnitZ = new Vector3D(0.0, 0.0, -1.0);
            Minimum = new Vector3D(double.MinValue);
            Maximum = new Vector3D(double.MaxValue);
            UnitScale = new Vector3D(1.0, 1.0, 1.0);
            ZeroAlias = Zero;
        }

        /// <summary>
        /// Index 0, 1 and 2 map to X, Y and Z. Reading any other index returns NaN instead of
        /// throwing, and writing to one leaves the vector unchanged.
        /// </summary>
        public double this[int index]
        {
            get
            {
                if (index == 0)
                {
                    return X;
                }
                if (index == 1)
                {
                    return Y;
                }
                if (index == 2)
                {
                    return Z;
                }
                return double.NaN;
            }
            set
            {
                if (index == 0)
                {
                    X = value;
                }
                if (index == 1)
                {
                    Y = value;
                }
                if (index == 2)
                {
                    Z = value;
                }
            }
        }

        public Vector3D Cross(Vector3D other)
        {
            Vector3D result;
            CrossTo(ref this, ref other, out result);
            return result;
        }

        public double Dot(Vector3D other)
        {
            return DotTo(ref this, ref other);
        }

        /// <summary>
        /// Narrows each component to float, so precision beyond about seven significant digits is
        /// lost and magnitudes past the float range become infinity.
        /// </summary>
        public UnityEngine.Vector3 ToVector3()
        {
            UnityEngine.Vector3 result;
            result.x = (float)X;
            result.y = (float)Y;
            result.z = (float)Z;
            return result;
        }

        /// <summary>
        /// Rotates by the axis-angle (Rodrigues) formula: the part along the axis is kept, the
        /// perpendicular part is scaled by the cosine and the axis-cross-vector part by the sine.
        /// The split assumes axis has unit length. Example: axis UnitZ, vector UnitX and an angle
        /// with cosine 0 and sine 1 give parallel (0,0,0), perpendicular (1,0,0) and side Z x X =
        /// (0,1,0), so the result is UnitY.
        /// </summary>
        public Vector3D RotateAround(Vector3D axis, double angle)
        {
            Vector3D parallel = axis * Dot(axis, this);
            Vector3D perpendicular = this - parallel;
            Vector3D side = Cross(axis, this);
            Vector3D rotated = parallel + perpendicular * f.MathUtil.Cos(angle) + side * f.MathUtil.Sin(angle);
            return rotated;
        }

        public void CopyFrom(ref UnityEngine.Vector3 vector)
        {
            X = vector.x;
            Y = vector.y;
            Z = vector.z;
        }

        public void CopyFrom(ref Vector3D other)
        {
            X = other.X;
            Y = other.Y;
            Z = other.Z;
        }

        public void Set(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public void Negate()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        public static Vector3D Negated(Vector3D vector)
        {
            Vector3D result;
            NegateTo(ref vector, out result);
            return result;
        }

        /// <summary>
        /// Works even when result and vector name the same variable, since each output component
        /// reads only its own input component.
        /// </summary>
        public static void NegateTo(ref Vector3D vector, out Vector3D result)
        {
            var x = -vector.X;
            var y = -vector.Y;
            var z = -vector.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3D Normalized(Vector3D vector)
        {
            Vector3D result;
            NormalizeTo(ref vector, out result);
            return result;
        }

        /// <summary>
        /// Scales the vector in place to unit length and returns the length it had before. Below
        /// the length threshold the vector is set to exactly zero and 0 is returned, so a return of
        /// 0 marks that case. Example: (3,4,0) has length 5, becomes (0.6,0.8,0) and returns 5.
        /// </summary>
        public double Normalize()
        {
            var lengthSquared = ((X * X) + (Y * Y)) + (Z * Z);
            var length = f.MathUtil.Sqrt(lengthSquared);
            if (length > 1.192092896e-12)
            {
                var inverse = 1.0 / length;
                X *= inverse;
                Y *= inverse;
                Z *= inverse;
            }
            else
            {
                length = 0.0;
                X = 0.0;
                Y = 0.0;
                Z = 0.0;
            }
            return length;
        }

        /// <summary>
        /// Unlike Normalize this has no length check: a zero vector gives 1/0 = infinity and then 0
        /// * infinity = NaN in every component.
        /// </summary>
        public static void NormalizeTo(ref Vector3D vector, out Vector3D result)
        {
            var lengthSquared = ((vector.X * vector.X) + (vector.Y * vector.Y)) + (vector.Z * vector.Z);
            var inverse = 1.0 / f.MathUtil.Sqrt(lengthSquared);
            result.X = vector.X * inverse;
            result.Y = vector.Y * inverse;
            result.Z = vector.Z * inverse;
        }

        /// <summary>
        /// Skips the square root, which is enough for comparing lengths, as IsNearZero and IsZero
        /// do.
        /// </summary>
        public double SqrMagnitude()
        {
            var lengthSquared = ((X * X) + (Y * Y)) + (Z * Z);
            return lengthSquared;
        }

        public double Magnitude()
        {
            var lengthSquared = ((X * X) + (Y * Y)) + (Z * Z);
            var length = f.MathUtil.Sqrt(lengthSquared);
            return length;
        }

        /// <summary>
        /// Exchanges the two vectors component by component through one temporary, writing through
        /// both references.
        /// </summary>
        public static void Swap(ref Vector3D first, ref Vector3D second)
        {
            var temp = first.X;
            first.X = second.X;
            second.X = temp;
            temp = first.Y;
            first.Y = second.Y;
            second.Y = temp;
            temp = first.Z;
            first.Z = second.Z;
            second.Z = temp;
        }

        /// <summary>
        /// amount is clamped to [0, 1], so the result never passes either end. Example: from
        /// (0,0,0) to (10,0,0) with amount 1.5 clamps to 1 and gives (10,0,0); amount 0.3 gives
        /// (3,0,0).
        /// </summary>
        public static Vector3D Lerp(Vector3D from, Vector3D to, double amount)
        {
            amount = f.MathUtil.Clamp(amount, 0.0, 1.0);
            var result = from + ((to - from) * amount);
            return result;
        }

        public static Vector3D Scale(Vector3D vector, double factor)
        {
            Vector3D result;
            ScaleTo(ref vector, factor, out result);
            return result;
        }

        public static void ScaleTo(ref Vector3D vector, double factor, out Vector3D result)
        {
            result.X = vector.X * factor;
            result.Y = vector.Y * factor;
            result.Z = vector.Z * factor;
        }

        public static Vector3D Divide(Vector3D vector, double divisor)
        {
            Vector3D result;
            DivideTo(ref vector, divisor, out result);
            return result;
        }

        /// <summary>
        /// Multiplies by the reciprocal, so one division serves all three components. A zero
        /// divisor sets every component to double.MaxValue whatever the sign of the input. Example:
        /// (2,-4,6) / 2 gives (1,-2,3); (2,-4,6) / 0 gives (MaxValue, MaxValue, MaxValue).
        /// </summary>
        public static void DivideTo(ref Vector3D vector, double divisor, out Vector3D result)
        {
            if (divisor != 0.0)
            {
                var inverse = 1.0 / divisor;
                result.X = vector.X * inverse;
                result.Y = vector.Y * inverse;
                result.Z = vector.Z * inverse;
            }
            else
            {
                result.X = double.MaxValue;
                result.Y = double.MaxValue;
                result.Z = double.MaxValue;
            }
        }

        public static Vector3D Cross(Vector3D first, Vector3D second)
        {
            Vector3D result;
            CrossTo(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Results go to locals before being stored, so result may be the same variable as first or
        /// second: writing result.X straight away would change first.X before y and z read it.
        /// Example: UnitX x UnitY gives (0*0 - 0*1, 0*0 - 1*0, 1*1 - 0*0) = (0,0,1).
        /// </summary>
        public static void CrossTo(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            var x = (first.Y * second.Z) - (first.Z * second.Y);
            var y = (first.Z * second.X) - (first.X * second.Z);
            var z = (first.X * second.Y) - (first.Y * second.X);
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public override int GetHashCode()
        {
            return ((X.GetHashCode() ^ Y.GetHashCode()) ^ Z.GetHashCode());
        }

        public static double Dot(Vector3D first, Vector3D second)
        {
            return DotTo(ref first, ref second);
        }

        /// <summary>
        /// Plain sum of component products with no normalization, so for two unit vectors it equals
        /// the cosine of the angle between them.
        /// </summary>
        public static double DotTo(ref Vector3D first, ref Vector3D second)
        {
            var dot = ((first.X * second.X) + (first.Y * second.Y)) + (first.Z * second.Z);
            return dot;
        }

        public static Vector3D Add(Vector3D first, Vector3D second)
        {
            Vector3D result;
            AddTo(ref first, ref second, out result);
            return result;
        }

        public static void AddTo(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            var x = first.X + second.X;
            var y = first.Y + second.Y;
            var z = first.Z + second.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        /// <summary>
        /// Does the subtraction inline instead of delegating to SubtractTo; both give the same
        /// componentwise difference.
        /// </summary>
        public static Vector3D Subtract(Vector3D first, Vector3D second)
        {
            Vector3D result;
            var x = first.X - second.X;
            var y = first.Y - second.Y;
            var z = first.Z - second.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
            return result;
        }

        public static void SubtractTo(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            var x = first.X - second.X;
            var y = first.Y - second.Y;
            var z = first.Z - second.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public override string ToString()
        {
            return (((("X=" + DoubleFormatter.Format(X)) + " Y=") + DoubleFormatter.Format(Y)) + " Z=" + DoubleFormatter.Format(Z));
        }

        /// <summary>
        /// Compares components exactly with ==, with no tolerance; any other type, or a boxed null,
        /// gives false. A component holding NaN makes a vector unequal even to itself.
        /// </summary>
        public override bool Equals(object other)
        {
            if (!(other is Vector3D))
            {
                return false;
            }
            Vector3D vector = (Vector3D)other;
            return X == vector.X && Y == vector.Y && Z == vector.Z;
        }

        public static Vector3D Min(Vector3D first, Vector3D second)
        {
            Vector3D result;
            MinTo(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Picks per component, so the result may mix both inputs. On a tie or a NaN comparison the
        /// component from second is taken. Example: Min((1,5,3),(2,4,3)) gives (1,4,3).
        /// </summary>
        public static void MinTo(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            result.X = (first.X < second.X) ? first.X : second.X;
            result.Y = (first.Y < second.Y) ? first.Y : second.Y;
            result.Z = (first.Z < second.Z) ? first.Z : second.Z;
        }

        public static Vector3D Max(Vector3D first, Vector3D second)
        {
            Vector3D result;
            MaxTo(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Per-component maximum, with the same rule that ties and NaN comparisons take the
        /// component from second.
        /// </summary>
        public static void MaxTo(ref Vector3D first, ref Vector3D second, out Vector3D result)
        {
            result.X = (first.X > second.X) ? first.X : second.X;
            result.Y = (first.Y > second.Y) ? first.Y : second.Y;
            result.Z = (first.Z > second.Z) ? first.Z : second.Z;
        }

        public void SetZero()
        {
            X = 0.0;
            Y = 0.0;
            Z = 0.0;
        }

        /// <summary>
        /// Tolerant test on the squared length, where IsZero below demands an exact 0.
        /// </summary>
        public bool IsNearZero()
        {
            return SqrMagnitude() < NearZeroEpsilon;
        }

        public bool IsZero()
        {
            var lengthSquared = SqrMagnitude();
            return lengthSquared == 0.0;
        }

        public static Vector3D Transform(Vector3D vector, AxisFrame frame)
        {
            Vector3D result;
            TransformTo(ref vector, ref frame, out result);
            return result;
        }

        /// <summary>
        /// Treats the vector as a row multiplied by the frame's 3x3 block, so each result component
        /// pairs the input with one column: x uses M11, M21, M31. No translation is applied.
        /// Example: with M12 = M21 = M33 = 1 and all other entries 0, (1,2,3) becomes (2,1,3).
        /// </summary>
        public static void TransformTo(ref Vector3D vector, ref AxisFrame frame, out Vector3D result)
        {
            var x = ((vector.X * frame.M11) + (vector.Y * frame.M21)) + (vector.Z * frame.M31);
            var y = ((vector.X * frame.M12) + (vector.Y * frame.M22)) + (vector.Z * frame.M32);
            var z = ((vector.X * frame.M13) + (vector.Y * frame.M23)) + (vector.Z * frame.M33);
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        public static Vector3D operator -(Vector3D vector)
        {
            Vector3D result;
            NegateTo(ref vector, out result);
            return result;
        }

        /// <summary>
        /// % stands for the cross product here, and * between two vectors (below) for the dot
        /// product, which returns a double.
        /// </summary>
        public static Vector3D operator %(Vector3D first, Vector3D second)
        {
            Vector3D result;
            CrossTo(ref first, ref second, out result);
            return result;
        }

        public static double operator *(Vector3D first, Vector3D second)
        {
            return DotTo(ref first, ref second);
        }

        /// <summary>
        /// Scaling works with the factor on either side; both forms go through ScaleTo.
        /// </summary>
        public static Vector3D operator *(Vector3D vector, double factor)
        {
            Vector3D result;
            ScaleTo(ref vector, factor, out result);
            return result;
        }

        public static Vector3D operator *(double factor, Vector3D vector)
        {
            Vector3D result;
            ScaleTo(ref vector, factor, out result);
            return result;
        }

        public static Vector3D operator /(Vector3D vector, double divisor)
        {
            Vector3D result;
            DivideTo(ref vector, divisor, out result);
            return result;
        }

        public static Vector3D operator /(double divisor, Vector3D vector)
        {
            Vector3D result;
            DivideTo(ref vector, divisor, out result);
            return result;
        }

        public static Vector3D operator -(Vector3D first, Vector3D second)
        {
            Vector3D result;
            var x = first.X - second.X;
            var y = first.Y - second.Y;
            var z = first.Z - second.Z;
            result.X = x;
            result.Y = y;
            result.Z = z;
            return result;
        }

        public static Vector3D operator +(Vector3D first, Vector3D second)
        {
            Vector3D result;
            AddTo(ref first, ref second, out result);
            return result;
        }

        /// <summary>
        /// Exact component comparison like Equals; != is its negation written out, so a NaN
        /// component makes == false and != true.
        /// </summary>
        public static bool operator ==(Vector3D first, Vector3D second)
        {
            return first.X == second.X && first.Y == second.Y && first.Z == second.Z;
        }

        public static bool operator !=(Vector3D first, Vector3D second)
        {
            return first.X != second.X || first.Y != second.Y || first.Z != second.Z;
        }
    }
}
