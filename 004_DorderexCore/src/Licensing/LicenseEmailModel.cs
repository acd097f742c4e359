/*
 * Carries the values for a license email: key, activation limit, optional update and cloud-sync
 * end dates, and a download link.
 */
using System;

namespace Dorderex.Core.Licensing
{
    public sealed record LicenseEmailModel(
        string Product,
        string LicenseKey,
        int MaxActivations,
        bool UpdatesEnabled,
        DateTime? UpdatesUntilUtc,
        bool CloudSyncEnabled,
        DateTime? CloudSyncUntilUtc,
        string DownloadUrl);
}
