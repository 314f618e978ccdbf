/*
 * Calls a remote JSON service over HTTP POST and turns its replies into plain .NET results: the
 * report templates of a resource, and one unit's report as a DataTable. Each call sends the
 * session id, the service name and JSON parameters as form fields, then decodes the UTF-8 reply.
 * The shared client, session id, url, serializer and resource come from the rest of the class. The
 * client's query string is cleared before and after every call, so one call's fields never leak
 * into the next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Script;
using System.Web.Script.Serialization;
namespace LogisticsPoints
{
    partial class WialonClass
    {
        public Units[] GetTemplates()
        {
            List<Units> list = new List<Units>();
            client.QueryString.Clear();
            client.QueryString.Add("sid", eid);
            client.QueryString.Add("svc", "core/search_item");
            // The resource id and flag value are passed to the search as they stand.
            SearchItemParams<int, int> itemParams = new SearchItemParams<int, int>(resource, 8192);
            client.QueryString.Add("params", js.Serialize(itemParams));
            byte[] byteRes = client.UploadValues(url, client.QueryString);
            client.QueryString.Clear();
            string result = Encoding.UTF8.GetString(byteRes);
            var json = new JavaScriptSerializer().Deserialize<dynamic>(result);
            // The entries under "rep" are keyed by id; only the values are read, and each gives an
            // id and a name.
            foreach (var template in json["item"]["rep"].Values)
                list.Add(new Units(template["id"], template["n"]));
            return list.ToArray();    
        }

        /// <summary>
        /// One row a day of the unit's time on line and time in motion over the interval, read
        /// from the report's only table; the columns are that table's header.
        /// </summary>
        public DataTable GetUnitReport(int unitId, DateTime startTime, DateTime endTime)
        {
            // Seconds since the Unix epoch, counted as OtchotWialon's WialonClass counts them.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The report is described inline, so template id 0 is sent instead of a stored
            // template.
            var exec = new
            {
                reportResourceId = resource,
                reportTemplateId = 0,
                reportObjectId = unitId,
                reportObjectSecId = 0,
                interval = new
                {
                    from = (uint)(startTime - epoch).TotalSeconds,
                    to = (uint)(endTime - epoch).TotalSeconds,
                    flags = 0
                },
                report = js.Deserialize<object>("{\"n\":\"Unit\",\"ct\":\"avl_unit\",\"p\":\"{\\\"descr\\\":\\\"\\\",\\\"bind\\\":{\\\"avl_unit\\\":[]}}\",\"tbl\":[{\"n\":\"unit_trips\",\"l\":\"Время пребывания в наряде\",\"c\":\"[\\\"duration_ival\\\",\\\"duration\\\"]\",\"cl\":\"[\\\"Общее время\\\",\\\"Длительность\\\"]\",\"cp\":\"[{},{}]\",\"s\":\"\",\"sl\":\"\",\"filter_order\":[],\"p\":\"{\\\"grouping\\\":\\\"{\\\\\\\"type\\\\\\\":\\\\\\\"day\\\\\\\"}\\\",\\\"duration_format\\\":\\\"2\\\"}\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":0}]}")
            };
            // The previous result of the session is cleaned first, so the rows read below are
            // this report's.
            Request("report/cleanup_result", new { });
            // Only the first table of the result is read.
            dynamic table = Request("report/exec_report", exec)["reportResult"]["tables"][0];
            DataTable report = new DataTable();
            foreach (string column in table["header"])
                report.Columns.Add(column);
            // indexTo is inclusive, so a table of 5 rows asks for rows 0 to 4.
            var rows = new { tableIndex = 0, indexFrom = 0, indexTo = table["rows"] - 1 };
            foreach (var row in Request("report/get_result_rows", rows))
                report.Rows.Add(new ArrayList(row["c"]).ToArray());
            return report;
        }

        /// <summary>
        /// Posts parameters to the service named by svc and returns the deserialized reply, which
        /// callers index as nested dictionaries and arrays.
        /// </summary>
        private dynamic Request(string svc, object parameters)
        {
            client.QueryString.Clear();
            client.QueryString.Add("sid", eid);
            client.QueryString.Add("svc", svc);
            client.QueryString.Add("params", js.Serialize(parameters));
            byte[] byteRes = client.UploadValues(url, client.QueryString);
            client.QueryString.Clear();
            return js.Deserialize<object>(Encoding.UTF8.GetString(byteRes));
        }
    }
}
