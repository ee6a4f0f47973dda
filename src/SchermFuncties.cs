/*
 * Registers the display commands of the "Scherm" group and implements the handlers that need more
 * than opening a settings page. Entries made with Functies.Scherm carry an ms-settings URI, a
 * message and trigger words. Entries made with Functies.Voeg point to a handler that receives the
 * parsed Vraag and returns an Antwoord. These handlers first read the current state through
 * Hulpjes. When nothing has to change they answer with Antwoord.Info. Otherwise they put the
 * change in a delegate that is handed to Antwoord.EerstVragen together with the sentence
 * announcing it.
 */
#nullable disable
using System;

namespace BeldeRel;

internal static class SchermFuncties
{
    private const string Groep = "Scherm";

    /// <summary>
    /// Registry subkey holding the EnableTransparency value, used by Transparantie for both reading
    /// and writing. The path contains no hive, so the root key is left to the Hulpjes helpers.
    /// </summary>
    private const string PersonaliseerSleutel = "Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize";

    /// <summary>
    /// In each entry the fourth argument is a sample phrase and the trailing strings, or the
    /// Functies.W list, are the trigger words. The handler itself interprets numbers and on/off
    /// words from the Vraag.
    /// </summary>
    public static void Registreer()
    {
        Functies.Voeg("S01", Groep, "Helderheid van het scherm", "scherm feller, scherm minder fel, helderheid 70", Functies.W("helderheid", "fel", "lichter", "donkerder", "helderder"), Helderheid);
        // The delegate reports success or failure purely from the bool that ZetThema returns. S03
        // mirrors this with donker set to false.
        Functies.Voeg("S02", Groep, "Donkere modus", "donkere modus", Functies.W("donkere modus", "donker thema", "dark mode", "donkere kleuren", "donkere stand"), (Vraag v) => Antwoord.EerstVragen("Ik zet Windows in de donkere modus.", delegate
        {
            return Hulpjes.ZetThema(donker: true) ? "Windows staat nu in de donkere modus." : "Het lukte niet om de donkere modus aan te zetten.";
        }));
        Functies.Voeg("S03", Groep, "Lichte modus", "lichte modus", Functies.W("lichte modus", "licht thema", "light mode", "lichte kleuren", "lichte stand"), (Vraag v) => Antwoord.EerstVragen("Ik zet Windows in de lichte modus.", delegate
        {
            return Hulpjes.ZetThema(donker: false) ? "Windows staat nu in de lichte modus." : "Het lukte niet om de lichte modus aan te zetten.";
        }));
        Functies.Voeg("S04", Groep, "Scherm uit na een aantal minuten", "scherm uit na 10 minuten, scherm uit nooit", Functies.W("scherm uit", "beeldscherm uit", "scherm gaat uit", "scherm zwart"), SchermUit);
        Functies.Scherm("S05", Groep, "Nachtlampje", "nachtlampje", "ms-settings:nightlight", "Ik open de instellingen van het nachtlampje. Dat maakt je scherm 's avonds wat warmer van kleur.", "nachtlampje", "nachtlicht", "blauw licht");
        Functies.Scherm("S06", Groep, "Achtergrond van het bureaublad", "achtergrond", "ms-settings:personalization-background", "Ik open de instellingen voor de achtergrond van je bureaublad. Daar kies je een foto of een kleur.", "achtergrond");
        Functies.Scherm("S07", Groep, "Accentkleur van Windows", "accentkleur", "ms-settings:colors", "Ik open de kleuren van Windows. Daar kies je de accentkleur.", "accentkleur", "kleur van windows", "windows kleur", "kleuren van windows");
        Functies.Scherm("S08", Groep, "Resolutie van het scherm", "resolutie", "ms-settings:display", "Ik open de scherminstellingen. Daar kies je de resolutie van je scherm.", "resolutie", "scherm scherper", "beeldscherminstellingen");
        // S09 and S14 go through Antwoord.Nu with no announcement sentence, unlike the theme
        // commands, which pass one to EerstVragen.
        Functies.Voeg("S09", Groep, "Schermafbeelding maken", "schermafbeelding maken", Functies.W("schermafbeelding", "screenshot", "schermfoto", "foto van het scherm", "foto van mijn scherm"), (Vraag v) => Antwoord.Nu(Hulpjes.MaakSchermafbeelding));
        Functies.Scherm("S10", Groep, "Vergrendelscherm instellen", "vergrendelscherm", "ms-settings:lockscreen", "Ik open de instellingen van het vergrendelscherm. Daar kies je wat je ziet als de computer op slot zit.", "vergrendelscherm", "schermvergrendeling", "vergrendelingsscherm");
        Functies.Scherm("S11", Groep, "Thema kiezen", "thema", "ms-settings:themes", "Ik open de thema's. Een thema verandert in een keer je achtergrond, kleuren en geluidjes.", "thema");
        Functies.Scherm("S12", Groep, "Taakbalk instellen", "taakbalk", "ms-settings:taskbar", "Ik open de instellingen van de taakbalk. Daar kies je wat er op de taakbalk staat.", "taakbalk");
        Functies.Scherm("S13", Groep, "Startmenu instellen", "startmenu", "ms-settings:personalization-start", "Ik open de instellingen van het startmenu.", "startmenu", "start menu");
        Functies.Voeg("S14", Groep, "Tweede beeldscherm of beamer", "tweede scherm", Functies.W("tweede scherm", "tweede beeldscherm", "extra scherm", "projecteren", "beamer"), (Vraag v) => Antwoord.Nu(delegate
        {
            // Sends key codes 91 and 80 through Hulpjes.Toetsen. The reply then tells the user how
            // to choose an option in the menu that opens.
            Hulpjes.Toetsen(91, 80);
            return "Ik open het menu Projecteren. Kies met de pijltjes: alleen dit scherm, dupliceren, uitbreiden, of alleen het tweede scherm. Druk op Enter om te kiezen.";
        }));
        Functies.Voeg("S15", Groep, "Doorzichtige vensters aan of uit", "transparantie uit", Functies.W("transparant", "doorzichtig"), Transparantie);
        Functies.Voeg("S16", Groep, "Bewegingen en animaties aan of uit", "animaties uit", Functies.W("animatie", "bewegingen", "beweging"), Animaties);
    }

