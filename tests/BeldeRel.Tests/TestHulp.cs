using System;
using Xunit;

// Instellingen, MAATJE_INTERNET en de functielijst zijn gedeeld: de tests draaien na elkaar.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeldeRel.Tests
{
    /// <summary>Gedeelde hulp voor de tests: de internetvervanger en Maatje's antwoord op een zin.</summary>
    internal static class TestHulp
    {
        private static Vervanger.Server server;

        /// <summary>Start (eenmalig) de internetvervanger en wijst Maatje erheen met MAATJE_INTERNET.</summary>
        public static string Internet()
        {
            if (server == null) server = new Vervanger.Server(Vervanger.Server.VrijePoort());
            Environment.SetEnvironmentVariable("MAATJE_INTERNET", server.Adres);
            return server.Adres;
        }

        /// <summary>Zonder internet: MAATJE_INTERNET wijst naar een poort waar niets luistert.</summary>
        public static void GeenInternet()
        {
            Environment.SetEnvironmentVariable("MAATJE_INTERNET", "http://127.0.0.1:" + Vervanger.Server.VrijePoort());
        }

        /// <summary>De tekst van Maatje's antwoord, zoals --test-begrijp hem schrijft.</summary>
        public static string Zeg(string zin)
        {
            Antwoord a = Functies.Begrijp(zin);
            return a == null ? null : a.Tekst;
        }
    }
}
