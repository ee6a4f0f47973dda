// VERVANGER (stand-in), not part of Maatje itself.
// A small web server on 127.0.0.1 that plays the internet services Maatje uses, so that tests and
// trial runs work without internet. Maatje is pointed at it with MAATJE_INTERNET=http://127.0.0.1:<port>:
// then https://host/path?q is fetched as http://127.0.0.1:<port>/host/path?q.
// Each service is a class that inherits from Dienst (one file per service); it works out its answer from
// the request and the small data files in Data/.
// Start: mono InternetVervanger.exe <port>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace BeldeRel.Vervanger
{
    public class Verzoek
    {
        public string Methode = "GET";
        public string Host = "";
        public string Pad = "";
        public NameValueCollection Vraag = new NameValueCollection();
        public string Inhoud = "";
        public NameValueCollection Koppen = new NameValueCollection();
    }

    public class Uitkomst
    {
        public int Code = 200;
        public string Soort = "application/json; charset=utf-8";
        public string Tekst = "";
        /// <summary>If 0 or more: that many zero bytes instead of Tekst (for the speed test).</summary>
        public long Nullen = -1;
        public NameValueCollection Koppen = new NameValueCollection();

        public static Uitkomst Json(object o) { return new Uitkomst { Tekst = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(o) }; }
        public static Uitkomst Xml(string xml) { return new Uitkomst { Soort = "application/rss+xml; charset=utf-8", Tekst = xml }; }
        public static Uitkomst NietGevonden() { return new Uitkomst { Code = 404, Soort = "text/plain", Tekst = "niet gevonden" }; }
    }

    /// <summary>A played service. New services inherit from it and are found by themselves.</summary>
    public abstract class Dienst
    {
        public abstract string[] Hosts { get; }
        /// <summary>The answer, or null if this service doesn't know the path.</summary>
        public abstract Uitkomst Beantwoord(Verzoek v);

        /// <summary>The lines of a data file in Data/ (empty lines and lines starting with # skipped).</summary>
        protected static List<string[]> Gegevens(string bestand)
        {
            var l = new List<string[]>();
            string pad = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", bestand);
            foreach (string r in File.ReadAllLines(pad, Encoding.UTF8))
                if (r.Trim().Length > 0 && !r.StartsWith("#")) l.Add(r.Split('|'));
            return l;
        }
    }

    public class Server : IDisposable
    {
        private readonly HttpListener luisteraar = new HttpListener();
        private readonly List<Dienst> diensten = new List<Dienst>();
        public readonly int Poort;
        public string Adres { get { return "http://127.0.0.1:" + Poort; } }

        public Server(int poort)
        {
            Poort = poort;
            foreach (Type t in typeof(Server).Assembly.GetTypes())
                if (t.IsSubclassOf(typeof(Dienst)) && !t.IsAbstract) diensten.Add((Dienst)Activator.CreateInstance(t));
            luisteraar.Prefixes.Add(Adres + "/");
            luisteraar.Start();
            new Thread(Luister) { IsBackground = true }.Start();
        }

        public static int VrijePoort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        private void Luister()
        {
            while (luisteraar.IsListening)
            {
                HttpListenerContext c;
                try { c = luisteraar.GetContext(); } catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Behandel(c));
            }
        }

        private void Behandel(HttpListenerContext c)
        {
            Uitkomst u;
            try
            {
                string pad = c.Request.Url.AbsolutePath.TrimStart('/');
                int streep = pad.IndexOf('/');
                var v = new Verzoek
                {
                    Methode = c.Request.HttpMethod,
                    Host = streep < 0 ? pad : pad.Substring(0, streep),
                    Pad = streep < 0 ? "/" : Uri.UnescapeDataString(pad.Substring(streep)),
                    Vraag = HttpUtility.ParseQueryString(c.Request.Url.Query),
                    Koppen = c.Request.Headers
                };
                if (c.Request.ContentLength64 > 1000000) c.Request.InputStream.CopyTo(Stream.Null);
                else using (var r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) v.Inhoud = r.ReadToEnd();
                u = null;
                foreach (Dienst d in diensten)
                    if (Array.IndexOf(d.Hosts, v.Host) >= 0 && (u = d.Beantwoord(v)) != null) break;
                if (u == null) u = Uitkomst.NietGevonden();
            }
            catch (Exception e) { u = new Uitkomst { Code = 500, Soort = "text/plain", Tekst = e.ToString() }; }
            try
            {
                c.Response.StatusCode = u.Code;
                c.Response.ContentType = u.Soort;
                c.Response.Headers.Add(u.Koppen);
                if (u.Nullen >= 0)
                {
                    c.Response.ContentLength64 = u.Nullen;
                    byte[] blok = new byte[65536];
                    for (long over = u.Nullen; over > 0; over -= blok.Length)
                        c.Response.OutputStream.Write(blok, 0, (int)Math.Min(blok.Length, over));
                }
                else
                {
                    byte[] b = Encoding.UTF8.GetBytes(u.Tekst);
                    c.Response.ContentLength64 = b.Length;
                    c.Response.OutputStream.Write(b, 0, b.Length);
                }
                c.Response.Close();
            }
            catch { }
        }

        public void Dispose() { try { luisteraar.Stop(); luisteraar.Close(); } catch { } }

        public static void Main(string[] args)
        {
            int poort = args.Length > 0 ? int.Parse(args[0]) : VrijePoort();
            using (var s = new Server(poort))
            {
                Console.WriteLine("MAATJE_INTERNET=" + s.Adres);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
