using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using static ValriRen.NVR.Database.LowLevel.IndexIO;

namespace ValriRen.NVR.Networking
{
    public partial interface IDataRequest
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<ValriRen.NVR.Database.LowLevel.DatapathInformation> GetDatapaths();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        SystemTable GetSystemTable(string datapath, out string error);
    }
}
