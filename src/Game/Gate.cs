/*
 * Models a gate as a segment between two points and checks whether a skier's last movement crossed
 * the gate's line in the XZ plane. TestCrossing finds where the movement meets that line and
 * expresses it as a fraction of the way from Start to End. It then classifies the crossing as
 * passed, missed beside either end, or, when asked, crashed into an end, and it also flags close
 * calls.
 */
using ProtoBuf;
using UnityEngine;

namespace Game
{
    [ProtoContract]
    public class Gate
    {
        [ObfuscatorSkipType]
        public enum FlagPassed
        {
            FLAG_NOT_PASSED,
            FLAG_MISSED_LEFT,
            FLAG_CRASHED_LEFT,
            FLAG_PASSED,
            FLAG_CRASHED_RIGHT,
            FLAG_MISSED_RIGHT
        }

        /// <summary>
        /// A crossing within CrashMargin of a pole is a crash; one within MissMargin of a pole is a
        /// close pass (TestCrossing).
        /// </summary>
        protected const double CrashMargin = 0.55;

        protected const double MissMargin = 0.75;

        /// <summary>
        /// ProtoMember numbers identify each field in serialized data, so changing them breaks
        /// reading data written earlier.
        /// </summary>
        [ProtoMember(1)]
        public int GateIndex;

        [ProtoMember(2)]
        public double Spacing;

        [ProtoMember(3)]
        protected Geometry.Vector3D Start;

        [ProtoMember(4)]
        protected Geometry.Vector3D End;

        public Gate()
        {
        }

        public Gate(int gateIndex, Geometry.Vector3D start, Geometry.Vector3D end)
        {
            GateIndex = gateIndex;
            Start = start;
            End = end;
        }

        public Geometry.Vector3D StartPoint()
        {
            return Start;
        }

        public Geometry.Vector3D EndPoint()
        {
            return End;
        }

        public bool TestCrossing(Cameras.SkierPhysic skier, bool checkCrash, out FlagPassed result, out bool nearFlag)
        {
            nearFlag = false;

            Geometry.Vector3D gateVector = End - Start;
            // Turning the gate vector a quarter turn in the XZ plane gives a normal to the gate
            // line; a gate along (1,0,0) gets the normal (0,-1).
            Geometry.Vector2D normal = new Geometry.Vector2D(gateVector.Z, -gateVector.X);

            Geometry.Vector3D position = skier.GetPosition();
            Geometry.Vector3D previousPosition = skier.GetPreviousPosition();
            Geometry.Vector3D movement = position - previousPosition;


            Cameras.LineEquation line = new Cameras.LineEquation(normal, Geometry.Vector2D.Dot(normal, new Geometry.Vector2D(Start.X, Start.Z)));
            // If both positions lie on the same side, no crossing took place this frame. The
            // result of f.MathUtil.Sign is compared between the two points.
            if (f.MathUtil.Sign(line.SignedDistance(new Geometry.Vector2D(previousPosition.X, previousPosition.Z))) == f.MathUtil.Sign(line.SignedDistance(new Geometry.Vector2D(position.X, position.Z))))
            {
                result = FlagPassed.FLAG_NOT_PASSED;
                return false;
            }


            // Solving previousPosition + s·movement = Start + fraction·gateVector in XZ gives
            // fraction, which is 0 at Start and 1 at End. For a gate that is nonzero in XZ the
            // denominator can't be zero here, because movement parallel to the gate keeps both
            // signed distances equal, and that case returned above.
            double denominator = movement.X * gateVector.Z - gateVector.X * movement.Z;
            double numerator = -((previousPosition.X - Start.X) * movement.Z - (previousPosition.Z - Start.Z) * movement.X);
            double fraction = numerator / denominator;
            double gateWidth = gateVector.Magnitude();
            // crossingOffset is the distance from Start along the gate; a 4-unit gate crossed at
            // fraction 0.1 gives 0.4.
            double crossingOffset = gateWidth * fraction;

            // Crash tests run before the pass and miss tests. With checkCrash the 0.4 crossing is
            // FLAG_CRASHED_LEFT; without it, it is FLAG_PASSED with nearFlag set.
            if (checkCrash)
            {
                if (crossingOffset > -CrashMargin && crossingOffset < CrashMargin)
                {
                    result = FlagPassed.FLAG_CRASHED_LEFT;
                    nearFlag = true;
                    return true;
                }
                if (crossingOffset > gateWidth - CrashMargin && crossingOffset < gateWidth + CrashMargin)
                {
                    result = FlagPassed.FLAG_CRASHED_RIGHT;
                    nearFlag = true;
                    return true;
                }
            }

            // Beyond Start, nearFlag marks crossings within MissMargin of it; fraction -0.1 on
            // that 4-unit gate gives -0.4, a near miss.
            if (fraction < 0.0)
            {
                result = FlagPassed.FLAG_MISSED_LEFT;
                if (crossingOffset > -MissMargin)
                {
                    nearFlag = true;
                }
                return true;
            }

            if (fraction <= 1.0)
            {
                result = FlagPassed.FLAG_PASSED;
                if (crossingOffset < MissMargin || crossingOffset > gateWidth - MissMargin)
                {
                    nearFlag = true;
                }
                return true;
            }
            result = FlagPassed.FLAG_MISSED_RIGHT;
            if (crossingOffset < gateWidth + MissMargin)
            {
                nearFlag = true;
            }
            return true;

        }
    }
}
