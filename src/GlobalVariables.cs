/*
 * Static settings and state shared by the whole process: app settings, log paths, flags, and lists
 * of error files, reprocess file names and emails. Any code can read or write them, and there is
 * no locking. The three lists have no initializer, so they are null until assigned. The two
 * monitoring flags start true and msgerror starts empty.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Library
{
    public static class GlobalVariables
    {
        public static NameValueCollection appsettings { get; set; }

        public static string logfile { get; set; }

        public static string Errorlogfile { get; set; }

        public static bool EnableFileDeletion { get; set; }

        public static string AppPath { get; set; }

        /// <summary>
        /// Helper.getBody is an extension on a list of this type, so a list assigned here can be
        /// rendered directly.
        /// </summary>
        public static List<ErrorFile> ErrorFiles { get; set; }

        public static List<string> ReprocessErrorFiles { get; set; }

        public static List<string> Emails { get; set; }

        public static bool Enable_Email_Monitoring { get; set; } = true;

        public static bool isMonitored { get; set; } = true;

        public static string EmailSubject { get; set; }

        public static string msgerror { get; set; } = string.Empty;
    }



}
