using System;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.Database
{
    /// <summary>
    /// A store of buffered video data files, read oldest first.
    /// </summary>
    public interface IVideoBufferTable
    {
        long Add(BasicPropertyBag image_properties);
        void Delete(long key);
        BasicPropertyBag FindNext();
        Int64 GetRecordCount();
    }
}
