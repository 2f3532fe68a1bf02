namespace ValriRen.Utilities.File
{
    using System;
    using System.IO;

    /// <summary>
    /// Failures return false and leave the exception text in ErrorMessage. A later success does not
    /// clear it, so read it only after a false result.
    /// </summary>
    public class TextFile
    {
        private string _ErrorMessage;

        /// <summary>
        /// Message returned in the event of an error
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this._ErrorMessage;
            }
            set
            {
                this._ErrorMessage = value;
            }
        }

        /// <summary>
        /// Reads the contents of a text file
        /// </summary>
        /// <param name="filename">Filename to read</param>
        /// <param name="contents">Returned byref contents of the file</param>
        /// <returns>True if the file was read successfully</returns>
        public bool ReadAll(string filename, out string contents)
        {
            // If reading fails partway, contents keeps the lines read before the error.
            contents = string.Empty;
            bool ret_val = true;

            try
            {
                // With no byte order mark present, the file is decoded as UTF-8.
                using(StreamReader reader = new StreamReader(filename))
                {
                    string line;
                    // Read lines from the file until the end of 
                    // the file is reached.
                    while((line = reader.ReadLine()) != null)
                    {
                        // Every line gets Environment.NewLine, including the last one. A file
                        // without a trailing newline therefore gains one, and bare "\n" endings
                        // become the platform newline.
                        contents += line + Environment.NewLine;
                    }
                }
            }
            catch(Exception e)
            {
                _ErrorMessage = e.Message;
                ret_val = false;
            }

            return ret_val;
        }


        /// <summary>
        /// Writes the contents of a file
        /// </summary>
        /// <param name="filename">Filename to save</param>
        /// <param name="contents">Contents to save to the file</param>
        /// <returns>True if the file was written successfully</returns>
        public bool WriteAll(string filename, string contents)
        {
            bool ret_val = true;

            try
            {
                // Creates the file or overwrites an existing one, writing UTF-8 without a byte
                // order mark.
                using(StreamWriter writer = new StreamWriter(filename))
                {
                    writer.Write(contents);
                }
            }
            catch(Exception e)
            {
                _ErrorMessage = e.Message;
                ret_val = false;
            }

            return ret_val;
        }
    }
}
