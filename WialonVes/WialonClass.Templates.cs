/*
 * Requests one item by the resource id through the core/search_item service and turns each entry
 * under its rep section into Units holding an id and a name. SearchItemParams is serialized as the
 * params value, posted as form values with the session id, and the UTF-8 reply is parsed as
 * dynamic JSON.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;



// ************************************ Classes for serialization *********************************************************************
public class SearchItemParams<T, T2>
{
    /// <summary>
    /// The property names id and flags become the JSON keys sent as params, so renaming them
    /// changes the request.
    /// </summary>
    public T id { get; set; }
    public T2 flags { get; set; }
    public SearchItemParams(T id, T2 flags)
    {
        this.id = id;
        this.flags = flags;
    }

}

public class Units
{
    public int Id { get; private set; }
    public string Name { get; private set; }
    public Units(int id, string name)
    {
        Id = id;
        Name = name;
    }
}

public class ConnectionException : System.Exception
{
    public ConnectionException(string reason, int error) : base(reason)
    {
        // HResult carries the numeric error code alongside the message.
        HResult = error;
    }
}

namespace WialonVes
{
    partial class WialonClass
    {
        // ********  получение шаблонов  ***********************************
        public Units[] GetTemplates()
        {

            List<Units> templates = new List<Units>();
            // Clearing first drops parameters left on the shared client by earlier calls.
            client.QueryString.Clear();
            client.QueryString.Add("sid", eid);
            client.QueryString.Add("svc", "core/search_item");
            var params_ = new SearchItemParams<int, int>(resource, 0x2000);
            client.QueryString.Add("params", js.Serialize(params_));
            var res = client.UploadValues(url, client.QueryString);
            client.QueryString.Clear();
            // Deserializing to dynamic yields nested dictionaries, so keys are read by string
            // index.
            var reply = new JavaScriptSerializer().Deserialize<dynamic>(Encoding.UTF8.GetString(res));

            // A reply lacking item, rep, id or n makes this indexing throw.
            foreach (var template in reply["item"]["rep"].Values)
                templates.Add(new Units(template["id"], template["n"]));

            return templates.ToArray();
        }


    }
}
