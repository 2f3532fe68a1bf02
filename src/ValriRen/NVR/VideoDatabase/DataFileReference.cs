/*
 * Holds a camera number, a file name, a reference ID and that file's frame index table as
 * serializable settable properties.
 */
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;
namespace ValriRen.NVR.VideoDatabase
{
  [Serializable()]
  public class DataFileReference
  {
    public int CameraID { get; set; }
    public string Filename { get; set; }
    public long ReferenceID { get; set; }
    public VideoFileFrameIndexTable Index {get;set;}
  }
}
