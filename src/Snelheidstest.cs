using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace BeldeRel
{
    // Meet het internet via Cloudflare (speed.cloudflare.com).
    // Meerdere stromen tegelijk, en we kijken hoeveel er per seconde doorkomt,
    // zo werkt het ook met zwakke wifi.
    internal static partial class Snelheidstest
    {
        private const int Stromen       = 4;    // 4 stromen tegelijk
        private const int ExtraStromen  = 4;    // erbij bij een snelle lijn
        // Een ronde duurt 10 seconden, zoals bij Measurement Lab.
        private const double Seconden   = 10d;
        private const double Opwarmen   = 1.5;  // deze tijd wordt niet geteld (TCP slow start)
        private const double Venster    = 1d;   // snelheid per seconde
        private const double ExtraNa    = 3d;   // na dit aantal seconden: wordt het te snel voor 4 stromen?
        private const double ExtraVanaf = 150d; // Mbit/s: dan 4 stromen erbij
        // Ging een bestand snel, dan is het volgende 2 keer zo groot, tot het maximum.
        // Een ronde stopt zodra 10 seconden om zijn, ook als het laatste bestand nog niet klaar is.
        private const long DownloadBegin   = 1000000;     // 1 MB
        private const long DownloadMax     = 100000000;   // 100 MB
        private const long UploadBegin = 250000;       // 250 KB
        private const long UploadMax   = 50000000;     // 50 MB
        private const int Buffer = 262144;

        // Met MAATJE_SNELHEID_SERVER kan een andere testserver gekozen worden.
        private static readonly string Adres = Environment.GetEnvironmentVariable("MAATJE_SNELHEID_SERVER") ?? "https://speed.cloudflare.com/";

        // ---- Aanvraag van de knop ----

        private static volatile bool bezig;

        // Mijn internetabonnement in Mbit/s. Dan vertelt Maatje welk deel daarvan je haalt.
        public static double Abonnement
        {
            get
            {
                double v;
                // Missing, unparseable, zero or negative values give 0, meaning no plan is set.
                return double.TryParse(Hulpjes.Instelling("abonnement", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out v) && v > 0 ? v : 0;
            }
        }

        public static bool Bezig { get { return bezig; } }

        // Meet in de achtergrond; het resultaat gaat naar klaar.
        public static void Start(Action<string> klaar)
        {
            // The flag is checked and set without a lock, so two simultaneous calls could both
            // pass; it only guards against repeated clicks.
            if (bezig) return;
            bezig = true;
            new Thread(delegate()
            {
                string uitleg;
                try
                {
                    Meting m = new Meting();
                    uitleg = Uitleg(m.Meet());
                }
                catch (TeDruk)
                {
                    uitleg = Engels.T("Het meten van je internetsnelheid lukte niet: de testserver is op dit moment te druk. Probeer het over een paar minuten nog eens.",
                                      "Measuring your internet speed didn't work: the test server is too busy right now. Try again in a few minutes.");
                }
                catch (Exception)
                {
                    uitleg = Engels.T("Het meten van je internetsnelheid lukte niet. Misschien werkt je internet niet. Zeg werkt mijn internet om het te controleren.",
                                      "Measuring your internet speed didn't work. Maybe your internet isn't working. Say is my internet working to check.");
                }
                // Reset before the callback so klaar can start a new measurement right away.
                bezig = false;
                klaar(uitleg);
            }) { IsBackground = true }.Start();
        }

        // Onder de grens één cijfer achter de komma, vanaf de grens geen.
        private static string Getal(double v, double grens)
        {
            CultureInfo cultuur = Engels.Aan ? CultureInfo.GetCultureInfo("en-GB") : CultureInfo.GetCultureInfo("nl-NL");
            return v.ToString(v < grens ? "0.0" : "0", cultuur);
        }

        // Een woord voor de snelheid, volgens de grenzen.
        private static string Oordeel(double mbit, double[] grenzen)
        {
            string[] nl = { "heel langzaam", "langzaam", "redelijk", "goed", "snel", "heel snel" };
            string[] en = { "very slow", "slow", "reasonable", "good", "fast", "very fast" };
            int i = 0;
            while (i < grenzen.Length && mbit >= grenzen[i]) i++;
            return Engels.Aan ? en[i] : nl[i];
        }

        private static string Uitleg(Uitkomst u)
        {
            string down = Getal(u.Download, 100);
            string up = Getal(u.Upload, 100);
            // Ping is shown with one decimal below 10 ms and as a whole number from 10 ms up.
            string ping = Getal(u.Ping, 10);

            string downOordeel = Oordeel(u.Download, new double[] { 5, 20, 50, 200, 500 });
            string upOordeel   = Oordeel(u.Upload, new double[] { 1, 5, 20, 50, 200 });
            string pingOordeel = u.Ping <= 20 ? Engels.T("heel goed", "very good") : u.Ping <= 50 ? Engels.T("goed", "good") : u.Ping <= 100 ? Engels.T("redelijk", "reasonable") : Engels.T("traag", "slow");

            // Megabits naar megabytes, want dat zoekt iemand als hij op zijn abonnement kijkt.
            string dMB = Getal(u.Download / 8, 100), uMB = Getal(u.Upload / 8, 100);

            StringBuilder sb = new StringBuilder();
            sb.Append(Engels.T("Je internetsnelheid: downloaden " + down + " megabit per seconde, dat is ongeveer " + dMB + " megabyte per seconde, " + downOordeel + ". ",
                               "Your internet speed: download " + down + " megabits per second, that's about " + dMB + " megabytes per second, " + downOordeel + ". "));
            double abo = Abonnement;
            if (abo > 0)
            {
                // Percentage of the plan: 45 Mbit/s on a 100 Mbit plan gives 45, the wifi band
                // between 30 and 70.
                double deel = Math.Round(u.Download / abo * 100);
                string wat = deel >= 70 ? Engels.T("Dat is goed.", "That's good.")
                           : deel >= 30 ? Engels.T("Via wifi is dat normaal. Met een netwerkkabel hoort het meer te zijn.", "That's normal over wifi. With a network cable it should be more.")
                           : Engels.T("Dat is weinig. Test het nog eens met een netwerkkabel. Blijft het zo laag, neem dan contact op met je provider.", "That's low. Test again with a network cable. If it stays this low, contact your provider.");
                sb.Append(Engels.T("Je abonnement is " + abo.ToString("0") + " megabit. Je haalt daarvan " + deel.ToString("0") + " procent. " + wat + " ",
                                   "Your plan is " + abo.ToString("0") + " megabits. You get " + deel.ToString("0") + " percent of that. " + wat + " "));
            }
            else
            {
                sb.Append(Engels.T("Tip: zeg mijn internetabonnement is, en dan de snelheid van je abonnement. Dan zeg ik welk deel je haalt. ",
                                   "Tip: say my internet plan is, followed by the speed of your plan. Then I'll tell you what share you get. "));
            }
            sb.Append(Engels.T("Uploaden " + up + " megabit per seconde, dat is ongeveer " + uMB + " megabyte per seconde, " + upOordeel + ". ",
                               "Upload " + up + " megabits per second, that's about " + uMB + " megabytes per second, " + upOordeel + ". "));
            sb.Append(Engels.T("Reactietijd " + ping + " milliseconden, dat is " + pingOordeel + ".",
                               "Response time " + ping + " milliseconds, that's " + pingOordeel + "."));

            var wel = new List<string>();
            var niet = new List<string>();
            (u.Download >= 4 && u.Upload >= 2 && u.Ping <= 150 ? wel : niet).Add(Engels.T("videobellen", "video calls"));
            (u.Download >= 10 ? wel : niet).Add(Engels.T("films in HD", "films in HD"));
            (u.Download >= 25 ? wel : niet).Add(Engels.T("films in 4K", "films in 4K"));
            (u.Download >= 5 && u.Ping <= 60 ? wel : niet).Add(Engels.T("online spelletjes", "online games"));
            if (wel.Count > 0) sb.Append(Engels.T(" Dit is genoeg voor ", " This is enough for ")).Append(Lijst(wel)).Append('.');
            if (niet.Count > 0) sb.Append(Engels.T(" Niet genoeg voor ", " Not enough for ")).Append(Lijst(niet)).Append('.');
            if (u.Server.Length > 0) sb.Append(Engels.T(" Testserver: ", " Test server: ")).Append(u.Server).Append('.');
            return sb.ToString();
        }

        private static string Lijst(List<string> l)
        {
            if (l.Count == 1) return l[0];
            // Three items give "a, b and c"; callers only pass non-empty lists.
            return string.Join(", ", l.GetRange(0, l.Count - 1).ToArray()) + Engels.T(" en ", " and ") + l[l.Count - 1];
        }

        // Meet zonder de knop en schrijft de uitkomst naar een bestand.
        // Geeft 0 als alles gemeten is, 1 bij een fout en 2 als de testserver te druk is.
        public static int Test(string uitvoer)
        {
            try
            {
                Uitkomst u = new Meting().Meet();
                File.WriteAllText(uitvoer, Uitleg(u)
                    + "\r\ndownload=" + u.Download.ToString(CultureInfo.InvariantCulture)
                    + "\r\nupload=" + u.Upload.ToString(CultureInfo.InvariantCulture)
                    + "\r\nping=" + u.Ping.ToString(CultureInfo.InvariantCulture) + "\r\n", Encoding.UTF8);
                // Exit code 1 also when any value is zero, even if no exception occurred.
                return u.Download > 0 && u.Upload > 0 && u.Ping > 0 ? 0 : 1;
            }
            catch (Exception ex)
            {
                File.WriteAllText(uitvoer, "FOUT: " + ex, Encoding.UTF8);
                // Exit code 2 marks a busy server so callers can retry later.
                return ex is TeDruk ? 2 : 1;
            }
        }

        // ---- De meting zelf ----

        // Te druk (HTTP 429 of 403): de testserver weigert de meting.
        private class TeDruk : Exception { }

        private class Uitkomst
        {
            public double Download;       // Mbit/s, 90e percentiel van de snelheid per seconde
            public double Upload;         // Mbit/s, uit de delen die de server bevestigde
            public double Ping;           // ms, zonder de verwerkingstijd van de server (Server-Timing)
            public string Server = "";
        }

        private partial class Meting
        {
            static Meting()
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                // Raised to at least 32 so up to 8 parallel streams plus ping are not queued by
                // the default per-host connection limit.
                ServicePointManager.DefaultConnectionLimit = Math.Max(ServicePointManager.DefaultConnectionLimit, 32);
                // Without this, every upload POST would first wait for a 100-Continue reply,
                // adding a round trip per part.
                ServicePointManager.Expect100Continue = false;
                // Nagle disabled so small requests such as the ping go out immediately instead of
                // being held back.
                ServicePointManager.UseNagleAlgorithm = false;
            }

            // Meting per ronde.
            private volatile bool rondeKlaar;
            private volatile bool teDruk;
            private Stopwatch rondeKlok = new Stopwatch();
            private long teller;
            private int goed, geweigerd;
            private Exception laatsteFout;
            private readonly List<KeyValuePair<double, long>> bevestigd = new List<KeyValuePair<double, long>>();
            private readonly List<HttpWebRequest> actief = new List<HttpWebRequest>();

            public Uitkomst Meet()
            {
                Uitkomst u = new Uitkomst();
                LeesServer(u);
                u.Ping = MeetPing();
                u.Download = MeetRichting(true);
                u.Upload = MeetRichting(false);
                return u;
            }

            private static HttpWebRequest Maak(string pad, string methode)
            {
                HttpWebRequest r = (HttpWebRequest)WebRequest.Create(Adres + pad);
                r.Method = methode;
                r.UserAgent = "BeldeRel";
                // Verbindingen hergebruiken.
                r.KeepAlive = true;
                r.Timeout = 15000;
                r.ReadWriteTimeout = 15000;
                r.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                r.Referer = "https://speed.cloudflare.com/";
                r.Headers["Origin"] = "https://speed.cloudflare.com";
                return r;
            }

            // Bijhouden welke aanvragen lopen, zodat AllesAfbreken ze meteen af kan breken.
            private void Aanmelden(HttpWebRequest r) { lock (actief) actief.Add(r); }
            private void Afmelden(HttpWebRequest r) { lock (actief) actief.Remove(r); }
            private void AllesAfbreken()
            {
                lock (actief)
                {
                    foreach (HttpWebRequest r in actief)
                    {
                        try { r.Abort(); } catch { }
                    }
                }
            }

            private void LeesServer(Uitkomst u)
            {
                try
                {
                    HttpWebRequest r = Maak("meta", "GET");
                    using (WebResponse resp = r.GetResponse())
                    using (StreamReader sr = new StreamReader(resp.GetResponseStream()))
                    {
                        Dictionary<string, object> d = new JavaScriptSerializer().DeserializeObject(sr.ReadToEnd()) as Dictionary<string, object>;
                        object colo;
                        if (d == null || !d.TryGetValue("colo", out colo) || colo == null) return;
                        // colo is een tekst, of een object met een iata-code.
                        Dictionary<string, object> dc = colo as Dictionary<string, object>;
                        object plaats;
                        string locatie = dc != null
                            ? (dc.TryGetValue("iata", out plaats) && plaats != null ? plaats.ToString() : "")
                            : colo.ToString();
                        u.Server = Plaats(locatie);
                    }
                }
                catch { }
            }

            // Ping: 12 lege aanvragen; per aanvraag de tijd min de servertijd uit Server-Timing.
            // De uitkomst is de mediaan.
            private double MeetPing()
            {
                List<double> metingen = new List<double>();
                for (int i = 0; i < 12; i++)
                {
                    HttpWebRequest r = Maak("__down?bytes=0", "GET");
                    try
                    {
                        Stopwatch sw = Stopwatch.StartNew();
                        double dur = 0;
                        using (WebResponse resp = r.GetResponse())
                        {
                            using (Stream s = resp.GetResponseStream())
                                s.CopyTo(Stream.Null);
                            Match m = Regex.Match(resp.Headers["Server-Timing"] ?? "", "dur=([0-9.]+)");
                            if (m.Success) double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out dur);
                        }
                        sw.Stop();
                        // De eerste twee tellen niet mee: de verbinding wordt dan nog opgezet.
                        // 0,1 milliseconde als ondergrens.
                        if (i >= 2) metingen.Add(Math.Max(0.1, sw.Elapsed.TotalMilliseconds - dur));
                    }
                    catch (Exception ex)
                    {
                        // A 429 or 403 on any ping aborts the whole measurement as too busy; other
                        // errors are rethrown unchanged.
                        if (IsTeDruk(ex)) throw new TeDruk();
                        throw;
                    }
                }
                metingen.Sort();
                // Ten samples remain (12 minus 2); index 10 / 2 = 5 takes the upper of the two
                // middle values.
                return metingen[metingen.Count / 2];
            }

            // Download of upload: meerdere stromen tegelijk, elke 100 ms wordt de teller genoteerd.
            // Download is het 90e percentiel van de snelheid per seconde, upload komt uit de bevestigde delen.
            // Is de lijn sneller dan 150 Mbit/s, dan komen er 4 stromen bij.
            private double MeetRichting(bool download)
            {
                // All round state is reset because download and upload share the same Meting
                // instance and counters.
                teller = 0;
                goed = 0;
                geweigerd = 0;
                laatsteFout = null;
                teDruk = false;
                rondeKlaar = false;
                lock (bevestigd) bevestigd.Clear();
                rondeKlok.Restart();

                List<Thread> draden = new List<Thread>();
                StartStromen(draden, Stromen, download);

                List<double> tijden = new List<double>();
                List<long> standen = new List<long>();
                Stopwatch meting = Stopwatch.StartNew();
                // Elke 100 ms opslaan: voor de snelheid per seconde.
                try
                {
                    for (; ; )
                    {
                        Thread.Sleep(100);
                        double t = meting.Elapsed.TotalSeconds;
                        long stand = Interlocked.Read(ref teller);
                        tijden.Add(t);
                        standen.Add(stand);

                        // Na 3 seconden: is het al te snel voor 4 stromen? Dan 4 erbij en de lijn volmaken.
                        if (draden.Count == Stromen && t >= ExtraNa && Snelheid(tijden, standen, tijden.Count - 1) > ExtraVanaf)
                            StartStromen(draden, ExtraStromen, download);

                        if (t >= Seconden) break;                  // de tijd is om
                        // Na 5 seconden nog niets door en wel een fout: stoppen.
                        if (t >= 5 && stand == 0 && laatsteFout != null) break;
                    }
                }
                finally
                {
                    rondeKlaar = true;
                    // Aborting every running request unblocks threads stuck in Read or Write, so
                    // the Join below does not wait for a full 100 MB file.
                    AllesAfbreken();
                    // At most 3 s per thread; threads are background threads, so any that linger
                    // do not keep the process alive.
                    foreach (Thread t in draden) t.Join(3000);
                }

                // Meer weigeringen dan gelukte aanvragen: de server is te druk.
                if (teDruk && geweigerd > goed) throw new TeDruk();

                double snelheid;
                if (download) snelheid = Percentiel90(tijden, standen);
                else lock (bevestigd) snelheid = Bevestigd(bevestigd);
                // No measurable speed rethrows the last stream error, or a generic WebException
                // when there was none.
                if (snelheid <= 0) throw (laatsteFout ?? new WebException("Er kwamen geen gegevens door."));
                return snelheid;
            }

            private void StartStromen(List<Thread> draden, int aantal, bool download)
            {
                for (int i = 0; i < aantal; i++)
                {
                    Thread t = new Thread(download ? new ThreadStart(Download) : new ThreadStart(Upload));
                    t.IsBackground = true;
                    draden.Add(t);
                    t.Start();
                }
            }

            // Snelheid op moment i: over de seconde voor dat moment, in Mbit/s.
            private static double Snelheid(List<double> tijden, List<long> standen, int i)
            {
                int j = i;
                while (j > 0 && tijden[i] - tijden[j - 1] <= Venster + 0.001) j--;
                // No earlier sample in the window, or a span under half a second, gives 0 so a
                // short span cannot produce a wild rate; callers drop zeros.
                if (j == i || tijden[i] - tijden[j] < 0.5) return 0;
                // Bytes to megabits per second: 12,500,000 bytes in 1.0 s gives 12,500,000 * 8 / 1
                // / 1e6 = 100 Mbit/s.
                return (standen[i] - standen[j]) * 8.0 / (tijden[i] - tijden[j]) / 1e6;
            }

            // Upload: de delen die de server bevestigde, na het opwarmen.
            // Het eerste bevestigde deel na Opwarmen is het startpunt, de delen daarna tellen mee.
            public static double Bevestigd(List<KeyValuePair<double, long>> lijst)
            {
                double begin = -1, eind = 0;
                long geteld = 0;
                foreach (KeyValuePair<double, long> punt in lijst)
                {
                    if (punt.Key < Opwarmen) continue;
                    // The first confirmed part after warm-up only marks the start time; its bytes
                    // were sent before that moment, so counting them would inflate the rate.
                    if (begin < 0) { begin = punt.Key; continue; }
                    geteld += punt.Value;
                    eind = punt.Key;
                }
                // Fewer than two confirmed parts after warm-up, or less than half a second between
                // first and last, gives 0, which the caller turns into an error.
                if (begin < 0 || eind - begin < 0.5) return 0;
                // Example: 40,000,000 bytes confirmed between 2.0 s and 6.0 s gives 40e6 * 8 / 4 /
                // 1e6 = 80 Mbit/s.
                return geteld * 8.0 / (eind - begin) / 1e6;
            }

            // Download: de snelheid van elke seconde die helemaal na het opwarmen (Opwarmen) valt.
            // Daarvan het 90e percentiel.
            public static double Percentiel90(List<double> tijden, List<long> standen)
            {
                List<double> seconden = new List<double>();
                for (int i = 0; i < tijden.Count; i++)
                {
                    // A moment counts only when its full one-second window starts after the
                    // warm-up: t - 1 >= 1.5, so the first usable moment is around t = 2.5 s.
                    if (tijden[i] - Venster < Opwarmen - 0.001) continue;
                    double s = Snelheid(tijden, standen, i);
                    if (s > 0) seconden.Add(s);
                }
                if (seconden.Count == 0) return 0;
                seconden.Sort();
                // Index floor(0.9 * (count - 1)) on the sorted list: with 10 seconds that is index
                // 8, the second highest; with 1 second it is index 0.
                return seconden[(int)Math.Floor(0.9 * (seconden.Count - 1))];
            }

            // ---- Download: ophalen tot de tijd om is ----
            private void Download()
            {
                byte[] buf = new byte[Buffer];
                // Begin met 1 MB.
                long grootte = DownloadBegin;

                while (!rondeKlaar)
                {
                    HttpWebRequest r = Maak("__down?bytes=" + grootte, "GET");
                    Aanmelden(r);
                    Stopwatch sw = Stopwatch.StartNew();
                    try
                    {
                        using (WebResponse resp = r.GetResponse())
                        using (Stream s = resp.GetResponseStream())
                        {
                            int n;
                            while (!rondeKlaar && (n = s.Read(buf, 0, buf.Length)) > 0) Interlocked.Add(ref teller, n);
                        }
                        Interlocked.Increment(ref goed);
                        // Ging het snel, dan volgende keer een twee keer zo groot bestand.
                        if (sw.Elapsed.TotalSeconds < Opwarmen) grootte = Math.Min(DownloadMax, grootte * 2);
                    }
                    catch (Exception ex)
                    {
                        // Een fout stopt de stroom niet, zie Fout().
                        Fout(ex);
                    }
                    finally
                    {
                        Afmelden(r);
                    }
                }
            }

            // ---- Upload: delen versturen tot de tijd om is ----
            private void Upload()
            {
                byte[] buf = new byte[Buffer];
                new Random().NextBytes(buf);
                long deel = UploadBegin;

                while (!rondeKlaar)
                {
                    HttpWebRequest r = Maak("__up", "POST");
                    r.ContentType = "application/octet-stream";
                    // Without write buffering the bytes go onto the network as they are written,
                    // so the counter follows real progress; this requires ContentLength to be set.
                    r.AllowWriteStreamBuffering = false;
                    r.ContentLength = deel;
                    Aanmelden(r);
                    Stopwatch sw = Stopwatch.StartNew();
                    long gegeven = 0;

                    try
                    {
                        using (Stream s = r.GetRequestStream())
                        {
                            long over = deel;
                            while (over > 0 && !rondeKlaar)
                            {
                                int n = (int)Math.Min(buf.Length, over);
                                s.Write(buf, 0, n);
                                over -= n;
                                gegeven += n;
                                Interlocked.Add(ref teller, n);
                            }
                        }
                        if (!rondeKlaar)
                        {
                            // Alleen een volledig verstuurd en door de server bevestigd deel telt mee.
                            using (r.GetResponse()) { }
                            Interlocked.Increment(ref goed);
                            // Checked again because the round may have ended while waiting for the
                            // response; parts confirmed after that are not counted.
                            if (!rondeKlaar) lock (bevestigd) bevestigd.Add(new KeyValuePair<double, long>(rondeKlok.Elapsed.TotalSeconds, deel));
                            // Part sizes double while a part finishes within 1.5 s: 250 KB, 500
                            // KB, 1 MB, up to 50 MB.
                            if (sw.Elapsed.TotalSeconds < Opwarmen) deel = Math.Min(UploadMax, deel * 2);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Wat van dit deel al verstuurd was, gaat weer van de teller af.
                        if (!rondeKlaar) Interlocked.Add(ref teller, -gegeven);
                        Fout(ex);
                    }
                    finally
                    {
                        Afmelden(r);
                    }
                }
            }

            // Te druk: bijhouden en langer wachten.
            // Andere fout: kort wachten, zo ontploft de meting niet bij stil liggend internet.
            private void Fout(Exception ex)
            {
                if (rondeKlaar) return;
                laatsteFout = ex;
                if (IsTeDruk(ex))
                {
                    teDruk = true;
                    Interlocked.Increment(ref geweigerd);
                    Thread.Sleep(2000);
                }
                else
                {
                    Thread.Sleep(300);
                }
            }

            private static bool IsTeDruk(Exception ex)
            {
                WebException we = ex as WebException;
                HttpWebResponse resp = we == null ? null : we.Response as HttpWebResponse;
                // Both 429 and 403 from the test server are treated as refusal for being too busy.
                return resp != null && (resp.StatusCode == (HttpStatusCode)429 || resp.StatusCode == HttpStatusCode.Forbidden);
            }
        }
    }
}
