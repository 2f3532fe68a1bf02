using ValriRen.NVR.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using WebServices;

namespace ValriRen.NVR.ONVIF
{
	public class Video
	{
		/// <summary>
		/// Read the video configuration properties for each channel and apply the new streaming config (fps and resolution)
		/// </summary>
		/// <param name="device">Capture device to configure video properties (Channel, QueryPaths, User, Password)</param>
		/// <param name="fps">Fps</param>
		/// <param name="resolution">Resolution</param>
		/// <returns>true when OK, false otherwise</returns>
		public bool SetConfiguration(DeviceDiscovery.CaptureDevice device, int fps, string resolution)
		{
			Device dev_channel;
			Media media_channel;
			Profile[] profiles;
			bool result = _onvif.GetDeviceChannel(device, out dev_channel, out media_channel, out profiles);
			if (result)
			{
				int failed = 0;
				foreach (Profile profile in profiles)
				{
					if (!SetConfiguration(media_channel, profile, fps, resolution))
						failed++;
				}
				// True when at least one profile was updated; an empty profile array gives 0 < 0,
				// so false.
				result=(failed < profiles.Length);
			}
			return result;
		}

		/// <summary>
		/// Retrieve the video configuration properties and validate it against the user requests.
		/// If the encoding configuration is available and the user selected options are valid then it set the video configuration.
		/// </summary>
		/// <param name="media_channel">MediaBinding of the device</param>
		/// <param name="profile">Profile</param>
		/// <param name="set_fps">Requested Fps</param>
		/// <param name="set_resolution">Requested resolution</param>
		/// <returns>true when OK, false otherwise</returns>
		public bool SetConfiguration(Media media_channel, Profile profile, int set_fps, string set_resolution)
		{
			VideoEncoderConfigurationOptions encoding_opts;

			bool result = _onvif.GetVideoEncodingConfigurations(media_channel, profile, out encoding_opts);
			if (result)
				result = (encoding_opts.H264 != null);
			if (result)
			{
				List<string> list_resolutions = ParseResolutions(encoding_opts.H264.ResolutionsAvailable);
				List<int> list_framerates = ParseFrameRates(encoding_opts.H264.FrameRateRange);

				int resolution_index;
				// Requests are snapped to what the device reports, e.g. 30 fps with range 1..25
				// becomes 25.
				set_resolution = General.GetClosestResolution(set_resolution, list_resolutions, out resolution_index);
				set_fps = General.GetClosestInt(set_fps, list_framerates);

				// This edits the profile object in place; the frame rate is applied even if the
				// resolution cannot be parsed.
				profile.VideoEncoderConfiguration.RateControl.FrameRateLimit = set_fps;

				Size res;
				bool res_ok = General.TryParseResolution(set_resolution, out res);
				// On a parse failure the current resolution is kept and the frame rate is still
				// sent.
				if (res_ok)
				{
					profile.VideoEncoderConfiguration.Resolution.Height = res.Height;
					profile.VideoEncoderConfiguration.Resolution.Width = res.Width;
				}

				try
				{
					// True sets ForcePersistence, asking the device to keep the change across
					// reboots.
					media_channel.SetVideoEncoderConfiguration(profile.VideoEncoderConfiguration, true);
				}
				catch (System.Exception ex)
				{
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Parse an IntRange
		/// </summary>
		/// <param name="range">IntRange to parse</param>
		/// <returns>A list of integers steps 1</returns>
		private List<int> ParseFrameRates(IntRange range)
		{
			List<int> result = new List<int>();

			// Both ends are included: Min 1, Max 30 gives 30 entries; Min above Max gives an empty
			// list.
			for (int i = range.Min; i <= range.Max; i++)
				result.Add(i);

			return result;
		}

		/// <summary>
		/// Parse the video resolutions
		/// </summary>
		/// <param name="resolutions"></param>
		/// <returns>A list of string </returns>
		private List<string> ParseResolutions(VideoResolution[] resolutions)
		{
			List<string> result = new List<string>();

			foreach (VideoResolution dim in resolutions)
			{
				// Strings take the "WidthxHeight" form, e.g. "1920x1080".
				result.Add(dim.Width.ToString() + "x" + dim.Height.ToString());
			}

			return Utilities.General.SortResolutionsAscending(result);
		}

		private ONVIFTools _onvif = new ONVIFTools();
	}
}
