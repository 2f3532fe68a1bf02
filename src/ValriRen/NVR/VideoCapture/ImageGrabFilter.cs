/*
 * Pulls frames from remote recorders through a WCF data request service and turns them into
 * per-tile or per-device images that callers fetch by key. Execute turns a "signalimagegrab"
 * property bag into a grab job keyed by the client's IP and port, and accepts it only when that
 * key is listed in ActiveDeviceIDs; other images go to the base filter. A 30 ms timer drains the
 * job bag and calls _GrabImage for each job. _GrabImage requests the next frames, tracks the last
 * packet id per connection, and either feeds MPEG4 data to a per-connection decoder or crops and
 * stores JPEG frames. A second timer reads decoded images back out of each decoder and crops them
 * the same way, and results stay in _parsed_image_data until GetImageData removes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Threading;
using ValriRen.NVR.Networking;
using ValriRen.WCF.Utilities;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.VideoCapture
{
	public class ImageGrabFilter : ImageOperationBase
	{
		/// <summary>
		/// Pending grab request for one connection; DeviceID lists the devices to fetch, with the
		/// most recently requested one last.
		/// </summary>
		private class ImageGrabJob
		{
			public string ConnectionID { get; set; }
			public List<int> DeviceID { get; set; }
			public int TransmitResolution { get; set; }
			public WCFClientHelper<IDataRequest> Client { get; set; }
			public bool Stopped { get; set; }
			public int Mode { get; set; }
			public ImageGrabJob()
			{
				Stopped = false;
			}
			/// <summary>
			/// Builds the key used for jobs, decoders, packet ids and stored frames by joining the
			/// IP address and port with no separator; it is empty when no client is set.
			/// </summary>
			public string GetConnectionID()
			{
				if (Client != null)
					return Client.IPAddress + Client.Port.ToString();
				return string.Empty;
			}
		}
		/// <summary>
		/// Per-connection MPEG4 decoder state. LastTransmitResolution starts at -1 and FirstConnect
		/// starts true, so the first mode 0 request for a connection starts a decoder.
		/// </summary>
		private class MP4StreamDecoderSet
		{
			public int DeviceID { get; set; }
			public bool FirstConnect { get; set; }
			public int LastTransmitResolution { get; set; }
			public StreamCaptureRawM4VQueued Capture { get; set; }
			public BasicPropertyBag Properties { get; set; }
			public int Split { get; set; }
			public MP4StreamDecoderSet()
			{
				FirstConnect = true;
				LastTransmitResolution = -1;
				Split = 1;
				DeviceID = -1;
				Properties = new BasicPropertyBag();
			}
		}
		private System.Threading.Timer _t;
		private System.Threading.Timer _t2_imageget;
		private int _Split;

		/// <summary>
		/// Tile count requested for jobs with more than one device; the grab timer reads it on each
		/// pass.
		/// </summary>
		public int Split
		{
			get { return _Split; }
			set
			{
				_Split = value; 
			}
		}
		/// <summary>
		/// Parsed form of the frame metadata string: the split, the frame count and each tile's
		/// source rectangle keyed by tile index.
		/// </summary>
		private class FrameMetaData
		{
			public int Split { get; set; }
			public int FrameCount { get; set; }
			public Dictionary<int, Rectangle> Frames { get; set; }

			public FrameMetaData()
			{
				Frames = new Dictionary<int, Rectangle>();
			}
		}
		private object _sync = new object();
		/// <summary>
		/// Set to 1 while a grab pass runs, so timer ticks that arrive during a pass return at
		/// once.
		/// </summary>
		private int _is_busy = 0;
		/// <summary>
		/// Finished frames keyed by connection key plus tile index or device id; a newer frame
		/// overwrites an unread one, and GetImageData removes entries.
		/// </summary>
		private System.Collections.Concurrent.ConcurrentDictionary<string, FrameData> _parsed_image_data = new System.Collections.Concurrent.ConcurrentDictionary<string, FrameData>();
		private Dictionary<string, ImageGrabJob> _job_bag = new Dictionary<string, ImageGrabJob>();
		/// <summary>
		/// Per connection: -1 before any frame, -2 right after a decoder restart, otherwise the
		/// PacketID of the last successful answer, which is sent with the next request.
		/// </summary>
		private Dictionary<string, int> _last_packet_id = new Dictionary<string, int>();
		/// <summary>
		/// Connection keys whose grab requests Execute accepts; each list names the devices that
		/// may be re-queued on an existing job.
		/// </summary>
		private System.Collections.Concurrent.ConcurrentDictionary<string, List<int>> _ActiveDeviceIDs = new System.Collections.Concurrent.ConcurrentDictionary<string, List<int>>();
		public System.Collections.Concurrent.ConcurrentDictionary<string, List<int>> ActiveDeviceIDs
		{
			get { return _ActiveDeviceIDs;  }
			set { _ActiveDeviceIDs = value; }
		}
		private int _is_busy_mp4 = 0;
		/// <summary>
		/// string connectionid
		/// </summary>
		private Dictionary<string, MP4StreamDecoderSet> _mp4_decoder = new Dictionary<string, MP4StreamDecoderSet>();
		private System.Collections.Concurrent.ConcurrentDictionary<int, string> _meta_data = new System.Collections.Concurrent.ConcurrentDictionary<int, string>();
		public ImageGrabFilter(): base()
		{
			FilterName = "ImageGrabFilter";
			// The grab timer first fires at 30 ms and then every 30 ms. The decoder-read timer
			// starts after one second and then fires every 1 ms.
			_t = new System.Threading.Timer(_t_cb);
			_t.Change(30, 30);
			_t2_imageget = new System.Threading.Timer(_t2_cb);
			_t2_imageget.Change(1000, 1);
		}

		/// <summary>
		/// Takes the frame out of the store, so each frame is returned once; the id must be the
		/// connection key followed by the tile index or device id.
		/// </summary>
		public bool GetImageData(string connection_id, out FrameData frame_data)
		{
			bool ret = _parsed_image_data.TryRemove(connection_id, out frame_data);
			return ret;
		}
		/// <summary>
		/// When a field is missing, transmit resolution defaults to 3, device id to -1 and mode to
		/// 1. Mode 0 selects the MPEG4 decoder path in _GrabImage.
		/// </summary>
		protected override void Execute(ImageData image_data)
		{
			if (image_data.Properties.Exists("signalimagegrab"))
			{
				ImageGrabJob ij = new ImageGrabJob();
				BasicPropertyBag pf = image_data.Properties.Get<BasicPropertyBag>("signalimagegrab", new BasicPropertyBag());
				ij.ConnectionID = pf.Get<string>("connectionid", string.Empty);
				ij.TransmitResolution = pf.Get<int>("transmitresolution", 3);
				ij.DeviceID = new List<int>() { pf.Get<int>("remotedeviceid", -1) };
				ij.Client = pf.Get<WCFClientHelper<IDataRequest>>("connection", null);
				ij.Stopped = pf.Get<bool>("stop", false);
				ij.Mode = pf.Get<int>("mode", 1);
				lock (_sync) //생략 금지
				{
					// Requests whose connection key is absent from ActiveDeviceIDs are dropped,
					// stop requests included.
					if(_ActiveDeviceIDs.ContainsKey(ij.GetConnectionID()))
					{
						// A new request that is not a stop becomes the pending job for its
						// connection. Otherwise the pending job is updated: a repeated device that
						// is still active moves to the end of its list without being listed twice,
						// and a stop removes the device. A stop for a connection with no pending
						// job does nothing.
						if (_job_bag.ContainsKey(ij.GetConnectionID()) == false && ij.Stopped == false)
						{
							_job_bag[ij.GetConnectionID()] = ij;
						}
						else
						{
							if (ij.Stopped == false)
							{
								if(_ActiveDeviceIDs[ij.GetConnectionID()].Contains(ij.DeviceID[0]))
								{
									_job_bag[ij.GetConnectionID()].DeviceID.Remove(ij.DeviceID[0]);
									_job_bag[ij.GetConnectionID()].DeviceID.Add(ij.DeviceID[0]);
								}
							}
							else
							{
								if(_job_bag.ContainsKey(ij.GetConnectionID()))
								{
									_job_bag[ij.GetConnectionID()].DeviceID.Remove(ij.DeviceID[0]);
								}
							}
						}
					}
				}
			}
			else
			{
				base.Execute(image_data);
			}
		}
		void _t_cb(object state)
		{
			if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
			{
				// Keys are copied under the lock so Execute can add jobs while this pass runs.
				// Each job is then taken out of the bag, so a connection is grabbed once per
				// request.
				string[] keys = new string[0];
				lock (_sync)
				{
					keys = new string[_job_bag.Keys.Count];
					_job_bag.Keys.CopyTo(keys, 0);
				}
				if (keys.Length > 0)
				{
					for (int i = 0; i < keys.Length; i++)
					{
						ImageGrabJob j = null;
						lock (_sync)
						{
							j = _job_bag[keys[i]];
							_job_bag.Remove(keys[i]);
						}
						// Jobs whose devices were all removed by stop requests are discarded
						// without a call.
						if (j.DeviceID.Count > 0)
							_GrabImage(j.Client, _Split, j);
					}
				}
				_is_busy = 0;
			}
		}
		void _t2_cb(object state)
		{
			if (Interlocked.CompareExchange(ref _is_busy_mp4, 1, 0) == 0)
			{
				_GetImage();
				_is_busy_mp4 = 0;
			}
		}
		private void _GetImage()
		{
			// Any exception ends the pass silently, and the remaining decoders wait for the next
			// tick.
			try
			{
				// The decoder map is copied under its lock so _GrabImage can add connections while
				// images are read.
				Dictionary<string, MP4StreamDecoderSet> decoders;
				lock (_mp4_decoder)
					decoders = new Dictionary<string, MP4StreamDecoderSet>(_mp4_decoder);
				foreach (string key in decoders.Keys)
				{
					if (decoders[key].Capture != null)
					{
						bool b = false;
						ImageData img = decoders[key].Capture.GetImageThreadSafe();
						b = img != null && img.Data != null;
						if (b)
						{
							string metadata = img.Properties.Get<string>("m4v_metadata", string.Empty);
							// Images with a split above 1 are cut into tiles. Each tile is stored
							// under the connection key followed by the tile index, so tile 2 of
							// key K goes to "K2".
							if (img.Properties.Get<int>("m4v_split", 1) > 1)
							{
								List<FrameData> frame_list = CropImage(img.Data.ToArray(), metadata);
								foreach (FrameData fd in frame_list)
								{
									_parsed_image_data[key + fd.PacketID] = fd;
								}
							}
							else 
							{
								// With metadata, only the first rectangle is cropped and stored
								// under the key plus that rectangle's index. With blank metadata
								// nothing is cropped and fd stays a new FrameData.
								FrameData fd = new FrameData();
								if (!string.IsNullOrWhiteSpace(metadata))
								{
									List<FrameData> frame_list = CropImage(img.Data.ToArray(), metadata);
									fd = frame_list[0];
								}
								if (fd.Data.Count > 0)
								{
									_parsed_image_data[key + fd.PacketID] = fd;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{ }
		}
		private void _GrabImage(WCFClientHelper<IDataRequest> client, int split, ImageGrabJob job)
		{
			// A single device is always requested unsplit, whatever the Split property says.
			if (job.DeviceID.Count == 1)
				split = 1;
			string key = client.IPAddress + client.Port.ToString();
			if (_last_packet_id.ContainsKey(key) == false)
				_last_packet_id[key] = -1;
			lock (_mp4_decoder)
				if (_mp4_decoder.ContainsKey(key) == false)
					_mp4_decoder[key] = new MP4StreamDecoderSet();
			FrameData fd = null;
			ServiceResult<FrameData> res = null;
			List<byte[]> mp4_dump = new List<byte[]>();
			byte[] header = new byte[0];
			_mp4_decoder[key].Properties.Set("capturemode_type", "Simple");
			_mp4_decoder[key].Properties.Set("capturemode_transmitresolution", job.TransmitResolution);
			// Mode 0 restarts the decoder on the first request and whenever the transmit
			// resolution differs from the one it was started with. For example, a decoder started
			// at 3 and a job at 2 sets FirstConnect to true.
			if (job.Mode == 0)
			{
				_mp4_decoder[key].Properties.Set("capturemode_type", "MPEG4");
				if (_mp4_decoder[key].FirstConnect == false)
				{
					_mp4_decoder[key].FirstConnect = _mp4_decoder[key].LastTransmitResolution != job.TransmitResolution;
				}
				if (_mp4_decoder[key].Split != split)
				{
					_mp4_decoder[key].Split = split;
				}
				// A restart stops the old capture, starts a new one and sets the packet id to -2,
				// so the next request is treated as the start of a stream.
				if (_mp4_decoder[key].FirstConnect)
				{
					_last_packet_id[key] = -2;
					if (_mp4_decoder[key].Capture != null)
					{
						_mp4_decoder[key].Capture.Stop();
					}

					_mp4_decoder[key].Capture = new StreamCaptureRawM4VQueued();
					DeviceDiscovery.CaptureDevice d = new DeviceDiscovery.CaptureDevice();
					DeviceDiscovery.DeviceMediaStream tmp = new DeviceDiscovery.DeviceMediaStream();
					tmp.MediaStream = new Uri("http://127.0.0.1");
					tmp.CaptureType = new FFMPEGRawM4VType();
					d.MediaStreams.Add(tmp);

					_mp4_decoder[key].Capture.Device = d;
					_mp4_decoder[key].Capture.InitialReconnectTimeoutSeconds = 31000000;
					_mp4_decoder[key].Capture.ReconnectTimeoutSeconds = 31000000;
					_mp4_decoder[key].Capture.Start();
					_mp4_decoder[key].FirstConnect = false;
					_mp4_decoder[key].LastTransmitResolution = job.TransmitResolution;
				}
			}

			if (split <= 1)
			{
				_mp4_decoder[key].DeviceID = job.DeviceID[0];
				res = client.CallProcedure<FrameData>((service) =>
				{
					return service.GetNextFrames((int)job.Mode, 1, job.TransmitResolution, new List<int>() { job.DeviceID[0] }, _last_packet_id[key]);
				});

				// After a restart, the first answer with a non-empty first buffer is kept in
				// mp4_dump and a second request is made with packet id -1. The kept buffers are
				// fed to the decoder ahead of that second answer's frames.
				if (res.IsSuccess && _last_packet_id[key] == -2)
				{
					if (res.ResultData.Data.Count > 0)
					{
						if (res.ResultData.Data[0].Length > 0)
						{
							mp4_dump.AddRange(res.ResultData.Data);
							_last_packet_id[key] = -1;
							res = client.CallProcedure<FrameData>((service) =>
							{
								return service.GetNextFrames((int)job.Mode, 1, job.TransmitResolution, new List<int>() { job.DeviceID[0] }, _last_packet_id[key]);
							});
						}
					}
				}
			}
			else
			{
				// With several tiles, all of the job's devices are requested in one call.
				res = client.CallProcedure<FrameData>((service) =>
				{
					return service.GetNextFrames((int)job.Mode, split, job.TransmitResolution, job.DeviceID, _last_packet_id[key]);
				});
				if (res.IsSuccess && _last_packet_id[key] == -2)
				{
					if (res.ResultData.Data.Count > 0)
					{
						if (res.ResultData.Data[0].Length > 0)
						{
							mp4_dump.AddRange(res.ResultData.Data);
							_last_packet_id[key] = -1;
							res = client.CallProcedure<FrameData>((service) =>
							{
								return service.GetNextFrames((int)job.Mode, split, job.TransmitResolution, job.DeviceID, _last_packet_id[key]);
							});
						}
					}
				}
			}
			// The packet id advances only on success, so after a failed call the next request
			// sends the same id again.
			if (res.IsSuccess && res.ResultData != null)
			{
				fd = res.ResultData;
				_last_packet_id[key] = fd.PacketID;
			}
			if (fd == null)
				fd = new FrameData();
			// MPEG4 buffers go to the decoder one per call, each tagged with the metadata, its
			// parsed split and the connection key; _GetImage later uses these tags to crop the
			// decoded image. Mode 0 with no data falls into the branch below, where only the
			// video-loss image can be stored.
			if (job.Mode == 0 && fd.Data.Count > 0)
			{
				mp4_dump.AddRange(fd.Data);
				if (mp4_dump.Count > 0)
				{
					for (int z = 0; z < mp4_dump.Count; z++)
					{
						BasicPropertyBag pb = new BasicPropertyBag();
						pb.Set("m4v_metadata", fd.MetaData);
						pb.Set("m4v_split", ParseFrameMetaData(fd.MetaData, false).Split);
						pb.Set("m4v_connectionid", key);
						_mp4_decoder[key].Capture.StreamBuildVOPAdd(mp4_dump[z], pb);
					}
					mp4_dump.Clear();
				}
			}
			else
			{
				if (fd.Data.Count == 0 && fd.VideoLoss) //비디오 손실시
				{
					// On video loss with no data, a generated 320x240 "Video Loss" image is stored
					// instead.
					fd.Data.Add(General.CreateImage(new Size(320, 240), Color.Blue, Color.White, "Video Loss"));
					fd.Width = 320;
					fd.Height = 240;
				}
				if (fd.Data.Count > 0) //m4v가 아닌 mpeg 계열(압축 jpeg)
				{
					// A split frame arrives as one composite JPEG that is cut along the metadata
					// rectangles, and each tile is stored under the key plus its tile index.
					if (split > 1)
					{
						List<FrameData> frame_list = CropImage(fd.Data[0], fd.MetaData);
						foreach (FrameData f in frame_list)
						{
							_parsed_image_data[key + f.PacketID.ToString()] = f;
						}
					}
					else
					{
						// An unsplit frame is stored under the key plus the requested device id,
						// replacing any unread frame for that device.
						_parsed_image_data[key + job.DeviceID[0].ToString()] = fd;
					}
				}
			}
		}

		/// <summary>
		/// Decodes the composite image and, for each metadata rectangle, copies that region into a
		/// new bitmap of the same size and encodes it as JPEG. Each FrameData gets the tile index
		/// as PacketID plus the rectangle's width and height. Blank metadata, or metadata without
		/// valid rectangles, yields an empty list.
		/// </summary>
		private List<FrameData> CropImage(byte[] image_data, string metadata)
		{
			List<FrameData> list = new List<FrameData>();
			if (!string.IsNullOrWhiteSpace(metadata))
			{
				using (MemoryStream ls = new MemoryStream(image_data))
				using (Bitmap bmp = new Bitmap(ls))
				{

				FrameMetaData fm = ParseFrameMetaData(metadata);

				if (fm.Frames.Count > 0)
				{
					foreach (int i in fm.Frames.Keys)
					{
						ValriRen.Utilities.UI.Graphics g = new ValriRen.Utilities.UI.Graphics();
						using (Bitmap bmp2 = g.CreateImage(fm.Frames[i].Size, Color.Green))
						using (Graphics gr2 = Graphics.FromImage(bmp2))
						{
							gr2.DrawImage(bmp,
							   new Rectangle(new Point(0, 0), fm.Frames[i].Size),
							   fm.Frames[i].X,
							   fm.Frames[i].Y,
							   fm.Frames[i].Width,
							   fm.Frames[i].Height,
							GraphicsUnit.Pixel);
							MemoryStream ms = new MemoryStream();
							bmp2.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
							FrameData fd = new FrameData();
							fd.PacketID = i;
							fd.Data.Add(ms.ToArray());
							ms.Dispose();
							fd.Width = fm.Frames[i].Width;
							fd.Height = fm.Frames[i].Height;
							list.Add(fd);
						}
					}
				}
				}
			}
			return list;
		}
		/// <summary>
		/// Reads "split;count;k,x,y,w,h;...": "4;2;0,0,0,320,240;1,320,0,320,240" gives Split 4,
		/// FrameCount 2, and 320x240 tiles 0 at (0,0) and 1 at (320,0). Fewer than three fields
		/// leave Split and FrameCount at 0. Rectangles are read only when the count is positive and
		/// parse_frame_data_also is true; the count does not limit how many are read, and items
		/// without five integers are skipped.
		/// </summary>
		private FrameMetaData ParseFrameMetaData(string meta, bool parse_frame_data_also = true)
		{
			FrameMetaData res = new FrameMetaData();
			if (!string.IsNullOrWhiteSpace(meta))
			{
				string[] frame_meta = meta.Split(';');

				if (frame_meta.Length > 2)
				{
					int tmp_int = 0;
					if (int.TryParse(frame_meta[0], out tmp_int))
					{
						res.Split = tmp_int;
						if (int.TryParse(frame_meta[1], out tmp_int))
						{
							res.FrameCount = tmp_int;
						}
					}
					if (res.FrameCount > 0 && parse_frame_data_also)
					{
						for (int i = 2; i < frame_meta.Length; i++)
						{
							string[] frame_meta_item = frame_meta[i].Split(',');
							if (frame_meta_item.Length == 5)
							{
								// parse int to each item & add to List(Rectangle) or Dict
								int k;
								int x;
								int y;
								int w;
								int h;
								if (int.TryParse(frame_meta_item[0], out tmp_int))
								{
									k = tmp_int;
									if (int.TryParse(frame_meta_item[1], out tmp_int))
									{
										x = tmp_int;
										if (int.TryParse(frame_meta_item[2], out tmp_int))
										{
											y = tmp_int;
											if (int.TryParse(frame_meta_item[3], out tmp_int))
											{
												w = tmp_int;
												if (int.TryParse(frame_meta_item[4], out tmp_int))
												{
													h = tmp_int;

													Rectangle r = new Rectangle(x, y, w, h);
													// A repeated tile index makes Dictionary.Add throw.
													res.Frames.Add(k, r);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return res;
		}
	}
}
