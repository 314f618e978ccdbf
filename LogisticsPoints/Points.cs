/*
 * Holds one named delivery point with a scheduled time, a minute offset, a radius and two numeric
 * coordinates. It can be built from a comma-separated coordinate string, from all-string field
 * values, or from defaults. Both coordinates are parsed and printed with the invariant culture, so
 * a dot is the decimal separator whatever the machine locale. Data flattens a point into a
 * seven-element row whose coordinate strings parse back in the all-string constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LogisticsPoints
{
    /// <summary>
    /// Delivery point; TimeOfs is always Time plus Offset minutes, kept in step by both setters and
    /// all constructors.
    /// </summary>
    class Points
    {
        private String name;
        /// <summary>
        /// Read-only after construction; only the coordinate-string constructor takes it from the
        /// caller, and the others set "00:00:00".
        /// </summary>
        private String ftime;
        private String addres;
        private DateTime time;
        private DateTime timeOfs;
        private int radius;
        private int offset;
        private Double sh;
        private Double dl;

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public String Addres
        {
            get { return addres; }
            set { addres = value; }
        }

        public DateTime Time
        {
            get { return time; }
            set
            {
                time = value; 
                timeOfs = time.AddMinutes(offset);
            }
        }

        public DateTime TimeOfs
        {
            get { return timeOfs; }
        }

        public Double Sh
        {
            get { return sh; }
            set { sh = value; }
        }

        public Double Dl
        {
            get { return dl; }
            set { dl = value; }
        }

        public String Ftime
        {
            get { return ftime; }
        }

        public int Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                timeOfs = time.AddMinutes(offset);
            }
        }

        public int Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        public Points(String name, DateTime time, String coor, String ftime)
        {
            this.name = name;
            this.addres = name;
            this.time = time;
            this.ftime = ftime;
            String[] coord = coor.Split(',');
            // The text is split on commas. The first piece is parsed as is, while the second has
            // its first character dropped, so a space after the comma is expected: "55.75, 37.61"
            // gives 55.75 and 37.61. Fewer than two pieces or non-numeric text throws.
            sh = Double.Parse(coord[0], CultureInfo.InvariantCulture.NumberFormat);
            dl = Double.Parse(coord[1].Remove(0, 1), CultureInfo.InvariantCulture.NumberFormat);
            radius = 300;
            offset = 10;
            this.timeOfs = this.time.AddMinutes(offset);
        }

        public Points(String name, DateTime time, String timeof, String offset, String sh, 
            String dl, String radius)
        {
            this.name = name;
            this.time = time;
            this.addres = name;
            this.ftime = "00:00:00";
            this.sh = Double.Parse(sh, CultureInfo.InvariantCulture.NumberFormat);
            this.dl = Double.Parse(dl, CultureInfo.InvariantCulture.NumberFormat);
            // Radius and offset use int.Parse with the current culture and throw FormatException
            // on text such as "10.5".
            this.radius = int.Parse(radius);
            this.offset = int.Parse(offset);
            this.timeOfs = this.time.AddMinutes(this.offset);
        }

        public Points()
        {
            this.name = "Новая точка";
            this.addres = "";
            this.time = DateTime.Now;
            this.ftime = "00:00:00";
            this.Sh = 0;
            this.Dl = 0;
            this.radius = 300;
            this.offset = 10;
            this.timeOfs = time.AddMinutes(this.offset);
        }

        /// <summary>
        /// Column order is name, time, offset time, offset, Sh, Dl, radius. Times use the current
        /// culture's short format, so Time 09:00 with Offset 10 yields "09:10" in the third column
        /// on a 24-hour locale.
        /// </summary>
        public Object[] Data()
        {
            Object[] o = new Object[7];
            o[0] = name;
            o[1] = time.ToShortTimeString();
            o[2]= timeOfs.ToShortTimeString();
            o[3] = offset;
            o[4] = sh.ToString(CultureInfo.InvariantCulture);
            o[5] = dl.ToString(CultureInfo.InvariantCulture);
            o[6] = radius;
            return o;
        }
    }
}
