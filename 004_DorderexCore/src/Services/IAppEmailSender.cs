/*
 * Declares outgoing app email: a general HTML send with optional plain text, plus account
 * confirmation, password reset and license delivery messages. The last carries the license key,
 * activation limit, feature flags and download URL.
 */
namespace Dorderex.Core.Services
{
    public interface IAppEmailSender
    {
        Task SendAsync(string toEmail, string subject, string htmlBody, string? plainText = null);
        Task SendConfirmEmailAsync(string toEmail, string confirmUrl);
        Task SendResetPasswordAsync(string toEmail, string resetUrl);

        Task SendLicenseEmailAsync(
            string toEmail,
            string product,
            string licenseKey,
            int maxActivations,
            bool updatesEnabled,
            bool cloudSyncEnabled,
            string downloadUrl);
    }
}