    /// <summary>
    /// Works out a target brightness from the question: an absolute percentage, or a step up or
    /// down from the current level. It clamps the result to 0–100 and asks before writing it.
    /// </summary>
    private static Antwoord Helderheid(Vraag v)
    {
        int huidig = Hulpjes.HuidigeHelderheid();
        // A negative reading means the level cannot be read here. In that case no change is tried
        // and the display settings page is opened instead.
        if (huidig < 0)
        {
            return Functies.OpenScherm("ms-settings:display", "Bij deze computer kan ik de helderheid niet zelf aanpassen. Dat lukt vaak alleen bij laptops. Ik open de scherminstellingen voor je.");
        }
        bool minder = v.Bevat("minder fel", "donkerder", "minder licht", "lager", "omlaag");
        bool meer = v.Bevat("feller", "lichter", "helderder", "meer licht", "hoger", "omhoog");
        // A negative Getal is treated as "no number given". With no number and no direction word,
        // the handler only reports the current level.
        if (v.Getal < 0 && !minder && !meer)
        {
            return Antwoord.Info($"De helderheid van je scherm staat op {huidig} procent.");
        }
        // A direction word makes the number a step, unless "op" or "naar" is present. Example with
        // huidig 50: "feller 20" gives stap 20 and nieuw 70. "feller naar 80" gives nieuw 80.
        // "feller" alone gives the default step of 10, so 60.
        bool relatief = (minder || meer) && !v.Woord("op") && !v.Woord("naar");
        int stap = ((v.Getal >= 0 && relatief) ? v.Getal : 10);
        int nieuw = ((v.Getal >= 0 && !relatief) ? v.Getal : (minder ? (huidig - stap) : (huidig + stap)));
        // Clamping keeps the target within 0–100. For example, huidig 95 with "feller" would give
        // 105, which is set to 100.
        if (nieuw < 0)
        {
            nieuw = 0;
        }
        if (nieuw > 100)
        {
            nieuw = 100;
        }
        int doel = nieuw;
        // The announcement shows both the old and the new percentage. The delegate writes doel
        // with ZetHelderheid and picks its reply from the bool result.
        return Antwoord.EerstVragen($"Ik zet de helderheid van {huidig} naar {doel} procent.", delegate
        {
            return Hulpjes.ZetHelderheid(doel) ? $"De helderheid staat nu op {doel} procent." : "Het lukte niet om de helderheid te veranderen.";
        });
    }

