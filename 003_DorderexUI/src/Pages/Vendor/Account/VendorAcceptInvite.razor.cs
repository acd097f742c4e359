/*
 * Sets up the invite-acceptance page in two steps. First it reads an optional "error" query code
 * and turns it into a message for the user. Then it asks the invite service whether the token is
 * valid and keeps the invite's email. The flags it sets tell the markup whether the check has
 * finished and whether the invite can be used.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Logging;
using Dorderex.Data.Services;

namespace Dorderex.UI.Pages.Vendor.Account;

[AllowAnonymous]
[Route("/vendor/accept-invite")]
public partial class VendorAcceptInvite : ComponentBase
{
    [SupplyParameterFromQuery]
    public string? Token { get; set; }

    private bool _inviteChecked;
    private bool _inviteValid;
    private string? _email;
    private string? _error;

    [Inject]
    private ILogger<VendorAcceptInvite> Logger { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private IVendorInviteService VendorInviteService { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        // Any code not listed maps to null, so no message is shown. For "account", a "message"
        // query value is shown word for word when one is present.
        if (query.TryGetValue("error", out var errorCode))
        {
            _error = errorCode.ToString() switch
            {
                "missing" => "Enter and confirm your password.",
                "short" => "Password must be at least 6 characters.",
                "mismatch" => "The password and confirmation do not match.",
                "invalid" => "This invite is invalid or has expired.",
                "account" => query.TryGetValue("message", out var message)
                    ? message.ToString()
                    : "Unable to create access for this invite.",
                _ => null
            };
        }

        try
        {
            // A missing token is sent to the service as an empty string rather than null, so the
            // service decides validity.
            var invite = await VendorInviteService.GetValidInviteAsync(Token ?? "");
            _inviteValid = invite is not null;
            _email = invite?.Email;
        }
        catch (Exception ex)
        {
            // A load failure marks the invite invalid and replaces any error taken from the query
            // with a retry message.
            Logger.LogError(ex, "Failed to load vendor invite.");
            _inviteValid = false;
            _error = "Unable to load this invite right now. Please try again or ask the market owner to send a new invite.";
        }
        finally
        {
            // Set in finally so the page leaves its checking state on success, on an invalid
            // invite and on an exception.
            _inviteChecked = true;
        }
    }
}
