/*
 * Configuration values for sending email through an SMTP host, with defaults of port 587, SSL on
 * and sender name "Dorderex".
 */
namespace Dorderex.Web.Licensing;

public sealed class EmailOptions
{
    public string Host { get; set; } = "";
    public int Port { get; set; } = 587;
    public bool EnableSsl { get; set; } = true;
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string FromEmail { get; set; } = "";
    public string FromName { get; set; } = "Dorderex";
}
