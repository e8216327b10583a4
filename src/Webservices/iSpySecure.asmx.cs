/*
 * A second SOAP service, also reachable from script, that publishes a narrower set of the same
 * DAL-backed operations: connection testing, connect, keep-alive, disconnect, sync and sending. It
 * also adds frame-grab and MMS sending, which iSpyAPI lacks. Each networked method forwards its
 * arguments unchanged to the static DAL method of the matching name and returns the result. Any
 * change in behaviour therefore belongs in DAL and reaches both services at once.
 */
using System;
using System.Web;
using System.Data.Entity;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using iSpyCentral;
using iSpyCentralDA;

namespace iSpyCentral.Webservices
{
    [WebService(Namespace = "http://selvirel.com/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ScriptService]
    public class iSpySecure : System.Web.Services.WebService
    {
        public string NL = Environment.NewLine;


        #region network discovery/connection
        /// <summary>
        /// Older form of TestConnection2 that always tests without SSL.
        /// </summary>
        [WebMethod]
        public string[] TestConnection(string username, string password, int port, string identifier, bool tryLoopback, bool bIPv4, string ipAddress)
        {
            return DAL.TestConnection2(username, password, port, identifier, tryLoopback, bIPv4, ipAddress, false);
        }


        [WebMethod]
        public string[] TestConnection2(string username, string password, int port, string identifier, bool tryLoopback, bool bIPv4, string ipAddress, bool useSsl)
        {
            return DAL.TestConnection2(username, password, port, identifier, tryLoopback, bIPv4, ipAddress, useSsl);
        }


        /// <summary>
        /// Echoes Shared.RemoteIP for the current request.
        /// </summary>
        [WebMethod]
        public string RemoteAddress()
        {
            return Shared.RemoteIP;
        }

        /// <summary>
        /// Named Connect2 but without a useSsl parameter: it always passes false, unlike
        /// iSpyAPI.Connect2, which forwards the caller's flag.
        /// </summary>
        [WebMethod]
        public string Connect2(string username, string password, int port, string identifier, bool tryLoopBack, string version, string computerName, bool bIPv4, string ipAddress, int affiliateID)
        {
            return DAL.Connect2(username, password, port, identifier, tryLoopBack, computerName, bIPv4, ipAddress, false);
        }
        #endregion
        #region public entrypoints

        /// <summary>
        /// Credential-free liveness check; the reply depends on neither DAL nor the database.
        /// </summary>
        [WebMethod]
        public string Ping()
        {
            return "OK";
        }

        /// <summary>
        /// The same DAL.PingAlive4 call that iSpyAPI publishes as PingAlive; clients of this
        /// service must use the PingAlive4 name.
        /// </summary>
        [WebMethod]
        public string[] PingAlive4(string username, string password, int port, bool ipv4, string ipexternal, string ipinternal)
        {
            return DAL.PingAlive4(username, password, port, ipv4, ipexternal, ipinternal);
        }

        [WebMethod]
        public string Disconnect(string username, string password, int port)
        {
            return DAL.Disconnect(username, password, port);
        }

        /// <summary>
        /// objectList is one string handed to DAL.Sync as is; this layer neither parses nor
        /// validates it.
        /// </summary>
        [WebMethod]
        public string Sync(string username, string password, int port, string internalIPAddress, int internalPort, string objectList, bool bIPv4, string ipAddress)
        {
            return DAL.Sync(username, password, port, internalIPAddress, internalPort, objectList, bIPv4, ipAddress);
        }

        [WebMethod]
        public string SendContent(string username, string password, string emailAddress, string subject, string message)
        {
            return DAL.SendContent(username, password, emailAddress, subject, message);
        }

        [WebMethod]
        public string SendAlert(string username, string password, string emailAddress, string alertSubject, string alertBody)
        {
            return DAL.SendAlert(username, password, emailAddress, alertSubject, alertBody);
        }

        [WebMethod]
        public string SendAlertWithImage(string username, string password, string emailAddress, string alertSubject, string alertBody, byte[] imageData)
        {
            return DAL.SendAlertWithImage(username, password, emailAddress, alertSubject, alertBody, imageData);
        }

        [WebMethod]
        public string SendSMS(string username, string password, string smsNumber, string message)
        {
            return DAL.SendSMS(username, password, smsNumber, message);
        }

        /// <summary>
        /// SendFrameGrab and SendMMS exist only on this service; both take raw image bytes, which
        /// SOAP carries base64-encoded, and pass them to DAL unchanged.
        /// </summary>
        [WebMethod]
        public string SendFrameGrab(string username, string password, string emailAddress, string subject, string body, byte[] imageData)
        {
            return DAL.SendFrameGrab(username, password, emailAddress, subject, body, imageData);
        }

        [WebMethod]
        public string SendMMS(string username, string password, string smsNumber, string message, byte[] imageData)
        {
            return DAL.SendMMS(username, password, smsNumber, message, imageData);
        }

        [WebMethod]
        public string SendTweet(string username, string password, string message)
        {
            return DAL.SendTweet(username, password, message);
        }
        #endregion


        /// <summary>
        /// Query the product for the latest version available
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        [WebMethod]
        public string ProductLatestVersionGet(int productId)
        {
            return "5.1.0.0";
        }

    }




}
