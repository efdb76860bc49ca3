/*
 * Makes a random PKCE code verifier and derives its challenge using the chosen method.
 */
namespace EUCRemoteDesktopLib.Internal.Utils;

internal interface IPkceCodeGenerator
{
    string GenerateRandomCodeVerifier();
    string GenerateCodeChallenge(string codeVerifier, PkceCodeGenerator.CodeChallengeMethod method);
}
