using System.ServiceModel;

namespace ValriRen.WCF
{
    /// <summary>
    /// Base of every service contract; WCFClientHelper pings through it to test a connection.
    /// </summary>
    [ServiceContract]
    public interface IServiceContractBase
    {
        [OperationContract]
        void Ping();
    }
}
