/*
 * Checks the shared log under ApplicationData, the serial read from the registry, and the license
 * check when its validator is absent. The log test reads the file's last two lines, so it relies
 * on nothing else writing to the log meanwhile.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace PrimoSet.Tests
{
    public class LogLicenseTests
    {
        [Fact]
        public void WriteLog_AppendsADatedLine_AndWriteDebugLogOnlyWithConversionLog()
        {
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrimoPDF", "PrimoPDF.log");
            Directory.CreateDirectory(Path.GetDirectoryName(logFile));
            string mark = Guid.NewGuid().ToString();
            PrimoSet pSet = new PrimoSet();

            pSet.WriteLog("plain " + mark);
            pSet.WriteDebugLog("quiet " + mark);
            pSet.AppSet.GenConversionLog = true;
            pSet.WriteDebugLog("debug " + mark);

            string[] lines = File.ReadAllLines(logFile);
            // The plain line is second to last because the quiet line is never written.
            string plain = lines[lines.Length - 2];
            // The timestamp sits between the leading bracket and "]: ", so Substring starts at 1
            // and takes IndexOf minus 1 characters.
            DateTime written = DateTime.Parse(plain.Substring(1, plain.IndexOf("]: ") - 1));
            Assert.InRange(DateTime.Now - written, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.EndsWith("]: plain " + mark, plain);
            Assert.EndsWith("]: debug " + mark, lines[lines.Length - 1]);
            Assert.DoesNotContain("quiet " + mark, File.ReadAllText(logFile));
        }

        [Fact]
        public void FetchSNKey_ReadsTheSerialUnderItsKey()
        {
            //The key is read from FetchSNKey's own code (its first string), so the test follows it.
            MethodInfo fetch = typeof(PrimoSet).GetMethod("FetchSNKey");
            byte[] il = fetch.GetMethodBody().GetILAsByteArray();
            int i = 0;
            // Scans the method's bytes for the first position matching the two-byte pattern. It
            // then reads the four bytes after that position as a little-endian token, which the
            // module resolves to the key string.
            while (il[i] != 0x72 || il[i + 4] != 0x70)
                i++;
            string key = fetch.Module.ResolveString(BitConverter.ToInt32(il, i + 1));
            PrimoSet pSet = new PrimoSet();

            // With the key gone, FetchSNKey returns an empty string rather than failing.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Assert.Equal("", pSet.FetchSNKey());

            using (RegistryKey rKey = Registry.LocalMachine.CreateSubKey(key))
                rKey.SetValue("Serial", "SN-1234");
            // The finally block removes the key even when the assertion fails, so later runs start
            // without it.
            try
            {
                Assert.Equal("SN-1234", pSet.FetchSNKey());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void CheckLicense_RefusesWithoutTheValidator()
        {
            PrimoSet pSet = new PrimoSet();

            // Without the validator, the check returns -1 and leaves a message in LastError.
            Assert.Equal(-1, pSet.CheckLicense(1, "SN-1234"));
            Assert.False(string.IsNullOrEmpty(pSet.LastError));
        }
    }
}
