using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The engine and the log under ApplicationData are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrimoSet.Tests
{
    /// <summary>
    /// Input files made for a test, and what the tests read back from a PDF's own bytes.
    /// </summary>
    static class TestFiles
    {
        /// <summary>A folder outside the temp folder (which the engine uses freely), so the tests reach its file permits.</summary>
        public static string NewDir()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "primoset-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Writes a PostScript file of the given pages, each page's size and body.</summary>
        public static string PostScript(string dir, string name, int pages, string size = "595 842", string body = "")
        {
            StringBuilder ps = new StringBuilder("%!PS\n<</PageSize [" + size + "]>> setpagedevice\n/Helvetica findfont 12 scalefont setfont\n");
            for (int i = 1; i <= pages; i++)
                ps.Append("20 20 moveto (Page " + i + ") show " + body + " showpage\n");
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, ps.ToString());
            return path;
        }

        /// <summary>A settings object that converts input to output, as a caller fills it.</summary>
        public static PrimoSet Settings(string input, string output)
        {
            PrimoSet pSet = new PrimoSet();
            pSet.AppSet.InputPostscript = input;
            pSet.AppSet.OutputFileName = output;
            return pSet;
        }

        public static string Pdf(string path)
        {
            return Encoding.GetEncoding("iso-8859-1").GetString(File.ReadAllBytes(path));
        }

        /// <summary>The page objects' media boxes, in the order they stand in the file.</summary>
        public static string[] MediaBoxes(string pdf)
        {
            MatchCollection found = Regex.Matches(pdf, @"/Type\s*/Page\s*/MediaBox\s*\[([^\]]*)\]");
            string[] boxes = new string[found.Count];
            for (int i = 0; i < found.Count; i++)
                boxes[i] = found[i].Groups[1].Value.Trim();
            return boxes;
        }

        /// <summary>A document information string as the engine writes it: UTF-16 with octal escapes.</summary>
        public static string InfoString(string text)
        {
            StringBuilder sb = new StringBuilder(@"(\376\377");
            foreach (char c in text)
                sb.Append(@"\000").Append(c);
            return sb.Append(")").ToString();
        }
    }
}
