using System;
using System.IO;
using EagleEyesPlayback_Interop.SDK;

namespace EagleEyesPlayback_Interop
{
    /// <summary>
    /// Downloads a recorder's recording into .avc files through EagleEyesPlayback.dll without showing it (047's
    /// backup queue): Open starts the download, Progress follows the library's download messages up to 100, Close
    /// ends it.
    /// </summary>
    public class CQEagleEyes_Dwonload
    {
        private IntPtr m_Obj = IntPtr.Zero;
        // Kept in a field: the library calls it for as long as the download runs.
        private CQEagleEyesPlayback.DownloadMessageDelegate m_DownloadMessageDelegate;

        public CQEagleEyes_Dwonload()
        {
            m_DownloadMessageDelegate = new CQEagleEyesPlayback.DownloadMessageDelegate(OnDownloadMessgae);
        }

        /// <summary>
        /// Percent of the download done.
        /// </summary>
        public int Progress { get; private set; }

        public bool Open(OpenData opendata)
        {
            Close();
            Progress = 0;
            FileInfo fi = new FileInfo(opendata.download_avc);
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }
            m_Obj = CQEagleEyesPlayback.CQEagleEyePlayback_Create();
            return CQEagleEyesPlayback.CQEagleEyePlayback_OpenPlayback_Download(m_Obj, opendata, new OpenData_Snapshot(), m_DownloadMessageDelegate, false);
        }

        private void OnDownloadMessgae(IntPtr obj, int lParam2, string message, int download_progress)
        {
            // Codes 1 to 3 end the recording, as they end UserControl1's playback.
            Progress = (lParam2 >= 1 && lParam2 <= 3) ? 100 : download_progress;
        }

        public void Close()
        {
            if (m_Obj != IntPtr.Zero)
            {
                CQEagleEyesPlayback.CQEagleEyePlayback_Close(m_Obj);
                CQEagleEyesPlayback.CQEagleEyePlayback_Destory(m_Obj);
                m_Obj = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Deletes the .avc files of a download: the pieces named after the file (name*.avc), as 047's AVI
        /// conversion finds them.
        /// </summary>
        public static void DeleteAVCFile(string file)
        {
            FileInfo fi = new FileInfo(file);
            if (fi.Directory.Exists)
            {
                foreach (string avc in Directory.GetFiles(fi.DirectoryName, Path.GetFileNameWithoutExtension(fi.Name) + "*.avc"))
                {
                    File.Delete(avc);
                }
            }
        }
    }
}
