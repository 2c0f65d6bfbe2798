using System;
using System.IO;

namespace Talrelia
{
    /// <summary>
    /// The folders that the Talrelia programs share on this machine.
    /// </summary>
    public static class Utils
    {
        public static string GetTalreliaSharedDocumentsDirectory(string folderName)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
            if (string.IsNullOrEmpty(root))
            {
                // Mono has no shared documents folder
                root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            return Path.Combine(root, folderName);
        }

        public static string GetTalreliaSharedLogsDirectory()
        {
            return Path.Combine(GetTalreliaSharedDocumentsDirectory("TALRELIA"), "Logs");
        }
    }
}
