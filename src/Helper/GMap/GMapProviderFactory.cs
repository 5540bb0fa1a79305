using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.Projections;
using Zenvator.BalloonLogger.BSA.BusinessLogic;

namespace Zenvator.BalloonLogger.BSA.Helper.GMap
{
    /// <summary>
    /// The map providers of the report map: OpenStreetMap as base and custom tiles as overlay.
    /// </summary>
    internal static class GMapProviderFactory
    {
        public static GMapProvider OpenStreetMap
        {
            get { return GMapProviders.OpenStreetMap; }
        }

        /// <summary>
        /// A provider for an OSM-style tile URL with {x}, {y} and {z} placeholders.
        /// </summary>
        public static GMapProvider GetCustomProvider(string url)
        {
            return new CustomTileProvider(url);
        }

        public static bool IsCustomConfigured(BSASettings settings)
        {
            return settings.HasCustomMap;
        }

        private sealed class CustomTileProvider : GMapProvider
        {
            private readonly string url;
            private readonly Guid id;

            public CustomTileProvider(string url)
            {
                this.url = url;
                // The same URL gives the same id, so its cached tiles are found again.
                this.id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(url)));
            }

            public override Guid Id => this.id;

            public override string Name => "Custom tiles";

            public override PureProjection Projection => MercatorProjection.Instance;

            public override GMapProvider[] Overlays => new GMapProvider[] { this };

            public override PureImage GetTileImage(GPoint pos, int zoom)
            {
                return GetTileImageUsingHttp(this.url
                    .Replace("{x}", pos.X.ToString(CultureInfo.InvariantCulture))
                    .Replace("{y}", pos.Y.ToString(CultureInfo.InvariantCulture))
                    .Replace("{z}", zoom.ToString(CultureInfo.InvariantCulture)));
            }
        }
    }
}
