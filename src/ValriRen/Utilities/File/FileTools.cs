/*
 * Replaces each character that Path.GetInvalidFileNameChars reports as invalid with a replacement
 * character; the one-argument overload passes an underscore to the two-argument one.
 */
namespace ValriRen.Utilities.File
{
    using System.Collections.Generic;
    using System.IO;

    public static class FileTools
    {
        /// <summary>
        /// Removes invalid filename characters using the default replacement of an underscore _
        /// </summary>
        /// <param name="filename">Filename to clean</param>
        /// <returns>Filename with invalid characters replaced</returns>
        public static string RemoveInvalidFileNameChars(string filename)
        {
            string clean_filename = FileTools.RemoveInvalidFileNameChars(filename, '_');
            return clean_filename;
        }

        public static string RemoveInvalidFileNameChars(string filename, char replacement)
        {
            // A null or empty filename is returned unchanged.
            if(!string.IsNullOrEmpty(filename))
            {
                System.Char[] invalidchars = Path.GetInvalidFileNameChars();
                List<char> list = new List<char>(invalidchars);

                for(int i = 0; i < filename.Length; i++)
                {
                    if(list.Contains(filename[i]))
                    {
                        // Replace swaps every occurrence of this character, not only position i,
                        // and keeps the length the same, so the index stays aligned.
                        filename = filename.Replace(filename[i], replacement);
                    }
                }
            }
            return filename;
        }
    }
}
