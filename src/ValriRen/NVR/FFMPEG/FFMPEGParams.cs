/*
 * Builds the ffmpeg argument string from two option dictionaries plus an input and an output
 * location. Input options come first, then -i with the input, then output options, then the output
 * target. A key becomes -key, and an empty value yields a bare flag. A null value or a blank key
 * drops the entry. Callers fill the dictionaries and locations, then call GetCommandLine when they
 * start the process.
 */
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.FFMPEG
{
    [Serializable]
    public class FFMPEGParams
    {
        /// <summary>
        /// Options placed before -i. The key "i" is special: its value replaces InputSource as the
        /// input and is written unquoted.
        /// </summary>
        public Dictionary<string, string> InputModifier { get; set; }

        public Dictionary<string, string> OutputModifier { get; set; }

        public string OutputTarget { get; set; }

        public string InputSource { get; set; }

        public FFMPEGParams()
        {
            InputModifier = new Dictionary<string, string>();
            OutputModifier = new Dictionary<string, string>();
            //Default
            OutputTarget = string.Empty;
            InputSource = string.Empty;

        }
        public string GetCommandLine()
        {
            string result = string.Empty;

            // Set when InputModifier holds the key "i". That entry is not emitted as an ordinary
            // option but becomes the input itself.
            bool IsCustomInputModifier = false;
            foreach (KeyValuePair<string, string> flagandvalue in InputModifier)
            {
                if (!string.IsNullOrWhiteSpace(flagandvalue.Key))
                {
                    if (flagandvalue.Key != "i")
                    {
                        if (flagandvalue.Value != null)
                        {
                            // Separators go only between entries, so when InputModifier yields
                            // nothing the result starts with a space before -i.
                            if (!string.IsNullOrEmpty(result))
                            {
                                result += " ";
                            }

                            if (flagandvalue.Value == String.Empty)
                            {
                                result += "-" + flagandvalue.Key;
                            }
                            else
                            {
                                result += "-" + flagandvalue.Key + " " + flagandvalue.Value;
                            }
                        }
                    }
                    else
                    {
                        IsCustomInputModifier = true;
                    }

                }
            }
            if (IsCustomInputModifier)
            {
                // The custom input is appended unquoted, so any quoting it needs must be part of
                // the value.
                result += " -i " + InputModifier["i"];
            }
            else
            {
                // The literal "pipe:" is left unquoted so ffmpeg reads its standard input. Any
                // other source is wrapped in double quotes so paths with spaces stay one argument.
                if ( InputSource == "pipe:")
                {
                    result += " -i pipe:";
                }
                else
                {
                    result += " -i \"" + InputSource + "\"";
                }
                
            }

      
            foreach (KeyValuePair<string, string> flagandvalue in OutputModifier)
            {
                if (!string.IsNullOrWhiteSpace(flagandvalue.Key))
                {
                    if (flagandvalue.Value != null)
                    {
                        if (!string.IsNullOrEmpty(result))
                        {
                            result += " ";
                        }

                        // Same rule as the input loop: an empty value produces a bare flag such as
                        // -an, and otherwise -key value is written, e.g. {vcodec: mpeg4} gives
                        // -vcodec mpeg4.
                        result += "-" + flagandvalue.Key + (string.IsNullOrEmpty(flagandvalue.Value) ? string.Empty : " ") + flagandvalue.Value;
                    }
                }
            }
            // A target of "-" stays bare so ffmpeg writes to standard output. Any other target is
            // quoted, including an empty one, which gives "" on the command line.
            if (OutputTarget == "-")
            {
                result += " " + OutputTarget;
            }
            else
            {
                result += " \"" + OutputTarget + "\"";
            }
            return result;
        }
    }
}
