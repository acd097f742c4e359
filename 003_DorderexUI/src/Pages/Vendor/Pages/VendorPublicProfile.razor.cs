/*
 * Lets the signed-in vendor edit and save their public profile, including a banner image stored
 * under the web root. LoadAsync resolves the current vendor and workspace from the portal context,
 * reads that vendor's row and fills the edit model. If the vendor has no stored slug, it generates
 * one. UploadBannerAsync writes a new banner file and only points the model at it; nothing is
 * stored until SaveAsync. SaveAsync validates the slug, writes the edited fields, then deletes
 * banner files the saved record no longer names. VendorId and WorkspaceId, set by LoadAsync, scope
 * every query and file path that follows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.UI.Services;
using System.ComponentModel.DataAnnotations;

namespace Dorderex.UI.Pages.Vendor.Pages;

public partial class VendorPublicProfile : ComponentBase
{
    [Inject] private IWebHostEnvironment Env { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    /// <summary>
    /// Defaults of true for the two flags only last until LoadAsync replaces the whole instance
    /// with values read from the vendor row.
    /// </summary>
    private sealed class VendorPublicProfileEditModel
    {
        public string? PublicSlug { get; set; }

        public bool PublicProfileEnabled { get; set; } = true;

        public string? PublicDescription { get; set; }

        public string? FacebookUrl { get; set; }

        public string? InstagramUrl { get; set; }

        public string? TikTokUrl { get; set; }

        public string? WebsiteUrl { get; set; }

        public string? BannerImageUrl { get; set; }

        public bool ShowProductsOnPublicProfile { get; set; } = true;
    }

    private VendorPublicProfileEditModel Model = new();

    private bool IsLoading = true;
    private bool IsSaving;
    /// <summary>
    /// 2 × 1024 × 1024 = 2,097,152 bytes; the same cap goes to PrepareAsync and to the upload read
    /// stream.
    /// </summary>
    private const long MaxBannerBytes = 2 * 1024 * 1024;
    private string? FlashMessage;
    private bool FlashIsError;

    /// <summary>
    /// LoadAsync sets this to 0 when no portal context or no matching vendor row is found; it and
    /// WorkspaceId are read by SaveAsync and UploadBannerAsync as last loaded.
    /// </summary>
    private int VendorId;
    private Guid WorkspaceId;
    private string VendorDisplayName = "Vendor";
    private string? PublicUrl;

    private string VendorWebsiteCheckoutHref => "/checkout?plan=vendor-website-starter&returnUrl=/vendor/website";

    private string PreviewTitle =>
        string.IsNullOrWhiteSpace(VendorDisplayName)
            ? "Vendor"
            : VendorDisplayName;

    private string PreviewDescription =>
        string.IsNullOrWhiteSpace(Model.PublicDescription)
            ? "Tell shoppers what you sell, where to find you, and what makes your booth unique."
            : Model.PublicDescription!;

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        IsLoading = true;

        try
        {
            var portal = await VendorPortalContext.GetCurrentAsync();

            if (portal is null)
            {
                VendorId = 0;
                return;
            }

            WorkspaceId = portal.WorkspaceId;
            VendorId = portal.VendorId;

            // Each operation gets its own context from the factory, disposed when the method ends.
            await using var db = await DbFactory.CreateDbContextAsync();

            var vendor = await db.Vendors
                .AsNoTracking()
                .FirstOrDefaultAsync(x =>
                    x.Id == VendorId &&
                    x.WorkspaceId == WorkspaceId);

            if (vendor is null)
            {
                VendorId = 0;
                return;
            }

            // The display name prefers BusinessName, while the generated slug below prefers
            // DisplayName. For example, DisplayName "Ann's Farm" with no stored slug gives
            // "ann-s-farm".
            VendorDisplayName = !string.IsNullOrWhiteSpace(vendor.BusinessName)
                ? vendor.BusinessName!
                : vendor.DisplayName;

            Model = new VendorPublicProfileEditModel
            {
                PublicSlug = string.IsNullOrWhiteSpace(vendor.PublicSlug)
                    ? MakeSlug(vendor.DisplayName ?? vendor.BusinessName ?? $"vendor-{vendor.Id}")
                    : vendor.PublicSlug,
                PublicProfileEnabled = vendor.PublicProfileEnabled,
                PublicDescription = vendor.PublicDescription,
                FacebookUrl = vendor.FacebookUrl,
                InstagramUrl = vendor.InstagramUrl,
                TikTokUrl = vendor.TikTokUrl,
                WebsiteUrl = vendor.WebsiteUrl,
                BannerImageUrl = vendor.BannerImageUrl,
                ShowProductsOnPublicProfile = vendor.ShowProductsOnPublicProfile
            };

            // Runs after Model is assigned because it reads Model.PublicSlug.
            BuildPublicUrl();
        }
        catch (Exception ex)
        {
            FlashMessage = "Unable to load public profile. " + ex.Message;
            FlashIsError = true;
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task SaveAsync()
    {
        IsSaving = true;
        FlashMessage = null;
        FlashIsError = false;

        try
        {
            // The slug is normalised again on save, so typed input such as "My Booth!" is stored
            // as "my-booth".
            var cleanedSlug = MakeSlug(Model.PublicSlug);

            // MakeSlug returns an empty string for blank input or input with no letters or digits,
            // such as "!!!".
            if (string.IsNullOrWhiteSpace(cleanedSlug))
            {
                FlashMessage = "Public slug is required.";
                FlashIsError = true;
                return;
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            // The current vendor is excluded, so re-saving an unchanged slug passes. Uniqueness is
            // only checked within this workspace.
            var slugInUse = await db.Vendors
                .AsNoTracking()
                .AnyAsync(x =>
                    x.WorkspaceId == WorkspaceId &&
                    x.Id != VendorId &&
                    x.PublicSlug == cleanedSlug);

            if (slugInUse)
            {
                FlashMessage = "That public slug is already being used by another vendor.";
                FlashIsError = true;
                return;
            }

            // This query is tracked, unlike the load query, so the property assignments below are
            // written by SaveChangesAsync.
            var vendor = await db.Vendors
                .FirstOrDefaultAsync(x =>
                    x.Id == VendorId &&
                    x.WorkspaceId == WorkspaceId);

            if (vendor is null)
            {
                FlashMessage = "Vendor account was not found.";
                FlashIsError = true;
                return;
            }

            vendor.PublicSlug = cleanedSlug;
            vendor.PublicProfileEnabled = Model.PublicProfileEnabled;
            // Whitespace-only text trims to an empty string rather than null.
            vendor.PublicDescription = Model.PublicDescription?.Trim();
            vendor.FacebookUrl = CleanUrl(Model.FacebookUrl);
            vendor.InstagramUrl = CleanUrl(Model.InstagramUrl);
            vendor.TikTokUrl = CleanUrl(Model.TikTokUrl);
            vendor.WebsiteUrl = CleanUrl(Model.WebsiteUrl);
            vendor.BannerImageUrl = CleanUrl(Model.BannerImageUrl);
            vendor.ShowProductsOnPublicProfile = Model.ShowProductsOnPublicProfile;

            await db.SaveChangesAsync();

            // Banner files the saved profile no longer points at are removed only after the save.
            DeleteVendorBannerFiles(
                Path.Combine(Env.WebRootPath, "uploads", "vendors", VendorId.ToString()),
                vendor.BannerImageUrl);

            // Copies the cleaned slug back so the form and the public link show the stored value.
            Model.PublicSlug = cleanedSlug;
            BuildPublicUrl();

            FlashMessage = "Public profile saved.";
            FlashIsError = false;
        }
        catch (Exception ex)
        {
            FlashMessage = "Unable to save public profile. " + ex.Message;
            FlashIsError = true;
        }
        finally
        {
            IsSaving = false;
        }
    }

    private void BuildPublicUrl()
    {
        if (string.IsNullOrWhiteSpace(Model.PublicSlug))
        {
            PublicUrl = null;
            return;
        }

        // Produces a site-relative path, e.g. slug "ann-s-farm" gives "/vendors/ann-s-farm".
        PublicUrl = $"/vendors/{Model.PublicSlug}";
    }

    private async Task UploadBannerAsync(InputFileChangeEventArgs e)
    {
        FlashMessage = null;
        FlashIsError = false;

        try
        {
            if (e.File is null)
                return;

            // The banner passes through the shared preparation step with the byte cap, a 1800×720
            // size bound and a fallback name; later steps use only the returned file.
            var preparedBanner = await BrowserImageUpload.PrepareAsync(
                e.File,
                MaxBannerBytes,
                maxWidth: 1800,
                maxHeight: 720,
                fallbackName: "vendor-banner");
            var uploadFile = preparedBanner.File;

            // The folder is per vendor id and matches the path SaveAsync passes to
            // DeleteVendorBannerFiles.
            var uploadsDir = Path.Combine(Env.WebRootPath, "uploads", "vendors", VendorId.ToString());
            Directory.CreateDirectory(uploadsDir);

            // Older "banner-*" files are kept until the profile is saved, so the saved record
            // still points at an existing file if the copy fails or the page is left unsaved.

            var extension = Path.GetExtension(uploadFile.Name).ToLowerInvariant();
            // The "N" GUID format is 32 hex digits without hyphens. Each upload gets a fresh name
            // starting with "banner-", which the cleanup pattern matches.
            var fileName = $"banner-{Guid.NewGuid():N}{extension}";
            var fullPath = Path.Combine(uploadsDir, fileName);

            // The same byte cap bounds the read stream opened here.
            await using var source = uploadFile.OpenReadStream(MaxBannerBytes);
            await using var dest = File.Create(fullPath);
            await source.CopyToAsync(dest);

            // The "?v=" timestamp changes the URL on each upload; DeleteVendorBannerFiles strips
            // everything after '?' before comparing file names.
            Model.BannerImageUrl = $"/uploads/vendors/{VendorId}/{fileName}?v={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";

            FlashMessage = "Banner ready. Save Public Profile to apply it.";
            FlashIsError = false;
        }
        catch (Exception ex)
        {
            FlashMessage = "Banner upload failed. " + ex.Message;
            FlashIsError = true;
        }
    }

    /// <summary>
    /// Clearing the URL does not delete the file. The old file is removed only by the cleanup after
    /// the next successful save.
    /// </summary>
    private void RemoveBanner()
    {
        Model.BannerImageUrl = null;
        FlashMessage = "Banner removed. Save Public Profile to apply the change.";
        FlashIsError = false;
    }

    /// <summary>
    /// Deletes every "banner-*" file in the folder except the one named by keepUrl; a null or blank
    /// keepUrl deletes them all. For "/uploads/vendors/7/banner-ab12.png?v=99", only
    /// "banner-ab12.png" is kept. The comparison is ordinal and case-sensitive, and a failed delete
    /// is skipped so the rest still run.
    /// </summary>
    private static void DeleteVendorBannerFiles(string folder, string? keepUrl)
    {
        if (!Directory.Exists(folder))
            return;

        var keepName = string.IsNullOrWhiteSpace(keepUrl)
            ? null
            : Path.GetFileName(keepUrl.Split('?')[0]);

        foreach (var file in Directory.EnumerateFiles(folder, "banner-*"))
        {
            if (string.Equals(Path.GetFileName(file), keepName, StringComparison.Ordinal))
                continue;

            try
            {
                File.Delete(file);
            }
            catch
            {
                // ignore stale file cleanup errors
            }
        }
    }

    private static string? CleanUrl(string? value)
    {
        value = value?.Trim();

        if (string.IsNullOrWhiteSpace(value))
            return null;

        if (value.StartsWith("/", StringComparison.Ordinal))
            return value;

        if (!value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !value.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            value = "https://" + value;
        }

        return value;
    }

    /// <summary>
    /// Lower-cases the input and turns every character that is not a letter or digit into '-'. It
    /// then collapses runs of dashes and trims dashes from the ends. Trace: " Ann's  Farm! " →
    /// "ann's  farm!" → "ann-s--farm-" → "ann-s-farm-" → "ann-s-farm". char.IsLetterOrDigit also
    /// accepts non-ASCII letters.
    /// </summary>
    private static string MakeSlug(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "";

        value = value.Trim().ToLowerInvariant();

        var chars = value.Select(ch => char.IsLetterOrDigit(ch) ? ch : '-').ToArray();
        var slug = new string(chars);

        // A single Replace is not enough, because "---" becomes "--" after one pass; the loop
        // repeats until no pair remains.
        while (slug.Contains("--"))
            slug = slug.Replace("--", "-");

        return slug.Trim('-');
    }
}
