/*
 * Geometric tests that decide whether a stroke point can be dropped when thinning ink strokes,
 * plus the distance and angle helpers they use. The two neighbour-based IgnorePoint_ predicates
 * look at one point with its previous and next points and return true to drop it.
 * IgnorePoint_Douglas instead edits a whole point list in place, recursing between two endpoints
 * and moving removed points into a caller-supplied list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using Rain;

namespace RainClassroom
{
    public static class CompressUtils
    {
        /// <summary>
        /// Returns true when the current point can be dropped. Example: pre (0,0) with preD 10 and
        /// cur (3,0) with curD 2 give 3*2=6 &lt; 10-2=8, so the point is dropped because its D
        /// falls faster than it moves.
        /// </summary>
        public static bool IgnorePoint_RadiansAndDistance(double thresholdPer, 
            double preX, double preY, double preD,
            double curX, double curY, double curD,
            double nextX, double nextY, double nextD)
        {
            if (DistanceBetweenPoints(preX, preY, curX, curY) * 2 < preD - curD)
            {
                return true;
            }
            if (DistanceBetweenPoints(nextX, nextY, curX, curY) * 2 < nextD - curD)
            {
                return true;
            }

            try
            {
                var preDx = Math.Abs(curX - preX);
                var nextDx = Math.Abs(nextX - curX);
                // Horizontal steps no larger than curD*thresholdPer count as small. If both are
                // small the point is dropped, if exactly one is small it is kept, and only when
                // both are large are the slopes compared.
                if (preDx <= curD * thresholdPer)
                {
                    if (nextDx <= curD * thresholdPer)
                        return true;
                    else
                        return false;
                }
                else
                {
                    if (nextDx <= curD * thresholdPer)
                        return false;
                }
                double alpha = AngleBetweenPoints(preX, preY, curX, curY);
                double beta = AngleBetweenPoints(curX, curY, nextX, nextY);
                // This is exact double equality, so the point is dropped only when both segments
                // give the same atan value.
                if (alpha == beta)
                    return true;
                else
                    return false;
            }
            catch
            {
                // Any exception keeps the point.
                return false;
            }
        }
        public static double DistanceBetweenPoints(double x1, double y1, double x2, double y2)
        {
            var DrawxDis = x2 - x1;
            var DrawyDis = y2 - y1;
            return Math.Sqrt(DrawxDis * DrawxDis + DrawyDis * DrawyDis);
        }
        public static double AngleBetweenPoints(double x1, double y1, double x2, double y2)
        {
            var DrawyDis = y2 - y1;
            var DrawxDis = x1 - x2;
            // A vertical segment (equal x) returns 0, so it compares equal to a horizontal one.
            if (DrawxDis != 0)
                return Math.Atan(DrawyDis / DrawxDis);
            else
                return 0;
        }
        public static bool IgnorePoint_LimitVerticalDistance(double thresholdPer,
            double preX, double preY, double preD,
            double curX, double curY, double curD,
            double nextX, double nextY, double nextD)
        {
            try
            {
                // Example: cur is 1 unit off the pre–next line, curD is 2, nextD is 4 and
                // thresholdPer is 0.5. Then 1*2=2 < 4-2+2=4, so the point is dropped.
                return DistancePointToLine(preX, preY, curX, curY, nextX, nextY) * 2 < nextD - curD + nextD * thresholdPer;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Distance from (x2, y2) to the line through (x1, y1) and (x3, y3).
        /// </summary>
        public static double DistancePointToLine(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            var DrawxDis = x3 - x1;
            var DrawyDis = y3 - y1;
            var spDis = Math.Sqrt(DrawxDis * DrawxDis + DrawyDis * DrawyDis);
            // This divides the cross-product magnitude by the base length. If both ends coincide
            // the result is NaN or infinity, so the caller's comparison is false and the point is
            // kept.
            return Math.Abs(DrawxDis * (y2 - y1) - DrawyDis * (x2 - x1)) / spDis;
        }
        /// <summary>
        /// Douglas–Peucker simplification of the span between from and to. sp is shortened in
        /// place, and removed points are appended to spIgnored, which is created if it is null.
        /// </summary>
        public static void IgnorePoint_Douglas(List<StrokePoint> sp, double threshold, StrokePoint from, StrokePoint to, ref List<StrokePoint> spIgnored)
        {
            if (sp.Count < 3)
            {
                return;
            }
            // Indexes are looked up on every call because earlier recursion may have removed
            // points and shifted them.
            var fromIndex = sp.IndexOf(from);
            var toIndex = sp.IndexOf(to);
            if (toIndex <= fromIndex + 1)
            {
                return;
            }
            if (spIgnored == null)
            {
                spIgnored = new List<StrokePoint>();
            }

            var len = Math.Sqrt(Math.Pow(from.y - to.y, 2) + Math.Pow(from.x - to.x, 2));
            // Endpoints within one unit of each other leave the span untouched.
            if (len > 1)
            {
                // A and B are divided by len, so the loop's divisor is 1 and each value is the
                // plain perpendicular distance.
                var A = (from.y - to.y) / len;
                var B = (to.x - from.x) / len;
                var C = (from.x * to.y - to.x * from.y) / len;

                var maxDistance = 0.0;
                StrokePoint farthest = null;
                for (var i = fromIndex + 1; i < toIndex; i++)
                {
                    var distance = Math.Abs(A * sp[i].x + B * sp[i].y + C) / Math.Sqrt(Math.Pow(A, 2) + Math.Pow(B, 2));
                    if (distance > maxDistance)
                    {
                        maxDistance = distance;
                        farthest = sp[i];
                    }
                }

                if (maxDistance <= threshold)
                {
                    // Removing from the high end keeps the lower indexes valid, so spIgnored
                    // receives each span in reverse order.
                    for (var i = toIndex - 1; i > fromIndex; i--)
                    {
                        spIgnored.Add(sp[i]);
                        sp.RemoveAt(i);
                    }
                    return;
                }

                if (farthest != null)
                {
                    // The span is split at the farthest point. The left half runs first, and the
                    // right half re-reads its indexes after those removals.
                    IgnorePoint_Douglas(sp, threshold, from, farthest, ref spIgnored);
                    IgnorePoint_Douglas(sp, threshold, farthest, to, ref spIgnored);
                }
            }
        }
    }
}
