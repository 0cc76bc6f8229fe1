/*
 * Groups a mail host, port, username, password and sender address.
 */
namespace EvvaTra.Domain.Models.Common
{
    public class MailSetting
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public string FromEmail { get; set; }
        public string Host { get; set; }
    }
}
