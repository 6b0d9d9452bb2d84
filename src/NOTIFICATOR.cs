using System;
using System.Configuration;
using System.Net.Mail;
using System.Threading.Tasks;

namespace IXRORIO
{
    /*
     * Notifies the operator when a step fails.
     * "sms": SUBJECT and CONTENT go as an e-mail to SMS_RECIPIENT at the e-mail-to-SMS gateway
     *        (appSetting SMS_GATEWAY), through the SMTP server of App.config's mailSettings.
     */
    public static class NOTIFICATOR
    {
        public static string ACTION = string.Empty;
        public static string SMS_RECIPIENT = string.Empty;
        public static string CONTENT = string.Empty;
        public static string SUBJECT = string.Empty;

        public static async Task SendNotification()
        {
            try
            {
                if (ACTION == "sms")
                {
                    using (SmtpClient client = new SmtpClient())
                    using (MailMessage message = new MailMessage())
                    {
                        message.To.Add(SMS_RECIPIENT + "@" + ConfigurationManager.AppSettings["SMS_GATEWAY"]);
                        message.Subject = SUBJECT;
                        message.Body = CONTENT;

                        await client.SendMailAsync(message);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not send the notification: " + e.Message);
            }
        }
    }
}
