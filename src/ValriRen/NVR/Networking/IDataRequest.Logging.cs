using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using ValriRen.NVR.LogReader;

namespace ValriRen.NVR.Networking
{
    public partial interface IDataRequest
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<FolderInfo> GetApplicationLogFolderInfo();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<FolderInfo> GetDebugLogFolderInfo();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<LoggingBase.LogDataModel> ReadSQLiteLogs(DateTime start_time, DateTime end_time, string order_direction, string field, Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size);
    }
}
