/*
 * Serves a JSON description of a user's recently connected servers to a caller that sends a token
 * and an API key as request parameters. Page_Load finds the permission row by token and then the
 * access row it points to. It checks the key and then the active flag, and writes a one-field
 * error object at the first check that fails. Only when every check passes does it load the
 * permission's user and call RenderConnectedServers, which builds the array entries as
 * comma-terminated JSON text from the shared object list.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using iSpyCentralDA;

namespace iSpyCentral.Webservices
{
    public partial class API : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // An expiry time in the past, together with no-cache, stops clients and proxies from
            // reusing an earlier response.
            Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.ContentType = "application/json";
            Response.ContentEncoding = System.Text.Encoding.UTF8;
            var token = Request["token"];
            var key = Request["apiKey"];
            var apiPerm = DAL.ApiPermissions.FirstOrDefault(p => p.Token == token);
            var ret = "";
            if (apiPerm == null)
            {
                ret = "{\"error\":\"Token not found\"}";
            }
            else
            {
                Guid guid;
                // A missing or malformed key is not rejected here; the comparison with the stored
                // AccessKey below decides the outcome.
                Guid.TryParse(key, out guid);
                // Single throws if no access row matches the permission's APIAccessID, instead of
                // producing an error object.
                var apiAccess = DAL.ApiAccesses.Single(p => p.Id == apiPerm.APIAccessID);
                if (apiAccess.AccessKey != guid)
                {
                    ret = "{\"error\":\"API key is invalid\"}";
                }
                else if (!apiAccess.Active)
                {
                    ret = "{\"error\":\"API access is disabled\"}";
                }
                else
                {
                    using (var db = new dbEntities(Shared.ConnStr))
                    {
                        var devUser = db.Users.Single(p=>p.UserID==apiPerm.UserID);

                        // Each rendered entry ends with a comma, so trimming commas leaves a valid
                        // array body; with no servers it is empty, giving "connectedServers":[].
                        var servers = RenderConnectedServers(devUser).Trim(',');

                        ret = string.Format("{{\"configuration\": {{\"connectedServers\":[{0}]}}}}", servers);
                    }
                }
            }

            HttpContext.Current.Response.Write(ret);
        }

        private string RenderConnectedServers(User user)
        {
            var servers = "";
            // Only entries connected within ten minutes of Shared.CurrentDate are listed, newest
            // first.
            var dtRef = Shared.CurrentDate.AddMinutes(-10);
            foreach (var oa in Shared.ObjectLists.Where(p=>p.UserID==user.UserID && p.IsConnected && p.LastConnected > dtRef).OrderByDescending(p=>p.LastConnected).ToList())
            {
                var oas = (oa.OverrideURL ?? "").Trim();
                if (oas != "" && !oas.EndsWith("/"))
                {
                    oas += "/";
                }
                // ssl reflects whether this request came over HTTPS, not a setting of the server
                // entry, while useLANIP and platform are fixed values.
                servers +=
                    string.Format(
                        "{{\"name\":\"{0}\",\"wanPort\":{1},\"lanPort\":{2},\"overrideURL\":\"{3}\",\"version\":\"0\",\"ssl\":{4},\"connected\":{5},\"loopback\":{6},\"auth\":\"{7}\",\"serverIP\":\"{8}\",\"localIP\":\"{9}\",\"useLANIP\":{10},\"clientIP\":\"{11}\",\"platform\":\"{12}\"}},",
                        Extensions.JSSafe(oa.ComputerName),
                        oa.Port,
                        oa.Internal_Port,
                        Extensions.JSSafe(oas),
                        Request.IsSecureConnection.ToString().ToLowerInvariant(),
                        oa.IsConnected.ToString().ToLowerInvariant(),
                        oa.Loopback.ToString().ToLowerInvariant(),
                        oa.AuthenticationCode,
                        Extensions.JSSafe(oa.IPAddress),
                        Extensions.JSSafe(oa.Internal_IPAddress),
                        "true",
                        HttpContext.Current.RemoteIP(),
                        "iSpy"
                        );
            }
            return servers;
        }
    }
}
