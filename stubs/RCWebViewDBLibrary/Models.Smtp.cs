// Stand-in for the maker's RCWebViewDBLibrary mailer: System.Net.Mail with the service config's mailSettings.
using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Threading.Tasks;

namespace RCWebViewDBLibrary.Models.Smtp
{
    /// <summary>
    /// Sends a site's e-mails. Mono's SmtpClient reads only the network settings from the config, so the delivery
    /// method and the pickup folder (relative to the service's folder) are taken from the mailSettings here.
    /// </summary>
    public class SmtpMailer
    {
        public SmtpMailer(int siteId)
        {
        }

        /// <summary>Sends one message to comma-separated recipients.</summary>
        public async Task SendEmail2Async(string recipients, string subject, string body)
        {
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var client = new SmtpClient { DeliveryMethod = settings.DeliveryMethod })
            using (var message = new MailMessage(settings.From, recipients, subject, body))
            {
                if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    client.PickupDirectoryLocation = Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings.SpecifiedPickupDirectory.PickupDirectoryLocation)).FullName;
                }
                await client.SendMailAsync(message);
            }
        }
    }
}
