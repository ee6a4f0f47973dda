/*
 * Checks the assistant with no language model, with a model file that exists but cannot load, and
 * through the Assistent.Test command-line check. Each instance gets its own temporary folder,
 * created in the constructor and deleted in Dispose, for files that Test writes. The broken-model
 * test puts a zero-filled .gguf in Maatje's model folder so Assistent.Klaar becomes true, waits on
 * Melder for the failure that arrives in the background, and then removes the model through Maatje
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace BeldeRel.Tests
{
    // The assistant (Z24-Z28) without a language model, with a broken language model, and --test-assistent.
    public class AssistentTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps repeated or parallel runs from sharing a folder.
        /// </summary>
        private readonly string map = Path.Combine(Path.GetTempPath(), "assistenttest-" + Guid.NewGuid().ToString("N"));

        public AssistentTests()
        {
            Directory.CreateDirectory(map);
        }

        public void Dispose()
        {
            // Cleanup errors are swallowed so a locked file cannot fail the test.
            try { Directory.Delete(map, true); } catch { }
        }

        [Fact]
        public void ZonderTaalmodelZegtMaatjeWatErNodigIsEnValtEenVrijeVraagDoor()
        {
            Assert.False(Assistent.Klaar);
            Assert.StartsWith("Er staat nog geen taalmodel op je computer", TestHulp.Zeg("welk taalmodel"));
            Assert.StartsWith("Ik heb de assistent gecontroleerd:", TestHulp.Zeg("assistent controleren"));

            Antwoord a = Functies.Begrijp("taalmodel downloaden");
            // Downloading always asks first, and the question starts by saying what will be
            // downloaded.
            Assert.True(a.AltijdVragen);
            Assert.StartsWith("Ik download ", a.Tekst);
            Assert.Contains("Qwen2.5 1,5B", TestHulp.Zeg("klein taalmodel downloaden"));
            Assert.Contains("Gemma 3 12B", TestHulp.Zeg("groot taalmodel downloaden"));

            a = Functies.Begrijp("nieuw gesprek");
            Assert.Equal("Ik begin een nieuw gesprek. De assistent is het vorige gesprek vergeten.", a.Tekst);
            // Starting a new conversation works without a model; its action returns an empty
            // string.
            Assert.Equal("", a.Doe());

            Assert.Equal("Daarvoor is eerst een taalmodel nodig. Zeg: taalmodel downloaden.", TestHulp.Zeg("assistent, schrijf een kort gedicht over de herfst"));
            Assert.Equal("De assistent is niet aan het nadenken.", TestHulp.Zeg("stop met nadenken"));
            Assert.Equal("Er staat geen taalmodel op je computer.", TestHulp.Zeg("taalmodel verwijderen"));
            Assert.Null(Assistent.VraagEenmalig("Zeg hallo."));

            // Without a model a free question gets the ordinary "Dat snap ik" reply, while a quiz
            // answers with the model hint.
            Assert.StartsWith("Dat snap ik", TestHulp.Zeg("waarom is de lucht blauw"));
            Assert.Contains("daarvoor is eerst een taalmodel nodig", TestHulp.Zeg("quiz over vogels"));
        }

        [Fact]
        public void TestAssistentSchrijftFoutVoorOntbrekendEnKapotModel()
        {
            string uit = Path.Combine(map, "uit.txt");
            // Arguments are the flag, the output file and the model path, then prompts; on an
            // error Test returns 1 and writes "FOUT: " followed by the exception type to the
            // output file.
            Assert.Equal(1, Assistent.Test(new[] { "--test-assistent", uit, Path.Combine(map, "missing.gguf"), "hallo", "x" }));
            Assert.StartsWith("FOUT: System.IO.FileNotFoundException", File.ReadAllText(uit));

            // A file that is no GGUF. (Next to BeldeRel.exe LLamaSharp refuses it; next to the tests
            // LLamaSharp's own native libraries are missing, and the error is that.)
            string kapot = Path.Combine(map, "kapot.gguf");
            // 4096 zero bytes: a file with the right extension that is not a usable model.
            File.WriteAllBytes(kapot, new byte[4096]);
            Assert.Equal(1, Assistent.Test(new[] { "--test-assistent", uit, kapot, "hallo" }));
            // Only the prefix is checked, because which error occurs depends on where the test
            // runs.
            Assert.StartsWith("FOUT: ", File.ReadAllText(uit));
        }

        [Fact]
        public void MetEenKapotTaalmodelGaatEenVrijeVraagNaarDeAssistentEnMeldtDeFout()
        {
            // Only the presence of this file in this folder makes Klaar true and selects the small
            // model.
            string modelMap = Path.Combine(Hulpjes.MaatjeMap(), "taalmodellen", "qwen2.5-1.5b");
            Directory.CreateDirectory(modelMap);
            File.WriteAllBytes(Path.Combine(modelMap, "Qwen2.5-1.5B-Instruct-Q4_K_M.gguf"), new byte[4096]);
            var meldingen = new List<string>();
            Action<string> oud = Hulpjes.Melder;
            // Melder can be called from the background thread, so additions are locked.
            Hulpjes.Melder = t => { lock (meldingen) meldingen.Add(t); };
            try
            {
                Assert.True(Assistent.Klaar);
                Assert.StartsWith("De assistent gebruikt het kleine taalmodel (Qwen2.5 1,5B)", TestHulp.Zeg("welk taalmodel"));
                Assert.Null(Assistent.VraagEenmalig("Zeg hallo."));

                Antwoord a = Functies.Begrijp("waarom is de lucht blauw");
                // The question goes to the assistant, which replies at once that it is thinking
                // and reports later.
                Assert.Equal("De assistent denkt na. Ik zeg het antwoord als het klaar is.", a.Doe());
                // Polls at most 300 times 100 ms, thirty seconds, for the first report.
                for (int i = 0; i < 300 && meldingen.Count == 0; i++) Thread.Sleep(100);
                Assert.Equal(new[] { "Het lukte de assistent niet om te antwoorden. Zeg assistent controleren." }, meldingen);
                Assert.Contains("- Taalmodel: het kleine taalmodel (Qwen2.5 1,5B) staat op je computer, maar start niet.", TestHulp.Zeg("assistent controleren"));

                // Removal always asks first, deletes the whole model folder and turns Klaar false
                // again.
                a = Functies.Begrijp("taalmodel verwijderen");
                Assert.True(a.AltijdVragen);
                Assert.Equal("Het taalmodel is weg.", a.Doe());
                Assert.False(Directory.Exists(modelMap));
                Assert.False(Assistent.Klaar);
            }
            finally
            {
                Hulpjes.Melder = oud;
                try { Directory.Delete(modelMap, true); } catch { }
            }
        }
    }
}
