/*
 * Registers the API's authentication setup: Identity password rules, JWT bearer as the default
 * scheme, and the token generator. Incoming tokens are checked against a symmetric key built from
 * the same secret that JwtGenerator signs with. The two must stay in step, or every token fails
 * validation.
 */
using System.Text;
using DalneTec.Online.Api.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using DalneTec.Online.Api.Authentication;

namespace DalneTec.Online.Api.Extensions
{
    public static class IdentityServiceExtensions
    {
        public static IServiceCollection AddIdentityServices(this IServiceCollection services, IConfiguration config)
        {
            services.Configure<Microsoft.AspNetCore.Identity.IdentityOptions>(options =>
            {
                options.Password.RequiredLength = 1; 
                options.Password.RequiredUniqueChars = 1; 
                options.Password.RequireNonAlphanumeric = false;
                options.Password.RequireDigit = false;  
                options.Password.RequireLowercase = false;
                options.Password.RequireUppercase = false; 
            });

            // Setting all three defaults to Bearer makes the JWT handler below do authentication,
            // challenges and the fallback scheme alike.
            services.AddAuthentication(options =>
            {
                options.DefaultAuthenticateScheme = "Bearer";
                options.DefaultChallengeScheme = "Bearer";
                options.DefaultScheme = "Bearer";
            }).AddJwtBearer(options =>
            {
                options.SaveToken = true;
                options.RequireHttpsMetadata = false;
                // Issuer and audience are not checked, so validity rests on the signature and the
                // handler's default lifetime check.
                options.TokenValidationParameters = new TokenValidationParameters()
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,

                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(AuthConfig.Secret))
                };
            });

            // Scoped, so each request gets its own generator instance to inject into
            // LoginController.
            services.AddScoped<IJwtGenerator, JwtGenerator>();

            return services;
        }
    }
}
