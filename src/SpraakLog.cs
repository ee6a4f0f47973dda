using System;
using System.IO;
using System.Text;

namespace BeldeRel
{
    /// <summary>
    /// A log of errors the user doesn't see (speech, radio, search), in MaatjeMap(). When it grows
    /// too big it moves to spraaklog.oud.txt and a new one starts.
    /// </summary>
    static class SpraakLog
    {
        private const long MaxGrootte = 256 * 1024;
        private static readonly object slot = new object();

        private static string Bestand { get { return Path.Combine(Hulpjes.MaatjeMap(), "spraaklog.txt"); } }

        public static void Schrijf(string onderdeel, string tekst)
        {
            try
            {
                string regel = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + onderdeel + "] "
                    + (tekst ?? "").Replace("\r", " ").Replace("\n", " ") + Environment.NewLine;
                lock (slot)
                {
                    string pad = Bestand;
                    var info = new FileInfo(pad);
                    if (info.Exists && info.Length > MaxGrootte)
                    {
                        string oud = Path.Combine(Path.GetDirectoryName(pad), "spraaklog.oud.txt");
                        if (File.Exists(oud)) File.Delete(oud);
                        File.Move(pad, oud);
                    }
                    File.AppendAllText(pad, regel, new UTF8Encoding(false));
                }
            }
            catch { }
        }
    }
}
