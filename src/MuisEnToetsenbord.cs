/*
 * Registers mouse and keyboard commands with Functies under one shared group, binding each to a
 * handler in this class, an inline delegate or a settings page opened by URI. The numeric handlers
 * follow one pattern. They read the current value through Hulpjes or user32 and pick a new one
 * from the Vraag's number or its slower/faster words. They clamp it to a fixed range and return an
 * Antwoord that states old and new values and carries a deferred delegate doing the actual write.
 * Slot is public apart from Registreer and is reused here for both Caps Lock and Num Lock.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BeldeRel
{
    internal static class MuisEnToetsenbord
    {
        /// <summary>
        /// Group label passed to every registration below, so all these commands are listed
        /// together.
        /// </summary>
        const string Groep = "Muis en toetsenbord";

        [DllImport("user32.dll")] static extern bool SwapMouseButton(bool omwisselen);
        [DllImport("user32.dll")] static extern int GetSystemMetrics(int index);
        [DllImport("user32.dll")] static extern uint GetDoubleClickTime();

        /// <summary>
        /// Each call gives an id, the group, a title, an example phrase and keywords; Voeg takes a
        /// handler, while Scherm takes a settings URI and the sentence shown when it opens.
        /// </summary>
        public static void Registreer()
        {
            Functies.Voeg("M01", Groep, "Muis sneller of langzamer", "muis sneller, muis langzamer",
                Functies.W("muis+sneller","muis+langzamer","muis+trager","muissnelheid","muis+snelheid"), MuisSnelheid);
            Functies.Scherm("M02", Groep, "Muisaanwijzer groter", "muisaanwijzer groter",
                "ms-settings:easeofaccess-mousepointer",
                "Ik open de instellingen van de muisaanwijzer. Daar kun je hem groter maken of een andere kleur geven.",
                "muis","aanwijzer","cursor");
            Functies.Voeg("M03", Groep, "Muis linkshandig of rechtshandig", "linkshandig, rechtshandig",
                Functies.W("muisknop","linkshandig","rechtshandig","knoppen omwisselen","knoppen wisselen"), Muisknoppen);
            Functies.Voeg("M04", Groep, "Dubbelklik langzamer of sneller", "dubbelklik langzamer",
                Functies.W("dubbelklik"), Dubbelklik);
            Functies.Voeg("M05", Groep, "Toetsen sneller of langzamer herhalen", "toetsen herhalen sneller",
                Functies.W("herhaalsnelheid","toetsherhaling","toets herhaling","toetsen herhalen","herhalen van toetsen"), Toetsherhaling);
            Functies.Voeg("M06", Groep, "Muis naar het midden", "muis naar het midden",
                Functies.W("muis+midden","aanwijzer+midden"),
                v => Antwoord.Nu(() =>
                {
                    // Adding half the width and height to Left and Top gives the centre; for
                    // bounds 0,0,1920,1080 the cursor goes to 960,540.
                    Rectangle b = Screen.PrimaryScreen.Bounds;
                    Cursor.Position = new Point(b.Left + b.Width / 2, b.Top + b.Height / 2);
                    return "De muis staat nu in het midden van je scherm.";
                }));
            Functies.Voeg("M07", Groep, "Scrollen sneller of langzamer", "scrollen sneller",
                Functies.W("scroll"), Scrollen);
            Functies.Scherm("M08", Groep, "Touchpad instellen", "touchpad",
                "ms-settings:devices-touchpad",
                "Ik open de instellingen van het touchpad. Daar zet je het aan of uit, en kies je hoe snel het gaat.", "touchpad");
            Functies.Scherm("M09", Groep, "Autocorrectie en woordsuggesties", "autocorrectie",
                "ms-settings:typing",
                "Ik open de typinstellingen. Daar zet je autocorrectie en woordsuggesties aan of uit.",
                "autocorrect","typinstelling","typ instelling","woordsuggestie","spellingcontrole van windows");
            Functies.Voeg("M10", Groep, "Caps Lock aan of uit", "staat caps lock aan, caps lock uit",
                Functies.W("caps lock","capslock","hoofdletterslot","hoofdletters vast"),
                v => Slot(v, Keys.CapsLock, 0x14, "Caps Lock", "Alles wat je typt komt dan in hoofdletters."));
            Functies.Voeg("M11", Groep, "Num Lock aan of uit", "staat num lock aan, num lock aan",
                Functies.W("num lock","numlock","cijferslot"),
                v => Slot(v, Keys.NumLock, 0x90, "Num Lock", "Dan typen de toetsen rechts op je toetsenbord cijfers."));
            Functies.Voeg("M12", Groep, "Handige sneltoetsen van Windows", "sneltoetsen",
                Functies.W("sneltoets","toetscombinatie"),
                v => Antwoord.Info("Handige sneltoetsen van Windows:\r\n" + "- Windows-toets: het startmenu openen\r\n" + "- Windows-toets en D: het bureaublad laten zien\r\n" + "- Windows-toets en E: de verkenner openen\r\n" + "- Windows-toets en L: de computer op slot zetten\r\n" + "- Alt en Tab: naar een ander venster gaan\r\n" + "- Alt en F4: een venster sluiten\r\n" + "- Ctrl en C: kopieren\r\n" + "- Ctrl en V: plakken\r\n" + "- Ctrl en Z: ongedaan maken\r\n" + "- Ctrl en S: opslaan"));
            Functies.Scherm("M13", Groep, "Klembordgeschiedenis", "klembordgeschiedenis",
                "ms-settings:clipboard",
                "Ik open de instellingen van het klembord. Zet daar Klembordgeschiedenis aan. Daarna druk je op Windows-toets en V om alles te zien wat je hebt gekopieerd.",
                "klembordgeschiedenis","geschiedenis+klembord");
        }

        /// <summary>Muisaanwijzer sneller of langzamer (waarde 1 tot 20).</summary>
        static Antwoord MuisSnelheid(Vraag v)
        {
            // The value is read with -1 as second argument; any negative result means the handler
            // cannot work with it and opens the mouse settings page instead of guessing.
            int nu = Hulpjes.LeesGetal(112, -1);
            if (nu < 0)
                return Functies.OpenScherm("ms-settings:mousetouchpad",
                    "Het lukt me niet om de muissnelheid zelf te regelen. Ik open de muisinstellingen voor je.");
            int nieuw;
            // An explicit number wins over words, and zero is accepted here but is then raised to
            // 1 by the clamp below.
            if (v.Getal >= 0) nieuw = v.Getal;
            else if (v.Bevat("langzamer", "trager")) nieuw = nu - 3;
            else if (v.Bevat("sneller")) nieuw = nu + 3;
            else return Antwoord.Info("De muis staat op snelheid " + nu + " van de 20. Typ muis sneller of muis langzamer.");
            // Steps of 3 are clamped to 1..20; at 2, "langzamer" gives -1 which becomes 1, and at
            // 19, "sneller" gives 22 which becomes 20.
            if (nieuw < 1) nieuw = 1;
            if (nieuw > 20) nieuw = 20;
            int doel = nieuw;
            // The write runs inside the lambda, so nothing changes until Antwoord invokes it; its
            // bool result chooses the success or failure sentence.
            return Antwoord.EerstVragen("Ik zet de muissnelheid van " + nu + " naar " + doel + ". Het hoogste is 20.",
                () => Hulpjes.ZetGetalPv(113, doel)
                    ? "De muis staat nu op snelheid " + doel + " van de 20."
                    : "Het lukte niet om de muissnelheid te veranderen.");
        }

        /// <summary>Muis linkshandig of rechtshandig: omwisselen van de knoppen.</summary>
        static Antwoord Muisknoppen(Vraag v)
        {
            // The metric at index 23 is read as the current swap state: nonzero counts as already
            // swapped, that is left-handed.
            bool omgewisseld = GetSystemMetrics(23) != 0;
            bool linkshandig;
            if (v.Bevat("linkshandig")) linkshandig = true;
            else if (v.Bevat("rechtshandig")) linkshandig = false;
            else linkshandig = !omgewisseld;
            // Asking for the state already in place returns information only and builds no action.
            if (linkshandig == omgewisseld)
                return Antwoord.Info(linkshandig ? "De muis staat al op linkshandig." : "De muis staat al op rechtshandig.");
            bool doel = linkshandig;
            return Antwoord.Belangrijk(
                doel ? "Ik zet de muis op linkshandig. Dan worden de linker- en rechterknop omgewisseld." : "Ik zet de muis weer op rechtshandig.",
                delegate ()
                {
                    try
                    {
                        // Order matters: the swap is applied first, then a delegate that swaps
                        // back is handed to Hulpjes.Onthoud, then the stored text value "1" or "0"
                        // is written so the setting is also recorded under Control Panel\Mouse.
                        SwapMouseButton(doel);
                        Hulpjes.Onthoud(() => SwapMouseButton(!doel));
                        Hulpjes.ZetTekst(@"Control Panel\Mouse", "SwapMouseButtons", doel ? "1" : "0");
                        return doel ? "De muis staat nu op linkshandig." : "De muis staat nu op rechtshandig.";
                    }
                    catch { return "Het lukte niet om de muisknoppen om te wisselen."; }
                }
            );
        }

        /// <summary>Dubbelklik langzamer of sneller (in milliseconden).</summary>
        static Antwoord Dubbelklik(Vraag v)
        {
            // Current double-click time in milliseconds, from user32.
            int nu = (int)GetDoubleClickTime();
            int nieuw = 0;
            // Slower means more time: 500 with "langzamer" becomes 600, with "sneller" 400.
            if (v.Bevat("langzamer", "trager", "makkelijker", "meer tijd")) nieuw = nu + 100;
            else if (v.Bevat("sneller", "minder tijd")) nieuw = nu - 100;
            else return Antwoord.Info("Je hebt nu " + nu + " milliseconden om te dubbelklikken. Lukt dubbelklikken moeilijk? Typ dan: dubbelklik langzamer.");
            // Clamped to 200..900, so 850 plus 100 gives 900.
            if (nieuw < 200) nieuw = 200;
            if (nieuw > 900) nieuw = 900;
            int doel = nieuw;
            // The hint is picked by comparing target with current: a larger time gets the slower
            // text, anything else the faster text.
            string bericht = doel > nu ? "Dan mag je wat langzamer dubbelklikken." : "Dan moet je wat sneller dubbelklikken.";
            return Antwoord.EerstVragen(
                "Ik verander de dubbelklik-tijd van " + nu + " naar " + doel + " milliseconden. " + bericht,
                () => Hulpjes.ZetGetalParam(32, doel)
                    ? "Klaar. Je hebt nu " + doel + " milliseconden om te dubbelklikken."
                    : "Het lukte niet om de dubbelklik-tijd te veranderen.");
        }

        /// <summary>Toetsen sneller of langzamer herhalen (0 tot 31).</summary>
        static Antwoord Toetsherhaling(Vraag v)
        {
            // Read with 0 as second argument, giving the current repeat speed on the 0..31 scale
            // shown to the user.
            int nu = Hulpjes.LeesGetal(10, 0);
            int nieuw = 0;
            // Higher means faster here, so "langzamer" subtracts 5 and "sneller" adds 5.
            if (v.Bevat("langzamer", "trager")) nieuw = nu - 5;
            else if (v.Bevat("sneller")) nieuw = nu + 5;
            else return Antwoord.Info("Als je een toets ingedrukt houdt, herhaalt hij op snelheid " + nu + " van de 31. Typ toetsen herhalen sneller of langzamer.");
            // Clamped to 0..31; 29 with "sneller" gives 34, stored as 31.
            if (nieuw < 0) nieuw = 0;
            if (nieuw > 31) nieuw = 31;
            int doel = nieuw;
            return Antwoord.EerstVragen(
                "Ik zet de herhaalsnelheid van de toetsen van " + nu + " naar " + doel + ". Het hoogste is 31.",
                () => Hulpjes.ZetGetalParam(11, doel)
                    ? "Klaar. De toetsen herhalen nu op snelheid " + doel + " van de 31."
                    : "Het lukte niet om de herhaalsnelheid te veranderen.");
        }

        /// <summary>Scrollen sneller of langzamer (het aantal regels met een tikje van het muiswiel).</summary>
        static Antwoord Scrollen(Vraag v)
        {
            // Lines per wheel notch, read with 3 as second argument.
            int nu = Hulpjes.LeesGetal(104, 3);
            int nieuw;
            // Unlike the mouse speed, only a number above zero counts as explicit; 0 falls through
            // to the word checks.
            if (v.Getal > 0) nieuw = v.Getal;
            else if (v.Bevat("langzamer", "minder", "trager")) nieuw = nu - 2;
            else if (v.Bevat("sneller", "meer")) nieuw = nu + 2;
            else return Antwoord.Info("Met een tikje van het muiswiel ga je nu " + nu + " regels omhoog of omlaag. Typ scrollen sneller of scrollen langzamer.");
            // Steps of 2 clamped to 1..20; at 2, "minder" gives 0, stored as 1.
            if (nieuw < 1) nieuw = 1;
            if (nieuw > 20) nieuw = 20;
            int doel = nieuw;
            return Antwoord.EerstVragen(
                "Ik zet het scrollen van " + nu + " naar " + doel + " regels per tikje.",
                () => Hulpjes.ZetGetalParam(105, doel)
                    ? "Klaar. Je scrollt nu " + doel + " regels per tikje."
                    : "Het lukte niet om het scrollen te veranderen.");
        }

        /// <summary>Slot-toets aan of uit (Caps Lock, Num Lock).</summary>
        public static Antwoord Slot(Vraag v, Keys toets, byte vk, string naam, string uitleg)
        {
            // Current lock state as Windows Forms reports it for the given key.
            bool aan = Control.IsKeyLocked(toets);
            // Alleen een vraag over de stand ("staat caps lock aan?") krijgt antwoord zonder dat je het wijzigt
            bool isVraag = System.Text.RegularExpressions.Regex.IsMatch(v.Laag, @"^\s*(?:staat|is|zijn)\b")
                || v.Ruw.TrimEnd().EndsWith("?")
                || System.Text.RegularExpressions.Regex.IsMatch(v.Engels, @"^(?:is|are)\b");
            // A question, or a request without an on or off word, only reports the state; the
            // explanation is added only when the lock is on.
            if (isVraag || (!v.Aan && !v.Uit))
                return Antwoord.Info(naam + (aan ? " staat aan. " + uitleg : " staat uit."));
            // Off wins: any off word targets off, otherwise the request must have had an on word
            // and targets on.
            bool doel = !v.Uit;
            // When the target matches the current state nothing is sent, so sending the key below
            // only happens when a change is needed.
            if (doel == aan) return Antwoord.Info(naam + (doel ? " staat al aan." : " staat al uit."));
            return Antwoord.Nu(delegate ()
            {
                // The byte code passed in is sent through Hulpjes.Toetsen; the reply assumes the
                // state is now the target without reading it again.
                Hulpjes.Toetsen(new byte[] { vk });
                return naam + (doel ? " staat nu aan." : " staat nu uit.");
            });
        }
    }
}
