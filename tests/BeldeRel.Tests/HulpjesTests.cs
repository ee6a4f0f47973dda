/*
 * Pins the helper rules the functions rely on. These are text normalisation and reading numbers
 * from a Vraag, a bounded edit distance for typos, settings that return exactly what was stored,
 * and lists that come back from a file unchanged.
 */
using System.Collections.Generic;
using Xunit;

namespace BeldeRel.Tests
{
    // The rules of Hulpjes the functions rest on: normalising, typos, settings and lists.
    public class HulpjesTests
    {
        [Fact]
        public void NormaliseerHaaltAccentenEnLeestekensWegEnVraagLeestGetal()
        {
            // The text is lower-cased, accents are dropped, punctuation becomes single spaces and
            // the outer spaces are trimmed; null gives an empty string.
            Assert.Equal("prive venster m n e mail", Hulpjes.Normaliseer("  Privé-venster: m'n E-mail! "));
            Assert.Equal("", Hulpjes.Normaliseer(null));
            var v = new Vraag("Zet het geluid op 30%");
            Assert.Equal(30, v.Getal);
            // -1 stands for no number in the sentence.
            Assert.Equal(-1, new Vraag("geluid harder").Getal);
            Assert.True(new Vraag("zet wifi aan").Aan);
            // Woord matches whole words only, so "aan" inside "aanzetten" does not count.
            Assert.False(Hulpjes.Woord("aanzetten", "aan"));
        }

        [Fact]
        public void AfstandIsPreciesTotMaxEnDaarbovenMeerDanMax()
        {
            Assert.Equal(1, Hulpjes.Afstand("geluit", "geluid", 2));
            Assert.Equal(2, Hulpjes.Afstand("radoi", "radio", 2));
            // Above the limit the result is only promised to exceed it, not to be the exact
            // distance.
            Assert.True(Hulpjes.Afstand("muis", "toetsenbord", 2) > 2);
            Assert.True(Hulpjes.Afstand("abcdef", "uvwxyz", 1) > 1);
        }

        [Fact]
        public void InstellingenEnLijstenKomenOnveranderdTerug()
        {
            Hulpjes.ZetInstelling("proef.leeg", "");
            // An empty value is a stored value, distinct from a setting that was never set, which
            // gives the default.
            Assert.Equal("", Hulpjes.Instelling("proef.leeg", "standaard"));
            Assert.Equal("standaard", Hulpjes.Instelling("proef.nooit", "standaard"));
            Hulpjes.ZetInstelling("mailimap:piet@x.nl", "imap.x.nl|993");
            Assert.Equal("imap.x.nl|993", Hulpjes.Instelling("mailimap:piet@x.nl"));

            // Tabs, line breaks, backslashes and pipes inside fields, and a row of one field, all
            // have to come back unchanged.
            var lijst = new List<string[]> { new[] { "a\tb", "regel 1\r\nregel 2", "c:\\map|x" }, new[] { "alleen" } };
            Assert.True(Hulpjes.SchrijfLijst("proef-lijst.txt", lijst));
            var terug = Hulpjes.LeesLijst("proef-lijst.txt");
            Assert.Equal(lijst, terug);
            // A missing file reads as an empty list.
            Assert.Empty(Hulpjes.LeesLijst("bestaat-niet.txt"));
        }
    }
}
