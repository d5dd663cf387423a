/*
 * Approximates a curve by samples spaced a fixed straight-line distance apart, each storing a
 * position packed to hundredths and the curve parameter (time) where it lies. A curve is built
 * from a spline controller, which Initialize probes by coarse stepping and bisection, or from a
 * polyline of points; both fill samples, startPoint, endPoint and curveLength. Queries map between
 * length, time and position: sample i sits at length i * sampleSpacing, and position lookups find
 * the nearest sample and project onto its neighbours. Looped curves wrap lengths and times into
 * one lap.
 */
using System.Collections.Generic;

namespace Splines
{
    [ProtoBuf.ProtoContract]
    public class SplineCurve
    {
        [ProtoBuf.ProtoContract]
        public struct CurveSample
        {
            [ProtoBuf.ProtoMember(1)]
            public PackedPoint Point;
            [ProtoBuf.ProtoMember(2)]
            public double Parameter;
        }

        [ProtoBuf.ProtoContract]
        public struct PackedPoint
        {
            [ProtoBuf.ProtoMember(1)]
            public int X;
            [ProtoBuf.ProtoMember(2)]
            public int Y;
            [ProtoBuf.ProtoMember(3)]
            public int Z;

            /// <summary>
            /// Stores each coordinate as a whole number of hundredths, truncated toward zero: 1.239
            /// packs to 123 and reads back as 1.23, -1.239 to -123 and -1.23. Coordinates must stay
            /// within about ±21.4 million to fit in an int.
            /// </summary>
            public PackedPoint(Geometry.Vector3D position)
            {
                X = (int)(position.X * 100d);
                Y = (int)(position.Y * 100d);
                Z = (int)(position.Z * 100d);
            }

            public Geometry.Vector3D ToVector3D()
            {
                Geometry.Vector3D result = new Geometry.Vector3D(X / 100d, Y / 100d, Z / 100d);
                return result;
            }
        }

        /// <summary>
        /// Length of the sampled polyline: (samples - 1) * sampleSpacing plus the leftover straight
        /// distance from the last sample to endPoint.
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        private double curveLength;
        /// <summary>
        /// Sample i lies at length i * sampleSpacing, and Parameter does not fall as i grows; the
        /// length lookups and the binary search in GetArcLength rely on both.
        /// </summary>
        [ProtoBuf.ProtoMember(3)]
        private CurveSample[] samples;
        [ProtoBuf.ProtoMember(4)]
        private PackedPoint startPoint;
        [ProtoBuf.ProtoMember(5)]
        private PackedPoint endPoint;
        /// <summary>
        /// Set only by the controller constructor and not serialized, so curves built from points
        /// or deserialized have none; EvaluateSpline needs it.
        /// </summary>
        private DSplineController controller;
        [ProtoBuf.ProtoMember(6)]
        private double sampleSpacing;
        /// <summary>
        /// Backing field for IsLooped, the property protobuf serializes as field 1.
        /// </summary>
        private bool isLooped;

        public SplineCurve()
        {
        }

        /// <summary>
        /// Sets the loop flag before sampling; unusedFlag is not read.
        /// </summary>
        public SplineCurve(DSplineController splineController, double spacing, bool looped, bool unusedFlag = false)
        {
            IsLooped = looped;
            Initialize(splineController, spacing);
        }

