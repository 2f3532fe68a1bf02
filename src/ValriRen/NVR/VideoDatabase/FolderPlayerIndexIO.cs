using System;
using System.Collections.Generic;
using System.IO;
using ValriRen.NVR.Database;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities.XML.Binary;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// This I/O class encapsulates the IO of the index that is needed to open an isolated folder in FolderPlayer
    /// </summary>
    public class FolderPlayerIndexIO
    {
        /// <summary>
        /// A helper class for encapsulating all the tables needed in Player.FolderPlayer
        /// </summary>
        public class FolderPlayerIndex
        {
            /// <summary>
            /// Actual datafiles etc, keyed off their checksum
            /// </summary>
            public Dictionary<long, DataFileReference> DatafileReferences { get; set; }

            /// <summary>
            /// The collection of tables
            /// </summary>
            public DayTableCollection DayTables { get; set; }

            /// <summary>
            /// The records of the DayTable elements. Keyed off their instance GUID
            /// </summary>
            public Dictionary<long, DayTable> DayTableRecords { get; set; }

            /// <summary>
            /// The string/int mapping of the camera names. Keyed off camera number
            /// </summary>
            public Dictionary<int, string> CameraNames { get; set; }

            /// <summary>
            /// Collection of application level data in BasicPropertyBag costume
            /// </summary>
            public BasicPropertyBag ExtendedData { get; set; }


            /// <summary>
            /// Default constructor. Initializes all internal objects
            /// </summary>
            public FolderPlayerIndex()
            {
                // A new index starts with no null collections. Load then replaces them with the
                // stored values.
                DatafileReferences = new Dictionary<long, DataFileReference>();
                DayTables          = new DayTableCollection();
                DayTableRecords    = new Dictionary<long, DayTable>();
                CameraNames        = new Dictionary<int, string>();
                ExtendedData       = new BasicPropertyBag();
            }
        }

        /// <summary>
        /// Writes out an isolated index file to a folder
        /// </summary>
        /// <param name="bookmark">Bookmark that was produced by search utils` IsolateSetupToFolder</param>
        /// <param name="catalog_property_bag">Catalog objects - created with IsolateFolderIndexUtility.CataloguerutilityreshapeIndex</param>
        /// <param name="target_path">Target for output</param>
        /// <returns>Returns true if method succeeds</returns>
        public static bool Write(VideoBookmark bookmark, BasicPropertyBag catalog_property_bag, string target_path)
        {
            // The caller's catalog bag is changed in place. The player entries are added to
            // whatever it already holds.
            bool  success           = false;
            var   constants         = new Constants();
            var   serializationutil = new Serialize();

            // Load reads camera names back from this same key. With none on the bookmark, an empty
            // dictionary is stored.
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, bookmark.Properties.Get(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, new Dictionary<int, string>()));
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.CREATEDBYUSER, bookmark.CreatedbyUsername);
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.NOTES,         bookmark.Notes);
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.SITENAME,      bookmark.SiteName);
            // This is the local time of writing, not part of the recorded range.
            catalog_property_bag.Set(constants.PLAYER.EXTENDEDDATAKEYS.DATECREATED,   (object)DateTime.Now);
            // Stored as display text ("<start> to <end>"), so it cannot be read back as dates
            // without parsing.
            catalog_property_bag.Set(constants.PLAYER.FOLDERPLAYER.DATE_RANGE,        bookmark.StartDate.ToString(constants.APPLICATION.DATETIMEDISPLAY.DATE_LONG_DISPLAYFORMATSTRING) + " to " + bookmark.EndDate.ToString(constants.APPLICATION.DATETIMEDISPLAY.DATE_LONG_DISPLAYFORMATSTRING));
            var extended_data = bookmark.Properties.Get(constants.PLAYER.KEY_EXTENDEDDATA, new Dictionary<string, string>());

            // Custom entries are set after the fixed ones. A custom key equal to a fixed key is
            // the value passed last to Set.
            foreach(var key in extended_data.Keys)
            {
                catalog_property_bag.Set(key, extended_data[key]);
            }

            // The index always sits at the top of target_path, which is the folder Load is later
            // given.
            success = serializationutil.ToDisk(Path.Combine(target_path, constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX), catalog_property_bag, true);

            return success;
        }

        /// <summary>
        /// Load this object from a folder
        /// </summary>
        /// <param name="folder">Folder to look in</param>
        /// <returns>Null on error, valid object on success</returns>
        public static FolderPlayerIndex Load(string folder)
        {
            // Null means the index file read gave nothing or one of the three table entries is
            // missing.
            bool              success  = false;
            FolderPlayerIndex returnvalue = null;
            var               constants = new Constants();
            var               serutil   = new Serialize();
            var               tempSPB   = (BasicPropertyBag)serutil.FromDisk(Path.Combine(folder, constants.PLAYER.FOLDERPLAYER.FILENAME_INDEX));

            success = (tempSPB != null);

            if(success)
            {
                // check for data integrity to validate this as a legit index file for isolated case
                success = tempSPB.Exists(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION) && tempSPB.Exists(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS) && tempSPB.Exists(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE);

                if(success)
                {
                    returnvalue                 = new FolderPlayerIndex();
                    returnvalue.DatafileReferences = tempSPB.Get(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE, new Dictionary<long, DataFileReference>());
                    returnvalue.DayTables       = tempSPB.Get(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION, new DayTableCollection());
                    returnvalue.DayTableRecords = tempSPB.Get(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS, new Dictionary<long, DayTable>());
                    returnvalue.CameraNames     = tempSPB.Get(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES, new Dictionary<int, string>());

                    foreach (var dfr in returnvalue.DatafileReferences.Values)
                    {
                        // Keep only the file name and rebase it on the folder being loaded, so the
                        // export still plays after being moved. For example, a stored
                        // "D:\export\cam1.dat" loaded from "E:\case" becomes "E:\case\cam1.dat".
                        dfr.Filename = Path.Combine(folder, Path.GetFileName(dfr.Filename));
                    }

                    // The table entries are removed only after they have been read above. This
                    // leaves ExtendedData with just the application data: notes, site, creator,
                    // dates and custom keys.
                    tempSPB.Remove(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DATAFILEREFERENCE);
                    tempSPB.Remove(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABLECOLLECTION);
                    tempSPB.Remove(constants.PLAYER.FOLDERPLAYER.INDEX_KEY_DAYTABELRECORDS);
                    tempSPB.Remove(constants.PLAYER.EXTENDEDDATAKEYS.CAMERANAMES);

                    returnvalue.ExtendedData.Add(tempSPB);
                    returnvalue.ExtendedData.Set("folder", folder);  // This is quite important to include, is used elsewhere
                }
            }

            return returnvalue;
        }
    }
}
