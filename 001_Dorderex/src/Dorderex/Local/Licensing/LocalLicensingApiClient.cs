using System.Net.Http.Json;
using System.Text.Json;

namespace Dorderex.Local.Licensing;

/// <summary>
/// Talks to the licence server at the "Licensing:ServerUrl" setting.
/// </summary>
public sealed class LocalLicensingApiClient : ILocalLicensingApiClient
{
    private readonly HttpClient _http;

    public LocalLicensingApiClient(HttpClient http) => _http = http;

    /// <summary>
    /// A refusal (any non-success answer) comes back as Success false with the server's message, not as an exception.
    /// </summary>
    public async Task<LocalActivateResponse> ActivateAsync(LocalActivateRequest request, CancellationToken cancellationToken = default)
    {
        using var resp = await _http.PostAsJsonAsync("api/licensing/activate", request, cancellationToken);
        var body = await resp.Content.ReadAsStringAsync(cancellationToken);
        LocalActivateResponse? answer = null;
        try { answer = JsonSerializer.Deserialize<LocalActivateResponse>(body, JsonSerializerOptions.Web); }
        catch (JsonException) { }

        if (resp.IsSuccessStatusCode && answer is not null)
            return answer;

        return new LocalActivateResponse
        {
            Message = answer?.Message ?? (string.IsNullOrWhiteSpace(body) ? $"The licence server refused the activation ({(int)resp.StatusCode})." : body)
        };
    }

    public async Task HeartbeatAsync(LocalHeartbeatRequest request, CancellationToken cancellationToken = default)
    {
        using var resp = await _http.PostAsJsonAsync("api/licensing/heartbeat", request, cancellationToken);
        resp.EnsureSuccessStatusCode();
    }
}
