/*
 * Answers four kinds of spoken request: Wikipedia questions, the stored home town, the weather and
 * the news. Registreer gives Functies a recognizer and a handler for each kind, and AlsKennisvraag
 * is a separate entry for bare "wat is"/"who is" questions. A Wikipedia answer starts in Zoek,
 * which reads the summary and keeps the article title and language in static fields. "Vertel meer"
 * then calls Verder, which fetches the full article once, keeps the unread part in rest and hands
 * it out in chunks of about 900 characters. The home town is geocoded and stored as settings that
 * the weather handler falls back on, and weather and news answers open a web page.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    /// <summary>
    /// Knowledge questions from Wikipedia (I26), your home town (I27), the weather forecast (I10) and the news (I11).
    /// </summary>
    internal static class Kennis
    {
        /// <summary>
        /// Group under which all four functions below are registered.
        /// </summary>
        const string Groep = "Internet en verbindingen";
        /// <summary>
        /// Coordinates are parsed and written with the invariant culture, so a decimal point is
        /// used whatever the user's locale.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>When an article was last read aloud (for "lees verder").</summary>
        public static DateTime WikiTijd = DateTime.MinValue;
        // The article read aloud last, and in which language
        static string titel, taal;
        // What of the article has not been read aloud yet; null = not fetched yet
        static string rest;

        /// <summary>
        /// Each registration gives an id, the group, a title, example sentences, a number, a
        /// predicate that claims a sentence and the handler that answers it. The I26 predicate
        /// calls Onderwerp with vraag false, so only explicit forms such as "vertel over Londen" or
        /// "tell me more" claim a sentence there. Plain "wat is ..." questions reach Wikipedia
        /// through AlsKennisvraag.
        /// </summary>
        public static void Registreer()
        {
            Functies.Speciaal("I27", Groep, "Je woonplaats",
                "mijn woonplaats is Groningen, wat is mijn woonplaats",
                5, v => IsWoonplaats(v), v => Woonplaats(v));
            Functies.Speciaal("I26", Groep, "Opzoeken op Wikipedia",
                "wat is een vulkaan, wie was Rembrandt, vertel over Londen, vertel meer",
                6, v => IsVerder(v) || Onderwerp(v.Origineel, false) != null, v => Wiki(v));
            Functies.Speciaal("I10", Groep, "Weerbericht",
                "weerbericht, hoe wordt het weer morgen, gaat het regenen, weer voor de komende dagen, weer in Londen, weerswaarschuwingen",
                7, v => IsWeer(v), v => Weer(v));
            Functies.Speciaal("I11", Groep, "Nieuws",
                "nieuws, laatste nieuws, sportnieuws, bericht 2, meer nieuws, nieuws over de verkiezingen",
                7, v => IsNieuws(v), v => Nieuws(v));
        }

        // ------------------------------------------------------------------ Wikipedia (I26)

        /// <summary>
        /// A clear knowledge question ("wat is een vulkaan", "wie was Rembrandt") when nothing else matched; otherwise null,
        /// so that correcting typos and the suggestions still get their turn.
        /// </summary>
        public static Antwoord AlsKennisvraag(Vraag v)
        {
            // Unlike the I26 predicate, bare questions count here (vraag true). The lookup itself
            // is the delegate handed to Gids.Opzoeken together with the notice text.
            string onderwerp = Onderwerp(v.Origineel, true);
            return onderwerp == null ? null : Gids.Opzoeken(Engels.T("Ik zoek het op.", "Looking it up."), () => Zoek(onderwerp));
        }

        static Antwoord Wiki(Vraag v)
        {
            // Going on needs an earlier article. titel stays null until Zoek finds one, so "vertel
            // meer" before any lookup gets a prompt instead of a fetch.
            if (IsVerder(v))
            {
                if (titel == null) return Antwoord.Info(Engels.T("Waarover? Vraag eerst bijvoorbeeld: wat is een vulkaan.", "About what? First ask, for example: what is a volcano."));
                return Gids.Opzoeken(Engels.T("Ik zoek het op.", "Looking it up."), Verder);
            }
            string onderwerp = Onderwerp(v.Origineel, true);
            // Via the English keys this is also reached for sentences that are no knowledge question.
            return onderwerp == null ? null : Gids.Opzoeken(Engels.T("Ik zoek het op.", "Looking it up."), () => Zoek(onderwerp));
        }

        /// <summary>
        /// What is asked about: "vertel over Londen", "Rembrandt op wikipedia", and with vraag also "wat is een vulkaan".
        /// Null when it is no knowledge question.
        /// </summary>
        static string Onderwerp(string zin, bool vraag)
        {
            // Trailing spaces and ?!. are cut first, so the $-anchored patterns below also match
            // "wat is een vulkaan?".
            string z = Regex.Replace((zin ?? "").Trim(), @"[\s?!.]+$", "");
            // Explicit forms that name Wikipedia or "vertel over" are tried first; each one
            // captures the subject in group 1.
            string[] vormen = {
                @"^(?:zoek\s+)?(.+?)\s+(?:op|in)\s+wikipedia$", @"^wikipedia\s+(?:over\s+|about\s+)?(.+)$",
                @"^(?:look\s+up|search)\s+(.+?)\s+on\s+wikipedia$",
                @"^vertel\s+(?:me\s+|mij\s+|eens\s+|iets\s+|wat\s+)*over\s+(.+)$", @"^tell\s+me\s+(?:something\s+|more\s+)?about\s+(.+)$" };
            // Bare "wat is"/"who was" questions, tried only when vraag is true. "wat is een
            // vulkaan" with vraag false gives null.
            string[] vragen = { @"^(?:wat|wie)\s+(?:is|was|zijn|waren)\s+(.+)$", @"^(?:what|who)\s+(?:is|was|are|were)\s+(.+)$" };
            Match m = null;
            // The first matching pattern wins. m is left holding the last attempt, so m.Success
            // tells whether any pattern matched.
            foreach (string p in vormen) if ((m = Regex.Match(z, p, RegexOptions.IgnoreCase)).Success) break;
            if (!m.Success && vraag) foreach (string p in vragen) if ((m = Regex.Match(z, p, RegexOptions.IgnoreCase)).Success) break;
            if (!m.Success) return null;
            // Drops one leading article and any surrounding quotes: "een vulkaan" → "vulkaan".
            string o = Regex.Replace(m.Groups[1].Value.Trim(), @"^(?:een|de|het|a|an|the)\s+", "", RegexOptions.IgnoreCase).Trim(' ', '"', '\'');
            // Questions about the user, the computer or "this" are no knowledge questions.
            string n = Hulpjes.Normaliseer(o);
            // Rejects an empty subject, more than six words, a subject starting with a pronoun or
            // with "the time"/"the weather", and anything about the device or the network.
            // Example: "wat is mijn ip adres" leaves "mijn ip adres", which starts with "mijn", so
            // the result is null.
            if (n.Length == 0 || n.Split(' ').Length > 6
                || Regex.IsMatch(n, @"^(?:mijn|m n|jouw|je|jij|u|uw|ik|wij|we|dit|dat|deze|die|er|hier|daar|het|my|your|you|i|me|we|this|that|it|there|here|de tijd|het weer|the time|the weather)\b")
                || Regex.IsMatch(n, @"\b(?:computer|laptop|maatje|wifi|internet|ip)\b"))
                return null;
            // Returns the cleaned original text, not the normalized form, so capitals survive for
            // the article title: "Wie was Rembrandt" → "Rembrandt".
            return o;
        }

        static bool IsVerder(Vraag v)
        {
            string t = v.T, e = v.Engels;
            // These exact "vertel meer" phrasings count as going on even when there is no article
            // yet, so Wiki can answer with a prompt.
            if (Regex.IsMatch(t, @"^(?:vertel(?: me| mij| eens)? meer(?: erover| daarover)?|meer vertellen)$") || Regex.IsMatch(e, @"^tell me more$")) return true;
            // Other phrasings are left to Mail.LeesVerderVoor with the time of the last reading,
            // and only once an article title is known.
            return titel != null && Mail.LeesVerderVoor(WikiTijd, v);
        }

        static string Zoek(string onderwerp)
        {
            // The article language follows the interface language. It is saved next to the title
            // so that Verder reads from the same wiki.
            string tl = Engels.T("nl", "en");
            // "Vertel meer" goes on with the new article only; after a question without an article there is nothing to go on with.
            titel = null; rest = null;
            object j;
            try
            {
                // The REST summary endpoint returns the lead extract with a title and a type.
                // Titel first turns the subject into an article title.
                j = Gids.Json(Gids.Haal("https://" + tl + ".wikipedia.org/api/rest_v1/page/summary/" + Uri.EscapeDataString(Titel(onderwerp))));
            }
            catch (Exception ex)
            {
                // Gids.Mislukt gets the exception together with a not-found text and a
                // no-connection text.
                return Gids.Mislukt(ex, Engels.T("Ik kan op Wikipedia niets vinden over " + onderwerp + ".", "I can't find anything about " + onderwerp + " on Wikipedia."),
                    Engels.T("Het lukte niet om Wikipedia te lezen. Is er internet?", "I couldn't read Wikipedia. Is there internet?"));
            }
            string gevonden;
            string tekst = Samenvatting(j, onderwerp, out gevonden);
            // titel stays null for a disambiguation page or an empty summary, so no "vertel meer"
            // follows. WikiTijd only moves when something was actually read.
            titel = gevonden; taal = tl;
            if (gevonden != null) WikiTijd = DateTime.Now;
            return tekst;
        }

        static string Titel(string onderwerp)
        {
            string o = onderwerp.Trim();
            // Expects a non-empty subject. Only the first letter is capitalized, using the
            // language's culture, and spaces become underscores: "vincent van gogh" →
            // "Vincent_van_gogh".
            return (char.ToUpper(o[0], Engels.Aan ? Engels.EN : new CultureInfo("nl-NL")) + o.Substring(1)).Replace(' ', '_');
        }

        /// <summary>
        /// Reads the answer of the summary service. gevonden = the title of the article, or null when there is nothing
        /// to read aloud (a disambiguation page or an empty summary).
        /// </summary>
        static string Samenvatting(object j, string onderwerp, out string gevonden)
        {
            gevonden = null;
            // The extract is read before the type check, but a disambiguation page is answered
            // with only its title.
            string tekst = Gids.Tekst(j, "extract").Trim();
            if (Gids.Tekst(j, "type") == "disambiguation")
                return Engels.T(Gids.Tekst(j, "title") + " kan verschillende dingen betekenen. Zeg wat preciezer wat je bedoelt.",
                    Gids.Tekst(j, "title") + " can mean different things. Please say more precisely what you mean.");
            // An empty extract also leaves gevonden null.
            if (tekst.Length == 0) return Engels.T("Ik kan op Wikipedia niets vinden over " + onderwerp + ".", "I can't find anything about " + onderwerp + " on Wikipedia.");
            gevonden = Gids.Tekst(j, "title");
            // Falls back to the asked subject when the service gives no title.
            if (gevonden.Length == 0) gevonden = onderwerp;
            return tekst + Engels.T(" Wil je meer horen? Zeg dan: vertel meer.", " Want to hear more? Say: tell me more.");
        }

        static string Verder()
        {
            // The full article is fetched once per lookup. Zoek resets rest to null, so the next
            // "vertel meer" fetches the new article.
            if (rest == null)
            {
                try
                {
                    // explaintext with exsectionformat=wiki gives plain text with "== Heading =="
                    // lines, which is the format Hoofdstukken parses. redirects=1 follows a
                    // redirected title, and formatversion=2 returns pages as an array.
                    object j = Gids.Json(Gids.Haal("https://" + taal + ".wikipedia.org/w/api.php?action=query&prop=extracts&explaintext=1&exsectionformat=wiki&redirects=1&format=json&formatversion=2&titles="
                        + Uri.EscapeDataString(titel)));
                    object[] paginas = Gids.Rij(Gids.Veld(j, "query"), "pages");
                    // When no page comes back, rest is empty and the answer below is "nothing
                    // more". After a failed fetch rest stays null, so the next request tries
                    // again.
                    rest = Hoofdstukken(paginas.Length > 0 ? Gids.Tekst(paginas[0], "extract") : "");
                }
                catch { return Engels.T("Het lukte niet om verder te lezen op Wikipedia. Is er internet?", "I couldn't read on in Wikipedia. Is there internet?"); }
            }
            // Each continuation renews WikiTijd, which IsVerder passes on to decide whether a
            // later sentence still means "read on".
            WikiTijd = DateTime.Now;
            if (rest.Length == 0) return Engels.T("Meer staat er niet in het artikel over " + titel + ".", "There's nothing more in the article about " + titel + ".");
            // Stuk takes the next chunk off rest. The invitation to go on is added only while text
            // remains.
            string stuk = Stuk(ref rest);
            return rest.Length > 0 ? stuk + Engels.T(" Zeg: vertel meer, dan lees ik verder.", " Say: tell me more, and I'll read on.") : stuk;
        }

        static string Hoofdstukken(string tekst)
        {
            // Everything before the first heading is skipped, because the summary already read the
            // introduction. With no headings there is nothing left to read.
            int begin = tekst.IndexOf("\n==", StringComparison.Ordinal);
            if (begin < 0) return "";
            var sb = new StringBuilder();
            foreach (string regel in tekst.Substring(begin).Split('\n'))
            {
                string r = regel.Trim();
                // A heading line such as "== Ontstaan ==" becomes "Ontstaan. ", so it is read
                // aloud as a short sentence.
                Match kop = Regex.Match(r, @"^=+\s*(.*?)\s*=+$");
                if (kop.Success)
                {
                    // Reading stops at the first reference-type section such as "Zie ook" or
                    // "References", and everything after it is dropped. Example: intro, "==
                    // Ontstaan ==", "Magma stijgt op.", "== Zie ook ==", "Berg" gives "Ontstaan.
                    // Magma stijgt op."
                    if (Regex.IsMatch(kop.Groups[1].Value, @"^(?:zie ook|bronnen|bron|externe links?|literatuur|noten|referenties|voetnoten|see also|references|external links|further reading|notes|sources|bibliography)$", RegexOptions.IgnoreCase)) break;
                    if (kop.Groups[1].Value.Length > 0) sb.Append(kop.Groups[1].Value).Append(". ");
                }
                else if (r.Length > 0) sb.Append(r).Append(' ');
            }
            return sb.ToString().Trim();
        }

        static string Stuk(ref string tekst)
        {
            // Text of at most 900 characters is handed out whole, and the caller's string becomes
            // empty.
            if (tekst.Length <= 900) { string alles = tekst; tekst = ""; return alles; }
            // Otherwise the cut comes after the last ". " at or before position 900. If that lies
            // before 300, or there is none, the cut comes at the last space; with no space at all
            // it is a hard cut of 901 characters. Example: 400 a's, ". ", 700 b's and "." (1103
            // characters) are cut at index 400, giving a 401-character chunk and leaving 701
            // characters.
            int eind = tekst.LastIndexOf(". ", 900, StringComparison.Ordinal);
            if (eind < 300) eind = tekst.LastIndexOf(' ', 900);
            if (eind < 0) eind = 900;
            string stuk = tekst.Substring(0, eind + 1).Trim();
            tekst = tekst.Substring(eind + 1).Trim();
            return stuk;
        }

        // ------------------------------------------------------------------ home town (I27)

        static bool IsWoonplaats(Vraag v)
        {
            string n = Hulpjes.Normaliseer(v.Origineel);
            // Works on the normalized text. Claims any sentence with "woonplaats" or "home town"
            // in it, plus "ik woon in" and "waar woon ik" phrasings.
            return Regex.IsMatch(n, @"\bwoonplaats\b|^ik woon (?:in|te) |^waar woon ik$|\bhome ?town\b|^i live in |^where do i live$");
        }

        static Antwoord Woonplaats(Vraag v)
        {
            // Statement forms that set the home town capture the place in group 1. Without a
            // match, the sentence can only be a question about the stored home town.
            Match m = Regex.Match((v.Origineel ?? "").Trim(),
                @"^(?:mijn\s+woonplaats\s+is|(?:mijn\s+)?woonplaats\s*:|ik\s+woon\s+(?:in|te)|my\s+home\s*town\s+is|(?:my\s+)?home\s*town\s*:|i\s+live\s+in)\s+(.+)$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                // Other sentences that merely mention "woonplaats" are declined with null.
                if (!Regex.IsMatch(Hulpjes.Normaliseer(v.Origineel), @"^(?:wat is|wat was|welke is|noem|zeg) (?:mijn|m n) woonplaats$|^waar woon ik$|^(?:what is|what s|whats) my home ?town$|^where do i live$|^(?:mijn )?woonplaats$|^(?:my )?home ?town$"))
                    return null;
                // An empty setting means no home town was ever stored.
                string eigen = Hulpjes.Instelling("woonplaats", "");
                return Antwoord.Info(eigen.Length == 0
                    ? Engels.T("Ik weet je woonplaats nog niet. Zeg bijvoorbeeld: mijn woonplaats is Groningen.", "I don't know your home town yet. Say, for example: my home town is York.")
                    : Engels.T("Je woonplaats is " + eigen + ".", "Your home town is " + eigen + "."));
            }
            string plaats = SchonePlaats(m.Groups[1].Value);
            // When the answer holds only filler words, SchonePlaats leaves an empty place.
            if (plaats.Length == 0) return Antwoord.Info(Engels.T("Welke plaats? Zeg bijvoorbeeld: mijn woonplaats is Groningen.", "Which place? Say, for example: my home town is York."));
            object[] r;
            // A failed lookup is reported as a connection problem, separately from an empty
            // result.
            try { r = Zoekplaats(plaats); }
            catch { return Antwoord.Info(Engels.T("Het lukte niet om " + plaats + " op te zoeken. Is er internet?", "I couldn't look up " + plaats + ". Is there internet?")); }
            if (r.Length == 0) return Antwoord.Info(Engels.T("Ik kan " + plaats + " niet vinden.", "I can't find " + plaats + "."));
            string naam = Gids.Tekst(r[0], "name");
            double lat, lon;
            // Nothing is stored unless the first result has a name and both coordinates parse. The
            // geocoder's name is stored, not the spoken text.
            if (naam.Length == 0 || !double.TryParse(Gids.Tekst(r[0], "latitude"), NumberStyles.Float, Inv, out lat)
                || !double.TryParse(Gids.Tekst(r[0], "longitude"), NumberStyles.Float, Inv, out lon))
                return Antwoord.Info(Engels.T("Ik kan " + plaats + " niet vinden.", "I can't find " + plaats + "."));
            // Lucht reads the coordinates as invariant-culture text.
            Hulpjes.ZetInstelling("woonplaats", naam);
            Hulpjes.ZetInstelling("woonplaatslat", lat.ToString(Inv));
            Hulpjes.ZetInstelling("woonplaatslon", lon.ToString(Inv));
            // The stored name is also passed to Plaatsen.Onthoud, as the weather handler does with
            // the places it looks up.
            Plaatsen.Onthoud(naam);
            return Antwoord.Info(Engels.T("Klaar. Je woonplaats is nu " + naam + ".", "Done. Your home town is now " + naam + "."));
        }

        static object[] Zoekplaats(string plaats)
        {
            // Asks the Open-Meteo geocoder for one match in the interface language and returns its
            // results array. Both callers check for an empty result and catch any failure.
            return Gids.Rij(Gids.Json(Gids.Haal("https://geocoding-api.open-meteo.com/v1/search?count=1&format=json&language=" + Engels.T("nl", "en") + "&name=" + Uri.EscapeDataString(plaats))), "results");
        }

        /// <summary>
        /// The place name from what was said, without the words and punctuation around it ("in Utrecht?" → "Utrecht");
        /// a misheard place is corrected with Plaatsen.Verbeter. Never null.
        /// </summary>
        public static string SchonePlaats(string tekst)
        {
            // A null input becomes "".
            string p = (tekst ?? "").Trim().Trim('"', '\'', '?', '!', '.', ',', ';', ':', ' ');
            string oud;
            // Repeats until a pass changes nothing, so stacked filler is peeled off. Example:
            // "voor Den Haag morgen" loses "voor " and then " morgen", and the next pass leaves
            // "Den Haag" unchanged.
            do
            {
                oud = p;
                p = Regex.Replace(p, @"^(?:in|voor|te|bij|naar|van|de\s+stad|het\s+dorp|de\s+plaats|plaats|for|at|the\s+town\s+of|the\s+city\s+of)\s+", "", RegexOptions.IgnoreCase);
                p = Regex.Replace(p, @"\s+(?:vandaag|morgen|overmorgen|nu|graag|alsjeblieft|alstublieft|today|tomorrow|now|please)$", "", RegexOptions.IgnoreCase);
                p = p.Trim('"', '\'', '?', '!', '.', ',', ';', ':', ' ');
            } while (p != oud);
            // A correction from Plaatsen.Verbeter replaces the text; when it returns null, the
            // cleaned text is kept.
            return Plaatsen.Verbeter(p) ?? p;
        }

        // ------------------------------------------------------------------ weather (I10) and news (I11)

        static bool IsWeer(Vraag v)
        {
            // Dutch phrasings are checked on v.T; any mention of weather, rain or a forecast is
            // checked on v.Engels.
            return Regex.IsMatch(v.T, @"\bweerbericht\b|\bweersverwachting\b|\bweerswaarschuwing(?:en)?\b|\bweeralarm\b|\bbuienradar\b|^(?:het )?weer$|^weer (?:in|voor|te|van|morgen|vandaag)\b"
                    + @"|\b(?:hoe|wat) (?:is|wordt|word) het weer\b|\bhet weer (?:in|voor|te|van|morgen|vandaag|overmorgen|de komende)\b|\b(?:gaat|zal) het (?:vandaag |morgen )?regenen\b|\bregent het\b")
                || Regex.IsMatch(v.Engels, @"\bweather\b|\bwill it rain\b|\bforecast\b");
        }

        static Antwoord Weer(Vraag v)
        {
            // A warning request goes to the warnings page whatever place is named.
            bool waarschuwing = Regex.IsMatch(v.T, @"waarschuwing|weeralarm|code (?:geel|oranje|rood)") || v.Engels.Contains("warning");
            // "weer in Londen", "weather for York"; "voor morgen" and "voor de komende dagen" are no place.
            Match m = Regex.Match((v.Origineel ?? "").Trim(), @"\b(?:in|voor|te|bij|for|at)\s+([^\s].*?)\s*[?.!]?\s*$", RegexOptions.IgnoreCase);
            // A captured time phrase or "mijn" is no place. Example: "weer voor morgen" captures
            // "morgen", so plaats is null and the stored home town is used.
            string plaats = m.Success && !Regex.IsMatch(Hulpjes.Normaliseer(m.Groups[1].Value), @"^(?:de komende|komende|morgen|vandaag|overmorgen|het weekend|de week|deze week|the coming|the next|tomorrow|today|the weekend|this week|next week|de buurt|mijn)\b")
                ? SchonePlaats(m.Groups[1].Value) : null;
            // The lookup and the opening run inside the delegate given to Antwoord.Nu. Any
            // exception during the lookup is swallowed and the general Buienradar page is opened.
            return Antwoord.Nu(() =>
            {
                string adres = "https://www.buienradar.nl/";
                string erbij = "";
                if (waarschuwing) adres = "https://www.buienradar.nl/nederland/weerbericht/waarschuwingen";
                else
                {
                    string wat = plaats ?? Hulpjes.Instelling("woonplaats", "");
                    if (wat.Length > 0)
                    {
                        try
                        {
                            object[] r = Zoekplaats(wat);
                            // "Cannot find" is added only for a place the user named. An unknown
                            // stored home town silently gives the general page.
                            if (r.Length > 0)
                            {
                                Plaatsen.Onthoud(Gids.Tekst(r[0], "name"));
                                // The place page is built from the geocoder's name, country code
                                // and id.
                                adres = BuienradarAdres(Gids.Tekst(r[0], "name"), Gids.Tekst(r[0], "country_code"), Gids.Tekst(r[0], "id"));
                            }
                            else if (plaats != null) erbij = Engels.T(" Ik kan " + plaats + " niet vinden.", " I can't find " + plaats + ".");
                        }
                        catch { }
                    }
                }
                Hulpjes.Open(adres);
                // The reply is in Dutch in both interface languages.
                return "Ik open Buienradar in je browser." + erbij;
            });
        }

        static string BuienradarAdres(string naam, string land, string id)
        {
            // Without an id or a country code, the general page is used.
            if (id.Length == 0 || land.Length == 0) return "https://www.buienradar.nl/";
            // The slug is the normalized name with hyphens: "Den Haag", "NL", "2747373" gives
            // .../weer/den-haag/nl/2747373.
            return "https://www.buienradar.nl/weer/" + Uri.EscapeDataString(Hulpjes.Normaliseer(naam).Replace(' ', '-')) + "/" + land.ToLowerInvariant() + "/" + id;
        }

        static bool IsNieuws(Vraag v)
        {
            // Sentences about radio, podcasts, TV, mail or playing are declined first, even when
            // they mention news.
            if (Regex.IsMatch(v.T, @"\b(?:radio|zender|podcasts?|sinterklaas\w*|mail|e mail|luister|speel|terugluisteren|tv|televisie)\b")) return false;
            if (Regex.IsMatch(v.Engels, @"\b(?:radio|station|podcasts?|listen|play|tv|television)\b")) return false;
            // Also accepts "bericht 2" and "story 2".
            return Regex.IsMatch(v.T, @"\bnieuws\b|\bsportnieuws\b|\bnieuwsberichten\b|^(?:nieuws)?bericht \d+$|^nos$")
                || Regex.IsMatch(v.Engels, @"\bnews\b|\bheadlines\b|^story \d+$");
        }

        static Antwoord Nieuws(Vraag v)
        {
            // The Dutch and English forms are matched together.
            string t = v.T + " " + v.Engels;
            string adres = "https://nos.nl/";
            Match over = Regex.Match((v.Origineel ?? "").Trim(), @"\b(?:over|about)\s+(.+?)\s*[?.!]?\s*$", RegexOptions.IgnoreCase);
            // The sections are checked in this order and the first hit wins. A search on the
            // "over"/"about" topic is used only when no section word is present: "nieuws over de
            // verkiezingen" → zoeken?q=verkiezingen.
            if (Regex.IsMatch(t, @"\bsport")) adres = "https://nos.nl/sport";
            else if (Regex.IsMatch(t, @"\bbinnenland")) adres = "https://nos.nl/nieuws/binnenland";
            else if (Regex.IsMatch(t, @"\bbuitenland")) adres = "https://nos.nl/nieuws/buitenland";
            else if (Regex.IsMatch(t, @"\bpolitiek|\bpolitics")) adres = "https://nos.nl/nieuws/politiek";
            else if (Regex.IsMatch(t, @"\beconomie|\beconomy")) adres = "https://nos.nl/nieuws/economie";
            else if (over.Success)
                adres = "https://nos.nl/zoeken?q=" + Uri.EscapeDataString(Regex.Replace(over.Groups[1].Value, @"^(?:de|het|een|the|a)\s+", "", RegexOptions.IgnoreCase));
            else if (Regex.IsMatch(t, @"\blaatste|\bmeer|\bbericht|\blatest|\bmore|\bstory")) adres = "https://nos.nl/nieuws";
            return Antwoord.Nu(() => { Hulpjes.Open(adres); return "Ik open het nieuws van de NOS in je browser."; });
        }

        // ------------------------------------------------------------------ self-test

        public static int Test(string uitvoer)
        {
            var sb = new StringBuilder();
            int fouten = 0;
            // Each check hands Mail.Controleer a name, the actual value and the expected value,
            // with sb and fouten passed along. An expected null covers the "no knowledge question"
            // cases.
            Mail.Controleer(sb, ref fouten, "wat is een vulkaan", Onderwerp("wat is een vulkaan?", true), "vulkaan");
            Mail.Controleer(sb, ref fouten, "wie was Rembrandt", Onderwerp("Wie was Rembrandt", true), "Rembrandt");
            Mail.Controleer(sb, ref fouten, "tell me about London", Onderwerp("tell me about London", false), "London");
            Mail.Controleer(sb, ref fouten, "Vincent van Gogh op wikipedia", Onderwerp("Vincent van Gogh op wikipedia", false), "Vincent van Gogh");
            Mail.Controleer(sb, ref fouten, "wat is een vulkaan (zonder vraag)", Onderwerp("wat is een vulkaan", false), null);
            Mail.Controleer(sb, ref fouten, "wat is mijn ip adres", Onderwerp("wat is mijn ip adres", true), null);
            Mail.Controleer(sb, ref fouten, "geluid harder", Onderwerp("geluid harder", true), null);
            Mail.Controleer(sb, ref fouten, "titel", Titel("vincent van gogh"), "Vincent_van_gogh");
            Mail.Controleer(sb, ref fouten, "plaats \"in Utrecht?\"", SchonePlaats("in Utrecht?"), "Utrecht");
            Mail.Controleer(sb, ref fouten, "plaats \"voor Den Haag morgen\"", SchonePlaats("voor Den Haag morgen"), "Den Haag");
            Mail.Controleer(sb, ref fouten, "plaats leeg", SchonePlaats(null), "");
            Mail.Controleer(sb, ref fouten, "buienradar", BuienradarAdres("Den Haag", "NL", "2747373"), "https://www.buienradar.nl/weer/den-haag/nl/2747373");

            string gevonden;
            string tekst = Samenvatting(Gids.Json("{\"type\":\"standard\",\"title\":\"Vulkaan\",\"extract\":\"Een vulkaan is een opening in de aardkorst.\"}"), "vulkaan", out gevonden);
            // When the text is right, the found title is compared; otherwise the text itself is
            // compared, so a wrong text shows up in the result.
            Mail.Controleer(sb, ref fouten, "samenvatting", tekst.StartsWith("Een vulkaan is een opening in de aardkorst.") ? gevonden : tekst, "Vulkaan");
            Samenvatting(Gids.Json("{\"type\":\"disambiguation\",\"title\":\"Mercurius\",\"extract\":\"Mercurius kan verwijzen naar:\"}"), "Mercurius", out gevonden);
            Mail.Controleer(sb, ref fouten, "doorverwijspagina", gevonden, null);
            string rest = Hoofdstukken("Inleiding.\n\n== Ontstaan ==\nMagma stijgt op.\n\n== Zie ook ==\nBerg");
            Mail.Controleer(sb, ref fouten, "na de inleiding", rest, "Ontstaan. Magma stijgt op.");
            string lang = new string('a', 400) + ". " + new string('b', 700) + ".";
            // The 1103-character text with a sentence end at 400 checks the cut at ". ".
            string stuk = Stuk(ref lang);
            Mail.Controleer(sb, ref fouten, "stuk tot een zin", stuk.Length + "/" + lang.Length, "401/701");

            return Hulpjes.TestEinde(sb, fouten, uitvoer);
        }

    }
}
