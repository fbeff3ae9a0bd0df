/*
 * Runs whole conversions through the engine and checks the PDF's own bytes: page count and sizes
 * from media boxes, document information strings, encryption entries, embedded fonts and appended
 * pages. Each test builds its input with TestFiles, fills a PrimoSet, calls ConvertPS or
 * RunShellConvert and expects 0, then reads the output back. The failure test checks that a broken
 * job fails, and that a job writing a file fails too.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace PrimoSet.Tests
{
    public class ConvertTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own fresh folder and
        /// file names can repeat across tests.
        /// </summary>
        private readonly string dir = TestFiles.NewDir();

        [Fact]
        public void ConvertPS_WritesPdfWithSourcePagesAndDocumentInfo()
        {
            string pdfPath = Path.Combine(dir, "out.pdf");
            PrimoSet pSet = TestFiles.Settings(TestFiles.PostScript(dir, "two.ps", 2), pdfPath);
            pSet.DocOps.DocTitle = "Quarterly";
            pSet.DocOps.DocAuthor = "Ann";
            pSet.DocOps.DocSubject = "Sales";
            pSet.DocOps.DocKeywords = "north";

            Assert.Equal(0, pSet.ConvertPS());

            string pdf = TestFiles.Pdf(pdfPath);
            Assert.Equal(2, TestFiles.MediaBoxes(pdf).Length);
            // Matching the plain word would fail, because the PDF holds each character behind a
            // \000 escape after a byte-order mark.
            Assert.Contains("/Title" + TestFiles.InfoString("Quarterly"), pdf);
            Assert.Contains("/Author" + TestFiles.InfoString("Ann"), pdf);
            Assert.Contains("/Subject" + TestFiles.InfoString("Sales"), pdf);
            Assert.Contains("/Keywords" + TestFiles.InfoString("north"), pdf);
            Assert.Equal(pdfPath, pSet.AppSet.OutputFileName);
            Assert.False(File.Exists(Path.Combine(dir, "out.log")));
        }

        [Fact]
        public void RunShellConvert_WritesThePdfTheShellNamedAndSetsItsEvent()
        {
            PrimoShellExecute shell = new PrimoShellExecute(Path.Combine(dir, "report.doc"));
            shell.PrimoPrintEx(); //saves the shell settings, then fails at the Windows shell here
            string setFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrimoPDF", "PrimoShellSet.xml");
            PrimoShellDocument pDoc = new PrimoShellDocument(setFile);
            // The name is built from the session and instance IDs the shell saved. RunShellConvert
            // must set this event for WaitOne(0) below to succeed.
            string eventName = @"Session\" + pDoc.PShellSet.SessionID + @"\" + pDoc.PShellSet.PrimoInstanceID;

            PrimoSet pSet = new PrimoSet();
            pSet.AppSet.InputPostscript = TestFiles.PostScript(dir, "job.ps", 1);
            // The event is created unsignalled and manual-reset before the conversion, so
            // WaitOne(0) returns true only if RunShellConvert set it.
            using (EventWaitHandle waiter = new EventWaitHandle(false, EventResetMode.ManualReset, eventName))
            {
                Assert.Equal(0, pSet.RunShellConvert(setFile));
                Assert.True(waiter.WaitOne(0));
            }

            // The output name comes from the shell settings: report.doc in this folder yields
            // report.pdf, with no OutputFileName set in AppSet.
            Assert.Single(TestFiles.MediaBoxes(TestFiles.Pdf(Path.Combine(dir, "report.pdf"))));
        }

        [Fact]
        public void Passwords_EncryptThePdfWithTheKeyLengthAndPermissions()
        {
            string input = TestFiles.PostScript(dir, "in.ps", 1);

            PrimoSet open40 = TestFiles.Settings(input, Path.Combine(dir, "open40.pdf"));
            open40.SecOps.OpenPwd = true;
            open40.SecOps.UserPassword = "secret";
            open40.SecOps.EncryptionKeyLength = 40;
            Assert.Equal(0, open40.ConvertPS());
            // 4294967292 is -4 read as an unsigned 32-bit number, the value with every permission
            // allowed. A 40-bit key gives revision 2.
            Assert.Contains("/Length 40 /R 2 /P " + 4294967292, TestFiles.Pdf(open40.AppSet.OutputFileName));

            PrimoSet open128 = TestFiles.Settings(input, Path.Combine(dir, "open128.pdf"));
            open128.SecOps.OpenPwd = true;
            open128.SecOps.UserPassword = "secret";
            Assert.Equal(0, open128.ConvertPS());
            Assert.Contains("/Length 128 /R 3 /P " + 4294967292, TestFiles.Pdf(open128.AppSet.OutputFileName));

            PrimoSet edit = TestFiles.Settings(input, Path.Combine(dir, "edit.pdf"));
            edit.SecOps.EditPwd = true;
            edit.SecOps.OwnerPassword = "owner";
            edit.SecOps.CanPrint = false;
            edit.SecOps.CanExtract = false;
            Assert.Equal(-4 - 4 - 512, edit.SetPermissions());
            Assert.Equal(0, edit.ConvertPS());
            // The cast prints -520 as 4294966776, and the trailing space stops a longer number
            // from matching.
            Assert.Contains("/P " + (uint) edit.SetPermissions() + " ", TestFiles.Pdf(edit.AppSet.OutputFileName));

            PrimoSet plain = TestFiles.Settings(input, Path.Combine(dir, "plain.pdf"));
            // The password is set but OpenPwd is not, so no encryption dictionary may appear.
            plain.SecOps.UserPassword = "unused";
            Assert.Equal(0, plain.ConvertPS());
            Assert.DoesNotContain("/Encrypt", TestFiles.Pdf(plain.AppSet.OutputFileName));
        }

        [Fact]
        public void PredefinedSetting_ReplacesTheCustomImageSettings()
        {
            PrimoSet pSet = TestFiles.Settings(TestFiles.PostScript(dir, "in.ps", 1), Path.Combine(dir, "custom.pdf"));
            pSet.PDFSet.ColorImageFilter = 1;
            pSet.PDFSet.GrayImageDownsampleType = 2;
            pSet.PDFSet.MonoImageResolution = 200;

            string[] custom = pSet.GetPDFSettingsArray();
            Assert.Contains("-dColorImageFilter=/DCTEncode", custom);
            Assert.Contains("-dGrayImageDownsampleType=/Bicubic", custom);
            Assert.Contains("-dMonoImageResolution=200", custom);
            Assert.Equal(0, pSet.ConvertPS());

            // The same object is reused: only this setting changes, and the next array drops the
            // custom image arguments.
            pSet.PDFSet.PredefinedSetting = "/printer";
            string[] predefined = pSet.GetPDFSettingsArray();
            Assert.Contains("-dPDFSETTINGS=/printer", predefined);
            Assert.DoesNotContain("-dColorImageFilter=/DCTEncode", predefined);
        }

        [Fact]
        public void AppendFile_PutsTheNewPagesAfterTheExistingPdf()
        {
            string pdfPath = Path.Combine(dir, "book.pdf");

            //With no PDF there yet, the first conversion makes one.
            PrimoSet first = TestFiles.Settings(TestFiles.PostScript(dir, "small.ps", 1, "200 200"), pdfPath);
            first.AppSet.AppendFile = true;
            Assert.Equal(0, first.ConvertPS());

            PrimoSet second = TestFiles.Settings(TestFiles.PostScript(dir, "big.ps", 2), pdfPath);
            second.AppSet.AppendFile = true;
            Assert.Equal(0, second.ConvertPS());

            // The first page keeps its 200 by 200 point box, and the second job's two A4 pages
            // follow it, so the existing PDF's pages stay first.
            Assert.Equal(new[] { "0 0 200 200", "0 0 595 842", "0 0 595 842" }, TestFiles.MediaBoxes(TestFiles.Pdf(pdfPath)));
        }

        [Fact]
        public void SavePSAndConversionLog_AreKeptBesideThePdfOnlyWhenAsked()
        {
            string input = TestFiles.PostScript(dir, "in.ps", 1);
            PrimoSet pSet = TestFiles.Settings(input, Path.Combine(dir, "kept.pdf"));
            // SavePS keeps a copy of the input named after the PDF with .ps, and GenConversionLog
            // keeps a .log holding the command line. The password is set so the log can be checked
            // for masking.
            pSet.AppSet.SavePS = true;
            pSet.AppSet.GenConversionLog = true;
            pSet.SecOps.OpenPwd = true;
            pSet.SecOps.UserPassword = "hidden";

            Assert.Equal(0, pSet.ConvertPS());

            Assert.Equal(File.ReadAllText(input), File.ReadAllText(Path.Combine(dir, "kept.ps")));
            string log = File.ReadAllText(Path.Combine(dir, "kept.log"));
            // The log shows password arguments as **** and never the password itself.
            Assert.Contains("-sUserPassword=****", log);
            Assert.Contains("-sOutputFile=", log);
            Assert.DoesNotContain("hidden", log);
            Assert.True(pSet.AppSet.GenConversionLog);
            Assert.True(File.Exists(Path.Combine(dir, "kept.pdf")));
        }

        [Fact]
        public void PostScriptError_FailsWithTheEngineCodeAndWritesNoPdf()
        {
            string pdfPath = Path.Combine(dir, "broken.pdf");
            // The undefined operator makes the engine report an error on the first page.
            PrimoSet pSet = TestFiles.Settings(TestFiles.PostScript(dir, "bad.ps", 1, body: "nosuchoperator"), pdfPath);

            int iRet = pSet.ConvertPS();

            Assert.NotEqual(0, iRet);
            // LastError carries the same nonzero code that ConvertPS returned.
            Assert.Equal("PDF Conversion Failed: " + iRet, pSet.LastError);
            Assert.False(File.Exists(pdfPath));
            Assert.False(File.Exists(Path.Combine(dir, "broken.log")));

            //The engine runs sandboxed: the job may read its input, but write no other file.
            string written = Path.Combine(dir, "written.txt");
            // The job opens a file for writing in the test folder. Only reading the input is
            // permitted, so the conversion fails and no file appears.
            PrimoSet writer = TestFiles.Settings(TestFiles.PostScript(dir, "writer.ps", 1, body: "(" + written + ") (w) file closefile"), pdfPath);
            Assert.NotEqual(0, writer.ConvertPS());
            Assert.False(File.Exists(written));
        }

        [Fact]
        public void EmbedB14_EmbedsTheBaseFonts()
        {
            string input = TestFiles.PostScript(dir, "in.ps", 1);

            PrimoSet plain = TestFiles.Settings(input, Path.Combine(dir, "plain.pdf"));
            Assert.Equal(0, plain.ConvertPS());
            // Helvetica is one of the standard base fonts, so by default the PDF references it
            // without a font file.
            Assert.DoesNotContain("/FontFile", TestFiles.Pdf(plain.AppSet.OutputFileName));

            PrimoSet embed = TestFiles.Settings(input, Path.Combine(dir, "embed.pdf"));
            embed.PDFSet.EmbedB14 = true;
            Assert.Equal(0, embed.ConvertPS());
            Assert.Contains("/FontFile", TestFiles.Pdf(embed.AppSet.OutputFileName));
        }
    }
}
