/*
 * Holds the web server's port, connection timeout and list of virtual folders, and looks folders
 * up by name. Contains and GetIndex do the same scan, lowercasing only the stored name. RootFolder
 * calls Contains and then scans again for the path. When no root entry exists, it appends a
 * default one to the list, so reading RootFolder can change FolderParameters.
 */
using System;
using System.Collections.Generic;

namespace ValriRen.Utilities.CustomTypes.HTTPServer
{
    [Serializable]
    public class WebServerConfiguration
    {
        public List<VirtualFolderParameters> FolderParameters { get; set; }
        public int Port { get; set; }
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// Kept lowercase because every lookup compares against lowercased stored names.
        /// </summary>
        public string ROOT_FOLDER_NAME = "root";
        public WebServerConfiguration()
        {
            FolderParameters = new List<VirtualFolderParameters>();
            Port = 80;
            ConnectionTimeout = 150;
        }

        public bool Contains(string virtual_name)
        {
            bool result = false;
            for (int i = 0; i < FolderParameters.Count; i++)
            {
                if (FolderParameters[i] != null)
                {
                    // Only the stored name is lowercased, so virtual_name must already be
                    // lowercase: a stored "Root" matches "root" but never "Root".
                    if (FolderParameters[i].Name.ToLower() == virtual_name)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the position of the first match, or -1 when nothing matches or the list is
        /// empty; null entries are skipped but still count toward the index.
        /// </summary>
        public int GetIndex(string virtual_name)
        {
            int result = -1;
            for (int i = 0; i < FolderParameters.Count; i++)
            {
                if (FolderParameters[i] != null)
                {
                    if (FolderParameters[i].Name.ToLower() == virtual_name)
                    {
                        result = i;
                        break;
                    }
                }
            }
            return result;

        }

        public string RootFolder
        {
            get
            {
                string root_folder = String.Empty;
                bool root_exists = Contains(ROOT_FOLDER_NAME);
                if (root_exists)
                {
                    // There is no break here, so if several entries are named root, the last one's
                    // Path is returned.
                    for (int i = 0; i < FolderParameters.Count; i++)
                    {
                        if (FolderParameters[i] != null && FolderParameters[i].Name.ToLower() == ROOT_FOLDER_NAME)
                        {
                            root_folder = FolderParameters[i].Path;
                        }
                    }
                }
                else // add it automatically
                {
                    // This getter has a side effect: it appends a root entry with a hard-coded
                    // path, so later reads find that entry instead of adding another.
                    VirtualFolderParameters root = new VirtualFolderParameters();
                    root.AccessControl = true;
                    root.DirectoryBrowsing = false;
                    root.Name = ROOT_FOLDER_NAME;
                    root.Path = @"c:\wwww";

                    FolderParameters.Add(root);
                    root_folder = root.Path;
                }
                return root_folder;
            }
        }
    }
}
