// Stand-in for an SMS/MMS gateway, which cannot be reached from here: records each message that it would
// send in the file that the appSetting "SmsLog" names (relative to the site's folder), and answers "OK".
using System;
using System.Configuration;
using System.IO;

namespace SmsGateway
{
    public static class SmsClient
    {
        public static string Send(string number, string message, byte[] image)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SmsLog"]);
            File.AppendAllText(path, DateTime.UtcNow.ToString("u") + " to " + number + (image == null ? "" : " with an image of " + image.Length + " bytes") + ": " + message + Environment.NewLine);
            return "OK";
        }
    }
}