    /// <summary>
    /// Turns the question into a monitor timeout in minutes, where 0 means never, and passes it to
    /// Hulpjes.Powercfg.
    /// </summary>
    private static Antwoord SchermUit(Vraag v)
    {
        int minuten = -1;
        // "nooit" or "niet meer" takes priority over any number in the question.
        if (v.Bevat("nooit", "niet meer"))
        {
            minuten = 0;
        }
        else if (v.Getal >= 0)
        {
            // Seconds are rounded up to whole minutes with a minimum of 1: 90 seconds gives
            // (90+59)/60 = 2, and 0 seconds gives 1. Hours are multiplied by 60 in long arithmetic
            // and capped at int.MaxValue, so 2 uur gives 120. Otherwise the number is taken as
            // minutes. Seconds are checked before hours.
            minuten = ((v.Bevat("seconde") || v.Woord("sec")) ? Math.Max(1, (int)((v.Getal + 59L) / 60L)) : ((!v.Bevat("uur", "uren")) ? v.Getal : ((int)Math.Min(v.Getal * 60L, int.MaxValue))));
        }
        // When minuten is still -1, no usable value was found, so the user is asked for one.
        if (minuten < 0)
        {
            return Antwoord.Info("Na hoeveel minuten moet het scherm uitgaan als je niets doet? Typ bijvoorbeeld: scherm uit na 10 minuten. Of: scherm uit nooit.");
        }
        int doel = minuten;
        return Antwoord.EerstVragen((doel == 0) ? "Ik zorg dat het scherm nooit vanzelf uitgaat." : $"Ik zorg dat het scherm na {doel} minuten uitgaat als je niets doet.", delegate
        {
            return Hulpjes.Powercfg("monitor-timeout", doel) ? ((doel == 0) ? "Klaar. Het scherm gaat nu nooit meer vanzelf uit." : $"Klaar. Het scherm gaat nu na {doel} minuten uit als je niets doet.") : "Het lukte niet om dit te veranderen.";
        });
    }

    /// <summary>
    /// Reads EnableTransparency and reports it, or flips it after asking. A request for the state
    /// it already has is answered without writing anything.
    /// </summary>
    private static Antwoord Transparantie(Vraag v)
    {
        // The value 1 passed here is the fallback given to LeesDword. The stored value is then
        // compared as zero versus non-zero.
        int huidig = Hulpjes.LeesDword(PersonaliseerSleutel, "EnableTransparency", 1);
        if (!v.Aan && !v.Uit)
        {
            return Antwoord.Info((huidig != 0) ? "Doorzichtige vensters staan aan. Typ transparantie uit, dan worden vensters stevig van kleur. Dat leest vaak makkelijker." : "Doorzichtige vensters staan uit. Typ transparantie aan om ze weer aan te zetten.");
        }
        // If the question somehow sets both Aan and Uit, Uit wins and the target is 0.
        int doel = (v.Uit ? 0 : 1);
        if (doel == huidig)
        {
            return Antwoord.Info((doel == 0) ? "Doorzichtige vensters staan al uit." : "Doorzichtige vensters staan al aan.");
        }
        return Antwoord.EerstVragen((doel == 0) ? "Ik zet doorzichtige vensters uit." : "Ik zet doorzichtige vensters aan.", delegate
        {
            if (!Hulpjes.ZetDword(PersonaliseerSleutel, "EnableTransparency", doel))
            {
                return "Het lukte niet om dit te veranderen.";
            }
            // The change notification is sent only after a successful registry write.
            Hulpjes.MeldInstellingGewijzigd();
            return (doel != 0) ? "Doorzichtige vensters staan nu aan." : "Doorzichtige vensters staan nu uit.";
        });
    }

    /// <summary>
    /// Same pattern as Transparantie, but on a bool read with code 4162u (default true) and written
    /// with the separate code 4163u.
    /// </summary>
    private static Antwoord Animaties(Vraag v)
    {
        bool aan = Hulpjes.LeesBool(4162u, standaardJa: true);
        if (!v.Aan && !v.Uit)
        {
            return Antwoord.Info(aan ? "Bewegingen en animaties staan aan. Typ animaties uit als je liever een rustig scherm hebt." : "Bewegingen en animaties staan uit. Typ animaties aan om ze weer aan te zetten.");
        }
        // Any question that is not Uit targets "on", so Uit again wins over Aan.
        bool doel = !v.Uit;
        if (doel == aan)
        {
            return Antwoord.Info(doel ? "Animaties staan al aan." : "Animaties staan al uit.");
        }
        return Antwoord.EerstVragen(doel ? "Ik zet de animaties aan." : "Ik zet de animaties uit. Dan beweegt er minder op je scherm.", delegate
        {
            return Hulpjes.ZetBool(4163u, doel) ? (doel ? "Animaties staan nu aan." : "Animaties staan nu uit.") : "Het lukte niet om dit te veranderen.";
        });
    }
}
