/*
 * Stores a support request, with name, email, subject, category and message, as a new support
 * message row tagged with the signed-in user's identifier when there is one. HandleSubmit rejects
 * attempts made under three seconds after the form loads, then saves and reports failure through
 * one error string. ResetForm clears the form and restarts that timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.Data.Entities.Support;
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dorderex.UI.Pages.Support;

public partial class Support : ComponentBase
{
    /// <summary>
    /// Data-annotation attributes declare the required fields and email format; Category defaults
    /// to "General".
    /// </summary>
    private sealed class SupportFormModel
    {
        [Required]
        public string Name { get; set; } = "";

        [Required, EmailAddress]
        public string Email { get; set; } = "";

        [Required]
        public string Subject { get; set; } = "";

        [Required]
        public string Category { get; set; } = "General";

        [Required]
        public string Message { get; set; } = "";
    }

    private SupportFormModel _model = new();

    private bool _isSubmitted;
    private bool _submitting;
    private string? _error;
    private DateTime _formLoadedUtc = DateTime.UtcNow;

    [Inject] private IAppMode AppMode { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    private async Task HandleSubmit()
    {
        _error = null;

        // Example: a submit 2.5 seconds after load gives 2.5 < 3, so nothing is saved; the
        // timestamp is kept, so a later attempt passes.
        if ((DateTime.UtcNow - _formLoadedUtc).TotalSeconds < 3)
        {
            _error = "Please wait a moment before submitting.";
            return;
        }

        _submitting = true;

        try
        {
            var authState = await AuthProvider.GetAuthenticationStateAsync();
            var user = authState.User;

            // With no NameIdentifier claim this is null, so UserId is stored as null.
            var userId = user?.FindFirstValue(ClaimTypes.NameIdentifier);

            var msg = new SupportMessage
            {
                UserId = userId,
                Name = _model.Name,
                Email = _model.Email,
                Subject = _model.Subject,
                Category = _model.Category,
                Message = _model.Message,
                Status = "New",
                CreatedUtc = DateTime.UtcNow
            };

            // A fresh context is created for each submit and disposed when the try block exits.
            await using var db = await DbFactory.CreateDbContextAsync();

            db.SupportMessages.Add(msg);
            await db.SaveChangesAsync();

            _isSubmitted = true;
        }
        catch
        {
            _error = "Unable to send message. Please try again.";
        }
        finally
        {
            // Cleared in finally so the in-progress flag cannot stay set after an exception.
            _submitting = false;
        }
    }

    private void ResetForm()
    {
        _model = new SupportFormModel();
        _isSubmitted = false;
        _submitting = false;
        _error = null;
        _formLoadedUtc = DateTime.UtcNow;
    }
}
