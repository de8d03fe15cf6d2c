using System.Collections.Generic;

namespace Rain
{
  /// <summary>
  /// Zoom steps from 0.5 to 3.0; ReachMax and ReachMin flag the ends so the zoom controls can be
  /// disabled.
  /// </summary>
  public static class DoubleScale
  {
    private static List<double> scales = new List<double>
    {
      0.5,
      1.0,
      1.5,
      2.0,
      3.0
    };

    public static bool ReachMax = false;

    public static bool ReachMin = false;

    /// <summary>
    /// A value not in the list gives index -1 and clears both flags.
    /// </summary>
    public static void Compare(double s)
    {
      int num = scales.IndexOf(s);
      if (num == 0)
      {
        ReachMax = false;
        ReachMin = true;
      }
      else if (num == scales.Count - 1)
      {
        ReachMax = true;
        ReachMin = false;
      }
      else
      {
        ReachMax = false;
        ReachMin = false;
      }
    }

    public static double GetNext(double s)
    {
      double num = s;
      int num2 = scales.IndexOf(s);
      // At 3.0 or at an unknown value, s is returned unchanged.
      if (num2 >= 0 && num2 < scales.Count - 1)
      {
        num = scales[num2 + 1];
      }

      // Max is flagged when the step lands on the last entry, as with 2.0 to 3.0, or stays there.
      if (num2 + 1 >= scales.Count - 1)
      {
        ReachMax = true;
        ReachMin = false;
      }
      else
      {
        ReachMax = false;
        ReachMin = false;
      }

      return num;
    }

    public static double GetPrevious(double s)
    {
      double num = s;
      int num2 = scales.IndexOf(s);
      // At 0.5 or at an unknown value, s is returned unchanged.
      if (num2 > 0 && num2 < scales.Count)
      {
        num = scales[num2 - 1];
      }

      // Min is flagged when the step lands on the first entry, or stays there.
      if (num2 >= 0 && num2 - 1 <= 0)
      {
        ReachMin = true;
        ReachMax = false;
      }
      else
      {
        ReachMin = false;
        ReachMax = false;
      }

      return num;
    }
  }
}
