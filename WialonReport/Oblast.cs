/*
 * Groups several branch reports under one region name: each XML string becomes a Filial, and their
 * total, built with Filial's + operator, is exposed as Fil beside the individual branches.
 */
using System.Collections.Generic;

namespace WialonReport
{
	class Oblast
	{
        private string name;
        private List<Filial> oth;
        private Filial result;

        /// <summary>
        /// Each string in reports is XML text handed to Filial, not a file path.
        /// </summary>
        public Oblast(string[] reports,string name)
        {
            oth=new List<Filial>();
            foreach (string report in reports)
            {
                oth.Add(new Filial(report));
            }
            // The empty accumulator has zero days, so the first report supplies the day count.
            result = new Filial();
            foreach (Filial f in oth)
            {
                result += f;
            }
            // The name is set after summing because operator+ does not carry names.
            result.Name = name;
            this.name = name;
        }
        public Filial Fil
        {
            get { return result; }
        }
        public string Name
        {
            get { return name; }
        }
        public Filial[] Filials
        {
            // Callers get a new array, but it holds the same Filial objects.
            get { return oth.ToArray(); }
        }
	}
}
