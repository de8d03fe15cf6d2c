/*
 * Rotates an angle by 90 degrees, wrapping at 360: 270 gives 0.
 */
namespace Rain
{
  public static class DoubleAngle
  {
    public static double GetNext(double a)
    {
      return (a + 90.0) % 360.0;
    }
  }
}
