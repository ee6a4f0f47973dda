/*
 * Lists the window titles of every other process that has a main window, sorted alphabetically, in
 * one Dutch sentence. Processes whose properties throw are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BeldeRel
{
    static partial class ProgrammasEnMappen
    {
        /// <summary>De titels van alle programma's met een venster, behalve dit programma zelf.</summary>
        static string OpenProgrammas()
        {
            var namen = new List<string>();
            // The own process is left out by comparing process Ids.
            int eigen = Process.GetCurrentProcess().Id;
            foreach (Process proces in Process.GetProcesses())
            {
                try
                {
                    if (proces.Id == eigen) continue;
                    if (string.IsNullOrEmpty(proces.MainWindowTitle)) continue;
                    namen.Add(proces.MainWindowTitle);
                }
                catch { }
            }
            if (namen.Count == 0) return "Er staan geen andere programma's open.";
            namen.Sort();
            // One title gets the singular wording; more titles get the count and the plural.
            return (namen.Count == 1 ? "Er staat 1 programma open: " : string.Format("Er staan {0} programma's open: ", namen.Count)) + string.Join(", ", namen.ToArray()) + ".";
        }
    }
}
