using System;
using System.Windows;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using ValriRen.Utilities;
using ValriRen.Utilities.Math;

namespace ValriRen.NVR.FFMPEG
{
    public static class Utility
    {


        //examples
        //frame=  660 fps=134 q=-0.0 size=N/A time=00:00:23.00 bitrate=N/A dup=630 drop=0 speed= 4.7x    
        //frame=  137 fps=136 q=-0.0 size=N/A time=00:00:00.00 bitrate=N/A dup=66 drop=1 speed=0.132x    
        //frame=  663 fps=135 q=-0.0 size=N/A time=00:00:23.10 bitrate=N/A dup=633 drop=0 speed= 4.7x   

        public static bool ParseFrameNumber(string line, out int number)
        {
            bool success = false;

            number = 0;

            // Only lines beginning with "frame=" qualify. The number is the text from the first
            // '=' up to the next 'f', the one in "fps". Example: "frame=  660 fps=134 ..." yields
            // "  660 ", trimmed to 660.
            if(!string.IsNullOrWhiteSpace(line) && line.StartsWith("frame="))
            {
                int indx = line.IndexOf('=');
                if(indx > -1)
                {
                    indx++;
                    int indx2 = line.IndexOf('f',indx);
                    if(indx2 > -1)
                    {
                        string fnum = line.Substring(indx, indx2 - indx);
                        if (!string.IsNullOrEmpty(fnum))
                        {                            
                            // Non-numeric text in that span throws FormatException rather than
                            // returning false.
                            number = Convert.ToInt32(fnum.Trim());
                            success = true;
                        }
                    }
                    
                }
            }

            return success;
        }
    }
}
