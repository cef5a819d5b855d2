/*
 * Runs the ffmpeg executable in Dir as a hidden child process to produce one image: Snapshot takes
 * a still from a video at a given second, and eraw2jpg converts the file named by EventFile. Both
 * methods build a command line, start the process, wait at most ten seconds, then report through
 * shared properties. OutputFile holds the written path or stays empty, and ExitCode holds the
 * process exit code, or -1 when the wait timed out and no file exists. The returned bool is false
 * only when an exception was caught and logged, so callers must check OutputFile and ExitCode for
 * the real outcome.
 */
using System;
using System.IO;
using System.Diagnostics;
using QCommon.Log;

namespace QFFmpeg
{
    /// <summary>
    /// Each call clears OutputFile first, but ExitCode is not reset and keeps its earlier value
    /// when a call does not write it.
    /// </summary>
    public class FFmpeg : IDisposable
    {
        // 实例化进程
        private Process m_Process;
        #region 属性
        // FFmpeg的路径
        public string Dir { get; set; }

        // flash图片的完整路径
        public string EventFile { get; set; }

        // 出力输出结果文件的完整路径
        public string OutputFile { get; set; }

        // 出力出力结果的返回值
        public int ExitCode { get; set; }

        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public FFmpeg()
        {
            // FFmpeg的路径
            Dir = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        }
        #endregion
        // 从视频文件中的截取指定时间的图片文件
        // video = 处理的视频文件
        // time  = 指定的时间
        // image = 出力图片文件
        public bool Snapshot(string video, TimeSpan time, string image)
        {
            // This stays true unless the catch below runs, so a nonzero exit code or a timeout
            // still returns true.
            bool bResult = true;

            // This is cleared before anything can fail, so an empty OutputFile after the call
            // means no image was confirmed.
            OutputFile = "";

            // Any failure here, such as Start throwing because ffmpeg.exe is not in Dir, is logged
            // and makes the result false.
            try
            {
                // 实例化进程
                using (m_Process = new System.Diagnostics.Process())
                {
                    // 不显示程序窗口
                    m_Process.StartInfo.CreateNoWindow = true;

                    // 不使用系统外壳程序启动进程
                    m_Process.StartInfo.UseShellExecute = false;

                    // 指定FFmpeg的路径
                    m_Process.StartInfo.WorkingDirectory = this.Dir;

                    // 指定要启动的程序 (the one in Dir: Mono, unlike Windows, does not look beside the program)
                    m_Process.StartInfo.FileName = Path.Combine(this.Dir, "ffmpeg.exe");

                    // 指定参数
                    m_Process.StartInfo.Arguments = string.Format(" -ss {0} -i \"{1}\" -f image2 -y -vframes 1 \"{2}\"", (int)time.TotalSeconds, video, image);

                    // 开始执行
                    m_Process.Start();

                    // 等著执行完
                    bool bWork = m_Process.WaitForExit(10000);

                    // 如果执行没有超时
                    if (bWork)
                    {
                        // -ss was given whole seconds, because (int)time.TotalSeconds truncates
                        // and 90.7 s seeks to 90. Only exit code 0 publishes the image path.
                        if (m_Process.ExitCode == 0)
                        {
                            // 设置出力结果
                            OutputFile = image;
                        }
                        
                        // 出力出力结果的返回值
                        ExitCode = m_Process.ExitCode;
                    }
                    // 执行超时的时候
                    else 
                    {
                        // 生成文件没有的时候
                        if (File.Exists(image) == false)
                        {
                            // 出力出力结果的返回值
                            ExitCode = -1;
                        }
                        else 
                        {
                            // 设置出力结果
                            OutputFile = image;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 出力失败输出日志
                ErrorLog.WriteErrorLog(ex, "FFmpeg-eraw2jpg");

                // 失败
                bResult = false;
            }

            // 返回
            return bResult;
        }

        // flash图片转换为jpg图片文件
        // dst = 出力文件的完整路径
        public bool eraw2jpg(string dst = "")
        {
            bool bResult = true;

            OutputFile = "";
            
            // A null EventFile makes the Replace below throw, and that exception is caught, logged
            // and turns the result false.
            try
            {
                // 实例化进程
                using (m_Process = new System.Diagnostics.Process())
                {
                    string dstFile;

                    // 如果出力文件的完整路径为空的时候，自动生成出力文件完整路径
                    if (string.IsNullOrEmpty(dst))
                    {
                        // Replace changes every occurrence, so "a.eraw" becomes "a.jpg". If
                        // EventFile contains no ".eraw", dstFile equals EventFile.
                        dstFile = EventFile.Replace(".eraw", ".jpg");
                    }
                    else 
                    {
                        dstFile = dst;
                    }
                    
                    // 不显示程序窗口
                    m_Process.StartInfo.CreateNoWindow = true;

                    // 不使用系统外壳程序启动进程
                    m_Process.StartInfo.UseShellExecute = false;

                    // 指定FFmpeg的路径
                    m_Process.StartInfo.WorkingDirectory = this.Dir;

                    // 指定要启动的程序 (the one in Dir: Mono, unlike Windows, does not look beside the program)
                    m_Process.StartInfo.FileName = Path.Combine(this.Dir, "ffmpeg.exe");

                    // 指定参数
                    m_Process.StartInfo.Arguments = string.Format("-i \"{0}\" \"{1}\"", EventFile, dstFile);

                    // An input of its own: ffmpeg reads keys from its standard input, which would take the commands
                    // that the caller (the recorder) reads from its own.
                    m_Process.StartInfo.RedirectStandardInput = true;

                    // 开始执行
                    m_Process.Start();

                    // 等著执行完
                    bool bWork = m_Process.WaitForExit(10000);

                    // 如果执行没有超时
                    if (bWork)
                    {
                        // Once the process has exited, only code 0 counts as success. After a
                        // timeout, the branch below accepts an existing dstFile and leaves
                        // ExitCode untouched.
                        if (m_Process.ExitCode == 0)
                        {
                            // 设置出力结果
                            OutputFile = dstFile;
                        }

                        // 出力出力结果的返回值
                        ExitCode = m_Process.ExitCode;
                    }
                    // 执行超时的时候
                    else
                    {
                        // 生成文件没有的时候
                        if (File.Exists(dstFile) == false)
                        {
                            // 出力出力结果的返回值
                            ExitCode = -1;
                        }
                        else
                        {
                            // 设置出力结果
                            OutputFile = dstFile;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // 出力失败输出日志
                ErrorLog.WriteErrorLog(ex, "FFmpeg-eraw2jpg");

                // 失败
                bResult = false;
            }

            // 返回
            return bResult;
        }

        #region IDisposable 成员
        // The bulk of the clean-up
        public void Dispose()
        {
            // m_Process holds the object from the last call, which its using block has already
            // disposed. Before any call it is null and nothing happens.
            if (m_Process != null)
            {
                m_Process.Close();
                m_Process.Dispose();
                // Setting the field to null makes a second Dispose call do nothing.
                m_Process = null;
            }
        }

        #endregion
    }
}
