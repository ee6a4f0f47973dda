/*
 * Drives Maatje's calendar features end to end through Functies.Begrijp: adding, reading, moving
 * and deleting appointments in the built-in calendar, and linking Google Calendar through a
 * browser redirect. The constructor gives each test an empty agenda.txt, no standard calendar and
 * Google unlinked. Dispose writes back the list and settings that were read into the fields at
 * construction, puts back the browser opener and clears Melder. Doe is the shared step: understand
 * a sentence, optionally check the question Maatje asks first, then run the action and return the
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace BeldeRel.Tests
{
    // The calendars behind P17-P26: Maatje's own calendar (without Outlook, as here) and Google Calendar via the stand-in.
    public class AgendaTests : IDisposable
    {
        /// <summary>
        /// Read before the constructor empties the list, so Dispose can write the old appointments
        /// back.
        /// </summary>
        private readonly List<string[]> oudeAgenda = Hulpjes.LeesLijst("agenda.txt");
        private readonly string oudeStandaard = Hulpjes.Instelling("standaardagenda", null);
        private readonly string oudeClient = Hulpjes.Instelling("googleclientid", null);

        public AgendaTests()
        {
            // Each test sees only what it adds itself; Ontkoppel also makes sure Google starts
            // unlinked.
            Hulpjes.SchrijfLijst("agenda.txt", new List<string[]>());
            Hulpjes.ZetInstelling("standaardagenda", null);
            GoogleAgenda.Ontkoppel();
        }

        public void Dispose()
        {
            GoogleAgenda.Ontkoppel();
            // OpenInBrowser and Melder are static and the Google test replaces both with lambdas
            // that capture its locals, so they are reset here for later tests.
            GoogleAgenda.OpenInBrowser = u => Hulpjes.Start(u);
            Hulpjes.Melder = null;
            Hulpjes.SchrijfLijst("agenda.txt", oudeAgenda);
            Hulpjes.ZetInstelling("standaardagenda", oudeStandaard);
            Hulpjes.ZetInstelling("googleclientid", oudeClient);
        }

        // What Maatje says, and after "yes" what he does.
        private static string Doe(string zin, string voorstel = null)
        {
            // A null answer fails here, with a clear message, rather than as a
            // NullReferenceException further down.
            Antwoord a = Functies.Begrijp(zin);
            Assert.NotNull(a);
            // With a proposal given, the answer must be a question with exactly that text; the
            // text is the failure message, so a mismatch shows what Maatje said.
            if (voorstel != null) { Assert.True(a.MoetVragen, a.Tekst); Assert.Equal(voorstel, a.Tekst); }
            Assert.NotNull(a.Doe);
            // Calling Doe stands for the user answering yes; its return value is what Maatje says
            // afterwards.
            return a.Doe();
        }

        private static DateTime Vrijdag()
        {
            // Starting from tomorrow means the result is never today: on a Friday it returns the
            // Friday a week later, on a Wednesday the day after tomorrow.
            DateTime d = DateTime.Today.AddDays(1);
            while (d.DayOfWeek != DayOfWeek.Friday) d = d.AddDays(1);
            return d;
        }

        [Fact]
        public void EigenAgendaMakenLezenVerplaatsenVerwijderen()
        {
            // A start time with no end gives one hour, 10:00 to 11:00, plus a 15-minute reminder.
            Assert.Equal("Klaar! Tandarts staat in je eigen agenda in Maatje.",
                Doe("zet in mijn agenda: tandarts morgen om 10 uur", "Ik zet in je eigen agenda in Maatje: Tandarts, morgen van 10:00 tot 11:00. Je krijgt 15 minuten van tevoren een herinnering."));
            Assert.Equal("Je hebt morgen 1 afspraak:\r\n- van 10:00 tot 11:00: Tandarts", Doe("wat staat er morgen in mijn agenda"));
            Assert.Equal("Je hebt morgen 1 afspraak:\r\n- van 10:00 tot 11:00: Tandarts", Doe("heb ik morgen iets in mijn agenda"));
            Assert.Equal("Je volgende afspraak is morgen van 10:00 tot 11:00: Tandarts.", Doe("wat is mijn volgende afspraak"));

            // Moving keeps the one-hour length, so 11 uur becomes 11:00-12:00; the eight-day read
            // covers tomorrow and any Vrijdag() result, which is at most seven days ahead.
            Doe("verplaats de afspraak tandarts naar vrijdag om 11 uur");
            List<Afspraak> l = Agendas.Eigen.Lees(DateTime.Today, DateTime.Today.AddDays(8));
            Assert.Single(l);
            Assert.Equal(Vrijdag().AddHours(11), l[0].Start);
            Assert.Equal(Vrijdag().AddHours(12), l[0].Eind);

            Doe("verwijder de afspraak tandarts");
            Assert.Equal("Je hebt de komende 90 dagen geen afspraken.", Doe("wat is mijn volgende afspraak"));
            Assert.Equal("Ik lees je afspraken uit: je eigen agenda in Maatje. Nieuwe afspraken zet ik in je eigen agenda in Maatje. Google Agenda koppelen? Zeg koppel google agenda.",
                Doe("welke agenda's gebruik je"));
            // Naming Google while it isn't linked: Maatje says so and adds nothing.
            Assert.Equal("Google Agenda is nog niet gekoppeld. Zeg eerst koppel google agenda.", Functies.Begrijp("zet in mijn google agenda: kapper vrijdag om 15 uur").Tekst);
        }

        [Fact]
        public void GoogleAgendaKoppelenEnGebruiken()
        {
            string internet = TestHulp.Internet();
            Hulpjes.ZetInstelling("googleclientid", "123-proef.apps.googleusercontent.com");
            // First round: the opener reports failure, so linking stops with the browser message.
            GoogleAgenda.OpenInBrowser = u => false;
            Assert.Equal("Het lukte niet om je browser te openen.", Doe("koppel google agenda"));
            string adres = null;
            GoogleAgenda.OpenInBrowser = u => { adres = u; return true; };
            var klaar = new ManualResetEventSlim();
            string melding = null;
            // The link finishes on another thread and reports through Melder; the event lets the
            // test wait for it, up to ten seconds.
            Hulpjes.Melder = t => { melding = t; klaar.Set(); };

            Assert.StartsWith("Ik open Google in je browser.", Doe("koppel google agenda"));
            Assert.StartsWith("https://accounts.google.com/o/oauth2/v2/auth?", adres);
            // The browser: Google's page (here the stand-in) redirects to Maatje on 127.0.0.1.
            using (var web = new WebClient())
            {
                // The page is fetched with the same path and query Maatje built, so the redirect
                // address inside it reaches the server.
                string pagina = web.DownloadString(internet + "/accounts.google.com" + new Uri(adres).PathAndQuery);
                // The redirect target is taken from url=... and HTML-decoded, because characters
                // such as & in its query are encoded in the page.
                string terug = WebUtility.HtmlDecode(Regex.Match(pagina, "url=([^\"]+)\"").Groups[1].Value);
                Assert.StartsWith("http://127.0.0.1:", terug);
                Assert.Contains("Klaar.", web.DownloadString(terug));
            }
            Assert.True(klaar.Wait(10000));
            Assert.StartsWith("Gelukt! Google Agenda is gekoppeld.", melding);
            Assert.True(GoogleAgenda.Gekoppeld);

            DateTime vrijdag = Vrijdag();
            Assert.Equal("Klaar! Kapper staat in Google Agenda.",
                Doe("zet in mijn google agenda: kapper vrijdag om 15 uur", "Ik zet in Google Agenda: Kapper, " + DagNaam(vrijdag) + " van 15:00 tot 16:00. Je krijgt 15 minuten van tevoren een herinnering."));
            // The event stored on the Google side must carry a 15-minute popup reminder with the
            // default reminders turned off.
            Assert.Contains("\"reminders\":{\"useDefault\":false,\"overrides\":[{\"method\":\"popup\",\"minutes\":15}]}", new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(Vervanger.Google.afspraken));
            // Once linked, Google is also read from, but new appointments still go to the own
            // calendar unless Google is named.
            Assert.Equal("Ik lees je afspraken uit: je eigen agenda in Maatje en Google Agenda. Nieuwe afspraken zet ik in je eigen agenda in Maatje.", Doe("welke agenda's gebruik je"));
            Assert.Empty(Agendas.Eigen.Lees(DateTime.Today, DateTime.Today.AddDays(8)));
            Assert.Contains("van 15:00 tot 16:00: Kapper (Google Agenda)", Doe("wat staat er vrijdag in mijn agenda"));

            Doe("verplaats de afspraak kapper naar vrijdag om 16 uur");
            List<Afspraak> l = Agendas.Google.Lees(vrijdag, vrijdag.AddDays(1));
            Assert.Single(l);
            Assert.Equal(vrijdag.AddHours(16), l[0].Start);

            // Google unreachable: Maatje's own calendar is read, with Google's error after it.
            TestHulp.GeenInternet();
            // Offline, the own calendar is still read and Google's failure is appended as a
            // warning; the day name is replaced so the expected text holds on any date.
            Assert.Equal("Je hebt vrijdag geen afspraken.\r\nLet op: Ik kon Google Agenda niet lezen.", Doe("wat staat er vrijdag in mijn agenda").Replace(DagNaam(vrijdag), "vrijdag"));
            TestHulp.Internet();

            Doe("verwijder de afspraak kapper");
            Assert.Empty(Agendas.Google.Lees(vrijdag, vrijdag.AddDays(1)));
            Assert.Equal("Google Agenda is ontkoppeld.", Doe("ontkoppel google agenda"));
            Assert.False(GoogleAgenda.Gekoppeld);
        }

        private static string DagNaam(DateTime d)
        {
            // Exactly one day ahead gives "morgen"; otherwise weekday, day number and month name
            // in nl-NL, as Maatje names the day.
            return (d - DateTime.Today).Days == 1 ? "morgen" : d.ToString("dddd d MMMM", new System.Globalization.CultureInfo("nl-NL"));
        }
    }
}
