using System.ServiceModel;
using System.ServiceModel.Web;
using static ValriRen.NVR.DeviceDiscovery.PTZCommands;

namespace ValriRen.NVR.Networking
{
    public partial interface IDataRequest
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZMoveContinous(int device_id, PTZDirection direction, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZZoomContinous(int device_id, PTZDirection zoom, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void PTZFocusContinous(int device_id, PTZDirection focus, int speed);
    }
}
