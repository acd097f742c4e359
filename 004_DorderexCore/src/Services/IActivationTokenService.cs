/*
 * Declares turning an activation token into a string and parsing a string back into a token with a
 * try-pattern check.
 */
namespace Dorderex.Core.Services;

public interface IActivationTokenService
{
    string CreateToken(ActivationToken token);
    bool TryValidate(string tokenString, out ActivationToken token);
}
