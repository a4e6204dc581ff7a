/*
 * Reads the two database connection strings and the log file path from environment variables,
 * falling back to local defaults when a variable is unset. Logger appends one time-stamped line
 * per call, opening the file each time.
 */
using System;
using System.IO;

namespace ERPService.Utils
{
    /// <summary>Connection strings from ERP_DB and ERP_DB_ONLINE, and the log file (ERP_LOG).</summary>
    public static class AppFactory
    {
        public static string GetDbCnnString()
        {
            return Environment.GetEnvironmentVariable("ERP_DB") ?? "Host=localhost;Port=5433;Database=erp;Username=postgres";
        }

        public static string GetDbCnnString_Online()
        {
            return Environment.GetEnvironmentVariable("ERP_DB_ONLINE") ?? "Host=localhost;Port=5433;Database=erp_online;Username=postgres";
        }

        public static void Logger(string message)
        {
            string file = Environment.GetEnvironmentVariable("ERP_LOG") ?? Path.Combine(Path.GetTempPath(), "erpservice.log");
            File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
