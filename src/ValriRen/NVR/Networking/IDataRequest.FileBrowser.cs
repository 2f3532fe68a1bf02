using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using ValriRen.NVR.UI.FileFolderBrowser;

namespace ValriRen.NVR.Networking
{
    public partial interface IDataRequest
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<FileBrowserDataItem> GetItems(int item_type, string path);
    }
}
