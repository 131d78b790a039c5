/*
 * Places one table on a room plan: a room number, a table number stored as a double, integer
 * position and size, plus type, colour, shape and label.
 */
using System;
using SQLite;
namespace JalmeBex.Models
{
    public class StammTischPlan : FelderInAllenTabellen
    {
        public int RaumNr { get; set; }
        public double TischNr { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public int Type { get; set; }
        public int Farbe { get; set; }
        public int Shape { get; set; }
        public string Beschriftung { get; set; } = string.Empty;
    }
}
