/*
 * Reads one branch's XML report into a list of vehicles, totals their active days and hours, and
 * exposes two result rows. Start must run first: LoadXML fills the list from the report's header,
 * trips table and types table, then Init turns it into counters. Each read of Data or Data1
 * recomputes its ratios from those counters. The + operator adds the counters of two instances, so
 * a running total can produce combined rows.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using WialonReport;

namespace OtchotWialon
{
    class Filial
    {
        string nameFil;
        int countav, inactive, days, countDays, countwoavt, activewoavt, allIn;
        double time, timeInLine;
        double percent, koef1, koef2, koef, srvr, srday, srvrav, srdayh;
        DateTime startDate, endDate;

        List<Avto> transport;

        public void Start(string path)
        {
            LoadXML(path);
            Init();
        }
        public Filial()
        {
            transport = new List<Avto>();
            countav = 0;
            inactive = 0;
            days = 0;
            countDays = 0;
            countwoavt = 0;
            activewoavt = 0;
            allIn = 0;
            time = 0;
            timeInLine = 0;
        }
        void LoadXML(string path)
        {
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(path);
            XmlElement xRoot = xDoc.DocumentElement;
            try
            {
                // The root's first child is a header holding name, start date and end date in
                // "txt" attributes; the second child holds the trips table, then the types table.
                XmlNode header = xRoot.ChildNodes[0];
                XmlNode trips = xRoot.ChildNodes[1].ChildNodes[0];
                XmlNode types = xRoot.ChildNodes[1].ChildNodes[1];
                nameFil = header.ChildNodes.Item(0).Attributes.GetNamedItem("txt").Value;
                startDate = Convert.ToDateTime(header.ChildNodes.Item(1).Attributes.GetNamedItem("txt").Value);
                endDate = Convert.ToDateTime(header.ChildNodes.Item(2).Attributes.GetNamedItem("txt").Value);
                // The day count includes both ends: a start on the 1st and an end on the 31st give
                // 30 + 1 = 31.
                days = endDate.Subtract(startDate).Days + 1;
                transport = new List<Avto>();
                List<string> shops = new List<string>();
                foreach (XmlNode row in types)
                {
                    // A types row whose second cell is the "АВТОМАГАЗИН" literal marks the vehicle
                    // named in its first cell, and trips rows are matched to it by exact name.
                    if (row.Name == "row" && row.ChildNodes.Item(1).Attributes.GetNamedItem("txt").Value == "АВТОМАГАЗИН")
                        shops.Add(row.ChildNodes.Item(0).Attributes.GetNamedItem("txt").Value);
                }
                foreach (XmlNode row in trips)
                {
                    if (row.Name == "row")
                    {
                        Avto avt = new Avto();
                        avt.name = row.ChildNodes.Item(1).Attributes.GetNamedItem("txt").Value;
                        foreach (string shop in shops)
                            if (shop == avt.name)
                                avt.avtoMagazin = true;

                        // A vehicle whose time cell is zero keeps zero time, time in line and
                        // days, so Init counts it as inactive; otherwise its days are the number
                        // of child nodes in the fifth cell.
                        if (double.Parse(row.ChildNodes.Item(2).Attributes.GetNamedItem("txt").Value,CultureInfo.InvariantCulture) != 0)
                        {
                            avt.time = double.Parse(row.ChildNodes.Item(2).Attributes.GetNamedItem("txt").Value, CultureInfo.InvariantCulture);
                            avt.timeInLine = double.Parse(row.ChildNodes.Item(3).Attributes.GetNamedItem("txt").Value, CultureInfo.InvariantCulture);
                            avt.countDays = row.ChildNodes[4].ChildNodes.Count;
                        }
                        transport.Add(avt);
                    }
                }
            }
            catch{
                // Any missing node or bad number ends up here and is rethrown as a new Exception
                // with no message and no inner exception.
                throw new Exception();
            }
        }
        void Init()
        {
            countav = transport.Count;
            countDays = 0;
            int active = 0;
            countwoavt = 0;
            activewoavt = 0;
            time = 0;
            timeInLine = 0;
            foreach (Avto avt in transport)
            {
                // Flagged vehicles count as active and add their days, but their hours are left
                // out; countwoavt counts every unflagged vehicle, active or not.
                if (avt.countDays != 0)
                {
                    active++;
                    countDays += avt.countDays;
                    if (!avt.avtoMagazin)
                    {
                        activewoavt++;
                        time += avt.time;
                        timeInLine += avt.timeInLine;
                    }
                }
                if (!avt.avtoMagazin)
                    countwoavt++;
            }
            inactive = countav - active;
        }
        void Raschot()
        {
            // Example: 12 vehicles with 3 inactive give 25; Data rounds this to a whole number.
            percent = (inactive * 1.0 / countav * 1.0) * 100.0;
            allIn = countav * days;
            // koef1 spreads used days over all possible vehicle-days, and koef2 over active
            // vehicles only. With 10 vehicles, 2 inactive, 30 days and 192 used days: allIn 300,
            // koef1 0.64, koef2 192 / 240 = 0.8.
            koef1 = (countDays * 1.0) / (allIn * 1.0);
            koef2 = 0;
            if (countav - inactive != 0)
                koef2 = (countDays * 1.0) / ((countav - inactive) * days * 1.0);
        }
        void Raschot1()
        {
            // Every figure is zero unless there is at least one unflagged vehicle and at least one
            // active unflagged vehicle.
            if (countwoavt != 0 & activewoavt != 0)
            {
                koef = (timeInLine * 1.0) / (time * 1.0);
                // Example: 600 hours over 4 vehicles and 30 days give srvr 150 and srday 5.
                srvr = time / activewoavt;
                srday = srvr / days;
                srvrav = timeInLine / activewoavt;
                srdayh = srvrav / days;
            }
            else
            {
                koef = 0;
                srvr = 0;
                srday = 0;
                srvrav = 0;
                srdayh = 0;
            }
        }
        public object[] Data
        {
            get
            {
                Raschot();
                object[] mas = {nameFil, countav, inactive, Math.Round(percent, 0),
                countDays,allIn,Math.Round(koef1, 2), Math.Round(koef2, 2) };
                return mas;
            }
        }
        public object[] Data1
        {

            get
            {
                Raschot1();
                object[] mas = {nameFil, countwoavt, activewoavt,
                Math.Round(time, 0), Math.Round(timeInLine, 0),Math.Round(koef, 2),
                Math.Round(srvr, 2), Math.Round(srday, 2),
                Math.Round(srvrav, 2), Math.Round(srdayh, 2)};
                return mas;
            }
        }
        /// <summary>
        /// There is only a setter, so a summed instance, which starts with no name, can be
        /// labelled.
        /// </summary>
        public string Name
        {
            set { nameFil = value; }
        }
        public int Day
        {
            get { return days; }
        }
        public string Sdate
        {
            get
            {
                return startDate.ToShortDateString();
            }
        }
        public string Edate
        {
            get
            {
                return endDate.ToShortDateString();
            }
        }
        /// <summary>
        /// The merged instance has an empty vehicle list, and Init is never called on it. Reading
        /// Data recomputes allIn from the summed vehicle count and the chosen days, so the summed
        /// allIn is replaced.
        /// </summary>
        public static Filial operator +(Filial f1, Filial f2)
        {
            Filial temp = new Filial();
            temp.countwoavt = f1.countwoavt + f2.countwoavt;
            temp.activewoavt = f1.activewoavt + f2.activewoavt;
            temp.time = f1.time + f2.time;
            temp.timeInLine = f1.timeInLine + f2.timeInLine;
            temp.inactive = f1.inactive + f2.inactive;
            temp.countav = f1.countav + f2.countav;
            temp.allIn = f1.allIn + f2.allIn;
            temp.countDays = f1.countDays + f2.countDays;
            // Zero days marks an instance that was created but never loaded, such as an empty
            // starting total, so the period comes from the other operand.
            if (f1.days == 0)
            {
                temp.days = f2.days;
                temp.startDate = f2.startDate;
                temp.endDate = f2.endDate;
            }
            else
            {
                temp.days = f1.days;
                temp.startDate = f1.startDate;
                temp.endDate = f1.endDate;
            }
            return temp;
        }
    }
}
