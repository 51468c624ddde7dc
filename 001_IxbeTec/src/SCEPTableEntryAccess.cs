/*
 * Stores one SCEP certificate, PKCS#12 blob and password per CA and template in the SCEP table.
 * Passwords are written through ManglePassword keyed by the RowKey and unmangled on read, so
 * callers see plain passwords. Both steps need every password character to be in the 32-character
 * alphabet.
 */
using Microsoft.WindowsAzure.Storage.Table;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace IxbeTec
{
    public class SCEPTableEntryAccess
    {
        public const string SCEPTableName = "SCEP";
        private static char[] PasswordValidChars = new char[] {
    'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z', '2','3','4','5','6','7','8','9'};
        private const int PasswordBitsPerChar = 5;
        private const int PasswordTheBits = 0x1f;

        // We generate a fixed length magic string to substitute into the password
        // to obfuscate it some more.  We need an even number of characters, enough
        // to cover the longest username plus some padding.
        private static string P12MagicString = "3DF9KQAK2V2AKBG5HWPM78L8BCEKNBHBM5H7QSN2PBXFF93KFK5Y";


        public static int GetCharValue(char c)
        {
            for (int ii = 0; ii < PasswordValidChars.Length; ii++)
            {
                if (c == PasswordValidChars[ii])
                {
                    return ii;
                }
            }
            throw new Exception("Bad Password Character");
        }

        /// <summary>
        /// Shifts each password character's index by the Mangler character's code plus the
        /// magic-string character's index at the same position, with both strings cycled, mod 32.
        /// MangleIt false subtracts the same amount. Example: index 3, Mangler 'A' (65) and magic
        /// index 10 give 78 &amp; 31 = 14, which is 'Q'. Reversing gives 14 - 75 = -61, and -61
        /// &amp; 31 = 3.
        /// </summary>
        public static string ManglePassword(string srcPswd, string Mangler, bool MangleIt)
        {
            string returnMe = "";
            for (int ii = 0; ii < srcPswd.Length;ii++)
            {
                int Mangle, Val, Magic;
                // Mangler is used as raw char codes, not alphabet indexes. An empty Mangler throws
                // DivideByZeroException once the password is non-empty.
                Mangle = (int)Mangler[ii % Mangler.Length];
                Val = GetCharValue(srcPswd[ii]);
                Magic = GetCharValue(P12MagicString[ii % P12MagicString.Length]);
                if (MangleIt)
                {
                    Val += Mangle + Magic;
                }
                else
                {
                    Val -= Mangle + Magic;
                }

                // The mask gives mod 32 even for negative values, which is what lets subtraction
                // undo addition.
                Val &= PasswordTheBits;

                returnMe += PasswordValidChars[Val].ToString();
            }
            return returnMe;
        }

        public static SCEPTableEntry ReadSCEPTableEntry(string CAName, string TemplateName)
        {
            CloudTable table = CDTableHandles.GetTable(SCEPTableName, CAName);
            TableQuery<SCEPTableEntry> tq = new TableQuery<SCEPTableEntry>().Where(
                TableQuery.CombineFilters(
                    TableQuery.GenerateFilterCondition("PartitionKey", "eq", CAName),
               "and",
                TableQuery.GenerateFilterCondition("RowKey", "eq", TemplateName)));
            foreach (SCEPTableEntry oc in table.ExecuteQuery(tq))
            {
                oc.Password = ManglePassword(oc.Password, oc.RowKey, false);
                return oc;
            }
            return null;
        }

        public static void CreateUpdateSCEPTableEntry(byte[] SCEPCert, string CAName, string TemplateName, string pswd, byte[] p12, DateTime expiryDate)
        {
            CloudTable table = CDTableHandles.GetTable(SCEPTableName, CAName);
            SCEPTableEntry ote = new SCEPTableEntry(CAName, TemplateName);
            ote.SCEPCert = SCEPCert;
            ote.P12 = p12;
            ote.Password = pswd;
            ote.ExpiryDate = expiryDate;
            // This runs after the constructor sets RowKey to the template name, the same key
            // ReadSCEPTableEntry uses to unmangle.
            ote.Password = ManglePassword(ote.Password, ote.RowKey, true);
            TableOperation to = TableOperation.InsertOrReplace(
                ote);
            table.Execute(to);
        }
    }
}
