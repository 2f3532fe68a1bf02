/*
 * Unpacks an executable embedded as a manifest resource into a per-process work folder and returns
 * its path. It can later remove those folders or kill running processes with the same name.
 * ExtractFFMPEG runs all extraction under one static lock and builds the target path from the
 * configured base folder, a fixed subfolder and the current process id. A file already at that
 * path is reused. DeleteFFMPEG(string) removes one extracted copy, while DeleteFFMPEG() sweeps
 * every process subfolder under the work folder. Both extraction and the sweep take their base
 * folder from _GetExtractToFolder, so they resolve the same location.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ValriRen.NVR.FFMPEG
{
    public class FFMPEGResource : LoggingBase
    {

        enum FFMPEGConfig 
        {
            ExtractToPath = 0,
        }
       
        /// <summary>
        /// Compared by substring against the lowercased manifest resource names, and reused as the
        /// process name filter in TerminateProcess.
        /// </summary>
        String RESOURCE_NAME = "channel32.exe";
        String TEMP_SUBFOLDER = "SGFFMEG_WORK";

        static object _sync = new object();


        public FFMPEGResource()
        {

        }


        public bool ExtractFFMPEG(out String path_to_exe)
        {
            bool result = false;

            // The lock is shared by every instance, so capture engines starting together do not
            // unpack the same file at once.
            lock (_sync)
            {
                result = this._ExtractFFMPEG(out path_to_exe);
            }

            return result;
        }

        private bool _ExtractFFMPEG(out String path_to_exe)
        {
            path_to_exe = string.Empty;

            bool result = false;

            // Example: a base folder of C:\Temp\ and process id 1234 give
            // C:\Temp\SGFFMEG_WORK\1234\channel32.exe. The process id gives each running program
            // its own copy.
            string extraction_path = System.IO.Path.Combine(this._GetExtractToFolder(), TEMP_SUBFOLDER);
            extraction_path = System.IO.Path.Combine(extraction_path, Process.GetCurrentProcess().Id.ToString() );
            extraction_path = System.IO.Path.Combine(extraction_path, this.RESOURCE_NAME);
            
            // An existing file is taken as is; its content is not compared with the resource.
            result = File.Exists(extraction_path);

            this._WriteToLog(LogActivityType.Information, "Request for ffmpeg path, " + extraction_path);
            this._WriteToLog(LogActivityType.Information, "Path exists : " + result.ToString());
            
            if (result == false)
            {

                Assembly a = Assembly.GetExecutingAssembly();
                string[] resources = a.GetManifestResourceNames();

                foreach (string res in resources)
                {
                    // The first resource whose lowercased name contains the file name is used, and
                    // the break below ends the search whether or not extraction worked. If nothing
                    // matches, result stays false and path_to_exe stays empty.
                    if (res.ToLower().Contains(Path.GetFileName(extraction_path)))
                    {
                        string filepath = Path.GetDirectoryName(extraction_path);

                        try
                        {
                            // An existing directory is not an error here; any other failure leaves
                            // result false and skips the remaining steps for this resource.
                            Directory.CreateDirectory(filepath);
                            result = true;
                        }
                        catch (Exception) 
                        { 

                        }

                        FileInfo fo = null;
                        if (result)
                        {

                            fo = new FileInfo(extraction_path);

                            // Removes a file that appeared after the existence check, since
                            // OpenWrite opens without truncating and would leave trailing bytes of
                            // a longer file.
                            if (fo.Exists)
                            {
                                result = false;

                                try
                                {
                                    fo.Delete();
                                    result = true;
                                }
                                catch (Exception ex)
                                {
                                    this._WriteToLog(LogActivityType.Error, "Failed to delete existing file : " + extraction_path);
                                    this._WriteToLog(LogActivityType.Error, ex.Message);
                                }
                            }
                        }


                        if (result)
                        {
                            try
                            {
                                result = false;
                                using (FileStream fsout = fo.OpenWrite())
                                {
                                    using (Stream stream = a.GetManifestResourceStream(res))
                                    {

                                        byte[] bytes = new byte[4096];
                                        int length;
                                        while ((length = stream.Read(bytes, 0, 4096)) > 0)
                                        {
                                            fsout.Write(bytes, 0, length);
                                        }

                                        fsout.Close();
                                        stream.Close();

                                        result = true;
                                        // path_to_exe is set only after the whole copy completes,
                                        // so a failed copy returns an empty path.
                                        path_to_exe = extraction_path;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                this._WriteToLog(LogActivityType.Error , "Resource extraction failed : " + ex.Message);
                            }
                        }

                        break;
                    }
                }


                if (result)
                {
                    // The final result depends on the file actually being on disk after the copy.
                    result = System.IO.File.Exists(path_to_exe);
                    this._WriteToLog(LogActivityType.DebugData, "Resource extraction successful.");
                }
            }
            else
            {
                path_to_exe = extraction_path;
            }
            
            return result;
        }

        public void DeleteFFMPEG(string path_to_exe)
        {
            try
            {
                File.Delete(path_to_exe);
                // Directory.Delete without recursion throws if the folder still holds other files;
                // that error is logged and not rethrown.
                Directory.Delete(Path.GetDirectoryName(path_to_exe));
            }
            catch (Exception ex)
            {
                this._WriteToLog(LogActivityType.Error , "DeleteFFMPEG failed to delete : " + path_to_exe + ", " + ex.Message);
            }

        }

        public void DeleteFFMPEG()
        {
            int x = 0;

            // Sweeps every process-id folder under the work folder, not just this process's, so
            // copies belonging to other running instances are removed too.
            string work_folder = System.IO.Path.Combine(this._GetExtractToFolder(), TEMP_SUBFOLDER);

            try
            {
                string[] folder_list = Directory.GetDirectories(work_folder);

                for (int y = 0; y < folder_list.Length; y++)
                {
                
                    DirectoryInfo dir01 = new DirectoryInfo(folder_list[y]);

                    // Only files directly inside each folder are deleted. The first exception ends
                    // the whole sweep, so x counts only folders fully removed before it.
                    foreach (FileInfo file in dir01.GetFiles())
                    {
                        file.Delete();
                    }

                    Directory.Delete(folder_list[y]);
                    x++;
                }
            }
            catch (Exception ex )
            {
                this._WriteToLog(LogActivityType.Error , "DeleteFFMPEG failed, " + ex.Message);
            }

            this._WriteToLog(LogActivityType.Information , "Deleted " + x.ToString() + " folders in : " + work_folder);
        }
        public void TerminateProcess()
        {
            Process[] allActiveprocess = Process.GetProcesses();
            int x = 0;

            for (int y = 0; y < allActiveprocess.Length; y++)
            {
                // ProcessName has no extension, so the second test against the bare name is what
                // matches an extracted copy; the first test only matches names that contain the
                // full file name. Every matching process on the machine is killed, not only ones
                // started here.
                if (allActiveprocess[y].ProcessName.IndexOf(RESOURCE_NAME , 0 , StringComparison.CurrentCultureIgnoreCase) > -1 ||
                    allActiveprocess[y].ProcessName.ToLower() == Path.GetFileNameWithoutExtension(RESOURCE_NAME).ToLower() )
                {
                    try
                    {
                        allActiveprocess[y].Kill();
                        x++;
                    }
                    catch (Exception ex)
                    {
                        this._WriteToLog(LogActivityType.Error , "Failed to terminate : " + allActiveprocess[y].ProcessName + ", " + ex.Message);
                        
                    }
                }
            }

            // The count is logged at Error level even when it is zero.
            this._WriteToLog(LogActivityType.Error , "Terminated " + x.ToString() + " " + RESOURCE_NAME + " processes");
        }

        private string _GetExtractToFolder()
        {
            string result = string.Empty;

            ApplicationConfigurationStorage<string> ffmpeg_config = new ApplicationConfigurationStorage<string>();

            // Reads the "extractto" value of the "ffmpeg" section; an empty or whitespace value
            // falls back to the system temp path.
            result = ffmpeg_config.Get<string>("ffmpeg", "extractto", string.Empty);
            if (string.IsNullOrWhiteSpace(result))
            {
                result = System.IO.Path.GetTempPath();
            }

            return result;
        }
    }
}
