/*
 * Gets the caller's duplex callback channel and checks the username and password. It then sends
 * back, through that channel, the account's servers that are marked connected and were seen in the
 * last ten minutes, each mapped to a Client.
 */
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using iSpyCentralDA;

namespace iSpyCentral.Webservices.p2p
{
    /// <summary>
    /// Answers a client through its callback with the account's connected servers.
    /// </summary>
    public class PushService : IPushService
    {
        public void GetClients(string username, string password)
        {
            var callback = OperationContext.Current.GetCallbackChannel<IServiceCallback>();
            var u = Shared.CheckLogin(username, password);
            if (u == null)
            {
                // A failed login still gets a reply, an empty array, instead of an error.
                callback.SendResult(new Client[0]);
                return;
            }
            // With a current date of 12:00 the cutoff is 11:50, so a server last seen at 11:49 is
            // left out even if IsConnected is still true.
            var dtRef = Shared.CurrentDate.AddMinutes(-10);
            callback.SendResult(Shared.ObjectLists.Where(p => p.UserID == u.UserID && p.IsConnected && p.LastConnected > dtRef)
                                    .Select(p => new Client
                                                     {
                                                         Name = p.ComputerName,
                                                         ServerIP = p.IPAddress,
                                                         WanPort = p.Port,
                                                         LocalIP = p.Internal_IPAddress,
                                                         LanPort = p.Internal_Port,
                                                         Auth = p.AuthenticationCode.ToString()
                                                     }).ToArray());
        }
    }

    /// <summary>
    /// Only the DataMember fields are serialized; Auth holds the Guid in its default hyphenated
    /// form.
    /// </summary>
    [DataContract]
    public class Client
    {
        [DataMember] public string Name;
        [DataMember] public string ServerIP;
        [DataMember] public int WanPort;
        [DataMember] public string LocalIP;
        [DataMember] public int LanPort;
        [DataMember] public string Auth;
    }
}
