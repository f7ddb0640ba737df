using DalneTec.Online.Api;
using DalneTec.Online.Api.Extensions;
using DalneTec.Online.Api.Middleware;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddIdentityServices(builder.Configuration);

var app = builder.Build();
app.UseMiddleware<ErrorHandlingMiddleware>();
app.UseAuthentication();
app.UseAuthorization();
// Every action needs a signed-in user unless it allows anonymous callers, as Login does.
app.MapControllers().RequireAuthorization();
Broker.GetBrokerInstance();
app.Run();
