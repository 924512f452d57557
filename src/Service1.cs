/*
 * Opens a cash drawer, or checks whether it is closed, when flag files appear. OnStart writes two
 * batch files beside the exe that run ralsabex_cashdrawer2.exe, then starts a polling thread.
 * Every 100 ms that thread looks for open_cashdrawer and detect_cashdrawer in the ralsabex_tmp
 * folder on the exe's drive. It deletes each flag it finds and runs the matching batch through
 * cmd.exe. OnStop ends the loop through the shared blnRunning flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace lorvitra
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// The polling thread loops while this is true; only OnStop clears it.
        /// </summary>
        bool blnRunning = true;

        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends to one log file per day, named yyyyMMdd.txt, always under C:\ralsabex_tmp even
        /// when the exe is on another drive. If that write fails, the message goes to the Windows
        /// event log under the source RALSABEX Agent instead.
        /// </summary>
        static void writeLog(string strMsg)
        {

            try
            {
                // Entry format: local time as yyyy/MM/dd HH:mm:ss, a space, the message, then
                // CRLF.
                strMsg = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + strMsg + "\r\n";
                File.AppendAllText(@"C:\ralsabex_tmp\" + DateTime.Now.ToString("yyyyMMdd") + ".txt", strMsg);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("RALSABEX Agent", "RALSABEX Agent.writeLog.Exception=" + ex.Message);
            }
        }

        /// <summary>
        /// Both batch files are rewritten on every start, so edits made to them are lost on
        /// restart. Exceptions are logged and rethrown, so the service fails to start instead of
        /// running without its thread.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                // Only the exe name is removed, so a trailing backslash remains. For example,
                // D:\pos\lorvitra.exe becomes D:\pos\ and the temp folder becomes
                // D:\ralsabex_tmp\.
                string strPath = System.Reflection.Assembly.GetEntryAssembly().Location;
                strPath = strPath.Replace("lorvitra.exe", "");
                // Keeps only the drive letter, so the flag folder sits at the drive root, not
                // beside the exe.
                string strTmpPath = strPath.Substring(0, 1) + ":\\ralsabex_tmp\\";
                if (Directory.Exists(strTmpPath) == false)
                {
                    Directory.CreateDirectory(strTmpPath);
                }
                string strDrive = strPath.Substring(0, 1);
                // Switch drive first, since cd alone does not change cmd's current drive.
                string strBat = strDrive + ":\r\n";
                strBat += "cd " + strPath + "\r\n";
                strBat += "ralsabex_cashdrawer2.exe AT-1450\r\n";
                File.WriteAllText(strPath + "open_cashdrawer.bat", strBat);

                strBat = strDrive + ":\r\n";
                strBat += "cd " + strPath + "\r\n";
                // Adds detectCashDrawerClose; the helper's exit code is what the IF tests below
                // read.
                strBat += "ralsabex_cashdrawer2.exe AT-1450 detectCashDrawerClose\r\n";
                // Exit code 0 or 1 is echoed into cashdrawer_status, overwriting it, with the
                // quotes kept by echo. Any other code leaves the old file unchanged, and goto END
                // skips the second test.
                strBat += @"IF %ERRORLEVEL% == 0 (" + "\r\n";
                strBat += @"echo ""0"" > """ + strTmpPath + @"cashdrawer_status""" + "\r\n";
                strBat += @"goto END" + "\r\n";
                strBat += @")" + "\r\n";
                strBat += @"IF %ERRORLEVEL% == 1 (" + "\r\n";
                strBat += @"echo ""1"" > """ + strTmpPath + @"cashdrawer_status""" + "\r\n";
                strBat += @")" + "\r\n";
                strBat += @":END" + "\r\n";
                File.WriteAllText(strPath + "detect_cashdrawer.bat", strBat);

                // A new Thread is foreground by default, so it keeps the process alive until the
                // loop exits.
                Thread thread = new Thread(new ThreadStart(checkOpenCashDrawerCommand));
                thread.Start();
            }catch(Exception ex)
            {
                writeLog("ex=" + ex.Message);
                throw;
            }
        }

        protected override void OnStop()
        {
            // Returns at once; the thread exits after its current sleep or after the batch it is
            // waiting on finishes.
            blnRunning = false;
        }

        private void checkDetectCashDrawerCommand()
        {
            try
            {
                string strPath= AppDomain.CurrentDomain.BaseDirectory;
                string strTmpPath = strPath.Substring(0, 1) + ":\\ralsabex_tmp\\";
                while (blnRunning)
                {

                    Thread.Sleep(100);
                    if (File.Exists(strTmpPath + "detect_cashdrawer") == true)
                    {
                        try
                        {
                            File.Delete(strTmpPath + "detect_cashdrawer");
                            if (File.Exists(strPath + "detect_cashdrawer.bat") == true)
                            {
                                Process proc = new Process();
                                proc.StartInfo.FileName = Environment.SystemDirectory + "\\cmd.exe";
                                proc.StartInfo.Arguments = "/c \"" + strPath + "detect_cashdrawer.bat\"";
                                proc.StartInfo.UseShellExecute = false;
                                proc.StartInfo.RedirectStandardOutput = true;
                                proc.Start();
                                proc.WaitForExit();
                                proc.StandardOutput.ReadToEnd();
                                proc.Dispose();
                            }
                            else
                            {
                                writeLog("cmd error=" + strPath + "detect_cashdrawer.bat");
                            }
                        }
                        catch (Exception ex2)
                        {
                            writeLog("ex2=" + ex2.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writeLog("ex=" + ex.Message);
            }
        }

        /// <summary>
        /// The path is derived as in OnStart so the flag and batch locations match. An error
        /// outside the per-request handlers, such as while building the paths, is logged and ends
        /// the thread while the service keeps running.
        /// </summary>
        private void checkOpenCashDrawerCommand()
        {
            try
            {
                string strPath = System.Reflection.Assembly.GetEntryAssembly().Location.Replace("lorvitra.exe", "");
                string strTmpPath = strPath.Substring(0, 1) + ":\\ralsabex_tmp\\";
                while (blnRunning)
                {
                    
                    Thread.Sleep(100);
                    //CashDrawer 打開錢箱
                    if (File.Exists(strTmpPath + "open_cashdrawer") == true)
                    {

                        try
                        {
                            // Deleting the flag first means each flag triggers one run; a flag
                            // written again during the batch is handled on a later pass.
                            File.Delete(strTmpPath + "open_cashdrawer");
                            if (File.Exists(strPath + "open_cashdrawer.bat") == true) 
                            {
                                Process proc = new Process();
                                proc.StartInfo.FileName = Environment.SystemDirectory + "\\cmd.exe";
                                proc.StartInfo.Arguments = "/c \"" + strPath + "open_cashdrawer.bat\"";
                                // UseShellExecute must be false to redirect output, which is read
                                // after exit and discarded.
                                proc.StartInfo.UseShellExecute = false;
                                proc.StartInfo.RedirectStandardOutput = true;
                                proc.Start();
                                // Waiting serialises requests: the detect flag is not checked
                                // until this batch finishes.
                                proc.WaitForExit();
                                proc.StandardOutput.ReadToEnd();
                                proc.Dispose();
                            }
                            else
                            {
                                writeLog("cmd error=" + strPath + "open_cashdrawer.bat");
                            }
                        }
                        catch (Exception ex2)
                        {
                            writeLog("ex2=" + ex2.Message);
                        }
                    }
                    // Checked after the open request in the same pass, so with both flags present
                    // the drawer opens before its state is read.
                    if (File.Exists(strTmpPath + "detect_cashdrawer") == true)
                    {
                        try
                        {
                            File.Delete(strTmpPath + "detect_cashdrawer");
                            if (File.Exists(strPath + "detect_cashdrawer.bat") == true)
                            {
                                Process proc = new Process();
                                proc.StartInfo.FileName = Environment.SystemDirectory + "\\cmd.exe";
                                proc.StartInfo.Arguments = "/c \"" + strPath + "detect_cashdrawer.bat\"";
                                proc.StartInfo.UseShellExecute = false;
                                proc.StartInfo.RedirectStandardOutput = true;
                                proc.Start();
                                proc.WaitForExit();
                                proc.StandardOutput.ReadToEnd();
                                proc.Dispose();
                            }
                            else
                            {
                                writeLog("cmd error=" + strPath + "detect_cashdrawer.bat");
                            }
                        }
                        catch (Exception ex2)
                        {
                            writeLog("ex2=" + ex2.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writeLog("ex=" + ex.Message);
            }
        }


    }
}
