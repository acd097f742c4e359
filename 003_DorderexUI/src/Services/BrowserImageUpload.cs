/*
 * Prepares a browser-selected image for upload. It checks the file, then asks the browser to
 * re-encode it as JPEG at shrinking size caps until the result fits under the byte limit. It wraps
 * the bytes in an in-memory file together with a base64 data URL preview. If no resize attempt
 * works, it keeps the original file when that already fits. Otherwise it throws and carries the
 * last resize error as the inner exception.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace Dorderex.UI.Services;

/// <summary>
/// Result pair: the file to upload and a data URL built from the same bytes for showing a preview.
/// </summary>
public sealed class PreparedImageUpload
{
    public PreparedImageUpload(IBrowserFile file, string previewDataUrl)
    {
        File = file;
        PreviewDataUrl = previewDataUrl;
    }

    public IBrowserFile File { get; }
    public string PreviewDataUrl { get; }
}

public static class BrowserImageUpload
{
    private const string OutputContentType = "image/jpeg";

    public static async Task<PreparedImageUpload> PrepareAsync(
        IBrowserFile file,
        long maxBytes,
        int maxWidth,
        int maxHeight,
        string fallbackName,
        CancellationToken cancellationToken = default)
    {
        // Every validation failure is an InvalidOperationException whose message can be shown to
        // the user.
        if (file is null)
        {
            throw new InvalidOperationException("No image file was selected.");
        }

        if (file.Size <= 0)
        {
            throw new InvalidOperationException("The selected image appears to be empty.");
        }

        if (!IsImage(file))
        {
            throw new InvalidOperationException("Only image files are allowed.");
        }

        // Only the base name is kept, because the extension is replaced to match the output; a
        // name such as ".jpg" has an empty base and falls back to fallbackName.
        var baseName = Path.GetFileNameWithoutExtension(file.Name);
        if (string.IsNullOrWhiteSpace(baseName))
        {
            baseName = fallbackName;
        }

        Exception? lastError = null;

        // Tries the requested caps first, then smaller ones; the first attempt whose bytes fit
        // wins.
        foreach (var attemptSize in BuildResizeAttempts(maxWidth, maxHeight))
        {
            try
            {
                var resized = await file.RequestImageFileAsync(
                    OutputContentType,
                    attemptSize.maxWidth,
                    attemptSize.maxHeight);

                // A re-encoded image that is still too large makes ReadBytesAsync throw
                // IOException, which counts as recoverable, so the loop moves on to the next
                // smaller cap.
                var bytes = await ReadBytesAsync(resized, maxBytes, cancellationToken);
                var memoryFile = new MemoryBrowserFile(baseName + ".jpg", OutputContentType, bytes);

                return new PreparedImageUpload(
                    memoryFile,
                    "data:" + OutputContentType + ";base64," + Convert.ToBase64String(bytes));
            }
            catch (Exception ex) when (IsRecoverableImageResizeError(ex))
            {
                // Only IOException, InvalidOperationException and NotSupportedException are
                // absorbed; cancellation and other errors still propagate.
                lastError = ex;
            }
        }

        // Last fallback: keep the selected image as-is if the browser cannot JPEG-resize it.
        if (file.Size <= maxBytes)
        {
            var originalBytes = await ReadBytesAsync(file, maxBytes, cancellationToken);
            // An empty content type falls back to the JPEG type so the data URL always has a type.
            var originalContentType = string.IsNullOrWhiteSpace(file.ContentType)
                ? OutputContentType
                : file.ContentType;

            // This holds only the original extension; when it is missing, one is derived from the
            // content type.
            var originalFileName = Path.GetExtension(file.Name);
            if (string.IsNullOrWhiteSpace(originalFileName))
            {
                originalFileName = ExtensionForContentType(originalContentType);
            }

            var originalMemoryFile = new MemoryBrowserFile(
                baseName + originalFileName,
                originalContentType,
                originalBytes);

            return new PreparedImageUpload(
                originalMemoryFile,
                "data:" + originalContentType + ";base64," + Convert.ToBase64String(originalBytes));
        }

        // Converts the limit for the message, for example 10485760 bytes gives "10 MB"; F0 rounds
        // to whole megabytes.
        var maxMb = maxBytes / 1024d / 1024d;
        throw new InvalidOperationException(
            $"This photo is too large to prepare safely. Try again with a smaller photo, or set the camera to a lower photo size. Maximum prepared size is {maxMb:F0} MB.",
            lastError);
    }

    /// <summary>
    /// Accepts any image/ content type, case-insensitively, or one of the listed extensions when
    /// the type is missing or generic.
    /// </summary>
    private static bool IsImage(IBrowserFile file)
    {
        if (!string.IsNullOrWhiteSpace(file.ContentType)
            && file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var extension = Path.GetExtension(file.Name)?.ToLowerInvariant();

        return extension is ".jpg" or ".jpeg" or ".png" or ".webp" or ".heic" or ".heif";
    }

    /// <summary>
    /// For caps (2000,1500) this yields (2000,1500), (1600,1500), (1400,1400), (1200,1200),
    /// (1000,1000) and (800,800); for (1200,1200) it yields (1200,1200), (1000,1000) and (800,800).
    /// </summary>
    private static IEnumerable<(int maxWidth, int maxHeight)> BuildResizeAttempts(int maxWidth, int maxHeight)
    {
        yield return (maxWidth, maxHeight);

        foreach (var fallback in new[] { 1600, 1400, 1200, 1000, 800 })
        {
            var width = Math.Min(maxWidth, fallback);
            var height = Math.Min(maxHeight, fallback);

            // Skips fallbacks that would not shrink either dimension, so the same caps are never
            // retried.
            if (width < maxWidth || height < maxHeight)
            {
                yield return (width, height);
            }
        }
    }

    /// <summary>
    /// Checks the reported size first, then also passes the limit to OpenReadStream so a stream
    /// that grows past it is refused as well.
    /// </summary>
    private static async Task<byte[]> ReadBytesAsync(IBrowserFile file, long maxBytes, CancellationToken cancellationToken)
    {
        if (file.Size > maxBytes)
        {
            throw new IOException($"Prepared image is {file.Size} bytes, which exceeds the limit of {maxBytes} bytes.");
        }

        await using var stream = file.OpenReadStream(maxBytes, cancellationToken);
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory, cancellationToken);
        return memory.ToArray();
    }

    private static bool IsRecoverableImageResizeError(Exception ex)
    {
        return ex is IOException or InvalidOperationException or NotSupportedException;
    }

    private static string ExtensionForContentType(string contentType)
    {
        // PNG and WebP keep their own extension; every other type, including HEIC, is named .jpg.
        return contentType.ToLowerInvariant() switch
        {
            "image/png" => ".png",
            "image/webp" => ".webp",
            OutputContentType => ".jpg",
            _ => ".jpg"
        };
    }

    /// <summary>
    /// In-memory IBrowserFile over a fixed byte array; each OpenReadStream call returns a new
    /// stream, so the file can be read more than once. LastModified is set to the moment of
    /// creation.
    /// </summary>
    private sealed class MemoryBrowserFile : IBrowserFile
    {
        private readonly byte[] _bytes;

        public MemoryBrowserFile(string name, string contentType, byte[] bytes)
        {
            Name = name;
            ContentType = contentType;
            Size = bytes.Length;
            _bytes = bytes;
            LastModified = DateTimeOffset.UtcNow;
        }

        public DateTimeOffset LastModified { get; }
        public string Name { get; }
        public long Size { get; }
        public string ContentType { get; }

        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default)
        {
            // Honours the same size limit contract as a real browser file, with 512000 bytes as
            // the default.
            if (Size > maxAllowedSize)
            {
                throw new IOException($"File size {Size} exceeds the allowed size of {maxAllowedSize} bytes.");
            }

            return new MemoryStream(_bytes);
        }
    }
}
