/*
 * Hands a download job to the external BoldDownload.exe through files. The request fields are
 * written one per line to a file named after the current tick count, and the executable is started
 * with that file name as its argument. The method then waits up to 60 seconds and reads the first
 * line of a result file named "retunr_" plus the request name. It returns "OK" on success, and
 * otherwise a timeout text, the helper's own first line, a fixed error text or an exception
 * message.
 */
using System;
using System.Diagnostics;
using System.IO;


namespace QBold
{
    public class QBold
    {
        

        /// <summary>
        /// Blocks the calling thread for up to a minute while the helper runs.
        /// </summary>
        public string Downlad(string aviname, string ip, int port, int channel, string account, string password, DateTime begin, DateTime end)
        {
            string message = "OK";
            try
            {
                
                // For example, ticks 638000000000000000 give "638000000000000000.txt" and
                // "retunr_638000000000000000.txt", both relative to the working directory.
                string datetime = DateTime.Now.Ticks.ToString() + ".txt";
                string calls = "retunr_"+datetime;
                using (StreamWriter sw = new StreamWriter(datetime))
                {

                    // The helper relies on this line order: ip, port, channel, begin, end,
                    // aviname, account, password, then the result-file name.
                    sw.WriteLine(ip);
                    sw.WriteLine(port.ToString());
                    sw.WriteLine(channel.ToString());
                    // In this custom format "/" becomes the current culture's date separator, and
                    // HH is the 24-hour clock.
                    sw.WriteLine(begin.ToString("yyyy/MM/dd HH:mm:ss"));
                    sw.WriteLine(end.ToString("yyyy/MM/dd HH:mm:ss"));
                    sw.WriteLine(aviname);
                    sw.WriteLine(account);
                    sw.WriteLine(password);
                    sw.WriteLine(calls);


                }

                Process solidstate;
                solidstate = new Process();
                solidstate.StartInfo.FileName = @"BoldDownload.exe";
                solidstate.StartInfo.Arguments =datetime;

                solidstate.Start();

                
                // A false result means the helper is still running after 60 s, so neither file is
                // touched.
                if (!solidstate.WaitForExit(60000))
                {
                    //超時退出
                    message = "Download Timeout";
                }
                else
                {
                    
                    if (File.Exists(datetime))
                        File.Delete(datetime);
                    if (File.Exists(calls))
                    {
                        bool okreturn = true;
                        using (StreamReader sr = new StreamReader(calls))
                        {
                            string line;
                            line = sr.ReadLine();
                            // An empty result file also counts as failure, as a missing one does.
                            if (line != "OK")
                            {
                                okreturn = false;
                                // The helper's first line becomes the returned message.
                                message = line ?? "Prcoess Something Wrong";
                            }
                        }

                        // Only failed result files are kept, and they move into "logs" only if
                        // that directory exists, overwriting any copy there.
                        if (okreturn)
                            File.Delete(calls);
                        else
                        {
                            
                                if (System.IO.Directory.Exists("logs"))
                                {
                                    try
                                    {
                                        System.IO.File.Copy(calls,"logs/"+ calls,true);
                                        System.IO.File.Delete(calls);
                                    }
                                    catch (Exception e)
                                    {
                                        System.Diagnostics.Trace.WriteLine(e.Message);
                                    }
                                }
                            
                        }

                    }
                    else
                    {
                        message = "Prcoess Something Wrong";
                    }



                    
                }


               

            }
            catch (Exception e)
            {
                // Any exception, such as a missing executable at Start, is returned as its
                // message.
                Trace.WriteLine(e.Message);
                message = e.Message;
            }

           
            
            return message;
        }
        

        

    }
}
