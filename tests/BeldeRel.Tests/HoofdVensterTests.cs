/*
 * Drives the main window as a user would: it opens a real HoofdVenster, puts text in the input
 * box, simulates Enter through reflection and reads the conversation box. Every Maatje reply is
 * appended as a "Maatje: " line, so most checks look at the last line only. The tests cover plain
 * answers, yes/no questions answered by button or by typing, the font shortcut, hidden password
 * input, and messages from the background while a question is open. Settings a test changes are
 * read first and put back in finally.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BeldeRel.Tests
{
    // The conversation in the main window, as a user has it: typing, Enter, Ja and Nee.
    public class HoofdVensterTests
    {
        /// <summary>
        /// The running assembly's version is saved as the known one before the window is
        /// constructed, so the window sees no version change.
        /// </summary>
        private static HoofdVenster Open()
        {
            // Without a new version no "Wat is er nieuw" window comes in between when it is shown.
            Hulpjes.ZetInstelling("versie", typeof(HoofdVenster).Assembly.GetName().Version.ToString());
            var v = new HoofdVenster();
            v.Show();
            // Lets the window handle its pending messages, such as those from Show, before the
            // test types.
            Application.DoEvents();
            return v;
        }

        /// <summary>
        /// Searches all nested controls by name and takes the first match; it throws if no control
        /// has that name, so a renamed control fails the test at once.
        /// </summary>
        private static T Vind<T>(Form v, string naam) where T : Control { return (T)v.Controls.Find(naam, true)[0]; }

        private static string Gesprek(Form v) { return Vind<TextBox>(v, "gesprek").Text; }

        private static void Typ(Form v, string tekst)
        {
            TextBox invoer = Vind<TextBox>(v, "invoer");
            invoer.Text = tekst;
            // OnKeyDown is protected, so it is called through reflection with Enter, the same path
            // a real key press takes into the window.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(invoer, new object[] { new KeyEventArgs(Keys.Enter) });
        }

        private static string LaatsteRegel(Form v)
        {
            // The last element is the latest line only while the conversation does not end in a
            // line break; with a trailing CRLF it would be empty.
            string[] regels = Gesprek(v).Split(new[] { "\r\n" }, StringSplitOptions.None);
            return regels[regels.Length - 1];
        }

        [Fact]
        public void GewoonAntwoordEnLeegVakEnEngels()
        {
            string taal = Hulpjes.Instelling("taal", null);
            try
            {
                using (var v = Open())
                {
                    Typ(v, "hoe laat is het");
                    Assert.Contains("Jij: hoe laat is het\r\nMaatje: Het is ", Gesprek(v));
                    // The answer kept in Hulpjes.LaatsteAntwoord equals the text the window
                    // showed.
                    Assert.Equal(LaatsteRegel(v), "Maatje: " + Hulpjes.LaatsteAntwoord);

                    // Spaces alone count as nothing typed.
                    Typ(v, "   ");
                    Assert.Equal("Maatje: Je hebt nog niets getypt. Typ bijvoorbeeld: geluid harder.", LaatsteRegel(v));

                    // Everything Maatje says goes through the translation.
                    Hulpjes.ZetInstelling("taal", "en");
                    Typ(v, "");
                    Assert.Equal("Maatje: You haven't typed anything yet. For example, type: volume up.", LaatsteRegel(v));
                }
                // After the window is disposed, no reporter for background messages is left
                // behind.
                Assert.Null(Hulpjes.Melder);
            }
            finally { Hulpjes.ZetInstelling("taal", taal); }
        }

        [Fact]
        public void VraagMetJaEnNee()
        {
            using (var v = Open())
            {
                Button ja = Vind<Button>(v, "ja"), nee = Vind<Button>(v, "nee");
                // The buttons stay off while no question is open.
                Assert.False(ja.Enabled);

                Typ(v, "maak opdracht test: geluid op 40");
                Assert.EndsWith(" Is dat goed? Kies Ja of Nee, of typ ja of nee.", LaatsteRegel(v));
                Assert.True(ja.Enabled && nee.Enabled);
                // A typed "ja" answers the question just like the button does, and switches the
                // buttons off again.
                Typ(v, "ja");
                Assert.False(ja.Enabled);
                Typ(v, "mijn opdrachten");
                Assert.Contains("test", LaatsteRegel(v));

                // No with the button: nothing happens.
                Typ(v, "verwijder opdracht test");
                nee.PerformClick();
                Assert.Equal("Maatje: Oké, ik doe niets.", LaatsteRegel(v));

                // Anything other than yes or no drops the question; a yes after that no longer does it.
                Typ(v, "verwijder opdracht test");
                // Typing another sentence closes the open question: the buttons go off and the
                // command is kept.
                Typ(v, "hoe laat is het");
                Assert.False(ja.Enabled);
                Typ(v, "mijn opdrachten");
                Assert.Contains("test", LaatsteRegel(v));

                Typ(v, "verwijder opdracht test");
                // The button answers the question that was just asked again.
                ja.PerformClick();
                Typ(v, "mijn opdrachten");
                Assert.DoesNotContain("test", LaatsteRegel(v));
            }
        }

        [Fact]
        public void CtrlEnPlusMaaktDeLettersGroter()
        {
            // The setting letters starts at 14 for this block.
            TestHulp.Met(new[] { "letters" }, new[] { "14" }, () =>
            {
                using (var v = Open())
                {
                    // The keys as the window gets them; Mono never fires the menu shortcuts.
                    typeof(HoofdVenster).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(v, new object[] { new Message(), Keys.Control | Keys.Oemplus });
                    // One Ctrl with plus raises the font by 2 points, from 14 to 16, both in the
                    // setting and in the window's font.
                    Assert.Equal("16", Hulpjes.Instelling("letters", null));
                    Assert.Equal(16, (int)Math.Round(v.Font.SizeInPoints));
                }
            });
        }

        [Fact]
        public void WachtwoordKomtNietInHetGesprekEnGaatNaarBegrijp()
        {
            string smtp = Hulpjes.Instelling("mailsmtp", null);
            try
            {
                using (var v = Open())
                {
                    TextBox invoer = Vind<TextBox>(v, "invoer");
                    Typ(v, "koppel mijn mail");
                    // After the address, the window asks for the password and hides what is typed.
                    Typ(v, "piet@voorbeeld.nl");
                    Assert.Contains("Wat je typt zie je niet op het scherm", LaatsteRegel(v));
                    Assert.True(invoer.UseSystemPasswordChar);

                    // An empty box leaves the password still to be typed.
                    Typ(v, "");
                    Assert.True(invoer.UseSystemPasswordChar);

                    // "stop" as the password: the mail stops, without trying the server.
                    Typ(v, "stop");
                    Assert.Equal("Maatje: Oké, ik koppel je mail niet.", LaatsteRegel(v));
                    // The password line is never echoed as "Jij: ..." in the conversation, even
                    // when it is "stop".
                    Assert.DoesNotContain("Jij: stop", Gesprek(v));
                    // After stopping, typed text is shown normally again.
                    Assert.False(invoer.UseSystemPasswordChar);
                }
            }
            finally { Hulpjes.ZetInstelling("mailsmtp", smtp); }
        }

        [Fact]
        public void MeldingenVanuitDeAchtergrondLatenDeVraagStaan()
        {
            string makkelijk = Hulpjes.Instelling("makkelijk", null);
            try
            {
                using (var v = Open())
                {
                    // Leaves a yes/no question open while the background messages arrive.
                    Typ(v, "maak opdracht test: geluid op 40");
                    // Easy language only after the question: in easy language I may not make commands.
                    Hulpjes.ZetInstelling("makkelijk", "aan");
                    // Easy language changes this sentence, so the test can tell translated output
                    // from literal output.
                    string vertaald = MakkelijkeTaal.Maak("Typ help.");
                    Assert.NotEqual("Typ help.", vertaald);

                    Hulpjes.MeldVanuitAchtergrond("Typ help.");
                    Hulpjes.MeldLetterlijkVanuitAchtergrond("Typ help.");
                    // Background messages reach the window through its message loop, so the loop
                    // is pumped a number of times before checking.
                    for (int i = 0; i < 20; i++) Application.DoEvents();
                    // MeldVanuitAchtergrond goes through easy language, while
                    // MeldLetterlijkVanuitAchtergrond shows the text as given; both appear in the
                    // order sent, and the last one becomes the latest answer.
                    Assert.EndsWith("Maatje: " + vertaald + "\r\nMaatje: Typ help.", Gesprek(v));
                    Assert.Equal("Typ help.", Hulpjes.LaatsteAntwoord);

                    // The question from before the messages is still open, so Nee still answers
                    // it, now in easy language.
                    Vind<Button>(v, "nee").PerformClick();
                    Assert.Equal("Maatje: " + MakkelijkeTaal.Maak("Oké, ik doe niets."), LaatsteRegel(v));
                }
            }
            finally { Hulpjes.ZetInstelling("makkelijk", makkelijk); }
        }
    }
}
