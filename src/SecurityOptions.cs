/*
 * Holds the PDF's two password switches, both passwords, the encryption key length and revision,
 * and eight permission flags as values under this section's element, one key per property. The
 * switches, not the passwords, decide whether the PDF is encrypted, and SetPermissions folds the
 * flags into one number.
 */
using System.Xml;

namespace PrimoSet
{
    /// <summary>
    /// Passwords, encryption and permissions of the PDF.
    /// </summary>
    public class SecurityOptions : XmlSection
    {
        public SecurityOptions(XmlNode xRoot)
            : base(xRoot)
        {
        }

        /// <summary>
        /// A UserPassword with this left false encrypts nothing: ConvertTests finds no /Encrypt in
        /// that case.
        /// </summary>
        public bool OpenPwd
        {
            get { return GetValue("OpenPwd", false); }
            set { SetValue("OpenPwd", value); }
        }

        public bool EditPwd
        {
            get { return GetValue("EditPwd", false); }
            set { SetValue("EditPwd", value); }
        }

        public string UserPassword
        {
            get { return GetValue("UserPassword", ""); }
            set { SetValue("UserPassword", value); }
        }

        public string OwnerPassword
        {
            get { return GetValue("OwnerPassword", ""); }
            set { SetValue("OwnerPassword", value); }
        }

        /// <summary>
        /// The revision written to the PDF follows the key length. 40 gives /R 2 while
        /// EncryptionRevNumber still holds its default of 3, and 128 gives /R 3.
        /// </summary>
        public int EncryptionKeyLength
        {
            get { return GetValue("EncryptionKeyLength", 128); }
            set { SetValue("EncryptionKeyLength", value); }
        }

        public int EncryptionRevNumber
        {
            get { return GetValue("EncryptionRevNumber", 3); }
            set { SetValue("EncryptionRevNumber", value); }
        }

        /// <summary>
        /// Each cleared flag lowers SetPermissions' value below -4. Clearing this one subtracts 4
        /// and clearing CanExtract subtracts 512, so clearing both gives -520, which the PDF shows
        /// as the unsigned 4294966776. With every flag set, the PDF shows 4294967292, which is -4.
        /// </summary>
        public bool CanPrint
        {
            get { return GetValue("CanPrint", true); }
            set { SetValue("CanPrint", value); }
        }

        public bool CanEdit
        {
            get { return GetValue("CanEdit", true); }
            set { SetValue("CanEdit", value); }
        }

        public bool CanCopy
        {
            get { return GetValue("CanCopy", true); }
            set { SetValue("CanCopy", value); }
        }

        public bool CanAnnot
        {
            get { return GetValue("CanAnnot", true); }
            set { SetValue("CanAnnot", value); }
        }

        public bool CanModifyForms
        {
            get { return GetValue("CanModifyForms", true); }
            set { SetValue("CanModifyForms", value); }
        }

        public bool CanExtract
        {
            get { return GetValue("CanExtract", true); }
            set { SetValue("CanExtract", value); }
        }

        public bool CanAssemble
        {
            get { return GetValue("CanAssemble", true); }
            set { SetValue("CanAssemble", value); }
        }

        public bool CanPrintHighRes
        {
            get { return GetValue("CanPrintHighRes", true); }
            set { SetValue("CanPrintHighRes", value); }
        }
    }
}
