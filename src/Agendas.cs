using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BeldeRel
{
    // De agenda's: eigen, Outlook en Google. Nog niet ingevuld (eigen stap).
    internal static class Agendas
    {
        public static readonly AgendaBron Outlook = new OutlookAgenda();
        public static string StandaardSleutel { get { return Hulpjes.Instelling("standaardagenda", "eigen"); } }
        public static bool MeerDanEen { get { return false; } }
        public static string Genoemd(string ruw) { return null; }
        public static List<AgendaBron> Actief() { return new List<AgendaBron>(); }
        public static AgendaBron Bron(string sleutel) { return null; }
        public static List<AgendaBron> Doel(string wie) { return new List<AgendaBron>(); }
        public static List<Afspraak> Lees(DateTime van, DateTime tot, List<string> fouten) { return new List<Afspraak>(); }
        public static string KoppelVenster(Form eigenaar) { return null; }
    }

    internal static class GoogleAgenda
    {
        public static string ClientId { get { return Hulpjes.Instelling("googleclientid", ""); } }
        public static bool Gekoppeld { get { return false; } }
        public static string Koppel() { return null; }
        public static void Ontkoppel() { }
    }
}
