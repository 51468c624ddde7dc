/*
 * Plain record of one issued key and certificate: CA, serial, profile, issue date, whether the key
 * was archived, and a comment. It implements the non-generic IComparable by issue date alone, so
 * List.Sort orders entries newest first.
 */
using Org.BouncyCastle.Security;
using System;
using System.Security.Cryptography.X509Certificates;

namespace IxbeTec
{
    public class P12Entry : System.IComparable
    {

        public P12Entry(string caId, string serial, string profile, DateTime date, bool keyArchived, string comment)
        {
            CAId = caId;
            Serial = serial;
            Profile = profile;
            IssueDate = date;
            KeyArchived = keyArchived;
            Comment = comment;
        }

        public P12Entry()
        {

        }
        public string CAId
        {
            get;
            set;
        }
        public string Serial
        {
            get;
            set;
        }
        public string Profile
        {
            get;
            set;
        }
        public bool KeyArchived
        {
            get;
            set;
        }
        public string Comment
        {
            get;
            set;
        }
        public DateTime IssueDate
        {
            get;
            set;
        }

        /// <summary>
        /// Sorts newest first; equal dates compare as 0. The argument must be a P12Entry or the
        /// cast throws.
        /// </summary>
        public int CompareTo(Object a)
        {
            // If the argument was issued earlier than this entry, this entry sorts first. Entries
            // with equal dates compare as equal whatever their CA or serial, so their order after
            // Sort is not fixed.
            if (((P12Entry)a).IssueDate < IssueDate) {
                return -1;
            }
            if (((P12Entry)a).IssueDate == IssueDate) {
                return 0;
            }
            return 1;
        }

    }
}
