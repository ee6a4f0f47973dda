/*
 * Shows read-only text windows and a small dialog for picking a shortcut key. Lees loads the
 * manual or the change list from an embedded resource, falling back to a file in the program
 * folder. NieuwSinds cuts the newest entries out of that change list. Toon opens a TekstVenster
 * with either that cut-out text or the full file. SneltoetsVenster records one Ctrl or Alt key
 * combination, describes it with Beschrijf and announces feedback to screen readers through Meld;
 * the caller reads Gekozen and Uitzetten after the dialog returns OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace BeldeRel
{
    /// <summary>
    /// Een simpel venster met tekst: de handleiding of de lijst
    /// met wat er nieuw is.
    /// </summary>
    class TekstVenster : Form
    {
        /// <summary>
        /// Leest de handleiding ("Handleiding" of "manual") of de lijst met wijzigingen.
        /// Eerst uit het programma zelf, anders uit het bestand ernaast.
        /// </summary>
        public static string Lees(string welk)
        {
            // Eerst uit het programma zelf, daarna uit de map ernaast.
            string buiten = welk == "manual" ? "Manual-English.txt"
                          : welk == "wijzigingen" ? "Wijzigingen.txt" : "Handleiding.txt";
            // The resource is named after welk plus ".txt", for example "wijzigingen.txt". If the
            // stream is missing or reading throws, the next try reads the file next to the
            // executable.
            try
            {
                using (Stream s = Assembly.GetExecutingAssembly()
                            .GetManifestResourceStream(welk + ".txt"))
                {
                    if (s != null)
                        using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                            return r.ReadToEnd();
                }
            }
            catch { /* valt terug op het bestand ernaast */ }
            try
            {
                // If neither source can be read, an empty string comes back; Toon turns that into
                // a "can't find this file" message.
                return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, buiten),
                                        Encoding.UTF8);
            }
            catch { return ""; }
        }

        /// <summary>
        /// Geeft de wijzigingen sinds versie vorige terug (leeg betekent: alleen
        /// het blok van de nieuwste versie).
        /// </summary>
        public static string NieuwSinds(string vorige)
        {
            // Line endings are unified so the split on '\n' leaves no stray '\r' in the "Versie "
            // comparison.
            string tekst = Lees("wijzigingen").Replace("\r\n", "\n");
            StringBuilder b = new StringBuilder();
            // Lines before the first "Versie " header are never copied, so any preamble at the top
            // of the file is dropped.
            bool doen = false;       // pas vanaf het eerste Versie-blok (de nieuwste) afdrukken
            foreach (string lijn in tekst.Split('\n'))
            {
                if (lijn.StartsWith("Versie "))
                {
                    // Klaar zodra we het vorige versie-blok tegenkomen,
                    // of na het eerste blok als er geen vorige versie is.
                    if (vorige.Length > 0 && lijn.Trim() == "Versie " + vorige || doen && vorige.Length == 0) break;
                    doen = true;
                }
                if (doen) b.Append(lijn).Append("\r\n");
            }
            return b.ToString().Trim();
        }

        public static void Toon(IWin32Window eigenaar, string welk, string tekst)
        {
            string titel = welk == "manual" ? "Manual"
                       : welk == "wijzigingen" ? Engels.T("Wat is er nieuw", "What's new")
                       : Engels.T("Handleiding", "Manual (Dutch)");
            // A null tekst means "read the whole file". A non-null tekst, such as the result of
            // NieuwSinds, also makes the window show the "All changes" button.
            string actueel = tekst ?? Lees(welk);
            if (actueel.Length == 0) actueel = Engels.T("Ik kan dit bestand niet vinden.", "I can't find this file.");
            Form f = eigenaar as Form;
            using (TekstVenster v = new TekstVenster(titel + " - BeldeRel",
                                                     actueel,
                                                     f != null ? f.Font : null, tekst != null))
                v.ShowDialog(eigenaar);
        }

        private TekstVenster(string titel, string inhoud, Font letters, bool alleenNieuw)
        {
            Text = titel;
            // Icon extraction can throw; the window then keeps the default icon.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            if (letters != null) Font = letters; // dezelfde (leesbare) letters als het hoofdvenster
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(900, 700);
            MinimizeBox = false;
            KeyPreview = true;

            TextBox vak = new TextBox();
            vak.Multiline = true;
            vak.ReadOnly = true;
            vak.ScrollBars = ScrollBars.Vertical;
            vak.WordWrap = true;
            vak.Dock = DockStyle.Fill;
            // The multiline TextBox only breaks lines on "\r\n", so every ending is first reduced
            // to '\n' and then expanded, which also avoids doubling existing "\r\n" pairs.
            vak.Text = inhoud.Replace("\r\n", "\n").Replace("\n", "\r\n");
            vak.AccessibleName = titel;
            vak.TabStop = true;

            FlowLayoutPanel knoppen = new FlowLayoutPanel();
            knoppen.Dock = DockStyle.Bottom;
            knoppen.AutoSize = true;
            knoppen.Padding = new Padding(8);

            Button sluiten = new Button();
            sluiten.Text = Engels.T("&Sluiten", "&Close");
            sluiten.AutoSize = true;
            sluiten.Click += delegate(object a, EventArgs b) { Close(); };
            knoppen.Controls.Add(sluiten);

            // Only offered when a partial text was passed in; the button replaces it with the full
            // change list.
            if (alleenNieuw)
            {
                Button alles = new Button();
                alles.Text = Engels.T("&Alle wijzigingen", "&All changes");
                alles.AutoSize = true;
                alles.Click += delegate(object a, EventArgs b)
                {
                    vak.Text = Lees("wijzigingen").Replace("\r\n", "\n").Replace("\n", "\r\n");
                    vak.Focus();
                    vak.Select(0, 0);
                };
                knoppen.Controls.Add(alles);
            }

            // Escape closes the window through this button.
            CancelButton = sluiten;
            // The Fill box is added before the Bottom panel, so the panel takes its strip first
            // and the box fills what remains.
            Controls.Add(vak);
            Controls.Add(knoppen);

            // Putting the caret at the start on Shown makes reading begin at the top instead of
            // with the whole text selected.
            Shown += delegate(object a, EventArgs b) { vak.Focus(); vak.Select(0, 0); vak.ScrollToCaret(); };
        }
    }

    /// <summary>
    /// Het kleine venster om je eigen sneltoets voor Maatje te kiezen:
    /// druk in het vak op de toetsen die je wilt gebruiken.
    /// </summary>
    class SneltoetsVenster : Form
    {
        /// <summary>
        /// Stays Keys.None until a valid combination is pressed; Save checks this.
        /// </summary>
        public Keys Gekozen = Keys.None;
        /// <summary>
        /// Set only by the "No shortcut" button, which also returns OK, so after OK the caller must
        /// check this before Gekozen.
        /// </summary>
        public bool Uitzetten;
        readonly TextBox vak;
        readonly Label uitleg;

        public SneltoetsVenster(string nu, Font letters)
        {
            Text = Engels.T("Sneltoets kiezen", "Choose a shortcut key");
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            Font = letters; // de leesbare letters van Maatje zelf
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(16);

            FlowLayoutPanel inhoud = new FlowLayoutPanel();
            inhoud.FlowDirection = FlowDirection.TopDown;
            inhoud.AutoSize = true;
            inhoud.WrapContents = false;

            uitleg = new Label();
            uitleg.AutoSize = true;
            uitleg.MaximumSize = new Size(560, 0);
            uitleg.Text = Engels.Aan
                ? "In the box below, press the keys you want to use to call Maatje. " +
                  "Always use Ctrl or Alt, for example Ctrl, Alt and M. " +
                  "Choose a combination you don't use for anything else. " +
                  (nu.Length > 0 ? "Now it is: " + nu + "." : "There is no shortcut key now.")
                : "Druk in het vak hieronder op de toetsen die je wilt gebruiken om Maatje op te roepen. " +
                  "Gebruik altijd Ctrl of Alt, bijvoorbeeld Ctrl, Alt en M. " +
                  "Kies een combinatie die je nog nergens anders voor gebruikt. " +
                  (nu.Length > 0 ? "Nu is het: " + nu + "." : "Er is nu geen sneltoets.");

            vak = new TextBox();
            vak.ReadOnly = true;
            vak.Width = 400;
            vak.AccessibleName = Engels.T("Druk hier op je sneltoets", "Press your shortcut key here");
            vak.Text = nu;
            vak.KeyDown += new KeyEventHandler(VakToetsen);

            FlowLayoutPanel knoppen = new FlowLayoutPanel();
            knoppen.AutoSize = true;
            Button opslaan = new Button();
            opslaan.Text = Engels.T("&Opslaan", "&Save");
            opslaan.AutoSize = true;
            Button geen = new Button();
            geen.Text = Engels.T("&Geen sneltoets", "&No shortcut");
            geen.AutoSize = true;
            Button annuleren = new Button();
            annuleren.Text = Engels.T("Annuleren", "Cancel");
            annuleren.AutoSize = true;

            opslaan.Click += delegate(object a, EventArgs b)
            {
                // Save refuses to close without a chosen combination and announces why instead.
                if (Gekozen != Keys.None)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else Meld(Engels.T("Druk eerst op een sneltoets in het vak.", "First press a shortcut key in the box."));
            };
            geen.Click += delegate(object a, EventArgs b)
            {
                Uitzetten = true;
                DialogResult = DialogResult.OK;
                Close();
            };
            annuleren.Click += delegate(object a, EventArgs b)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            knoppen.Controls.Add(opslaan);
            knoppen.Controls.Add(geen);
            knoppen.Controls.Add(annuleren);
            CancelButton = annuleren;

            inhoud.Controls.Add(uitleg);
            inhoud.Controls.Add(vak);
            inhoud.Controls.Add(knoppen);
            Controls.Add(inhoud);

            Shown += delegate(object a, EventArgs b) { vak.Focus(); };
        }

        void VakToetsen(object sender, KeyEventArgs e)
        {
            Keys toets = e.KeyCode;
            // Tab and Escape are let through so the user can move on to Save or cancel via
            // CancelButton.
            if (toets == Keys.Tab || toets == Keys.Escape) return; // gewone toetsen, Esc sluit
            // Every other key is swallowed so it does not reach the box or the form's own
            // handling.
            e.SuppressKeyPress = true;
            e.Handled = true;
            // A lone modifier press (Keys.Menu is Alt) just waits for the main key that completes
            // the combination.
            if (toets == Keys.ControlKey || toets == Keys.Menu || toets == Keys.ShiftKey
                || toets == Keys.LWin || toets == Keys.RWin) return; // alleen een toets afwachten
            // Shift alone is not enough; a combination without Ctrl or Alt is rejected with a
            // spoken hint.
            if (!e.Control && !e.Alt)
            {
                Meld(Engels.T("Gebruik ook Ctrl of Alt. Bijvoorbeeld Ctrl, Alt en M.", "Also use Ctrl or Alt. For example Ctrl, Alt and M."));
                return;
            }
            // For example, Ctrl+Alt+M gives Control | Alt | M, which Beschrijf shows as "Ctrl +
            // Alt + M".
            Gekozen = e.Modifiers | toets;
            vak.Text = Beschrijf(Gekozen);
            Meld(Engels.T("Gekozen: " + vak.Text + ". Druk op Tab en daarna op Opslaan.", "Chosen: " + vak.Text + ". Press Tab and then Save."));
        }

        public static string Beschrijf(Keys k)
        {
            if (k == Keys.None) return "";
            System.Collections.Generic.List<string> delen = new System.Collections.Generic.List<string>();
            if ((k & Keys.Control) != 0) delen.Add("Ctrl");
            if ((k & Keys.Alt) != 0) delen.Add("Alt");
            if ((k & Keys.Shift) != 0) delen.Add("Shift");
            // The KeyCode mask removes the modifier bits and leaves only the main key.
            Keys hoofd = k & Keys.KeyCode;
            string naam = hoofd.ToString();
            // Digit keys are named "D0" to "D9", so Ctrl+5 would read "D5"; dropping the first
            // character gives "5".
            if (hoofd >= Keys.D0 && hoofd <= Keys.D9) naam = naam.Substring(1); // 0 .. 9
            delen.Add(naam);
            return string.Join(" + ", delen.ToArray());
        }

        void Meld(string tekst)
        {
            // The notification types and method are found by name through reflection. On a runtime
            // that lacks them, the lookup or invoke fails, the catch swallows it, and the message
            // is simply not announced.
            try
            {
                Assembly winf = typeof(Form).Assembly;
                Type soort = winf.GetType("System.Windows.Forms.Automation.AutomationNotificationKind");
                Type afwerking = winf.GetType("System.Windows.Forms.Automation.AutomationNotificationProcessing");
                typeof(AccessibleObject)
                    .GetMethod("RaiseAutomationNotification", new Type[] { soort, afwerking, typeof(string) })
                    .Invoke(vak.AccessibilityObject, new object[] { Enum.ToObject(soort, 2), Enum.ToObject(afwerking, 1), tekst });
            }
            catch { }
        }
    }
}
