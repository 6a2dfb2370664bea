/*
 * Converts an attachment point between one end of a straight member and the member's midpoint.
 * Positions are held as elevation, horizontal distance and azimuth. Each conversion turns the
 * polar position into X and Y and moves it by half the member's plan length along the horizontal
 * orientation. It moves elevation by half the length times the sine of the vertical orientation,
 * then turns X and Y back into azimuth and distance. The two public methods apply the same offsets
 * with opposite signs, so each undoes the other apart from rounding, and both carry the
 * orientations through unchanged.
 */
using System;

namespace LANNENIA.Rendering.Common
{
    public static class AppurtenanceAttachmentCoordinateConverter
    {
        public class OrientedPoint
        {
            public double Elevation { get; set; }
            public double Distance { get; set; }
            public double Azimuth { get; set; }
            public double HorizontalOrientation { get; set; }
            public double VerticalOrientation { get; set; }
        }

        private const double DEG_TO_RAD = Math.PI / 180.0;
        private const double RAD_TO_DEG = 180.0 / Math.PI;

        public static OrientedPoint EndPointToCenter(OrientedPoint endPoint, double memberLength)
        {
            // Half the member projected onto the horizontal plane: the full half length at 0°
            // vertical orientation, zero at 90°. Since sin(π − a) equals sin a, X becomes
            // D·sin(Az) + h·sin(HO) and Y becomes D·cos(Az) + h·cos(HO).
            double halfLength = memberLength * Math.Cos(endPoint.VerticalOrientation * DEG_TO_RAD) / 2;

            // Calculate X,Y offset using trig
            double xOffset = endPoint.Distance * Math.Sin((Math.PI - (endPoint.Azimuth * DEG_TO_RAD)))
                           + halfLength * Math.Sin((Math.PI - endPoint.HorizontalOrientation * DEG_TO_RAD));

            double yOffset = endPoint.Distance * Math.Cos(endPoint.Azimuth * DEG_TO_RAD)
                           + halfLength * Math.Cos(endPoint.HorizontalOrientation * DEG_TO_RAD);

            double zOffset = endPoint.Elevation + (memberLength / 2.0) * Math.Sin(endPoint.VerticalOrientation * DEG_TO_RAD);

            var centerPoint = new OrientedPoint
            {
                Elevation = zOffset,
                VerticalOrientation = endPoint.VerticalOrientation,
                HorizontalOrientation = endPoint.HorizontalOrientation
            };

            // Example: distance 10, azimuth 90, horizontal orientation 0, length 4, vertical
            // orientation 0 give X = 10 and Y = 2, so the center lies at distance about 10.198 and
            // azimuth about 78.69°.
            XYToAzimuthDistance(xOffset, yOffset, out double az, out double dist);
            centerPoint.Azimuth = az;
            centerPoint.Distance = dist;

            return centerPoint;
        }

        // Helper: Convert X,Y to Azimuth and Distance
        private static void XYToAzimuthDistance(double x, double y, out double azimuth, out double distance)
        {
            distance = Math.Sqrt(x * x + y * y);

            // Handle the zero distance case
            if (distance < 0.0001)
            {
                // Below 0.0001 the angle carries no meaning, so a point on the axis gets azimuth
                // 0.
                azimuth = 0;
                return;
            }

            // With X first, Atan2 measures the angle from +Y toward +X, which matches the callers
            // building X from sine and Y from cosine. Negative results are shifted so azimuth lies
            // in [0, 360).
            double angleRad = Math.Atan2(x, y);
            azimuth = angleRad * RAD_TO_DEG;

            // Ensure azimuth is in 0-360 range
            if (azimuth < 0)
                azimuth += 360;
        }

        public static OrientedPoint CenterToEndPoint(OrientedPoint centerPoint, double memberLength)
        {
            double halfLength = memberLength * Math.Cos(centerPoint.VerticalOrientation * DEG_TO_RAD) / 2;

            // Calculate X,Y offset using trig
            double x = centerPoint.Distance * Math.Sin((Math.PI - (centerPoint.Azimuth * DEG_TO_RAD)));
            double y = centerPoint.Distance * Math.Cos(centerPoint.Azimuth * DEG_TO_RAD);

            // Adjust for horizontal orientation
            double xOffset = x - halfLength * Math.Sin(Math.PI - centerPoint.HorizontalOrientation * DEG_TO_RAD);
            double yOffset = y - halfLength * Math.Cos(centerPoint.HorizontalOrientation * DEG_TO_RAD);

            // The end lies half the full length below the center along the vertical orientation,
            // the reverse of the step in EndPointToCenter.
            double zOffset = centerPoint.Elevation - (memberLength / 2.0) * Math.Sin(centerPoint.VerticalOrientation * DEG_TO_RAD);

            var endPoint = new OrientedPoint
            {
                Elevation = zOffset,
                VerticalOrientation = centerPoint.VerticalOrientation,
                HorizontalOrientation = centerPoint.HorizontalOrientation
            };

            // Convert back to polar coordinates
            XYToAzimuthDistance(xOffset, yOffset, out double az, out double dist);
            endPoint.Azimuth = az;
            endPoint.Distance = dist;

            return endPoint;
        }
    }
}
