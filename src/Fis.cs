/*
 * Plain data classes: a Fis holds a string, three doubles and a list of Row, and each Row holds
 * two ints, a string and four doubles.
 */
using System.Collections.Generic;
using System.Web;

namespace RenroRa
{
    public class Fis
    {
        /// <summary>
        /// ROWS starts as an empty list rather than null, so rows can be added right after
        /// construction.
        /// </summary>
        public Fis()
        {
            ROWS = new List<Row>();
        }

        public string CARIKODU { get; set; }
        public double TUTAR { get; set; }
        public double INDTUTAR { get; set; }
        public double ARTTUTAR { get; set; }
        public List<Row> ROWS { get; set; }
    }

    public class Row
    {
        public int PLUNO { get; set; }
        public string BARKOD { get; set; }
        public int SATIRNO { get; set; }
        public double MIKTAR { get; set; }
        public double TUTAR { get; set; }
        public double INDTUTAR { get; set; }
        public double ARTTUTAR { get; set; }
    }
}
