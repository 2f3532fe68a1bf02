using ValriRen.NVR.Database;
using ValriRen.Utilities;
using System;
using System.IO;

namespace ValriRen.NVR.VideoDatabase
{
  public class DayTableReaderWriter : LoggingBase, IDayTableReadWrite
  {
    /// <summary>
    /// A new storage object is built per call. Files live under the folder given to SetRootFolder.
    /// </summary>
    private ConfigurationStorage _GetDayTableStorage(string filename)
    {
      ConfigurationStorage cs = new ConfigurationStorage();
      cs.AllUsers = true;
      cs.ApplicationName = "DAYTABLES";
      cs.Filename = filename;
      cs.AutoSave = true;
      cs.BackupOnSave = true;
      cs.SetFolderName(_folder);
      cs.ErrorMessageLoggingCallBack = new ConfigurationStorage.ErrorMessageLoggingDelegate(WriteToDebugLog);
      // Reassigned so that only the file name part of filename is kept; a full path is reduced to
      // its name.
      cs.Filename = Path.GetFileName(filename);
      return cs;
    }

    private string _folder = string.Empty;

    public void SetRootFolder(string folder)
    {
      _folder = folder;  
      // A failure to create the folder is ignored; the folder name is still kept.
      try
      {
        Directory.CreateDirectory(GetFolderName());
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// get a day table from a known filename. This overload allows the calling routine to 
    /// specify a filename in known terms, which is required for the remote request button in 
    /// clients. That does not know what file to look for at the other end, (all it knows is the day requested.)
    /// </summary>
    /// <returns>the day table read from the file</returns>
    public DayTable LoadDayTable(string filename)
    {
      // Returns null for an empty name or when the storage yields no "dt" entry.
      DayTable dti = null;
      if (!string.IsNullOrEmpty(filename))
      {
        ConfigurationStorage cs = _GetDayTableStorage(filename);
        dti = cs.GetPrivate<DayTable>("dt", null);
      }
      return dti;
    }

    public bool SaveDayTable(string filename, DayTable dt)
    {
      bool ret = false;
      if (!string.IsNullOrEmpty(filename))
      {
        ConfigurationStorage cs = _GetDayTableStorage(filename);
        ret = cs.SetPrivateEx("dt", dt);
      }
      return ret;
    }

    public void DeleteDayTable(string filename)
    {
      if (!string.IsNullOrEmpty(filename))
      {
        try
        {
          if (Path.IsPathRooted(filename))
          {
            filename = Path.GetFileName(filename);
          }
          ConfigurationStorage cs = _GetDayTableStorage(filename);
          cs.DeleteFile();
        }
        catch (Exception)
        {
        }
      }
    }

    public string GetFolderName()
    {
      // The file name is only a placeholder so the storage can resolve the folder.
      string folder = _GetDayTableStorage("NOTSET.idx").GetFolderName();
      return folder;
    }
  }
}
