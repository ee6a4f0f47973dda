/*
 * Plain mutable record holding two DateTime fields, a Radio flag and six strings that default to
 * empty, not null.
 */
using System;

namespace BeldeRel
{
    internal class Uitzending
    {
        public DateTime Begin;
        public DateTime Eind;
        public bool Radio;
        public string Zender = "";
        public string ZenderId = "";
        public string Titel = "";
        public string Id = "";
        public string Presentator = "";
        public string Pagina = "";
    }
}
