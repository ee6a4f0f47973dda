using System;
using System.Threading;
using Xunit;

namespace BeldeRel.Tests
{
    /// <summary>Vangt wat Maatje op de achtergrond zegt (Hulpjes.InAchtergrond), voor de internettests.</summary>
    internal static class Achtergrond
    {
        /// <summary>
        /// Begrijpt de zin, doet het antwoord en wacht op wat er daarna op de achtergrond gezegd wordt
        /// (met welke: op het eerste bericht dat daaraan voldoet; de speler kan tussendoor zijn fout melden).
        /// </summary>
        public static string Melding(string zin, Func<string, bool> welke = null)
        {
            Antwoord a = Functies.Begrijp(zin);
            Assert.NotNull(a.Doe);
            string gezegd = null;
            var klaar = new ManualResetEvent(false);
            Action<string> oud = Hulpjes.Melder;
            Hulpjes.Melder = t => { if (welke == null || welke(t)) { gezegd = t; klaar.Set(); } };
            try
            {
                a.Doe();
                klaar.WaitOne(TimeSpan.FromSeconds(30));
                return gezegd;
            }
            finally { Hulpjes.Melder = oud; }
        }
    }
}
