using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Script;
using System.Web.Script.Serialization;
namespace LogisticsPoints
{
    partial class WialonClass
    {
        public Units[] GetTemlpates()
        {
            List<Units> list = new List<Units>();
            client.QueryString.Add("sid", eid);
            client.QueryString.Add("svc", "core/search_item");
            z<int, int> z1 = new z<int, int>(resource, 8192);
            client.QueryString.Add("params", js.Serialize(z1));
            byte[] byteRes = client.UploadValues(url, client.QueryString);
            // The shared client keeps its query string between calls, so clearing here stops these
            // parameters leaking into the next request.
            client.QueryString.Clear();
            string result = Encoding.UTF8.GetString(byteRes);
            var json = new JavaScriptSerializer().Deserialize<dynamic>(result);
            // Indexing a missing "item" or "rep" key throws, so a response without templates fails
            // here instead of returning an empty array.
            foreach (var un in json["item"]["rep"].Values)
                list.Add(new Units(un["id"], un["n"]));
            return list.ToArray();    
        }
    }
}
