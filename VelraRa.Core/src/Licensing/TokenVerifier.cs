using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelraRa.Core.Licensing;

/// <summary>The signed part of a licence token. Exp is Unix milliseconds.</summary>
public record TokenPayload(
    [property: JsonPropertyName("pc")] string Pc,
    [property: JsonPropertyName("exp")] long Exp,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("plan")] string? Plan);

/// <summary>
/// Checks a licence token against the server's public key (base64 SubjectPublicKeyInfo). A token
/// is base64url(payload JSON) "." base64url(signature), the signature being ECDSA P-256 with
/// SHA-256 over the ASCII bytes of the first part.
/// </summary>
public class TokenVerifier(string publicKey)
{
    /// <summary>The payload when the signature holds; null for anything else. Never throws.</summary>
    public TokenPayload? Verify(string? token)
    {
        if (string.IsNullOrWhiteSpace(token)) return null;
        var parts = token.Trim().Split('.');
        if (parts.Length != 2) return null;
        try
        {
            using var ecdsa = ECDsa.Create();
            ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            if (!ecdsa.VerifyData(Encoding.ASCII.GetBytes(parts[0]), Base64Url.DecodeFromChars(parts[1]),
                    HashAlgorithmName.SHA256))
                return null;
            return JsonSerializer.Deserialize<TokenPayload>(Base64Url.DecodeFromChars(parts[0]));
        }
        catch (Exception e) when (e is FormatException or JsonException or CryptographicException
                                      or ArgumentException)
        {
            return null;
        }
    }
}
