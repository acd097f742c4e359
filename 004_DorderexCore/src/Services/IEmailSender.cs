/*
 * Declares a single method that sends an HTML email with an optional plain-text body.
 */
namespace Dorderex.Core.Services
{
    public interface IEmailSender
    {
        Task SendAsync(string toEmail, string subject, string htmlBody, string? plainText = null);
    }
}
