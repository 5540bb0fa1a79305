/*
 * Reads the program's own version, holds an expiry date with a warning window, and checks a
 * configured URL in the background for a newer version. CheckUpgradeBackground starts a
 * BackgroundWorker whose DoWork waits the configured delay and then calls CheckUpgrade.
 * CheckUpgrade posts the version fields and a shortened processor-id hash, then parses a version
 * that follows "[NEW]" in the reply. The completed handler then raises UpdateCheckCompleted with
 * that result.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.ComponentModel;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Zenvator.BalloonLogger.BSA.BusinessLogic
{
  class VersionManager
  {
    public struct VersionInfo
    {
      public int Major;
      public int Minor;
      /// <summary>
      /// Build tag suffix
      /// </summary>
      public string Tag;

      public override string ToString()
      {
        // The output has the same three dot-separated parts that TryParse accepts, so a parsed
        // value round-trips.
        return string.Format("{0}.{1}.{2}", Major, Minor, Tag);
      }
      public static bool TryParse(string text, out VersionInfo result)
      {
        result = new VersionInfo();
        if (string.IsNullOrWhiteSpace(text))
        {
          return false;
        }
        string[] values = text.Trim().Split('.');
        if (values.Length != 3)
        {
          return false;
        }
        int major;
        if (!int.TryParse(values[0], out major))
        {
          return false;
        }
        int minor;
        if (!int.TryParse(values[1], out minor))
        {
          return false;
        }
        if (string.IsNullOrEmpty(values[2]))
        {
          return false;
        }
        result.Major = major;
        result.Minor = minor;
        result.Tag = values[2];
        return true;
      }

      public static bool TryParseUpgradeResponse(string response, out VersionInfo result)
      {
        result = new VersionInfo();
        if (string.IsNullOrEmpty(response))
        {
          return false;
        }
        const string tagNew = "[NEW]";
        int startIndex = response.IndexOf(tagNew, StringComparison.Ordinal);
        if (startIndex < 0)
        {
          return false;
        }
        int versionStart = startIndex + tagNew.Length;
        // Skips whitespace after the marker; the version is the next run of non-whitespace
        // characters, so "ok [NEW] 2.5.17 more" yields "2.5.17". Only the first "[NEW]" is used.
        for (; versionStart < response.Length && char.IsWhiteSpace(response[versionStart]); versionStart++) { }
        if (versionStart >= response.Length)
        {
          return false;
        }
        int versionEnd = versionStart;
        for (; versionEnd < response.Length && !char.IsWhiteSpace(response[versionEnd]); versionEnd++) { }
        string versionText = response.Substring(versionStart, versionEnd - versionStart);
        return TryParse(versionText, out result);
      }
    }


    public class UpdateCheckCompletedEventArgs : EventArgs
    {
      private bool newVersionAvailable;
      private VersionInfo? newVersion;

      public UpdateCheckCompletedEventArgs(bool newVersionAvailable, VersionInfo? newVersion)
      {
        this.newVersion = newVersion;
        this.newVersionAvailable = newVersionAvailable;
      }

      public VersionInfo? NewVersion
      {
        get { return newVersion; }
      }

      public bool NewVersionAvailable
      {
        get { return newVersionAvailable; }
      }
    }

    public delegate void UpdateCheckCompletedEventHandler(object sender, UpdateCheckCompletedEventArgs e);

    public event UpdateCheckCompletedEventHandler UpdateCheckCompleted;

    static DateTime expiryDate = DateTime.MinValue;
    static TimeSpan warnTime = TimeSpan.FromDays(30);

    /// <summary>
    /// After the expiry date the software will not run
    /// </summary>
    public static DateTime ExpiryDate
    {
      get { return expiryDate; }
    }

    /// <summary>
    /// After the warning date the software will tell you, that it will expire soon
    /// </summary>
    public static DateTime WarnDate
    {
      get
      {
        // A missing expiry date stays DateTime.MinValue, because subtracting the 30-day window
        // from it would throw ArgumentOutOfRangeException.
        if (expiryDate == DateTime.MinValue)
        {
          return DateTime.MinValue;
        }
        else
        {
          return expiryDate - warnTime;
        }
      }
    }

    /// <summary>
    /// Reads the version information from the assembly.
    /// </summary>
    /// <returns></returns>
    public static VersionInfo GetVersion()
    {
      Version version = Assembly.GetExecutingAssembly().GetName().Version;
      // All three fields are assigned before the struct is returned, as C# requires for a struct
      // local created without a constructor.
      VersionInfo info;
      info.Major = version.Major;
      info.Minor = version.Minor;
      info.Tag = version.Revision.ToString();
      object[] versionAttr = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
      if (versionAttr.Length > 0)
      {
        // An informational version with exactly three dot-separated parts replaces the tag taken
        // from the revision number; any other form keeps the revision.
        string[] parts = ((AssemblyInformationalVersionAttribute)versionAttr[0]).InformationalVersion.Split('.');
        if (parts.Length == 3)
        {
          info.Tag = parts[2];
        }
      }
      return info;
    }

    public static string UpgradeUrl
    {
      get { return ConfigurationManager.AppSettings["UpgradeUrl"]; }
    }

    public static string UpgradeCheckUrl
    {
      // A missing setting becomes an empty string, which CheckUpgrade reads as "do not check".
      get { return ConfigurationManager.AppSettings["UpgradeCheckUrl"] ?? ""; }
    }

    public void CheckUpgradeBackground()
    {
      // This parse runs on the caller's thread, so a missing or non-numeric UpgradeCheckDelay
      // throws here before any worker starts.
      TimeSpan waitOffset = TimeSpan.FromSeconds(double.Parse(ConfigurationManager.AppSettings["UpgradeCheckDelay"]));
      BackgroundWorker worker = new BackgroundWorker();
      worker.DoWork += bw_DoWork;
      worker.RunWorkerCompleted += bw_RunWorkerCompleted;
      worker.RunWorkerAsync(waitOffset);
    }

    private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // A null result means no newer version was reported or the check failed; both give
      // NewVersionAvailable false. Result throws when the worker threw, so it is read only without
      // an error.
      VersionInfo? newVersion = e.Error == null ? (VersionInfo?)e.Result : null;
      bool newAvailable = newVersion.HasValue;

      // Raised on the thread BackgroundWorker uses for RunWorkerCompleted, which is the
      // synchronization context current when RunWorkerAsync ran, if there was one; without
      // subscribers nothing happens.
      if (UpdateCheckCompleted != null)
      {
        UpdateCheckCompleted(this, new UpdateCheckCompletedEventArgs(newAvailable, newVersion));
      }
    }

    public void bw_DoWork(object sender, DoWorkEventArgs e)
    {
      if (e.Argument is TimeSpan)
      {
        // The delay is spent on the worker thread so the caller is not blocked; an argument that
        // is not a TimeSpan skips the wait.
        Thread.Sleep((TimeSpan)e.Argument);
      }
      e.Result = CheckUpgrade();
    }

    private VersionInfo? CheckUpgrade()
    {
      if (UpgradeCheckUrl != "")
      {
        // These ServicePointManager settings are process-wide, so they also apply to HTTP
        // connections made later by other code.
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

        using WebClient client = new WebClient();
        VersionInfo version = GetVersion();
        NameValueCollection data = new NameValueCollection();
        data.Add("Major", version.Major.ToString());
        data.Add("Minor", version.Minor.ToString());
        data.Add("Build", version.Tag);

        using ManagementObjectSearcher processorSearcher = new ManagementObjectSearcher(@"Select ProcessorId From Win32_processor");
        using ManagementObjectCollection processorCollection = processorSearcher.Get();
        string processorId = "";
        foreach (ManagementObject mo in processorCollection)
        {
          // Only the first processor's id is used.
          processorId = mo["ProcessorId"].ToString();
          break;
        }
        if (processorId != "")
        {
          MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
          byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(processorId));
          string hashString = Convert.ToBase64String(hash, 0, hash.Length);
          // An MD5 hash is 16 bytes, whose Base64 form is 24 characters ending in "=="; dropping
          // those leaves 22, of which the first 16 are sent.
          processorId = hashString.Substring(0, hashString.Length - 2); // remove == appendix
          data.Add("DeviceHash", processorId.Substring(0, 16));
        }

        byte[] response = null;
        try
        {
          // Sends the values as a form POST; any failure while sending or parsing is swallowed
          // here and leads to null.
          response = client.UploadValues(UpgradeCheckUrl, data);
          VersionInfo result;
          if (VersionInfo.TryParseUpgradeResponse(Encoding.ASCII.GetString(response), out result))
          {
            return result;
          }
        }
        catch (Exception)
        {
        }
      }
      // Null also results when the URL is empty or the reply has no parsable "[NEW]" version;
      // exceptions thrown earlier in this method reach the completed handler as e.Error, which
      // likewise gives no version.
      return null;
    }
  }
}
