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
      int index = scales.IndexOf(s);
      if (index == 0)
      {
        ReachMax = false;
        ReachMin = true;
      }
      else if (index == scales.Count - 1)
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
      double next = s;
      int index = scales.IndexOf(s);
      // At 3.0 or at an unknown value, s is returned unchanged.
      if (index >= 0 && index < scales.Count - 1)
      {
        next = scales[index + 1];
      }

      // Max is flagged when the step lands on the last entry, as with 2.0 to 3.0, or stays there.
      if (index + 1 >= scales.Count - 1)
      {
        ReachMax = true;
        ReachMin = false;
      }
      else
      {
        ReachMax = false;
        ReachMin = false;
      }

      return next;
    }

    public static double GetPrevious(double s)
    {
      double previous = s;
      int index = scales.IndexOf(s);
      // At 0.5 or at an unknown value, s is returned unchanged.
      if (index > 0 && index < scales.Count)
      {
        previous = scales[index - 1];
      }

      // Min is flagged when the step lands on the first entry, or stays there.
      if (index >= 0 && index - 1 <= 0)
      {
        ReachMin = true;
        ReachMax = false;
      }
      else
      {
        ReachMin = false;
        ReachMax = false;
      }

      return previous;
    }
  }
}
