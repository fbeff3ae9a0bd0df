/*
 * Defines the enumerations used by the settings helpers. XmlBase stores OpenPDFType, PostConvType
 * and UpdateType as their integer values, so the number behind each member is what gets saved.
 */
namespace PrimoSet
{
    #region Enumerations

    public enum OpenPDFType
    {
        DontOpen = 0
        , Native = 1
        , ExistingInstance = 2
        , NewInstance = 3
        , DefaultViewer = 4
    }

    public enum PostConvType
    {
        /// <summary>
        /// Members take implicit values counting up from zero, so OpenPDF is 16. Inserting or
        /// reordering members changes what the saved numbers mean.
        /// </summary>
        None
        , CopyToPath
        , EmailToAddress
        , LaunchDocumentEditor
        , PrintToPrinter
        , SaveOriginalAsPDF
        , MailToEmail
        , UploadToVault
        , UploadToFTP
        , UploadToSharePoint
        , PrintDirectly
        , ArchiveFile
        , QuickUploadToVault
        , QuickUploadToFTP
        , QuickUploadToSharePoint
        , CreateThumbnails
        , OpenPDF
    }

    public enum UpdateType
    {
        None
        , Mandatory
        , Normal
    }

    /// <summary>
    /// The one section that FromXmlFile(File, LoadType) loads.
    /// </summary>
    public enum LoadType
    {
        AppSettings
        , DocInfo
        , PDFSet
        , SecInfo
        , Streamline
    }
    #endregion
}
