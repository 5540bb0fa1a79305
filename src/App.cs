/*
 * Starts the WPF application. It first sets the user agent that the map tile client sends, then
 * checks the build's expiry and warning dates, forces the settings singleton into existence, and
 * shows the main controller window bound to a new view model. On exit the settings are saved.
 */
using GMap.NET.MapProviders;
using Zenvator.BalloonLogger.BSA.BusinessLogic;
using Zenvator.BalloonLogger.BSA.View;
using System;
using System.Globalization;
using System.Windows;

namespace Zenvator.BalloonLogger.BSA
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ConfigureOpenStreetMapTileClient();

            // A date equal to DateTime.MinValue means no date is set, so that check is skipped.
            // The expiry check is tested first, so only one of the two messages can appear.
            if (VersionManager.ExpiryDate != DateTime.MinValue && DateTime.Now > VersionManager.ExpiryDate)
            {
                MessageBox.Show("This version of BSA has expired.\n\nBecause this is still an early version, I decided to let it expire by " + VersionManager.ExpiryDate.ToLongDateString() + ".\n\n" +
                    "Please go to " + VersionManager.UpgradeUrl + " to download a new version.", "Version Expired", MessageBoxButton.OK, MessageBoxImage.Stop);
                Current.Shutdown(-1);
            }
            else if (VersionManager.WarnDate != DateTime.MinValue && DateTime.Now > VersionManager.WarnDate)
            {
                MessageBox.Show("This version of BSA will expire by " + VersionManager.ExpiryDate.ToLongDateString() + ".\n\n" +
                    "Please go to " + VersionManager.UpgradeUrl + " to download a new version.", "Version exiry", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Forces the settings singleton to be created before the view model and the window are
            // built.
            _ = SettingsManager.Instance;

            var viewModel = new ViewModel.ControllerViewModel();
            var mainWindow = new ControllerView
            {
                DataContext = viewModel
            };
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SettingsManager.Instance.SaveConfig();
        }

        private static void ConfigureOpenStreetMapTileClient()
        {
            var version = VersionManager.GetVersion();
            string contactUrl = VersionManager.UpgradeUrl;

            if (string.IsNullOrWhiteSpace(contactUrl))
            {
                // Falls back to a fixed address when none is configured, so the user agent always
                // carries a contact link.
                contactUrl = "https://www.flightsafety-tools.example/software/bsa";
            }

            // Only the major and minor parts of the version are used. For version 1.4.2 the result
            // is "BalloonSafetyAnalyzer/1.4 (+contact)", where contact is the chosen address.
            GMapProvider.UserAgent = string.Format(CultureInfo.InvariantCulture, "BalloonSafetyAnalyzer/{0}.{1} (+{2})", version.Major, version.Minor, contactUrl);
        }
    }
}
