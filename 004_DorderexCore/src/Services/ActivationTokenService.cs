/*
 * Issues and checks signed activation tokens of the form "payload.signature". The payload is the
 * ActivationToken as JSON, then Base64. The signature is HMAC-SHA256 over that Base64 text, keyed
 * from the "Licensing:SigningKey" setting. Validation recomputes the signature before anything is
 * decoded or deserialized.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Dorderex.Core.Services;

public sealed class ActivationTokenService : IActivationTokenService
{
    private readonly byte[] _key;

    public ActivationTokenService(IConfiguration cfg)
    {
        var keyStr = cfg["Licensing:SigningKey"] ?? throw new InvalidOperationException("Licensing:SigningKey missing");
        _key = Encoding.UTF8.GetBytes(keyStr);
        // The length check runs on UTF-8 bytes, not characters, so a key with multi-byte
        // characters can pass with fewer than 32 characters.
        if (_key.Length < 32) throw new InvalidOperationException("Licensing:SigningKey must be 32+ chars");
    }

    public string CreateToken(ActivationToken token)
    {
        var json = JsonSerializer.Serialize(token);
        var payloadB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

        // The signature covers the Base64 text rather than the raw JSON, so TryValidate can verify
        // it without decoding first.
        var sigB64 = Sign(payloadB64);
        return payloadB64 + "." + sigB64;
    }

    public bool TryValidate(string tokenString, out ActivationToken? token)
    {
        token = null;
        if (string.IsNullOrWhiteSpace(tokenString)) return false;

        // Splitting at most twice works because the Base64 alphabet has no '.'. Any extra dots
        // land in the signature part, which then fails Base64 decoding.
        var parts = tokenString.Split('.', 2);
        if (parts.Length != 2) return false;

        var payloadB64 = parts[0];
        var sigB64 = parts[1];

        var expected = Sign(payloadB64);
        // A payload is only decoded and deserialized after its signature matches.
        if (!FixedTimeEquals(expected, sigB64)) return false;

        try
        {
            var payloadBytes = Convert.FromBase64String(payloadB64);
            var json = Encoding.UTF8.GetString(payloadBytes);
            token = JsonSerializer.Deserialize<ActivationToken>(json);
            // A JSON body of "null" deserializes to null and is rejected here.
            return token != null;
        }
        catch
        {
            // Malformed Base64 or JSON ends here, and token stays null.
            return false;
        }
    }

    private string Sign(string payloadB64)
    {
        using var hmac = new HMACSHA256(_key);
        var bytes = Encoding.UTF8.GetBytes(payloadB64);
        var hash = hmac.ComputeHash(bytes);
        return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Signatures of different decoded length compare unequal. A signature that is not valid Base64
    /// returns false instead of throwing.
    /// </summary>
    private static bool FixedTimeEquals(string aB64, string bB64)
    {
        try
        {
            var a = Convert.FromBase64String(aB64);
            var b = Convert.FromBase64String(bB64);
            return CryptographicOperations.FixedTimeEquals(a, b);
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
