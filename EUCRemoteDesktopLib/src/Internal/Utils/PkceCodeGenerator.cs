/*
 * Creates a random PKCE code verifier and derives its challenge either unchanged or as a SHA-256
 * hash, both encoded as unpadded base64url.
 */
namespace EUCRemoteDesktopLib.Internal.Utils
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    internal class PkceCodeGenerator : IPkceCodeGenerator
    {
        public string GenerateRandomCodeVerifier()
        {
            using var rng = RandomNumberGenerator.Create();
            var bytes = new byte[32];
            // 32 random bytes encode to 44 base64 characters ending in one '=', so the verifier is
            // 43 characters after trimming and swapping '+' and '/' for URL-safe ones.
            rng.GetBytes(bytes);

            return Convert.ToBase64String(bytes)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }

        public string GenerateCodeChallenge(string codeVerifier, CodeChallengeMethod method)
        {
            if (CodeChallengeMethod.plain.Equals(method))
            {
                return GeneratePlainCodeChallenge(codeVerifier);
            }

            if (CodeChallengeMethod.S256.Equals(method))
            {
                return GenerateS256CodeChallenge(codeVerifier);
            }

            // Any enum value other than the two named ones, such as a cast integer, is rejected
            // here.
            throw new NotSupportedException($"code challenge method {method} is not supported!");
        }

        private static string GeneratePlainCodeChallenge(string codeVerifier)
        {
            return codeVerifier;
        }

        private static string GenerateS256CodeChallenge(string codeVerifier)
        {
            string codeChallenge = string.Empty;

            using (var sha256 = SHA256.Create())
            {
                // A generated verifier is pure ASCII, so ASCII encoding keeps its bytes intact;
                // the 32-byte digest likewise becomes a 43-character challenge.
                var data = sha256.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier));

                codeChallenge = Convert.ToBase64String(data)
               .TrimEnd('=')
               .Replace('+', '-')
               .Replace('/', '_');
            }

            return codeChallenge;
        }

        internal enum CodeChallengeMethod
        {
            plain = 0,
            S256 = 1,
        }
    }
}
