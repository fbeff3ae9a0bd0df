/*
 * Round-trips settings through ToXmlFile and FromXmlFile, opens a corrupt file, loads a single
 * section by LoadType, and checks that Clone gives independent copies of both PrimoSet and
 * PrimoShellDocument. SavedSettings changes one value in each of four sections, so reopening shows
 * that every section was saved.
 */
using System.IO;
using Xunit;

namespace PrimoSet.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The conf folder is never created before SavedSettings saves, so its result of 0 depends
        /// on ToXmlFile creating missing folders.
        /// </summary>
        private readonly string file = Path.Combine(TestFiles.NewDir(), "conf", "settings.xml");

        private PrimoSet SavedSettings()
        {
            PrimoSet pSet = new PrimoSet();
            pSet.AppSet.SavePS = true;
            pSet.DocOps.DocTitle = "Saved title";
            pSet.SecOps.EncryptionKeyLength = 40;
            pSet.PDFSet.ColorImageDownsampleThreshold = 2.5;
            Assert.Equal(0, pSet.ToXmlFile(file));
            return pSet;
        }

        [Fact]
        public void SavedSettings_OpenAgainWithEverySection()
        {
            SavedSettings();

            PrimoSet opened = new PrimoSet(file);

            Assert.True(opened.AppSet.SavePS);
            Assert.Equal("Saved title", opened.DocOps.DocTitle);
            Assert.Equal(40, opened.SecOps.EncryptionKeyLength);
            Assert.Equal(2.5, opened.PDFSet.ColorImageDownsampleThreshold);
            Assert.Equal(0, opened.FromXmlFile(file));
        }

        [Fact]
        public void CorruptFile_OpensWithDefaultsThatKeepTheirInstallationID()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<PrimoSet><ApplicationSettings>");

            // The unclosed document does not make the constructor throw; the object opens with
            // defaults.
            PrimoSet opened = new PrimoSet(file);
            string id = opened.AppSet.InstallationID;
            // Reading InstallationID twice gives the same value, and saving then reopening keeps
            // it. The ID is therefore fixed once made, not new on each read.
            Assert.Equal(id, opened.AppSet.InstallationID);
            Assert.Equal(0, opened.ToXmlFile(file));

            Assert.Equal(id, new PrimoSet(file).AppSet.InstallationID);
        }

        [Fact]
        public void FromXmlFileWithLoadType_LoadsOnlyTheSectionNamed()
        {
            SavedSettings();
            PrimoSet pSet = new PrimoSet();

            Assert.Equal(0, pSet.FromXmlFile(file, LoadType.DocInfo));

            Assert.Equal("Saved title", pSet.DocOps.DocTitle);
            // Sections other than the one named keep a fresh object's values: SavePS false and a
            // key length of 128.
            Assert.False(pSet.AppSet.SavePS);
            Assert.Equal(128, pSet.SecOps.EncryptionKeyLength);
            // A missing file gives -1 through this overload, while PrimoShellDocument's
            // FromXmlFile gives -5 for the same case.
            Assert.Equal(-1, pSet.FromXmlFile(file + ".missing", LoadType.AppSettings));
        }

        [Fact]
        public void Clone_IsAnIndependentCopy()
        {
            PrimoSet pSet = SavedSettings();
            // The output name is set after saving, so the copy must take the live values, not the
            // file's.
            pSet.AppSet.OutputFileName = "out.pdf";

            PrimoSet copy = pSet.Clone();
            copy.DocOps.DocTitle = "Changed";
            copy.PDFSet.EmbedB14 = true;

            Assert.Equal("Saved title", pSet.DocOps.DocTitle);
            Assert.False(pSet.PDFSet.EmbedB14);
            Assert.Equal(40, copy.SecOps.EncryptionKeyLength);
            Assert.Equal("out.pdf", copy.AppSet.OutputFileName);
        }

        [Fact]
        public void ShellDocument_SavesOpensAndClones()
        {
            PrimoShellDocument pDoc = new PrimoShellDocument();
            pDoc.PShellSet.PDFFileName = "report.pdf";
            pDoc.PShellSet.SessionID = 3;
            Assert.Equal(0, pDoc.ToXmlFile(file));

            PrimoShellDocument opened = new PrimoShellDocument(file);
            PrimoShellDocument copy = opened.Clone();
            copy.PShellSet.PDFFileName = "other.pdf";

            Assert.Equal("report.pdf", opened.PShellSet.PDFFileName);
            Assert.Equal(3, copy.PShellSet.SessionID);
            Assert.Equal(-5, opened.FromXmlFile(file + ".missing"));
        }
    }
}
