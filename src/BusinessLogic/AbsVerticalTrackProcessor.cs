using System;
using System.Collections.Generic;
using System.Linq;
using Zenvator.BalloonLogger.LoggerFileLib;
using Zenvator.BalloonLogger.LoggerFileLib.Ozi;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  /// <summary>
  /// Scans one track for points whose vertical speed alone breaks a limit; position plays no part,
  /// so each limit is checked with distances set to double.MaxValue.
  /// </summary>
  class AbsVerticalTrackProcessor : ITrackProcessor
  {
    Track track;
    int countPoints;
    BSASettings settings;
    LimitDefinition limits;

    public AbsVerticalTrackProcessor(Track track, BSASettings settings, LimitDefinition limits)
    {
      this.track = track;
      this.settings = settings;
      this.limits=limits;
    }
    /// <summary>
    /// returns list of absolute vertical speed events
    /// </summary>
    /// <returns></returns>
    public List<IEvent> Run()
    {
      int i = 0;
      int[] keys = track.Points.Keys.ToArray();

      List<IEvent> events = new List<IEvent>();
      AbsVerticalEvent ev = null; // current event going on, null if no event is happening

      countPoints = 0;
      for (i = 0; i < keys.Length; i++)//for each point in track 
      {
        PositionVario point = track.Points[keys[i]] as PositionVario;
        DateTime t = point.LocalTime;
        double vertSpeed = 0;
        // vertSpeed is only set when the point is valid; an invalid point returns null and ends
        // any running event.
        LimitViolationCollection lc = ProcessPoints(point, ref vertSpeed);
        if (lc != null && lc.Count > 0)
        {
          if (ev == null)//start of event
          {
            ev = new AbsVerticalEvent(track, keys[i], t, vertSpeed, settings.QNH, lc);//create new event an dadd to list
            events.Add(ev);
          }
          else//event in progress, update
          {
            ev.Update(keys[i], t, vertSpeed, lc);
          }
        }
        else
        {
          // A single point without violation splits a run into two separate events.
          ev = null; //end of event
        }
      }

      //remove event if duration is too short
      for (int iEv = events.Count - 1; iEv >= 0; iEv--)
      {
        if (!events[iEv].ValidateLimitDuration())
        {
          events.RemoveAt(iEv);
        }
      }
      return events;
    }

    /// <summary>
    /// Counts every point, valid or not, so CountPoints equals the number of points scanned.
    /// </summary>
    private LimitViolationCollection ProcessPoints(PositionVario point, ref double vertSpeed)
    {
      countPoints++;

      if (!point.Valid) return null;

      vertSpeed = point.VarioMeterSecond;

      LimitViolationCollection lc = new LimitViolationCollection();
      foreach (Limit l in limits)
      {
        if (l.Check(double.MaxValue, double.MaxValue, vertSpeed))
        {
          lc.Add(l, new LimitViolation(l, point.VarioMeterSecond, 0));
        }
      }
      return lc;
    }

    public int CountPoints { get { return countPoints; } }
  }
}
