/*
 * Holds one set of PDF conversion settings backed by a single XML document, and runs a
 * PostScript-to-PDF conversion with them. The settings are split into six section objects, each
 * reading its own part of the XML through FromXml; InitDocument, the FromXmlFile overloads and
 * Clone keep xDoc and those sections in step. ConvertPS turns the current settings into an
 * argument array with GetPDFSettingsArray. It then feeds the input PostScript and a DOCINFO
 * pdfmark to a GSAPI instance and moves the temporary result over the requested output file.
 * RunShellConvert wraps that for a shell request and then signals a named event, while failures
 * come back as integer codes with the message kept in LastError.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;


using Microsoft.Win32;

namespace PrimoSet
{
	/// <summary>
	/// Summary description for PrimoSet.
	/// </summary>
	public class PrimoSet
	{
		/// <summary>
		/// Native serial number check; CheckLicense calls it with empty name and company strings
		/// and turns any thrown exception, such as a missing DLL, into -1.
		/// </summary>
		[DllImport("ValidateSerialNumber.dll")]
		public static extern int ValidateSN(int nSNVer, string pStrSerialNumber, string pStrFirstName, string pStrLastName, string pStrCompany, string pValueD);

		//Private Data Members 
		XmlDocument	xDoc = null;

		//Public Data Members
		public ApplicationSettings	AppSet; 
		/// <summary>
		/// Section objects; InitDocument binds each one to its element in xDoc, while the file
		/// constructor first creates them with null so FromXmlFile can fill them.
		/// </summary>
		public DocumentInfoOptions	DocOps;
		public SecurityOptions		SecOps;
		public StreamlineSet		StreamSet; 
		public PDFSettings			PDFSet;
		public UpdateSettings       UpdateSet;

		/// <summary>
		/// Message of the most recent caught exception or failure; it is only ever overwritten,
		/// never cleared, so check return codes before reading it.
		/// </summary>
		public string				LastError;

		/// <summary>
		/// Setting this swaps the document without reloading the section objects; Clone follows it
		/// with FromXml on every section.
		/// </summary>
		public XmlDocument RootDocument
		{
			get
			{
				return xDoc;
			}
			set
			{
				xDoc = value;
			}
		}

		/// <summary>
		/// Builds an empty skeleton document with one element per section.
		/// </summary>
		public PrimoSet()
		{
			InitDocument();
		}

		/// <summary>
		/// A missing file or a nonzero FromXmlFile result falls back to InitDocument, which builds
		/// a skeleton only when no document was loaded yet.
		/// </summary>
		public PrimoSet(string File)
		{
			AppSet = new ApplicationSettings(null);
			DocOps = new DocumentInfoOptions(null);
			SecOps = new SecurityOptions(null);
			StreamSet = new StreamlineSet(null);
			PDFSet = new PDFSettings(null);
			UpdateSet = new UpdateSettings(null);

			if (!System.IO.File.Exists(File) || FromXmlFile(File) != 0)
				InitDocument();
		}

		/// <summary>
		/// Writes only when AppSet.GenConversionLog is set.
		/// </summary>
		public void WriteDebugLog(string Message)
		{
			if(AppSet.GenConversionLog)
				WriteLog(Message);
		} 

		public void WriteLog(string Message)
		{
			try
			{
				// Appends to a fixed log file under the roaming application data folder; a missing
				// folder makes StreamWriter throw, and that lands in LastError instead of
				// propagating.
				string szFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\PrimoPDF\PrimoPDF.log";
				using (TextWriter tw = new StreamWriter(szFile, true) )
				{
					// Each entry is the local time in the current culture's default format,
					// followed by the message.
					string szTextContent = String.Format("[{0}]: {1}", DateTime.Now.ToString(), Message);
					tw.WriteLine(szTextContent);
				}
			}
			catch (System.Exception e)
			{
				LastError = e.Message;
			}
		}

		public int CheckLicense(int iSNVer, string strSN)
		{
			try
			{
				int ret = ValidateSN(iSNVer, strSN, "", "", "", "00");
				return ret;
			}
			catch (System.Exception e)
			{
				LastError = e.Message;
				return -1;
			}

		}

		public string FetchSNKey()
		{
			const string REG_KEY = @"SOFTWARE\Nitro PDF\PrimoPDF";
			const string REG_VALUE = "Serial";

			try
			{
				// A missing key returns an empty string; a missing value makes ToString throw on
				// null, which is caught and also returns an empty string with LastError set.
				using (RegistryKey rKey = Registry.LocalMachine.OpenSubKey(REG_KEY))
				{
					if(rKey == null)
						return "";

					string sSN = rKey.GetValue(REG_VALUE).ToString();

					rKey.Close();

					return sSN;
				}
			}
			catch (System.Exception e)
			{
				LastError = e.Message;
				return "";
			}
		} //FetchSNKey

		/// <summary>
		/// Returns 0 on success, the engine's code on conversion failure, -1 on setup or general
		/// errors and -5 on IO errors. The engine writes to a random temp file, and the original
		/// output name is restored before every return inside the try block, so a failed run leaves
		/// an existing output file untouched.
		/// </summary>
		public int ConvertPS() 
		{
			try
			{
				// The caller's output path and log flag are saved here because the next lines
				// overwrite both for the engine run.
				bool genDebug = AppSet.GenConversionLog;
				string outFile = AppSet.OutputFileName;

				// Appending needs the existing output as input, so it is switched off when there
				// is nothing to append to.
				if (AppSet.AppendFile && !File.Exists(outFile))
					AppSet.AppendFile = false;

				AppSet.OutputFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
				// The log path is the temp output name without its extension, e.g. temp file
				// q1w2e3r4.t5y gives log q1w2e3r4 in the same folder.
				AppSet.ConversionLogPath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(AppSet.OutputFileName));
				// Logging is forced on so the engine always writes a log; the log is deleted
				// afterwards unless the caller had logging enabled.
				AppSet.GenConversionLog = true;

				string psDir = Path.GetDirectoryName(outFile);
				// With SavePS the input is copied beside the output under the same base name,
				// replacing any earlier copy, e.g. output a.pdf gives a.ps in the same folder.
				if(AppSet.SavePS)
				{
					string psFilePath =  Path.Combine(psDir, Path.GetFileNameWithoutExtension(outFile) + ".ps");
					if(File.Exists(psFilePath))
						File.Delete(psFilePath);
					File.Copy(AppSet.InputPostscript, psFilePath);
				}


				// Built after the temp redirection so that -sOutputFile and -sstdout point at the
				// temp paths.
				string[] argArray = GetPDFSettingsArray();

				GSAPI gs_init = new GSAPI(argArray);

				// On setup failure the temp output is removed and the caller's values are restored
				// before returning -1.
				if (gs_init.IsInvalid())
				{
					LastError = "PDF Engine failed to initialize (Incorrect Parameters): " + PDFSet.CommandLine;
					if (File.Exists(AppSet.OutputFileName))
						File.Delete(AppSet.OutputFileName);
					AppSet.OutputFileName = outFile;
					AppSet.GenConversionLog = genDebug;
					return -1;
				}

				// Input goes in as one continued string: begin, the optional earlier output, the
				// input file, the pdfmark, then end; only the code from RunStringEnd decides
				// success.
				int exit_code = gs_init.RunStringBegin();

				//Prepend outFile onto PS file that user wants to print.
				if(AppSet.AppendFile)
				{
					// The existing output is run first so its pages come before the new ones;
					// PermitFileRead is called on each path before the run command that opens it.
					gs_init.PermitFileRead(outFile);
					// Paths are escaped so that backslashes and parentheses survive inside a
					// PostScript string literal.
					string appendToStr = String.Format("({0}) run" + Environment.NewLine, EscapePSPath(outFile));
					exit_code = gs_init.RunStringContinue(appendToStr);
				}

				gs_init.PermitFileRead(AppSet.InputPostscript);
				exit_code = gs_init.RunStringContinue("(" + EscapePSPath(AppSet.InputPostscript) + ") run" + Environment.NewLine);

				// Document info is sent after the page content, in the same session.
				exit_code = AddPDFMarks(ref gs_init);

				exit_code = gs_init.RunStringEnd();

				if (exit_code !=0)
				{
					// An engine code of -1 with a nonzero LastStatus reports that status instead.
					if (exit_code == -1 && gs_init.LastStatus != 0)
						exit_code =  gs_init.LastStatus;

					// Dispose receives the log path and the masked command line, and runs before
					// the log is moved or deleted.
					if (!gs_init.IsInvalid())
					{
						LastError = "PDF Conversion Failed: " + exit_code.ToString();
						gs_init.Dispose(AppSet.ConversionLogPath, PDFSet.CommandLine);
						gs_init = null;
					}

					//If debug is turned off, delete the conversion log.
					if(!genDebug && File.Exists(AppSet.ConversionLogPath))
						File.Delete(AppSet.ConversionLogPath);
					else
					{
						// The log is kept beside the output as base name plus .log, replacing any
						// earlier one.
						string psLogFile = Path.Combine(psDir, Path.GetFileNameWithoutExtension(outFile) + ".log");
						if (File.Exists(psLogFile))
							File.Delete(psLogFile);

						File.Copy(AppSet.ConversionLogPath, psLogFile);
					}
				
					if (File.Exists(AppSet.OutputFileName))
						File.Delete(AppSet.OutputFileName);
					AppSet.OutputFileName = outFile;
					AppSet.GenConversionLog = genDebug;
					return exit_code;
				} // < Fail

				// Same cleanup as the failure path, so the engine is released before its log is
				// touched.
				if(!gs_init.IsInvalid())
				{
					gs_init.Dispose(AppSet.ConversionLogPath, PDFSet.CommandLine);
					gs_init = null;
				}

				//If debug is turned off, delete the conversion log.
				if(!genDebug && File.Exists(AppSet.ConversionLogPath))
					File.Delete(AppSet.ConversionLogPath);
				else
				{
					string psLogFile = Path.Combine(psDir, Path.GetFileNameWithoutExtension(outFile) + ".log");

					if (File.Exists(psLogFile))
						File.Delete(psLogFile);
				
					File.Copy(AppSet.ConversionLogPath, psLogFile);
				}
				

				// On success the temp PDF is copied over the requested output and then removed,
				// and OutputFileName points back at the caller's file.
				AppSet.GenConversionLog = genDebug;

				//Replace it.
				if (File.Exists(outFile))
					File.Delete(outFile);
				
				File.Copy(AppSet.OutputFileName, outFile);
				File.Delete(AppSet.OutputFileName);
				AppSet.OutputFileName = outFile;

				return 0;
			} 
			catch (System.IO.IOException eIO)
			{
				LastError = eIO.Message;
				return -5;
			}
			catch (System.Exception e)
			{
				LastError = e.Message;
				return -1;
			}
		} // < ConvertPS

		/// <summary>
		/// Backslashes become slashes and parentheses are escaped, e.g. C:\Out(1).ps becomes
		/// C:/Out\(1\).ps.
		/// </summary>
		private static string EscapePSPath(string path)
		{
			return path.Replace('\\','/').Replace("(", "\\(").Replace(")", "\\)");
		}

		/// <summary>
		/// Uses the PDF folder and file name from the shell settings file setFile as the output and
		/// the /screen preset, and sets the named event only after a successful conversion; the
		/// event result does not change the returned 0.
		/// </summary>
		public int RunShellConvert(string setFile)
		{
			PrimoShellDocument pDoc = new PrimoShellDocument(setFile);

			AppSet.OutputPath = pDoc.PShellSet.PDFDirectory;
			AppSet.OutputFileName = Path.Combine(pDoc.PShellSet.PDFDirectory, pDoc.PShellSet.PDFFileName);			
			// A nonempty preset makes GetPDFSettingsArray skip every per-image and font option.
			PDFSet.PredefinedSetting = "/screen";

			int iRetval = -1;

			//First convert it.
			WriteDebugLog("Starting Shell Convert: " + pDoc.PShellSet.OriginalFile + " to " + AppSet.OutputFileName + "...");
			iRetval = ConvertPS();
			if (iRetval != 0)
			{
				WriteLog("Conversion failed: " + iRetval.ToString() );
				return iRetval;
			} // < failed

			WriteDebugLog("Conversion successful: " + AppSet.OutputFileName);

			FlagEvent(ref pDoc);
			return 0;
		} // < RunShellConvert

		/// <summary>
		/// Opens or creates a manual-reset named event in the kernel namespace of the given
		/// session, e.g. Session\2\abc, and sets it so a waiter there can proceed; any failure is
		/// logged whatever the debug flag and returns false.
		/// </summary>
		private bool FlagEvent(ref PrimoShellDocument pDoc)
		{
			try
			{
				bool bConfirm = false;

				WriteDebugLog("Preparing to Flag Event: " + pDoc.PShellSet.SessionID.ToString() + ", " + pDoc.PShellSet.PrimoInstanceID);

				using (System.Threading.EventWaitHandle myEvent = new System.Threading.EventWaitHandle(false ,System.Threading.EventResetMode.ManualReset, @"Session\" + pDoc.PShellSet.SessionID.ToString() + @"\" + pDoc.PShellSet.PrimoInstanceID, out bConfirm) )
				{
					bool bSuccess = myEvent.Set();

					WriteDebugLog("EventSet: " + bSuccess.ToString());

					return bSuccess;
				} // < EventHandle
			}
			catch (System.Exception e)
			{
				WriteLog("FlagEvent Exception: " + e.Message);
				return false;
			} // < try/catch
		}

		/// <summary>
		/// Function to Set PDF Marks within PDF document being created.
		/// </summary>
		private int AddPDFMarks(ref GSAPI gs_init)
		{
			// The pdfmark array opens here and is closed by /DOCINFO pdfmark below, so every key
			// in between must go into this same session.
			int exit_code = gs_init.RunStringContinue("[/Creator (PrimoPDF http://www.pdfconverter.example) ");			

			// Empty fields are skipped; each nonempty one is written as a UTF-16 hex string so
			// that non-ASCII text survives.
			if (DocOps.DocAuthor.Length != 0)
			{
				exit_code = gs_init.RunStringContinue("/Author <");
				exit_code = StringToHex(DocOps.DocAuthor, ref gs_init);
				exit_code = gs_init.RunStringContinue(">" + Environment.NewLine);
			}


			if (DocOps.DocKeywords.Length != 0)
			{
				exit_code = gs_init.RunStringContinue("/Keywords <");
				exit_code = StringToHex(DocOps.DocKeywords, ref gs_init);
				exit_code = gs_init.RunStringContinue(">" + Environment.NewLine);
			}

			if (DocOps.DocSubject.Length != 0)
			{
				exit_code = gs_init.RunStringContinue("/Subject <");
				exit_code = StringToHex(DocOps.DocSubject, ref gs_init);
				exit_code = gs_init.RunStringContinue(">" + Environment.NewLine);
			}

			if (DocOps.DocTitle.Length != 0)
			{
				exit_code = gs_init.RunStringContinue("/Title <");
				exit_code = StringToHex(DocOps.DocTitle, ref gs_init);
				exit_code = gs_init.RunStringContinue(">" + Environment.NewLine);
			}

			exit_code = gs_init.RunStringContinue("/Producer (Example Software PrimoPDF)" + Environment.NewLine);

			//Write the Creation Date/Time Manually
			DateTime now = DateTime.Now;
			// The offset becomes a PDF date suffix of +HH'mm' or -HH'mm', e.g. an offset of minus
			// five hours thirty gives -05'30'.
			TimeSpan utcDiff = TimeZone.CurrentTimeZone.GetUtcOffset(now);

			int iUTCOffset = Math.Abs(utcDiff.Hours);
			string szUTCCode = String.Empty;
			if (utcDiff >= TimeSpan.Zero)
				szUTCCode = String.Format("{0:yyyy}{0:MM}{0:dd}{0:HH}{0:mm}{0:ss}+{1:00}'{2:00}'", now, iUTCOffset, Math.Abs(utcDiff.Minutes));
			else
				szUTCCode = String.Format("{0:yyyy}{0:MM}{0:dd}{0:HH}{0:mm}{0:ss}-{1:00}'{2:00}'", now, iUTCOffset, Math.Abs(utcDiff.Minutes));

			// Creation and modification dates carry the same stamp.
			exit_code = gs_init.RunStringContinue(String.Format("/CreationDate (D:{0})" + Environment.NewLine, szUTCCode));
			exit_code = gs_init.RunStringContinue(String.Format("/ModDate (D:{0})" + Environment.NewLine, szUTCCode));

			exit_code = gs_init.RunStringContinue("/DOCINFO pdfmark" + Environment.NewLine);

			// Only the code of the final call is returned.
			return exit_code;
		}//AddPDFMarks
		
		/// <summary>
		/// Writes str as big-endian UTF-16 hex with a leading FEFF byte order mark, one four-digit
		/// code unit per call, e.g. Hi yields FEFF00480069. An empty string sends nothing and
		/// returns -1, which AddPDFMarks avoids by checking Length first.
		/// </summary>
		private int StringToHex(string str, ref GSAPI gs_init)
		{
			int exit_code = -1;
			
			for (int index = 0; index < str.Length; index++)
			{
				int charCode = str[index];
				
				if (index == 0)
					exit_code = gs_init.RunStringContinue("FEFF" + charCode.ToString("x4"));
				else
					exit_code = gs_init.RunStringContinue(charCode.ToString("x4"));

			}

			return exit_code;
		}//StringToHex

		/// <summary>
		/// Installs, through setpagedevice, an EndPage procedure that stamps evalStr in rotated
		/// 42-point Helvetica with a dotted pattern fill, plus a fixed second line, on each emitted
		/// page. evalStr goes into a string literal unchanged, so any parentheses or backslashes in
		/// it change how the interpreter reads it.
		/// </summary>
		private int EvalString(string evalStr, ref GSAPI gsInst)
		{
			int exit_code = gsInst.RunStringContinue("<<\n");

			//S even pages, D odd pages
			exit_code = gsInst.RunStringContinue("/EndPage {\n");
			// EndPage receives the page count and a reason code; the count is dropped, and the
			// stamp is drawn only for reasons below 2 (showpage and copypage), returning true so
			// the page is emitted.
			exit_code = gsInst.RunStringContinue("exch pop 2 lt {\n");

			// Save the state
			exit_code = gsInst.RunStringContinue("save\n");

			// Set the color space
			exit_code = gsInst.RunStringContinue("initgraphics /DeviceRGB setcolorspace\n");

			//This line changes the font color.
			exit_code = gsInst.RunStringContinue("1 .52 0\n");

			// Create a pattern
			exit_code = gsInst.RunStringContinue("<<\n");
			// PaintType 2 makes the pattern uncolored, so the three numbers pushed earlier give
			// its color in the DeviceRGB base space when setpattern runs.
			exit_code = gsInst.RunStringContinue("/PatternType 1 /TilingType 1 /PaintType 2\n");
			exit_code = gsInst.RunStringContinue("/XStep 1 /YStep 1 /BBox [ 0 0 1 1 ]\n");
			exit_code = gsInst.RunStringContinue("/PaintProc {\n");
			
			//Set the clipping region
			exit_code = gsInst.RunStringContinue("0 0 .5 .5 rectfill\n");	// ========> This is the coordinate lines.
			exit_code = gsInst.RunStringContinue("} bind\n");
			exit_code = gsInst.RunStringContinue(">> matrix makepattern\n");
			exit_code = gsInst.RunStringContinue("setpattern\n");
			//Get Variables from user and show.
			exit_code = gsInst.RunStringContinue("/Helvetica 42 selectfont 45 90 moveto 52 rotate");
			string gsString = "(" + evalStr + ") show ";
			exit_code = gsInst.RunStringContinue(gsString);
			exit_code = gsInst.RunStringContinue("75 -25 moveto (Visit www.pdfconverter.example for more details.) show\n");

			// Restore the state
			exit_code = gsInst.RunStringContinue("restore\n");

			//Odd Page or evan page, show it.
			exit_code = gsInst.RunStringContinue("true\n");
			exit_code = gsInst.RunStringContinue("} {\n");
			exit_code = gsInst.RunStringContinue("false\n");
			exit_code = gsInst.RunStringContinue("}ifelse\n");
			exit_code = gsInst.RunStringContinue("} bind\n");

			// Set page device
			exit_code = gsInst.RunStringContinue(">> setpagedevice\n");				

			return exit_code;
		}

		#region PS
		/// <summary>
		/// Builds the engine arguments from the current sections and stores a display copy in
		/// PDFSet.CommandLine with passwords masked. The output and log paths are read from AppSet
		/// as they stand at call time, and the -c to -f block comes last.
		/// </summary>
		public string[] GetPDFSettingsArray()
		{
			ArrayList arguements = new ArrayList();
			bool UserPwdFlag = false;
			int arrayCount = 3;
			string arg;
			int i;

			arguements.Add("ps2pdf");
			arguements.Add("-sDEVICE=pdfwrite");
			arguements.Add("-dNOPAUSE");
			arguements.Add("-dSAFER");

			//Hard-Coded String, Yes.
			string inFonts = "-sFONTPATH=";
			inFonts += Environment.GetEnvironmentVariable("SystemRoot") + @"\Fonts";

			//Documents Rotation
			if(!PDFSet.AutoRotatePages)
			{
				arguements.Add("-dAutoRotatePages=/None");
				arrayCount++;
			}
			else
			{
				arguements.Add("-dAutoRotatePages=/PageByPage");
				arrayCount++;
			}
			
			//Use the Predefined Setting if it is specified.
			if (PDFSet.PredefinedSetting != "")
			{
				// A preset replaces every option in the else branch, including resolution and font
				// embedding.
				arguements.Add("-dPDFSETTINGS=" + PDFSet.PredefinedSetting);
				arrayCount++;
			}
			else
			{
				// e.g. Resolution 600 gives -r600.
				arg = string.Format("-r{0}", PDFSet.Resolution);
				arguements.Add(arg);
				arrayCount++;

				//Color Image Option Settings
				if (PDFSet.ColorImageFilter <= 0 || PDFSet.ColorImageFilter >= 3)
				{
					// Encoding is on only for filter values 1 and 2, matching the filter switch
					// below.
					arguements.Add("-dEncodeColorImages=false");
					arrayCount++;
				}
				else
				{
					arguements.Add("-dEncodeColorImages=true");
					arrayCount++;
				}

					// Emitted only when the value differs from 1.5 and lies in (0, 10], e.g. 2
					// gives -dColorImageDownsampleThreshold=2; gray and mono follow the same rule.
					if(PDFSet.ColorImageDownsampleThreshold != 1.5 && PDFSet.ColorImageDownsampleThreshold > 0 && PDFSet.ColorImageDownsampleThreshold <= 10)
					{
						arg = PDFSet.ColorImageDownsampleThreshold.ToString();
						arg = "-dColorImageDownsampleThreshold=" + arg;
						arguements.Add(arg);
						arrayCount++;
					}

					// Types 1 to 3 map to Average, Bicubic and Subsample and also turn
					// downsampling on, e.g. type 2 adds -dDownsampleColorImages=true and
					// -dColorImageDownsampleType=/Bicubic.
					if(PDFSet.ColorImageDownsampleType != 0 && PDFSet.ColorImageDownsampleType <= 3)
					{
						switch(PDFSet.ColorImageDownsampleType)
						{
							case 1:arg = "/Average"; break;
							case 2:arg = "/Bicubic"; break;
							case 3:arg = "/Subsample"; break;
						}

						arguements.Add("-dDownsampleColorImages=true");
						arrayCount++;

						arguements.Add("-dColorImageDownsampleType=" + arg);
						arrayCount++;
					}

					if(PDFSet.ColorImageFilter > 0 && PDFSet.ColorImageFilter < 3)
					{
						switch(PDFSet.ColorImageFilter)
						{
							case 1:arg = "/DCTEncode"; break;
							case 2:arg = "/FlateEncode"; break;
						}

						arguements.Add("-dColorImageFilter=" + arg);
						arrayCount++;
					}

					// Resolutions are emitted only when they differ from 72 for color and gray
					// images and from 300 for mono.
					if(PDFSet.ColorImageResolution != 72)
					{
						arg = string.Format("-dColorImageResolution={0}", PDFSet.ColorImageResolution);
						arguements.Add(arg);
						arrayCount++;
					}

					if(!PDFSet.ConvertCMYKImagesToRGB)
					{
						arguements.Add("-dConvertCMYKImagesToRGB=false");
						arrayCount++;
					}


				//Grayscale Images
				if (PDFSet.GrayImageFilter <= 0 || PDFSet.GrayImageFilter >= 3)
				{
					arguements.Add("-dEncodeGrayImages=false");
					arrayCount++;
				}
				else
				{
					arguements.Add("-dEncodeGrayImages=true");
					arrayCount++;
				}

					if(PDFSet.GrayImageDownsampleThreshold != 1.5 && PDFSet.GrayImageDownsampleThreshold > 0 && PDFSet.GrayImageDownsampleThreshold <= 10)
						{
						arg = PDFSet.GrayImageDownsampleThreshold.ToString();
						arg = "-dGrayImageDownsampleThreshold=" + arg;
						arguements.Add(arg);
						arrayCount++;
					}

					if(PDFSet.GrayImageDownsampleType != 0 && PDFSet.GrayImageDownsampleType <= 3)
					{
						switch(PDFSet.GrayImageDownsampleType)
						{
							case 1:arg = "/Average"; break;
							case 2:arg = "/Bicubic"; break;
							case 3:arg = "/Subsample"; break;
						}

						arguements.Add("-dDownsampleGrayImages=true");
						arrayCount++;

						arguements.Add("-dGrayImageDownsampleType=" + arg);
						arrayCount++;
					}

					if(PDFSet.GrayImageFilter > 0 && PDFSet.GrayImageFilter < 3)
					{
						switch(PDFSet.GrayImageFilter)
						{
							case 1:arg = "/DCTEncode"; break;
							case 2:arg = "/FlateEncode"; break;
						}

						arguements.Add("-dGrayImageFilter=" + arg);
						arrayCount++;
					}

					if(PDFSet.GrayImageResolution != 72)
					{
						arg = string.Format("-dGrayImageResolution={0}", PDFSet.GrayImageResolution);
						arguements.Add(arg);
						arrayCount++;
					}

				//B&W or Monochrome -- This is for FAX and fun stuff like that...
					if(PDFSet.MonoImageDownsampleThreshold != 1.5 && PDFSet.MonoImageDownsampleThreshold > 0 && PDFSet.MonoImageDownsampleThreshold <= 10)
					{
						arg = PDFSet.MonoImageDownsampleThreshold.ToString();
						arg = "-dMonoImageDownsampleThreshold=" + arg;
						arguements.Add(arg);
						arrayCount++;
					}

					if(PDFSet.MonoImageDownsampleType != 0 && PDFSet.MonoImageDownsampleType <= 3)
					{
						switch(PDFSet.MonoImageDownsampleType)
						{
							case 1:arg = "/Average"; break;
							case 2:arg = "/Bicubic"; break;
							case 3:arg = "/Subsample"; break;
						}

						arguements.Add("-dDownsampleMonoImages=true");
						arrayCount++;

						arguements.Add("-dMonoImageDownsampleType=" + arg);
						arrayCount++;
					}

					// Mono accepts filters 1 to 3, one more than color and gray, adding run-length
					// encoding.
					if(PDFSet.MonoImageFilter > 0 && PDFSet.MonoImageFilter <= 3)
					{
						switch(PDFSet.MonoImageFilter)
						{
							case 1:arg = "/CCITTFaxEncode"; break; //Fax
							case 2:arg = "/FlateEncode"; break;    //Flat
							case 3:arg = "/RunLengthEncode"; break; //Run
						}

						arguements.Add("-dMonoImageFilter=" + arg);
						arrayCount++;
					}
					
					if(PDFSet.MonoImageResolution != 300)
					{
						arg = string.Format("-dMonoImageResolution={0}", PDFSet.MonoImageResolution);
						arguements.Add(arg);
						arrayCount++;
					}
					
					if(!PDFSet.EmbedAllFonts)
					{
						arguements.Add("-dEmbedAllFonts=false");
						arrayCount++;
					}
					else
					{
						arguements.Add("-dEmbedAllFonts=true");
						arrayCount++;
					}

					// Font subsetting is always requested in the detailed branch.
					arguements.Add("-dSubsetFonts=true");
					arrayCount++;

			} // < No Predefinedswitch

			//PDF Security Features.
			if (SecOps.OpenPwd)
			{
				// UserPwdFlag records that some password option was added; the encryption and
				// permission arguments below depend on it.
				if(SecOps.UserPassword != "")
				{
					arguements.Add("-sUserPassword=" + SecOps.UserPassword);
					arrayCount++;
					UserPwdFlag = true;
				} //< No User Password

				// Without a separate edit password the open password doubles as the owner
				// password, and when appending it is also passed as -sPDFPassword so the existing
				// output can be opened.
				if(!SecOps.EditPwd)
				{
					arguements.Add("-sOwnerPassword=" + SecOps.UserPassword);
					arrayCount++;

					if(AppSet.AppendFile)
					{
						arguements.Add("-sPDFPassword=" + SecOps.UserPassword);
						arrayCount++;
					}

					UserPwdFlag = true;
				}//< No Edit password but check for open
			} //Open Password is ON

			// An edit password adds its owner password after any added above.
			if (SecOps.EditPwd && SecOps.OwnerPassword != "")
			{
				arguements.Add("-sOwnerPassword=" + SecOps.OwnerPassword);
				arrayCount++;

				if(AppSet.AppendFile)
				{
					arguements.Add("-sPDFPassword=" + SecOps.OwnerPassword);
					arrayCount++;
				}

				UserPwdFlag = true;
			} //End Edit Password

            //Encryption Revision and Level.
			if (SecOps.EditPwd || SecOps.OpenPwd)
			{
				// 40-bit keys use revision 2 and 128-bit keys revision 3, each only once a
				// password argument exists; 128-bit also forces compatibility level 2, which the
				// switch below turns into 1.4.
				if(SecOps.EncryptionKeyLength == 40 && UserPwdFlag != false)
				{
					arguements.Add("-dEncryptionR=2");
					arrayCount++;

					arguements.Add("-dKeyLength=40");
					arrayCount++;

					UserPwdFlag = true;
				}
				else if(SecOps.EncryptionKeyLength == 128)
				{
					if(UserPwdFlag == true)
					{
						arguements.Add("-dEncryptionR=3");
						arrayCount++;

						arguements.Add("-dKeyLength=128");
						arrayCount++;

						PDFSet.CompatabilityLevel = 2; //1.4

						UserPwdFlag = true;
					}
				}
			} //End Level Of Encryption

			//Permissions... The automatic Enabled if type and edit password is set.
			int iPrintValue = 0;
			string szPrintValue;

			// With a password, -dPermissions is -4 when no edit password is set, and the
			// SetPermissions value otherwise.
			if(UserPwdFlag)
			{
				if(iPrintValue == 0)
					iPrintValue = SetPermissions();

				if (!SecOps.EditPwd)
				{
					szPrintValue = "-4";
				}
				else
				{
					szPrintValue = Convert.ToString(iPrintValue);
				}

				szPrintValue = "-dPermissions=" + szPrintValue;
				arguements.Add(szPrintValue);
				arrayCount++;
				
			} //End UserPwd is On

			//PDF Version
			switch (PDFSet.CompatabilityLevel)
			{
				// Levels 0 to 3 map to PDF 1.2 to 1.5; any other value falls back to 1.4.
				case 0:
					arg = "-dCompatibilityLevel=1.2";
					break;
				case 1:
					arg = "-dCompatibilityLevel=1.3";
					break;
				case 2:
					arg = "-dCompatibilityLevel=1.4";
					break;
				case 3:
					arg = "-dCompatibilityLevel=1.5";
					break;
				default:
					arg = "-dCompatibilityLevel=1.4";
					break;
			}
			arguements.Add(arg);
			arrayCount++;

            //Debug Settings.
			if(AppSet.GenConversionLog)
			{
				// ConvertPS forces logging on, so from there the engine's stdout always goes to
				// the temp log.
				arg = string.Format("-sstdout={0}", AppSet.ConversionLogPath);
				arguements.Add(arg);
				arrayCount++;
			}

			//File Settings.
			arguements.Add("-sOutputFile=" + AppSet.OutputFileName);
			arrayCount++;

            //Can you Embed Base 14 Fonts.
			if(PDFSet.EmbedB14)
			{
                // -c starts PostScript tokens run as commands and -f returns to file arguments;
                // here they set the NeverEmbed distiller parameter before any input.
                arguements.Add("-c");
				arrayCount++;

				arguements.Add("<</NeverEmbed [false .standardfonts aload pop]>>");
				arrayCount++;

				arguements.Add("setdistillerparams");
				arrayCount++;

				arguements.Add("-f");
				arrayCount++;
			} //End Embed Base 14.



			string[] retArg = (string[]) arguements.ToArray(typeof(string));

			// In the display copy every password option keeps its key with the value replaced by
			// ****, and a line break follows indices 5, 10, 15 and so on.
			PDFSet.CommandLine = "";
			for (i = 0; i < retArg.Length; i++)
			{
				string shownArg = retArg[i];
				if (shownArg.StartsWith("-sUserPassword=") || shownArg.StartsWith("-sOwnerPassword=") || shownArg.StartsWith("-sPDFPassword="))
					shownArg = shownArg.Substring(0, shownArg.IndexOf('=') + 1) + "****";

				PDFSet.CommandLine += " " + shownArg;

				if (i % 5 == 0 && i > 0)
					PDFSet.CommandLine += "\n";
			}

			return retArg;
		} //getPDFSettings

		//This is not right at all.
		public int SetPermissions()
		{
			// Starts from -4, which in two's complement has every bit from bit 2 upward set, and
			// subtracts one power of two per denied permission, clearing that bit since each is
			// still set when reached. E.g. revision 2 with print and copy denied gives -4 - 4 - 16
			// = -24. The four higher values apply only when EncryptionRevNumber is 3.
			int RetVal = -4;

			//The printing permission is active while all other are passive.
			if (!SecOps.CanPrint) 
			{
				RetVal -= 4;
			} //Print

			if (!SecOps.CanEdit)
			{
				RetVal -= 8;
			}

			if (!SecOps.CanCopy)
			{
				RetVal -= 16;
			}

			if(!SecOps.CanAnnot)
			{
				RetVal -= 32;
			}
			
			if(SecOps.EncryptionRevNumber == 3)
			{
				if (!SecOps.CanModifyForms)
				{
					RetVal -= 256;
				} //Form Fill

				if (!SecOps.CanExtract)
				{
					RetVal -= 512;
				} //Extraction

				if (!SecOps.CanAssemble)
				{
					RetVal -= 1024;
				} // End Assemble
			
				if(!SecOps.CanPrintHighRes)
				{
					RetVal -= 2048;
				}
			}

			return RetVal;
		} // < Permissions

		#endregion

		/// <summary>
		/// Delegates to LaunchInDiffSess.SetUserAccess and returns its result.
		/// </summary>
		public static bool SetUserAccess()
		{
			return LaunchInDiffSess.SetUserAccess();
		}

		/// <summary>
		/// Deep-copies the XML and reloads every section from the copy, so the two documents are
		/// independent; SaveMode, EntMode, OutputFileName and InputPostscript are copied from this
		/// instance directly.
		/// </summary>
		public PrimoSet Clone()
		{
			PrimoSet primoCopy = new PrimoSet();

			primoCopy.RootDocument = (XmlDocument) xDoc.Clone();
			XmlElement elem = primoCopy.RootDocument.DocumentElement;
			
			primoCopy.AppSet.FromXml("ApplicationSettings", ref elem);
			primoCopy.AppSet.SaveMode = AppSet.SaveMode;
			primoCopy.AppSet.EntMode = AppSet.EntMode;
			primoCopy.AppSet.OutputFileName = AppSet.OutputFileName;
			primoCopy.AppSet.InputPostscript = AppSet.InputPostscript;
			primoCopy.DocOps.FromXml("DocumentInfoOptions", ref elem);
			primoCopy.PDFSet.FromXml("PDFSettings", ref elem);
			primoCopy.SecOps.FromXml("SecurityOptions", ref elem);
			primoCopy.StreamSet.FromXml("StreamlineSet", ref elem);
			primoCopy.UpdateSet.FromXml("UpdateSettings", ref elem);

			return primoCopy;
		}

		/// <summary>
		/// Does nothing when a document already exists; otherwise it builds the declaration, a
		/// PrimoSet root and one empty element per section, and binds a fresh section object to
		/// each, discarding earlier section values.
		/// </summary>
		private void InitDocument()
		{
			if (xDoc != null)
				return;

			xDoc = new XmlDocument();

			XmlDeclaration xDec;
			xDec = xDoc.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement PrimoSetNode = xDoc.CreateElement("PrimoSet");

			xDoc.InsertBefore(xDec, xDoc.DocumentElement);
			xDoc.AppendChild(PrimoSetNode);

			XmlElement AppElem = xDoc.CreateElement("ApplicationSettings");
			XmlElement DocOpsElem = xDoc.CreateElement("DocumentInfoOptions");
			XmlElement SecOpsElem = xDoc.CreateElement("SecurityOptions");
			XmlElement StreamElem = xDoc.CreateElement("StreamlineSet");
			XmlElement PDFElem = xDoc.CreateElement("PDFSettings");
			XmlElement UpdateElem = xDoc.CreateElement("UpdateSettings");

			xDoc.DocumentElement.AppendChild(AppElem);
			xDoc.DocumentElement.AppendChild(DocOpsElem);
			xDoc.DocumentElement.AppendChild(SecOpsElem);
			xDoc.DocumentElement.AppendChild(StreamElem);
			xDoc.DocumentElement.AppendChild(PDFElem);
			xDoc.DocumentElement.AppendChild(UpdateElem);

			AppSet = new ApplicationSettings(AppElem);
			DocOps = new DocumentInfoOptions(DocOpsElem);
			PDFSet = new PDFSettings(PDFElem);
			SecOps = new SecurityOptions(SecOpsElem);
			StreamSet = new StreamlineSet(StreamElem);
			UpdateSet = new UpdateSettings(UpdateElem);
		}

		public int FromXmlFile(string File, LoadType lType)
		{
			try
			{
				using (XmlTextReader txtreader = new XmlTextReader(File) )
				{
					// A null resolver stops the reader from fetching external DTDs or entities.
					txtreader.XmlResolver = null;

					XmlDocument xLoad = new XmlDocument();
					xLoad.Load(txtreader);
					// xDoc is replaced as soon as the file parses, before any section is read, so
					// a later section failure still leaves the new document in place.
					xDoc = xLoad;
						
					XmlElement pdSet = xDoc.DocumentElement;
						
					int iRetVal = -1;
	
					// Only the selected section is reloaded; any LoadType not listed returns -1.
					switch(lType)
					{
							
						case LoadType.AppSettings:
							iRetVal = AppSet.FromXml("ApplicationSettings", ref pdSet);
							break;
						case LoadType.DocInfo:
							iRetVal = DocOps.FromXml("DocumentInfoOptions", ref pdSet);
							break;
						case LoadType.PDFSet:
							iRetVal = PDFSet.FromXml("PDFSettings", ref pdSet);
							break;
						case LoadType.SecInfo:
							iRetVal = SecOps.FromXml("SecurityOptions", ref pdSet);
							break;
						case LoadType.Streamline:
							iRetVal = StreamSet.FromXml("StreamlineSet", ref pdSet);
							break;
					}

					return iRetVal;
				}
			}
			catch (System.Exception)
			{
				// Parse and IO errors return -1 here, unlike -5 in the full overload.
				return -1;
			}
		} //FromXmlFile

		public int FromXmlFile(string File)
		{
			try
			{
				using (XmlTextReader txtreader = new XmlTextReader(File) )
				{
					txtreader.XmlResolver = null;

					XmlDocument xLoad = new XmlDocument();
					xLoad.Load(txtreader);
					xDoc = xLoad;
						
					XmlElement pdSet = xDoc.DocumentElement;
						
					// Sections load in a fixed order and the first nonzero code is returned,
					// leaving later sections with their previous values.
					int iRetVal = AppSet.FromXml("ApplicationSettings", ref pdSet);
					if (iRetVal != 0)
						return iRetVal;

					iRetVal = DocOps.FromXml("DocumentInfoOptions", ref pdSet);
					if (iRetVal != 0)
						return iRetVal;
	
					iRetVal = PDFSet.FromXml("PDFSettings", ref pdSet);
					if (iRetVal != 0)
						return iRetVal;

					iRetVal = SecOps.FromXml("SecurityOptions", ref pdSet);
					if (iRetVal != 0)
						return iRetVal;

					iRetVal = StreamSet.FromXml("StreamlineSet", ref pdSet);
					if (iRetVal != 0)
						return iRetVal;

					iRetVal = UpdateSet.FromXml("UpdateSettings", ref pdSet);
					if (iRetVal != 0)
						return iRetVal;

					return 0;
				}
			}
			catch (System.Exception)
			{
				return -5;
			}
		} //FromXmlFile

		/// <summary>
		/// Saves the whole held document, building a skeleton first when none exists; the parent
		/// folder must already exist.
		/// </summary>
		public int ToXmlFile(string File, LoadType lType)
		{
			if (xDoc == null)
				InitDocument();

			xDoc.Save(File);

			return 0;
		} //ToXmlFile

		public int ToXmlFile(string File)
		{
			if (xDoc == null)
				InitDocument();

			// Creates the parent folder when it is missing, before saving.
			if(!Directory.Exists(Path.GetDirectoryName(File)))
				Directory.CreateDirectory(Path.GetDirectoryName(File));

			xDoc.Save(File);

			return 0;
		} //ToXmlFile


	} // < PrimoSet Method
} // < PrimoSetObj Namespace
