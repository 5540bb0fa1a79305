/*
 * Runs an analysis that produces a list of events and reports how many points it examined.
 */
using System.Collections.Generic;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
    interface ITrackProcessor
    {
        List<IEvent> Run();

        int CountPoints { get;}
    }
}
