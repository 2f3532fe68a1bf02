using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoDatabase;

namespace ValriRen.NVR.Networking
{
    public partial interface IDataRequest
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        SearchImage PlaySingleForward(int connection_id, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        SearchImage PlaySingleReverse(int connection_id, int speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        SearchImage GetStartImage(int connection_id, int camera_id, DateTime selected_date);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        List<VideoBookmark> GetBookmarks(string username);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SaveBookmarks(List<VideoBookmark> bookmarks);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SaveBookmark(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string QueueBookmarkForCreateVideoClip(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        VideoBookmark GetLiveViewCaptionLayout();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void SetLiveViewCaptionLayout(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        VideoBookmark GetV2Bookmark(string bookmark_id);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void AddV2Bookmark(VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateV2BookmarkEndTime(string target_bookmark_id, VideoBookmark bookmark);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void UpdateV2BookmarkProperties(string bookmark_id, BasicPropertyBag properties);
    }
}
