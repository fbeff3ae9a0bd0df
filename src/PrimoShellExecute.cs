/*
 * Prints a document to the printer named "PrimoPDF" through the Windows shell and then opens the
 * PDF it produces. The constructor fills a settings document with the source path, a target PDF
 * path beside it, a new instance GUID and the current session ID. Each print method saves those
 * settings to PrimoShellSet.xml under the user's application data before starting the shell verb.
 * PrimoPrintEx tries the printto verb and falls back to PrimoPrint on a Win32Exception; PrimoPrint
 * briefly makes that printer the default and uses the print verb. Both paths then block in
 * WaitForFile on an event named from the session and instance IDs, and open the PDF with
 * PrimoOpenEx once it is ready.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Text;
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.ComponentModel;

namespace PrimoSet
{
    public class PrimoShellExecute
    {
        /// <summary>
        /// These are Win32 error codes that GetDefaultPrinter checks: no default printer is set, or
        /// the buffer passed was too small.
        /// </summary>
        const int ERROR_FILE_NOT_FOUND = 2;
        const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetDefaultPrinter(string Name);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool GetDefaultPrinter(StringBuilder pszBuffer, ref int pcchBuffer);

        private PrimoShellDocument pDoc;
        private string PrimoShellXML;
        /// <summary>
        /// WaitForFile accepts an existing PDF only if it was written after this moment, so a stale
        /// file with the same name from an earlier run does not count as output.
        /// </summary>
        private DateTime JobStart;

        public string LastError; //Last error message

        public PrimoShellExecute(string originalFile)
        {
            pDoc = new PrimoShellDocument();
            pDoc.PShellSet.OriginalFile = originalFile;
            // The PDF goes next to the source with its extension swapped; for example,
            // C:\Docs\report.docx gives directory C:\Docs and file name report.pdf.
            pDoc.PShellSet.PDFDirectory = Path.GetDirectoryName(originalFile);
            pDoc.PShellSet.PDFFileName = Path.GetFileNameWithoutExtension(originalFile) + ".pdf";
            PrimoShellXML = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PrimoPDF", @"PrimoShellSet.xml");

            //generate an unique ID that will be used to create an event that Primo can pass back
            pDoc.PShellSet.PrimoInstanceID = Guid.NewGuid().ToString();

            //add the session ID to look for the file in Global\\
            pDoc.PShellSet.SessionID = Process.GetCurrentProcess().SessionId;

            JobStart = DateTime.Now;
        }

        private void SaveSet()
        {
            pDoc.ToXmlFile(PrimoShellXML); //save our settings file 
        }

        /// <summary>
        /// Returns 0 once the job has been started, even if WaitForFile times out and nothing is
        /// opened. A Win32Exception returns PrimoPrint's result instead, and any other exception
        /// returns -1 with LastError set.
        /// </summary>
        public int PrimoPrintEx()
        {
            try
            {
                //save our settings
                SaveSet();

                // Passing the printer name as the printto argument picks the target printer
                // directly, so the user's default printer is left alone on this path.
                ProcessStartInfo startInfo = new ProcessStartInfo(pDoc.PShellSet.OriginalFile);
                startInfo.UseShellExecute = true;
                startInfo.Verb = "printto";
                startInfo.Arguments = "PrimoPDF";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                using (Process p = new Process())
                {
                    p.StartInfo = startInfo;
                    p.Start();

                    // The launched process is not waited on; completion is judged only by the
                    // output file or the signalled event.
                    if (WaitForFile())
                    {
                        //note: the PDF file may still be getting close
                        PrimoOpenEx(Path.Combine(pDoc.PShellSet.PDFDirectory, pDoc.PShellSet.PDFFileName));
                    }

                    p.Close();
                }

                return (0); //success
            }
            catch (Win32Exception)
            {
                //if there's no registered application to print with PrimoPDF App then do a direct print
                return PrimoPrint();
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return -1; //fail
            }
        }

        /// <summary>
        /// This path prints to whatever printer is the default. It swaps the default to "PrimoPDF"
        /// first, and the finally block puts the previous default back whether printing succeeds or
        /// throws.
        /// </summary>
        private int PrimoPrint()
        {
            string oldPrinter = "";

            try
            {
                //save our settings
                SaveSet();

                // If reading the current default throws, oldPrinter stays empty and the finally
                // block skips the restore.
                SetDefaultPrinter("PrimoPDF", out oldPrinter);
                
                ProcessStartInfo startInfo = new ProcessStartInfo(pDoc.PShellSet.OriginalFile);
                startInfo.UseShellExecute = true;
                startInfo.Verb = "print";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                using (Process p = new Process())
                {
                    p.StartInfo = startInfo;
                    p.Start();

                    if (WaitForFile())
                    {
                        //note: the PDF file may still be getting close
                        PrimoOpenEx(Path.Combine(pDoc.PShellSet.PDFDirectory, pDoc.PShellSet.PDFFileName));

                        //if we get here then we know the print job closed properly
                        p.CloseMainWindow();
                    }

                    p.Close();
                }

                return (0); //success
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return -1; //fail
            }
            finally
            {
                if (oldPrinter != "") SetDefaultPrinter(oldPrinter);
            }

        }

        private bool SetDefaultPrinter(string newPrinter, out string oldPrinter)
        {
            oldPrinter = GetDefaultPrinter();
            SetDefaultPrinter(newPrinter);
            return (true);
        }

        /// <summary>
        /// Uses a two-call pattern. The first call, made with no buffer, fails with
        /// ERROR_INSUFFICIENT_BUFFER and writes the needed length in characters to pcchBuffer,
        /// which then sizes the StringBuilder for the second call. ERROR_FILE_NOT_FOUND means no
        /// default is set and returns null. Other errors throw a Win32Exception, which PrimoPrint's
        /// general catch turns into -1.
        /// </summary>
        public static string GetDefaultPrinter() {
            int pcchBuffer = 0;
            if (GetDefaultPrinter(null, ref pcchBuffer)) {
                return null;
            }
            int lastWin32Error = Marshal.GetLastWin32Error();
            if (lastWin32Error == ERROR_INSUFFICIENT_BUFFER) {
                StringBuilder pszBuffer = new StringBuilder(pcchBuffer);
                if (GetDefaultPrinter(pszBuffer, ref pcchBuffer)) {
                    return pszBuffer.ToString();
                }
                lastWin32Error = Marshal.GetLastWin32Error();
            }
            if (lastWin32Error == ERROR_FILE_NOT_FOUND) {
                return null;
            }
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }


        /// <summary>
        /// Returns true when the PDF can be opened: either it already exists with a write time
        /// after JobStart, or the named event is signalled within 60 seconds. A timeout returns
        /// false.
        /// </summary>
        private bool WaitForFile()
        {
            // allow everyone to access this wait handle
            // this allows a process running with administrator privs
            // to signal this process
            EventWaitHandleSecurity ehs = new EventWaitHandleSecurity();
            SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            EventWaitHandleAccessRule ehar =
            new EventWaitHandleAccessRule(
            sid,
            EventWaitHandleRights.FullControl,
            AccessControlType.Allow);

            ehs.AddAccessRule(ehar);

            bool bResult;
            bool bFileExists = false;

            int iTimeOut = 60000; //1 minute
            
            //create an event that we can wait on
            string sEventName = "Session\\" +
                              pDoc.PShellSet.SessionID.ToString() +
                              "\\" + pDoc.PShellSet.PrimoInstanceID; //note: "Session\\" must appear before a globally unique event name

            // The event is manual-reset and starts unsignalled. Its name reuses the session and
            // instance IDs that SaveSet already wrote to the settings file. If an event with this
            // name already exists, it is opened rather than created, and bResult is false.
            EventWaitHandle eventWait = new EventWaitHandle(false, EventResetMode.ManualReset,
                                                             sEventName, out bResult, ehs);

            try
            {
                //check to see if the file already exists
                var sFilePath = Path.Combine(pDoc.PShellSet.PDFDirectory, pDoc.PShellSet.PDFFileName);

                // For example, with JobStart at 10:00:00, a file last written at 10:00:04 skips
                // the wait entirely, while one written at 09:30 still waits for the signal.
                if (File.Exists(sFilePath))
                {
                    var fl = new FileInfo(sFilePath);
                    if (fl.LastWriteTime > JobStart) bFileExists = true;
                }

                if (!bFileExists)
                {
                    //we'll wait here until signalled
                    if (eventWait.WaitOne(iTimeOut, true))
                    {
                        iTimeOut = 0; //signal we didn't fail
                        bFileExists = true;
                    }
                    else
                    {
                        iTimeOut = 0; //signal that we failed
                    }
                }

                eventWait.Close();
            }
            finally
            {
                if (eventWait != null) eventWait.Dispose();
            }

            return (bFileExists);
        }

        /// <summary>
        /// Hands the file to the shell's open verb in a normal window and returns without waiting
        /// for the viewer. It returns 0 once started and -1 with LastError set if Start throws;
        /// both print paths ignore this result.
        /// </summary>
        public int PrimoOpenEx(string fileOpen)
        {
            try
            {
                var retResult = 0;

                ProcessStartInfo startInfo = new ProcessStartInfo(fileOpen);
                startInfo.UseShellExecute = true;
                startInfo.Verb = "open";
                startInfo.WindowStyle = ProcessWindowStyle.Normal;

                using (Process p = new Process())
                {
                    p.StartInfo = startInfo;
                    p.Start();
                }

                return (retResult); //success
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return (-1); //fail
            }
        }
    }
}