        /// <summary>
        /// A curve through the points (straight between them), sampled spacing apart along it; the
        /// parameter of a sample is its share of the whole length.
        /// </summary>
        public SplineCurve(Geometry.Vector3D[] points, double spacing)
        {
            // points needs at least two entries spanning a non-zero length; otherwise samples ends
            // up empty and the curveLength computation at the end throws on samples[-1].
            sampleSpacing = spacing;
            startPoint = new PackedPoint(points[0]);
            endPoint = new PackedPoint(points[points.Length - 1]);
            double total = 0d;
            for (int i = 1; i < points.Length; i++)
            {
                total += (points[i] - points[i - 1]).Magnitude();
            }
            List<CurveSample> list = new List<CurveSample>();
            double start = 0d;
            for (int i = 1; i < points.Length; i++)
            {
                double segment = (points[i] - points[i - 1]).Magnitude();
                // Sample k sits at length k * spacing from the first point; each segment takes the
                // samples whose length falls before its end, placed by interpolating inside it.
                // Example: points (0,0,0), (3,0,0), (3,4,0) with spacing 2 give total 7; the first
                // segment yields samples at x = 0 and 2, the second at lengths 4 and 6, that is
                // (3,1,0) and (3,3,0), with parameters 0, 2/7, 4/7 and 6/7.
                for (double at = list.Count * spacing; at < start + segment; at = list.Count * spacing)
                {
                    CurveSample sample;
                    sample.Point = new PackedPoint(Geometry.Vector3D.Lerp(points[i - 1], points[i], (at - start) / segment));
                    sample.Parameter = at / total;
                    list.Add(sample);
                }
                start += segment;
            }
            samples = list.ToArray();
            // The leftover after the last full spacing is the straight distance to the end point:
            // in the example above 3 * 2 + 1 = 7.
            curveLength = (samples.Length - 1) * spacing + (endPoint.ToVector3D() - samples[samples.Length - 1].Point.ToVector3D()).Magnitude();
        }

        [ProtoBuf.ProtoMember(1)]
        public bool IsLooped
        {
            get { return isLooped; }
            protected set { isLooped = value; }
        }

        public void LogCurveInfo()
        {
            Utilities.AppGlobals.TraceCategory(LogCat.PHYSICS, "curve got " + samples.Length + " points", null);
            Utilities.AppGlobals.TraceCategory(LogCat.PHYSICS, "curve length = " + curveLength, null);
        }

        public DSplineController GetController()
        {
            return controller;
        }

        public CurveSample GetSample(int index)
        {
            return samples[index];
        }

        public int GetSampleCount()
        {
            return samples.Length;
        }

        /// <summary>
        /// Finds the nearest length on the curve, rebuilds the point there and measures the
        /// straight gap; with flat the Y difference is dropped.
        /// </summary>
        public double DistanceToPosition(Geometry.Vector3D position, bool flat = false)
        {
            double length = GetLengthFromPosition(position, flat);
            Geometry.Vector3D pointOnCurve = GetPositionAtLength(length);
            Geometry.Vector3D delta = pointOnCurve - position;
            if (flat)
            {
                delta.Y = 0d;
            }
            return f.MathUtil.Sqrt(delta.X * delta.X + delta.Y * delta.Y + delta.Z * delta.Z);
        }

        public double GetLength()
        {
            return curveLength;
        }

