using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using ValriRen.NVR.ActionItems;
using ValriRen.NVR.EventItems;

namespace ValriRen.NVR.Networking
{
    public partial interface IDataRequest
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void ScheduleAddJob(EventItem item);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        ActionItem ScheduleCreateAction(string name);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        EventItem ScheduleCreateEvent(string name);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<EventItem> ScheduleGetExistingEvents();
    }
}
