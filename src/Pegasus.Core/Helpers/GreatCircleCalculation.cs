/*
 * Spherical-earth navigation helpers that take and return degrees. They compute the haversine
 * distance in nautical miles, the initial bearing from one point to another, and the smaller angle
 * between two headings. Inputs are converted to radians internally.
 */
namespace Seltera.Pegasus.Helpers;

public static class GreatCircleCalculation
{
    public static double GetDistance(double lat1, double lon1, double lat2, double lon2)
    {
        const double radiusInKilometers = 6371.0087714150595;
        var deltaLat = DegreesToRadians(lat2 - lat1);
        var deltaLon = DegreesToRadians(lon2 - lon1);

        lat1 = DegreesToRadians(lat1);
        lat2 = DegreesToRadians(lat2);
            
        // Haversine term. Example: points 1° of latitude apart on one meridian give deltaLat
        // 0.017453 and a = sin²(0.0087266) ≈ 7.615e-5. Asin(Sqrt(a)) ≈ 0.0087266, which gives
        // about 111.195 km, or about 60.04 nautical miles.
        var a =
            Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2) +
            Math.Sin(deltaLon / 2) * Math.Sin(deltaLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);
        var distance = radiusInKilometers * 2 * Math.Asin(Math.Sqrt(a));
        
        // Distance is currently in km. Convert to nautical miles by dividing by 1.852
        return distance * 0.539956803;
    }
    
    public static double SmallestHeadingDifference(double heading1, double heading2)
    {
        // C# % keeps the sign of its left operand, so adding 360 before the second % maps
        // negatives into [0, 360): -90 becomes 270.
        heading1 = (heading1 % 360 + 360) % 360;
        heading2 = (heading2 % 360 + 360) % 360;
        
        var difference = Math.Abs(heading1 - heading2);
        
        // Result is always between 0 and 180: 350 and 10 differ by 340, so this returns 20.
        return difference > 180? 360 - difference: difference;
    }

    public static double CalculateInitialBearing(double lat1, double lon1, double lat2, double lon2)
    {
        var phi1 = DegreesToRadians(lat1);
        var phi2 = DegreesToRadians(lat2);
        var deltaLambda = DegreesToRadians(lon2 - lon1);

        var y = Math.Sin(deltaLambda) * Math.Cos(phi2);
        var x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(deltaLambda);

        var heading = RadiansToDegrees(Math.Atan2(y, x));
        
        // Atan2 gives -180 to 180 degrees; shifting by 360 and taking % 360 turns -90 (due west)
        // into 270.
        return (heading + 360) % 360;
    }
    
    private static double DegreesToRadians(double degrees)
    {
        return degrees * Math.PI / 180;
    }
       
    private static double RadiansToDegrees(double radians)
    {
        return radians * 180 / Math.PI;
    }
}