        public double GetLengthFromPosition(Geometry.Vector3D position, bool flat = false)
        {
            // Coarse pass: checks every 100th sample to locate the neighbourhood before the fine
            // pass. At index 0 any finite distance beats double.MaxValue, so the assert branch is
            // reached only when that first distance is not below it, such as NaN or infinity.
            int step = 100;
            int nearestIndex = -1;
            double nearestDistance = double.MaxValue;
            int count = samples.Length;
            int index = 0;
            while (index < count)
            {
                PackedPoint point = samples[index].Point;
                double distance = SquaredDistance(point.ToVector3D(), position, flat);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestIndex = index;
                }
                else if (index == 0)
                {
                    Utilities.AppGlobals.AssertFail("GetLengthFromPosition i==0");
                    return 0d;
                }
                index += step;
            }
            // Reached only if the coarse loop never ran, that is with no samples.
            if (nearestIndex < 0)
            {
                Utilities.AppGlobals.AssertFail("GetLengthFromPosition nearestIdx<0");
                return 0d;
            }
            // endPoint counts as index count, one past the last sample, standing for length
            // curveLength.
            double endDistance = SquaredDistance(endPoint.ToVector3D(), position, flat);
            if (endDistance < nearestDistance)
            {
                nearestDistance = endDistance;
                nearestIndex = count;
            }
            // Fine pass: rescans the samples within one coarse step on either side of the best
            // coarse hit. Example: with 350 samples and best coarse hit 200, indices 101 to 299
            // are checked.
            index = nearestIndex - step + 1;
            if (index < 0)
            {
                index = 0;
            }
            int last = nearestIndex + step;
            if (last > count)
            {
                last = count;
            }
            for (; index < last; index++)
            {
                if (index == count)
                {
                    double distanceToEnd = SquaredDistance(endPoint.ToVector3D(), position, flat);
                    if (distanceToEnd < nearestDistance)
                    {
                        nearestIndex = count;
                    }
                }
                else
                {
                    Geometry.Vector3D samplePoint = samples[index].Point.ToVector3D();
                    double distance = SquaredDistance(samplePoint, position, flat);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestIndex = index;
                    }
                }
            }
            // The position is projected onto the directions toward both neighbours of the nearest
            // point, refining the length between whole spacings.
            Geometry.Vector3D toPrevious, toNext;
            double baseLength = nearestIndex * sampleSpacing;
            Geometry.Vector3D nearestPoint = nearestIndex != count ? samples[nearestIndex].Point.ToVector3D() : endPoint.ToVector3D();
            // At sample 0 the neighbour direction comes from startPoint, but it is replaced
            // below by the reverse of toNext once toNext is known.
            if (nearestIndex == 0)
            {
                toPrevious = startPoint.ToVector3D();
            }
            else
            {
                toPrevious = samples[nearestIndex - 1].Point.ToVector3D() - nearestPoint;
            }
            // At endPoint there is no next neighbour, so the reverse of toPrevious stands in and
            // the base length is the full curve length.
            if (nearestIndex == count)
            {
                toNext = toPrevious * -1d;
                baseLength = curveLength;
            }
            else if (nearestIndex == count - 1)
            {
                toNext = endPoint.ToVector3D() - nearestPoint;
            }
            else
            {
                toNext = samples[nearestIndex + 1].Point.ToVector3D() - nearestPoint;
            }
            if (nearestIndex == 0)
            {
                toPrevious = toNext * -1d;
            }
            // If the position lies back toward the previous neighbour (positive projection on
            // toPrevious) the length is reduced by that projection, otherwise increased by the
            // projection on toNext. Example: spacing 2 and nearest index 5 give base 10;
            // alongPrevious -0.3 and alongNext 0.7 give 10.7. With flat only X and Z take part.
            Geometry.Vector3D offset = position - nearestPoint;
            double alongPrevious, alongNext;
            if (flat)
            {
                alongPrevious = (toPrevious.X * offset.X + toPrevious.Z * offset.Z) / f.MathUtil.Sqrt(toPrevious.X * toPrevious.X + toPrevious.Z * toPrevious.Z);
                alongNext = (toNext.X * offset.X + toNext.Z * offset.Z) / f.MathUtil.Sqrt(toNext.X * toNext.X + toNext.Z * toNext.Z);
            }
            else
            {
                alongPrevious = Geometry.Vector3D.Dot(toPrevious, offset) / toPrevious.Magnitude();
                alongNext = Geometry.Vector3D.Dot(toNext, offset) / toNext.Magnitude();
            }
            double length;
            if (alongPrevious > 0d)
            {
                length = baseLength - alongPrevious;
            }
            else
            {
                length = baseLength + alongNext;
            }
            // Looped curves wrap the result by one lap into [0, curveLength).
            if (IsLooped)
            {
                if (length < 0d)
                {
                    length += curveLength;
                }
                if (length >= curveLength)
                {
                    length -= curveLength;
                }
            }
            return length;
        }

        /// <summary>
        /// Maps a time to a length by binary search over the sample parameters, then linear
        /// interpolation between the two samples around it.
        /// </summary>
        public double GetArcLength(double time)
        {
            if (samples.Length < 2)
            {
                return 0d;
            }
            int laps = 0;
            bool reversed = false;
            // Open curves clamp: times at or below 0 give 0, at or above 1 give the full length.
            // Looped curves split off whole laps: 2.3 becomes 2 laps plus 0.3.
            if (!IsLooped)
            {
                if (time <= 0d)
                {
                    return 0d;
                }
                if (time >= 1d)
                {
                    return curveLength;
                }
            }
            else
            {
                laps = (int)time;
                time -= laps;
                if (time < 0d)
                {
                    reversed = true;
                    time++;
                }
            }
            int low = 0;
            int high = samples.Length - 1;
            // Keeps high - low at least 1 while narrowing; it ends with low and high adjacent.
            while (high - low > 1)
            {
                int middle = (low + high) / 2;
                double parameter = samples[middle].Parameter;
                if (parameter < time)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            int index = low;
            if (samples[high].Parameter < time)
            {
                index = high;
            }
            double length;
            // Past the last sample the length is blended from that sample's length toward
            // curveLength as time goes to 1.
            if (index == samples.Length - 1)
            {
                double blend = (time - samples[index].Parameter) / (1d - samples[index].Parameter);
                length = (1d - blend) * index * sampleSpacing + blend * curveLength;
            }
            else
            {
                double fraction = (time - samples[index].Parameter) / (samples[index + 1].Parameter - samples[index].Parameter);
                // Example: spacing 2, parameters 0, 0.1, 0.2 at indices 0, 1, 2 and time 0.15 give
                // index 1, fraction 0.5 and length 1.5 * 2 = 3.
                length = ((1d - fraction) * index + fraction * (index + 1)) * sampleSpacing;
            }
            // The time was moved one lap forward above, so the length goes one lap back: -0.25
            // gives the length at 0.75 less curveLength.
            if (reversed)
            {
                length -= curveLength;
            }
            double result = laps * curveLength + length;
            // A result past curveLength is expected only with laps on a looped curve; the
            // assertion flags it otherwise.
            if (result > curveLength)
            {
                Utilities.AppGlobals.AssertWithMessage(IsLooped, "result > mCurveLength on open spline");
            }
            return result;
        }

        /// <summary>
        /// Like GetLengthFromPosition but searches only the samples between startLength and
        /// endLength; an end below the start means the window wraps past the end of a looped curve.
        /// Example: curveLength 100, spacing 2, 50 samples and window 96 to 4 give range 8, and
        /// candidates 48 to 52 map to samples 48, 49, endPoint, 1 and 2.
        /// </summary>
        public double GetLengthInRange(Geometry.Vector3D position, double startLength, double endLength, bool flat = false)
        {
            double range = endLength - startLength;
            if (range < 0d)
            {
                range += curveLength;
            }
            int count = samples.Length;
            int nearestIndex = -1;
            double nearestDistance = double.MaxValue;
            // The window bounds are turned into sample indices, sample i sitting at length
            // i * sampleSpacing.
            for (int offsetIndex = 0; offsetIndex <= (int)(range / sampleSpacing); offsetIndex++)
            {
                int candidate = (int)(startLength / sampleSpacing) + offsetIndex;
                int sampleIndex;
                double distance;
                if (candidate == count)
                {
                    sampleIndex = candidate;
                    distance = SquaredDistance(endPoint.ToVector3D(), position, flat);
                }
                else
                {
                    sampleIndex = candidate % count;
                    Geometry.Vector3D samplePoint = samples[sampleIndex].Point.ToVector3D();
                    distance = SquaredDistance(samplePoint, position, flat);
                }
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestIndex = sampleIndex;
                }
            }
            // Same neighbour projection as in GetLengthFromPosition, refining the nearest sample's
            // length by the position's offset along the adjacent segments.
            Geometry.Vector3D toPrevious, toNext;
            double baseLength = nearestIndex * sampleSpacing;
            Geometry.Vector3D nearestPoint = nearestIndex != count ? samples[nearestIndex].Point.ToVector3D() : endPoint.ToVector3D();
            if (nearestIndex == 0)
            {
                toPrevious = startPoint.ToVector3D();
            }
            else
            {
                toPrevious = samples[nearestIndex - 1].Point.ToVector3D() - nearestPoint;
            }
            if (nearestIndex == count)
            {
                toNext = toPrevious * -1d;
                baseLength = curveLength;
            }
            else if (nearestIndex == count - 1)
            {
                toNext = endPoint.ToVector3D() - nearestPoint;
            }
            else
            {
                toNext = samples[nearestIndex + 1].Point.ToVector3D() - nearestPoint;
            }
            if (nearestIndex == 0)
            {
                toPrevious = toNext * -1d;
            }
            Geometry.Vector3D offset = position - nearestPoint;
            double alongPrevious, alongNext;
            if (flat)
            {
                alongPrevious = (toPrevious.X * offset.X + toPrevious.Z * offset.Z) / f.MathUtil.Sqrt(toPrevious.X * toPrevious.X + toPrevious.Z * toPrevious.Z);
                alongNext = (toNext.X * offset.X + toNext.Z * offset.Z) / f.MathUtil.Sqrt(toNext.X * toNext.X + toNext.Z * toNext.Z);
            }
            else
            {
                alongPrevious = Geometry.Vector3D.Dot(toPrevious, offset) / toPrevious.Magnitude();
                alongNext = Geometry.Vector3D.Dot(toNext, offset) / toNext.Magnitude();
            }
            double length;
            if (alongPrevious > 0d)
            {
                length = baseLength - alongPrevious;
            }
            else
            {
                length = baseLength + alongNext;
            }
            if (IsLooped)
            {
                if (length < 0d)
                {
                    length += curveLength;
                }
                if (length >= curveLength)
                {
                    length -= curveLength;
                }
            }
            return length;
        }

        /// <summary>
        /// Inverts the sample layout: length / spacing gives the sample index and the fraction
        /// toward the next one. Example: spacing 2 and length 7 give index 3 and fraction 0.5,
        /// midway between samples 3 and 4. Negative lengths return the first sample; on an open
        /// curve lengths from curveLength on return endPoint, while a looped one has whole laps
        /// removed.
        /// </summary>
        public Geometry.Vector3D GetPositionAtLength(double length)
        {
            if (length < 0d)
            {
                return samples[0].Point.ToVector3D();
            }
            if (length >= curveLength)
            {
                if (!IsLooped)
                {
                    return endPoint.ToVector3D();
                }
                while (length > curveLength)
                {
                    length -= curveLength;
                }
            }
            double position = length / sampleSpacing;
            int index = (int)position;
            double fraction = position - index;
            // The last sample has no successor, so it blends toward endPoint.
            if (index == samples.Length - 1)
            {
                return (1d - fraction) * samples[index].Point.ToVector3D() + fraction * endPoint.ToVector3D();
            }
            return (1d - fraction) * samples[index].Point.ToVector3D() + fraction * samples[index + 1].Point.ToVector3D();
        }

        public Geometry.Vector3D GetPositionAtTime(double time)
        {
            return GetPositionAtLength(GetArcLength(time));
        }

        /// <summary>
        /// Estimates the direction at time from two chords, one from the sample before to the one
        /// after and one from the current sample to two ahead, blended by how far time lies between
        /// the current and next parameters, then normalized. Returns false with Zero when fewer
        /// than two samples exist.
        /// </summary>
        public bool TryGetTangent(out Geometry.Vector3D tangent, double time)
        {
            if (samples.Length < 2)
            {
                tangent = Geometry.Vector3D.Zero;
                return false;
            }
            if (IsLooped)
            {
                // A negative time is moved one lap forward, e.g. -0.25 to 0.75.
                time -= (int)time;
                if (time < 0d)
                {
                    time++;
                }
            }
            else
            {
                time = f.MathUtil.Clamp(time, 0d, 1d);
            }
            // The starting index assumes parameters spread evenly: with 11 samples and time 0.35
            // it is 3. Past the last sample next wraps to 0.
            int index = (int)((samples.Length - 1) * time);
            int next = index + 1;
            if (next > samples.Length - 1)
            {
                next -= samples.Length;
            }
            double blend = (time - samples[index].Parameter) / (samples[next].Parameter - samples[index].Parameter);
            int before = index - 1;
            int after = index + 1;
            int current = index;
            int afterNext = index + 2;
            // Looped curves wrap neighbour indices round the array; open ones clamp them to the
            // ends, so the differences at either end become one-sided.
            if (IsLooped)
            {
                if (before < 0)
                {
                    before += samples.Length;
                }
                if (after > samples.Length - 1)
                {
                    after -= samples.Length;
                }
                if (afterNext > samples.Length - 1)
                {
                    afterNext -= samples.Length;
                }
            }
            else
            {
                before = f.MathUtil.Max(before, 0);
                after = f.MathUtil.Min(after, samples.Length - 1);
                afterNext = f.MathUtil.Min(afterNext, samples.Length - 1);
            }
            Geometry.Vector3D startDirection = samples[after].Point.ToVector3D() - samples[before].Point.ToVector3D();
            Geometry.Vector3D endDirection = samples[afterNext].Point.ToVector3D() - samples[current].Point.ToVector3D();
            // Lerp clamps blend to [0, 1], and Normalize turns a near-zero direction into Zero.
            tangent = Geometry.Vector3D.Lerp(startDirection, endDirection, blend);
            tangent.Normalize();
            return true;
        }

        /// <summary>
        /// Converts a length back to a time through the sample at length / spacing, interpolating
        /// the stored parameters.
        /// </summary>
        public double GetTimeAtLength(double length)
        {
            if (samples.Length < 2)
            {
                return 0d;
            }
            bool negative = false;
            int laps = 0;
            // Open curves do not clamp: lengths below 0 come back unchanged and lengths past the
            // end as 1 plus the excess, so out-of-range lengths map to times outside [0, 1].
            if (!IsLooped)
            {
                if (length < 0d)
                {
                    return length;
                }
                if (length > curveLength)
                {
                    return 1d + length - curveLength;
                }
            }
            else
            {
                // Looped curves strip whole laps, and a negative length is mirrored into the lap.
                // Example: curveLength 100 and length -30 work on 70 and return -(1 - t), with t
                // the time at 70.
                if (length < 0d)
                {
                    negative = true;
                    length = -length;
                }
                while (length > curveLength)
                {
                    length -= curveLength;
                    laps++;
                }
                if (negative)
                {
                    length = curveLength - length;
                }
            }
            double position = length / sampleSpacing;
            int index = (int)position;
            if (index >= samples.Length)
            {
                return 1d;
            }
            double fraction = position - index;
            double time;
            // On the last sample the parameter is blended toward 1.0.
            if (index >= samples.Length - 1)
            {
                time = samples[index].Parameter * (1d - fraction) + fraction;
            }
            else
            {
                time = samples[index].Parameter * (1d - fraction) + samples[index + 1].Parameter * fraction;
            }
            if (negative)
            {
                time = -(laps + 1d - time);
            }
            return time;
        }

        /// <summary>
        /// Returns the time of the nearest point on the curve, keeping GetTimeAtLength's mapping of
        /// out-of-range lengths.
        /// </summary>
        public double GetTimeFromPosition(Geometry.Vector3D position, bool flat = false)
        {
            double length = GetLengthFromPosition(position, flat);
            if (length < 0d)
            {
                return length;
            }
            if (length > curveLength)
            {
                return 1d + length - curveLength;
            }
            return GetTimeAtLength(length);
        }

        /// <summary>
        /// Reads only the position from the controller interpolator's pose, dropping the frame; it
        /// needs a curve built from a controller.
        /// </summary>
        private Geometry.Vector3D EvaluateSpline(double time)
        {
            Geometry.Vector3D position = Geometry.Vector3D.Zero;
            Geometry.Frame3D frame = default(Geometry.Frame3D);
            controller.SplineInterp.GetPose(time, ref position, ref frame);
            return position;
        }

        /// <summary>
        /// With flat the Y difference is ignored, giving the horizontal squared distance.
        /// </summary>
        private double SquaredDistance(Geometry.Vector3D from, Geometry.Vector3D to, bool flat)
        {
            Geometry.Vector3D delta = to - from;
            double distance = !flat ? delta.SqrMagnitude() : delta.X * delta.X + delta.Z * delta.Z;
            return distance;
        }

        /// <summary>
        /// Walks the spline from time 0, placing each new sample where the straight distance from
        /// the previous one reaches spacing, so samples are spacing apart in chord length rather
        /// than true arc length.
        /// </summary>
        private void Initialize(DSplineController splineController, double spacing)
        {
            controller = splineController;
            DSplineInterpolator interpolator = controller.SplineInterp;
            sampleSpacing = spacing;
            startPoint = new PackedPoint(interpolator.GetPosition(0d));
            // The coarse step is a quarter of one over the interpolator's node count, so the scan
            // cannot jump over many spacings at once.
            double timeStep = 0.25 / interpolator.GetNodeCount();
            double time = 0d;
            double spacingSquared = spacing * spacing;
            Geometry.Vector3D previous = interpolator.GetPosition(0);
            CurveSample first;
            first.Point = new PackedPoint(previous);
            first.Parameter = 0d;
            List<CurveSample> list = new List<CurveSample>();
            list.Add(first);
            while (time < 1d)
            {
                double lower = 0d;
                double upper = timeStep;
                // Coarse search: widens the window by timeStep until a probe lies at least spacing
                // away or the window reaches time 1.
                while (time + upper < 1d)
                {
                    Geometry.Vector3D delta = EvaluateSpline(time + upper) - previous;
                    if (delta.SqrMagnitude() < spacingSquared)
                    {
                        upper += timeStep;
                    }
                    else
                    {
                        break;
                    }
                }
                // Near the end the window is cut at time 1; if even the end point is within
                // spacing no further sample fits, and sampling stops with the remainder left to
                // curveLength.
                if (time + upper > 1d)
                {
                    upper = 1d - time;
                    Geometry.Vector3D toEnd = EvaluateSpline(1d) - previous;
                    if (toEnd.SqrMagnitude() < spacingSquared)
                    {
                        break;
                    }
                }
                double middle;
                // Bisection keeps lower within spacing and upper beyond it until the window is
                // under 1e-05 in time; the midpoint becomes the step.
                while (true)
                {
                    middle = (lower + upper) / 2d;
                    if (upper - lower < 1e-05)
                    {
                        break;
                    }
                    double probeTime = time + middle;
                    if (probeTime > 1d)
                    {
                        Utilities.AppGlobals.AssertFail("temptime > 1");
                    }
                    Geometry.Vector3D probe = EvaluateSpline(probeTime) - previous;
                    double distance = probe.SqrMagnitude();
                    if (distance > spacingSquared)
                    {
                        upper = middle;
                    }
                    else
                    {
                        lower = middle;
                    }
                }
                time += middle;
                // The new sample's position becomes the reference for the next distance checks.
                previous = EvaluateSpline(time);
                CurveSample sample;
                sample.Point = new PackedPoint(previous);
                sample.Parameter = time;
                list.Add(sample);
            }
            endPoint = new PackedPoint(EvaluateSpline(1d));
            samples = list.ToArray();
            // Whole spacings up to the last sample plus the straight distance from it to the end
            // point.
            curveLength = (samples.Length - 1) * spacing + (endPoint.ToVector3D() - previous).Magnitude();
        }
    }
}
