// Stand-in for the update check server, which is not to be had: answers the POST of
// VersionManager (form fields Major, Minor, Build) on this machine.
// Usage: dotnet run --project stubs/UpgradeServer -- <newest version major.minor.tag> [prefix]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

class Program
{
    static void Main(string[] args)
    {
        string[] newest = args.Length > 0 ? args[0].Split('.') : new[] { "0", "0", "0" };
        string prefix = args.Length > 1 ? args[1] : "http://localhost:8765/bsa/check/";
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("Answering update checks on {0} with newest version {1}", prefix, string.Join(".", newest));
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.ASCII))
                body = reader.ReadToEnd();
            var form = HttpUtility.ParseQueryString(body);
            string[] posted = { form["Major"] ?? "0", form["Minor"] ?? "0", form["Build"] ?? "0" };
            string answer = IsOlder(posted, newest) ? "[NEW] " + string.Join(".", newest) : "[OK]";
            Console.WriteLine("{0} -> {1}", string.Join(".", posted), answer);
            byte[] bytes = Encoding.ASCII.GetBytes(answer);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    /// <summary>
    /// Compares major, then minor, then the tag: numerically where both are numbers, else by text.
    /// </summary>
    static bool IsOlder(string[] posted, string[] newest)
    {
        for (int i = 0; i < 3; i++)
        {
            string a = i < posted.Length ? posted[i] : "0", b = i < newest.Length ? newest[i] : "0";
            long na, nb;
            int cmp = long.TryParse(a, out na) && long.TryParse(b, out nb) ? na.CompareTo(nb) : string.CompareOrdinal(a, b);
            if (cmp != 0) return cmp < 0;
        }
        return false;
    }
}
