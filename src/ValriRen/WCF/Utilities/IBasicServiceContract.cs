/*
 * Declares a generic command call, a name and bytes in with bytes out, on top of the base ping
 * contract.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace ValriRen.WCF.Utilities
{
    [ServiceContract]
    public interface IBasicServiceContract : IServiceContractBase
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        byte[] Command(string command, byte[] data);
    }
}
