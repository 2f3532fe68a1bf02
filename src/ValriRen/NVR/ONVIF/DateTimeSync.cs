/*
 * Holds one timestamp, starting at the local time of construction, which callers can replace and
 * read back.
 */
using System;

namespace ValriRen.NVR.ONVIF
{
	public class DateTimeSync
	{
		private DateTime _datetime_sync = DateTime.Now;

		public DateTimeSync()
		{ 
			_datetime_sync = DateTime.Now;
		}
		
		public void Set(DateTime date)
		{ 
			_datetime_sync = date;
		}

		public DateTime Get()
		{ 
			return _datetime_sync;
		}
	}
}
