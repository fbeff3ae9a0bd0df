using System;

namespace PrimoSet
{
    #region Message classes
    /// <summary>
    /// A class describes the envelope of a mail message.
    /// </summary>
    public class MailEnvelop
    {
        /// <summary>
        /// Fields only, with no validation. Unset ones keep their defaults, e.g. date is
        /// DateTime.MinValue and unread is false.
        /// </summary>
        public string id;
        public DateTime date;
        public string from;
        public string subject;
        public bool unread;
        public int atts;
    }

    /// <summary>
    /// A class describes attach in a mail message.
    /// </summary>
    public class MailAttach
    {
        public int position;
        public string path;
        public string name;
    }
    #endregion
}
