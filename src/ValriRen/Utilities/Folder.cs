namespace ValriRen.Utilities
{
    public static class Folder
    {
        /// <summary>
        /// True when the path names an existing folder (not a file).
        /// </summary>
        public static bool IsFolder(this string path)
        {
            return System.IO.Directory.Exists(path);
        }
    }
}
