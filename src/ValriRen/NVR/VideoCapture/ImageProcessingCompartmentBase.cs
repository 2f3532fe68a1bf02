/*
 * A 1 ms timer drains InputQueue and hands each image to ProcessImage, and a busy flag makes ticks
 * that arrive during a running pass return at once.
 */
using System.Collections.Concurrent;
using ValriRen.NVR.Logging;

namespace ValriRen.NVR.VideoCapture
{
	public class ImageProcessingCompartmentBase : LoggingBase
	{
		private System.Threading.Timer _t;
		public ConcurrentQueue<ImageData> InputQueue { get; set; }
		public ConcurrentQueue<ImageData> OutputQueue { get; set; }
		private int _is_busy = 0;
		public ImageProcessingCompartmentBase() : base()
		{
			InputQueue = new ConcurrentQueue<ImageData>();
			OutputQueue = new ConcurrentQueue<ImageData>();
			_t = new System.Threading.Timer(_t_cb);
			_t.Change(1, 1);
		}
		void _t_cb(object state)
		{
			if (System.Threading.Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
			{
				ImageData img = null;
				while (InputQueue.TryDequeue(out img))
				{
					ProcessImage(img);
				}
				_is_busy = 0;
			}
		}
		/// <summary>
		/// Does nothing in this class, and nothing here writes to OutputQueue.
		/// </summary>
		protected virtual void ProcessImage(ImageData image_data)
		{
		}
	}
}
