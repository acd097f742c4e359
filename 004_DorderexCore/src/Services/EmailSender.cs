/*
 * Builds and sends Dorderex account and license emails over SMTP. Each public send method composes
 * a subject, a branded HTML body through BuildBrandedEmailHtml and a matching plain-text body. It
 * then hands all three to SendAsync, which falls back to a generic text body when none is given
 * and passes everything to SendSmtpAsync. SMTP settings, the sender address and the site base URL
 * are read from configuration on every send rather than cached, so a changed value takes effect on
 * the next message. Send failures are logged and rethrown to the caller.
 */
using System.Net;
using System.Net.Mail;
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Text.Encodings.Web;
using Dorderex.Core.Services;

namespace Dorderex.Core.Services;

/// <summary>
/// One instance serves both email interfaces; it keeps only the configuration and logger, so it
/// holds no per-message state.
/// </summary>
public sealed class EmailSender : IEmailSender, IAppEmailSender
{
    private readonly IConfiguration _cfg;
    private readonly ILogger<EmailSender> _log;

    public EmailSender(IConfiguration cfg, ILogger<EmailSender> log)
    {
        _cfg = cfg;
        _log = log;
    }

    public Task SendConfirmEmailAsync(string toEmail, string confirmUrl)
    {
        const string subject = "Confirm your Dorderex email";

        var html = BuildBrandedEmailHtml(
            title: "Confirm your email",
            preheader: "One quick step to activate your Dorderex account.",
            intro: "Thanks for signing up for Dorderex. Click the button below to confirm your email address.",
            buttonText: "Confirm email",
            buttonUrl: confirmUrl,
            footerNote: "If you didn’t create a Dorderex account, you can ignore this email.",
            extraHtml: null
        );

        // The plain-text body repeats the raw URL so clients that show only text still get a
        // usable link; it is not HTML-encoded because it is never rendered as markup, and lines
        // are separated with CRLF breaks.
        var text =
            "Confirm your email\r\n\r\n" +
            "Confirm:\r\n" +
            confirmUrl + "\r\n\r\n" +
            "If you didn’t create a Dorderex account, you can ignore this email.\r\n\r\n" +
            "Dorderex\r\n" +
            GetBaseUrl();

        return SendAsync(toEmail, subject, html, text);
    }

    public Task SendResetPasswordAsync(string toEmail, string resetUrl)
    {
        const string subject = "Reset your Dorderex password";

        var html = BuildBrandedEmailHtml(
            title: "Reset your password",
            preheader: "Use the button below to reset your Dorderex password.",
            intro: "We received a request to reset your Dorderex password. Click the button below to continue.",
            buttonText: "Reset password",
            buttonUrl: resetUrl,
            footerNote: "If you didn’t request a password reset, you can ignore this email.",
            extraHtml: null
        );

        // Same layout as the confirm email: a heading, the raw reset link, an ignore notice, then
        // the brand name and base URL.
        var text =
            "Reset your password\r\n\r\n" +
            "Reset:\r\n" +
            resetUrl + "\r\n\r\n" +
            "If you didn’t request this, you can ignore this email.\r\n\r\n" +
            "Dorderex\r\n" +
            GetBaseUrl();

        return SendAsync(toEmail, subject, html, text);
    }

