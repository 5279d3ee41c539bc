/*
 * Converts angles among radians, degrees and grads by multiplying or dividing by 180/π, 200/π and
 * 0.9 degrees per grad. Example: π/2 radians times 57.2958 gives 90 degrees, and 90 divided by 0.9
 * gives 100 grads.
 */
namespace BRANELOR.Cyrarex.Util
{
    using System.Windows.Media.Animation;

    public static class AngleConversion
    {
        public static double RadiansToDegrees(double Radians)
        {
            return Radians * 57.29577951308232;
        }

        public static double RadiansToGrads(double Radians)
        {
            return Radians * 63.66197723675813;
        }

        public static double DegreesToRadians(double Degrees)
        {
            return Degrees / 57.29577951308232;
        }

        public static double DegreesToGrads(double Degrees)
        {
            return Degrees / 0.9;
        }

        public static double GradsToRadians(double Grads)
        {
            return Grads / 63.66197723675813;
        }

        public static double GradsToDegrees(double Grads)
        {
            return Grads * 0.9;
        }
    }
}
