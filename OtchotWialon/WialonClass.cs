/*
 * Wraps the Wialon HTTP ajax endpoint to log in with a token, list report templates and unit
 * groups, run reports for a group over a time range and return the exported result as raw bytes.
 * Each call posts the form fields svc and params, plus sid once logged in, where params is JSON
 * built by JavaScriptSerializer, and each reply is parsed into dynamic dictionaries. Connect must
 * succeed first, because it stores the session id and resource id that later requests send. Report
 * methods keep a fixed order: Cleanup, then exec_report, then optionally Status polling, then
 * Report to export. Disconnect ends the session.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Threading;

namespace OtchotWialon
{
	/// <summary>
	/// An instance holds one session, and its methods share one WebClient and its QueryString, so
	/// calls on one instance must not overlap.
	/// </summary>
	class WialonClass
	{
		/// <summary>
		/// WIALON_HOST overrides the default base address. It should have no trailing slash,
		/// because paths such as "/wialon/ajax.html" and "/avl_evts" are appended to it directly.
		/// </summary>
		private static readonly string host = Environment.GetEnvironmentVariable("WIALON_HOST") ?? "https://hst-api.wialon.com";
		private static readonly string url = host + "/wialon/ajax.html";
		/// <summary>
		/// Account resource id taken from the login reply's user.bact. It is sent as the item id in
		/// GetTemplates and as reportResourceId in every report run; it stays 0 until Connect
		/// succeeds.
		/// </summary>
		private int resource;
		/// <summary>
		/// Session id from the login reply. It is sent as "sid" on every call after Connect and
		/// stays null until then.
		/// </summary>
		private string eid;
		/// <summary>
		/// One WebClient is shared by every call, and its QueryString is used as the form body.
		/// Each method empties it, fills it, posts it, then clears it, so every request starts
		/// empty and carries no stale "svc" or "params", even after one that failed.
		/// </summary>
		private WebClient client;
		/// <summary>
		/// Serializes anonymous objects into the "params" JSON and parses every reply into nested
		/// dictionaries read through dynamic.
		/// </summary>
		private JavaScriptSerializer json;
		/// <summary>
		/// Set only by a successful Connect and cleared by Disconnect. No other method checks it
		/// before sending eid.
		/// </summary>
		public bool IsConnected { get; private set; }

		public WialonClass()
		{
			this.client = new WebClient();
			// This assignment is process-wide and replaces any protocols set before, so it affects
			// every connection in the process, not just this client.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
			this.json = new JavaScriptSerializer();
			IsConnected = false;
		}
		/// <summary>
		/// On success the session id and the account's resource id are kept for later calls. On
		/// failure a ConnectionException is thrown with the reply's "reason" and "error", and
		/// IsConnected stays false.
		/// </summary>
		public void Connect(string token, string username)
		{
			// Anonymous type property names become the JSON keys, so renaming a property changes
			// what the server receives.
			var data = new
			{
				token = token,
				url = username,
				fl = 2,
			};
			this.client.QueryString.Clear();
			this.client.QueryString.Add("svc", "token/login");
			this.client.QueryString.Add("params", this.json.Serialize(data));
			byte[] response = this.client.UploadValues(WialonClass.url, this.client.QueryString);
			this.client.QueryString.Clear();
			dynamic head = this.json.Deserialize<Object>(Encoding.UTF8.GetString(response));
			// A reply with "eid" counts as a successful login. Any other reply is treated as an
			// error object, and its "reason" and "error" are read for the exception.
			if (head.ContainsKey("eid"))
			{
				this.eid = head["eid"];
				// The JSON number arrives as an int in the dictionary, so it assigns straight to
				// the int field.
				this.resource = head["user"]["bact"];
				this.IsConnected = true;
			}
			else
				throw new ConnectionException(head["reason"], head["error"]);
		}
		/// <summary>
		/// Static, so it needs no login: it uses its own WebClient, sends no sid, and passes the
		/// token to revoke as the "data" value of a delete action.
		/// </summary>
		public static bool DeleteToken(string to)
		{
			byte[] response;
			using (WebClient client = new WebClient())
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				var data = new
				{
					action = "delete",
					data = to
				};
				client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
				client.QueryString.Add("svc", "token/update");
				client.QueryString.Add("params", new JavaScriptSerializer().Serialize(data));
				response = client.UploadValues(url, client.QueryString);
			}
			dynamic head = new JavaScriptSerializer().Deserialize<Object>(Encoding.UTF8.GetString(response));
			// Returns true only when the reply's "error" equals 0. Any other code gives false
			// rather than throwing.
			if (head["error"] == 0)
				return true;
			return false;
		}
		public void Disconnect()
		{
			// Does nothing when not connected. IsConnected becomes false only after the logout
			// post returns, so if the post throws, it stays true.
			if (this.IsConnected)
			{
				this.client.QueryString.Clear();
				this.client.QueryString.Add("svc", "core/logout");
				this.client.QueryString.Add("sid", this.eid);
				this.client.QueryString.Add("params", "{}");
				this.client.UploadValues(WialonClass.url, this.client.QueryString);
				this.client.QueryString.Clear();
				this.IsConnected = false;
			}
		}
		/// <summary>
		/// Reads the account resource with flags 8192 and turns each entry of its "rep" dictionary
		/// into a Units of its "id" and name "n". Entries come out in the dictionary's iteration
		/// order.
		/// </summary>
		public Units[] GetTemplates()
		{
			var result = new List<Units>();
			var data = new
			{
				id = this.resource,
				flags = 8192
			};
			this.client.QueryString.Clear();
			this.client.QueryString.Add("sid", this.eid);
			this.client.QueryString.Add("svc", "core/search_item");
			this.client.QueryString.Add("params", this.json.Serialize(data));
			byte[] response = this.client.UploadValues(WialonClass.url, this.client.QueryString);
			this.client.QueryString.Clear();
			dynamic head = this.json.Deserialize<Object>(Encoding.UTF8.GetString(response));
			foreach (var i in head["item"]["rep"].Values)
				result.Add(new Units(i["id"], i["n"]));
			return result.ToArray();
		}
		/// <summary>
		/// Searches all unit groups, using the mask "*" on sys_name and sorting by it, and maps
		/// each found item's "id" and "nm" to a Units.
		/// </summary>
		public Units[] GetGroups()
		{
			var result = new List<Units>();
			var data = new
			{
				spec = new
				{
					itemsType = "avl_unit_group",
					propName = "sys_name",
					propValueMask = "*",
					sortType = "sys_name",
				},
				force = 1,
				flags = 1,
				from = 0,
				to = 0,
			};
			this.client.QueryString.Clear();
			this.client.QueryString.Add("sid", this.eid);
			this.client.QueryString.Add("svc", "core/search_items");
			this.client.QueryString.Add("params", this.json.Serialize(data));
			byte[] response = this.client.UploadValues(WialonClass.url, this.client.QueryString);
			this.client.QueryString.Clear();
			dynamic head = this.json.Deserialize<Object>(Encoding.UTF8.GetString(response));
			foreach (var i in head["items"])
				result.Add(new Units(i["id"], i["nm"]));
			return result.ToArray();
		}
		public byte[] GetReportLocal(int idGroup, DateTime startTime, DateTime endTime)
		{
			// Converts both bounds to Unix seconds and drops any fraction; for example, 1970-01-02
			// 00:00:00.9 gives 86400. DateTime subtraction ignores Kind, so a local time is
			// counted as if it were UTC.
			uint start = (uint)(startTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, end = (uint)(endTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			// The template is sent inline as a parsed JSON object in "report", and
			// reportTemplateId is 0, so no stored template is used.
			var data = new
			{
				reportResourceId = this.resource,
				reportTemplateId = 0,
				reportObjectId = idGroup,
				reportObjectSecId = 0,
				interval = new
				{
					from = start,
					to = end,
					flags = 0
				},
				report = this.json.Deserialize<Object>("{\"n\":\"Nariad\",\"ct\":\"avl_unit_group\",\"p\":\"{\\\"descr\\\":\\\"\\\",\\\"bind\\\":{\\\"avl_unit_group\\\":[]}}\",\"tbl\":[{\"n\":\"unit_group_stats\",\"l\":\"Статистика\",\"c\":\"\",\"cl\":\"\",\"cp\":\"\",\"s\":\"[\\\"address_format\\\",\\\"time_format\\\",\\\"us_units\\\"]\",\"sl\":\"[\\\"Address\\\",\\\"Time Format\\\",\\\"Measure\\\"]\",\"filter_order\":[],\"p\":\"{\\\"address_format\\\":\\\"0_10_5\\\",\\\"time_format\\\":\\\"%Y-%m-%E_%H:%M:%S\\\",\\\"us_units\\\":0}\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":0},{\"n\":\"unit_group_stats\",\"l\":\"Статистика\",\"c\":\"\",\"cl\":\"\",\"cp\":\"\",\"s\":\"[\\\"unit_group_name\\\",\\\"time_begin\\\",\\\"time_end\\\"]\",\"sl\":\"[\\\"Группа\\\",\\\"Начало интервала\\\",\\\"Окончание интервала\\\"]\",\"filter_order\":[],\"p\":\"\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":0},{\"n\":\"unit_group_trips\",\"l\":\"Время пребывания в наряде\",\"c\":\"[\\\"duration_ival\\\",\\\"duration\\\"]\",\"cl\":\"[\\\"Общее время\\\",\\\"Длительность\\\"]\",\"cp\":\"[{},{}]\",\"s\":\"\",\"sl\":\"\",\"filter_order\":[\"duration\",\"mileage\",\"base_eh_sensor\",\"engine_hours\",\"speed\",\"stops\",\"sensors\",\"sensor_name\",\"driver\",\"trailer\",\"geozones_ex\"],\"p\":\"{\\\"grouping\\\":\\\"{\\\\\\\"type\\\\\\\":\\\\\\\"unit\\\\\\\",\\\\\\\"nested\\\\\\\":{\\\\\\\"type\\\\\\\":\\\\\\\"day\\\\\\\",\\\\\\\"sortColumn\\\\\\\":0}}\\\",\\\"duration_format\\\":\\\"2\\\"}\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":4097},{\"n\":\"unit_group_profile_fields\",\"l\":\"Характеристики объекта\",\"c\":\"[\\\"user_column\\\"]\",\"cl\":\"[\\\"Тип ТС\\\"]\",\"cp\":\"[{\\\"p\\\":\\\"profile_field(vehicle_type)\\\",\\\"vt\\\":\\\"0\\\"}]\",\"s\":\"\",\"sl\":\"\",\"filter_order\":[],\"p\":\"\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":0}]}")
			};
            // Clears the session's previous report result first, so the export that follows
            // returns this run's result. Cleanup's boolean is not checked.
            this.Cleanup();
			this.client.QueryString.Add("sid", this.eid);
			this.client.QueryString.Add("svc", "report/exec_report");
			this.client.QueryString.Add("params", this.json.Serialize(data));
			// The exec reply is discarded. Success or failure shows only in what Report exports
			// afterwards.
			this.client.UploadValues(WialonClass.url, this.client.QueryString);
			this.client.QueryString.Clear();
			// Exports right after exec_report with no polling, which relies on the server building
			// the result within the exec call.
			return this.Report();
		}

		public byte[] GetReportLocalAsync(int idGroup, DateTime startTime, DateTime endTime)
		{
			uint start = (uint)(startTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, end = (uint)(endTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			// Same request as GetReportLocal plus remoteExec = 1, which makes the server run the
			// report in the background, so Status must poll before the export.
			var data = new
			{
				reportResourceId = this.resource,
				reportTemplateId = 0,
				reportObjectId = idGroup,
				reportObjectSecId = 0,
				interval = new
				{
					from = start,
					to = end,
					flags = 0
				},
				remoteExec = 1,
				report = this.json.Deserialize<Object>("{\"n\":\"Nariad\",\"ct\":\"avl_unit_group\",\"p\":\"{\\\"descr\\\":\\\"\\\",\\\"bind\\\":{\\\"avl_unit_group\\\":[]}}\",\"tbl\":[{\"n\":\"unit_group_stats\",\"l\":\"Статистика\",\"c\":\"\",\"cl\":\"\",\"cp\":\"\",\"s\":\"[\\\"address_format\\\",\\\"time_format\\\",\\\"us_units\\\"]\",\"sl\":\"[\\\"Address\\\",\\\"Time Format\\\",\\\"Measure\\\"]\",\"filter_order\":[],\"p\":\"{\\\"address_format\\\":\\\"0_10_5\\\",\\\"time_format\\\":\\\"%Y-%m-%E_%H:%M:%S\\\",\\\"us_units\\\":0}\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":0},{\"n\":\"unit_group_stats\",\"l\":\"Статистика\",\"c\":\"\",\"cl\":\"\",\"cp\":\"\",\"s\":\"[\\\"unit_group_name\\\",\\\"time_begin\\\",\\\"time_end\\\"]\",\"sl\":\"[\\\"Группа\\\",\\\"Начало интервала\\\",\\\"Окончание интервала\\\"]\",\"filter_order\":[],\"p\":\"\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":0},{\"n\":\"unit_group_trips\",\"l\":\"Время пребывания в наряде\",\"c\":\"[\\\"duration_ival\\\",\\\"duration\\\"]\",\"cl\":\"[\\\"Общее время\\\",\\\"Длительность\\\"]\",\"cp\":\"[{},{}]\",\"s\":\"\",\"sl\":\"\",\"filter_order\":[\"duration\",\"mileage\",\"base_eh_sensor\",\"engine_hours\",\"speed\",\"stops\",\"sensors\",\"sensor_name\",\"driver\",\"trailer\",\"geozones_ex\"],\"p\":\"{\\\"grouping\\\":\\\"{\\\\\\\"type\\\\\\\":\\\\\\\"unit\\\\\\\",\\\\\\\"nested\\\\\\\":{\\\\\\\"type\\\\\\\":\\\\\\\"day\\\\\\\",\\\\\\\"sortColumn\\\\\\\":0}}\\\",\\\"duration_format\\\":\\\"2\\\"}\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":4097},{\"n\":\"unit_group_profile_fields\",\"l\":\"Характеристики объекта\",\"c\":\"[\\\"user_column\\\"]\",\"cl\":\"[\\\"Тип ТС\\\"]\",\"cp\":\"[{\\\"p\\\":\\\"profile_field(vehicle_type)\\\",\\\"vt\\\":\\\"0\\\"}]\",\"s\":\"\",\"sl\":\"\",\"filter_order\":[],\"p\":\"\",\"sch\":{\"f1\":0,\"f2\":0,\"t1\":0,\"t2\":0,\"m\":0,\"y\":0,\"w\":0,\"fl\":0},\"f\":0}]}")
			};
			this.Cleanup();
			this.client.QueryString.Add("sid", this.eid);
			this.client.QueryString.Add("svc", "report/exec_report");
			this.client.QueryString.Add("params", this.json.Serialize(data));
			this.client.UploadValues(WialonClass.url, this.client.QueryString);
			this.client.QueryString.Clear();
			// Status's boolean result is ignored, and Report is called whether the run ended with
			// 4, 8 or 16.
			this.Status();
			return this.Report();
		}
		public byte[] GetReport(string idTemplate, int idGroup, DateTime startTime, DateTime endTime)
		{
			uint start = (uint)(startTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, end = (uint)(endTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			// Uses a stored template chosen by idTemplate, which GetTemplates supplies, instead of
			// an inline report definition.
			var data = new
			{
				reportResourceId = this.resource,
				reportTemplateId = idTemplate,
				reportObjectId = idGroup,
				reportObjectSecId = 0,
				interval = new
				{
					from = start,
					to = end,
					flags = 0
				}
			};
			this.Cleanup();
			this.client.QueryString.Add("sid", this.eid);
			this.client.QueryString.Add("svc", "report/exec_report");
			this.client.QueryString.Add("params", this.json.Serialize(data));
			this.client.UploadValues(WialonClass.url, this.client.QueryString);
			this.client.QueryString.Clear();
			return this.Report();
		}
		public void AvlEvents()
		{
			this.client.QueryString.Clear();
			this.client.QueryString.Add("sid", this.eid);
			// Posts only the session id to the separate avl_evts endpoint, not to ajax.html, and
			// discards the reply.
			this.client.UploadValues(WialonClass.host + "/avl_evts", this.client.QueryString);
			this.client.QueryString.Clear();
		}
		/// <summary>
		/// Polls get_report_status once per second, sleeping before each request, until the status
		/// string is "4", or stops early on "8" or "16". There is no timeout, so any other status
		/// keeps the loop running.
		/// </summary>
		private bool Status()
		{
			dynamic head;
			do
			{
				Thread.Sleep(1000);
				this.client.QueryString.Clear();
				this.client.QueryString.Add("sid", this.eid);
				this.client.QueryString.Add("svc", "report/get_report_status");
				this.client.QueryString.Add("params", "{}");
				head = this.json.Deserialize<Object>(Encoding.UTF8.GetString(this.client.UploadValues(WialonClass.url, this.client.QueryString)));
				this.client.QueryString.Clear();
				// Casts to string, so the reply's "status" must be a JSON string for these
				// comparisons to work.
				if (((string)head["status"]) == "8" || ((string)head["status"]) == "16")
					break;
			} while ((string)(head["status"]) != "4");
			// Only status "4" leads to apply_report_result and a true result; "8" and "16" return
			// false without applying anything.
			if ((string)(head["status"]) == "4")
			{
				this.client.QueryString.Add("sid", this.eid);
				this.client.QueryString.Add("svc", "report/apply_report_result");
				this.client.QueryString.Add("params", "{}");
				this.client.UploadValues(WialonClass.url, this.client.QueryString);
				this.client.QueryString.Clear();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Exports the session's current report result with flags 16, starting at 0, and returns
		/// the raw response bytes undecoded, so an error reply also comes back as bytes.
		/// </summary>
		private byte[] Report()
		{
			var data = new
			{
				flags = 16,
				from = 0
			};
			this.client.QueryString.Clear();
			this.client.QueryString.Add("sid", this.eid);
			this.client.QueryString.Add("svc", "report/export_result");
			this.client.QueryString.Add("params", this.json.Serialize(data));
			byte[] response = this.client.UploadValues(WialonClass.url, this.client.QueryString);
			this.client.QueryString.Clear();
			return response;
		}
		/// <summary>
		/// Returns true only when the reply's "error" is 0. The report methods call it only for its
		/// side effect and never read the result.
		/// </summary>
		private bool Cleanup()
		{
			this.client.QueryString.Clear();
			this.client.QueryString.Add("sid", this.eid);
			this.client.QueryString.Add("svc", "report/cleanup_result");
			this.client.QueryString.Add("params", "{}");
			dynamic head = this.json.Deserialize<Object>(Encoding.UTF8.GetString(this.client.UploadValues(WialonClass.url, this.client.QueryString)));
			this.client.QueryString.Clear();
			if (head["error"] == 0)
				return true;
			return false;
        }
	}
}
