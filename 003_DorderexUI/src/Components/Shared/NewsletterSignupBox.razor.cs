/*
 * Renders a newsletter signup form for a workspace and stores each accepted submission as a
 * NewsletterSignup row. The render tree wraps the fields in an EditForm, and a valid submit runs
 * SubmitAsync. SubmitAsync checks a hidden honeypot field and how soon the form was submitted,
 * normalizes and vets the email, throttles repeat attempts per email, and vets the name. It then
 * inserts a new row or reactivates an inactive one. The flags and message set during submit drive
 * the feedback block and the button state on the next render.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Microsoft.AspNetCore.Components.Forms;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Dorderex.UI.Components.Shared;

public class NewsletterSignupBox : ComponentBase
{
    /// <summary>
    /// Scopes both the duplicate lookup and the row that SubmitAsync creates.
    /// </summary>
    [Parameter]
    public Guid WorkspaceId { get; set; }

    [Parameter]
    public bool IsOwnerStoreMode { get; set; }

    /// <summary>
    /// Written to new rows and overwritten on reactivated rows.
    /// </summary>
    [Parameter]
    public string Source { get; set; } = "public-site";

    [Inject]
    private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// Replaced with a fresh instance after each success, so the inputs render empty again.
    /// </summary>
    private SignupModel _model = new();

    /// <summary>
    /// Set while a submit is in flight; it blocks re-entry in SubmitAsync and disables the button.
    /// </summary>
    private bool _saving;
    private bool _success;
    private string? _message;
    /// <summary>
    /// Static, so it is shared by every instance of this component in the process. Keys are
    /// normalized emails, and values are the UTC time of the last attempt that was let through.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTime> RecentAttempts = new();

    /// <summary>
    /// Set when the instance is constructed, not when the user first sees the form.
    /// IsSpamSubmission measures the elapsed time from this value.
    /// </summary>
    private readonly DateTime _formRenderedUtc = DateTime.UtcNow;

    /// <summary>
    /// Matched case-insensitively against the whole part after the '@'. Only exact matches count,
    /// so a subdomain of a listed domain is not caught here.
    /// </summary>
    private static readonly HashSet<string> BlockedDomains = new(StringComparer.OrdinalIgnoreCase)
    {
        "10minutemail.com",
        "20minutemail.com",
        "anonaddy.com",
        "dispostable.com",
        "example.com",
        "example.net",
        "example.org",
        "fakeinbox.com",
        "getnada.com",
        "guerrillamail.com",
        "guerrillamail.net",
        "mailinator.com",
        "maildrop.cc",
        "mintemail.com",
        "moakt.com",
        "sharklasers.com",
        "temp-mail.org",
        "tempmail.com",
        "throwawaymail.com",
        "trashmail.com",
        "yopmail.com"
    };

    private string NewsletterDescription =>
        IsOwnerStoreMode
            ? "Sign up for new products, store updates, special announcements, and helpful reminders."
            : "Sign up for vendor news, new arrivals, booth updates, and local market announcements.";

    /// <summary>
    /// Sequence numbers are fixed literals per call site, which Blazor's diffing relies on. The
    /// message block (10 to 12) appears only when _message has text.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pm-newsletter");
        builder.AddMarkupContent(2, "<div class=\"pm-newsletter-kicker\">Stay in the loop</div>\n    ");

        builder.OpenElement(3, "h3");
        builder.AddAttribute(4, "class", "pm-newsletter-title");
        builder.AddContent(5, IsOwnerStoreMode ? "Get store updates" : "Get market updates");
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n    ");

        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "pm-newsletter-sub");
        builder.AddContent(9, NewsletterDescription);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(_message))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pm-newsletter-message " + (_success ? "success" : "error"));
            builder.AddContent(12, _message);
            builder.CloseElement();
        }

        builder.OpenComponent<EditForm>(13);
        builder.AddComponentParameter(14, nameof(EditForm.Model), _model);
        // OnValidSubmit fires only after DataAnnotationsValidator passes the SignupModel
        // attributes, so SubmitAsync's own checks run on input that already passed them.
        builder.AddComponentParameter(15, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, SubmitAsync));
        builder.AddComponentParameter(16, "class", "pm-newsletter-form");
        // The EditContext argument is ignored and the same RenderFormFields method is reused for
        // every render.
        builder.AddAttribute(17, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(_ => RenderFormFields));
        builder.CloseComponent();

        builder.CloseElement();
        builder.AddMarkupContent(55, "\n");
        // This style places the honeypot input far off-screen with zero opacity, so people do not
        // see it but it stays in the form.
        builder.AddMarkupContent(56,
            "<style>\n" +
            "    .pm-newsletter-hp {\n" +
            "        position: absolute;\n" +
            "        left: -10000px;\n" +
            "        width: 1px;\n" +
            "        height: 1px;\n" +
            "        opacity: 0;\n" +
            "        pointer-events: none;\n" +
            "    }\n" +
            "</style>");
    }

    private void RenderFormFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(18);
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n        ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "pm-newsletter-fields");

        builder.OpenComponent<InputText>(22);
        builder.AddComponentParameter(23, "class", "pm-newsletter-input");
        builder.AddComponentParameter(24, "placeholder", "Name optional");
        // Matches the MaxLength(120) on SignupModel.Name and the 120-character cap in
        // IsSpammyName.
        builder.AddComponentParameter(25, "maxlength", "120");
        builder.AddComponentParameter(26, nameof(InputText.Value), _model.Name);
        builder.AddComponentParameter(27, nameof(InputText.ValueChanged), EventCallback.Factory.Create<string?>(this, value => _model.Name = value));
        builder.AddComponentParameter(28, nameof(InputText.ValueExpression), (Expression<Func<string?>>)(() => _model.Name));
        builder.CloseComponent();
        builder.AddMarkupContent(29, "\n            ");

        builder.OpenComponent<InputText>(30);
        builder.AddComponentParameter(31, "class", "pm-newsletter-input");
        builder.AddComponentParameter(32, "type", "email");
        builder.AddComponentParameter(33, "inputmode", "email");
        builder.AddComponentParameter(34, "autocomplete", "email");
        builder.AddComponentParameter(35, "placeholder", "Email address");
        builder.AddComponentParameter(36, "maxlength", "160");
        builder.AddComponentParameter(37, nameof(InputText.Value), _model.Email);
        builder.AddComponentParameter(38, nameof(InputText.ValueChanged), EventCallback.Factory.Create<string?>(this, value => _model.Email = value));
        builder.AddComponentParameter(39, nameof(InputText.ValueExpression), (Expression<Func<string?>>)(() => _model.Email));
        builder.CloseComponent();
        builder.AddMarkupContent(40, "\n            ");

        // Honeypot field: off-screen, out of the tab order and hidden from assistive tech. Any
        // non-blank value makes IsSpamSubmission return true.
        builder.OpenComponent<InputText>(41);
        builder.AddComponentParameter(42, "class", "pm-newsletter-hp");
        builder.AddComponentParameter(43, "tabindex", "-1");
        builder.AddComponentParameter(44, "autocomplete", "off");
        builder.AddComponentParameter(45, "aria-hidden", "true");
        builder.AddComponentParameter(46, nameof(InputText.Value), _model.Website);
        builder.AddComponentParameter(47, nameof(InputText.ValueChanged), EventCallback.Factory.Create<string?>(this, value => _model.Website = value));
        builder.AddComponentParameter(48, nameof(InputText.ValueExpression), (Expression<Func<string?>>)(() => _model.Website));
        builder.CloseComponent();
        builder.AddMarkupContent(49, "\n            ");

        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "type", "submit");
        builder.AddAttribute(52, "class", "pm-newsletter-btn");
        builder.AddAttribute(53, "disabled", _saving);
        builder.AddContent(54, _saving ? "Signing up..." : "Sign Up");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Each early return still passes through finally, so _saving is always cleared.
    /// </summary>
    private async Task SubmitAsync()
    {
        if (_saving)
            return;

        _saving = true;
        // Cleared before each attempt so an earlier message does not linger.
        _message = null;
        _success = false;

        try
        {
            var email = (_model.Email ?? "").Trim().ToLowerInvariant();

            // A caught bot gets the same text as an invalid email.
            if (IsSpamSubmission())
            {
                _message = "Please enter a valid email address.";
                return;
            }

            if (!TryNormalizeEmail(email, out email))
            {
                _message = "Please enter a valid email address.";
                return;
            }

            // Runs after validation, so only well-formed addresses are recorded. It also runs
            // before the name check, so an attempt with a rejected name still starts the 20-second
            // wait.
            if (IsRateLimited(email))
            {
                _message = "Please wait a moment before trying again.";
                return;
            }

            var name = Clean(_model.Name);

            if (IsSpammyName(name))
            {
                _message = "Please enter a valid name.";
                return;
            }

            // Each submit gets its own context from the factory, disposed when the method exits.
            await using var db = await DbFactory.CreateDbContextAsync();

            // The email was lowercased and trimmed above, so the lookup uses exact equality on the
            // normalized form.
            var existing = await db.NewsletterSignups
                .FirstOrDefaultAsync(x =>
                    x.WorkspaceId == WorkspaceId &&
                    x.Email == email);

            if (existing is not null)
            {
                // An existing active row is left untouched; both branches report "already signed
                // up" as a success.
                if (!existing.IsActive)
                {
                    existing.IsActive = true;
                    existing.UnsubscribedUtc = null;
                    existing.Name = name;
                    existing.Source = Source;
                    // Reactivation resets CreatedUtc to the time of re-subscribing.
                    existing.CreatedUtc = DateTime.UtcNow;
                    await db.SaveChangesAsync();
                }

                _success = true;
                _message = "You're already signed up.";
                _model = new();
                return;
            }

            db.NewsletterSignups.Add(new NewsletterSignup
            {
                WorkspaceId = WorkspaceId,
                Email = email,
                Name = name,
                Source = Source,
                IsActive = true,
                CreatedUtc = DateTime.UtcNow
            });

            await db.SaveChangesAsync();

            _success = true;
            _message = "Thanks! You're signed up.";
            _model = new();
        }
        catch
        {
            // Any exception, including a failed save, ends here with _success still false.
            _message = "Something went wrong. Please try again.";
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>
    /// Trims and turns blank into null; for example "  Ann " becomes "Ann" and "   " becomes null.
    /// </summary>
    private static string? Clean(string? value)
    {
        value = value?.Trim();
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    private bool IsSpamSubmission()
    {
        if (!string.IsNullOrWhiteSpace(_model.Website))
            return true;

        // For example, a submit 1.5 seconds after the instance was created counts as spam.
        var elapsed = DateTime.UtcNow - _formRenderedUtc;

        return elapsed < TimeSpan.FromSeconds(2);
    }

    private static bool TryNormalizeEmail(string? value, out string email)
    {
        email = (value ?? "").Trim().ToLowerInvariant();

        if (string.IsNullOrWhiteSpace(email) || email.Length is < 6 or > 160)
            return false;

        if (email.Any(char.IsWhiteSpace) ||
            email.Contains("..") ||
            email.Contains('<') ||
            email.Contains('>'))
        {
            return false;
        }

        MailAddress address;

        try
        {
            address = new MailAddress(email);
        }
        catch
        {
            return false;
        }

        // Rejects input whose parsed address is not the whole string, such as text that
        // MailAddress reads with extra parts.
        if (!string.Equals(address.Address, email, StringComparison.OrdinalIgnoreCase))
            return false;

        var at = email.LastIndexOf('@');

        // Requires exactly one '@' that is neither the first nor the last character.
        if (at <= 0 || at != email.IndexOf('@') || at == email.Length - 1)
            return false;

        var local = email[..at];
        var domain = email[(at + 1)..];

        // Caps the local part at 64 and the domain at 253 characters.
        if (local.Length is < 1 or > 64)
            return false;

        if (domain.Length is < 4 or > 253)
            return false;

        if (!domain.Contains('.') ||
            domain.StartsWith('.') ||
            domain.EndsWith('.'))
        {
            return false;
        }

        if (domain.Contains("..") ||
            domain.Contains('_') ||
            domain.Contains('[') ||
            domain.Contains(']'))
        {
            return false;
        }

        if (BlockedDomains.Contains(domain) ||
            domain.EndsWith(".local", StringComparison.OrdinalIgnoreCase) ||
            domain.EndsWith(".test", StringComparison.OrdinalIgnoreCase) ||
            domain.EndsWith(".invalid", StringComparison.OrdinalIgnoreCase) ||
            domain.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var labels = domain.Split('.');

        if (labels.Length < 2)
            return false;

        foreach (var label in labels)
        {
            if (label.Length is < 1 or > 63)
                return false;

            // Each label is letters, digits and inner hyphens; "-shop" or "shop-" fails.
            if (!System.Text.RegularExpressions.Regex.IsMatch(
                    label,
                    "^[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$",
                    RegexOptions.IgnoreCase))
            {
                return false;
            }
        }

        var tld = labels[^1];

        // The TLD must be at least two letters. "b.c1" passes the label pattern but fails here
        // because of the digit.
        if (tld.Length < 2 || !tld.All(char.IsLetter))
            return false;

        return true;
    }

    /// <summary>
    /// Each call first prunes up to 50 entries older than 15 minutes. It then blocks the email if
    /// its last recorded attempt was under 20 seconds ago. A blocked call does not update the
    /// timestamp: with attempts at 0 s, 15 s and 21 s, the one at 15 s is blocked and the one at 21
    /// s passes.
    /// </summary>
    private static bool IsRateLimited(string email)
    {
        var now = DateTime.UtcNow;
        var cutoff = now.AddMinutes(-15);

        foreach (var item in RecentAttempts.Where(x => x.Value < cutoff).Take(50).ToList())
        {
            RecentAttempts.TryRemove(item.Key, out _);
        }

        if (RecentAttempts.TryGetValue(email, out var last) &&
            now - last < TimeSpan.FromSeconds(20))
        {
            return true;
        }

        RecentAttempts[email] = now;
        return false;
    }

    private static bool IsSpammyName(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        if (value.Length > 120)
            return true;

        if (Regex.IsMatch(value, @"https?://|www\.|<|>|{|\}", RegexOptions.IgnoreCase))
            return true;

        return false;
    }

    /// <summary>
    /// DataAnnotationsValidator checks these attributes. Website has none because it only serves as
    /// the honeypot.
    /// </summary>
    private sealed class SignupModel
    {
        [MaxLength(120)]
        public string? Name { get; set; }

        [EmailAddress]
        [MaxLength(160)]
        public string? Email { get; set; }

        public string? Website { get; set; }
    }
}
