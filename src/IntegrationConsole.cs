/*
 * Plain settings holder for one integration console: folder and log path strings, a retry count,
 * credentials, an emails string and flags, with no logic of its own. IntegrationConsoles keeps one
 * shared instance in a static property that stays null until assigned.
 */
using Library.Models;
using Newtonsoft.Json;

namespace Library
{
    public class IntegrationConsole
    {
        /// <summary>
        /// Integrated Security=True signs in with the running process's Windows account, so this
        /// default holds no user name or password.
        /// </summary>
        public string ConString { get; set; } = "Data Source=dev-desktop.example;Initial Catalog=eAdapterOutbound2;Integrated Security=True";

        public int PurposeID { get; set; }
        public string ProcessFolder { get; set; }
        public string FTPFolder { get; set; }
        public string FTPArchiveFolder { get; set; }
        public string DestinationFolder { get; set; }
        public string ToImportFolder { get; set; }
        public string SuccessFolder { get; set; }

        public string CWResponseFolder { get; set; }

        public string ErrorFolder { get; set; }
        public string ConvertedFolder { get; set; }
        public string AppPath { get; set; }
        public string LogFolder { get; set; }
        public string LogFile { get; set; }
        public string ErrorLogFile { get; set; }
        public int RetryPolicyCount { get; set; }
        public bool EnableFileDeletion { get; set; }
        /// <summary>
        /// Only ConString, executeftp and SourceType have defaults; every other property starts at
        /// its type default until set.
        /// </summary>
        public bool executeftp { get; set; } = true;
        public string SourceType { get; set; } = "FOLDER";

        public string Username { get; set; }

        public string Password { get; set; }


        public string emails { get; set; }
    }
}

namespace Library
{
    /// <summary>
    /// The IntegrationConsole of the running service; the procedures write to its folders.
    /// </summary>
    public static class IntegrationConsoles
    {
        public static IntegrationConsole globalVariables { get; set; }
    }
}
