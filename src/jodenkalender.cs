using System;

namespace BeldeRel
{
    /// <summary>Een joodse feestdag.</summary>
    internal class Feestdag
    {
        public DateTime Datum;
        public string Naam;
        public string Soort;
        public bool Vrij;
        public bool Avond;

        public string Uitleg;
    }

    /// <summary>De joodse kalender.</summary>
    /// <remarks>
    ///   Een dag is een vast getal (1 januari 1 is 1). Schrikkeljaren hebben dertien maanden,
    ///   en een jaar heeft 353-355 of 383-385 dagen.
    /// </remarks>
    internal static class JoodseKalender
    {
        /// <summary>Het nulpunt van de joodse telling, als vast getal.</summary>
        private const long Epoch = -1373427;

        // ---- vast getal <-> datum ----

        /// <summary>De dag als vast getal: 1 januari 1 is 1.</summary>
        public static long Vast(DateTime d) { return (long)(d.Date - new DateTime(1, 1, 1)).TotalDays + 1; }
        /// <summary>
        /// This is the reverse of Vast. Fixed day 1 is 1 January of year 1.
        /// </summary>
        public static DateTime Datum(long vast) { return new DateTime(1, 1, 1).AddDays(vast - 1); }

        // ---- het jaar ----

        /// <summary>Een schrikkeljaar heeft dertien maanden.</summary>
        public static bool Schrikkeljaar(long jaar) { return (7 * jaar + 1) % 19 < 7; }

        public static int LaatsteMaand(long jaar) { return Schrikkeljaar(jaar) ? 13 : 12; }

        /// <summary>Het aantal dagen vóór het nieuwe jaar, nog zonder correctie.</summary>
        private static long VerstrekenDagen(long jaar)
        {
            // The number of months that have passed before the year, following the 19-year cycle
            // of 235 months.
            long maanden = (235 * jaar - 234) / 19;
            // The parts of an hour that have passed; 25920 parts make up one day.
            long ruw = 12084 + 13753 * maanden;
            long dagen = 29 * maanden + ruw / 25920;
            // Moves the new year by one day when (3 × (days + 1)) % 7 is below 3, so it never
            // lands on one of those weekdays.
            return (3 * (dagen + 1)) % 7 >= 3 ? dagen : dagen + 1;
        }

        /// <summary>Het aantal dagen (0, 1 of 2) dat het nieuwe jaar wordt uitgesteld.</summary>
        private static long Correctie(long jaar)
        {
            long verstreken = VerstrekenDagen(jaar - 1);
            long eigen = VerstrekenDagen(jaar);
            // These checks keep the year length within 353–355 or 383–385 days. A following year
            // of 356 days delays this year by 2 days, and a previous year of 382 days delays it by
            // 1.
            if (VerstrekenDagen(jaar + 1) - eigen == 356) return 2;
            if (eigen - verstreken == 382) return 1;
            return 0;
        }

        /// <summary>De dag van 1 Tishrei van joodse jaar <paramref name="jaar"/>.</summary>
        public static long Nieuwjaar(long jaar) { return Epoch + VerstrekenDagen(jaar) + Correctie(jaar); }

        public static long DagenInJaar(long jaar) { return Nieuwjaar(jaar + 1) - Nieuwjaar(jaar); }

        public static int DagenInMaand(long jaar, int maand)
        {
            long d = DagenInJaar(jaar);
            // A 355/385-day year gives month 8 thirty days, and a 353/383-day year gives month 9
            // twenty-nine days. All other years keep 29 and 30.
            bool langeJaar = (d == 355 || d == 385), korteJaar = (d == 353 || d == 383);
            switch (maand)
            {
                case 2: case 4: case 6: case 10: case 13: return 29;
                case 12: if (!Schrikkeljaar(jaar)) return 29; break;
                case 8: if (!langeJaar) return 29; break;
                case 9: if (korteJaar) return 29; break;
            }
            return 30;
        }

        public static long VastVanJoods(long jaar, int maand, int dag)
        {
            long vast = Nieuwjaar(jaar) + dag - 1;
            // The year starts at month 7 (Tishrei). Months 1 to 6 come after the months from 7 up
            // to the last month, so these are counted first.
            if (maand < 7)
            {
                for (int m = 7; m <= LaatsteMaand(jaar); m++) vast += DagenInMaand(jaar, m);
                for (int m = 1; m < maand; m++) vast += DagenInMaand(jaar, m);
            }
            else
            {
                for (int m = 7; m < maand; m++) vast += DagenInMaand(jaar, m);
            }
            return vast;
        }

        public static DateTime Datum(long jaar, int maand, int dag) { return Datum(VastVanJoods(jaar, maand, dag)); }

        /// <summary>Het joodse jaar dat bij een gregoriaans jaar hoort.</summary>
        public static long JaarBeginnendIn(int gregoriaansJaar) { return gregoriaansJaar + 3761; }
    }
}
