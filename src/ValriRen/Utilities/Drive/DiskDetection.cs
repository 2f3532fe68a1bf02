namespace ValriRen.Utilities.Drive
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Turns WM_DEVICECHANGE messages forwarded from a form's WndProc into DiskInserted and
    /// DiskEjected events. Each event is raised on a new thread, so handlers must marshal any
    /// control access back to the UI thread.
    /// </summary>
    public class DiskDetection
    {
        // 0x0219 device state has changed
        const int WM_DEVICECHANGE = 537;
        // 0x8000 - a device or piece of media has been inserted
        const int DBT_DEVICEARRIVAL = 32768;
        // 0x8004:	A device or piece of media has been removed.
        const int DBT_DEVICEREMOVECOMPLETE = 32772;

        /// <summary>
        /// Field order and widths must follow the volume broadcast header that LParam points to.
        /// Reordering them shifts where UnitMask and Flags are read from.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_VOLUME
        {
            public UInt32 Size;
            public UInt32 DeviceType;
            public UInt32 Reserved;
            public UInt32 UnitMask;
            public UInt32 Flags;
        };
        /// <summary>
        /// Set when media changed in a drive that already exists, such as a disc; clear for a newly
        /// attached volume.
        /// </summary>
        const UInt32 DBTF_MEDIA = 0x0001;
        enum DeviceTypes : uint
        {
            DBT_DEVTYP_OEM = 0x00000000,
            DBT_DEVTYP_DEVNODE = 0x00000001,
            DBT_DEVTYP_VOLUME = 0x00000002,
            DBT_DEVTYP_PORT = 0x00000003,
            DBT_DEVTYP_NET = 0x00000004,
        };

        /// <summary>
        /// Event delegate for drive removed
        /// </summary>
        public event DiskEjectedDelegate DiskEjected;

        /// <summary>
        /// Event delegate for drive detected
        /// </summary>
        public event DiskInsertedDelegate DiskInserted;

        DriveType _detect_drive_type;

        /// <summary>
        /// Drive type to detect. Default is CD.
        /// </summary>
        public DriveType DetectDriveType
        {
            get
            {
                return _detect_drive_type;
            }
            set
            {
                _detect_drive_type = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DiskDetection()
        {
            // Until DetectDriveType is changed, only CD and DVD drives raise events.
            _detect_drive_type = DriveType.CDRom;
        }

        /// <summary>
        /// Filters the window messages for device change messages.
        /// Call this routine from within a Form class WndProc override
        /// </summary>
        /// <param name="message">Message to scan</param>
        public void FilterWndProcMessage(ref Message message)
        {
            if(message.Msg == WM_DEVICECHANGE)
            {
                DriveInfo drive_info;

                switch(message.WParam.ToInt32())
                {
                    case DBT_DEVICEARRIVAL:

                        //Check whether a disk drive was inserted
                        if(GetDrive(message.LParam, out drive_info, _detect_drive_type))
                        {
                            // A separate thread lets WndProc return at once instead of waiting on
                            // slow handlers.
                            Thread thread = new Thread(new ParameterizedThreadStart(DoDiskInserted));
                            thread.Start(drive_info);
                        }
                        break;

                    case DBT_DEVICEREMOVECOMPLETE:

                        // After removal the drive root is gone, so DriveInfo reports
                        // NoRootDirectory rather than Removable. A Removable watch is switched to
                        // that value for this one lookup and then switched back.
                        if(_detect_drive_type == DriveType.Removable)
                        {
                            _detect_drive_type = DriveType.NoRootDirectory;
                        }
                        if(GetDrive(message.LParam, out drive_info, _detect_drive_type))
                        {
                            Thread thread = new Thread(new ParameterizedThreadStart(DoDiskEjected));
                            thread.Start(drive_info);
                        }
                        if(_detect_drive_type == DriveType.NoRootDirectory)
                        {
                            _detect_drive_type = DriveType.Removable;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Calls the disk inserted event
        /// </summary>
        /// <param name="drive_info">Drive being inserted</param>
        private void DoDiskInserted(object drive_info)
        {
            // The thread argument is always the DriveInfo passed to Start.
            DriveInfo driveInfo = (DriveInfo)drive_info;

            // With no subscribers the event field is null.
            if(DiskInserted != null)
            {
                DiskInserted(driveInfo);
            }
        }

        /// <summary>
        /// Calls the drive dismounted event
        /// </summary>
        /// <param name="drive_info">Drive being fully removed</param>
        private void DoDiskEjected(object drive_info)
        {
            DriveInfo driveInfo = (DriveInfo)drive_info;

            // Raise an event
            if(DiskEjected != null)
            {
                DiskEjected(driveInfo);
            }
        }

        /// <summary>
        /// Gets the volume drive described by a device change message if it matches the requested drive type
        /// </summary>
        /// <returns>True if a matching drive was found</returns>
        private bool GetDrive(IntPtr lParam, out DriveInfo drive_info, DriveType detect_drive_type)
        {
            string lpszDrive;
            bool found = false;

            drive_info = null;
            lpszDrive = string.Empty;

            DEV_BROADCAST_VOLUME lpdbv = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_VOLUME));
            if(lpdbv.DeviceType == (uint)DeviceTypes.DBT_DEVTYP_VOLUME)
            {
                // Both branches resolve the drive the same way, so disc changes and new volumes
                // are treated alike.
                if((lpdbv.Flags & DBTF_MEDIA) == 1) // This is likely a new insert of a disc or media card
                {
                    // Only the lowest set letter is used, so a message covering several volumes
                    // reports one drive. For example, a UnitMask of 0x14 (bits 2 and 4) yields
                    // 'C'.
                    lpszDrive = FirstDriveFromMask(lpdbv.UnitMask).ToString();
                    DriveInfo drivebeingupdated = new DriveInfo(lpszDrive);
                    if(drivebeingupdated.DriveType == detect_drive_type)
                    {
                        drive_info = drivebeingupdated;
                        found = true;
                    }
                }
                else
                    if((lpdbv.Flags & DBTF_MEDIA) == 0)
                    {
                        lpszDrive = FirstDriveFromMask(lpdbv.UnitMask).ToString();
                        DriveInfo drivebeingupdated = new DriveInfo(lpszDrive);
                        if(drivebeingupdated.DriveType == detect_drive_type)
                        {
                            drive_info = drivebeingupdated;
                            found = true;
                        }
                    }
            }
            return found;
        }

        /// <summary>
        /// Gets the drive letter from a bitmask
        /// </summary>
        /// <param name="unitMask">Bitmask to scan</param>
        /// <returns>Drive as a character</returns>
        private char FirstDriveFromMask(UInt32 unitMask)
        {
            char i;

            // Bit 0 stands for A and bit 25 for Z. A mask with none of these bits set ends with i
            // at 26, which gives '[' rather than a drive letter.
            for(i = (char)0; i < 26; i++)
            {
                if((unitMask & 0x1) == 0x1)
                {
                    break;
                }
                unitMask = unitMask >> 1;
            }

            // 65 is 'A', so bit 3 gives 'D'.
            return (char)(i + (char)65);
        }
    }
}
