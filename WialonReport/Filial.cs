/*
 * Builds per-branch vehicle statistics for two report tables from one XML report, and lets
 * branches be added together into a total. The XML constructor parses the header dates and trip
 * rows into Avto objects, then Init derives counts and time totals from that list. Reading Data or
 * Data1 recomputes the ratios from the stored counts on every access. This means a summed Filial,
 * which has counts but no vehicle list, still yields its own ratios.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace WialonReport
{
    /// <summary>
    /// Класс - филиал/офис/маршрут.
    /// </summary>
	class Filial
	{
        #region Поля

        private string nameFil;
        /// <summary>
        /// countav is the number of vehicle rows; inactive is how many of them have zero active
        /// days.
        /// </summary>
        private int countav;
        private int inactive;
        private int days;
        private int countDays;
        /// <summary>
        /// These count only vehicles not marked as shops: all of them, and those with at least one
        /// active day.
        /// </summary>
        private int countwoavt;
        private int activewoavt;
        /// <summary>
        /// Vehicle-days available, countav times days, recomputed by Raschot.
        /// </summary>
        private int allIn;
        /// <summary>
        /// Summed only over active non-shop vehicles.
        /// </summary>
        private double time;
        private double timeInLine;
        private double percent;
        private double koef1;        
        private double koef2;
        private double koef;
        private double srvr;
        private double srday;
        private double srvrav;
        private double srdayh;
        private DateTime startDate;
        private DateTime endDate;
        private List<Avto> transport;
        #endregion
        /// <summary>
        /// Конструкьоп через XML.
        /// </summary>
        /// <param name="xml">Текст XML.</param>
        public Filial(string xml)
        {
            // LoadXML must run first, because Init reads the transport list it fills.
            LoadXML(xml);
            Init();
        }
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public Filial()
        {
            this.transport = new List<Avto>();

            // days stays zero here, so when this object is the left operand of operator+, the
            // right operand's day count is taken.
            this.countav = 0;
            this.inactive = 0;
            this.days = 0;
            this.countDays = 0;
            this.countwoavt = 0;
            this.activewoavt = 0;
            this.allIn = 0;
            this.time = 0;
            this.timeInLine = 0;
        }

        #region Методы

        /// <summary>
        /// Метод инициализации переменных класса.
        /// </summary>
        private void Init()
        {
            // Example: three vehicles with 5, 0 and 2 days, where the 2-day one is a shop, give
            // countav 3, active 2, countDays 7, inactive 1, countwoavt 2 and activewoavt 1.
            countav = transport.Count;
            countDays = 0;
            int active = 0;
            countwoavt = 0;
            activewoavt = 0;
            time = 0;
            timeInLine = 0;
            foreach (Avto avt in transport)
            {
                if (avt.countDays != 0)
                {
                    active++;
                    countDays += avt.countDays;
                    // Shop vehicles still count as active and add days, but are left out of the
                    // time totals.
                    if (!avt.avtoMagazin)
                    {
                        activewoavt++;
                        time += avt.time;
                        timeInLine += avt.timeInLine;
                    }
                }
                // Non-shop vehicles are counted whether active or not.
                if (!avt.avtoMagazin)
                    countwoavt++;

            }
            inactive = countav - active;
        }
        /// <summary>
        /// Метод расчета таблицы №1.
        /// </summary>
        private void Raschot()
        {
            // Example: countav 4 and inactive 1 give percent 25; with days 10, allIn is 40.
            if (countav > 0)
                percent = 1.0 * inactive / countav * 100;
            else
                percent = 0;
            // This overwrites any allIn value summed by operator+.
            allIn = countav * days;
            // Example: countDays 27 over allIn 40 gives koef1 0.675, shown as 0.68.
            if (allIn > 0)
                koef1 = countDays * 1.0 / allIn;
            else
                koef1 = 0;
            koef2 = 0;
            // koef2 divides by active vehicle-days only, so the same figures give 27 / (3 * 10) =
            // 0.9.
            if (countav - inactive != 0)
                koef2 = countDays * 1.0 / ((countav - inactive) * days);
        }
        /// <summary>
        /// Метод расчета таблицы №2.
        /// </summary>
        private void Raschot1()
        {

            if (countwoavt != 0 && activewoavt != 0)
            {
                // Example: time 100, timeInLine 60, activewoavt 2 and days 10 give koef 0.6, srvr
                // 50, srday 5, srvrav 30 and srdayh 3.
                koef = timeInLine / time;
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
        /// <summary>
        /// Метод загрузки информации из XML.
        /// </summary>
        /// <param name="xml">Текст XML.</param>
        private void LoadXML(string xml)
        {

            System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
            // This call is outside the try, so malformed XML propagates as XmlException, while a
            // wrong structure inside the try surfaces as a bare Exception.
            xDoc.LoadXml(xml);
            System.Xml.XmlElement xRoot = xDoc.DocumentElement;
            try
            {

                XmlNode header = xRoot.ChildNodes[0];
                // Expected layout: the root's first child is the header, and its second child
                // holds the trips table first and the types table second.
                XmlNode trips = xRoot.ChildNodes[1].ChildNodes[0];
                // The XmlNodeList indexer returns null for a missing index, which is what the null
                // check on types relies on.
                XmlNode types = xRoot.ChildNodes[1].ChildNodes[1];
                nameFil = header.ChildNodes.Item(0).Attributes.GetNamedItem("txt").Value;
                startDate = Convert.ToDateTime(header.ChildNodes.Item(1).Attributes.GetNamedItem("txt").Value);
                endDate = Convert.ToDateTime(header.ChildNodes.Item(2).Attributes.GetNamedItem("txt").Value);
                // The range is inclusive, so a start on the 1st and an end on the 10th gives 10
                // days.
                days = endDate.Subtract(startDate).Days + 1;
                transport = new List<Avto>();
                List<string> shops = new List<string>();
                if (types != null)
                {
                    foreach (XmlNode row in types)
                    {
                        if (row.Name == "row")
                        {
                            // A types row whose column 1 equals the shop literal marks the name in
                            // column 0 as a shop.
                            if (row.ChildNodes.Item(1).Attributes.GetNamedItem("txt").Value == "АВТОМАГАЗИН")
                                shops.Add(row.ChildNodes.Item(0).Attributes.GetNamedItem("txt").Value);
                        }
                    }
                }
                if (trips != null)
                    foreach (XmlNode row in trips)
                    {
                        if (row.Name == "row")
                        {
                            Avto avt = new Avto();
                            avt.name = row.ChildNodes.Item(1).Attributes.GetNamedItem("txt").Value;
                            foreach (string shop in shops)
                            {
                                // Any matching shop name marks the vehicle as a shop, and a
                                // repeated name in shops has no further effect.
                                if (shop == avt.name)
                                    avt.avtoMagazin = true;
                            }
                            // When column 2 parses as zero, time, timeInLine and countDays are not
                            // assigned here, but the vehicle is still added.
                            if (Double.Parse(row.ChildNodes.Item(2).Attributes.GetNamedItem("txt").Value,
                                CultureInfo.InvariantCulture) != 0)
                            {
                                avt.time = Double.Parse(row.ChildNodes.Item(2).Attributes.GetNamedItem("txt").Value,
                                    CultureInfo.InvariantCulture);
                                avt.timeInLine = Double.Parse(row.ChildNodes.Item(3).Attributes.GetNamedItem("txt").Value,
                                    CultureInfo.InvariantCulture);
                                // The vehicle's day count is the number of child nodes under
                                // column 4.
                                avt.countDays = row.ChildNodes[4].ChildNodes.Count;
                            }
                            transport.Add(avt);
                        }
                    }
            }
            catch { throw new System.Exception(); }
        }

        #endregion
        #region Свойства

        /// <summary>
        /// Свойство, отвечает за чтение данных таблицы №1.
        /// </summary>
        public object[] Data
        {
            get {
                // The ratios are recomputed on each read, so they reflect the current field
                // values.
                Raschot();
                // Order: name, vehicles, inactive, inactive percent, active days, available
                // vehicle-days, koef1, koef2.
                object[] mas = { nameFil,countav,inactive,Math.Round(percent,0),countDays,allIn,
                                   Math.Round(koef1,2) ,Math.Round(koef2,2) };
                return mas;
            }
        }
        /// <summary>
        /// Свойство отвечает за чтение данных таблицы №2.
        /// </summary>
        public object[] Data1
        {
            get
            {
                Raschot1();
                // Order: name, non-shop vehicles, active non-shop vehicles, time, time in line,
                // koef, then the two per-vehicle averages, each followed by its per-day value.
                object[] mas = { nameFil, countwoavt, activewoavt, Math.Round(time,0), Math.Round(timeInLine,0), Math.Round(koef,2),
                                   Math.Round(srvr,2), Math.Round(srday,2), Math.Round(srvrav,2), Math.Round(srdayh,2) };
                return mas;
            }
        }
        /// <summary>
        /// Свойство для записи имени филиала/офиса/маршрута.
        /// </summary>
        public string Name
        {
            set { nameFil = value; }
        }
        /// <summary>
        /// Свойство для чтения числа дней за которые формируется отчет.
        /// </summary>
        public int Day
        {
            get { return days; }
        }
        /// <summary>
        ///  Перегрузка операции суммы(+), для получения объкта типа Filial который является суммой этих двух объектов.
        /// </summary>
        /// <param name="f1">Первый объект типа Filial.</param>
        /// <param name="f2">Второй объек типа Filial.</param>
        /// <returns>Сумма двух объектов.</returns>
        public static Filial operator+(Filial f1,Filial f2)
        {
            // Only counts and time totals are added; the name and the vehicle list are not carried
            // over.
            Filial f = new Filial()
            {
                countwoavt = f1.countwoavt + f2.countwoavt,
                activewoavt = f1.activewoavt + f2.activewoavt,
                time = f1.time + f2.time,
                timeInLine = f1.timeInLine + f2.timeInLine,
                inactive = f1.inactive + f2.inactive,
                countav = f1.countav+f2.countav,
                allIn = f1.allIn + f2.allIn,
                countDays = f1.countDays + f2.countDays,
            };
            // f1's day count wins when it is non-zero, so a sum keeps the first non-zero period
            // length and ignores later ones.
            if (f1.days == 0)
                f.days = f2.days;
            else
                f.days = f1.days;
            return f;
        }
        #endregion
	}
}
