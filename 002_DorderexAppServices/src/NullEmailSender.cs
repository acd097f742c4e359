/*
 * Implements both email sender interfaces with methods that send nothing: each returns an already
 * completed task, so callers awaiting a confirmation, reset or license email continue at once and
 * no message is sent.
 */
using Microsoft.Extensions.Logging;
using Dorderex.Core.Services;

namespace Dorderex.App.Services;

public sealed class NullEmailSender : IEmailSender, IAppEmailSender
{
    public Task SendAsync(string toEmail, string subject, string htmlBody, string? plainText = null)
        => Task.CompletedTask;

    public Task SendConfirmEmailAsync(string toEmail, string confirmUrl)
        => Task.CompletedTask;

    public Task SendResetPasswordAsync(string toEmail, string resetUrl)
        => Task.CompletedTask;

    public Task SendLicenseEmailAsync(
        string toEmail,
        string product,
        string licenseKey,
        int maxActivations,
        bool updatesEnabled,
        bool cloudSyncEnabled,
        string? downloadUrl) => Task.CompletedTask;
}
