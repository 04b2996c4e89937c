// Stand-in for the Windows domain (pass-through sign-in and SID look-up), which can't be had
// here: a directory read from the accounts file that the WindowsAccountsFile setting names, one
// account a line: DOMAIN\user, password and SID, separated by tabs.
using System;
using System.IO;
using System.Linq;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Security
{
    public static class WindowsDomain
    {
        /// <summary>
        /// The SID of the account, when the password is right; else null.
        /// </summary>
        public static string LogOn(string domainName, string userName, string password)
        {
            string[] account = FindAccount(0, domainName + "\\" + userName);
            return account != null && account[1] == password ? account[2] : null;
        }

        /// <summary>
        /// DOMAIN\user of the account with that SID, or null.
        /// </summary>
        public static string LookUpAccountName(string sid)
        {
            string[] account = FindAccount(2, sid);
            return account == null ? null : account[0];
        }

        private static string[] FindAccount(int fieldIndex, string value)
        {
            return File.ReadAllLines(ApplicationPath.FromSetting("WindowsAccountsFile"))
                .Select(line => line.Split('\t'))
                .FirstOrDefault(fields => fields.Length == 3 && string.Equals(fields[fieldIndex], value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
