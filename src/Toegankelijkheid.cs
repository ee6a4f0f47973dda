/*
 * Registers the "Makkelijker gebruiken" commands. Most of them open an ms-settings page or start a
 * Windows accessibility tool. The handlers for Magnifier, Narrator, mouse finding and mouse trails
 * look at the current state, either a running process or a value read through Hulpjes. They answer
 * with Antwoord.Info when nothing needs doing. A change is put in a delegate that is announced
 * first, and the delegate's returned sentence reports whether the helper call succeeded.
 */
#nullable disable

namespace BeldeRel;

internal static class Toegankelijkheid
{
    private const string Groep = "Makkelijker gebruiken";

    /// <summary>
    /// Trigger words containing "+", such as "muis+zoek", are passed to Functies.W and
    /// Functies.Scherm exactly as written, like the plain phrases.
    /// </summary>
    public static void Registreer()
    {
        Functies.Scherm("T01", Groep, "Letters groter", "letters groter", "ms-settings:easeofaccess-display", "Ik open het scherm Tekstgrootte. Daar zit een schuifje. Naar rechts maakt de letters groter. Druk daarna op Toepassen.", "letter", "tekstgrootte", "tekst groter", "tekst kleiner");
        Functies.Voeg("T02", Groep, "Vergrootglas aan of uit", "vergrootglas aan, vergrootglas uit", Functies.W("vergrootglas", "vergroot", "inzoomen", "zoom"), Vergrootglas);
        Functies.Scherm("T03", Groep, "Hoog contrast", "hoog contrast", "ms-settings:easeofaccess-highcontrast", "Ik open de instellingen voor hoog contrast. Daar kies je kleuren die beter te zien zijn.", "contrast");
        Functies.Scherm("T04", Groep, "Kleurenfilters", "kleurenfilter", "ms-settings:easeofaccess-colorfilter", "Ik open de kleurenfilters. Die helpen als je kleuren moeilijk uit elkaar houdt, of als je liever zwart-wit ziet.", "kleurenfilter", "kleurenblind", "kleuren omkeren", "zwart wit", "grijstinten");
        Functies.Voeg("T05", Groep, "Verteller aan of uit", "verteller aan, verteller uit", Functies.W("verteller", "narrator"), Verteller);
        Functies.Voeg("T06", Groep, "Schermtoetsenbord", "schermtoetsenbord", Functies.W("schermtoetsenbord", "toetsenbord op het scherm", "toetsenbord op scherm"), (Vraag v) => Antwoord.Nu(delegate
        {
            // T06 and T10 use Antwoord.Nu without an announcement. The reply for T06 comes from
            // the bool that Hulpjes.Start returns for osk.exe.
            return Hulpjes.Start("osk.exe") ? "Het schermtoetsenbord staat aan. Je kunt nu typen door op de toetsen te klikken." : "Het lukte niet om het schermtoetsenbord te starten.";
        }));
        Functies.Scherm("T07", Groep, "Ondertiteling instellen", "ondertiteling", "ms-settings:easeofaccess-closedcaptioning", "Ik open de instellingen voor ondertiteling. Daar kies je hoe ondertitels eruitzien.", "ondertitel");
        Functies.Scherm("T08", Groep, "Tekstcursor dikker", "tekstcursor dikker", "ms-settings:easeofaccess-cursor", "Ik open de instellingen van de tekstcursor. Daar maak je het knipperende streepje dikker of geef je het een kleur.", "tekstcursor", "cursor dikker", "knipperende streep", "tekstaanwijzer");
        Functies.Scherm("T09", Groep, "Plaktoetsen en filtertoetsen", "plaktoetsen", "ms-settings:easeofaccess-keyboard", "Ik open de toetsenbordinstellingen voor toegankelijkheid. Daar vind je plaktoetsen, filtertoetsen en wisseltoetsen.", "plaktoetsen", "filtertoetsen", "wisseltoetsen", "toetsenbord toegankelijk", "toetsenbordinstellingen", "toetsenbord instellingen");
        Functies.Voeg("T10", Groep, "Live ondertiteling", "live ondertiteling", Functies.W("live ondertitel", "live bijschrift", "ondertiteling+live"), (Vraag v) => Antwoord.Nu(delegate
        {
            // Sends key codes 91, 17 and 76 through Hulpjes.Toetsen. The reply says this toggles
            // live captions, with no check of whether that worked.
            Hulpjes.Toetsen(91, 17, 76);
            return "Ik zet live ondertiteling aan of uit. Dan schrijft Windows alles wat er gezegd wordt in beeld. Dit werkt op Windows 11.";
        }));
        Functies.Scherm("T11", Groep, "Spraakinstellingen", "spraakinstellingen", "ms-settings:speech", "Ik open de spraakinstellingen. Daar kies je de taal en de stem voor spraak.", "spraakherkenning", "spraakinstelling", "spraak instelling", "stem instelling", "stemmen van windows");
        Functies.Scherm("T12", Groep, "Verteller instellen", "verteller instellingen", "ms-settings:easeofaccess-narrator", "Ik open de instellingen van Verteller. Daar kies je de stem, de snelheid en het volume.", "verteller+instelling", "verteller+stem", "verteller+snelheid");
        Functies.Scherm("T13", Groep, "Vergrootglas instellen", "vergrootglas instellingen", "ms-settings:easeofaccess-magnifier", "Ik open de instellingen van het vergrootglas. Daar kies je hoe ver het inzoomt.", "vergrootglas+instelling");
        Functies.Voeg("T14", Groep, "Muis terugvinden met Ctrl", "waar is de muis", Functies.W("muis+zoek", "muis+kwijt", "muis+niet vinden", "muis+niet zien", "waar is de muis", "waar is mijn muis", "aanwijzer+kwijt", "aanwijzer+zoek"), MuisZoeken);
        Functies.Voeg("T15", Groep, "Muisspoor aan of uit", "muisspoor aan", Functies.W("muisspoor", "muis+spoor", "sliert"), MuisSpoor);
    }

