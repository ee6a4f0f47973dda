/*
 * Runs the program's self-test modes as a separate mono process through TestHulp.Draai, as a user
 * would start them. Each mode writes its report to the temporary file given as the first argument
 * after the mode. Exit code 0 means the mode passed, and the report is then checked for a key
 * line.
 */
using System.IO;
using Xunit;

namespace BeldeRel.Tests
{
    // The program's self-tests, started as a user or developer starts them: mono BeldeRel.exe --test-...
    public class ZelftestTests
    {
        private static string Uit() { return Path.GetTempFileName(); }

        [Fact]
        public void BegrijpSchrijftPerZinHetAntwoord()
        {
            string uit = Uit();
            // The sentences after the output path are answered one by one, each on a line as
            // sentence => answer.
            Assert.Equal(0, TestHulp.Draai(null, "--test-begrijp", uit, "help", "wat is 12 keer 13"));
            // The report is split on CRLF, so the first entry is the answer to help.
            string[] regels = File.ReadAllText(uit).Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            Assert.StartsWith("help => Ik kan ", regels[0]);
            Assert.Contains("wat is 12 keer 13 => 12 keer 13 is 156.", File.ReadAllText(uit));
        }

        [Fact]
        public void RekenzelftestenMetDatumsZijnAllemaalGoed()
        {
            foreach (string modus in new[] { "--test-feestdagen", "--test-weken", "--test-mail" })
            {
                string uit = Uit();
                Assert.Equal(0, TestHulp.Draai(null, modus, uit));
                Assert.EndsWith("Alles goed.", File.ReadAllText(uit).TrimEnd());
            }
        }

        [Fact]
        public void HerinneringenProgrammasEnSysteemSchrijvenHunVerslag()
        {
            string uit = Uit();
            Assert.Equal(0, TestHulp.Draai(null, "--test-herinneringen", uit, "herinner me morgen om 9 uur aan de tandarts"));
            // The reminder for tomorrow at 9 must show up as 09:00 in the report.
            Assert.Contains("09:00", File.ReadAllText(uit));

            Assert.Equal(0, TestHulp.Draai(null, "--test-systeem", uit));
            Assert.Contains(System.Environment.MachineName, File.ReadAllText(uit));
        }

        [Fact]
        public void SnelheidstestMeetTegenDeVervanger()
        {
            string uit = Uit();
            string adres = TestHulp.Internet();
            // The environment setting points the speed test at the local replacement's address, so
            // the measurement stays on this machine.
            Assert.Equal(0, TestHulp.Draai("MAATJE_SNELHEID_SERVER=" + adres + "/speed.cloudflare.com/", "--test-snelheid", uit));
            string tekst = File.ReadAllText(uit);
            Assert.Contains("Je internetsnelheid: downloaden ", tekst);
            Assert.Contains("Testserver: Amsterdam.", tekst);
        }
    }
}
