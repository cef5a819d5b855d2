/*
 * Checks an FTP server for files newer than the local copies and stages them for a later install.
 * CompareFiles lists four fixed server folders through GetFileList, which asks the server for each
 * file's timestamp through getFileModifiedDateTime. Any file that is missing locally, or whose
 * local write time is older, is fetched by DownloadServerFile into a temp staging tree and stamped
 * with the server time. A successful download sets isNewFilesAvailable, which makes CompareFiles
 * write a marker file. CopyNewerFiles then moves the staging tree over vmsPath and deletes the
 * marker. SetFTPAccount has to run first, because the host and credentials start as null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Net;

namespace CMSLiteRestart
{
    public class FTPClient
    {
        #region struct
        /// <summary>
        /// One server file entry: the name taken from the listing and the server's modified time,
        /// or DateTime.MinValue if that lookup failed.
        /// </summary>
        public struct FILE_DETAIL
        {
            public string filename;
            public DateTime fileDate;
        }

        /// <summary>
        /// Listing of one server folder. directoryname uses backslashes so it can be combined with
        /// local paths, and totalFiles counts the entries in files.
        /// </summary>
        public struct FILE_DIR
        {
            public string directoryname;
            public List<FILE_DETAIL> files;
            public int totalFiles;
        }
        #endregion

        /// <summary>
        /// Connection settings stay null until SetFTPAccount fills them in.
        /// </summary>
        string hostIP = null;
        string hostPort = null;
        string user = null;
        string pass = null;
        

        /// <summary>
        /// Path of the marker file, assigned by each CompareFiles call.
        /// </summary>
        public string savefilepath;


        /// <summary>
        /// Reset at the start of CompareFiles and set true by each download that completes.
        /// </summary>
        public bool isNewFilesAvailable = false;
        public string vmsPath = null;

        public FTPClient(string pRootPath)
        {
            // The parent of the given root path, so a root of "C:\App\Bin" gives "C:\App". Local
            // compares and the final move both work under this folder.
            vmsPath = Directory.GetParent(pRootPath).FullName;            
        }

        public void SetFTPAccount(string ip, string port, string userName, string password)
        {
            hostIP = ip;
            hostPort = port;
            user = userName;
            pass = password;
        }

        //Get files from the folder
        public FILE_DIR GetFileList(string foldername)
        {
            // The listing is read line by line, and each accepted file costs one extra timestamp
            // request to the server.
            FILE_DETAIL fileDetail;
            FILE_DIR rtnVal = new FILE_DIR();
            rtnVal.totalFiles = 0;

            try
            {
                FtpWebRequest ftp = (FtpWebRequest)System.Net.WebRequest.Create(string.Format("ftp://{0}:{1}/{2}/", hostIP, hostPort, foldername));
                ftp.UseBinary = true;
                ftp.KeepAlive = false;
                ftp.Credentials = new NetworkCredential(user, pass);
                ftp.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                FtpWebResponse response = (FtpWebResponse)ftp.GetResponse();
                StreamReader streamReader = new StreamReader(response.GetResponseStream());

                // files is only created once the server has answered, so after an early failure it
                // stays null with totalFiles 0. CompareFiles checks totalFiles before it walks the
                // list.
                rtnVal.files = new List<FILE_DETAIL>();

                string tempFolderName = foldername;
                // "VMS/tutorial" becomes "VMS\tutorial", which fits Path.Combine with local
                // Windows paths.
                if (tempFolderName.Contains("/")) tempFolderName = tempFolderName.Replace("/", "\\");

                rtnVal.directoryname = tempFolderName;                

                string line = streamReader.ReadLine();
                while (line != null)
                {
                    // In Unix-style detail listings a leading "d" marks a directory, and those
                    // lines are skipped.
                    if (!line.StartsWith("d"))
                    {
                        // The name is the last space-separated token, so "-rw-r--r-- 1 u g 120
                        // a.txt" gives "a.txt". A name that contains spaces keeps only its last
                        // word.
                        string extractedFilename = line.Split(new char[] { ' ' })[line.Split(new char[] { ' ' }).Length - 1];

                        // Rejects empty, ".", ".." and names with characters not allowed in file
                        // names. The reader must move forward before continue, or the loop would
                        // repeat the same line.
                        if (!IsPlainFileName(extractedFilename))
                        {
                            line = streamReader.ReadLine();
                            continue;
                        }

                        fileDetail = new FILE_DETAIL();
                        fileDetail.filename = extractedFilename;

                        fileDetail.fileDate = getFileModifiedDateTime(foldername, fileDetail.filename);
                        rtnVal.files.Add(fileDetail);

                        rtnVal.totalFiles++;
                    }
                    line = streamReader.ReadLine();
                }

                streamReader.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[get file list] " + ex.Message);
                Debug.WriteLine("[get file list] " + ex.StackTrace);
                Debug.WriteLine("[get file list] " + ex.Source);
            }

            // If an exception is thrown partway, the entries gathered so far are still returned.
            return rtnVal;
        }

        public DateTime getFileModifiedDateTime(string foldername, string filename)
        {
            try
            {
                FtpWebRequest reqFTP;
                reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri("ftp://" + this.hostIP + ":" + this.hostPort + "/" + foldername + "/" + filename));
                reqFTP.Credentials = new NetworkCredential(user, pass);
                reqFTP.UseBinary = true;
                reqFTP.UsePassive = true;
                reqFTP.KeepAlive = false;
                reqFTP.Method = WebRequestMethods.Ftp.GetDateTimestamp;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                DateTime lastModDate = response.LastModified;
                response.Close();
                return lastModDate;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[get file modified date time] " + ex.Message);
                Debug.WriteLine("[get file modified date time] " + ex.StackTrace);
                Debug.WriteLine("[get file modified date time] " + ex.Source);
                // A failed lookup gives MinValue. No existing local file is older than that, so
                // such a file is only downloaded when it is missing locally.
                return DateTime.MinValue;
            }
        }        

        public void CompareFiles()
        {
            Debug.WriteLine("[ftpclient] start check new file");

            // Without this reset, a flag left over from an earlier run would cause a new marker to
            // be written.
            isNewFilesAvailable = false;
            

            // delete temp folder
            string tempfolder = string.Format("{0}\\MELBETRALiteNewer\\", Path.GetTempPath());
            // Clears the earlier staging so CopyNewerFiles moves only this run's downloads.
            if (Directory.Exists(tempfolder)) Directory.Delete(tempfolder, true);

            savefilepath = string.Format("{0}\\VMS\\updateF.txt", vmsPath);

            // get files in server
            var serverFolderList = new List<FILE_DIR>();

            // 1. Root VMS folder
            serverFolderList.Add(this.GetFileList("VMS"));
            // 2. cms_4 folder
            serverFolderList.Add(this.GetFileList("VMS/Record_CMS_4"));
            // 3. RecordSetting folder
            serverFolderList.Add(this.GetFileList("VMS/RecordSetting"));
            // 4. tutorial folder
            serverFolderList.Add(this.GetFileList("VMS/tutorial"));


            foreach (var folder in serverFolderList)
            {
                // Folders whose listing failed or was empty are skipped.
                if (folder.totalFiles > 0)
                {
                    // local folder path
                    string localFolderFilePath = Path.Combine(vmsPath, folder.directoryname);

                    // run compare
                    foreach (var file in folder.files)
                    {
                        string localFilePath = Path.Combine(localFolderFilePath, file.filename);

                        if (File.Exists(localFilePath))
                        {
                            DateTime local_time = File.GetLastWriteTime(localFilePath);
                            // A negative result means the local copy is older. For example, a
                            // local 09:00 against a server 10:00 triggers a download, while equal
                            // or later times are left alone.
                            int value = DateTime.Compare(local_time, file.fileDate);

                            if (value < 0)
                            {
                                DownloadServerFile(folder.directoryname, file.filename, file.fileDate);
                            }
                        }
                        else
                        {
                            DownloadServerFile(folder.directoryname, file.filename, file.fileDate);
                        }
                    }
                }
            }

            // check new file available and write save file
            if (isNewFilesAvailable)
            {
                // The marker holds "True" plus a newline and is only written when something was
                // downloaded. Otherwise an existing marker is left as it is.
                File.WriteAllText(savefilepath, isNewFilesAvailable.ToString());
                File.AppendAllText(savefilepath, System.Environment.NewLine);
            }
        }        

        public void DownloadServerFile(string foldername, string filename, DateTime lastModifiedDate)
        {
            // Declared outside the try so the catch block can close and delete a partly written
            // file.
            FileStream writeStream = null;
            try
            {
                Debug.WriteLine("[ftpclient] start downloading server file");

                // Guards the temp path built below against names that could step out of the
                // staging folder.
                if (!IsPlainFileName(filename))
                {
                    throw new ArgumentException("Invalid file name: " + filename, "filename");
                }

                // save in temp folder
                string tempfolder = string.Format("{0}\\MELBETRALiteNewer\\{1}\\", Path.GetTempPath(), foldername);

                // check folder exists
                if (!Directory.Exists(tempfolder)) Directory.CreateDirectory(tempfolder);

                // start download file
                FtpWebRequest request = (FtpWebRequest)System.Net.WebRequest.Create(string.Format("ftp://{0}:{1}/{2}/{3}", hostIP, hostPort, foldername, filename));
                request.Credentials = new NetworkCredential(user, pass);
                request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                request.KeepAlive = false;
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                // The file lands in the staging tree under the same relative folder that
                // CompareFiles compared against, so the later move puts it in place.
                writeStream = new FileStream(tempfolder + filename, FileMode.Create);

                int Length = 2048; // 2k buffer
                Byte[] buffer = new Byte[Length];
                // Reads in 2048-byte chunks until Read returns 0 at the end of the stream.
                int bytesRead = responseStream.Read(buffer, 0, Length);
                while (bytesRead > 0)
                {
                    writeStream.Write(buffer, 0, bytesRead);
                    bytesRead = responseStream.Read(buffer, 0, Length);
                }

                responseStream.Close();
                writeStream.Close();
                response.Close();

                request = null;
                response = null;

                // update file last modified date
                File.SetLastWriteTime(tempfolder + filename, lastModifiedDate);

                // mark new file available
                isNewFilesAvailable = true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[download server file] " + ex.Message);
                Debug.WriteLine("[download server file] " + ex.StackTrace);
                Debug.WriteLine("[download server file] " + ex.Source);

                // Removes the incomplete file so that CopyNewerFiles cannot move a truncated copy
                // into place.
                if (writeStream != null)
                {
                    string partialFile = writeStream.Name;
                    try
                    {
                        writeStream.Close();
                        File.Delete(partialFile);
                    }
                    catch (Exception deleteEx)
                    {
                        Debug.WriteLine("[download server file] " + deleteEx.Message);
                    }
                }
            }
        }

        private static bool IsPlainFileName(string name)
        {
            // Used both for listed names and before downloads. A name passes only if it is
            // non-empty, not "." or "..", and has no invalid file-name characters.
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public void CopyNewerFiles()
        {
            // Same staging root that CompareFiles clears and DownloadServerFile fills.
            string tempfolder = string.Format("{0}\\MELBETRALiteNewer", Path.GetTempPath());

            if (Directory.Exists(tempfolder))
            {
                // Merges the staging tree into vmsPath and overwrites same-named files, so
                // "VMS\tutorial\x" replaces vmsPath\VMS\tutorial\x.
                Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(tempfolder, vmsPath, true);

                // delete new file marking
                string updateFile = string.Format("{0}\\VMS\\updateF.txt", vmsPath);
                // The marker is only removed when there was staging to move.
                if (File.Exists(updateFile))
                {
                    File.Delete(updateFile);
                }
            }

        }
    }
}
