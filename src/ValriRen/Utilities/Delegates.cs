using System.IO;

namespace ValriRen.Utilities
{
    /// <summary>
    /// Progress of BinaryFile's copy: percent done, file size, bytes copied, the last buffer; set
    /// cancel to stop.
    /// </summary>
    public delegate void CopyProgressDelegate(int percent, long size, long copied, byte[] buffer, ref bool cancel);

    public delegate void DiskInsertedDelegate(DriveInfo drive);

    public delegate void DiskEjectedDelegate(DriveInfo drive);
}
