/*
 * Logs in to the Wialon remote API by posting a token as form data and stores the returned session
 * id, host, user id and account id in instance state. The constructor prepares the shared web
 * client and serializer, and IsConnected turns true only after a successful Connect.
 */
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace LogisticsPoints
{
    internal partial class WialonClass
    {
        /// <summary>
        /// Being static readonly, the base host is read from WIALON_HOST once per process, falling
        /// back to the public host when unset.
        /// </summary>
        private static readonly string url = (System.Environment.GetEnvironmentVariable("WIALON_HOST") ?? "https://hst-api.wialon.com") + "/wialon/ajax.html";
        public bool IsConnected { get; private set; }
        public string Host { get; private set; }
        private string eid;
        WebClient client;
        JavaScriptSerializer js;
        private int userId;
        private int resource;
        public int Rid { get { return resource; } }

        private WebProxy proxy;
        public WialonClass()
        {
            js = new JavaScriptSerializer();
            client = new WebClient();
            // This setting is process-wide, so it also affects every other connection the process
            // opens.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            IsConnected = false;
        }

        public void Connect(string token, string username)
        {
            try
            {
                // Clearing first keeps parameters from earlier requests out of this login, since
                // the same collection is sent as the form body.
                client.QueryString.Clear();
                client.QueryString.Add("svc", "token/login");
                var values = new
                {
                    token = token,
                    operateAs = username,
                    fl = 2
                };
                client.QueryString.Add("params", js.Serialize(values));
                var result = client.UploadValues(url, client.QueryString);
                client.QueryString.Clear();
                dynamic data = js.Deserialize<object>(Encoding.UTF8.GetString(result));
                // A reply without eid counts as failure: its reason and error fields go into
                // ConnectionException and IsConnected stays false.
                if (data.ContainsKey("eid"))
                {
                    Host = data["host"];
                    eid = data["eid"];
                    userId = data["user"]["id"];
                    // The user's bact value is what Rid later exposes.
                    resource = data["user"]["bact"];
                    IsConnected = true;
                }
                else
                {
                    throw new ConnectionException(data["reason"], data["error"]);
                }
            }
            catch (WebException e)
            {
                throw e;
            }
        }

    }
}