    public Task SendLicenseEmailAsync(
        string toEmail,
        string product,
        string licenseKey,
        int maxActivations,
        bool updatesEnabled,
        bool cloudSyncEnabled,
        string downloadUrl)
    {
        // The display label drives the subject, the title and both bodies; for example
        // "license-local-basic" with sync on becomes "Local Basic + Sync", giving the subject
        // "Your Dorderex Local Basic + Sync license key".
        var productLabel = GetLicenseProductDisplayName(product, cloudSyncEnabled);

        var subject = $"Your Dorderex {productLabel} license key";

        // Key and label are encoded here because BuildBrandedEmailHtml inserts extraHtml without
        // encoding it; maxActivations is an int and the two status words are fixed literals, so
        // they need no encoding.
        var safeKey = HtmlEncoder.Default.Encode(licenseKey);
        var safeProduct = HtmlEncoder.Default.Encode(productLabel);
// Shows the key in a monospace box with break-all so a long key wraps instead of widening the
// email, followed by a table of product, activation limit, update status and sync status.
var extraHtml = $@"
<div style=""margin-top:4px;"">
  <div style=""font-size:12px; font-weight:900; letter-spacing:.08em; text-transform:uppercase; color:rgba(220,236,255,.72); margin-bottom:8px;"">
    License Key
  </div>

  <div style=""padding:14px 16px;
              border:1px solid rgba(123,192,255,.24);
              border-radius:14px;
              background:linear-gradient(180deg, rgba(37,131,255,.13), rgba(255,255,255,.04));
              font-family:Consolas, 'Courier New', monospace;
              font-size:16px;
              line-height:1.45;
              color:#ffffff;
              word-break:break-all;
              box-shadow:inset 0 1px 0 rgba(255,255,255,.06);"">
    {safeKey}
  </div>
</div>

<div style=""margin-top:16px;
            border:1px solid rgba(255,255,255,.10);
            border-radius:16px;
            overflow:hidden;
            background:rgba(255,255,255,.035);"">

  <div style=""padding:12px 14px; border-bottom:1px solid rgba(255,255,255,.08);"">
    <div style=""font-size:12px; color:rgba(220,236,255,.62); font-weight:800;"">Product</div>
    <div style=""font-size:14px; color:#ffffff; font-weight:900; margin-top:3px;"">{safeProduct}</div>
  </div>

  <div style=""padding:12px 14px; border-bottom:1px solid rgba(255,255,255,.08);"">
    <div style=""font-size:12px; color:rgba(220,236,255,.62); font-weight:800;"">Max activations</div>
    <div style=""font-size:14px; color:#ffffff; font-weight:900; margin-top:3px;"">{maxActivations}</div>
  </div>

  <div style=""padding:12px 14px; border-bottom:1px solid rgba(255,255,255,.08);"">
    <div style=""font-size:12px; color:rgba(220,236,255,.62); font-weight:800;"">Updates</div>
    <div style=""font-size:14px; color:#ffffff; font-weight:900; margin-top:3px;"">{(updatesEnabled ? "Enabled" : "Not enabled")}</div>
  </div>

  <div style=""padding:12px 14px;"">
    <div style=""font-size:12px; color:rgba(220,236,255,.62); font-weight:800;"">Sync</div>
    <div style=""font-size:14px; color:#ffffff; font-weight:900; margin-top:3px;"">{(cloudSyncEnabled ? "Enabled" : "Not enabled")}</div>
  </div>
</div>";

        var html = BuildBrandedEmailHtml(
            title: $"Your Dorderex {productLabel} license",
            preheader: "Your license key and download link are ready.",
            intro: "Thanks for purchasing Dorderex. Your license key is below. Save this email in case you need it again later.",
            buttonText: "Download Dorderex",
            buttonUrl: downloadUrl,
            footerNote: "If you did not make this purchase, contact Dorderex support.",
            extraHtml: extraHtml
        );

        // The text body uses the unencoded key so it can be copied exactly as issued.
        var text =
            $"Your Dorderex {productLabel} license\n\n" +
            $"Product: {productLabel}\n" +
            $"License Key: {licenseKey}\n" +
            $"Max Activations: {maxActivations}\n" +
            $"Updates: {(updatesEnabled ? "Enabled" : "Not enabled")}\n" +
            $"Sync: {(cloudSyncEnabled ? "Enabled" : "Not enabled")}\n\r\n" +
            $"Download:\r\n" +
            $"{downloadUrl}\r\n\r\n" +
            $"Dorderex\r\n" +
            $"{GetBaseUrl()}";

        return SendAsync(toEmail, subject, html, text);
    }

    /// <summary>
    /// Normalises the product code by trimming and lower-casing, so " License-Updates " matches
    /// "license-updates". Most local codes add " + Sync" when the flag is set, while
    /// "local-marketplace-sync", "updates" and "license-updates" ignore the flag. An unknown code
    /// is returned trimmed with its original casing, and null or blank yields "Local".
    /// </summary>
    private static string GetLicenseProductDisplayName(string? product, bool marketplaceSyncEnabled)
    {
        var p = (product ?? "").Trim().ToLowerInvariant();

        return p switch
        {
            "license-local" => marketplaceSyncEnabled ? "Local Basic + Sync" : "Local",
            "dorderex.local" => marketplaceSyncEnabled ? "Local Vendor Market + Sync" : "Local",

            "local" => marketplaceSyncEnabled ? "Local Vendor Market + Sync" : "Local",
            "license-local-basic" => marketplaceSyncEnabled ? "Local Basic + Sync" : "Local Basic",
            "license-local-vendor-market" => marketplaceSyncEnabled ? "Local Vendor Market + Sync" : "Local Vendor Market",

            "local-marketplace-sync" => "Sync",
            "updates" => "Updates",
            "license-updates" => "Updates",

            _ => string.IsNullOrWhiteSpace(product) ? "Local" : product!.Trim()
        };
    }

    /// <summary>
    /// Also callable directly with ready-made HTML; only a null plainText triggers the generic
    /// fallback, so an empty string is sent as an empty text part.
    /// </summary>
    public async Task SendAsync(string toEmail, string subject, string htmlBody, string? plainText = null)
    {
        var text = plainText ?? BuildPlainText(
            title: subject,
            line1: "You received a message from Dorderex.",
            line2: "If your email client does not display HTML, open Dorderex.",
            url: GetBaseUrl()
        );

        await SendSmtpAsync(toEmail, subject, htmlBody, text);
    }

