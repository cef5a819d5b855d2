/*
 * Deletes recorded play files listed in a play-file database and removes their rows.
 * DeletePlayFileManager opens the database at name, marks entries as deletable and deletes each
 * listed file that exists. It removes the file's folder when no .mp4 files remain there, then
 * drops the row; with streamkey -1 it also clears deletable events and their images. alldelete
 * turns false when any step fails, while the return value is false only when the outer work
 * throws.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Collections.Generic;
//

namespace QRecordComponent.Remove
{
    public class CQRecordRemove
    {
        public bool DeletePlayFileManager(string name, int streamkey, out bool alldelete)
        {
            alldelete = true;
            bool result = true;
            DB.CQPlayFileManager m_PlayFileManager = new DB.CQPlayFileManager();
            try
            {
                m_PlayFileManager.Open(name);
                List<DB.Define.CQPlayFileMangerData> deletelist;
                m_PlayFileManager.GetAllPlayFile(out deletelist,streamkey);
                // A streamkey of -1 marks every play file deletable; otherwise, when entries
                // exist, events are marked up to the End of the last entry returned.
                if (streamkey == -1)
                {
                    m_PlayFileManager.UpdateAllCanDelete();
                }
                else if (deletelist.Count > 0)
                {
                    m_PlayFileManager.UpdateEventCanDelete(true, deletelist.Last().End,true);
                }
                foreach (DB.Define.CQPlayFileMangerData data in deletelist)
                {
                    if (File.Exists(data.File))
                    {
                        bool d;
                        // DeletePlayFile always reports true, so every existing file goes on to be
                        // deleted here.
                        this.DeletePlayFile(data.File, out d);
                        if (d)
                        {
                            try
                            {
                                if (File.Exists(data.File))
                                {
                                    File.Delete(data.File);
                                }
                                // The row is removed only when the folder step succeeds; files
                                // already missing from disk keep their rows.
                                if (DeleteStreamFolder(data.File))
                                {
                                    m_PlayFileManager.DeleteFromPlayFile(data.File);
                                }
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message);
                                alldelete = false;
                            }
                        }
                    }
                }
                // Events marked deletable are removed, deleting their ImageL file first when it
                // exists; a failed delete keeps the row and clears alldelete.
                if (streamkey == -1)
                {
                    m_PlayFileManager.UpdateEventCanDelete(true);
                    List<DB.Define.CQEventManagerData> eventfiles;
                    m_PlayFileManager.GetEventFromCanDelete(out eventfiles, true, -1);
                    foreach (DB.Define.CQEventManagerData data in eventfiles)
                    {
                        if (File.Exists(data.ImageL))
                        {
                            try
                            {
                                File.Delete(data.ImageL);
                                m_PlayFileManager.DeleteEvent(data.Key);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message);
                                alldelete = false;
                            }
                        }
                        else
                        {
                            m_PlayFileManager.DeleteEvent(data.Key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                result = false;
                alldelete = false;
            }
            finally
            {
                m_PlayFileManager.Close();
                m_PlayFileManager.Dispose();
                m_PlayFileManager = null;
            }
            // Forces a collection and waits for finalizers only after a fully successful run.
            if (alldelete)
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            return result;
        }
        /// <summary>
        /// Deletes the image's folder with all its contents once it holds no .jpg files; returns
        /// false if that throws.
        /// </summary>
        private bool DeleteEventImageFolder(string imagename)
        {
            bool result = true;
            try
            {
                FileInfo info = new FileInfo(imagename);
                if (Directory.Exists(info.DirectoryName) && Directory.GetFiles(info.DirectoryName, "*.jpg").Length == 0)
                {
                    Directory.Delete(info.DirectoryName, true);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Trace.WriteLine(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Deletes a play file's folder with everything in it once it holds no .mp4 files, so a
        /// folder left with only files of other types goes too; returns false if that throws.
        /// </summary>
        private bool DeleteStreamFolder(string playfilename)
        {
            bool result = true;
            try
            {
                FileInfo info = new FileInfo(playfilename);
                if (Directory.Exists(info.DirectoryName) && Directory.GetFiles(info.DirectoryName, "*.mp4").Length == 0)
                {
                    Directory.Delete(info.DirectoryName, true);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Trace.WriteLine(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Reports success without touching the file; the caller deletes it.
        /// </summary>
        private bool DeletePlayFile(string name,out bool alldelete)
        {
            alldelete = true;
            return true;
        }
    }
}
