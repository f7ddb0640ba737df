/*
 * Builds a JWT for a user name, with a name claim and a random unique-id claim, signed with
 * HMAC-SHA256 using the secret that bearer validation also uses.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using DalneTec.Online.Api.Models;
using DalneTec.Online.Api.Errors;
using System.IdentityModel.Tokens.Jwt;
using DalneTec.Online.Api.Authentication;

namespace DalneTec.Online.Api.Services
{
    public interface IJwtGenerator
    {
        string CreateToken(LoginUser user);
    }
    public class JwtGenerator : IJwtGenerator
    {
        public string CreateToken(LoginUser user)
        {
            //user credentials
            var claims = new List<Claim>
            {
                new Claim(ClaimTypes.Name, user.Username),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
            };

            //JWT
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(AuthConfig.Secret));
            // HMAC-SHA256 needs a key of at least 256 bits, so the UTF-8 secret must be at least
            // 32 bytes or token creation throws.
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            // No issuer or audience is set, matching the validation settings that skip both; the
            // token expires 12 days after it is created.
            var securityToken = new JwtSecurityToken(
                claims: claims,
                expires: DateTime.UtcNow.AddDays(12),
                signingCredentials: creds
                );

            return new JwtSecurityTokenHandler().WriteToken(securityToken);
        }
    }
}
