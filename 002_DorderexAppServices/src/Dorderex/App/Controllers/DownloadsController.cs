/*
 * Anonymous endpoint behind the local edition's download link. Each visit writes a download event
 * with this server assembly's version, the client IP and the user agent. It then returns a small
 * inline HTML page saying the installer is not hosted here.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Controllers;

[AllowAnonymous]
public sealed class DownloadsController : Controller
{
    private readonly AppDbContext _db;

    public DownloadsController(AppDbContext db) => _db = db;

    /// <summary>
    /// Records the download, then shows the status page /download promises. No installer file is
    /// hosted here, so the page says so and links back.
    /// </summary>
    [HttpGet("/download/local/start")]
    public async Task<IActionResult> StartLocal()
    {
        // Version is this web assembly's version, not an installer's. The IP may be null when
        // unknown, and a missing User-Agent header is stored as an empty string.
        _db.DownloadEvents.Add(new DownloadEvent
        {
            Product = "Dorderex.Local",
            Version = typeof(DownloadsController).Assembly.GetName().Version?.ToString(),
            Ip = HttpContext.Connection.RemoteIpAddress?.ToString(),
            UserAgent = Request.Headers.UserAgent.ToString(),
            CreatedUtc = DateTime.UtcNow
        });
        // The event is saved before the page is returned, so a database failure surfaces as an
        // error instead of the page.
        await _db.SaveChangesAsync();

        return Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Download Dorderex Local</title>" +
                       "<link rel=\"stylesheet\" href=\"/vendor/bootstrap/css/bootstrap.min.css\"></head><body class=\"container py-5\">" +
                       "<h1 class=\"h4\">Download recorded</h1><p>The Windows installer is not hosted on this server.</p>" +
                       "<a href=\"/download\">Back to downloads</a></body></html>", "text/html");
    }
}
