/*
 * Declares sending a license email, built from a model, to one address, with optional
 * cancellation.
 */
namespace Dorderex.Core.Licensing;

public interface ILicenseEmailService
{
    Task SendLicenseAsync(string toEmail, LicenseEmailModel model, CancellationToken ct = default);
}
