/*
 * Holds one named entry with an integer value, command and type strings, bar limits, and child
 * entries keyed by string plus a string list.
 */
using System;
using System.Collections.Generic;

namespace RenbeVik
{
    public class CQEzumItem
    {
        public CQEzumItem()
        {
            // Both collections start empty rather than null, so callers can add to them straight
            // away.
            Items = new Dictionary<string, CQEzumItem>();

            ListItem = new List<string>();
        }

        public string Name { get; set; }
        public int Value { get; set; }
        public string Command { get; set; }
        public string Type { get; set; }

        public Dictionary<string, CQEzumItem> Items { get; set; }
        public List<string> ListItem { get; set; }
        public double BarMax { get; set; }
        public double BarMin { get; set; }

    }
}
