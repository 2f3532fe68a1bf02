/*
 * Serializable settings for one virtual folder: a name mapped to a disk path, plus
 * directory-browsing, default-document and access-control flags.
 */
using System;


namespace ValriRen.Utilities.CustomTypes.HTTPServer
{
    [Serializable]
    public class VirtualFolderParameters
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool DirectoryBrowsing { get; set; }
        public string HTMLDefaultDocument { get; set; }
        public bool AccessControl { get; set; }

        /// <summary>
        /// Strings start empty rather than null, access control starts on and browsing off.
        /// </summary>
        public VirtualFolderParameters()
        {
            Name = String.Empty;
            Path = String.Empty;
            DirectoryBrowsing = false;
            HTMLDefaultDocument = String.Empty;
            AccessControl = true;
        }
    }
}
