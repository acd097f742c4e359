/*
 * SMTP connection settings: host, port, credentials and whether SSL is used, with no defaults
 * beyond the property types.
 */
namespace Dorderex.Web.Licensing
{
    public sealed class SmtpOptions
    {
        public string Host { get; set; } = null!;
        public int Port { get; set; }
        public string Username { get; set; } = null!;
        public string Password { get; set; } = null!;
        public bool EnableSsl { get; set; }
    }
}