    /// <summary>
    /// Any question without Uit is treated as a request to turn the Magnifier on, so "vergrootglas"
    /// alone starts it when it is not running.
    /// </summary>
    private static Antwoord Vergrootglas(Vraag v)
    {
        if (v.Uit)
        {
            // Turning off does not check Draait first. It announces the action and then calls
            // Stop("Magnify"), and always reports that the Magnifier is off.
            return Antwoord.EerstVragen("Ik zet het vergrootglas uit.", delegate
            {
                Hulpjes.Stop("Magnify");
                return "Het vergrootglas staat uit.";
            });
        }
        if (Hulpjes.Draait("Magnify"))
        {
            return Antwoord.Info("Het vergrootglas staat al aan. Met Windows-toets en Escape zet je het uit.");
        }
        return Antwoord.EerstVragen("Ik zet het vergrootglas aan.", delegate
        {
            return Hulpjes.Start("magnify.exe") ? "Het vergrootglas staat aan. Met Windows-toets en plus zoom je verder in, met Windows-toets en min zoom je uit. Met Windows-toets en Escape zet je het uit." : "Het lukte niet om het vergrootglas te starten.";
        });
    }

    /// <summary>
    /// Unlike Vergrootglas, turning Narrator off first checks whether the process runs. It also
    /// goes through Antwoord.Belangrijk, whose text warns that the spoken feedback will stop.
    /// </summary>
    private static Antwoord Verteller(Vraag v)
    {
        if (v.Uit)
        {
            if (!Hulpjes.Draait("Narrator"))
            {
                return Antwoord.Info("Verteller staat al uit.");
            }
            return Antwoord.Belangrijk("Ik zet Verteller uit. Let op: dan praat Verteller niet meer tegen je.", delegate
            {
                Hulpjes.Stop("Narrator");
                return "Verteller staat uit.";
            });
        }
        if (Hulpjes.Draait("Narrator"))
        {
            return Antwoord.Info("Verteller staat al aan. Met Ctrl, Windows-toets en Enter zet je hem uit.");
        }
        return Antwoord.EerstVragen("Ik zet Verteller aan. Dat is de schermlezer van Windows.", delegate
        {
            return Hulpjes.Start("narrator.exe") ? "Verteller staat aan. Met Ctrl, Windows-toets en Enter zet je hem weer uit." : "Het lukte niet om Verteller te starten.";
        });
    }

    /// <summary>
    /// Reads the setting with code 4124u (default off) and writes it with code 4125u.
    /// </summary>
    private static Antwoord MuisZoeken(Vraag v)
    {
        bool actief = Hulpjes.LeesBool(4124u, standaardJa: false);
        // When the feature is already on, every question except Uit, including "aan", just gets
        // instructions for using it.
        if (actief && !v.Uit)
        {
            return Antwoord.Info("Druk op de Ctrl-toets. Dan zie je een cirkel rond de muis.");
        }
        if (v.Uit)
        {
            if (!actief)
            {
                return Antwoord.Info("Muis terugvinden met Ctrl staat al uit.");
            }
            return Antwoord.EerstVragen("Ik zet muis terugvinden met Ctrl uit.", delegate
            {
                return Hulpjes.ZetBool(4125u, waarde: false) ? "Muis terugvinden met Ctrl staat uit." : "Het lukte niet om dit te veranderen.";
            });
        }
        return Antwoord.EerstVragen("Ik zet muis terugvinden aan. Daarna druk je op Ctrl, dan zie je een cirkel rond de muis.", delegate
        {
            return Hulpjes.ZetBool(4125u, waarde: true) ? "Klaar. Druk op Ctrl, dan zie je een cirkel rond de muis." : "Het lukte niet om dit aan te zetten.";
        });
    }

    /// <summary>
    /// Mouse trails count as on only when the value read with code 94u is above 1. So a read of 7
    /// means on, while 0 or 1 mean off. The value is written with code 93u.
    /// </summary>
    private static Antwoord MuisSpoor(Vraag v)
    {
        bool aan = Hulpjes.LeesGetal(94u, 0) > 1;
        if (!v.Aan && !v.Uit)
        {
            return Antwoord.Info(aan ? "Het muisspoor staat aan. Achter de muis zie je een sliertje. Typ muisspoor uit om het uit te zetten." : "Het muisspoor staat uit. Typ muisspoor aan, dan zie je een sliertje achter de muis. Zo vind je hem makkelijker.");
        }
        bool doel = !v.Uit;
        if (doel == aan)
        {
            return Antwoord.Info(doel ? "Het muisspoor staat al aan." : "Het muisspoor staat al uit.");
        }
        return Antwoord.EerstVragen(doel ? "Ik zet het muisspoor aan." : "Ik zet het muisspoor uit.", delegate
        {
            // Writes 7 to turn trails on and 0 to turn them off. On success the reply just follows
            // doel.
            if (!Hulpjes.ZetGetalParam(93u, doel ? 7 : 0))
            {
                return "Het lukte niet om dit te veranderen.";
            }
            return doel ? "Het muisspoor staat nu aan." : "Het muisspoor staat uit.";
        });
    }
}
