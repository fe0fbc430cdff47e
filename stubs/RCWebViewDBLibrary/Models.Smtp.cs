using System;
using System.Threading.Tasks;

namespace RCWebViewDBLibrary.Models.Smtp
{
    public class SmtpMailer
    {
        public SmtpMailer(int id)
        {
        }

        public Task SendEmail2Async(string text, string text2, string text3)
        {
            throw new NotImplementedException();
        }
    }
}
