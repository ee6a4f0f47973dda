using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace BeldeRel
{
    // De agenda van Outlook klassiek, via Microsoft Outlook op de pc.
    // Outlook "klassiek" (het grote programma) kan agenda en
    // zelfs herhaalde gebeurtenissen lezen zonder inloggen bij een
    // internetdienst. De nieuwe Outlook (onder Windows 11) heeft dat niet -
    // dan zeg ik dat je je Google agenda of mijn eigen agenda kiest.
    internal class OutlookAgenda : AgendaBron
    {
        private dynamic map;  // de postmap "Agenda" van Outlook

        // Wordt niet vertaald: sleutel voor het programma
        public override string Sleutel { get { return "outlook"; } }
        public override string Naam { get { return "Outlook"; } }

        public override bool Aanwezig { get { return OutlookFuncties.ClassicPad() != null; } }

        // De draaiende Outlook meteen, of anders opstarten.
        private static dynamic App()
        {
            // GetActiveObject throws when Outlook is not running; then a new instance is started.
            try { return Marshal.GetActiveObject("Outlook.Application"); }
            catch { }
            return Activator.CreateInstance(
                Type.GetTypeFromProgID("Outlook.Application"));
        }

        public override bool Klaar(out string fout)
        {
            fout = null;
            if (!Aanwezig)
            {
                fout = OutlookFuncties.NieuweIsEr()
                    ? Engels.T("Je gebruikt de nieuwe Outlook. Die heeft geen koppeling waarmee ik je agenda kan lezen of veranderen. Koppel Google Agenda, of gebruik mijn eigen agenda.", "You're using the new Outlook. It has no connection that lets me read or change your calendar. Link Google Calendar, or use my own calendar.")
                    : Engels.T("Ik kan Outlook classic niet vinden op deze computer.", "I can't find Outlook classic on this computer.");
                return false;
            }
            try
            {
                if (map == null)
                    map = App().GetNamespace("MAPI").GetDefaultFolder(9);  // 9 = Agenda
                return true;
            }
            catch
            {
                // Clearing the folder makes the next Klaar try again from the start.
                map = null;
                fout = Engels.T("Het lukte niet om bij de agenda van Outlook te komen. Open Outlook classic een keer, en probeer het dan nog eens.", "Couldn't reach the Outlook calendar. Open Outlook classic once, then try again.");
                return false;
            }
        }

        // Vult en retourneert een agendapunt, leest vanuit een Outlook item.
        private static Afspraak Van(dynamic o, AgendaBron bron)
        {
            Afspraak a = new Afspraak();
            a.Bron = bron;
            a.Item = o;
            a.Start = o.Start;
            a.Eind = o.End;
            a.Onderwerp = o.Subject ?? "";
            try { a.Plek = o.Location ?? ""; } catch { }
            try { a.HeleDag = o.AllDayEvent; } catch { }
            try { a.Herhaalt = o.IsRecurring; } catch { }
            try { a.Id = o.EntryID; } catch { }
            return a;
        }

        public override List<Afspraak> Lees(DateTime van, DateTime tot)
        {
            string fout;
            if (!Klaar(out fout)) throw new InvalidOperationException(fout);
            List<Afspraak> uitkomst = new List<Afspraak>();
            try
            {
                dynamic items = map.Items;
                // IncludeRecurrences must be set before Sort and Restrict; otherwise repeating
                // appointments appear once, at their first date, not per occurrence in the range.
                items.IncludeRecurrences = true;  // herhalingen tellen ook mee
                // Sorting on Start is needed with IncludeRecurrences; without it the occurrences
                // of repeating items are not expanded in the restricted set.
                items.Sort("[Start]");
                // An item overlaps the range when it starts before the end and ends after the
                // start, so an appointment running across van is still included. The dates use the
                // current culture's short format, the form the Restrict filter expects here.
                string filter = "[Start] < '" + tot.ToString("g", CultureInfo.CurrentCulture) + "'"
                              + " AND [End] > '" + van.ToString("g", CultureInfo.CurrentCulture) + "'";
                int teller = 0;
                foreach (var o in items.Restrict(filter))
                {
                    uitkomst.Add(Van(o, this));
                    // With recurrences included a series without an end date can yield items
                    // without limit, so at most 3000 are read.
                    if (++teller >= 3000) break;  // beveiliging: een overvolle agenda
                }
            }
            catch { map = null; throw; }
            return uitkomst;
        }

        // Vult de Outlook appointment uit een agendapunt; voor maken en wijzigen.
        private static void Zet(dynamic o, Afspraak a)
        {
            o.Subject = a.Onderwerp;
            o.Start = a.Start;
            o.End = a.Eind;
            o.AllDayEvent = a.HeleDag;
            o.Location = a.Plek ?? "";
        }

        public override void Maak(Afspraak a)
        {
            string fout;
            if (!Klaar(out fout)) throw new InvalidOperationException(fout);
            dynamic o = map.Items.Add(1);  // 1 = afspraak
            Zet(o, a);
            o.ReminderSet = true;
            // 720 minutes is half a day, so an all-day item starting at midnight reminds at noon
            // the day before.
            o.ReminderMinutesBeforeStart = a.HeleDag ? 720 : 15;  // een halve dag - een kwartier
            o.Save();
            // Item and Bron are set only after Save, so Weg and Bewaar work on the saved
            // appointment.
            a.Item = o; a.Bron = this;
            try { a.Id = o.EntryID; } catch { }
        }

        public override void Weg(Afspraak a)
        {
            // Weg and Bewaar do not call Klaar; they rely on Item from an earlier Lees or Maak.
            a.Item.Delete();
        }

        public override void Bewaar(Afspraak a)
        {
            dynamic o = a.Item;
            Zet(o, a);
            o.Save();
        }
    }
}
