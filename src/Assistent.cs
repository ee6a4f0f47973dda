/*
 * Runs a local language model through LLamaSharp on the processor, answers questions with it,
 * downloads and deletes its model files, and registers the spoken commands for all of this. A
 * model counts as present when its file exists, and the first present one in the preference list
 * is used. The loaded weights and their settings are shared by every caller and guarded by one
 * lock, so only one answer is produced at a time. The running conversation is a shared list under
 * its own lock. Each question copies that list to a background thread, and the answer is written
 * back only if it was not cancelled. Registreer adds five commands, AlsVangnet routes otherwise
 * unhandled questions here, and Test runs a command-line check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using LLama;
using LLama.Common;
using LLama.Native;
using LLama.Sampling;

namespace BeldeRel
{
    // The assistant with a language model on this computer (Z24-Z28), through LLamaSharp on the processor.
    internal static class Assistent
    {
        const string Groep = "Maatje zelf";

        // ---------------------------------------------------------------- the list of language models
        // Grootte in bytes, Geheugen the GB of memory the computer needs at least.
        // Mappen is the model's folder in MaatjeMap().
        static readonly Taalmodel Klein = new Taalmodel { Id = "qwen2.5-1.5b", Mappen = new[] { "taalmodellen", "qwen2.5-1.5b" }, Grootte = 986048768L,
            Naam = "het kleine taalmodel (Qwen2.5 1,5B)", Name = "the small language model (Qwen2.5 1.5B)", Geheugen = 4 };
        /// <summary>
        /// Its Geheugen of 8 GB is the threshold Keuze checks when the user does not ask for small
        /// or large.
        /// </summary>
        static readonly Taalmodel Standaard = new Taalmodel { Id = "gemma-3-4b", Mappen = new[] { "taalmodellen", "gemma-3-4b" }, Grootte = 2489757856L,
            Naam = "het taalmodel Gemma 3 (4B)", Name = "the language model Gemma 3 (4B)", Geheugen = 8 };
        static readonly Taalmodel Groot = new Taalmodel { Id = "gemma-3-12b", Mappen = new[] { "taalmodellen", "gemma-3-12b" }, Grootte = 7300574976L,
            Naam = "het grote taalmodel (Gemma 3 12B)", Name = "the large language model (Gemma 3 12B)", Geheugen = 16 };

        // The best model first: it is used when there are more on the computer.
        static readonly Taalmodel[] Modellen = { Groot, Standaard, Klein };

        // Where each model comes from (the last part is also the file name).
        static readonly Dictionary<string, string> Adressen = new Dictionary<string, string>
        {
            { "qwen2.5-1.5b", "https://huggingface.co/lmstudio-community/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/Qwen2.5-1.5B-Instruct-Q4_K_M.gguf" },
            { "gemma-3-4b", "https://huggingface.co/ggml-org/gemma-3-4b-it-GGUF/resolve/main/gemma-3-4b-it-Q4_K_M.gguf" },
            { "gemma-3-12b", "https://huggingface.co/ggml-org/gemma-3-12b-it-GGUF/resolve/main/gemma-3-12b-it-Q4_K_M.gguf" },
        };

        /// <summary>
        /// Builds the model's folder from Hulpjes.MaatjeMap() and the Mappen parts, for example
        /// MaatjeMap\taalmodellen\gemma-3-4b.
        /// </summary>
        static string Map(Taalmodel m) { return Path.Combine(Hulpjes.MaatjeMap(), Path.Combine(m.Mappen)); }
        /// <summary>
        /// The file name is the address text after its last '/', so the file on disk is always
        /// named after its download address.
        /// </summary>
        static string Bestand(Taalmodel m) { string a = Adressen[m.Id]; return Path.Combine(Map(m), a.Substring(a.LastIndexOf('/') + 1)); }
        static string Naam(Taalmodel m) { return Engels.T(m.Naam, m.Name); }

        /// <summary>The full path when the model is completely downloaded, otherwise null.</summary>
        static string Pad(Taalmodel m)
        {
            // Any exception while building the path counts the same as a missing file: the model
            // is treated as not downloaded.
            try { string p = Bestand(m); return File.Exists(p) ? p : null; }
            catch { return null; }
        }

        static Taalmodel InGebruik()
        {
            // Because Modellen is ordered largest first, the largest model on disk wins when
            // several are present.
            foreach (Taalmodel m in Modellen) if (Pad(m) != null) return m;
            return null;
        }

        /// <summary>This computer's memory in GB (8 when it can't be read).</summary>
        static int GeheugenGB()
        {
            // Converts bytes to GiB and rounds, so a machine that reports about 7.7 GiB counts as
            // 8 and still passes the 8 GB check for the standard model.
            try { return (int)Math.Round(new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory / (1024.0 * 1024 * 1024)); }
            catch { return 8; }
        }

        /// <summary>Small or large when asked for; otherwise the standard model if the memory allows it.</summary>
        static Taalmodel Keuze(Vraag v)
        {
            // The size words are checked before memory, so an explicit request overrides the
            // memory-based choice. Small is checked first, so a question that mentions both gets
            // the small model.
            if (v.Bevat("klein", "kleine") || v.Engels.Contains("small")) return Klein;
            if (v.Bevat("groot", "grote") || v.Engels.Contains("large")) return Groot;
            // Example: a computer that reports 6 GB gets the small model, and one that reports 8
            // or more gets the standard one. The large model is only chosen on request.
            return GeheugenGB() >= Standaard.Geheugen ? Standaard : Klein;
        }

        /// <summary>
        /// Ready means some model file exists on disk. It does not mean the model has been loaded
        /// or can start.
        /// </summary>
        public static bool Klaar { get { return InGebruik() != null; } }

        // ---------------------------------------------------------------- downloading

        static readonly Modeldownload download = new Modeldownload("Assistent");

        /// <summary>
        /// Counts as busy for as long as the downloader holds a model. Uitleg reads that same
        /// object to name the model being downloaded.
        /// </summary>
        public static bool Bezig { get { return download.Model != null; } }

        static int Procent { get { return download.Procent; } }

        public static void StopDownload() { download.Stop(); }

        static void Download(Taalmodel m)
        {
            // The downloader gets the model, its Id, the expected size and the target file, plus a
            // callback that opens the stream and a callback that reports success or failure in the
            // background.
            download.Start(m, m.Id, m.Grootte, Bestand(m), (stop, lengte) =>
            {
                // Like Gids.Haal: with MAATJE_INTERNET it comes from the stand-in on this computer.
                HttpWebRequest verzoek = (HttpWebRequest)WebRequest.Create(Gids.Adres(Adressen[m.Id]));
                verzoek.UserAgent = "BeldeRel";
                // The 30-second timeout covers getting the response. The 60-second
                // ReadWriteTimeout covers each read of the stream, so a long but steady download
                // is not cut off.
                verzoek.Timeout = 30000;
                verzoek.ReadWriteTimeout = 60000;
                // Aborting the request when the stop token fires makes a blocking read end, so a
                // stopped download does not hang.
                stop.Register(() => { try { verzoek.Abort(); } catch { } });
                HttpWebResponse antwoord = (HttpWebResponse)verzoek.GetResponse();
                // ContentLength is -1 when the server does not send it. The length is only
                // reported when it is known, and otherwise the size given to Start stays the
                // reference.
                if (antwoord.ContentLength > 0) lengte(antwoord.ContentLength);
                return antwoord.GetResponseStream();
            }, gelukt => Hulpjes.MeldVanuitAchtergrond(gelukt
                ? Engels.T("Het taalmodel is binnen. De assistent is klaar. Vraag maar iets, bijvoorbeeld: assistent, leg uit wat een router is.",
                           "The language model is ready. The assistant can help now. Ask something, for example: assistant, explain what a router is.")
                : Engels.T("Het downloaden van het taalmodel lukte niet. Kijk of er internet is en genoeg ruimte op je computer, en zeg dan nog eens taalmodel downloaden.",
                           "Downloading the language model didn't work. Check the internet and the free space on your computer, then say download language model again.")));
        }

        // ---------------------------------------------------------------- the language model itself

        static readonly object modelSlot = new object();
        /// <summary>
        /// gewichten, instellingen and geladenPad together describe the one loaded model. They
        /// change only inside Laad and Ontlaad under modelSlot.
        /// </summary>
        static LLamaWeights gewichten;
        static ModelParams instellingen;
        static string geladenPad;

        /// <summary>
        /// Lets the model answer a conversation (role "user"/"assistant" and the text). One at a time; the model
        /// stays loaded. When the conversation no longer fits, the oldest questions and answers go out of berichten.
        /// Throws when it fails.
        /// </summary>
        static string LaatAntwoorden(string pad, List<KeyValuePair<string, string>> berichten, CancellationToken stop)
        {
            // Holding modelSlot for the whole answer makes a second question, a load or an unload
            // wait until this answer is finished. The lock can be taken again inside Laad on the
            // same thread.
            lock (modelSlot)
            {
                Laad(pad);
                // At most 800 new tokens. That number is also the room reserved in the context
                // when the conversation is trimmed below.
                InferenceParams keuzes = new InferenceParams { MaxTokens = 800, SamplingPipeline = new DefaultSamplingPipeline { Temperature = 0.6f } };
                string opdracht;
                // The oldest question and answer go out of the conversation until it leaves room for the answer in the context.
                while (true)
                {
                    // The template is rebuilt on every pass, because it has to reflect the
                    // shortened berichten after each trim.
                    LLamaTemplate sjabloon = new LLamaTemplate(gewichten, false);
                    sjabloon.Add("system", Engels.T(
                        "Je bent de assistent van Maatje, een hulpprogramma voor mensen die computers moeilijk vinden. Antwoord in het Nederlands, kort en in eenvoudige taal.",
                        "You are the assistant of Maatje, a helper program for people who find computers hard. Answer in English, briefly and in simple words."));
                    foreach (KeyValuePair<string, string> b in berichten) sjabloon.Add(b.Key, b.Value);
                    // Ends the prompt with the opening of an assistant turn, so the model
                    // continues as the assistant.
                    sjabloon.AddAssistant = true;
                    opdracht = Encoding.UTF8.GetString(sjabloon.Apply().ToArray());
                    // Example: a prompt of 3,400 tokens plus 800 is 4,200, which does not fit the
                    // 4,096 context, so the first pair is dropped and the prompt is measured
                    // again. With fewer than 3 messages the loop stops regardless, so a single
                    // long question is sent as it is.
                    if (berichten.Count < 3 || gewichten.Tokenize(opdracht, true, true, Encoding.UTF8).Length + keuzes.MaxTokens < instellingen.ContextSize) break;
                    // Removes the oldest user and assistant pair. Callers see this trim because
                    // berichten is their own list.
                    berichten.RemoveRange(0, 2);
                }

                // ApplyTemplate is off because opdracht already holds the fully templated text.
                // Applying it again would wrap it twice.
                StatelessExecutor uitvoerder = new StatelessExecutor(gewichten, instellingen) { ApplyTemplate = false };
                StringBuilder tekst = new StringBuilder();
                // Waits on the async stream synchronously, because this method runs on the
                // caller's own thread or the background thread started by Denk.
                var stukken = uitvoerder.InferAsync(opdracht, keuzes, stop).GetAsyncEnumerator(stop);
                try
                {
                    while (stukken.MoveNextAsync().AsTask().GetAwaiter().GetResult()) tekst.Append(stukken.Current);
                }
                finally { stukken.DisposeAsync().AsTask().GetAwaiter().GetResult(); }
                // If the stop token fired part way, the text gathered so far is thrown away and
                // the cancellation surfaces as an exception.
                stop.ThrowIfCancellationRequested();
                return tekst.ToString().Trim();
            }
        }

        /// <summary>Loads the language model unless it is loaded already. Throws when it fails.</summary>
        static void Laad(string pad)
        {
            // Checked before anything else, so a missing file never unloads the model that is
            // already loaded.
            if (!File.Exists(pad)) throw new FileNotFoundException("Het taalmodel staat niet op deze computer: " + pad, pad);
            // Already loaded: no need to wait for an answer that is being made.
            if (geladenPad == pad) return;
            lock (modelSlot)
            {
                // Checked again under the lock, because another thread may have loaded the same
                // path while this one waited.
                if (geladenPad == pad) return;
                // Releases the previous model first, so two sets of weights are never held in
                // memory at once.
                Ontlaad();
                // A 4,096-token context and no GPU layers: everything runs on the processor.
                // LaatAntwoorden trims the conversation against this ContextSize.
                instellingen = new ModelParams(pad) { ContextSize = 4096, GpuLayerCount = 0 };
                gewichten = LLamaWeights.LoadFromFile(instellingen);
                geladenPad = pad;
            }
        }

        static void Ontlaad()
        {
            lock (modelSlot)
            {
                // A failing Dispose is ignored, so the fields are still cleared and the next Laad
                // starts clean.
                if (gewichten != null) { try { gewichten.Dispose(); } catch { } }
                gewichten = null;
                geladenPad = null;
            }
        }

        /// <summary>Null when the language model's library starts on this computer, otherwise the error.</summary>
        static string Werkt()
        {
            // Calling a native function forces the native library to load. An exception here means
            // it cannot start on this computer.
            try { NativeApi.llama_max_devices(); return null; }
            catch (Exception e) { SpraakLog.Schrijf("Assistent", "LLamaSharp start niet: " + e.Message); return e.Message; }
        }

        /// <summary>Loads the language model as a question does; false when that fails.</summary>
        static bool Laadt(Taalmodel m)
        {
            // When the file is missing, Pad gives null, File.Exists(null) is false, and Laad
            // throws, so that case also ends in false.
            try { Laad(Pad(m)); return true; }
            catch (Exception e) { SpraakLog.Schrijf("Assistent", "Het taalmodel start niet: " + e.Message); return false; }
        }

        /// <summary>
        /// One answer to one prompt, without a conversation before or after. Waits until it is done (5 minutes at most);
        /// null without a language model or when it fails.
        /// </summary>
        public static string VraagEenmalig(string prompt)
        {
            Taalmodel m = InGebruik();
            if (m == null || string.IsNullOrEmpty(prompt)) return null;
            try
            {
                // The five-minute token is passed to the model run. A timeout surfaces as an
                // exception and gives null.
                using (CancellationTokenSource tijd = new CancellationTokenSource(TimeSpan.FromMinutes(5)))
                    return LaatAntwoorden(Pad(m), new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("user", prompt) }, tijd.Token);
            }
            catch (Exception e) { SpraakLog.Schrijf("Assistent", e.Message); return null; }
        }

        // ---------------------------------------------------------------- the conversation

        static readonly object gesprekSlot = new object();
        /// <summary>
        /// The conversation in alternating user and assistant entries, guarded by gesprekSlot. Z25
        /// clears it and Denk extends it.
        /// </summary>
        static readonly List<KeyValuePair<string, string>> gesprek = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// The token of the question being answered, or null when none is. Only one question at a
        /// time may be in progress.
        /// </summary>
        static CancellationTokenSource denken;

        /// <summary>Sends the question to the assistant in the background; the answer comes word for word as a message.</summary>
        static string Denk(string vraag)
        {
            Taalmodel m = InGebruik();
            if (m == null) return NodigTekst();
            CancellationTokenSource cts;
            List<KeyValuePair<string, string>> berichten;
            lock (gesprekSlot)
            {
                // A second question is refused rather than queued while the first is still in
                // progress.
                if (denken != null)
                    return Engels.T("De assistent denkt nog na over je vorige vraag. Wil je die stoppen? Zeg dan: stop met nadenken.",
                                    "The assistant is still thinking about your previous question. To stop it, say: stop thinking.");
                gesprek.Add(new KeyValuePair<string, string>("user", vraag));
                // The background thread works on this copy, so gesprek can change meanwhile (for
                // example be cleared) without disturbing the run.
                berichten = new List<KeyValuePair<string, string>>(gesprek);
                denken = cts = new CancellationTokenSource();
            }
            // The path is looked up before the thread starts. A model deleted after this point
            // makes Laad throw inside the thread.
            string pad = Pad(m);
            Thread t = new Thread(() =>
            {
                string antwoord = null, fout = null;
                try { antwoord = LaatAntwoorden(pad, berichten, cts.Token); }
                catch (Exception e)
                {
                    if (!cts.IsCancellationRequested)
                    {
                        SpraakLog.Schrijf("Assistent", e.Message);
                        fout = Engels.T("Het lukte de assistent niet om te antwoorden. Zeg assistent controleren.", "The assistant couldn't answer. Say check assistant.");
                    }
                }
                lock (gesprekSlot)
                {
                    // A question without an answer goes out of the conversation, so "maak het korter" is about the previous answer.
                    if (antwoord != null && !cts.IsCancellationRequested)
                    {
                        // Mirrors the trimming that LaatAntwoorden did on the copy. Example:
                        // gesprek holds 7 entries and the trimmed copy holds 3, so the first 4 are
                        // removed and the two lists match again before the answer is added.
                        gesprek.RemoveRange(0, gesprek.Count - berichten.Count);
                        gesprek.Add(new KeyValuePair<string, string>("assistant", antwoord));
                    }
                    else if (gesprek.Count > 0 && gesprek[gesprek.Count - 1].Value == vraag) gesprek.RemoveAt(gesprek.Count - 1);
                    // After StopDenken a newer question may already own denken, so the field is
                    // only cleared when it still holds this run's token.
                    if (denken == cts) denken = null;
                }
                // A cancelled question produces no message at all, not even an error.
                if (cts.IsCancellationRequested) return;
                if (fout != null) Hulpjes.MeldVanuitAchtergrond(fout);
                else Hulpjes.MeldLetterlijkVanuitAchtergrond(antwoord.Length > 0 ? antwoord : Engels.T("De assistent weet hier geen antwoord op.", "The assistant has no answer to that."));
            });
            // A background thread, so an answer still being produced does not keep the program
            // running on exit.
            t.IsBackground = true;
            t.Start();
            return Engels.T("De assistent denkt na. Ik zeg het antwoord als het klaar is.", "The assistant is thinking. I'll tell you the answer when it's ready.");
        }

        /// <summary>
        /// Gives true when a question was in progress. It cancels that question and frees the slot
        /// at once, so a new question can start while the old thread winds down and waits for
        /// modelSlot.
        /// </summary>
        static bool StopDenken()
        {
            lock (gesprekSlot)
            {
                if (denken == null) return false;
                denken.Cancel();
                denken = null;
                return true;
            }
        }

        static string NodigTekst()
        {
            return Engels.T("Daarvoor is eerst een taalmodel nodig. Zeg: taalmodel downloaden.", "That needs a language model first. Say: download language model.");
        }

        // ---------------------------------------------------------------- explanation and check

        static string Uitleg()
        {
            // download.Model is null when no download runs, and otherwise the Taalmodel that was
            // passed to Start.
            Taalmodel bezig = (Taalmodel)download.Model;
            if (bezig != null)
                return Engels.T("Ik ben " + Naam(bezig) + " aan het downloaden. Het is voor " + Procent + " procent binnen. Ik zeg het als het klaar is.",
                                "I'm downloading " + Naam(bezig) + ". It's " + Procent + " percent done. I'll tell you when it's done.");
            Taalmodel m = InGebruik();
            if (m != null)
                return Engels.T("De assistent gebruikt " + Naam(m) + " (" + Spraakmodellen.Grootte(m.Grootte) + "). Het staat op je computer en werkt zonder internet. Vraag maar iets, bijvoorbeeld: assistent, leg uit wat een router is.",
                                "The assistant uses " + Naam(m) + " (" + Spraakmodellen.Grootte(m.Grootte) + "). It's on your computer and works without internet. Ask something, for example: assistant, explain what a router is.");
            // An empty question, so the model is chosen by memory alone.
            Taalmodel k = Keuze(new Vraag(""));
            return Engels.T("Er staat nog geen taalmodel op je computer, dus de assistent werkt nog niet. Voor deze computer past " + Naam(k) + " (" + Spraakmodellen.Grootte(k.Grootte) + "). Zeg: taalmodel downloaden.",
                            "There's no language model on your computer yet, so the assistant doesn't work yet. " + k.Name.Substring(0, 1).ToUpperInvariant() + k.Name.Substring(1) + " (" + Spraakmodellen.Grootte(k.Grootte) + ") suits this computer. Say: download language model.");
        }

        static string Controle()
        {
            StringBuilder tekst = new StringBuilder(Engels.T("Ik heb de assistent gecontroleerd:", "I checked the assistant:"));
            Taalmodel m = InGebruik();
            // Laadt actually loads the model, so a check can take a while and keeps the model
            // loaded afterwards.
            tekst.Append("\r\n- ").Append(m != null
                ? Laadt(m)
                    ? Engels.T("Taalmodel: " + Naam(m) + " staat op je computer. Goed.", "Language model: " + Naam(m) + " is on your computer. Good.")
                    : Engels.T("Taalmodel: " + Naam(m) + " staat op je computer, maar start niet. Zeg taalmodel verwijderen en daarna taalmodel downloaden.",
                               "Language model: " + Naam(m) + " is on your computer, but doesn't start. Say delete language model, then download language model.")
                : Bezig
                    ? Engels.T("Taalmodel: ik ben het aan het downloaden, " + Procent + " procent is binnen.", "Language model: I'm downloading it, " + Procent + " percent done.")
                    : Engels.T("Taalmodel: staat er niet. Zeg taalmodel downloaden.", "Language model: not there. Say download language model."));
            int gb = GeheugenGB();
            // Compares memory with the model that is present, or with the one that would be chosen
            // when none is present.
            Taalmodel nodig = m ?? Keuze(new Vraag(""));
            tekst.Append("\r\n- ").Append(gb >= nodig.Geheugen
                ? Engels.T("Geheugen: " + gb + " GB. Genoeg. Goed.", "Memory: " + gb + " GB. Enough. Good.")
                : Engels.T("Geheugen: " + gb + " GB. Dat is krap, de assistent wordt dan traag. Zeg klein taalmodel downloaden.", "Memory: " + gb + " GB. That's tight, so the assistant will be slow. Say download small language model."));
            // Werkt only writes to the log when the native library fails.
            tekst.Append("\r\n- ").Append(Werkt() == null
                ? Engels.T("Het programma voor de assistent: start goed. Goed.", "The assistant program: starts fine. Good.")
                : Engels.T("Het programma voor de assistent: start niet. Installeer Maatje opnieuw.", "The assistant program: doesn't start. Reinstall Maatje."));
            return tekst.ToString();
        }

        // ---------------------------------------------------------------- registering

        // "assistent" with only one of these after it is about the assistant itself (Z26-Z28), not a question to it.
        static readonly Regex OverDeAssistent = new Regex(@"^(?:assistent|assistant)\s*(?:controleren|controleer|werkt niet|doet het niet|verwijderen|weggooien|downloaden|installeren|check|remove|delete|download|install|not work\w*)?$");

        /// <summary>
        /// Decides whether Z24 takes the question. Example: "assistent downloaden" matches
        /// OverDeAssistent, so it is left to Z26. "assistent leg uit wat een router is" is taken. A
        /// bare "assistent" is not taken, because it lacks the trailing space.
        /// </summary>
        static bool IsVoorAssistent(Vraag v)
        {
            string t = v.T, e = v.Engels;
            // The English form is only matched against OverDeAssistent when it is not empty.
            if ((t.StartsWith("assistent ") || e.StartsWith("assistant ")) && !OverDeAssistent.IsMatch(t) && !(e.Length > 0 && OverDeAssistent.IsMatch(e))) return true;
            // The stop words are always taken here, even without a model, so the handler can
            // answer them.
            if (Regex.IsMatch(t, @"^(?:stop met nadenken|stop nadenken|niet meer nadenken)$") || e == "stop thinking") return true;
            if (Regex.IsMatch(t, @"^maak (?:het|dat|die|dit) (?:korter|langer|eenvoudiger|makkelijker|simpeler|vrolijker)$")) return true;
            if (Regex.IsMatch(t, @"^schrijf (?:een|mij een|me een) (?:\w+ )?(?:gedicht|gedichtje|versje|verhaal|verhaaltje|brief|briefje|liedje|sprookje|mopje|grapje|kaartje|tekst)\b")) return true;
            // The knowledge function explains too; without a language model it goes first.
            return Klaar && Regex.IsMatch(t, @"^(?:leg (?:me )?uit|vertel (?:me )?(?:eens )?over|bedenk)\b");
        }

        // What the user really asked, without "assistent," in front.
        static string Vraagtekst(Vraag v)
        {
            // Example: "Assistent, leg uit wat een router is" becomes "leg uit wat een router is".
            // A null original text gives "".
            return Regex.Replace(v.Origineel ?? "", @"^\s*(?:assistent|assistant)\b[\s,:.!-]*", "", RegexOptions.IgnoreCase).Trim();
        }

        public static void Registreer()
        {
            // ---------------------------------------------------------------- asking the assistant something
            Functies.Speciaal("Z24", Groep, "De assistent iets vragen",
                "assistent, schrijf een kort gedicht over de herfst, leg uit wat een router is, maak het korter, stop met nadenken", 5,
                IsVoorAssistent,
                v =>
                {
                    // Handled before the Klaar check, so stopping works even after the model has
                    // been deleted.
                    if (Regex.IsMatch(v.T, @"^(?:stop met nadenken|stop nadenken|niet meer nadenken)$") || v.Engels == "stop thinking")
                    {
                        if (!StopDenken()) return Antwoord.Info(Engels.T("De assistent is niet aan het nadenken.", "The assistant isn't thinking."));
                        return Antwoord.Info(Engels.T("De assistent stopt met nadenken.", "The assistant stopped thinking."));
                    }
                    if (!Klaar) return Antwoord.Info(NodigTekst());
                    string vraag = Vraagtekst(v);
                    if (vraag.Length == 0)
                        return Antwoord.Info(Engels.T("Wat wil je de assistent vragen? Zeg bijvoorbeeld: assistent, leg uit wat een router is.",
                                                      "What do you want to ask the assistant? Say for example: assistant, explain what a router is."));
                    // Denk returns at once with a "thinking" message. The real answer arrives
                    // later from its thread.
                    return Antwoord.Nu(() => Denk(vraag));
                });

            // ---------------------------------------------------------------- new conversation
            Functies.Voeg("Z25", Groep, "Nieuw gesprek met de assistent", "nieuw gesprek",
                Functies.W("nieuw gesprek", "nieuwe chat", "vergeet het gesprek", "opnieuw beginnen", "begin opnieuw"),
                v => Antwoord.Actie(Engels.T("Ik begin een nieuw gesprek. De assistent is het vorige gesprek vergeten.", "I'm starting a new conversation. The assistant forgot the previous one."),
                    () => { StopDenken(); lock (gesprekSlot) gesprek.Clear(); return ""; }, false));

            // ---------------------------------------------------------------- downloading a language model
            Functies.Voeg("Z26", Groep, "Taalmodel downloaden", "taalmodel downloaden, klein taalmodel downloaden, groot taalmodel downloaden, stop met downloaden",
                Functies.W("taalmodel downloaden", "taalmodel+download", "taalmodel installeren", "assistent+installeren", "assistent+downloaden"),
                v =>
                {
                    // Any question containing "stop" counts as stopping the download.
                    if (v.Bevat("stop") || v.Engels.Contains("stop"))
                    {
                        if (!Bezig) return Antwoord.Info(Engels.T("Ik ben niets aan het downloaden.", "I'm not downloading anything."));
                        return Antwoord.Nu(() => { StopDownload(); return Engels.T("Ik stop met downloaden.", "I'm stopping the download."); });
                    }
                    if (Bezig)
                        return Antwoord.Info(Engels.T("Ik ben het taalmodel al aan het downloaden. Het is voor " + Procent + " procent binnen. Ik zeg het als het klaar is.",
                                                      "I'm already downloading the language model. It's " + Procent + " percent done. I'll tell you when it's done."));
                    // Keuze reads the words of this command, so "klein taalmodel downloaden" picks
                    // the small model whatever the memory.
                    Taalmodel m = Keuze(v);
                    if (Pad(m) != null)
                        return Antwoord.Info(Engels.T("Dat taalmodel staat al op je computer. Vraag de assistent maar iets, bijvoorbeeld: assistent, leg uit wat een router is.",
                                                      "That language model is already on your computer. Ask the assistant something, for example: assistant, explain what a router is."));
                    // Only a warning: the download still goes ahead when memory is below what the
                    // model wants.
                    string geheugen = GeheugenGB() < m.Geheugen
                        ? Engels.T(" Let op: het wil " + m.Geheugen + " GB geheugen, en deze computer heeft er minder. Dan wordt het traag.", " Note: it wants " + m.Geheugen + " GB of memory, and this computer has less, so it will be slow.")
                        : "";
                    // The download starts only in the action that follows the message, not while
                    // the message is built.
                    return Antwoord.Belangrijk(Engels.T("Ik download " + Naam(m) + " voor de assistent. Dat is " + Spraakmodellen.Grootte(m.Grootte) + ". Dat kan even duren." + geheugen + " Daarna kan de assistent je vragen beantwoorden, ook zonder internet.",
                                                        "I'll download " + Naam(m) + " for the assistant. It's " + Spraakmodellen.Grootte(m.Grootte) + ". That can take a while." + geheugen + " After that the assistant can answer your questions, without internet."),
                        () => { Download(m); return Engels.T("Ik ben begonnen met downloaden. Je kunt gewoon doorwerken. Ik zeg het als het klaar is. Wil je weten hoe ver het is? Zeg welk taalmodel.",
                                                             "I've started downloading. You can keep working. I'll tell you when it's done. Want to know how far it is? Say which language model."); });
                });

            // ---------------------------------------------------------------- which language model, checking the assistant
            Functies.Voeg("Z27", Groep, "Welk taalmodel, assistent controleren", "welk taalmodel, assistent controleren",
                Functies.W("welk taalmodel", "taalmodel", "assistent controleren", "controleer+assistent", "assistent+werkt niet", "assistent+doet het niet"),
                v => Antwoord.Info(v.Bevat("controle", "controleer", "controleren", "werkt niet", "doet het niet") || v.Engels.Contains("check") || v.Engels.Contains("not work") ? Controle() : Uitleg()));

            // ---------------------------------------------------------------- deleting the language model
            // A Speciaal before F07 (voorrang 6), which takes "gooi het taalmodel weg" as a file for the recycle bin.
            Functies.Speciaal("Z28", Groep, "Taalmodel verwijderen", "taalmodel verwijderen", 5,
                v => Regex.IsMatch(v.T, @"\btaalmodel\b") && Regex.IsMatch(v.T, @"\b(?:verwijder\w*|weggooien|gooi)\b")
                    || Regex.IsMatch(v.T + " " + v.Engels, @"\b(?:verwijder|gooi|delete|remove)\s+(?:de |mijn |the |my )?(?:assistent|assistant|language model)\b|\bassistent\s+(?:verwijderen|weggooien)\b"),
                v =>
                {
                    // Every model present is collected, not only the one in use. The list and the
                    // total are fixed when the question is asked.
                    List<Taalmodel> weg = new List<Taalmodel>();
                    long ruimte = 0;
                    // Example: with the large and small models present, the freed space is
                    // 7,300,574,976 + 986,048,768 = 8,286,623,744 bytes.
                    foreach (Taalmodel m in Modellen) if (Pad(m) != null) { weg.Add(m); ruimte += m.Grootte; }
                    if (weg.Count == 0) return Antwoord.Info(Engels.T("Er staat geen taalmodel op je computer.", "There's no language model on your computer."));
                    return Antwoord.Belangrijk(Engels.T("Ik gooi het taalmodel weg. Dat maakt " + Spraakmodellen.Grootte(ruimte) + " vrij. Daarna werkt de assistent niet meer, tot je opnieuw een taalmodel downloadt.",
                                                        "I'll delete the language model. That frees " + Spraakmodellen.Grootte(ruimte) + ". After that the assistant won't work until you download a language model again."),
                        () =>
                        {
                            // Stops any answer in progress first, so Ontlaad does not wait on a
                            // long run holding modelSlot.
                            StopDenken();
                            // Releases the loaded weights so their file can be deleted. Deleting
                            // the folder while it is still open could fail.
                            Ontlaad();
                            bool gelukt = true;
                            foreach (Taalmodel m in weg)
                            {
                                // Removes the model's whole folder, and not just its file. One
                                // failure does not stop the other folders from being deleted.
                                try { Directory.Delete(Map(m), true); }
                                catch (Exception e) { gelukt = false; SpraakLog.Schrijf("Assistent", "Verwijderen: " + e.Message); }
                            }
                            return gelukt ? Engels.T("Het taalmodel is weg.", "The language model is gone.")
                                          : Engels.T("Het lukte niet om het taalmodel helemaal weg te gooien. Sluit Maatje en probeer het nog eens.", "I couldn't delete all of the language model. Close Maatje and try again.");
                        });
                });
        }

        /// <summary>
        /// When no function took the question: with a language model it goes to the assistant (the answer comes later),
        /// without one null. When there are suggestions, only a clear question or request goes.
        /// </summary>
        public static Antwoord AlsVangnet(Vraag v, bool erZijnVoorstellen)
        {
            // Null when no model file is present, so the question stays with the other fallback
            // handling.
            if (!Klaar) return null;
            string vraag = Vraagtekst(v);
            if (vraag.Length == 0) return null;
            // When other suggestions exist, only a clear question goes to the model. Example: "hoe
            // werkt een printer" is sent because it starts with "hoe", and "printer" alone gives
            // null.
            if (erZijnVoorstellen && !vraag.EndsWith("?")
                && !Regex.IsMatch(Hulpjes.Normaliseer(vraag), @"^(?:wat|wie|waar|waarom|hoe|wanneer|welke|welk|hoeveel|kun je|kan je|kunt u|schrijf|leg|vertel|bedenk|verzin|geef|what|who|where|why|how|when|which|can you|could you|write|explain|tell)\b"))
                return null;
            // Goes through Denk like Z24, so the same one-at-a-time rule and shared conversation
            // apply.
            return Antwoord.Nu(() => Denk(vraag));
        }

        /// <summary>
        /// --test-assistent &lt;uit&gt; &lt;model&gt; &lt;vraag&gt;...: asks the questions in turn in one conversation and writes
        /// the answers, or "FOUT: ..." (then 1). The model is a path to a GGUF file or an Id from the list.
        /// </summary>
        public static int Test(string[] args)
        {
            // Collects each answer as it comes, so even a failure writes out the answers made
            // before it.
            StringBuilder uitvoer = new StringBuilder();
            try
            {
                // args[1] is the output file, args[2] the model, and args[3] onward the questions.
                string pad = args[2];
                // A known Id is turned into its download path. Any other text is used as a file
                // path as it stands.
                foreach (Taalmodel m in Modellen) if (m.Id == pad) pad = Bestand(m);
                List<KeyValuePair<string, string>> berichten = new List<KeyValuePair<string, string>>();
                for (int i = 3; i < args.Length; i++)
                {
                    berichten.Add(new KeyValuePair<string, string>("user", args[i]));
                    string antwoord = LaatAntwoorden(pad, berichten, CancellationToken.None);
                    // The answer is added to the same list, so each later question sees the
                    // conversation so far. LaatAntwoorden may have trimmed the oldest pairs from
                    // it first.
                    berichten.Add(new KeyValuePair<string, string>("assistant", antwoord));
                    uitvoer.Append(args[i]).Append(" => ").Append(antwoord).Append("\r\n");
                }
                // Written as UTF-8 without a byte-order mark.
                File.WriteAllText(args[1], uitvoer.ToString(), new UTF8Encoding(false));
                return 0;
            }
            catch (Exception ex)
            {
                // On failure the output file ends with "FOUT: " and the full exception text, and
                // the exit code is 1.
                File.WriteAllText(args[1], uitvoer.ToString() + "FOUT: " + ex, new UTF8Encoding(false));
                return 1;
            }
        }
    }
}
