/*
 * Models a bookmark on one camera's recorded video, running from StartDate to EndDate, and
 * serializes it through data contracts. The snapshot is kept as a BMP-encoded MemoryStream and the
 * caption layout as a serialized byte array, so both are decoded again on every read. The schedule
 * time, handler types and version-2 marker are stored as keys in the property bag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.XML;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValriRen.NVR.Bookmarks.Adorners;
using ValriRen.Utilities.File;
using ValriRen.NVR.Database;
using ValriRen.WPF.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
	[DataContract]
	[KnownType(typeof(List<int>))]
	[KnownType(typeof(Dictionary<string,string>))]
	[Serializable]
	public class VideoBookmark
    {
		[DataMember]
		public string ID { get; set; }

		[DataMember]
		public string CreatedbyUsername { get; set; }

		[DataMember]
		public bool PrivateView { get; set; }

		[DataMember]
		public MemoryStream ImageData { get; set; }

		/// <summary>
		/// Each get decodes ImageData into a new image, or returns null when ImageData is null.
		/// Setting null stores null, and any value that is not a BitmapSource fails the cast.
		/// </summary>
		public ImageSource Snapshot 
		{ 
			get
			{
				ImageSource data = Load(ImageData);
				return data;
			}
			set { ImageData = Save((BitmapSource)value); }
		}

		[DataMember]
		public string CameraName { get; set; }

		[DataMember]
		public int CameraNumber { get; set; }

		[DataMember]
		public DateTime StartDate { get; set; }

		[DataMember]
		public string Notes { get; set; }

		[DataMember]
		public DateTime EndDate { get; set; }

		[DataMember]
		public string SiteName { get; set; }

		[DataMember]
		public int CameraID { get; set; }

		[DataMember]
		public int SkippedFrames { get; set; }

		[DataMember]
		public byte[] ImageLayoutData { get; set; }

		[DataMember]
		public bool UseCustomImageLayout { get; set; }

		[DataMember]
		public string OutputFilename { get; set; }

		private BasicPropertyBag _Properties;

		[DataMember]
		public BasicPropertyBag Properties 
		{
			get
			{
				var data = _Properties;
				return data;
			}
			set
			{
				_Properties = value;
			}
		}

		public VideoBookmark()
		{
			Snapshot = null;
			CameraName = string.Empty;
			CameraNumber = 0;
			CameraID = 0;
			// Making EndDate equal to StartDate turns a new bookmark into a single instant, which
			// is the state CanUseAsEndTime requires of the bookmark being extended.
			StartDate = DateTime.Now;
			EndDate = StartDate;
			// The empty array is replaced at once by the serialized default layout, so
			// GetImageLayoutParameters returns an object for a newly built bookmark.
			ImageLayoutData = new byte[0];
			var layout = new ImageLayoutParameters();
			SetImageLayoutParameters(layout);
			SiteName = string.Empty;
			// The GUID string is at least eight characters long, and GetDefaulVideoFileName takes
			// the first eight.
			ID = Guid.NewGuid().ToString();
			SkippedFrames = 0;
			PrivateView = false;
			CreatedbyUsername = string.Empty;
			UseCustomImageLayout = false;
			_Properties = new BasicPropertyBag();
		}

		public TimeSpan GetDuration()
		{
			var data = EndDate.Subtract(StartDate);
			return data;
		}

		/// <summary>
		/// True only when this bookmark is a single instant, the other one starts strictly later,
		/// and both share a CameraID. For example, this at 10:00:00 and another at 10:05:00 on the
		/// same camera qualify, and UseAsEndTime then gives a five-minute duration.
		/// </summary>
		public bool CanUseAsEndTime(VideoBookmark bookmark)
		{
			var data = bookmark != null &&
						this.StartDate == this.EndDate &&
						bookmark.StartDate > this.StartDate &&
						this.CameraID == bookmark.CameraID;
			return data;
		}

		public void UseAsEndTime(VideoBookmark bookmark)
		{
			if (CanUseAsEndTime(bookmark))
			{
				this.EndDate = bookmark.StartDate;
			}
		}

		private const string TIME_FORMAT = "HH:mm:ss.fff";
		private const string OTHER_DATA_DOWNLOAD_CONCURRENT = "downloadconcurrent";
		private const string OTHER_DATA_SKIPFRAMES = "skipframes";
		private const string OTHER_DATA_USECUSTOMLAYOUT = "usercustomlayout";
		private const string OTHER_DATA_OVERLAY_IPADDRESS = "overipaddr";

		/// <summary>
		/// Returns the stored creation-delay time only while it lies in the future. A past or
		/// present time gives null, although the key stays until ClearSchedule removes it.
		/// </summary>
		public DateTime? IsScheduled()
		{
			DateTime? data = null;
			var constants = new Constants();
			if (Properties.Exists(constants.BOOKMARKING.CREATE_DELAY))
			{
				if (Properties.Get<DateTime>(constants.BOOKMARKING.CREATE_DELAY, DateTime.Now) > DateTime.Now)
				{
					data = Properties.Get<DateTime>(constants.BOOKMARKING.CREATE_DELAY, DateTime.Now);
				}
			}
			return data;
		}

		public void ClearSchedule()
		{
			var constants = new Constants();
			if (Properties.Exists(constants.BOOKMARKING.CREATE_DELAY))
			{
				Properties.Remove(constants.BOOKMARKING.CREATE_DELAY);
			}
		}

		/// <summary>
		/// Returns two or three lines, with non-empty text moved ahead of blanks: the camera
		/// overlay, the start time and, when shown, the notes. The overlay and the date are always
		/// added first, so hiding the date blanks slot 1. Relies on ImageLayoutData holding a
		/// serialized layout.
		/// </summary>
		public string[] GetCaptionText()
		{
			var layout = GetImageLayoutParameters();
			var captions = new List<string>();
			var sitename = string.Empty;
			if (layout.ShowSiteName)
			{
				sitename = this.SiteName;
			}
			string cameranumber = "Cam#" + this.CameraNumber;
			string cameraname = this.CameraName;
			var overlay = string.Empty;
			overlay = (layout.ShowCameraName ? cameraname : string.Empty) +
					  (layout.ShowCameraName && layout.ShowSiteName ? ", " : string.Empty) +
					  (layout.ShowSiteName ? sitename : string.Empty);
			if (layout.ShowCameraNumber)
			{
				// The camera number goes first, so camera number 3 turns "Gate" into "Cam#3,
				// Gate". When the overlay is empty, the number stands alone.
				overlay = cameranumber + (!string.IsNullOrEmpty(overlay) ? ", " : string.Empty) + overlay;
			}

			captions.Add(overlay);

			captions.Add(this.StartDate.ToString(new Constants().APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));
			
			if (!string.IsNullOrEmpty(this.Notes) && layout.ShowNotes)
			{
				captions.Add(this.Notes);
			}

			string[] captiontext = new string[captions.Count];
			captions.CopyTo(captiontext);

			if (!layout.ShowDateTime)
			{
				captiontext[1] = string.Empty;
			}

			var captionsort = new List<string>();
			for (int captionix = 0; captionix < captiontext.Length; captionix++)
			{
				if (!string.IsNullOrEmpty(captiontext[captionix]))
				{
					captionsort.Add(captiontext[captionix]);
				}
			}

			for (int captionix = captionsort.Count; captionix < captiontext.Length; captionix++)
			{
				captionsort.Add(string.Empty);
			}

			// Drops at most one blank. With the date hidden and notes "Door", ["Cam#3", "",
			// "Door"] sorts to ["Cam#3", "Door", ""] and ends as ["Cam#3", "Door"]. A two-entry
			// list is kept as it is.
			if (captionsort.Count > 2)
			{
				if (string.IsNullOrEmpty(captionsort[1]))
				{
					captionsort.RemoveAt(1);
				}
				else if (string.IsNullOrEmpty(captionsort[2]))
				{
					captionsort.RemoveAt(2);
				}
			}

			captiontext = new string[captionsort.Count];
			captionsort.CopyTo(captiontext);

			return captiontext;
		}

		/// <summary>
		/// Returns null when ImageLayoutData is empty; otherwise it deserializes the bytes. Changes
		/// to the returned object are kept only after it is passed to SetImageLayoutParameters.
		/// </summary>
		public ImageLayoutParameters GetImageLayoutParameters()
		{
			ImageLayoutParameters il = null;
			if (ImageLayoutData.Length > 0)
			{
				var serialize = new ValriRen.Utilities.XML.Binary.Serialize();
				il = (ImageLayoutParameters)serialize.FromArray(ImageLayoutData);
			}
			return il;
		}

		public void SetImageLayoutParameters(ImageLayoutParameters ilp)
		{
			var serialize = new ValriRen.Utilities.XML.Binary.Serialize();
			ImageLayoutData = serialize.ToArray(ilp);
		}

		/// <summary>
		/// Encodes as BMP, which keeps every pixel, and returns null for a null source. The stream
		/// is left positioned at its end.
		/// </summary>
		private MemoryStream Save(BitmapSource bitmapSource)
		{
			MemoryStream ms = null;
			if (bitmapSource != null)
			{
				ms = new MemoryStream();
				BmpBitmapEncoder encoder = new BmpBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
				encoder.Save(ms);
				ms.Flush();
			}

			return ms;
		}

		private BitmapSource Load(MemoryStream ms)
		{
			BitmapImage image = null;
			if (ms != null)
			{
				image = new BitmapImage();
				image.CacheOption = BitmapCacheOption.OnLoad;
				// Rewinds first because Save leaves the position at the end. OnLoad makes the
				// image read the whole stream during EndInit.
				ms.Seek(0, System.IO.SeekOrigin.Begin);
				image.BeginInit();
				image.StreamSource = ms;
				image.EndInit();
			}
			return image;
		}

		/// <summary>
		/// For CameraNumber 2 and camera "Front Door", builds "[CAM3] Front Door &lt;start time&gt;
		/// [first 8 characters of ID].mp4", cutting the camera name to 25 characters and then
		/// stripping characters not allowed in file names.
		/// </summary>
		public string GetDefaulVideoFileName()
		{
			var constants = new Constants();

			string cameraname = this.CameraName;
            string filename = 
							"[CAM" + (CameraNumber + 1) + "] " +
							(string.IsNullOrEmpty(cameraname) ? string.Empty : (cameraname.Length > 25 ? cameraname.Substring(0, 25) : cameraname)) + " " +
							 StartDate.ToString(constants.APPLICATION.DATETIMEDISPLAY.DATELONGANDTIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + " [" + ID.Substring(0, 8) + "].mp4";

			filename = ValriRen.Utilities.File.FileTools.RemoveInvalidFileNameChars(filename);
			return filename;
		}

		public string GetHandlerType()
		{
			string data = Properties.Get<string>(new Constants().BOOKMARKING.HANDLER_TYPE, string.Empty);
			return data;
		}

		public string GetOnCompletedHandlerType()
		{
			string data = Properties.Get<string>(new Constants().BOOKMARKING.ONCOMPLETED_HANDLER_TYPE, string.Empty);
			return data;
		}

		public void RemoveOnCompletedHandler()
		{
			Properties.Remove(new Constants().BOOKMARKING.ONCOMPLETED_HANDLER_TYPE);
		}

		/// <summary>
		/// The handler type is written into the properties before the adorner receives this
		/// bookmark.
		/// </summary>
		public void SetHandlerType(BookmarkAdorner adorner)
		{
			Properties.Set(new Constants().BOOKMARKING.HANDLER_TYPE, adorner.HandlerType);
			adorner.SetAdorment(this);
		}

		/// <summary>
		/// Builds a bookmark with fixed demo values and a 640 by 480 snapshot in the given brush.
		/// Unlike SetHandlerType, it stores the handler type in lower case and does not call the
		/// adorner.
		/// </summary>
		public static VideoBookmark CreateSampleBookmark(BookmarkAdorner adorner, Brush image_colour)
		{
			var bookmark = new VideoBookmark();
			var gh = new GraphicsHelper();

			bookmark.CameraID = 1;
			bookmark.CameraName = "Sameple Camera";
			bookmark.CameraNumber = 1;
			bookmark.StartDate = new DateTime(2016, 10, 7, 0, 0, 0);
			bookmark.EndDate = new DateTime(2016, 10, 7, 23, 0, 0);
			bookmark.Notes = "Sample Bookmark";
			bookmark.SiteName = "ValriRen";
			bookmark.SkippedFrames = 0;
			bookmark.OutputFilename = string.Empty;
			bookmark.Properties.Set(new Constants().BOOKMARKING.HANDLER_TYPE, adorner.HandlerType.ToLower());
			bookmark.Snapshot = gh.CreateImageSource(new System.Windows.Size(640, 480), image_colour);

			return bookmark;
		}

		public bool IsVersion2Bookmark()
		{
			bool result = false;
			result = _Properties.Get<string>(new Constants().BOOKMARKING.VERSION2_BOOKMARK_XFER_IDENT_KEY, string.Empty) == new Constants().BOOKMARKING.VERSION2_BOOKMARK_XFER_IDENT_VALUE;

			return result;
		}

		public void SetAsV2Bookmark()
		{
			_Properties.Set(new Constants().BOOKMARKING.VERSION2_BOOKMARK_XFER_IDENT_KEY, new Constants().BOOKMARKING.VERSION2_BOOKMARK_XFER_IDENT_VALUE);
		}
    }
}