    /// <summary>
    /// Reads SMTP settings on each call. Host and From are required and throw
    /// InvalidOperationException before any connection is opened. Port falls back to 587 when
    /// missing or not a number, EnableSsl defaults to true when missing or unparsable, and FromName
    /// defaults to "Dorderex".
    /// </summary>
    private async Task SendSmtpAsync(string toEmail, string subject, string htmlMessage, string plainTextMessage)
    {
        var host = Require("Smtp:Host");
        var port = int.TryParse(_cfg["Smtp:Port"], out var p) ? p : 587;
        var username = _cfg["Smtp:Username"];
        var password = _cfg["Smtp:Password"];
        var fromEmail = Require("Smtp:From");
        var fromName = _cfg["Smtp:FromName"] ?? "Dorderex";
        var enableSsl = bool.TryParse(_cfg["Smtp:EnableSsl"], out var ssl) ? ssl : true;

        // The client and message are created per send and disposed when the method returns, after
        // the awaited send has finished.
        using var smtp = new SmtpClient(host)
        {
            Port = port,
            EnableSsl = enableSsl
        };

        // Credentials are attached only when both username and password are non-blank; with either
        // one missing, the client sends without setting credentials.
        if (!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            smtp.Credentials = new NetworkCredential(username, password);

        using var mail = new MailMessage
        {
            From = new MailAddress(fromEmail, fromName),
            Subject = subject,
            SubjectEncoding = Encoding.UTF8,
            BodyEncoding = Encoding.UTF8,
            IsBodyHtml = true,
        };

        // An address that fails to parse throws here, before the try block, so that failure is not
        // logged by the catch below.
        mail.To.Add(toEmail);

        // Plain text version first, HTML version last.
        mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(plainTextMessage, Encoding.UTF8, "text/plain"));
        // Mail clients display the last alternative they can render, so this order makes HTML
        // preferred and text the fallback.
        mail.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(htmlMessage, Encoding.UTF8, "text/html"));

        // Keep Body as HTML for clients that read Body directly.
        mail.Body = htmlMessage;

