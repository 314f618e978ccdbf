// Stand-in for the tracking service that the three WialonClass copies call. An HttpListener on
// 127.0.0.1 at the port given on the command line serves POST /wialon/ajax.html (form fields svc,
// params, sid) and POST /avl_evts, from the account data file beside it (account.json, or the
// path given as the second argument): a token, the user and its resource, report templates, unit
// groups, and units with their vehicle type and hours on line and in motion per day. Every report
// is computed from that data for the asked object and interval.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace WialonServer
{
    public class Server
    {
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly JavaScriptSerializer js = new JavaScriptSerializer();
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, object> account;
        // Sessions outlive a listener, so a session opened before the server went down still works after.
        private static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private string token;

        private class Session
        {
            public Report Result;
            public Report Pending;
            public int Polls;
            public bool Invalid;
        }

        private class Table
        {
            public string Name, Label;
            public string[] Header;
            public List<object[]> Rows = new List<object[]>();
        }

        private class Report
        {
            public List<Table> Tables = new List<Table>();
            public string Xml;
        }

        public static void Main(string[] args)
        {
            Server server = new Server(int.Parse(args[0]),
                args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.json"));
            Console.WriteLine("Listening on http://127.0.0.1:{0}/", args[0]);
            server.Run();
        }

        public Server(int port, string dataFile)
        {
            account = js.Deserialize<Dictionary<string, object>>(File.ReadAllText(dataFile));
            token = (string)account["token"];
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
        }

        /// <summary>
        /// Answers one request at a time until Stop.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                NameValueCollection form;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                object reply;
                Session session;
                sessions.TryGetValue(form["sid"] ?? "", out session);
                // The events array is always empty here, while the real service lists item changes
                // since the session's last poll.
                if (context.Request.Url.AbsolutePath == "/avl_evts")
                    reply = session == null ? Error(1) : new { tm = (long)(DateTime.UtcNow - epoch).TotalSeconds, events = new object[0] };
                else if (context.Request.Url.AbsolutePath == "/wialon/ajax.html")
                    try
                    {
                        reply = Service(form["svc"], js.Deserialize<Dictionary<string, object>>(form["params"] ?? "{}"),
                            form["sid"], session, context.Request.RemoteEndPoint.Address.ToString());
                    }
                    catch (ArgumentException)
                    {
                        // Params that are not one JSON object are invalid input.
                        reply = Error(4);
                    }
                else
                {
                    context.Response.StatusCode = 404;
                    reply = Error(404);
                }
                byte[] body = Encoding.UTF8.GetBytes(reply as string ?? js.Serialize(reply));
                context.Response.ContentType = reply is string ? "text/xml; charset=utf-8" : "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Stop()
        {
            listener.Close();
        }

        private object Service(string svc, Dictionary<string, object> p, string sid, Session session, string client)
        {
            if (svc == "token/login")
            {
                if (token == null || Text(p, "token") != token)
                    return new { error = 8, reason = "Invalid token" };
                sid = Guid.NewGuid().ToString("N");
                sessions[sid] = new Session();
                Dictionary<string, object> user = Item("user");
                // Only eid, host and three user fields are returned; the real login reply carries
                // many more.
                return new { eid = sid, host = client, user = new { id = user["id"], nm = user["nm"], bact = Item("resource")["id"] } };
            }
            if (svc == "token/update")
            {
                if (Text(p, "action") != "delete" || token == null || Text(p, "data") != token)
                    return new { error = 7, reason = "Unknown token" };
                token = null;
                return new { error = 0 };
            }
            if (session == null)
                return Error(1);
            switch (svc)
            {
                case "core/logout":
                    sessions.Remove(sid);
                    return new { error = 0 };
                case "core/search_item":
                    return SearchItem(p);
                case "core/search_items":
                    return SearchItems((Dictionary<string, object>)p["spec"]);
                case "report/cleanup_result":
                    session.Result = session.Pending = null;
                    session.Invalid = false;
                    return new { error = 0 };
                case "report/exec_report":
                    Report report = Execute(p);
                    if (Text(p, "remoteExec") == "1")
                    {
                        session.Pending = report;
                        session.Polls = 0;
                        session.Invalid = report == null;
                        return new { remoteExec = 1 };
                    }
                    if (report == null)
                        return Error(5);
                    session.Result = report;
                    return Result(report);
                case "report/get_report_status":
                    // A remote report takes two polls to finish; one that could not run is invalid.
                    if (session.Pending == null)
                        return new { status = session.Invalid ? "16" : "0" };
                    // The real service reports done when computing ends; here status 4 always
                    // comes on the second poll.
                    return new { status = ++session.Polls < 2 ? "2" : "4" };
                case "report/apply_report_result":
                    if (session.Pending == null || session.Polls < 2)
                        return Error(5);
                    session.Result = session.Pending;
                    session.Pending = null;
                    return Result(session.Result);
                case "report/export_result":
                    if (session.Result == null || session.Result.Xml == null)
                        return Error(5);
                    // The asked export format is ignored and GroupReport's XML text is returned;
                    // the real service exports a file in the asked format.
                    return session.Result.Xml;
                case "report/get_result_rows":
                    if (session.Result == null)
                        return Error(5);
                    List<object[]> rows = session.Result.Tables[Number(p, "tableIndex")].Rows;
                    int from = Number(p, "indexFrom"), to = Math.Min(Number(p, "indexTo"), rows.Count - 1);
                    return Enumerable.Range(from, Math.Max(0, to - from + 1)).Select(i => new { n = i, c = rows[i] });
            }
            return Error(4);
        }

        private object SearchItem(Dictionary<string, object> p)
        {
            Dictionary<string, object> resource = Item("resource");
            if (Number(p, "id") != (int)resource["id"])
                return Error(7);
            // Only id, name and, with flag 0x2000, templates are returned, while the real service
            // adds the properties each flag asks for.
            Dictionary<string, object> item = new Dictionary<string, object> { { "id", resource["id"] }, { "nm", resource["nm"] } };
            // 0x2000 asks for the resource's report templates, keyed by their ids.
            if ((Number(p, "flags") & 0x2000) != 0)
                item["rep"] = List("templates").ToDictionary(t => t["id"].ToString(), t => (object)t);
            return new { item };
        }

        private object SearchItems(Dictionary<string, object> spec)
        {
            string type = Text(spec, "itemsType");
            Regex mask = new Regex("^" + Regex.Escape(Text(spec, "propValueMask") ?? "*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$",
                RegexOptions.IgnoreCase);
            var items = List(type == "avl_unit_group" ? "groups" : type == "avl_unit" ? "units" : "none")
                .Where(i => mask.IsMatch((string)i["nm"]))
                .OrderBy(i => (string)i["nm"], StringComparer.Ordinal)
                .Select(i => new { id = i["id"], nm = i["nm"] }).ToArray();
            return new { totalItemsCount = items.Length, items };
        }

        /// <summary>
        /// Runs the embedded template, or the resource's template of the given id, over the asked
        /// unit group or unit. Null when the template or the object is unknown, or they don't fit.
        /// </summary>
        private Report Execute(Dictionary<string, object> p)
        {
            if (Number(p, "reportResourceId") != (int)Item("resource")["id"])
                return null;
            Dictionary<string, object> template = p.ContainsKey("report") ? (Dictionary<string, object>)p["report"]
                : List("templates").FirstOrDefault(t => (int)t["id"] == Number(p, "reportTemplateId"));
            Dictionary<string, object> interval = (Dictionary<string, object>)p["interval"];
            DateTime from = epoch.AddSeconds(Convert.ToInt64(interval["from"])), to = epoch.AddSeconds(Convert.ToInt64(interval["to"]));
            int id = Number(p, "reportObjectId");
            Dictionary<string, object> group = List("groups").FirstOrDefault(g => (int)g["id"] == id);
            Dictionary<string, object> unit = List("units").FirstOrDefault(u => (int)u["id"] == id);
            if (template != null && (string)template["ct"] == "avl_unit_group" && group != null)
                return GroupReport(group, from, to);
            if (template != null && (string)template["ct"] == "avl_unit" && unit != null)
                return UnitReport(template, unit, from, to);
            return null;
        }

        /// <summary>
        /// The layout that Filial.LoadXML reads: the group's name and the interval, then the trips
        /// table (number, unit, hours on line, hours in motion, and one row per active day), then
        /// each unit's vehicle type.
        /// </summary>
        private Report GroupReport(Dictionary<string, object> group, DateTime from, DateTime to)
        {
            Table trips = new Table { Name = "unit_group_trips", Label = "Время пребывания в наряде", Header = new[] { "№", "Группировка", "Общее время", "Длительность" } };
            Table profile = new Table { Name = "unit_group_profile_fields", Label = "Характеристики объекта", Header = new[] { "Группировка", "Тип ТС" } };
            XElement tripsXml = new XElement("table", new XAttribute("name", trips.Name));
            XElement profileXml = new XElement("table", new XAttribute("name", profile.Name));
            foreach (object unitId in ((IList)group["units"]).Cast<object>())
            {
                Dictionary<string, object> unit = List("units").First(u => u["id"].Equals(unitId));
                // Hours come from the per-day figures in the data file rather than from the units'
                // tracked messages as on the real service.
                List<object[]> days = Days(unit, from, to);
                object[] row = { (trips.Rows.Count + 1).ToString(), unit["nm"], Hours(days.Sum(d => (double)d[1])), Hours(days.Sum(d => (double)d[2])) };
                trips.Rows.Add(row);
                tripsXml.Add(new XElement("row", Cells(row), new XElement("rows",
                    days.Select(d => new XElement("row", Cells(new object[] { d[0], Hours((double)d[1]), Hours((double)d[2]) }))))));
                row = new object[] { unit["nm"], unit["vehicle_type"] };
                profile.Rows.Add(row);
                profileXml.Add(new XElement("row", Cells(row)));
            }
            Report report = new Report();
            report.Tables.Add(trips);
            report.Tables.Add(profile);
            report.Xml = new XDocument(new XElement("report",
                new XElement("stats", Cells(new object[] { group["nm"], from.ToString("yyyy-MM-dd HH:mm:ss"), to.ToString("yyyy-MM-dd HH:mm:ss") })),
                new XElement("tables", tripsXml, profileXml))).ToString();
            return report;
        }

        /// <summary>
        /// One table of the unit's days: the day, then the template's first table's columns
        /// (hours on line, hours in motion).
        /// </summary>
        private Report UnitReport(Dictionary<string, object> template, Dictionary<string, object> unit, DateTime from, DateTime to)
        {
            Dictionary<string, object> tbl = (Dictionary<string, object>)((IList)template["tbl"])[0];
            Table table = new Table
            {
                Name = (string)tbl["n"],
                Label = (string)tbl["l"],
                Header = new[] { "Дата" }.Concat(js.Deserialize<string[]>((string)tbl["cl"])).ToArray()
            };
            foreach (object[] day in Days(unit, from, to))
                table.Rows.Add(new object[] { day[0], Hours((double)day[1]), Hours((double)day[2]) });
            Report report = new Report();
            report.Tables.Add(table);
            return report;
        }

        /// <summary>
        /// The unit's active days that fall in the interval, in order: day, hours on line, hours in
        /// motion.
        /// </summary>
        private static List<object[]> Days(Dictionary<string, object> unit, DateTime from, DateTime to)
        {
            return ((Dictionary<string, object>)unit["days"])
                .Select(d => new { day = DateTime.ParseExact(d.Key, "yyyy-MM-dd", CultureInfo.InvariantCulture), hours = (IList)d.Value })
                .Where(d => d.day >= from.Date && d.day <= to)
                .OrderBy(d => d.day)
                .Select(d => new object[] { d.day.ToString("yyyy-MM-dd"), Convert.ToDouble(d.hours[0]), Convert.ToDouble(d.hours[1]) })
                .ToList();
        }

        private static IEnumerable<XElement> Cells(object[] row)
        {
            return row.Select(c => new XElement("c", new XAttribute("txt", c)));
        }

        private static string Hours(double hours)
        {
            return hours.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static object Result(Report report)
        {
            return new
            {
                reportResult = new
                {
                    tables = report.Tables.Select(t => new { name = t.Name, label = t.Label, header = t.Header, rows = t.Rows.Count })
                }
            };
        }

        private static object Error(int code)
        {
            return new { error = code };
        }

        private Dictionary<string, object> Item(string name)
        {
            return (Dictionary<string, object>)account[name];
        }

        private IEnumerable<Dictionary<string, object>> List(string name)
        {
            return account.ContainsKey(name) ? ((IList)account[name]).Cast<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();
        }

        private static string Text(Dictionary<string, object> p, string key)
        {
            return p.ContainsKey(key) ? Convert.ToString(p[key], CultureInfo.InvariantCulture) : null;
        }

        private static int Number(Dictionary<string, object> p, string key)
        {
            return p.ContainsKey(key) ? Convert.ToInt32(p[key], CultureInfo.InvariantCulture) : 0;
        }
    }
}
