/*
 * Declares a duplex WCF contract: GetClients returns nothing to its caller, so any client list
 * must come back through the callback.
 */
using System.ServiceModel;

namespace iSpyCentral.Webservices.p2p
{

    [ServiceContract(CallbackContract = typeof(IServiceCallback), SessionMode = SessionMode.Required)]
    public interface IPushService
    {
        [OperationContract(IsOneWay = true)]
        void GetClients(string username, string password);
    }

    public interface IServiceCallback
    {
        /// <summary>
        /// One-way, so the service does not wait for the caller to handle the result.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SendResult(Client[] clients);
    }
}
