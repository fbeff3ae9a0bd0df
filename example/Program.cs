/*
 * Converts one PostScript file to PDF from the command line, taking the settings from an XML file
 * and saving them back afterwards with the new input and output paths.
 */
using System;
using System.IO;

namespace PrimoSetExample
{
    /// <summary>
    /// Example: Example.exe settings.xml input.ps output.pdf
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 for a failed conversion, 0 for success.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example.exe settings.xml input.ps output.pdf");
                return 2;
            }

            string setFile = Path.GetFullPath(args[0]);

            //Opens the settings, or starts from the defaults when the file is absent.
            PrimoSet.PrimoSet pSet = new PrimoSet.PrimoSet(setFile);
            pSet.AppSet.InputPostscript = Path.GetFullPath(args[1]);
            pSet.AppSet.OutputFileName = Path.GetFullPath(args[2]);

            int iRet = pSet.ConvertPS();
            // Runs before the result check, so the settings are saved even when the conversion
            // fails.
            pSet.ToXmlFile(setFile);

            if (iRet != 0)
            {
                Console.Error.WriteLine("Conversion failed ({0}): {1}", iRet, pSet.LastError);
                return 1;
            }

            Console.WriteLine(pSet.AppSet.OutputFileName);
            return 0;
        }
    }
}
