/*
 * Logs in to the Wialon remote API with a token and keeps the returned session id, host, user id
 * and account resource on the instance. The constructor prepares one shared WebClient for
 * form-encoded posts; Connect sends the "token/login" service call and sets IsConnected only when
 * the reply holds an "eid".
 */
using System.IO.Ports;
using System.Windows.Forms;
using System.Net;
using Microsoft.Win32;

namespace WialonVes
{
    partial class WialonClass
    {
        private static readonly string url = (System.Environment.GetEnvironmentVariable("WIALON_HOST") ?? "https://hst-api.wialon.com") + "/wialon/ajax.html";
        private string eid;
        WebClient client;
        System.Web.Script.Serialization.JavaScriptSerializer js;
        private int userId;
        private int resource;
        private WebProxy proxy;

        public WialonClass()
        {
            js = new System.Web.Script.Serialization.JavaScriptSerializer();
            client = new WebClient();

            // This is a process-wide setting and applies to every ServicePointManager connection,
            // not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            this.IsConnected = false;
        }

        public int Rid { get { return resource; } }
        public bool IsConnected { get; private set; }
        public string Host { get; private set; }
        public void Connect(string token, string username)
        {
            try
            {
                // QueryString is shared client state and is sent as the form body by UploadValues,
                // so stale keys must go first.
                client.QueryString.Clear();
                client.QueryString.Add("svc", "token/login");
                var loginParams = new
                {
                    token = token,
                    user = username,
                    pid = 2
                };
                client.QueryString.Add("params", js.Serialize(loginParams));
                var response = client.UploadValues(url, client.QueryString);
                client.QueryString.Clear();
                var result = js.Deserialize<dynamic>(System.Text.Encoding.UTF8.GetString(response));
                // A failed login reply has no "eid"; its "reason" and "error" go into
                // ConnectionException.
                if (result.ContainsKey("eid"))
                {
                    this.Host = result["host"];
                    this.eid = result["eid"];
                    this.userId = result["user"]["id"];
                    this.resource = result["user"]["bact"];
                    this.IsConnected = true;
                }
                else
                {
                    throw new ConnectionException(result["reason"], result["error"]);
                }
            }
            catch (WebException e)
            {
                // Network failures reach the caller as WebException.
                throw e;
            }
        }
    }
}
