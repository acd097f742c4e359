/*
 * A global string key with an optional value, not tied to any workspace.
 */
namespace Dorderex.Data.Entities;

public class SystemSetting
{
    public string Key { get; set; } = "";
    public string? Value { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
