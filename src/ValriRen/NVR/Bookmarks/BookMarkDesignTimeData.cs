/*
 * Fills a one-item collection with a sample bookmark row: a filled-in VideoBookmark is wrapped in
 * a BookmarkDisplay, which gets a solid-colour snapshot, status text and a progress value before
 * it is added.
 */
namespace ValriRen.NVR.Bookmarks
{
	using System;
	using System.Collections.ObjectModel;
	using System.Windows.Media;
	using ValriRen.NVR.VideoDatabase;
	using ValriRen.WPF.Utilities;

	/// <summary>Bookmark design time data.</summary>
	public class BookMarkDesignTimeData : ObservableCollection<BookmarkDisplay>
	{
		/// <summary>Default constructor.</summary>
		public BookMarkDesignTimeData()
		{
			VideoBookmark bookMark = new VideoBookmark();
			bookMark.CameraName = "Front Door";
			bookMark.CameraNumber = -1;
			bookMark.StartDate = DateTime.Now;
			// Each DateTime.Now call reads the clock again, so the end falls about 245 seconds
			// (just over four minutes) after the start.
			bookMark.EndDate = DateTime.Now.AddSeconds(245);
			bookMark.ID = "123456";
			bookMark.SiteName = "My House";
			bookMark.Notes = "Sample notes for this clip.";

			BookmarkDisplay newItem = new BookmarkDisplay(bookMark);
			GraphicsHelper g = new GraphicsHelper();
			// Snapshot is a plain 320 by 240 image filled with a single brush.
			newItem.Snapshot = g.CreateImageSource(new System.Windows.Size(320, 240), Brushes.IndianRed);
			newItem.CreateStatus = "Status Message";
			newItem.CreateProgress = 40;
			Add(newItem);
		}
	}
}
