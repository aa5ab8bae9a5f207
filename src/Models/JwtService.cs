/*
 * Builds signed JWT bearer tokens. The constructor reads the signing key and a lifetime in minutes
 * from the jwtConfig section. GenerateToken then signs an HMAC-SHA256 token whose only claim is
 * the email. The issuer, audience and key match the bearer validation set up at startup.
 */
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace galvotro.Models
{
    public class JwtService
    {
        private readonly IConfiguration config;

        public string SecretKey { get; set; }
        public int TokenDuration { get; set; }

        public JwtService(IConfiguration _config)
        {
            config = _config;
            SecretKey = config.GetSection("jwtConfig").GetSection("key").Value;
            // int.Parse throws at construction if Duration is missing or is not a whole number.
            TokenDuration = int.Parse(config.GetSection("jwtConfig").GetSection("Duration").Value);
        }


        public string GenerateToken(string Email, string PasswordHash)
        {
            var TokenHandler = new JwtSecurityTokenHandler();
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(SecretKey));
            SigningCredentials SignIn = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var claims = new Claim[]{
                new Claim("Email",Email)
             };

            // Expiry is TokenDuration minutes after the call. With a Duration of 30, a token is
            // rejected exactly 30 minutes later, because startup allows no clock skew.
            var Token = new JwtSecurityToken(
                issuer: "localhost",
            audience: "localhost",
            claims: claims,
            notBefore: null,
            expires: DateTime.Now.AddMinutes(TokenDuration),
            signingCredentials: SignIn
                );
            return TokenHandler.WriteToken(Token);
        }
    }
}
