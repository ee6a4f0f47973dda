/*
 * Turns a ZoekPlek result into the next reply: an error text, a numbered list when several folders
 * match, or the creation proposal from Voorstel.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        /// <summary>De plek is gezocht: een fout, een keuze uit meerdere plekken, of het voorstel om de mappen te maken.</summary>
        static Antwoord PlekGevonden(List<string> mappen, Plek plek)
        {
            // Null means ZoekPlek was not sure the text was a place and found nothing.
            if (plek == null) return Antwoord.Info("Die plek kan ik niet vinden. Typ bijvoorbeeld: op het bureaublad, in documenten, in de map Belasting, of D:\\Werk.");
            if (plek.Fout != null) return Antwoord.Info(plek.Fout);
            if (plek.Keuzes != null)
            {
                // The folders and the candidate paths are stored together. The next message that
                // is only a number (WachtOpKeuze) selects entry number - 1 in MappenMaken.
                keuzeMappen = mappen;
                keuzePlekken = plek.Keuzes;
                Functies.Wacht("mappen", () => { wachtendeMappen = null; keuzeMappen = null; keuzePlekken = null; });
                var sb = new StringBuilder();
                sb.Append("Ik heb ").Append(plek.Keuzes.Count).Append(" plekken gevonden die zo heten. Welke bedoel je? Typ het nummer.\r\n");
                // The list shows shortened paths, but keuzePlekken keeps the full paths.
                for (int i = 0; i < plek.Keuzes.Count; i++) sb.Append(i + 1).Append(". ").Append(MooiPad(plek.Keuzes[i])).Append("\r\n");
                return Antwoord.Info(sb.ToString().TrimEnd());
            }
            return Voorstel(mappen, plek.Pad);
        }
    }
}
