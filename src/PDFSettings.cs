/*
 * Holds the engine's conversion options as typed values under this section's element of the
 * settings document, one key per property. The second argument of GetValue is the value a fresh
 * object reports. GetPDFSettingsArray turns these values into engine arguments, and a non-empty
 * PredefinedSetting takes the place of the custom image values.
 */
using System.Xml;

namespace PrimoSet
{
    /// <summary>
    /// The PDF engine's settings. CommandLine is filled by GetPDFSettingsArray and not stored.
    /// </summary>
    public class PDFSettings : XmlSection
    {
        /// <summary>
        /// Unlike every property below, this is a plain field with no key, so read it only after
        /// GetPDFSettingsArray has filled it.
        /// </summary>
        public string CommandLine;

        public PDFSettings(XmlNode xRoot)
            : base(xRoot)
        {
        }

        public bool AutoRotatePages
        {
            get { return GetValue("AutoRotatePages", true); }
            set { SetValue("AutoRotatePages", value); }
        }

        public bool ConvertCMYKImagesToRGB
        {
            get { return GetValue("ConvertCMYKImagesToRGB", true); }
            set { SetValue("ConvertCMYKImagesToRGB", value); }
        }

        public bool EmbedAllFonts
        {
            get { return GetValue("EmbedAllFonts", true); }
            set { SetValue("EmbedAllFonts", value); }
        }

        /// <summary>
        /// Off by default, so standard base fonts such as Helvetica are referenced without
        /// /FontFile streams. ConvertTests checks that turning it on embeds them.
        /// </summary>
        public bool EmbedB14
        {
            get { return GetValue("EmbedB14", false); }
            set { SetValue("EmbedB14", value); }
        }

        /// <summary>
        /// Empty by default, which selects the custom image values. A name such as "/printer"
        /// becomes -dPDFSETTINGS=/printer, and the custom image arguments are then left out.
        /// </summary>
        public string PredefinedSetting
        {
            get { return GetValue("PredefinedSetting", ""); }
            set { SetValue("PredefinedSetting", value); }
        }

        public int Resolution
        {
            get { return GetValue("Resolution", 720); }
            set { SetValue("Resolution", value); }
        }

        /// <summary>
        /// Saved files hold the value under this exact key string, so changing the key's spelling
        /// alone would leave earlier values unread.
        /// </summary>
        public int CompatabilityLevel
        {
            get { return GetValue("CompatabilityLevel", 2); }
            set { SetValue("CompatabilityLevel", value); }
        }

        /// <summary>
        /// GetPDFSettingsArray turns the numeric codes into names: 1 here becomes
        /// -dColorImageFilter=/DCTEncode, and 2 for a downsample type becomes /Bicubic, as
        /// ConvertTests checks.
        /// </summary>
        public int ColorImageFilter
        {
            get { return GetValue("ColorImageFilter", 0); }
            set { SetValue("ColorImageFilter", value); }
        }

        public int ColorImageDownsampleType
        {
            get { return GetValue("ColorImageDownsampleType", 0); }
            set { SetValue("ColorImageDownsampleType", value); }
        }

        public int ColorImageResolution
        {
            get { return GetValue("ColorImageResolution", 72); }
            set { SetValue("ColorImageResolution", value); }
        }

        public double ColorImageDownsampleThreshold
        {
            get { return GetValue("ColorImageDownsampleThreshold", 1.5); }
            set { SetValue("ColorImageDownsampleThreshold", value); }
        }

        public int GrayImageFilter
        {
            get { return GetValue("GrayImageFilter", 0); }
            set { SetValue("GrayImageFilter", value); }
        }

        public int GrayImageDownsampleType
        {
            get { return GetValue("GrayImageDownsampleType", 0); }
            set { SetValue("GrayImageDownsampleType", value); }
        }

        public int GrayImageResolution
        {
            get { return GetValue("GrayImageResolution", 72); }
            set { SetValue("GrayImageResolution", value); }
        }

        public double GrayImageDownsampleThreshold
        {
            get { return GetValue("GrayImageDownsampleThreshold", 1.5); }
            set { SetValue("GrayImageDownsampleThreshold", value); }
        }

        public int MonoImageFilter
        {
            get { return GetValue("MonoImageFilter", 0); }
            set { SetValue("MonoImageFilter", value); }
        }

        public int MonoImageDownsampleType
        {
            get { return GetValue("MonoImageDownsampleType", 0); }
            set { SetValue("MonoImageDownsampleType", value); }
        }

        /// <summary>
        /// Mono images default to 300, not the 72 used for colour and gray. The number is passed on
        /// as it is, so 200 gives -dMonoImageResolution=200.
        /// </summary>
        public int MonoImageResolution
        {
            get { return GetValue("MonoImageResolution", 300); }
            set { SetValue("MonoImageResolution", value); }
        }

        public double MonoImageDownsampleThreshold
        {
            get { return GetValue("MonoImageDownsampleThreshold", 1.5); }
            set { SetValue("MonoImageDownsampleThreshold", value); }
        }
    }
}
