/*
 * Posts activation and trial requests as JSON to a license server and turns each reply into a
 * ServerResult holding either a token or an error message.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace VelraRa.Core.Licensing;

public record ServerResult(string? Token, string? Error, bool KeyRejected = false);

public class LicenseClient
{
    private HttpClient http;
    private const string Offline = "Couldn't reach the VelraRa license server. Check your internet connection and try again.";

    private readonly string _base;

    public LicenseClient(HttpClient http, string baseUrl)
    {
        this.http = http;
        // Trailing slashes are removed so the paths, which start with '/', join without a doubled
        // slash.
        _base = baseUrl.TrimEnd('/');
    }

    public Task<ServerResult> ActivateAsync(string key, string pc) =>
        PostAsync("/v1/activate", new { key = key.Trim(), pc });

    public Task<ServerResult> StartTrialAsync(string pc) =>
        PostAsync("/v1/trial", new { pc });

    private async Task<ServerResult> PostAsync(string path, object body)
    {
        try
        {
            var res = await http.PostAsJsonAsync(_base + path, body);
            var reply = await res.Content.ReadFromJsonAsync<Reply>();
            // A non-success status or a missing token counts as failure, the server's error text
            // is preferred over the offline message, and HTTP 409 Conflict marks the key as
            // rejected.
            if (!res.IsSuccessStatusCode || reply?.Token is null)
                return new(null, reply?.Error ?? Offline, KeyRejected: res.StatusCode == System.Net.HttpStatusCode.Conflict);
            return new(reply.Token, null);
        }
        catch (HttpRequestException) { return new(null, Offline); }
    }

    private record Reply(
        [property: JsonPropertyName("token")] string? Token,
        [property: JsonPropertyName("error")] string? Error);
}
