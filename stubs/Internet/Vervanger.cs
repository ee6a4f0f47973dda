// VERVANGER (stand-in), geen deel van Maatje zelf.
// Een kleine webserver op 127.0.0.1 die de internetdiensten speelt die Maatje gebruikt, zodat tests en
// proefritten zonder internet kunnen. Maatje wordt erheen gewezen met MAATJE_INTERNET=http://127.0.0.1:<poort>:
// dan wordt https://host/pad?q opgehaald als http://127.0.0.1:<poort>/host/pad?q.
// Elke dienst is een klasse die van Dienst erft (een bestand per dienst); hij rekent zijn antwoord uit
// het verzoek en de kleine gegevensbestanden in Data/ uit.
// Starten: mono InternetVervanger.exe <poort>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace BeldeRel.Vervanger
{
    /// <summary>Een verzoek aan de vervanger: host, pad, vraag en eventueel een inhoud.</summary>
    public class Verzoek
    {
        public string Methode = "GET";
        public string Host = "";
        public string Pad = "";
        public NameValueCollection Vraag = new NameValueCollection();
        public string Inhoud = "";
        public NameValueCollection Koppen = new NameValueCollection();
    }

    /// <summary>Een antwoord: statuscode, soort en tekst.</summary>
    public class Uitkomst
    {
        public int Code = 200;
        public string Soort = "application/json; charset=utf-8";
        public string Tekst = "";

        public static Uitkomst Json(object o) { return new Uitkomst { Tekst = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Serialize(o) }; }
        public static Uitkomst Xml(string xml) { return new Uitkomst { Soort = "application/rss+xml; charset=utf-8", Tekst = xml }; }
        public static Uitkomst NietGevonden() { return new Uitkomst { Code = 404, Soort = "text/plain", Tekst = "niet gevonden" }; }
    }

    /// <summary>Een nagespeelde dienst. Nieuwe diensten erven hiervan en worden vanzelf gevonden.</summary>
    public abstract class Dienst
    {
        /// <summary>De hostnamen die deze dienst speelt.</summary>
        public abstract string[] Hosts { get; }
        /// <summary>Het antwoord, of null als deze dienst het pad niet kent.</summary>
        public abstract Uitkomst Beantwoord(Verzoek v);

        /// <summary>De regels van een gegevensbestand uit Data/ (lege regels en regels met # overgeslagen).</summary>
        protected static List<string[]> Gegevens(string bestand)
        {
            var l = new List<string[]>();
            string pad = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "Data", bestand); // CodeBase: xunit draait een schaduwkopie zonder Data/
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
            var t2 = new Thread(Luister) { IsBackground = true };
            t2.Start();
        }

        /// <summary>Een vrije poort op 127.0.0.1.</summary>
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
                using (var r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) v.Inhoud = r.ReadToEnd();
                u = null;
                foreach (Dienst d in diensten)
                    if (Array.IndexOf(d.Hosts, v.Host) >= 0 && (u = d.Beantwoord(v)) != null) break;
                if (u == null) u = Uitkomst.NietGevonden();
            }
            catch (Exception e) { u = new Uitkomst { Code = 500, Soort = "text/plain", Tekst = e.ToString() }; }
            try
            {
                byte[] b = Encoding.UTF8.GetBytes(u.Tekst);
                c.Response.StatusCode = u.Code;
                c.Response.ContentType = u.Soort;
                c.Response.ContentLength64 = b.Length;
                c.Response.OutputStream.Write(b, 0, b.Length);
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
