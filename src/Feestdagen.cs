/*
 * Builds a date-sorted list of Dutch, Christian and Jewish holidays for any year from 1930 to
 * 3000, and answers spoken questions about them in Dutch or English. VanJaar is the single source
 * of holidays. It computes fixed dates, weekday rules, offsets from the Gregorian Easter in Pasen,
 * and dates from JoodseKalender, then sorts them. OpDag, Alles, Volgende and Doe rebuild lists
 * from VanJaar on every call instead of keeping them. Herken decides whether a question belongs
 * here; Doe then tries its answer paths in a fixed order: what falls on a named date, the next
 * five holidays, one named holiday, and finally a full-year overview. Test checks Easter and
 * Jewish dates against known values and against HebrewCalendar, and writes a report file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    // FEESTDAGEN - Nederlandse, christelijke en Joodse feestdagen.
    static class Feestdagen
    {
        /// <summary>
        /// Adds a Jewish entry with Vrij left false and Avond set, so Regel and OpDag add the note
        /// that the day starts the evening before.
        /// </summary>
        private static void Joods(List<Feestdag> l, DateTime d, string naam, string uitleg)
        {
            l.Add(new Feestdag { Datum = d, Naam = naam, Soort = "joods", Avond = true, Uitleg = uitleg });
        }

        /// <summary>
        /// Dutch culture for day and month names; it also formats the end dates written into the
        /// Pesach, Soekot and Chanoeka explanations, even when English is on.
        /// </summary>
        private static readonly CultureInfo NL = new System.Globalization.CultureInfo("nl-NL");

        // Alles wat ík weet: 1930-3000.
        public static bool GoedJaar(int jaar)
        {
            // Both ends are inclusive. VanJaar does not check this itself; OpDag, Doe and Alles do
            // before building lists.
            return jaar >= 1930 && jaar <= 3000;
        }

        // Pasen volgens de Computus.
        public static DateTime Pasen(int jaar)
        {
            // Integer-only Gregorian Easter calculation in which every division truncates, and the
            // formula depends on that. a is the year's place in the 19-year cycle; b and o split
            // the year into century and year within the century.
            int a = jaar % 19, b = jaar / 100, o = jaar % 100, c = b / 4, d = b % 4;
            int e = (b + 8) / 25, f = (b - e + 1) / 3;
            int g = (19 * a + b - c - f + 15) % 30, h = o / 4, i = o % 4;
            int k = (32 + 2 * d + 2 * h - g - i) % 7;
            int l = (a + 11 * g + 22 * k) / 451;
            // m is the month and p the day. Worked for 2026: a=12, b=20, o=26, c=5, d=0, e=1, f=6,
            // g=12, h=6, i=2, k=2, l=0, so g+k-7l+114 = 128, m = 128/31 = 4 and p = 128%31+1 = 5,
            // giving 5 April, the date Test expects.
            int m = (g + k - 7 * l + 114) / 31, p = (g + k - 7 * l + 114) % 31 + 1;
            return new DateTime(jaar, m, p);
        }

        // De n-de weekdag van een maand.
        private static DateTime Weekdag(int jaar, int maand, DayOfWeek dag, int nummer)
        {
            // Walks forward from the 1st to the first matching weekday, then jumps whole weeks.
            // For Prinsjesdag 2026, 1 September is already a Tuesday, so the third Tuesday is 15
            // September. Callers pass 1 to 3, which always stays inside the month.
            DateTime d = new DateTime(jaar, maand, 1);
            while (d.DayOfWeek != dag) d = d.AddDays(1);
            return d.AddDays(7 * (nummer - 1));
        }

        // De laatste zondag (of andere dag) van een maand.
        private static DateTime LaatsteWeekdag(int jaar, int maand, DayOfWeek dag)
        {
            // Starts at the month's last day and walks back; for Veteranendag 2026 it goes from
            // Tuesday 30 June back to Saturday 27 June.
            DateTime d = new DateTime(jaar, maand, DateTime.DaysInMonth(jaar, maand));
            while (d.DayOfWeek != dag) d = d.AddDays(-1);
            return d;
        }

        private static void Voeg(List<Feestdag> l, DateTime d, string naam, string soort, bool vrij, string uitleg)
        {
            // Adds an entry with Avond false. vrij marks an official day off and is also exactly
            // what the "vrij" filter in Past selects.
            l.Add(new Feestdag { Datum = d, Naam = naam, Soort = soort, Vrij = vrij, Uitleg = uitleg });
        }

        // Alle feestdagen van een jaar, op datum: Nederlandse, christelijke en Joodse.
        public static List<Feestdag> VanJaar(int jaar)
        {
            // Entries are appended group by group, not by date; only the Sort at the end gives
            // callers the chronological order they rely on.
            List<Feestdag> lijst = new List<Feestdag>();
            // Easter is computed once and reused by every movable Christian feast below.
            DateTime pasen = Pasen(jaar);

            // ---------- Nederlandse feestdagen en gedenkdagen ----------
            Voeg(lijst, new DateTime(jaar, 1, 1), "Nieuwjaarsdag", "nl", true, "");
            Voeg(lijst, new DateTime(jaar, 2, 14), "Valentijnsdag", "nl", false, "");
            // Koninginnedag/Koningsdag: valt hij op zondag, dan vóór 1980 op maandag
            // en daarna op zaterdag. Sinds 2014 is het 27 april.
            if (jaar >= 1949)
            {
                // From 2014 the base is 27 April, before that 30 April. A Sunday moves to Monday
                // before 1980 and to Saturday from 1980 on, so Sunday 27 April 2025 becomes
                // Saturday 26 April.
                DateTime koningsdag = jaar >= 2014 ? new DateTime(jaar, 4, 27) : new DateTime(jaar, 4, 30);
                string naam = jaar >= 2014 ? "Koningsdag" : "Koninginnedag";
                if (koningsdag.DayOfWeek == DayOfWeek.Sunday)
                    koningsdag = jaar < 1980 ? koningsdag.AddDays(1) : koningsdag.AddDays(-1);
                Voeg(lijst, koningsdag, naam, "nl", true,
                    jaar >= 2014 ? "de verjaardag van koning Willem-Alexander"
                                 : "de verjaardag van koningin Juliana; onder Beatrix bleef 30 april de dag");
            }
            else
            {
                // Before 1949 the day is 31 August, with no Sunday shift.
                Voeg(lijst, new DateTime(jaar, 8, 31), "Koninginnedag", "nl", true, "de verjaardag van koningin Wilhelmina");
            }
            Voeg(lijst, new DateTime(jaar, 5, 1), "Dag van de Arbeid", "nl", false, "in Nederland geen vrije dag");
            // These year guards leave Dodenherdenking, Bevrijdingsdag, Veteranendag and Keti Koti
            // out of earlier years' lists.
            if (jaar >= 1946)
                Voeg(lijst, new DateTime(jaar, 5, 4), "Dodenherdenking", "nl", false, "twee minuten stilte om 20.00 uur");
            // Bevrijdingsdag counts as an official day off only when the year is divisible by 5,
            // for example 2025 but not 2026. The explanation text follows the same test.
            if (jaar >= 1945)
                Voeg(lijst, new DateTime(jaar, 5, 5), "Bevrijdingsdag", "nl", jaar % 5 == 0,
                    jaar % 5 == 0 ? "lustrumjaar: officiële vrije dag" : "nationale feestdag, niet voor iedereen vrij");
            // Moederdag 2026: 1 May is a Friday, so the first Sunday is 3 May and the second is 10
            // May.
            Voeg(lijst, Weekdag(jaar, 5, DayOfWeek.Sunday, 2), "Moederdag", "nl", false, "de tweede zondag van mei");
            Voeg(lijst, Weekdag(jaar, 6, DayOfWeek.Sunday, 3), "Vaderdag", "nl", false, "de derde zondag van juni");
            if (jaar >= 2005)
                Voeg(lijst, LaatsteWeekdag(jaar, 6, DayOfWeek.Saturday), "Veteranendag", "nl", false, "de laatste zaterdag van juni");
            if (jaar >= 2009)
                Voeg(lijst, new DateTime(jaar, 7, 1), "Keti Koti", "nl", false, "herdenking van de afschaffing van de slavernij in 1863");
            Voeg(lijst, Weekdag(jaar, 9, DayOfWeek.Tuesday, 3), "Prinsjesdag", "nl", false, "de derde dinsdag van september: de Troonrede");
            Voeg(lijst, new DateTime(jaar, 10, 4), "Dierendag", "nl", false, "");
            Voeg(lijst, new DateTime(jaar, 11, 11), "Sint-Maarten", "nl", false, "kinderen gaan met lampionnen langs de deuren");
            Voeg(lijst, new DateTime(jaar, 12, 5), "Sinterklaasavond (pakjesavond)", "nl", false, "");
            Voeg(lijst, new DateTime(jaar, 12, 31), "Oudjaarsdag", "nl", false, "");

            // ---------- Christelijke feestdagen ----------
            Voeg(lijst, new DateTime(jaar, 1, 6), "Driekoningen", "christelijk", false, "Epifanie: de wijzen uit het oosten");
            Voeg(lijst, new DateTime(jaar, 2, 2), "Maria Lichtmis", "christelijk", false, "veertig dagen na Kerst");
            // The Easter offsets fix the weekday: -49, -7, +7, +49 and +56 are Sundays, -46 is a
            // Wednesday, +39 and +60 are Thursdays. With Easter on 5 April 2026, Aswoensdag is 18
            // February, Hemelvaartsdag 14 May and Eerste Pinksterdag 24 May.
            Voeg(lijst, pasen.AddDays(-49), "Carnaval (carnavalszondag)", "christelijk", false, "zondag, maandag en dinsdag voor Aswoensdag");
            Voeg(lijst, pasen.AddDays(-46), "Aswoensdag", "christelijk", false, "begin van de veertigdagentijd (vasten)");
            Voeg(lijst, Weekdag(jaar, 3, DayOfWeek.Wednesday, 2), "Biddag voor gewas en arbeid", "christelijk", false, "de tweede woensdag van maart");
            Voeg(lijst, pasen.AddDays(-7), "Palmzondag", "christelijk", false, "begin van de Goede Week");
            Voeg(lijst, pasen.AddDays(-3), "Witte Donderdag", "christelijk", false, "het laatste avondmaal");
            Voeg(lijst, pasen.AddDays(-2), "Goede Vrijdag", "christelijk", false, "de kruisiging; voor veel mensen een vrije dag");
            Voeg(lijst, pasen.AddDays(-1), "Stille Zaterdag", "christelijk", false, "");
            // Among the Christian entries only the Easter, Ascension, Whitsun and Christmas days
            // are marked as days off; Goede Vrijdag stays false.
            Voeg(lijst, pasen, "Eerste Paasdag", "christelijk", true, "de opstanding van Jezus");
            Voeg(lijst, pasen.AddDays(1), "Tweede Paasdag", "christelijk", true, "");
            Voeg(lijst, pasen.AddDays(7), "Beloken Pasen", "christelijk", false, "de zondag na Pasen");
            Voeg(lijst, pasen.AddDays(39), "Hemelvaartsdag", "christelijk", true, "veertig dagen na Pasen");
            Voeg(lijst, pasen.AddDays(49), "Eerste Pinksterdag", "christelijk", true, "vijftig dagen na Pasen: de uitstorting van de Heilige Geest");
            Voeg(lijst, pasen.AddDays(50), "Tweede Pinksterdag", "christelijk", true, "");
            Voeg(lijst, pasen.AddDays(56), "Drievuldigheidszondag", "christelijk", false, "de zondag na Pinksteren");
            Voeg(lijst, pasen.AddDays(60), "Sacramentsdag", "christelijk", false, "de donderdag na Drievuldigheidszondag");
            Voeg(lijst, new DateTime(jaar, 6, 24), "Geboorte van Johannes de Doper", "christelijk", false, "");
            Voeg(lijst, new DateTime(jaar, 8, 15), "Maria-Tenhemelopneming", "christelijk", false, "");
            Voeg(lijst, new DateTime(jaar, 10, 31), "Hervormingsdag", "christelijk", false, "Luther en de 95 stellingen, 1517");
            Voeg(lijst, new DateTime(jaar, 11, 1), "Allerheiligen", "christelijk", false, "");
            Voeg(lijst, new DateTime(jaar, 11, 2), "Allerzielen", "christelijk", false, "gedenken van de overledenen");
            Voeg(lijst, Weekdag(jaar, 11, DayOfWeek.Wednesday, 1), "Dankdag voor gewas en arbeid", "christelijk", false, "de eerste woensdag van november");
            DateTime kerst = new DateTime(jaar, 12, 25);
            // Steps back to the last Sunday strictly before Christmas. DayOfWeek counts Sunday as
            // 0, so the step is 1 for a Monday up to 6 for a Saturday, and 7 when Christmas is
            // itself a Sunday. In 2026 Christmas is a Friday (5), the step is 5 and c1 is 20
            // December, which makes Eerste Advent 29 November and Christus Koning 22 November.
            DateTime c1 = kerst.AddDays(-(((int)kerst.DayOfWeek + 6) % 7 + 1));
            Voeg(lijst, c1.AddDays(-28), "Christus Koning", "christelijk", false, "de laatste zondag van het kerkelijk jaar");
            Voeg(lijst, c1.AddDays(-21), "Eerste Advent", "christelijk", false, "begin van de adventstijd en van het kerkelijk jaar");
            Voeg(lijst, c1.AddDays(-14), "Tweede Advent", "christelijk", false, "");
            Voeg(lijst, c1.AddDays(-7), "Derde Advent", "christelijk", false, "");
            Voeg(lijst, c1, "Vierde Advent", "christelijk", false, "");
            Voeg(lijst, new DateTime(jaar, 12, 6), "Sint-Nicolaas", "christelijk", false, "de naamdag van Sint-Nicolaas");
            Voeg(lijst, new DateTime(jaar, 12, 24), "Kerstavond", "christelijk", false, "");
            Voeg(lijst, kerst, "Eerste Kerstdag", "christelijk", true, "de geboorte van Jezus");
            Voeg(lijst, new DateTime(jaar, 12, 26), "Tweede Kerstdag", "christelijk", true, "");
            Voeg(lijst, new DateTime(jaar, 12, 28), "Onnozele Kinderen", "christelijk", false, "");

            // ---------- Joodse feestdagen ----------
            long j = JoodseKalender.JaarBeginnendIn(jaar) - 1;   // het lopende Joodse jaar
            // Months here are counted from Nisan (see Test), so month 7 is Tisjri. j, one less
            // than the year JaarBeginnendIn returns, supplies Toe Bisjvat through Tisja Beav; j2
            // supplies Rosj Hasjana onward. Test expects Pesach of 5786 on 2 April 2026 and Rosj
            // Hasjana of 5787 on 12 September 2026.
            long j2 = j + 1;                                      // het komende

            Joods(lijst, JoodseKalender.Datum(j, 11, 15), "Toe Bisjvat", "het nieuwjaar van de bomen");
            // Poerim is the 14th of whatever month LaatsteMaand gives as the year's last, so it
            // follows the year's month count.
            int laat = JoodseKalender.LaatsteMaand(j);
            Joods(lijst, JoodseKalender.Datum(j, laat, 14), "Poerim (Lotenfeest)", "het verhaal van Esther");
            DateTime pesach = JoodseKalender.Datum(j, 1, 15);
            // The end date in the text is seven days on, which is the eighth day counted
            // inclusively.
            Joods(lijst, pesach, "Pesach (Joods Paasfeest), eerste dag", "de uittocht uit Egypte; acht dagen, tot en met " + pesach.AddDays(7).ToString("d MMMM", NL));
            Joods(lijst, pesach.AddDays(7), "Pesach, laatste dag", "");
            Joods(lijst, JoodseKalender.Datum(j, 1, 27), "Jom Hasjoa", "herdenking van de Holocaust");
            DateTime atsmaoet = JoodseKalender.Datum(j, 2, 5);
            // 5 Iyar moves off the weekend to the preceding Thursday: a Friday goes back one day
            // and a Saturday back two. From 2004 a Monday moves to Tuesday. The entry is only
            // added from 1948.
            if (atsmaoet.DayOfWeek == DayOfWeek.Friday) atsmaoet = atsmaoet.AddDays(-1);
            else if (atsmaoet.DayOfWeek == DayOfWeek.Saturday) atsmaoet = atsmaoet.AddDays(-2);
            else if (atsmaoet.DayOfWeek == DayOfWeek.Monday && jaar >= 2004) atsmaoet = atsmaoet.AddDays(1);
            if (jaar >= 1948) Joods(lijst, atsmaoet, "Jom Ha'atsmaoet", "Onafhankelijkheidsdag van Israël");
            Joods(lijst, JoodseKalender.Datum(j, 2, 18), "Lag Ba'omer", "");
            Joods(lijst, JoodseKalender.Datum(j, 3, 6), "Sjavoeot (Wekenfeest)", "zeven weken na Pesach; twee dagen");
            Joods(lijst, JoodseKalender.Datum(j, 5, 9), "Tisja Beav", "treurdag om de verwoesting van de tempel");
            DateTime rh = JoodseKalender.Datum(j2, 7, 1);
            Joods(lijst, rh, "Rosj Hasjana (Joods Nieuwjaar), eerste dag", "begin van het Joodse jaar " + j2.ToString() + "; twee dagen");
            Joods(lijst, rh.AddDays(1), "Rosj Hasjana, tweede dag", "");
            Joods(lijst, JoodseKalender.Datum(j2, 7, 10), "Jom Kipoer (Grote Verzoendag)", "vasten en gebed");
            DateTime soekot = JoodseKalender.Datum(j2, 7, 15);
            Joods(lijst, soekot, "Soekot (Loofhuttenfeest), eerste dag", "zeven dagen, tot en met " + soekot.AddDays(6).ToString("d MMMM", NL));
            Joods(lijst, JoodseKalender.Datum(j2, 7, 22), "Sjemini Atseret", "");
            Joods(lijst, JoodseKalender.Datum(j2, 7, 23), "Simchat Tora", "vreugde van de Wet");
            DateTime chanoeka = JoodseKalender.Datum(j2, 9, 25);
            // When the eighth day falls in the next Gregorian year, that year is appended to the
            // text. For example, a Chanoeka starting 28 December ends on 4 January of the
            // following year.
            Joods(lijst, chanoeka, "Chanoeka (Lichtfeest), eerste dag", "acht dagen, tot en met " + chanoeka.AddDays(7).ToString("d MMMM", NL) + (chanoeka.AddDays(7).Year != jaar ? " " + chanoeka.AddDays(7).Year.ToString() : ""));

            // Sorts by date only. List.Sort is not stable, so holidays that share a date can come
            // out in any relative order, and OpDag joins their names in that order.
            lijst.Sort(delegate (Feestdag a, Feestdag b) { return a.Datum.CompareTo(b.Datum); });
            return lijst;
        }

        // De datum in woorden.
        private static string Dag(DateTime d)
        {
            // De Nederlandse datum is de norm; de Engelse als Engels aanstaat.
            return Engels.Aan ? d.ToString("dddd, MMMM d, yyyy", Engels.EN) : d.ToString("dddd d MMMM yyyy", NL);
        }

        private static string Regel(Feestdag f, bool metJaar)
        {
            // metJaar drops the year in the year overview, whose heading already names it, and
            // keeps it in lists that can cross into the next year.
            string datum = Engels.Aan
                ? f.Datum.ToString(metJaar ? "dddd, MMMM d, yyyy" : "dddd, MMMM d", Engels.EN)
                : f.Datum.ToString(metJaar ? "dddd d MMMM yyyy" : "dddd d MMMM", NL);
            // nl-NL day names are lowercase, so the first character is raised, turning "donderdag
            // 14 mei" into "Donderdag 14 mei". A format that starts with the weekday is never
            // empty.
            datum = char.ToUpper(datum[0]) + datum.Substring(1);
            string s = datum + ": " + f.Naam;
            if (f.Vrij) s += Engels.T(" (vrije dag)", " (public holiday)");
            if (f.Avond) s += Engels.T(" (begint de avond ervoor)", " (begins the evening before)");
            // Needs Uitleg to be non-null; every entry made in VanJaar passes a string, often
            // empty.
            if (f.Uitleg.Length > 0) s += " - " + f.Uitleg;
            return s;
        }

        /// <summary>
        /// Heading text for each filter kind; null or an unknown kind gives the general word.
        /// </summary>
        private static string SoortNaam(string soort)
        {
            if (soort == "joods") return Engels.T("Joodse feestdagen", "Jewish holidays");
            if (soort == "christelijk") return Engels.T("christelijke feestdagen", "Christian holidays");
            if (soort == "nl") return Engels.T("Nederlandse feest- en gedenkdagen", "Dutch holidays and commemorations");
            if (soort == "vrij") return Engels.T("officiële vrije dagen", "public holidays");
            return Engels.T("feestdagen", "holidays");
        }

        // ---------- Aanroepen van buitenaf ----------

        // De namen van de feestdagen op een datum, of leeg.
        public static string OpDag(DateTime d)
        {
            // An out-of-range year gives the same empty string as a day without holidays.
            if (!GoedJaar(d.Year)) return "";
            List<string> namen = new List<string>();
            // Rebuilds the whole year and compares against d.Date, so any time of day in d is
            // ignored. Several holidays on one day are joined with commas.
            foreach (Feestdag f in VanJaar(d.Year))
                if (f.Datum == d.Date) namen.Add(f.Naam + (f.Avond ? Engels.T(" (Joods, begon de avond ervoor)", " (Jewish, began the evening before)") : ""));
            return namen.Count == 0 ? "" : String.Join(", ", namen.ToArray());
        }

        // ---------- Het praatje: Wat is de volgende Koningsdag? ----------

        // De woorden die een feestdag noemen, ook in andere spellingen en in het Engels.
        private static readonly string[] FeestWoorden = {
            "pasen", "paasdag", "paas", "pinksteren", "pinksterdag", "hemelvaart", "hemelvaartsdag",
            "kerst", "kerstmis", "kerstdag", "kerstavond", "goede vrijdag", "witte donderdag",
            "palmzondag", "palmpasen", "aswoensdag", "carnaval", "vastenavond", "driekoningen",
            "maria lichtmis", "lichtmis", "allerheiligen", "allerzielen", "hervormingsdag",
            "advent", "sacramentsdag", "drievuldigheid", "biddag", "dankdag", "sint maarten",
            "sint nicolaas", "sinterklaas", "pakjesavond", "koningsdag", "koninginnedag",
            "bevrijdingsdag", "dodenherdenking", "prinsjesdag", "moederdag", "vaderdag",
            "dierendag", "valentijn", "valentijnsdag", "veteranendag", "keti koti",
            "nieuwjaar", "nieuwjaarsdag", "oudjaar", "oudjaarsdag", "oud en nieuw", "dag van de arbeid",
            "onnozele kinderen", "christus koning", "johannes de doper", "maria tenhemelopneming",
            "beloken pasen", "stille zaterdag", "rosj hasjana", "rosh hashana", "joods nieuwjaar",
            "jom kipoer", "jom kippoer", "yom kippur", "grote verzoendag", "soekot", "sukkot",
            "loofhuttenfeest", "simchat tora", "sjemini atseret", "chanoeka", "chanukah", "hanukkah",
            "lichtfeest", "toe bisjvat", "poerim", "purim", "lotenfeest", "pesach", "pesaj",
            "joods paasfeest", "jom hasjoa", "jom ha atsmaoet", "lag ba omer", "sjavoeot", "shavuot",
            "wekenfeest", "tisja beav",
            "easter", "pentecost", "whitsun", "ascension", "christmas", "good friday",
            "ash wednesday", "epiphany", "all saints", "king s day", "liberation day",
            "mother s day", "father s day", "new year", "passover", "hanukkah"
        };

        // Is het praatje hierover?
        // Weer, mail, radio, agenda: dáár gaat het niet over.
        // "Wanneer" bij elkaar met zo'n woord: "wanneer is de volgende Pinksterdag?"
        // en "op welke dag valt Hemelvaart?" en "welke datum heeft Bevrijdingsdag?".
        public static bool Herken(Vraag v)
        {
            // The Dutch text and the English field are searched together, so a keyword in either
            // one counts.
            string t = (v.T + " " + v.Engels).Trim();
            // Exclusions are tested first, so "zet kerst in de agenda" returns false even though
            // it names a holiday.
            if (Regex.IsMatch(t, @"\b(?:weer|weerbericht|mail|radio|zender|agenda|afspraak|map|mappen|bijbel|lees|zet|speel|open|herinner|timer)\b")) return false;
            // A general holiday word is enough on its own; no question word is needed.
            if (Regex.IsMatch(t, @"\b(?:feestdag|feestdagen|feesten|gedenkdag|gedenkdagen|vrije dagen|vrije dag|holiday|holidays)\b")) return true;
            // Een vraag naar een datum (wanneer, op welke dag, welke datum) met de
            // naam van een feestdag.
            if (Regex.IsMatch(t, @"^(?:wanneer|wanneer is|wanneer valt|wanneer begint|op welke dag|welke dag|welke datum|when|when is|what day)\b"))
                foreach (string w in FeestWoorden)
                    if (Regex.IsMatch(t, @"\b" + Regex.Escape(w) + @"\b")) return true;
            // "wat is er op" (een datum), "wat is er morgen", "wat is er vandaag".
            if (Regex.IsMatch(t, @"^(?:wat is er|wat valt er|wat is het)\s+(?:op|morgen|vandaag)\b")) return true;
            return false;
        }

        public static Antwoord Doe(Vraag v)
        {
            // Uses the same combined text as Herken, so both methods read the question alike.
            string t = (v.T + " " + v.Engels).Trim();
            // Today at midnight, so f.Datum >= nu includes today's holidays, and f.Datum < nu
            // means strictly earlier days.
            DateTime nu = DateTime.Today;

            // The first match wins in this order, so a question naming both Jewish and Christian
            // gets the Jewish filter; null means no filter. The vrij pattern has no closing word
            // boundary, so "public holidays" also matches.
            string soort =
                Regex.IsMatch(t, @"\b(?:joods|joodse|jewish)\b") ? "joods" :
                Regex.IsMatch(t, @"\b(?:christelijk|christelijke|kerkelijk|kerkelijke|christian)\b") ? "christelijk" :
                Regex.IsMatch(t, @"\b(?:nederlands|nederlandse|nationale|dutch)\b") ? "nl" :
                Regex.IsMatch(t, @"\b(?:vrije dag|vrije dagen|officiële|officiele|public holiday)") ? "vrij" : null;

            // De gevraagde datum: vandaag, morgen, overmorgen of een genoemde datum.
            int van =
                Regex.IsMatch(t, @"\b(?:overmorgen|day after tomorrow)\b") ? 2 :
                Regex.IsMatch(t, @"\b(?:morgen|tomorrow)\b") ? 1 :
                Regex.IsMatch(t, @"\b(?:vandaag|today)\b") ? 0 : int.MinValue;
            // "overmorgen" is tested before "morgen" because "day after tomorrow" also contains
            // "tomorrow". int.MinValue means no relative word was found, and only then is a date
            // read from the raw text by Weken.LeesDatum.
            DateTime? gevraagd = van != int.MinValue ? nu.AddDays(van) : Weken.LeesDatum(v.Ruw);
            // A date read from the text is kept only if the raw text shows a number followed by a
            // separator, or a month name; relative words skip this check. English month names that
            // equal the Dutch ones (april, september, november, december) are covered by the Dutch
            // entries.
            if (gevraagd != null && !Regex.IsMatch(v.Ruw, @"\d{1,2}[-/. ]|\b(?:januari|februari|maart|april|mei|juni|juli|augustus|september|oktober|november|december|january|february|march|may|june|july|august|october)\b", RegexOptions.IgnoreCase) && van == int.MinValue)
                gevraagd = null;

            // ---------- Welke/wat/is het + datum: wat valt op die dag ----------
            if (gevraagd != null && Regex.IsMatch(t, @"\b(?:welke|wat|is het|is er|valt|which|what|is it)\b") && !Regex.IsMatch(t, @"\b(?:volgende|next)\b"))
            {
                // This path needs a date, a question word, and no "volgende"/"next"; those last
                // questions go to the next path. A date outside 1930-3000 gets the range message.
                if (!GoedJaar(gevraagd.Value.Year)) return BuitenBereik();
                string wat = OpDag(gevraagd.Value);
                string wanneer = Dag(gevraagd.Value);
                wanneer = char.ToUpper(wanneer[0]) + wanneer.Substring(1);
                if (wat.Length == 0)
                {
                    // When nothing falls on that date, the answer names the next holiday of the
                    // asked kind strictly after it.
                    Feestdag volgende = Volgende(gevraagd.Value, soort);
                    return Antwoord.Info(Engels.T(
                        wanneer + " is geen feestdag. De volgende is " + volgende.Naam + ", op " + Dag(volgende.Datum) + ".",
                        wanneer + " is not a holiday. The next one is " + volgende.Naam + ", on " + Dag(volgende.Datum) + "."));
                }
                return Antwoord.Info(Engels.T(wanneer + ": " + wat + ".", wanneer + ": " + wat + "."));
            }

            // ---------- Volgende-vragen: de eerstvolgende feestdagen ----------
            if (Regex.IsMatch(t, @"\b(?:volgende|eerstvolgende|komende|next|upcoming)\b"))
            {
                // De eerste vijf vanaf vandaag, de dag zelf meegerekend.
                List<Feestdag> gevonden = new List<Feestdag>();
                // Years are appended in order and each year's list is sorted, so the first matches
                // from today on are the earliest ones. In 3000 only that year is searched, so
                // fewer than five may be listed.
                foreach (Feestdag f in Alles(nu.Year, nu.Year + 1))
                {
                    if (f.Datum >= nu && (soort == null || Past(f, soort))) gevonden.Add(f);
                    // Stops as soon as the fifth match has been added.
                    if (gevonden.Count >= 5) break;
                }
                StringBuilder u = new StringBuilder(Engels.T(
                    "De volgende " + SoortNaam(soort) + ":",
                    "The next " + SoortNaam(soort) + ":")).Append("\r\n");
                // Dates include the year because this list can run into next year.
                foreach (Feestdag f in gevonden) u.Append("- ").Append(Regel(f, true)).Append("\r\n");
                return Antwoord.Info(u.ToString().TrimEnd());
            }

            // ---------- Welk jaar ----------
            Match mj = Regex.Match(t, @"\b(\d{4})\b");
            // Takes the first four-digit number as the year; "volgend jaar"/"next year" then
            // overrides it.
            int jaar = mj.Success ? int.Parse(mj.Groups[1].Value) : nu.Year;
            if (Regex.IsMatch(t, @"\b(?:volgend jaar|next year)\b")) jaar = nu.Year + 1;
            if (!GoedJaar(jaar)) return BuitenBereik();

            // ---------- Welke feestdag wordt bedoeld ----------
            string gekozen = null;
            // The longest matching word wins, and equal lengths keep the earlier word, so "beloken
            // pasen" beats "pasen" and "kerstavond" beats "kerst".
            foreach (string w in FeestWoorden)
            {
                if (Regex.IsMatch(t, @"\b" + Regex.Escape(w) + @"\b"))
                {
                    if (gekozen == null || w.Length > gekozen.Length) gekozen = w;
                }
            }

            if (gekozen != null)
            {
                // De dagen van dat jaar; is het dit jaar al geweest, dan ook die van volgend jaar.
                List<Feestdag> treffers = new List<Feestdag>();
                foreach (Feestdag f in VanJaar(jaar))
                    if (Lijkt(f.Naam, gekozen)) treffers.Add(f);
                if (treffers.Count == 0)
                    return Antwoord.Info(Engels.T("Die feestdag ken ik niet.", "I don't know that holiday."));
                // Next year's dates are added only when no four-digit year was given and the
                // latest match, the last in the sorted list, is before today. Asked on 26
                // December, Tweede Kerstdag is today, not earlier, so nothing is added. With
                // "volgend jaar" the matches lie ahead, so this stays false.
                bool geweest = !mj.Success && treffers[treffers.Count - 1].Datum < nu;
                StringBuilder sb = new StringBuilder();
                foreach (Feestdag f in treffers) sb.Append(Regel(f, true)).Append("\r\n");
                if (geweest)
                {
                    sb.Append(Engels.T("Dat is al geweest. Volgend jaar:", "That has passed. Next year:")).Append("\r\n");
                    foreach (Feestdag f in VanJaar(jaar + 1))
                        if (Lijkt(f.Naam, gekozen)) sb.Append(Regel(f, true)).Append("\r\n");
                }
                return Antwoord.Info(sb.ToString().TrimEnd());
            }

            // ---------- Overzicht: de feestdagen van dat jaar ----------
            List<Feestdag> lijst = VanJaar(jaar);
            StringBuilder s = new StringBuilder();
            s.Append(Engels.T(
                "De " + SoortNaam(soort) + " van " + jaar + ":",
                "The " + SoortNaam(soort) + " of " + jaar + ":")).Append("\r\n");
            int aantal = 0;
            foreach (Feestdag f in lijst)
            {
                if (soort != null && !Past(f, soort)) continue;
                s.Append(Regel(f, false)).Append("\r\n");
                aantal++;
            }
            if (soort == null)
                s.Append(Engels.T(
                    "Zeg ook: Nederlandse feestdagen, christelijke feestdagen, Joodse feestdagen, of vrije dagen " + jaar + ".",
                    "Also say: Dutch holidays, Christian holidays, Jewish holidays, or public holidays " + jaar + "."));
            return Antwoord.Info(s.ToString().TrimEnd());
        }

        // Telt de feestdag mee bij de gekozen soort.
        private static bool Past(Feestdag f, string soort)
        {
            // "vrij" crosses kinds, so Eerste Paasdag (christelijk) and Koningsdag (nl) both
            // count, while the other kinds compare Soort exactly.
            if (soort == "vrij") return f.Vrij;
            return f.Soort == soort;
        }

        // Past een woord (ook een andere spelling of het Engels) bij de naam van een feestdag.
        private static bool Lijkt(string naam, string woord)
        {
            // Only the holiday name goes through Hulpjes.Normaliseer; the word comes straight from
            // FeestWoorden.
            string n = Hulpjes.Normaliseer(naam);
            string w = woord;
            string[,] alias = {
                {"kerst","kerstdag"},{"kerstmis","kerstdag"},{"paas","paasdag"},{"pasen","paasdag"},
                {"pinksteren","pinksterdag"},{"hemelvaart","hemelvaartsdag"},{"sinterklaas","sinterklaasavond"},
                {"nieuwjaar","nieuwjaarsdag"},{"oudjaar","oudjaarsdag"},{"oud en nieuw","oudjaarsdag"},
                {"valentijn","valentijnsdag"},{"lichtmis","maria lichtmis"},{"palmpasen","palmzondag"},
                {"vastenavond","carnaval"},{"drievuldigheid","drievuldigheidszondag"},
                {"christus koning","christus koning"},{"joods nieuwjaar","rosj hasjana"},{"rosh hashana","rosj hasjana"},
                {"jom kippoer","jom kipoer"},{"yom kippur","jom kipoer"},{"grote verzoendag","jom kipoer"},
                {"sukkot","soekot"},{"loofhuttenfeest","soekot"},{"chanukah","chanoeka"},{"hanukkah","chanoeka"},
                {"lichtfeest","chanoeka"},{"purim","poerim"},{"lotenfeest","poerim"},{"pesaj","pesach"},
                {"joods paasfeest","pesach"},{"jom ha atsmaoet","jom ha atsmaoet"},{"lag ba omer","lag ba omer"},
                {"shavuot","sjavoeot"},{"wekenfeest","sjavoeot"},
                {"easter","paasdag"},{"pentecost","pinksterdag"},{"whitsun","pinksterdag"},{"ascension","hemelvaartsdag"},{"christmas","kerstdag"},{"good friday","goede vrijdag"},{"ash wednesday","aswoensdag"},{"epiphany","driekoningen"},{"all saints","allerheiligen"},{"king s day","koningsdag"},{"liberation day","bevrijdingsdag"},{"mother s day","moederdag"},{"father s day","vaderdag"},{"new year","nieuwjaarsdag"},{"passover","pesach"},{"sint nicolaas","sint nicolaas"},{"sint maarten","sint maarten"}
            };
            // Maps a list word to the fragment that the holiday names carry, so "kerst" is looked
            // for as "kerstdag" and can match both Christmas days but not Kerstavond. Words
            // without a row are used as they are.
            for (int i = 0; i < alias.GetLength(0); i++)
                if (w == alias[i, 0]) w = alias[i, 1];
            // "pasen" omvat niet "beloken pasen":
            if (w == "paasdag") return n.Contains("paasdag") && !n.Contains("beloken");
            if (w == "kerstdag") return n.Contains("kerstdag");
            // A plain substring test, so one word can match several names, and each match becomes
            // its own line in Doe.
            return n.Contains(w);
        }

        // Alle feestdagen van een reeks jaren, zolang die binnen het bereik vallen.
        private static List<Feestdag> Alles(int van, int tot)
        {
            List<Feestdag> all = new List<Feestdag>();
            // Stops at the first year outside 1930-3000. A span running past 3000 keeps only its
            // in-range years, and one starting outside the range returns an empty list.
            for (int j = van; j <= tot && GoedJaar(j); j++) all.AddRange(VanJaar(j));
            return all;
        }

        // De eerstvolgende feestdag van die soort na een dag (nooit dezelfde dag).
        private static Feestdag Volgende(DateTime na, string soort)
        {
            // Only strictly later dates count, so a holiday on na itself is never returned.
            foreach (Feestdag f in Alles(na.Year, na.Year + 1))
                if (f.Datum > na && (soort == null || Past(f, soort))) return f;
            // When nothing later is found in the searched years, for example after the last
            // holiday of 3000, the first entry of na's own year is returned. VanJaar always adds
            // entries, so index 0 exists.
            return VanJaar(na.Year)[0];
        }

        private static Antwoord BuitenBereik()
        {
            // The message names the same range that GoodJaar enforces.
            return Antwoord.Info(Engels.T(
                "Ik ken de feestdagen van 1930 tot en met 3000.",
                "I know the holidays from 1930 to 3000."));
        }

        // ---------- Zelfcontrole ----------

        public static int Test(string uitvoer)
        {
            // Runs the self-checks, writes a report to the given path, and returns 0 when
            // everything passes and 1 otherwise.
            StringBuilder sb = new StringBuilder();
            int fouten = 0;
            // Known Easter dates, including the range ends 1930 and 3000.
            Controleer(sb, ref fouten, "Pasen 2026", Pasen(2026), new DateTime(2026, 4, 5));
            Controleer(sb, ref fouten, "Pasen 2030", Pasen(2030), new DateTime(2030, 4, 21));
            Controleer(sb, ref fouten, "Pasen 1930", Pasen(1930), new DateTime(1930, 4, 20));
            Controleer(sb, ref fouten, "Pasen 3000", Pasen(3000), new DateTime(3000, 4, 13));
            // Jewish checks use months counted from Nisan: 7 is Tisjri, 9 Kislev and 1 Nisan.
            Controleer(sb, ref fouten, "Rosj Hasjana 5787", JoodseKalender.Datum(5787, 7, 1), new DateTime(2026, 9, 12));
            Controleer(sb, ref fouten, "Jom Kipoer 5787", JoodseKalender.Datum(5787, 7, 10), new DateTime(2026, 9, 21));
            Controleer(sb, ref fouten, "Pesach 5786", JoodseKalender.Datum(5786, 1, 15), new DateTime(2026, 4, 2));
            Controleer(sb, ref fouten, "Chanoeka 5787", JoodseKalender.Datum(5787, 9, 25), new DateTime(2026, 12, 5));
            Controleer(sb, ref fouten, "Poerim 5786", JoodseKalender.Datum(5786, JoodseKalender.LaatsteMaand(5786), 14), new DateTime(2026, 3, 3));
            Controleer(sb, ref fouten, "Rosj Hasjana 5691 (1930)", JoodseKalender.Datum(5691, 7, 1), new DateTime(1930, 9, 23));

            // De Joodse kalender vergeleken met die van Windows, dag voor dag.
            HebrewCalendar hc = new HebrewCalendar();
            int afwijkingen = 0;
            // Goes day by day from 1930 up to, but not including, 29 September 2239, where
            // HebrewCalendar's supported range ends.
            for (DateTime d = new DateTime(1930, 1, 1); d < new DateTime(2239, 9, 29); d = d.AddDays(1))
            {
                int jaar = hc.GetYear(d), maand = hc.GetMonth(d), dag = hc.GetDayOfMonth(d);
                // JoodseKalender telt de maanden vanaf Nisan, HebrewCalendar vanaf Tisjri.
                int volgens = hc.IsLeapYear(jaar) ? (maand <= 6 ? maand + 6 : maand == 7 ? 13 : maand - 7)
                                                  : (maand + 5) % 12 + 1;
                if (JoodseKalender.Datum(jaar, volgens, dag) != d)
                {
                    afwijkingen++;
                    // Every deviation is counted but only the first three are written; any number
                    // of deviations adds a single failure.
                    if (afwijkingen <= 3) sb.Append("  afwijking op ").Append(d.ToString("yyyy-MM-dd")).Append("\r\n");
                }
            }
            if (afwijkingen > 0) fouten++;
            sb.Append(afwijkingen == 0 ? "GOED  " : "FOUT  ").Append("Joodse kalender gelijk aan die van Windows, 1930-2239 (").Append(afwijkingen).Append(" afwijkingen)\r\n");

            // Alle jaren moeten zonder fouten te bouwen zijn.
            int totaal = 0;
            // Builds every year in range. An exception from any year, such as an invalid DateTime,
            // ends the loop and records one failure with its message.
            try { for (int jaar = 1930; jaar <= 3000; jaar++) totaal += VanJaar(jaar).Count; sb.Append("GOED  alle jaren 1930-3000: ").Append(totaal).Append(" feestdagen\r\n"); }
            catch (Exception e) { fouten++; sb.Append("FOUT  lijst maken: ").Append(e.Message).Append("\r\n"); }

            // Waarop komt welke Koningsdag? Willem-Alexander: 27 april.
            sb.Append("Koningsdag 2026: ").Append(OpDag(new DateTime(2026, 4, 27))).Append("\r\n");
            // The label names Sunday 27 April 2025, but the date passed is 26 April, where the
            // Saturday shift puts Koningsdag.
            sb.Append("27 april 2025 (zondag): ").Append(OpDag(new DateTime(2025, 4, 26))).Append("\r\n");

            sb.Append(fouten == 0 ? "Alles goed." : fouten + " fout(en).").Append("\r\n");
            // UTF8Encoding(true) writes a byte order mark, and an existing file is overwritten.
            File.WriteAllText(uitvoer, sb.ToString(), new UTF8Encoding(true));
            return fouten == 0 ? 0 : 1;
        }

        private static void Controleer(StringBuilder sb, ref int fouten, string wat, DateTime is_, DateTime moet)
        {
            // Exact DateTime equality, so time parts count too; every value compared here is a
            // midnight date.
            bool goed = is_ == moet;
            if (!goed) fouten++;
            sb.Append(goed ? "GOED  " : "FOUT  ").Append(wat).Append(": ").Append(is_.ToString("yyyy-MM-dd"));
            if (!goed) sb.Append(" (moet: ").Append(moet.ToString("yyyy-MM-dd")).Append(")");
            sb.Append("\r\n");
        }
    }
}
