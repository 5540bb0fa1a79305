using System;
using System.Collections.Generic;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  /// <summary>
  /// Holds penalty entries; the order of the list does not matter for comparison.
  /// </summary>
  public class PenaltyDefinition : List<PenaltyPoints>, IComparable<PenaltyDefinition>
  {
    /// <summary>
    /// Returns 0 only for equal counts where every entry has its own match in other; any other case
    /// gives -1, so this is an equality test, not an ordering.
    /// </summary>
    public int CompareTo(PenaltyDefinition other)
    {
      if (other == null) return -1;
      if (this.Count != other.Count) return -1;
      List<PenaltyPoints> unmatched = new List<PenaltyPoints>(other);
      foreach (PenaltyPoints pen1 in this)
      {
        bool found = false;
        foreach (PenaltyPoints pen2 in unmatched)
        {
          if (pen1.CompareTo(pen2) == 0)
          {
            unmatched.Remove(pen2);
            found = true;
            break;
          }
        }
        if (!found) return -1;
      }
      return 0;
    }
  }
}
