using System;
using System.Threading;
using Xunit;

namespace BeldeRel.Tests
{
    /// <summary>Catches what Maatje says in the background (Hulpjes.InAchtergrond), for the internet tests.</summary>
    internal static class Achtergrond
    {
        /// <summary>
        /// Understands the sentence, does the answer and waits for what is said next in the background
        /// (with welke: for the first message that matches it; the player may report its error in between).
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
