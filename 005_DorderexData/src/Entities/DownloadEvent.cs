/*
 * One logged download of a product, with optional version, client IP and user agent, not tied to
 * any workspace.
 */
namespace Dorderex.Data.Entities;

public class DownloadEvent
{
    public long Id { get; set; }
    public string Product { get; set; } = "";
    public string? Version { get; set; }
    public string? Ip { get; set; }
    public string? UserAgent { get; set; }
    public DateTime CreatedUtc { get; set; }
}
