/*
 * Wraps a sequence of GeoPoint values as a fixed, read-only indexed list. The constructor turns
 * null into an empty path, keeps an existing GeoPoint array as it is and copies any other sequence
 * into a new array.
 */
using System.Collections.Generic;
using System.Windows;
using GMap.NET.Projections;
using GMap.NET.WindowsPresentation;
using Zenvator.BalloonLogger.BSA.BusinessLogic;
using Zenvator.BalloonLogger.BSA.Helper;

namespace Zenvator.BalloonLogger.BSA.Helper {
    public sealed class GeoPath : IReadOnlyList<GeoPoint> {
        private readonly GeoPoint[] points;

        public static readonly GeoPath Empty = new GeoPath(new GeoPoint[0]);

        public GeoPath(IEnumerable<GeoPoint> points) {
            if (points == null) {
                this.points = new GeoPoint[0];
                return;
            }

            // An array argument is stored without copying, so later writes the caller makes to
            // that array show through Count, the indexer and enumeration.
            GeoPoint[] array = points as GeoPoint[];
            if (array != null) {
                this.points = array;
                return;
            }

            this.points = new List<GeoPoint>(points).ToArray();
        }

        public int Count => points.Length;

        public GeoPoint this[int index] => points[index];

        public IEnumerator<GeoPoint> GetEnumerator() {
            return ((IEnumerable<GeoPoint>) points).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
