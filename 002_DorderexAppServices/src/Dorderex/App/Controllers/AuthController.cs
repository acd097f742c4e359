/*
 * Handles account access for a workspace app that runs either as a local desktop install or as a
 * hosted web service, chosen by IAppMode.IsLocal. Signup creates a workspace shell, then its first
 * user with the Admin role, then finalizes the workspace, and undoes earlier steps if a later one
 * fails. In web mode a Base64Url-encoded Identity token is emailed as an absolute link:
 * ConfirmEmail decodes it, signs the user in and picks a trial, checkout or onboarding by plan,
 * while login is refused until the email is confirmed. Login, resend-confirmation, password reset,
 * first-run setup and sign-out endpoints share helpers for return-URL filtering, plan aliases and
 * redirect building.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Dorderex.Data;
using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Microsoft.AspNetCore.WebUtilities;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using Dorderex.Core.Services;
using Dorderex.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Dorderex.App.Controllers;

/// <summary>
/// Every action here can be reached without signing in, so actions that need a user (RefreshSignIn,
/// Ping) check the current principal themselves.
/// </summary>
[AllowAnonymous]
public sealed class AuthController : Controller
{
    /// <summary>
    /// Static so the map outlives the per-request controller; it maps a normalized signup email to
    /// the UTC time of its last attempt, lives only in this process and is emptied on restart.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTime> SignupAttempts = new();
    /// <summary>
    /// Matched against the whole domain after the '@', case-insensitively, so a subdomain of a
    /// listed domain is not matched by this set.
    /// </summary>
    private static readonly HashSet<string> BlockedSignupEmailDomains = new(StringComparer.OrdinalIgnoreCase)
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

    /// <summary>
    /// Bound from the signup form by the field names in each FromForm attribute.
    /// </summary>
    public sealed class RegisterForm
    {
        [FromForm(Name = "workspaceName")] public string WorkspaceName { get; set; } = "";
        [FromForm(Name = "email")] public string Email { get; set; } = "";
        [FromForm(Name = "password")] public string Password { get; set; } = "";
        [FromForm(Name = "confirmPassword")] public string ConfirmPassword { get; set; } = "";
        [FromForm(Name = "returnUrl")] public string? ReturnUrl { get; set; }
        [FromForm(Name = "plan")] public string? Plan { get; set; }
        /// <summary>
        /// Any non-blank value makes LooksLikeAutomatedSignup reject the request, so the form is
        /// expected to post this field empty.
        /// </summary>
        [FromForm(Name = "website")] public string? Website { get; set; }
        /// <summary>
        /// DateTime ticks in UTC taken when the form was rendered; LooksLikeAutomatedSignup rejects
        /// a missing value or one outside the 2-second to 2-hour window.
        /// </summary>
        [FromForm(Name = "formStartedUtcTicks")] public long? FormStartedUtcTicks { get; set; }
    }

    public sealed class LoginForm
    {
        [FromForm(Name = "email")] public string Email { get; set; } = "";
        [FromForm(Name = "password")] public string Password { get; set; } = "";
        [FromForm(Name = "returnUrl")] public string? ReturnUrl { get; set; }
        /// <summary>
        /// If the form posts no rememberMe value the default true stays, so the sign-in cookie is
        /// persistent.
        /// </summary>
        [FromForm(Name = "rememberMe")] public bool RememberMe { get; set; } = true;
    }

    public sealed class ResendConfirmForm
    {
        [FromForm(Name = "email")] public string Email { get; set; } = "";
        [FromForm(Name = "returnUrl")] public string? ReturnUrl { get; set; }
    }

    public sealed class ForgotPasswordForm
    {
        [FromForm(Name = "email")] public string Email { get; set; } = "";
        [FromForm(Name = "returnUrl")] public string? ReturnUrl { get; set; }
    }

    /// <summary>
    /// UserId and Token come from the emailed reset link; they are posted back with the new
    /// password.
    /// </summary>
    public sealed class ResetPasswordForm
    {
        [FromForm(Name = "returnUrl")] public string? ReturnUrl { get; set; }
        [FromForm(Name = "userId")] public string UserId { get; set; } = "";
        [FromForm(Name = "token")] public string Token { get; set; } = "";
        [FromForm(Name = "password")] public string Password { get; set; } = "";
        [FromForm(Name = "confirmPassword")] public string ConfirmPassword { get; set; } = "";
    }

    /// <summary>
    /// Without FromForm names these properties bind by their own names.
    /// </summary>
    public sealed class SetupForm
    {
        public string StoreName { get; set; } = "";
        public string Email { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string ConfirmPassword { get; set; } = "";
    }

    private readonly UserManager<ApplicationUser> _users;
    private readonly SignInManager<ApplicationUser> _signIn;
    private readonly RoleManager<IdentityRole> _roles;
    private readonly WorkspaceProvisioningService _provisioner;
    /// <summary>
    /// May also implement IAppEmailSender, in which case its templated confirm and reset methods
    /// are used in place of the inline HTML.
    /// </summary>
    private readonly IEmailSender _email;
    private readonly IAppMode _appMode;
    private readonly IBillingGate _billing;
    /// <summary>
    /// Used here only to read a workspace's SelectedPlan.
    /// </summary>
    private readonly AppDbContext _db;
    /// <summary>
    /// Read for App:BaseUrl, the root of the absolute links placed in emails.
    /// </summary>
    private readonly IConfiguration _cfg;
    private readonly ILogger<AuthController> _logger;

    public AuthController(
        UserManager<ApplicationUser> users,
        SignInManager<ApplicationUser> signIn,
        RoleManager<IdentityRole> roles,
        WorkspaceProvisioningService provisioner,
        IEmailSender email,
        IAppMode appMode,
        IBillingGate billing,
        AppDbContext db,
        IConfiguration cfg,
        ILogger<AuthController> logger)
    {
        _users = users;
        _signIn = signIn;
        _roles = roles;
        _provisioner = provisioner;
        _email = email;
        _appMode = appMode;
        _billing = billing;
        _db = db;
        _cfg = cfg;
        _logger = logger;
    }

    /// <summary>
    /// Validates the signup form in order of cost, provisions workspace and user with rollback on
    /// each failure, then either signs in (local) or emails a confirmation link (web). Every
    /// validation failure goes back to /signup through RedirectRegisterError.
    /// </summary>
    [HttpPost("/auth/signup")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Register([FromForm] RegisterForm form)
    {
        // A missing or non-local return URL falls back to the owner dashboard.
        var returnUrl = SanitizeReturnUrl(form.ReturnUrl) ?? "/owner/dashboard";
        // Never send local desktop users to /billing or /checkout.
        if (_appMode.IsLocal && IsWebBillingReturnUrl(returnUrl))
            returnUrl = "/owner/dashboard";
        // Unknown or blank plans become "", which later checks treat as no plan.
        var plan = NormalizePlan(form.Plan);
        var email = (form.Email ?? "").Trim();
        var password = form.Password ?? "";
        var confirmPassword = form.ConfirmPassword ?? "";
        var workspaceName = (form.WorkspaceName ?? "").Trim();

        // Runs on the trimmed but not yet normalized email, before any other validation.
        if (LooksLikeAutomatedSignup(form, email))
            return RedirectRegisterError("Unable to process signup. Please wait a moment and try again.", returnUrl, plan, email);

        // The out parameter is assigned even when validation fails, so the error redirect carries
        // the trimmed, lowercased address.
        if (!TryNormalizeSignupEmail(email, out email))
            return RedirectRegisterError("Enter a valid business email address.", returnUrl, plan, email);

        if (password.Length < 8)
            return RedirectRegisterError("Password must be at least 8 characters.", returnUrl, plan, email);

        if (!string.Equals(password, confirmPassword, StringComparison.Ordinal))
            return RedirectRegisterError("Passwords do not match.", returnUrl, plan, email);

        // Measured after trimming: "  A  " has length 1 and is rejected.
        if (workspaceName.Length is < 2 or > 120)
            return RedirectRegisterError("Business name must be 2–120 characters.", returnUrl, plan, email);

        if (LooksSpammyWorkspaceName(workspaceName))
            return RedirectRegisterError("Enter a valid business name.", returnUrl, plan, email);

        // Records this attempt as a side effect, so a retry within 30 seconds is refused even when
        // this request fails at a later step, such as a duplicate email.
        if (IsSignupRateLimited(email))
            return RedirectRegisterError("Please wait a moment before trying again.", returnUrl, plan, email);

        // The match is against the normalized, lowercased address.
        var emailInUse = await _users.FindByEmailAsync(email);
        if (emailInUse != null)
            return RedirectRegisterError("An account with that email already exists. Please log in.", returnUrl, plan, email);

        Guid workspaceId;
        try
        {
            // The workspace must exist first because the new user carries its WorkspaceId.
            workspaceId = await _provisioner.CreateWorkspaceShellAsync(workspaceName, plan);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Signup workspace creation failed. WorkspaceName={WorkspaceName}, Plan={Plan}, Email={Email}", workspaceName, plan, email);
            // Prefers the inner exception's message, which for database failures usually holds the
            // underlying error.
            var detail = ex.InnerException?.Message ?? ex.Message;
            // Only in the Development environment does the user see the exception detail;
            // elsewhere the message is generic and the detail goes only to the log.
            if (HttpContext.RequestServices.GetRequiredService<Microsoft.AspNetCore.Hosting.IWebHostEnvironment>().IsDevelopment())
                return RedirectRegisterError($"Unable to create workspace. {detail}", returnUrl, plan, email);
            return RedirectRegisterError("Unable to create workspace. Please try again.", returnUrl, plan, email);
        }

        var user = new ApplicationUser
        {
            UserName = email,
            Email = email,
            WorkspaceId = workspaceId
        };

        // CreateAsync applies Identity's configured password and user validators, so it can fail
        // even after the 8-character check above; their messages are joined for the user.
        var create = await _users.CreateAsync(user, password);
        if (!create.Succeeded)
        {
            // Nothing else references the shell yet, so deleting it undoes the signup completely.
            await _provisioner.DeleteWorkspaceShellAsync(workspaceId);
            return RedirectRegisterError(JoinErrors(create.Errors), returnUrl, plan, email);
        }

        // The first user of a self-service workspace becomes its Admin.
        var roleResult = await _users.AddToRoleAsync(user, "Admin");
        if (!roleResult.Succeeded)
        {
            // The user is deleted before the workspace shell, reversing the creation order.
            await _users.DeleteAsync(user);
            await _provisioner.DeleteWorkspaceShellAsync(workspaceId);
            return RedirectRegisterError("Unable to assign role. Please try again.", returnUrl, plan, email);
        }

        try
        {
            // Runs only once the user exists, because it takes the user's Id.
            await _provisioner.FinalizeWorkspaceForSignupAsync(user.Id, workspaceId, workspaceName, plan);
        }
        catch (Exception ex)
        {
            await _users.DeleteAsync(user);
            await _provisioner.DeleteWorkspaceShellAsync(workspaceId);
            // Unlike the creation failure above, the exception message is shown in every
            // environment.
            return RedirectRegisterError($"Unable to finalize workspace. {ex.Message}", returnUrl, plan, email);
        }

        // Local/offline mode has no email confirmation flow configured.
        // Sign in directly to avoid a dead-end login screen during first-run setup.
        if (_appMode.IsLocal)
        {
            // No confirmation step in local mode, so the account is usable at once.
            await _signIn.SignInAsync(user, isPersistent: true);
            // Growth starts a 14-day trial right away here; in web mode the same call happens in
            // ConfirmEmail.
            if (plan == "growth" && user.WorkspaceId != Guid.Empty)
                await _billing.EnsureTrialStartedAsync(user.WorkspaceId, 14);
            return LocalRedirect(returnUrl);
        }

        // Web/cloud mode requires verified email before login.
        var token = await _users.GenerateEmailConfirmationTokenAsync(user);
        // Identity tokens can contain characters that break in a query string; Base64Url over the
        // UTF-8 bytes keeps them intact, and ConfirmEmail reverses exactly this encoding.
        var encoded = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));
        // The plan rides along in the link so ConfirmEmail can fall back to it if the workspace
        // has none.
        var confirmUrl = BuildConfirmUrl(user.Id, encoded, returnUrl, plan);
        try
        {
            // A sender that offers the templated method is used for it; any other IEmailSender
            // gets the inline HTML.
            if (_email is IAppEmailSender appEmail)
                await appEmail.SendConfirmEmailAsync(email, confirmUrl);
            else
                await _email.SendAsync(
                    toEmail: email,
                    subject: "Confirm your Dorderex email",
                    htmlBody: $@"<p>Confirm your email to activate your Dorderex account.</p>
                           <p><a href=""{confirmUrl}"">Confirm email</a></p>
                           <p>If you did not request this, you can ignore this email.</p>"
                );
        }
        catch
        {
            // The account and workspace are kept; needsConfirm=1 lets the login page offer a
            // resend for this email.
            return Redirect($"/login?error={Uri.EscapeDataString("Account created, but we could not send the confirmation email. Please use 'Resend confirmation' or contact support.")}&needsConfirm=1&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        // The user is not signed in; login will keep refusing until ConfirmEmail succeeds.
        return Redirect($"/login?msg={Uri.EscapeDataString("Check your inbox to confirm your email before logging in.")}&needsConfirm=1&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
    }

    /// <summary>
    /// Target of the emailed confirmation link; on success it signs the user in and routes by the
    /// workspace plan.
    /// </summary>
    [HttpGet("/auth/confirm-email")]
    public async Task<IActionResult> ConfirmEmail([FromQuery] string userId, [FromQuery] string token, [FromQuery] string? returnUrl, [FromQuery] string? plan)
    {
        // The link's returnUrl is sanitized again because it arrives in the query string.
        var ru = SanitizeReturnUrl(returnUrl) ?? "/owner/dashboard";

        // Local/offline mode should not use email confirmation flow.
        if (_appMode.IsLocal)
        {
            return Redirect("/login?msg=" + Uri.EscapeDataString("Local mode does not require email confirmation.") +
                            "&returnUrl=" + Uri.EscapeDataString(ru));
        }

        // Every invalid-link case returns the same message, without saying which part failed.
        if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(token))
        {
            return Redirect("/login?error=" + Uri.EscapeDataString("Invalid confirmation link.") +
                            "&returnUrl=" + Uri.EscapeDataString(ru));
        }

        var user = await _users.FindByIdAsync(userId);
        if (user == null)
        {
            return Redirect("/login?error=" + Uri.EscapeDataString("Invalid confirmation link.") +
                            "&returnUrl=" + Uri.EscapeDataString(ru));
        }

        string decoded;
        try
        {
            // Reverses the encoding in Register; text that is not valid Base64Url throws and is
            // reported as an invalid token.
            var decodedBytes = WebEncoders.Base64UrlDecode(token);
            decoded = Encoding.UTF8.GetString(decodedBytes);
        }
        catch
        {
            return Redirect("/login?error=" + Uri.EscapeDataString("Invalid confirmation token.") +
                            "&returnUrl=" + Uri.EscapeDataString(ru));
        }

        // Identity validates the token against this user; a token for another user or a reused
        // stale token fails here.
        var confirmResult = await _users.ConfirmEmailAsync(user, decoded);
        if (!confirmResult.Succeeded)
        {
            return Redirect($"/login?error={Uri.EscapeDataString("Email confirmation failed.")}&returnUrl={Uri.EscapeDataString(ru)}&email={Uri.EscapeDataString(user.Email ?? "")}");
        }

        // Rotating the stamp invalidates cookies issued before confirmation once they are next
        // validated.
        await _users.UpdateSecurityStampAsync(user);

        // Log the user in immediately after confirmation.
        await _signIn.SignInAsync(user, isPersistent: true);

        // Yields null when the user has no workspace row, which NormalizePlan turns into "".
        var workspace = await _db.Workspaces.AsNoTracking().Where(w => w.Id == user.WorkspaceId).Select(w => w.SelectedPlan).FirstOrDefaultAsync();
        // The stored workspace plan wins over the link's plan; for example a workspace with "pro"
        // resolves to "growth" whatever the link says.
        var resolvedPlan = NormalizePlan(workspace);
        if (string.IsNullOrWhiteSpace(resolvedPlan))
            resolvedPlan = NormalizePlan(plan);

        // Growth gets a 14-day trial and no checkout.
        if (resolvedPlan == "growth" && user.WorkspaceId != Guid.Empty)
        {
            await _billing.EnsureTrialStartedAsync(user.WorkspaceId, 14);
            return LocalRedirect("/owner/onboarding");
        }

        // IsLocal is always false at this point because local mode returned earlier; the paid
        // plans listed go to checkout, and no plan goes to onboarding.
        var needsCheckout = !_appMode.IsLocal &&
                            (resolvedPlan == "essential" || resolvedPlan == "marketplace" ||
                             resolvedPlan == "local" || resolvedPlan == "local-marketplace-sync" || resolvedPlan == "updates");

        if (needsCheckout)
            return LocalRedirect($"/checkout?plan={Uri.EscapeDataString(resolvedPlan)}&returnUrl={Uri.EscapeDataString(ru)}");

        return LocalRedirect("/owner/onboarding");
    }

    /// <summary>
    /// Checks in order: required fields, account existence, vendor role, support-admin handling,
    /// email confirmation, then the password with lockout.
    /// </summary>
    [HttpPost("/auth/login")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Login([FromForm] LoginForm form)
    {
        var returnUrl = SanitizeReturnUrl(form.ReturnUrl) ?? "/owner/dashboard";
        if (_appMode.IsLocal && IsWebBillingReturnUrl(returnUrl))
            returnUrl = "/owner/dashboard";
        var email = (form.Email ?? "").Trim();
        var password = form.Password ?? "";

        // A whitespace-only password counts as missing.
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            return Redirect(
                $"/login?error={Uri.EscapeDataString("Email and password are required.")}" +
                $"&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        // An unknown email gets the same message as a wrong password.
        var user = await _users.FindByEmailAsync(email);
        if (user == null)
        {
            return Redirect(
                $"/login?error={Uri.EscapeDataString("Invalid login attempt.")}" +
                $"&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        // Accounts holding the Vendor role, in any letter case, are sent to their own login before
        // the password is checked.
        var roles = await _users.GetRolesAsync(user);
        if (roles.Any(r => string.Equals(r, "Vendor", StringComparison.OrdinalIgnoreCase)))
        {
            var vendorOnly = "Vendor accounts must use the <a href='/vendor/login'>Vendor Portal login</a>.";
            return Redirect(
                $"/login?error={Uri.EscapeDataString(vendorOnly)}" +
                $"&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        // Either the stored or the typed email may match, after trimming and ignoring case.
        var isSupportAdmin = IsSupportAdminEmail(user.Email) || IsSupportAdminEmail(email);
        // Runs before the password check, so the matching account is confirmed and granted the
        // admin role whether or not this attempt succeeds.
        if (isSupportAdmin)
            await EnsureSupportAdminAccessAsync(user);

        // Local mode and the support-admin account skip the confirmed-email requirement.
        var requiresEmailConfirmation = !_appMode.IsLocal && !isSupportAdmin;
        if (requiresEmailConfirmation && !await _users.IsEmailConfirmedAsync(user))
        {
            return Redirect(
                $"/login?msg={Uri.EscapeDataString("Check your inbox to confirm your email before logging in.")}" +
                $"&needsConfirm=1&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        // The security stamp is rotated before the password sign-in when the password is correct.
        // Any existing sessions for this user become invalid on their next validation.
        if (await _users.CheckPasswordAsync(user, password))
            await _users.UpdateSecurityStampAsync(user);

        // lockoutOnFailure counts each failed password toward Identity's lockout limit.
        var result = await _signIn.PasswordSignInAsync(user, password, form.RememberMe, lockoutOnFailure: true);
        if (result.Succeeded)
        {
            // Roles are re-read because EnsureSupportAdminAccessAsync may have added one after the
            // first read.
            var userRoles = await _users.GetRolesAsync(user);
            if (isSupportAdmin || userRoles.Any(x => string.Equals(x, "DorderexAdmin", StringComparison.OrdinalIgnoreCase)))
                return LocalRedirect("/dorderex-admin");

            // In web mode a workspace user without any paid or trial access is sent to checkout
            // instead of the return URL.
            if (!_appMode.IsLocal && user.WorkspaceId != Guid.Empty)
            {
                var access = await _billing.GetEntitlementsAsync(user.WorkspaceId);
                if (!access.HasAnyAccess)
                    return LocalRedirect("/checkout");
            }
            // The start page receives the return URL as its target parameter.
            var dest = "/starting.html?mode=start&target=" + Uri.EscapeDataString(returnUrl);
            return LocalRedirect(dest);
        }

        // Reached when the lockout limit is hit by this or earlier failures.
        if (result.IsLockedOut)
        {
            return Redirect(
                $"/login?error={Uri.EscapeDataString("Account locked due to failed attempts. Try again later.")}" +
                $"&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        // Identity reports NotAllowed when its sign-in preconditions, such as a required confirmed
        // email, are unmet.
        if (result == Microsoft.AspNetCore.Identity.SignInResult.NotAllowed)
        {
            return Redirect(
                $"/login?error={Uri.EscapeDataString("Login not allowed.")}" +
                $"&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        return Redirect(
            $"/login?error={Uri.EscapeDataString("Invalid login attempt.")}" +
            $"&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
    }

    /// <summary>
    /// Idempotent: it confirms the email, creates the admin role if missing and adds the user to
    /// it, writing only what is missing.
    /// </summary>
    private async Task EnsureSupportAdminAccessAsync(ApplicationUser user)
    {
        var changed = false;
        // The user is written back only when the flag actually changed.
        if (!user.EmailConfirmed)
        {
            user.EmailConfirmed = true;
            changed = true;
        }
        if (changed)
            await _users.UpdateAsync(user);

        const string role = "DorderexAdmin";
        // The role is created on demand so AddToRoleAsync cannot fail for lack of it.
        if (!await _roles.RoleExistsAsync(role))
            await _roles.CreateAsync(new IdentityRole(role));
        if (!await _users.IsInRoleAsync(user, role))
            await _users.AddToRoleAsync(user, role);
    }

    /// <summary>
    /// Compares the trimmed input, ignoring case, with one fixed address.
    /// </summary>
    private static bool IsSupportAdminEmail(string? email)
        => string.Equals((email ?? "").Trim(), "support@dorderex.example", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Sends a fresh confirmation link to an unconfirmed web-mode account.
    /// </summary>
    [HttpPost("/auth/resend-confirmation")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ResendConfirmation([FromForm] ResendConfirmForm form)
    {
        var returnUrl = SanitizeReturnUrl(form.ReturnUrl) ?? "/owner/dashboard";
        if (_appMode.IsLocal && IsWebBillingReturnUrl(returnUrl))
            returnUrl = "/owner/dashboard";

        // Local mode has no confirmation flow, so nothing is sent.
        if (_appMode.IsLocal)
        {
            return Redirect("/login?msg=" + Uri.EscapeDataString("Local mode does not require email confirmation.") +
                            "&returnUrl=" + Uri.EscapeDataString(returnUrl));
        }

        var email = (form.Email ?? "").Trim();
        if (string.IsNullOrWhiteSpace(email))
        {
            return Redirect("/login?error=" + Uri.EscapeDataString("Enter your email to resend confirmation.") +
                            "&returnUrl=" + Uri.EscapeDataString(returnUrl));
        }

        // Neutral message for unknown accounts (avoid account enumeration).
        var neutralMsg = "If an account exists, a confirmation email has been sent.";

        // An unknown email ends with the same neutral text as a successful send.
        var user = await _users.FindByEmailAsync(email);
        if (user == null)
        {
            return Redirect($"/login?msg={Uri.EscapeDataString(neutralMsg)}&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        // A confirmed account gets a direct prompt to log in and no email.
        var alreadyConfirmed = await _users.IsEmailConfirmedAsync(user);
        if (alreadyConfirmed)
        {
            // User can login directly.
            return Redirect($"/login?msg={Uri.EscapeDataString("Your email is already confirmed. Please log in.")}&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        // The plan comes from the workspace, since this form carries none.
        var selectedPlan = await _db.Workspaces.AsNoTracking().Where(w => w.Id == user.WorkspaceId).Select(w => w.SelectedPlan).FirstOrDefaultAsync();
        var plan = NormalizePlan(selectedPlan);
        // A new token is generated and encoded exactly as in Register.
        var token = await _users.GenerateEmailConfirmationTokenAsync(user);
        var encoded = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));
        var confirmUrl = BuildConfirmUrl(user.Id, encoded, returnUrl, plan);
        try
        {
            if (_email is IAppEmailSender appEmail)
                await appEmail.SendConfirmEmailAsync(email, confirmUrl);
            else
                await _email.SendAsync(
                    toEmail: email,
                    subject: "Confirm your Dorderex email",
                    htmlBody: $@"<p>Confirm your email to activate your Dorderex account.</p>
                           <p><a href=""{confirmUrl}"">Confirm email</a></p>
                           <p>If you did not request this, you can ignore this email.</p>"
                );
        }
        catch
        {
            return Redirect($"/login?error={Uri.EscapeDataString("We couldn't send the confirmation email right now. Please try again.")}&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
        }

        return Redirect($"/login?msg={Uri.EscapeDataString("Confirmation email sent. Check your inbox.")}&needsConfirm=1&returnUrl={Uri.EscapeDataString(returnUrl)}&email={Uri.EscapeDataString(email)}");
    }

    /// <summary>
    /// Emails a reset link; the response page depends on which area the return URL points into.
    /// </summary>
    [HttpPost("/auth/forgot-password")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ForgotPassword([FromForm] ForgotPasswordForm form)
    {
        var returnUrl = SanitizeReturnUrl(form.ReturnUrl) ?? "/login";
        var email = (form.Email ?? "").Trim();
        // For example a return URL of "/vendor/orders" answers on "/vendor-forgot"; one not
        // starting with /vendor or /owner answers on "/forgot".
        var responsePage = ResolveForgotPasswordPage(returnUrl);
        const string neutralMessage = "If an account exists, a password reset link has been sent.";

        // Local mode and a blank email redirect without returnUrl or email.
        if (_appMode.IsLocal)
        {
            return Redirect(QueryHelpers.AddQueryString(responsePage, "msg",
                "Local mode does not support email password reset."));
        }

        if (string.IsNullOrWhiteSpace(email))
        {
            return Redirect(QueryHelpers.AddQueryString(responsePage, "error", "Enter your email address."));
        }

        // An unknown email gets the same neutral message and parameters as a successful send.
        var user = await _users.FindByEmailAsync(email);
        if (user == null)
        {
            return Redirect(QueryHelpers.AddQueryString(responsePage, new Dictionary<string, string?>
            {
                ["msg"] = neutralMessage,
                ["returnUrl"] = returnUrl,
                ["email"] = email
            }));
        }

        // The token is Base64Url-encoded for the link, as with confirmation tokens.
        var token = await _users.GeneratePasswordResetTokenAsync(user);
        var encodedToken = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));
        var resetUrl = BuildResetPasswordUrl(user.Id, encodedToken, returnUrl);

        try
        {
            if (_email is IAppEmailSender appEmail)
                await appEmail.SendResetPasswordAsync(email, resetUrl);
            else
                await _email.SendAsync(
                    toEmail: email,
                    subject: "Reset your Dorderex password",
                    htmlBody: $@"<p>Use the link below to reset your Dorderex password.</p>
                           <p><a href=""{resetUrl}"">Reset password</a></p>
                           <p>If you did not request this, you can ignore this email.</p>"
                );
        }
        catch
        {
            return Redirect(QueryHelpers.AddQueryString(responsePage, new Dictionary<string, string?>
            {
                ["error"] = "We couldn't send the password reset email right now. Please try again.",
                ["returnUrl"] = returnUrl,
                ["email"] = email
            }));
        }

        // A successful send ends with the same neutral message as an unknown account.
        return Redirect(QueryHelpers.AddQueryString(responsePage, new Dictionary<string, string?>
        {
            ["msg"] = neutralMessage,
            ["returnUrl"] = returnUrl,
            ["email"] = email
        }));
    }

    /// <summary>
    /// Applies a new password using the userId and token posted from the reset page; each failure
    /// returns to /reset with the same userId and token.
    /// </summary>
    [HttpPost("/auth/reset-password")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ResetPassword([FromForm] ResetPasswordForm form)
    {
        var returnUrl = SanitizeReturnUrl(form.ReturnUrl) ?? "/login";
        var userId = form.UserId ?? "";
        var token = form.Token ?? "";
        var password = form.Password ?? "";
        var confirmPassword = form.ConfirmPassword ?? "";

        // Local mode has no emailed reset, so nothing is changed.
        if (_appMode.IsLocal)
        {
            return Redirect("/login?msg=" + Uri.EscapeDataString("Local mode does not support email password reset."));
        }

        // Blank identifiers are checked before the password rules.
        if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(token))
        {
            return Redirect(BuildResetRedirect("Invalid or expired reset link.", returnUrl, userId, token));
        }

        if (password.Length < 8)
        {
            return Redirect(BuildResetRedirect("Password must be at least 8 characters.", returnUrl, userId, token));
        }

        if (!string.Equals(password, confirmPassword, StringComparison.Ordinal))
        {
            return Redirect(BuildResetRedirect("Passwords do not match.", returnUrl, userId, token));
        }

        // An unknown id gets the same message as a missing token.
        var user = await _users.FindByIdAsync(userId);
        if (user == null)
        {
            return Redirect(BuildResetRedirect("Invalid or expired reset link.", returnUrl, userId, token));
        }

        // The posted token is passed on as received, with no decoding in this method.
        var resetResult = await _users.ResetPasswordAsync(user, token, password);
        if (!resetResult.Succeeded)
        {
            // Identity's own errors, such as an expired token or a failing password validator, are
            // joined into one message.
            return Redirect(BuildResetRedirect(JoinErrors(resetResult.Errors), returnUrl, userId, token));
        }

        // Rotating the stamp makes cookies issued before the reset fail their next validation.
        await _users.UpdateSecurityStampAsync(user);
        // For example a return URL of "/owner/settings" lands on "/owner-login"; one under /vendor
        // lands on "/vendor/login".
        var targetLoginPage = ResolveLoginPage(returnUrl);
        return Redirect(QueryHelpers.AddQueryString(targetLoginPage, new Dictionary<string, string?>
        {
            ["msg"] = "Password updated. Please log in.",
            ["returnUrl"] = returnUrl,
            ["email"] = user.Email ?? ""
        }));
    }

    // Maps plan aliases to canonical plan ids.
    private static string NormalizePlan(string? plan)
    {
        // Worked examples: " Local_License " becomes "local-license", then "local"; "Business"
        // becomes "marketplace"; "addon_updates" becomes "addon-updates", then "updates"; "gold"
        // becomes "".
        var normalized = (plan ?? "").Trim().ToLowerInvariant();

        if (normalized == "starter") normalized = "essential";
        if (normalized == "pro") normalized = "growth";
        if (normalized == "business") normalized = "marketplace";

        // Underscores become hyphens only after the single-word aliases, so every later comparison
        // uses hyphenated forms.
        normalized = normalized.Replace("_", "-");
        if (normalized == "addon-updates") normalized = "updates";

        if (normalized is "local-license" or "license" or "license-local" or "license-local-basic")
            normalized = "local";
        if (normalized is "license-local-vendor-market" or "local-vendor-market")
            normalized = "local";

        if (normalized is "marketplace-connection" or "local-marketplace-connection" or "local-plus-marketplace")
            normalized = "local-marketplace-sync";

        if (normalized == "license-updates") normalized = "updates";

        // Only the six canonical ids survive; anything else returns "", never null.
        return normalized is "essential" or "growth" or "marketplace" or "local" or "local-marketplace-sync" or "updates"
            ? normalized
            : "";
    }

    /// <summary>
    /// Returns the URL unchanged or null: "/owner/dashboard" passes, while "//host/x", "/\host" and
    /// any absolute URL with a scheme return null.
    /// </summary>
    private static string? SanitizeReturnUrl(string? returnUrl)
    {
        if (string.IsNullOrWhiteSpace(returnUrl))
            return null;

        // Allow only local, relative URLs.
        if (!returnUrl.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            return null;

        // Prevent protocol-relative URLs that can escape the domain.
        if (returnUrl.StartsWith("//", StringComparison.OrdinalIgnoreCase) ||
            returnUrl.StartsWith("/\\", StringComparison.Ordinal))
            return null;

        return returnUrl;
    }

    /// <summary>Local desktop should not be sent into hosted web checkout / billing pages.</summary>
    private static bool IsWebBillingReturnUrl(string? returnUrl)
    {
        // Prefix match, so "/checkout?plan=growth" and "/billing/history" both return true.
        if (string.IsNullOrWhiteSpace(returnUrl))
            return false;
        return returnUrl.StartsWith("/checkout", StringComparison.OrdinalIgnoreCase) ||
               returnUrl.StartsWith("/billing", StringComparison.OrdinalIgnoreCase) ||
               returnUrl.StartsWith("/pricing", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Joins each error's description with single spaces, in the order Identity returned them.
    /// </summary>
    private static string JoinErrors(IEnumerable<IdentityError> errors)
        => string.Join(" ", errors.Select(e => e.Description));

    /// <summary>
    /// Returns true on any sign of a bot: a filled hidden field, a missing or impossible start
    /// time, a form submitted too fast or too late, or markup or a URL in the email.
    /// </summary>
    private static bool LooksLikeAutomatedSignup(RegisterForm form, string email)
    {
        if (!string.IsNullOrWhiteSpace(form.Website))
            return true;

        if (!form.FormStartedUtcTicks.HasValue)
            return true;

        DateTime startedAtUtc;
        try
        {
            // The DateTime constructor throws for ticks outside its range, such as negative
            // values, and that is treated as automated.
            startedAtUtc = new DateTime(form.FormStartedUtcTicks.Value, DateTimeKind.Utc);
        }
        catch
        {
            return true;
        }

        // For example a form started 1 second ago, or 3 hours ago, is rejected; 30 seconds ago
        // passes.
        var elapsed = DateTime.UtcNow - startedAtUtc;
        if (elapsed < TimeSpan.FromSeconds(2) || elapsed > TimeSpan.FromHours(2))
            return true;

        if (email.Contains('<') || email.Contains('>') || email.Contains("http://", StringComparison.OrdinalIgnoreCase) || email.Contains("https://", StringComparison.OrdinalIgnoreCase))
            return true;

        return false;
    }

    /// <summary>
    /// Always sets the out value to the trimmed lowercase input, then returns true only for an
    /// address that passes all the structural and domain checks below.
    /// </summary>
    private static bool TryNormalizeSignupEmail(string? value, out string email)
    {
        email = (value ?? "").Trim().ToLowerInvariant();
        if (email.Length is < 6 or > 160)
            return false;
        if (email.Any(char.IsWhiteSpace) || email.Contains("..") || email.Contains('<') || email.Contains('>'))
            return false;

        try
        {
            // The parsed Address must equal the input, so anything MailAddress would accept only
            // by rewriting it is refused.
            var parsed = new MailAddress(email);
            if (!string.Equals(parsed.Address, email, StringComparison.OrdinalIgnoreCase))
                return false;
        }
        catch
        {
            return false;
        }

        // Requires exactly one '@', neither first nor last: the first and last index must agree.
        var at = email.LastIndexOf('@');
        if (at <= 0 || at != email.IndexOf('@') || at == email.Length - 1)
            return false;

        var local = email[..at];
        var domain = email[(at + 1)..];
        // 64 and 253 are the usual mail limits for the local part and the domain.
        if (local.Length is < 1 or > 64 || domain.Length is < 4 or > 253)
            return false;
        if (!domain.Contains('.') || domain.StartsWith('.') || domain.EndsWith('.'))
            return false;
        if (domain.Contains("..") || domain.Contains('_') || domain.Contains('[') || domain.Contains(']'))
            return false;

        // Disposable and reserved domains are refused, including any under the .local, .test,
        // .invalid and .example suffixes.
        if (BlockedSignupEmailDomains.Contains(domain) ||
            domain.EndsWith(".local", StringComparison.OrdinalIgnoreCase) ||
            domain.EndsWith(".test", StringComparison.OrdinalIgnoreCase) ||
            domain.EndsWith(".invalid", StringComparison.OrdinalIgnoreCase) ||
            domain.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            return false;

        // Each dot-separated label must be 1–63 letters, digits or inner hyphens, so "my-shop.com"
        // passes and "-shop.com" fails.
        var labels = domain.Split('.');
        if (labels.Length < 2)
            return false;
        foreach (var label in labels)
        {
            if (label.Length is < 1 or > 63)
                return false;
            if (!Regex.IsMatch(label, "^[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.IgnoreCase))
                return false;
        }

        // The last label must be letters only and at least 2 long: "b.co" passes, "b.c1" fails.
        var tld = labels[^1];
        return tld.Length >= 2 && tld.All(char.IsLetter);
    }

    /// <summary>
    /// Refuses a second signup for the same email within 30 seconds; otherwise records the attempt
    /// and returns false.
    /// </summary>
    private static bool IsSignupRateLimited(string email)
    {
        var now = DateTime.UtcNow;
        var cutoff = now.AddMinutes(-30);
        // Each call removes at most 100 entries older than 30 minutes, bounding both the map's
        // growth and the work per request.
        foreach (var old in SignupAttempts.Where(x => x.Value < cutoff).Take(100).ToList())
            SignupAttempts.TryRemove(old.Key, out _);

        // A match within 30 seconds returns early without updating the stored time.
        if (SignupAttempts.TryGetValue(email, out var previous) && now - previous < TimeSpan.FromSeconds(30))
            return true;

        SignupAttempts[email] = now;
        return false;
    }

    private static bool LooksSpammyWorkspaceName(string value)
    {
        if (value.Length > 120)
            return true;
        return Regex.IsMatch(value, @"https?://|www\.|<|>|\{|\}", RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Builds a /signup redirect with the error and return URL, adding plan and email only when
    /// non-blank so the form can refill them.
    /// </summary>
    private IActionResult RedirectRegisterError(string error, string returnUrl, string? plan, string? email)
    {
        var to = "/signup?error=" + Uri.EscapeDataString(error) + "&returnUrl=" + Uri.EscapeDataString(returnUrl);
        if (!string.IsNullOrWhiteSpace(plan))
            to += "&plan=" + Uri.EscapeDataString(plan);
        if (!string.IsNullOrWhiteSpace(email))
            to += "&email=" + Uri.EscapeDataString(email);

        return new RedirectResult(to);
    }

    /// <summary>
    /// Builds the absolute confirmation link for the email, since it is opened outside the app.
    /// </summary>
    private string BuildConfirmUrl(string userId, string encodedToken, string returnUrl, string? plan)
    {
        // A configured base ending in '/' is trimmed so the path is joined with a single slash.
        var root = (_cfg["App:BaseUrl"] ?? "https://Dorderex.example").Trim().TrimEnd('/');
        var url = $"{root}/auth/confirm-email";

        var parameters = new Dictionary<string, string?>
        {
            ["userId"] = userId,
            ["token"] = encodedToken,
            ["returnUrl"] = returnUrl,
            ["plan"] = plan
        };

        // AddQueryString URL-encodes each value.
        return QueryHelpers.AddQueryString(url, parameters);
    }

    /// <summary>
    /// Like BuildConfirmUrl but pointing at the /reset page and carrying no plan.
    /// </summary>
    private string BuildResetPasswordUrl(string userId, string encodedToken, string returnUrl)
    {
        var root = (_cfg["App:BaseUrl"] ?? "https://dorderex.example").Trim().TrimEnd('/');
        var url = $"{root}/reset";

        var parameters = new Dictionary<string, string?>
        {
            ["userId"] = userId,
            ["token"] = encodedToken,
            ["returnUrl"] = returnUrl
        };

        return QueryHelpers.AddQueryString(url, parameters);
    }

    /// <summary>
    /// Chooses the forgot-password page by the area of the return URL, defaulting to "/forgot".
    /// </summary>
    private static string ResolveForgotPasswordPage(string returnUrl)
    {
        if (returnUrl.StartsWith("/vendor", StringComparison.OrdinalIgnoreCase))
            return "/vendor-forgot";
        if (returnUrl.StartsWith("/owner", StringComparison.OrdinalIgnoreCase))
            return "/owner-forgot";
        return "/forgot";
    }

    /// <summary>
    /// Chooses the login page by the area of the return URL, defaulting to "/login".
    /// </summary>
    private static string ResolveLoginPage(string returnUrl)
    {
        if (returnUrl.StartsWith("/vendor", StringComparison.OrdinalIgnoreCase))
            return "/vendor/login";
        if (returnUrl.StartsWith("/owner", StringComparison.OrdinalIgnoreCase))
            return "/owner-login";
        return "/login";
    }

    /// <summary>
    /// Sends the user back to /reset with an error, re-encoding the posted token with Base64Url
    /// like the emailed link, so the page receives it in the same form.
    /// </summary>
    private static string BuildResetRedirect(string message, string returnUrl, string userId, string token)
    {
        var encodedToken = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));

        return QueryHelpers.AddQueryString("/reset", new Dictionary<string, string?>
        {
            ["error"] = message,
            ["returnUrl"] = returnUrl,
            ["userId"] = userId,
            ["token"] = encodedToken
        });
    }

    /// <summary>
    /// First run from /setup: creates the store and its first Admin, then signs that Admin in.
    /// </summary>
    [HttpPost("/setup/finish")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> FinishSetup([FromForm] SetupForm form)
    {
        // The password match is the only field check here before provisioning; other rules come
        // from the provisioner and Identity.
        if (!string.Equals(form.Password, form.ConfirmPassword, StringComparison.Ordinal))
            return Redirect("/setup?e=" + Uri.EscapeDataString("Passwords do not match."));

        Guid workspaceId;
        try
        {
            // Created with an empty plan, which later plan checks treat as none.
            workspaceId = await _provisioner.CreateWorkspaceShellAsync(form.StoreName, "");
        }
        catch (Exception ex)
        {
            return Redirect("/setup?e=" + Uri.EscapeDataString(ex.Message));
        }

        // Username and email are trimmed, while the store name is passed to the provisioner as
        // entered.
        var user = new ApplicationUser { UserName = form.Username.Trim(), Email = form.Email.Trim(), WorkspaceId = workspaceId };
        // On failure the new workspace shell is deleted before returning to /setup with Identity's
        // messages.
        var create = await _users.CreateAsync(user, form.Password);
        if (!create.Succeeded)
        {
            await _provisioner.DeleteWorkspaceShellAsync(workspaceId);
            return Redirect("/setup?e=" + Uri.EscapeDataString(JoinErrors(create.Errors)));
        }

        // The role result is not inspected, and sign-in follows unconditionally.
        await _users.AddToRoleAsync(user, "Admin");
        await _signIn.SignInAsync(user, isPersistent: true);
        return LocalRedirect("/onboarding");
    }

    /// <summary>
    /// Signs out, then redirects to a sanitized local return URL or /login; LocalRedirect would
    /// throw for a non-local target.
    /// </summary>
    [HttpGet("/logout")]
    public async Task<IActionResult> Logout([FromQuery] string? returnUrl)
    {
        await _signIn.SignOutAsync();
        return LocalRedirect(SanitizeReturnUrl(returnUrl) ?? "/login");
    }

    /// <summary>
    /// Signs out with no redirect and answers 200, for callers that only need the cookie removed.
    /// </summary>
    [HttpPost("/auth/clear")]
    public async Task<IActionResult> Clear()
    {
        await _signIn.SignOutAsync();
        return Ok();
    }

    [HttpPost("/auth/refresh-signin")]
    public async Task<IActionResult> RefreshSignIn()
    {
        // Reissues the cookie of the signed-in user with the stored security stamp, for pages that
        // change it inside a circuit (the account page's password change).
        var user = await _users.GetUserAsync(User);
        // GetUserAsync yields null when no user is signed in or the user no longer exists, which
        // maps to 401.
        if (user is null)
            return Unauthorized();

        await _signIn.RefreshSignInAsync(user);
        return Ok();
    }

    /// <summary>
    /// Returns 200 with { ok = true } for an authenticated request and 401 otherwise.
    /// </summary>
    [HttpGet("/auth/ping")]
    public IActionResult Ping()
    {
        return User?.Identity?.IsAuthenticated == true ? Ok(new { ok = true }) : Unauthorized();
    }
}