        try
        {
            // Only recipient, subject, host and port are logged; credentials and message bodies
            // stay out of the log.
            _log.LogInformation(
                "SMTP sending email. To={To} Subject={Subject} Host={Host} Port={Port}",
                toEmail, subject, host, port
            );

            await smtp.SendMailAsync(mail);

            _log.LogInformation(
                "SMTP email sent successfully. To={To} Subject={Subject}",
                toEmail, subject
            );
        }
        catch (Exception ex)
        {
            _log.LogError(ex,
                "SMTP send failed. To={To} Subject={Subject}",
                toEmail, subject
            );
            // Rethrowing keeps the original exception and stack trace, so callers learn that the
            // email was not sent.
            throw;
        }
    }

    /// <summary>
    /// Used only by SendAsync when no text body is given; produces the title, two lines, the URL,
    /// then "Dorderex", separated by CRLF breaks.
    /// </summary>
    private static string BuildPlainText(string title, string line1, string line2, string url)
    {
        return $"{title}\r\n\r\n{line1}\r\n{line2}\r\n{url}\r\n\r\nDorderex";
    }

    /// <summary>
    /// Every text argument is HTML-encoded before interpolation; only extraHtml goes in as raw
    /// markup, and it is wrapped in a spaced div only when it is non-blank.
    /// </summary>
    private string BuildBrandedEmailHtml(
        string title,
        string preheader,
        string intro,
        string buttonText,
        string buttonUrl,
        string footerNote,
        string? extraHtml = null)
    {
        // Encode everything "content-like" once
        var safeTitle = HtmlEncoder.Default.Encode(title);
        // The preheader appears twice: in a hidden div that inbox previews pick up, and visibly
        // under the title.
        var safePre = HtmlEncoder.Default.Encode(preheader);
        var safeIntro = HtmlEncoder.Default.Encode(intro).Replace("\n", "<br>");

        var safeButtonText = HtmlEncoder.Default.Encode(buttonText);
        var safeFooter = HtmlEncoder.Default.Encode(footerNote);

        // Encoding the URL keeps quotes from ending the href attribute, and browsers decode
        // entities such as &amp; back, so query strings survive; the same value serves as the link
        // target and as the visible fallback text.
        var safeButtonUrl = HtmlEncoder.Default.Encode(buttonUrl);

        var safeBaseUrl = HtmlEncoder.Default.Encode(GetBaseUrl());

        // NOTE: extraHtml is assumed to already be safe/encoded by caller.
        return $@"
<!doctype html>
<html>
  <head>
    <meta charset=""utf-8"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1"">
    <title>{safeTitle}</title>
  </head>

  <body style=""margin:0; padding:0; background:#061625; font-family:Arial, Helvetica, sans-serif;"">
    <div style=""display:none; max-height:0; overflow:hidden; opacity:0;"">{safePre}</div>

    <table role=""presentation"" width=""100%"" cellpadding=""0"" cellspacing=""0"" style=""background:radial-gradient(circle at top center, rgba(37,131,255,.16), transparent 36%), linear-gradient(180deg,#061625 0%,#081c2f 100%); padding:28px 0;"">
      <tr>
        <td align=""center"">
          <table role=""presentation"" width=""100%"" cellpadding=""0"" cellspacing=""0"" style=""max-width:640px; margin:0 auto;"">
            <tr>
              <td style=""padding:0 16px;"">

                <div style=""border-radius:22px;
                            overflow:hidden;
                            border:1px solid rgba(255,255,255,.12);
                            background:linear-gradient(180deg,#102a44,#091c2f);
                            box-shadow:0 22px 48px rgba(0,0,0,.36);"">

                  <div style=""padding:24px 24px 22px;
                              background:radial-gradient(circle at 82% 18%, rgba(20,184,166,.22), transparent 34%),
                                         radial-gradient(circle at 12% 8%, rgba(37,131,255,.30), transparent 38%),
                                         linear-gradient(180deg,#123554,#0a2239);
                              border-bottom:1px solid rgba(255,255,255,.10);"">                   

                   <div style=""font-size:28px; line-height:1.15; font-weight:900; color:#ffffff;"">
                      {safeTitle}
                    </div>

                    <div style=""font-size:14px; line-height:1.55; color:rgba(248,251,255,.78); margin-top:8px;"">
                      {safePre}
                    </div>
                  </div>

                  <div style=""padding:22px 24px 24px; color:#eaf2ff;"">

                    <div style=""font-size:15px; line-height:1.65; color:rgba(248,251,255,.88);"">
                      {safeIntro}
                    </div>

                    {(string.IsNullOrWhiteSpace(extraHtml) ? "" : "<div style=\"margin-top:18px;\">" + extraHtml + "</div>")}

                    <div style=""margin-top:20px;"">
                      <a href=""{safeButtonUrl}""
                         style=""display:inline-block;
                                min-height:42px;
                                line-height:42px;
                                padding:0 18px;
                                border-radius:13px;
                                background:linear-gradient(180deg,#2583ff,#1d6ee7);
                                border:1px solid rgba(123,192,255,.42);
                                color:#ffffff;
                                text-decoration:none;
                                font-size:14px;
                                font-weight:900;
                                box-shadow:0 12px 28px rgba(37,131,255,.30), inset 0 1px 0 rgba(255,255,255,.16);"">
                        {safeButtonText}
                      </a>
                    </div>

                    <div style=""margin-top:16px;
                                padding-top:14px;
                                border-top:1px solid rgba(255,255,255,.08);
                                color:rgba(220,236,255,.62);
                                font-size:12px;
                                line-height:1.55;"">
                      If the button does not work, copy and paste this link:
                    </div>

                    <div style=""margin-top:6px; font-size:12px; line-height:1.5; word-break:break-all; overflow-wrap:anywhere;"">
                      <a href=""{safeButtonUrl}"" style=""color:#7bc0ff; text-decoration:underline;"">{safeButtonUrl}</a>
                    </div>

                  </div>
                </div>

                <div style=""text-align:center; color:rgba(220,236,255,.56); font-size:12px; line-height:1.55; padding:16px 8px 0;"">
                  {safeFooter}<br>
                  <span style=""color:rgba(220,236,255,.46);"">Dorderex • {safeBaseUrl}</span>
                </div>

              </td>
            </tr>
          </table>
        </td>
      </tr>
    </table>
  </body>
</html>";
    }

    /// <summary>
    /// Returns App:BaseUrl, or a placeholder when it is missing or blank, with every trailing slash
    /// removed, so a value ending in "//" loses both slashes before paths or footers are built from
    /// it.
    /// </summary>
    private string GetBaseUrl()
    {
        var baseUrl = _cfg["App:BaseUrl"];
        if (string.IsNullOrWhiteSpace(baseUrl))
            baseUrl = "https://Dorderex.example";

        return baseUrl.TrimEnd('/');
    }

    /// <summary>
    /// Whitespace-only values count as missing, and the exception names the key so the absent
    /// setting is easy to find.
    /// </summary>
    private string Require(string key)
    {
        var v = _cfg[key];
        if (string.IsNullOrWhiteSpace(v))
            throw new InvalidOperationException("Missing required configuration value: " + key);

        return v;
    }
}
