/*
 * Translates Dutch reply text into English in two passes over the whole string. Vertaal first
 * applies every Regel in regels, in list order, as a regex Replace, then hands the result to
 * VertaalMetTabel. That second pass applies one Stuk per Tabel row, longest Dutch text first, as a
 * plain substring, whole-word or placeholder replacement. Both lists are built on first use and
 * cached in static fields, so later calls reuse them. Rij maps an Opdrachten code to its row
 * through a lazily filled dictionary, and Voorbeeld, WoordenVoor and Score read that row's example
 * and its ';'-separated phrases.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace BeldeRel
{
    internal static partial class Engels
    {
        private static void MaakRegels()
        {
            // Vertaal calls this on every translation, so this early return makes the list get
            // built once and reused afterwards.
            if (regels != null) return;
            // The list is assigned before the patterns below are listed, so regels is non-null
            // from here on.
            regels = new List<Regel>();

            // ---- Geluid ----
            V(@"Ik zet het geluid van (\d+) naar (\d+) procent\.", "I'll set the volume from $1 to $2 percent.");
            V(@"Het geluid staat nu op (\d+) procent\.", "The volume is now $1 percent.");
            V(@"Het geluid staat op (\d+) procent\.", "The volume is $1 percent.");
            // The pattern starts with a space because this sentence follows another one in the
            // same reply. Keeping the space in both texts keeps the separation between the two
            // sentences.
            V(@" Het geluid staat wel uit\.", " But the sound is muted.");
            V(@"Ik zet het geluid weer aan\.", "I'll unmute the sound.");
            V(@"Het geluid staat weer aan\.", "The sound is on again.");
            V(@"Ik zet het geluid uit\.", "I'll mute the sound.");
            V(@"Het geluid staat nu uit\. Zeg geluid aan om het weer aan te zetten\.", "The sound is now muted. Say unmute to turn it back on.");
            V(@"Ik heb op afspelen of pauze gedrukt\.", "I pressed play/pause.");
            V(@"Ik ga naar het volgende nummer\.", "Next track.");
            V(@"Ik ga naar het vorige nummer\.", "Previous track.");
            V(@"Ik heb de muziek gestopt\.", "I stopped the music.");
            V(@"Ik speel een geluidje af\. Hoor je het\? Dan werkt je geluid\.", "I'm playing a sound. Can you hear it? Then your sound works.");
            V(@" Let op: het geluid staat uit\. Zeg geluid aan\.", " Note: the sound is muted. Say unmute.");

            // ---- Apparaatvelden ----
            V(@"Ik laat het geluid voortaan uit (.+?) komen\.", "From now on, sound will come from $1.");
            V(@"Klaar! Het geluid komt nu uit (.+?)\. Je hoort ter controle een geluidje\.", "Done! Sound now comes from $1. You'll hear a test sound.");
            V(@"Het geluid komt al uit (.+?)\.", "Sound is already coming from $1.");
            V(@"Waar moet het geluid uit komen\? Typ het nummer\.", "Where should the sound come from? Type the number.");
            V(@"Ik vond meer apparaten\. Welke bedoel je\? Typ het nummer\.", "I found more devices. Which one do you mean? Type the number.");
            // This pattern has no ^ anchor because it is a fragment inside a list of devices; it
            // replaces every occurrence anywhere in the text.
            V(@", dit is nu ingesteld", ", this is the current one");
            V(@"Je hebt deze geluidsapparaten: ", "Your sound devices: ");
            V(@" Het geluid komt nu uit (.+?)\.", " Sound is now coming from $1.");
            V(@" Wisselen\? Typ bijvoorbeeld: geluid naar koptelefoon\.", " To switch, say for example: sound to headphones.");

            // ---- Scherm ----
            V(@"Ik zet de helderheid van (\d+) naar (\d+) procent\.", "I'll set the brightness from $1 to $2 percent.");
            V(@"De helderheid staat nu op (\d+) procent\.", "Brightness is now $1 percent.");
            V(@"De helderheid van je scherm staat op (\d+) procent\.", "Your screen brightness is $1 percent.");
            // ^ plus the trailing .*$ makes one match cover the first sentence and everything
            // after it on the line. The whole Dutch explanation is replaced by one fixed English
            // text instead of being translated piece by piece.
            V(@"^Bij deze computer kan ik de helderheid niet zelf aanpassen\..*$",
                "I can't change the brightness on this computer. That usually only works on laptops. I'm opening the display settings.");
            V(@"Ik zet Windows in de donkere modus\.", "I'll switch Windows to dark mode.");
            V(@"Windows staat nu in de donkere modus\.", "Windows is now in dark mode.");
            V(@"Ik zet Windows in de lichte modus\.", "I'll switch Windows to light mode.");
            V(@"Windows staat nu in de lichte modus\.", "Windows is now in light mode.");
            // Here (.*)$ captures the rest of the line as the file name and copies it unchanged
            // into the English sentence.
            V(@"^Ik heb een schermafbeelding gemaakt\. Je vindt hem in de map Afbeeldingen, met de naam: (.*)$",
                "I took a screenshot. It's in your Pictures folder, named: $1");
            V(@"^Ik open het scherm Tekstgrootte\..*$", "I'm opening the Text size screen. Move the slider to the right to make text bigger, then press Apply.");
            V(@"Ik zet het vergrootglas aan\.", "I'll turn on Magnifier.");
            V(@"^Het vergrootglas staat aan\. Met Windows-toets en plus.*$",
                "Magnifier is on. Windows key and plus zooms in, Windows key and minus zooms out. Windows key and Escape turns it off.");
            V(@"^Het vergrootglas staat al aan\..*$", "Magnifier is already on. Windows key and Escape turns it off.");
            V(@"Ik zet het vergrootglas uit\.", "I'll turn off Magnifier.");
            V(@"Het vergrootglas staat uit\.", "Magnifier is off.");
            V(@"Ik zet Verteller aan\. Dat is de schermlezer van Windows\.", "I'll turn on Narrator, the Windows screen reader.");
            V(@"^Verteller staat aan\. Met Ctrl.*$", "Narrator is on. Ctrl, Windows key and Enter turns it off.");
            V(@"^Verteller staat al aan\..*$", "Narrator is already on. Ctrl, Windows key and Enter turns it off.");
            V(@"Ik zet Verteller uit\. Let op: dan praat Verteller niet meer tegen je\.", "I'll turn off Narrator. Note: Narrator will stop talking to you.");
            V(@"Verteller staat uit\.", "Narrator is off.");
            V(@"Verteller staat al uit\.", "Narrator is already off.");
            V(@"^Het schermtoetsenbord staat aan\..*$", "The on-screen keyboard is on. You can type by clicking the keys.");
            // The lazy .*? stops at the lookahead, just before " Is dat goed" or at the end. A
            // trailing confirmation question is left intact for the " Is dat goed?" pattern
            // further down.
            V(@"^Ik zet muis terugvinden aan\..*?(?= Is dat goed|$)", "I'll turn on 'show pointer location'. Then press Ctrl to see a circle around the mouse.");
            V(@"^Klaar\. Druk op Ctrl, dan zie je een cirkel rond de muis\.", "Done. Press Ctrl to see a circle around the mouse.");
            V(@"^Druk op de Ctrl-toets\. Dan zie je een cirkel rond de muis\.", "Press the Ctrl key to see a circle around the mouse.");

            // ---- Muis ----
            V(@"Ik zet de muissnelheid van (\d+) naar (\d+)\. Het hoogste is 20\.", "I'll set the mouse speed from $1 to $2. The maximum is 20.");
            V(@"De muis staat nu op snelheid (\d+) van de 20\.", "The mouse speed is now $1 out of 20.");
            V(@"De muis staat op snelheid (\d+) van de 20\..*$", "The mouse speed is $1 out of 20. Say mouse faster or mouse slower.");
            V(@"^Ik open de instellingen van de muisaanwijzer\..*$", "I'm opening the mouse pointer settings. There you can make it bigger or change its color.");
            V(@"De muis staat nu in het midden van je scherm\.", "The mouse is now in the middle of your screen.");

            // ---- Toetsenbord ----
            V(@"^Caps Lock staat aan\. Alles wat je typt komt dan in hoofdletters\.", "Caps Lock is on. Everything you type will be in capitals.");
            // The evaluator maps the optional first group, "nu " to "now " and "al " to "already
            // ", and no match to an empty string. It maps "aan" to "on." and otherwise "off.".
            // Example: "Caps Lock staat al uit." becomes "Caps Lock is already off."
            V(@"Caps Lock staat (nu |al )?(aan|uit)\.",
                m => { string bij = m.Groups[1].Value == "nu " ? "now " : m.Groups[1].Value == "al " ? "already " : ""; return "Caps Lock is " + bij + (m.Groups[2].Value == "aan" ? "on." : "off."); });

            // ---- Internet en wifi ----
            V(@"^Je bent verbonden met het wifi-netwerk (.+?)\. Typ wifi instellingen.*$", "You're connected to the Wi-Fi network $1. Say wifi settings to open the Wi-Fi screen.");
            V(@"^Je bent verbonden met wifi\..*$", "You're connected to Wi-Fi.");
            V(@"^Je bent verbonden met internet via een kabel, niet via wifi\.", "You're connected to the internet with a cable, not Wi-Fi.");
            V(@"^Ik zie geen internetverbinding\..*$", "I don't see an internet connection. Say wifi settings and I'll open the Wi-Fi screen.");
            V(@"^Ik open het wifi-scherm\..*$", "I'm opening the Wi-Fi screen. The switch to turn Wi-Fi on or off is at the top.");
            V(@"^Ik open de bluetooth-instellingen\..*$", "I'm opening Bluetooth settings. There you can turn on Bluetooth and pair headphones or a speaker.");
            V(@"^Ik zoek op internet naar: (.+?)\. De uitkomsten staan in je browser\.", "Searching the internet for: $1. The results are in your browser.");
            V(@"^Wat wil je zoeken\?.*$", "What do you want to search for? For example: search the internet for pancakes.");
            V(@"Ik open je mailprogramma\.", "Opening your email program.");
            V(@"Ik open je internetbrowser\.", "Opening your web browser.");
            V(@"^Je internet werkt! Het antwoord kwam binnen (\d+) milliseconden\.", "Your internet works! The reply came in $1 milliseconds.");
            V(@"^Je bent wel verbonden met een netwerk, maar ik kom niet op internet\..*$", "You're connected to a network, but I can't reach the internet. Try turning your modem or router off and on again.");
            V(@"^Je bent niet verbonden met internet\..*$", "You're not connected to the internet. Say wifi settings to open the Wi-Fi screen.");
            V(@"^Je IP-adres in je eigen netwerk is (.+?)\.", "Your IP address on your own network is $1.");
            V(@"^Ik open Buienradar in je browser\..*$", "Opening Buienradar in your browser for the weather.");
            V(@"^Ik open het nieuws van de NOS in je browser\.", "Opening the NOS news in your browser.");
            V(@"^Deze wifi-netwerken zijn er\. Typ het nummer van het netwerk waarmee je wilt verbinden\.", "These Wi-Fi networks are available. Type the number of the network you want to connect to.");
            // These four signal strength fragments and the password fragment have no anchors, so
            // each occurrence in a numbered network list is rewritten in place.
            V(@", sterk signaal", ", strong signal");
            V(@", goed signaal", ", good signal");
            V(@", matig signaal", ", fair signal");
            V(@", zwak signaal", ", weak signal");
            V(@", zonder wachtwoord", ", no password");
            V(@"^Wat is het wachtwoord van (.+?)\? Typ het, en druk op Enter\..*$", "What is the password for $1? Type it and press Enter. What you type isn't shown and isn't added to the conversation. Type stop to cancel.");
            V(@"^Een wifi-wachtwoord heeft minstens 8 tekens\..*$", "A Wi-Fi password has at least 8 characters. Type it again, or type stop.");
            V(@"^Oké, ik maak geen verbinding\.", "Okay, I won't connect.");
            V(@"Ik maak verbinding met (.+?)\. Een momentje\.", "Connecting to $1. One moment.");
            V(@"^Ik maak verbinding met (.+?)\.", "I'll connect to $1.");
            // Like the mouse pattern above, this stops before " Is dat goed", so the question that
            // follows the warning is still translated separately.
            V(@" Let op: dit netwerk heeft geen wachtwoord\..*?(?= Is dat goed|$)", " Note: this network has no password. Others might be able to see what you do.");
            V(@"^Gelukt! Je bent verbonden met (.+?)\.", "Success! You're connected to $1.");
            V(@"^Het lukte niet om te verbinden met (.+?)\. Misschien klopt het wachtwoord niet\..*$", "Couldn't connect to $1. Maybe the password is wrong. Try again: say connect to wifi.");
            V(@"^Ik zie geen wifi-netwerken\..*$", "I don't see any Wi-Fi networks. Is Wi-Fi on? Otherwise say: wifi on.");

            // ---- Timer, rekenen, notities, klembord ----
            V(@"^De timer staat op (.+?)\. Ik waarschuw je als de tijd om is\..*$", "The timer is set for $1. I'll tell you when time is up. Say stop timer to stop it.");
            V(@"^De timer is klaar! (.+?) zijn voorbij\.", "Time's up! $1 have passed.");
            V(@"^De timer is gestopt\.", "The timer has stopped.");
            V(@"^Er loopt geen timer\.", "There's no timer running.");
            V(@"^Hoe lang moet de timer lopen\?.*$", "How long should the timer run? For example: timer 10 minutes.");
            // The whole text must be exactly one calculation with four space-free parts. The
            // evaluator maps plus, min and keer. Only "gedeeld door" reaches the last branch,
            // which becomes "divided by". Example: "7 keer 6 is 42." becomes "7 times 6 is 42."
            V(@"^(\S+) (plus|min|keer|gedeeld door) (\S+) is (\S+)\.$",
                m => { string s = m.Groups[2].Value == "plus" ? "plus" : m.Groups[2].Value == "min" ? "minus" : m.Groups[2].Value == "keer" ? "times" : "divided by";
                       return m.Groups[1].Value + " " + s + " " + m.Groups[3].Value + " is " + m.Groups[4].Value + "."; });
            V(@"^Delen door nul kan niet\..*$", "You can't divide by zero. Not even a computer can!");
            V(@"^(\S+) procent van (\S+) is (\S+)\.", "$1 percent of $2 is $3.");
            V(@"^Genoteerd: (.+?)\. Typ mijn notities om ze terug te horen\.", "Noted: $1. Say my notes to hear them again.");
            // The singular and plural forms differ in the noun, so each has its own pattern. This
            // one matches only the exact count 1.
            V(@"^Je hebt 1 notitie\.", "You have 1 note.");
            V(@"^Je hebt (\d+) notities\.", "You have $1 notes.");
            V(@" Dit zijn de laatste 10\.", " These are the last 10.");
            V(@"Typ notities openen om ze allemaal in Kladblok te zien\.", "Say open notes to see them all in Notepad.");
            V(@"^Je hebt nog geen notities\..*$", "You don't have any notes yet. For example, say: note: buy bread.");
            V(@"^Ik open je notities in Kladblok\.", "Opening your notes in Notepad.");
            V(@"^Op het klembord staat: ", "On the clipboard: ");
            V(@"^Er staat een plaatje op het klembord\.", "There's a picture on the clipboard.");
            V(@"^Het klembord is leeg\.", "The clipboard is empty.");
            V(@"^Ik maak het klembord leeg\.", "I'll clear the clipboard.");
            V(@"^Ik gooi de dobbelsteen\. Het is een (\d+)!", "I roll the die. It's a $1!");
            V(@"^Ik gooi het muntje\. Kop!", "I flip the coin. Heads!");
            V(@"^Ik gooi het muntje\. Munt!", "I flip the coin. Tails!");
            V(@"^Het is nu week (\d+)\.", "It's week $1.");

            // ---- Herinneringen, stopwatch, programma's ----
            V(@"^Goed, ik herinner je over (.+?) aan: (.+?)\.$", "Okay, I'll remind you in $1 about: $2.");
            V(@"^Goed, ik herinner je over (.+?)\.$", "Okay, I'll remind you in $1.");
            V(@"^Herinnering: (.+)$", "Reminder: $1");
            V(@"^De stopwatch loopt\..*$", "The stopwatch is running. Say stopwatch to hear the time, or stop stopwatch to stop it.");
            V(@"^De stopwatch is gestopt\. Er zijn (.+?) voorbij\.", "The stopwatch has stopped. $1 have passed.");
            V(@"^De stopwatch loopt al (.+?)\..*$", "The stopwatch has been running for $1. Say stop stopwatch to stop it.");
            V(@"^Kladblok staat open\.", "Notepad is open.");
            V(@"^De rekenmachine staat open\.", "Calculator is open.");
            V(@"^De verkenner staat open\.", "File Explorer is open.");
            V(@"^Taakbeheer staat open\.", "Task Manager is open.");
            V(@"^Ik open de map (.+?)\.", "Opening the $1 folder.");
            V(@"^Ik laat het bureaublad zien\..*$", "Showing the desktop. Press Windows key and D again to bring everything back.");
            V(@"^Er staan geen andere programma's open\.", "No other programs are open.");
            V(@"^Er staat 1 programma open: ", "1 program is open: ");
            V(@"^Er staan (\d+) programma's open: ", "$1 programs are open: ");
            V(@"^Ik maak op het bureaublad ", "I'll create on the desktop ");
            V(@"^Ik maak in (.+?), ", "I'll create in $1, ");
            // The location is an uncaptured alternative or group 2. The English text uses only $1,
            // so the place where the folder was made is dropped.
            V(@"^Klaar! Ik heb de map (.+?) gemaakt (?:op het bureaublad|in (.+?))\.", "Done! I created the folder $1.");
            // [^,.]+ keeps the folder name from running past a comma or period, so it does not
            // span more than one item in a sentence listing several folders.
            V(@"de map ([^,.]+)\.", "the folder $1.");
            V(@"(\d+) mappen: ", "$1 folders: ");
            V(@"^Waar moeten de mappen komen\?.*$", "Where should the folders go? For example: on the desktop, in documents, or on the usb stick.");
            V(@"^Klaar! Ik heb (\d+) mappen gemaakt .*$", "Done! I created $1 folders.");

            // ---- Computer ----
            V(@"De batterij is voor (\d+) procent vol\.", "The battery is $1 percent full.");
            V(@" De oplader zit erin\.", " The charger is plugged in.");
            V(@" De oplader zit er niet in\.", " The charger is not plugged in.");
            V(@"^Deze computer heeft geen batterij\..*$", "This computer has no battery. It runs on mains power.");
            V(@"^Op schijf (\w) is nog (\d+) gigabyte vrij, van de (\d+) gigabyte\.", "Drive $1 has $2 GB free out of $3 GB.");
            V(@" Dat is genoeg\.", " That's enough.");
            V(@" Dat is weinig\..*$", " That's low. Say empty recycle bin to free up space.");
            V(@"^De prullenbak is al leeg\.", "The recycle bin is already empty.");
            V(@"^De prullenbak is leeg\.", "The recycle bin is empty.");
            // The optional item-count clause is matched so that it is removed, but the English
            // sentence does not use the count.
            V(@"^Ik maak de prullenbak leeg\.(?: Er (?:zit|zitten) (\d+) dingen? in\.)? Daarna zijn die bestanden echt weg\.",
                "I'll empty the recycle bin. After that, those files are really gone.");
            // Groups[1].Success tells whether the optional count clause was present. "Dit is de
            // prullenbak. Er zitten 3 dingen in." gives "There are 3 items in the recycle bin. Say
            // empty recycle bin to throw everything away."; without the clause only the second
            // sentence is produced.
            V(@"^Dit is de prullenbak\.(?: Er (?:zit|zitten) (\d+) dingen? in\.)?.*$",
                m => (m.Groups[1].Success ? "There are " + m.Groups[1].Value + " items in the recycle bin. " : "") + "Say empty recycle bin to throw everything away.");
            V(@"^Je computer heet (.+?)\. ", "Your computer is called $1. ");
            // [^,.]* ends the Windows name at the first comma or period. The version part is added
            // to the English only when group 2 matched, so "Je hebt Windows 10. " becomes "You
            // have Windows 10. ".
            V(@"Je hebt (Windows[^,.]*)(?:, versie ([^.]+))?\. ", m => "You have " + m.Groups[1].Value + (m.Groups[2].Success ? ", version " + m.Groups[2].Value : "") + ". ");
            V(@"Het werkgeheugen is (\d+) gigabyte\. ", "Memory: $1 GB. ");
            // The $ anchor means only a processor sentence at the very end of the text is
            // translated.
            V(@"De processor is een (.+?)\.$", "Processor: $1.");
            V(@"^De computer staat al (.+?) aan\.", "The computer has been on for $1.");
            V(@" Dat is lang\. Het is goed om de computer af en toe opnieuw op te starten\.", " That's a long time. It's good to restart now and then.");
            V(@"Ik vergrendel de computer\. Daarna moet je opnieuw inloggen\.", "I'll lock the computer. You'll need to sign in again.");
            V(@"De computer is vergrendeld\.", "The computer is locked.");
            V(@"^Ik zet de computer helemaal uit\. Sla eerst je werk op! Over 5 seconden gaat de computer uit\.",
                "I'll shut down the computer. Save your work first! It shuts down in 5 seconds.");
            V(@"^De computer gaat over 5 seconden uit\. Tot ziens!", "The computer shuts down in 5 seconds. Goodbye!");
            // The lookahead keeps a trailing " Is dat goed?" out of the match, so that question is
            // translated on its own.
            V(@"^Ik start de computer opnieuw op\. Sla eerst je werk op!.*?(?= Is dat goed|$)",
                "I'll restart the computer. Save your work first! It restarts in 5 seconds.");
            V(@"De computer start over 5 seconden opnieuw op\.", "The computer restarts in 5 seconds.");
            // The period must be followed by " Is dat goed" or by the end of the text, so dots
            // inside file names do not end the match. For "Ik print brief.docx." the lazy group
            // grows past "brief." because "docx" follows it, and ends as "brief.docx". The printer
            // part is added only when group 2 matched.
            V(@"^Ik print (.+?)(?: op (.+?))?\.(?= Is dat goed|$)",
                m => "I'll print " + m.Groups[1].Value + (m.Groups[2].Success ? " on " + m.Groups[2].Value : "") + ".");
            V(@"^Ik heb (.+?) naar de printer gestuurd\..*$", "I sent $1 to the printer. Is the printer stuck? Say printer is stuck.");
            V(@"^Dit soort bestand kan ik niet zelf printen\..*$", "I can't print this kind of file myself. Open the file and press Ctrl and P.");
            V(@"^Ik open de Mediaspeler\.", "Opening Media Player.");
            V(@"^Ik open Windows Media Player\.", "Opening Windows Media Player.");
            V(@"^Ik speel (.+?) af in de Mediaspeler\.", "Playing $1 in Media Player.");
            V(@"^Ik speel (.+?) af in Windows Media Player\.", "Playing $1 in Windows Media Player.");
            V(@"^Ik speel (.+?) af in je standaardspeler\.", "Playing $1 in your default player.");
            V(@"^Ik speel de cd af in Windows Media Player\.", "Playing the CD in Windows Media Player.");
            V(@"^De cd-lade gaat open\.", "The CD tray is opening.");
            V(@"^De cd-lade gaat dicht\.", "The CD tray is closing.");
            V(@"^Ik heb shuffle omgezet\..*$", "I toggled shuffle. If it was off, it's now on, and the other way round.");
            V(@"^Ik heb herhalen omgezet\..*$", "I toggled repeat. Press again to choose another setting.");

            // ---- Bestanden ----
            V(@"^Ik kopieer (.+?) naar (.+?)\.", "I'll copy $1 to $2.");
            V(@"^Ik verplaats (.+?) naar (.+?)\.", "I'll move $1 to $2.");
            V(@" Die plek bestaat nog niet, die maak ik er ook bij\.", " That location doesn't exist yet, so I'll create it.");
            V(@" Staat er al iets met dezelfde naam\? Dan overschrijf ik niets, maar geef ik het een nieuwe naam\.", " If something with the same name is already there, I won't overwrite it; I'll give it a new name.");
            V(@"^Ik ben aan het kopiëren\. Ik zeg het als ik klaar ben\.", "Copying. I'll tell you when I'm done.");
            V(@"^Ik ben aan het verplaatsen\. Ik zeg het als ik klaar ben\.", "Moving. I'll tell you when I'm done.");
            V(@"^Klaar! (.+?) is gekopieerd naar (.+?)\.", "Done! $1 was copied to $2.");
            V(@"^Klaar! (.+?) is verplaatst naar (.+?)\.", "Done! $1 was moved to $2.");
            V(@"^Waar naartoe\?.*$", "Where to? For example: to documents, to the usb stick, or to D:\\Backup.");
            V(@"^Ik kan (.+?) niet vinden\. Zeg de hele plek.*$", "I can't find $1. Give the full location, for example: documents\\$1.");
            V(@" De extensie (\S+) laat ik staan, anders werkt het bestand niet meer\.", " I'll keep the extension $1, otherwise the file won't work anymore.");
            // (?=\s|$) after the period serves the same purpose for names with extensions. In "van
            // a.txt in b.txt. ..." the groups become "a.txt" and "b.txt", not "a" and "b".
            V(@"^Ik verander de naam van (.+?) in (.+?)\.(?=\s|$)", "I'll rename $1 to $2.");
            V(@"^Klaar! Het heet nu (.+?)\.", "Done! It's now called $1.");
            V(@"^Ik gooi (.+?) in de prullenbak\. Je kunt het daar later nog terughalen\.", "I'll move $1 to the recycle bin. You can restore it from there later.");
            V(@"^Klaar! Het staat in de prullenbak\.", "Done! It's in the recycle bin.");
            V(@"^Ik heb (\d+) dingen gevonden die (.+?) heten\. Welke bedoel je\? Typ het nummer\.", "I found $1 items called $2. Which one do you mean? Type the number.");

            // ---- Ongedaan maken, opdrachten, instellingen ----
            V(@"^Ik maak dit ongedaan: (.*?)(?= Is dat goed|$)", "I'll undo this: $1");
            V(@"^Klaar\. Het staat weer zoals het was\.", "Done. Everything is back the way it was.");
            V(@"^Er is niets om ongedaan te maken\..*$", "There's nothing to undo. I can undo settings I changed, like the volume, the screen, the mouse, folder options and a new file name.");
            V(@"^Je was in (.+?), in het venster: (.+?)\. Druk op Alt en Tab om erheen te gaan\.", "You were in $1, in the window: $2. Press Alt and Tab to go there.");
            V(@"^Je was in (.+?)\. Druk op Alt en Tab om erheen te gaan\.", "You were in $1. Press Alt and Tab to go there.");
            V(@"^Ik doe de opdracht (.+?)\.", "Running the command $1.");
            V(@"^Je hebt nog geen eigen opdrachten\..*$", "You don't have any commands of your own yet. The person who helps you can make some.");
            V(@"^Je hebt geen herinneringen die terugkomen\..*$", "You don't have any repeating reminders.");
            V(@"^Makkelijke taal staat aan\..*$", "Easy language is on. Easy language is in Dutch only for now.");
            V(@"^Makkelijke taal staat uit\..*$", "Easy language is off.");
            V(@"^Maatje start voortaan vanzelf met Windows\.", "Maatje will now start automatically with Windows.");
            V(@"^Maatje start niet meer vanzelf met Windows\.", "Maatje will no longer start with Windows.");
            V(@"^Klaar! Maatje start voortaan vanzelf met Windows\.", "Done! Maatje will now start automatically with Windows.");
            V(@"^Klaar! Maatje start niet meer vanzelf met Windows\.", "Done! Maatje will no longer start with Windows.");
            V(@"^Maatje luistert\. Wat wil je doen\?", "Maatje is listening. What do you want to do?");
            V(@"^Letters in dit programma: (\d+) punten\.", "Text size in this program: $1 points.");
            V(@"^Je hebt nog niets getypt\..*$", "You haven't typed anything yet. For example, type: volume up.");
            V(@"^Ik heb niets veranderd aan de sneltoets\.", "I didn't change the shortcut key.");
            V(@"^Er is nu geen sneltoets\.", "There's no shortcut key now.");
            V(@"^Klaar! Druk overal op (.+?), dan komt Maatje naar voren\..*$", "Done! Press $1 anywhere and Maatje comes to the front. Escape takes you back to where you were.");
            V(@"^De sneltoets (.+?) wordt al door een ander programma gebruikt\..*$", "The shortcut $1 is already used by another program. Choose another one.");

            // ---- Algemeen ----
            V(@"^Ik denk dat je bedoelt: (.+?)\. ", "I think you mean: $1. ");
            V(@" Is dat goed\? Kies Ja of Nee, of typ ja of nee\.", " Is that okay? Choose Yes or No, or type yes or no.");
            V(@"^Oké, ik doe niets\.", "Okay, I won't do anything.");
            V(@"^Dat snap ik nog niet\..*$", "I don't understand that yet. Try different words, or type help.");
            // The two non-capturing alternations accept both the one-suggestion and the
            // several-suggestions Dutch wording. Both map to the same English sentence.
            V(@"^Dat snap ik niet helemaal\. Bedoel je (?:een van deze|dit)\? Typ (?:het nummer|dan 1)\.", "I'm not quite sure what you mean. Do you mean one of these? Type the number.");
            V(@"\. Zeg bijvoorbeeld: ", ". For example: ");
            V(@"Iets anders\? Zeg het dan met andere woorden\.", "Something else? Try different words.");
            V(@"^Dat doe ik niet in de makkelijke stand\..*$", "I don't do that in easy mode. It's difficult, or something could go wrong. Ask someone you know for help.");
            V(@"Typ een nummer van 1 tot en met (\d+)\.", "Type a number from 1 to $1.");
            V(@"^Je hebt geen toestemming gegeven, dus ik heb niets (?:veranderd|geinstalleerd|opgeruimd)\.", "You didn't give permission, so I didn't change anything.");
            V(@"Windows vraagt zo om toestemming\. Kies dan Ja\.", "Windows will ask for permission. Choose Yes.");
            // "lukte?" accepts both "lukt" and "lukte", and "me " is optional. [^.]* runs to the
            // first period, so only that first failure sentence is replaced.
            V(@"^Het lukte? (?:me )?niet[^.]*\.", "That didn't work.");
            // This broad pattern accepts any first sentence starting with "Ik open" that contains
            // one of the four words before its period. It replaces the whole text with a generic
            // English sentence.
            V(@"^Ik open (?:de |het )?[^.]*?(?:instellingen|scherm|venster|onderdelen)[^.]*\..*$", "I'm opening the matching Windows settings screen.");
            V(@"^Dat is al zo\. ", "That's already the case. ");
            V(@"^Klaar!", "Done!");
            V(@"^Klaar\.", "Done.");
            V(@"(\d+) minuten", "$1 minutes");
            // The \b word boundaries keep "11 minuut" or "21 minuut" from matching, because there
            // is no boundary between two digits.
            V(@"\b1 minuut\b", "1 minute");
            V(@"(\d+) seconden", "$1 seconds");
            V(@"\b1 seconde\b", "1 second");
            V(@"\b1 uur\b", "1 hour");
            // \b after "uur" keeps longer words that start with "uur" from being rewritten.
            V(@"(\d+) uur\b", "$1 hours");
            V(@"(\d+) dagen", "$1 days");
            V(@"\b1 dag\b", "1 day");
            // This matches English unit names followed by the Dutch word "en", which is the mixed
            // form left once the unit words have been translated. Example: "2 hours en 5 minutes"
            // becomes "2 hours and 5 minutes".
            V(@"(hours?|minutes?|days?) en (\d+)", "$1 and $2");
        }

        // Vertaalt een Nederlandse zin naar het Engels.
        public static string Vertaal(string tekst)
        {
            // When translation is off, or the text is null or empty, the input is returned as is,
            // so a null stays null.
            if (!Aan || string.IsNullOrEmpty(tekst)) return tekst;
            MaakRegels();
            // Each rule replaces all its matches in the whole text, and its output is the next
            // rule's input. A later pattern therefore sees text that earlier ones have already
            // made partly English.
            foreach (var r in regels)
                tekst = r.Patroon.Replace(tekst, r.Nieuw);
            // Whatever the regex rules left Dutch is then offered to the Tabel-based pass.
            return VertaalMetTabel(tekst);
        }

        // Maakt van elke rij in Tabel een stuk, de langste Nederlandse tekst eerst.
        // {0}..{9} in de Nederlandse tekst worden gaten die in het Engels terugkomen.
        private static void MaakStukken()
        {
            // The pieces are built once; VertaalMetTabel calls this on every translation.
            if (stukken != null) return;
            stukken = new List<Stuk>();
            var volgorde = new List<int>();
            // The table is sorted through a list of row indices, so the Tabel array itself is not
            // reordered.
            for (int i = 0; i < Tabel.GetLength(0); i++) volgorde.Add(i);
            // Rows are sorted by descending length of the Dutch column, so a long phrase is
            // replaced before a shorter phrase contained in it. List.Sort is not stable, so rows
            // of equal length may come in any order.
            volgorde.Sort((x, y) => Tabel[y, 0].Length.CompareTo(Tabel[x, 0].Length));
            foreach (int rij in volgorde)
            {
                string nl = Tabel[rij, 0];
                var stuk = new Stuk();
                stuk.En = Tabel[rij, 1];
                // Only single-digit placeholders, {0} to {9}, are recognised. A placeholder with
                // more digits stays literal text.
                MatchCollection gaten = Regex.Matches(nl, @"\{(\d)\}");
                if (gaten.Count > 0)
                {
                    var patroon = new StringBuilder();
                    // vanaf is the index just past the previous placeholder, where the next
                    // literal stretch begins.
                    int vanaf = 0;
                    stuk.Plekken = new int[10];
                    // -1 marks a placeholder number that does not occur in the Dutch text. The
                    // replacement step turns such a placeholder in the English into an empty
                    // string.
                    for (int p = 0; p < 10; p++) stuk.Plekken[p] = -1;
                    for (int g = 0; g < gaten.Count; g++)
                    {
                        Match gat = gaten[g];
                        // The literal text between placeholders is escaped, so dots, brackets and
                        // question marks in Dutch sentences match literally.
                        patroon.Append(Regex.Escape(nl.Substring(vanaf, gat.Index - vanaf)));
                        // A placeholder at the very end gets a greedy (.*), because a lazy group
                        // with nothing after it would match the empty string. The other
                        // placeholders are lazy so they stop at the next literal text. "{0} van
                        // {1}" becomes "(.*?) van (.*)".
                        bool laatste = gat.Index + gat.Length == nl.Length;
                        patroon.Append(laatste ? "(.*)" : "(.*?)");
                        // The digit is a single character, so nummer is always 0 to 9 and indexes
                        // Plekken safely.
                        int nummer = int.Parse(gat.Groups[1].Value);
                        // Groups are numbered from 1 in order of appearance, so the g-th
                        // placeholder is group g+1. Only the first occurrence of a number is
                        // recorded. For "{1} en {0}", Plekken[1] is 1 and Plekken[0] is 2.
                        if (stuk.Plekken[nummer] < 0) stuk.Plekken[nummer] = g + 1;
                        vanaf = gat.Index + gat.Length;
                    }
                    // The literal text after the last placeholder is appended, so the pattern has
                    // to match the sentence up to its end.
                    patroon.Append(Regex.Escape(nl.Substring(vanaf)));
                    // Singleline lets the . in the gaps cross newlines, so a captured value may
                    // span several lines.
                    stuk.Patroon = new Regex(patroon.ToString(), RegexOptions.Singleline);
                }
                else if (nl.Trim().IndexOf(' ') < 0)
                    stuk.Patroon = new Regex(@"(?<!\w)" + Regex.Escape(nl) + @"(?!\w)");
                else
                    stuk.Nl = nl;
                // Every row yields exactly one Stuk, and that Stuk has either Nl or Patroon set.
                stukken.Add(stuk);
            }
        }

        private static string VertaalMetTabel(string tekst)
        {
            MaakStukken();
            foreach (var stuk in stukken)
            {
                // The Stuk kinds are told apart by which field is set: Nl means plain text, and
                // Plekken null means a pattern with no placeholders.
                if (stuk.Nl != null)
                {
                    // Contains and Replace compare ordinally and case-sensitively, so a phrase
                    // differing only in case is left alone.
                    if (tekst.Contains(stuk.Nl)) tekst = tekst.Replace(stuk.Nl, stuk.En);
                }
                else if (stuk.Plekken == null)
                    tekst = stuk.Patroon.Replace(tekst, stuk.En.Replace("$", "$$"));
                else
                {
                    // For each match the evaluator rebuilds the English text and fills each {n}
                    // with the Dutch group recorded for n in Plekken. The captured Dutch is copied
                    // as is, but pieces later in the loop still run over the new text and may
                    // translate it.
                    tekst = stuk.Patroon.Replace(tekst, m => Regex.Replace(stuk.En, @"\{(\d)\}", p =>
                    {
                        int groep = stuk.Plekken[int.Parse(p.Groups[1].Value)];
                        // groep is -1 when the English uses a placeholder that the Dutch row
                        // lacks, and then the placeholder is dropped. Plekken is only created when
                        // a placeholder was found, so this branch never sees a null array.
                        return groep <= 0 ? "" : m.Groups[groep].Value;
                    }));
                }
            }
            return tekst;
        }

        private static int Rij(string code)
        {
            // The code-to-row map is filled on the first lookup and kept for all later calls.
            if (opdrachtRij == null)
            {
                opdrachtRij = new Dictionary<string, int>();
                // When the same code appears in more than one Opdrachten row, the later row
                // overwrites the earlier one, so the last row wins.
                for (int a = 0; a < Opdrachten.GetLength(0); a++) opdrachtRij[Opdrachten[a, 0]] = a;
            }
            int r;
            // -1 signals an unknown code; the callers below check for it before they index
            // Opdrachten.
            return opdrachtRij.TryGetValue(code, out r) ? r : -1;
        }

        /// <summary>
        /// Returns the example text in column 1 for a known code, and null for an unknown one.
        /// </summary>
        public static string Voorbeeld(string code)
        {
            int r = Rij(code);
            return r < 0 ? null : Opdrachten[r, 1];
        }

        // De woorden die bij deze opdracht horen: uit het voorbeeld en uit elke
        // zin met dezelfde betekenis.
        public static string[] WoordenVoor(string code)
        {
            // An unknown code gives an empty array rather than null.
            int r = Rij(code);
            if (r < 0) return new string[0];
            // Column 2 holds ';'-separated phrases whose parts are joined by '+'. Both separators
            // become spaces, so the example and every part are split into single words after
            // Normaliseer.
            return Hulpjes.Normaliseer(Opdrachten[r, 1] + " " + Opdrachten[r, 2].Replace(';', ' ').Replace('+', ' '))
                .Split(' ');
        }

        // Hoe sterk een Engelse zin op een opdracht lijkt: de grootste totale
        // lengte van een zin met dezelfde betekenis die helemaal in de zin staat.
        public static int Score(string code, string engels)
        {
            // An unknown code or an empty sentence scores 0, the same as a sentence that matches
            // no phrase.
            int r = Rij(code);
            if (r < 0 || string.IsNullOrEmpty(engels)) return 0;
            int beste = 0;
            foreach (string sm in Opdrachten[r, 2].Split(';'))
            {
                string s = sm.Trim();
                // Empty entries, such as one after a trailing ';', are skipped so they cannot
                // count as a match.
                if (s.Length == 0) continue;
                // songs+off: beide delen moeten in de zin staan, tel samen
                int som = 0; bool allemaal = true;
                // The parts are not trimmed, so spaces around '+' are part of the text searched
                // for. Contains is ordinal and case-sensitive.
                foreach (string deel in s.Split('+'))
                {
                    // A phrase counts only when every one of its parts occurs somewhere in the
                    // sentence, in any order. The first missing part ends the check.
                    if (!engels.Contains(deel)) { allemaal = false; break; }
                    som += deel.Length;
                }
                // Only the best phrase counts. For the phrases "volume up;sound+louder" and the
                // sentence "make the sound louder", the first phrase fails and the second scores 5
                // + 6 = 11.
                if (allemaal && som > beste) beste = som;
            }
            return beste;
        }
    }
}
