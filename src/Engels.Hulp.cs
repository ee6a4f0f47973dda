using System;

namespace BeldeRel
{
    /// <summary>
    /// English for non-Dutch users. It covers the commands we can understand reliably
    /// without translating the whole app.
    /// </summary>
    internal static partial class Engels
    {
        /// <summary>
        /// The Dutch example line of the command an English phrase stands for.
        /// Null when the phrase is not one of the known commands.
        /// </summary>
        private static string VanVoorbeeld(string invoer)
        {
            // Both the input and every English variant pass through the same normalisation, so
            // matching follows whatever Hulpjes.Normaliseer ignores rather than exact text.
            string doel = Hulpjes.Normaliseer(invoer);

            for (int i = 0; i < Opdrachten.GetLength(0); i++) {
                // Column 1 holds the English variants separated by ", " and column 0 the command
                // code; a comma without a following space does not split.
                string[] varianten = Opdrachten[i, 1].Split(new string[] { ", " }, StringSplitOptions.None);

                int k;
                for (k = 0; k < varianten.Length; k++) {
                    if (Hulpjes.Normaliseer(varianten[k]) == doel) {
                        // The first row with a matching variant wins, even if a later row also
                        // matches.
                        Functie f = Functies.Lijst.Find(delegate(Functie x) { return x.Code == Opdrachten[i, 0]; });
                        // A code with no entry in Functies.Lijst ends the search here instead of
                        // trying later rows.
                        if (f == null) return null;

                        string[] voorbeelden = f.Voorbeeld.Split(new string[] { ", " }, StringSplitOptions.None);
                        // The k-th English variant maps to the k-th Dutch example; with fewer
                        // examples the last one is used. With three variants and two examples,
                        // variant 2 gets example 1.
                        return voorbeelden[Math.Min(k, voorbeelden.Length - 1)];
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// What to say when someone asks what the program can do.
        /// </summary>
        public static string Hulp()
        {
            return
                "Here are some things you can say or type:\r\n" +
                "- volume up, volume down, mute, unmute, set volume to 50\r\n" +
                "- sound to headphones, test the sound\r\n" +
                "- play music, pause, next song, previous song, stop the music\r\n" +
                "- brighter, darker, dark mode, light mode, take a screenshot\r\n" +
                "- bigger text, magnifier on, narrator on, where is my mouse\r\n" +
                "- mouse faster, mouse slower, caps lock off\r\n" +
                "- connect to wifi, is my internet working, weather, news\r\n" +
                "- search the internet for pancakes\r\n" +
                "- what time is it, what day is it, timer 10 minutes\r\n" +
                "- remind me in 10 minutes to check the oven\r\n" +
                "- note: buy bread, my notes, what is 12 times 8\r\n" +
                "- open documents, notepad, calculator, show the desktop\r\n" +
                "- create folder Holiday on the desktop\r\n" +
                "- copy report.docx to the usb stick, rename report.docx to letter\r\n" +
                "- zip the folder Holiday, unzip holiday.zip, delete report.docx\r\n" +
                "- show hidden files, show file extensions\r\n" +
                "- battery, disk space, empty recycle bin, print report.docx\r\n" +
                "- lock the computer, shut down, restart\r\n" +
                "- undo, where am I\r\n" +
                "You can also type the Dutch commands, they always work. Not every answer " +
                "is in English yet.";
        }
    }
}
