/*
 * Manages a session with a remote HTTP API by posting form values with a svc name and a JSON
 * params string. Connect logs in with a token, stores the returned host, session id, user id and
 * bact value, and sets IsConnected. Disconnect posts a logout with that session id and clears the
 * flag, so it does nothing until Connect has succeeded. The two static DeleteToken overloads each
 * use their own WebClient and report success as a bool instead of throwing. The instance methods
 * share the client field and clear its QueryString before and after each call.
 */
using System.Text;
using System.Net;
using System.Web.Script.Serialization;



namespace WialonVes
{
    partial class WialonClass
    {
        public void Connect(string token, string username, string proxy)
        {
            try
            {
                // The WebProxy is kept in the proxy field and also set on the shared client, so
                // later calls such as Disconnect go through it too.
                this.proxy = new WebProxy(proxy);
                client.Proxy = this.proxy;

                // Clearing first drops values left from an earlier request on the shared client,
                // so the form holds only svc and params.
                client.QueryString.Clear();
                client.QueryString.Add("svc", "token/login");
                // Serialized to JSON such as {"token":…,"fn":…,"flags":2} and sent as the params
                // value.
                var loginParams = new
                {
                    token = token,
                    fn = username,
                    flags = 2
                };
                client.QueryString.Add("params", js.Serialize(loginParams));
                byte[] responseBytes = client.UploadValues(url, client.QueryString);
                client.QueryString.Clear();

                dynamic data = js.Deserialize<object>(Encoding.UTF8.GetString(responseBytes));

                // A reply with an eid key counts as a successful login; any other reply becomes a
                // ConnectionException built from its reason and error entries.
                if (data.ContainsKey("eid"))
                {
                    Host = data["host"];
                    // eid is later sent as sid by Disconnect.
                    eid = data["eid"];
                    userId = data["user"]["id"];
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

        /// <summary>
        /// Returns true only when the reply's error entry equals 0; any exception, from the network
        /// or from a reply without that entry, yields false, and the client is disposed in every
        /// case.
        /// </summary>
        public static bool DeleteToken(string to)
        {
            WebClient client = new WebClient();
            // This setting is process-wide, so it also applies to later connections made elsewhere
            // in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

            client.QueryString.Add("svc", "token/update");
            var updateParams = new
            {
                action = "delete",
                data = to
            };
            JavaScriptSerializer js = new JavaScriptSerializer();
            client.QueryString.Add("params", js.Serialize(updateParams));
            try
            {
                byte[] responseBytes = client.UploadValues(url, client.QueryString);
                dynamic data = js.Deserialize<object>(Encoding.UTF8.GetString(responseBytes));
                if (data["error"] == 0) return true;
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                client.Dispose();
            }
        }

        /// <summary>
        /// Same as the one-argument overload, but the request goes through the given proxy.
        /// </summary>
        public static bool DeleteToken(string to, string proxy)
        {
            WebClient client = new WebClient();
            WebProxy prox = new WebProxy(proxy);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            client.Proxy = prox;
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";

            client.QueryString.Add("svc", "token/update");
            var updateParams = new
            {
                action = "delete",
                data = to
            };
            JavaScriptSerializer js = new JavaScriptSerializer();
            client.QueryString.Add("params", js.Serialize(updateParams));
            try
            {
                byte[] responseBytes = client.UploadValues(url, client.QueryString);
                dynamic data = js.Deserialize<object>(Encoding.UTF8.GetString(responseBytes));
                if (data["error"] == 0) return true;
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                client.Dispose();
            }
        }

        public void Disconnect()
        {
            // The logout reply is not examined: IsConnected becomes false once the post returns,
            // and stays true if the post throws.
            if (IsConnected)
            {
                client.QueryString.Clear();
                client.QueryString.Add("svc", "core/logout");
                client.QueryString.Add("sid", eid);
                client.QueryString.Add("params", "{}");
                client.UploadValues(url, client.QueryString);
                client.QueryString.Clear();

                IsConnected = false;
            }
        }
    }
}
