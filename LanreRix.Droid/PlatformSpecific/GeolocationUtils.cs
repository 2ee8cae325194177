/*
 * Computes the great-circle distance between two latitude/longitude points given in degrees, using
 * the spherical law of cosines. The angle is found in degrees, turned into statute miles, and then
 * scaled to kilometers or nautical miles when asked.
 */
using System;

namespace LanreRix.Droid.PlatformSpecific
{
    public static class GeolocationUtils
    {
        public static double GetDistance(double lat1, double lon1, double lat2, double lon2, DistanceUnit unit = DistanceUnit.Miles)
        {
            double theta = lon1 - lon2;
            double dist = Math.Sin(DegreesToRadians(lat1)) * Math.Sin(DegreesToRadians(lat2)) + Math.Cos(DegreesToRadians(lat1)) * Math.Cos(DegreesToRadians(lat2)) * Math.Cos(DegreesToRadians(theta));
            // Clamped to [-1, 1] because rounding can push the cosine just past 1 for identical or
            // nearby points, and Acos would then return NaN.
            dist = Math.Min(1.0, Math.Max(-1.0, dist));
            dist = Math.Acos(dist);
            dist = RadiansToDegrees(dist);
            // Each degree of arc is 60 nautical miles, and 1.1515 turns those into statute miles.
            // Example: two points on the equator one degree apart give 1° × 60 × 1.1515 = 69.09
            // miles, or about 111.19 km.
            dist = dist * 60 * 1.1515;

            switch (unit)
            {
                case DistanceUnit.Kilometers:
                    dist = dist * 1.609344;
                    break;
                case DistanceUnit.NauticalMiles:
                    dist = dist * 0.8684;
                    break;
            }

            return dist;
        }

        static double DegreesToRadians(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        static double RadiansToDegrees(double rad)
        {
            return (rad / Math.PI * 180.0);
        }

        public enum DistanceUnit
        {
            Miles, Kilometers, NauticalMiles
        }
    }
}
