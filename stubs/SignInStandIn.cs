// Stand-in for the sign-in service, which is not part of this code: X-User-Id names a seeded user.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Infrastructure.Data;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Options;

namespace Stubs;

public class SignInStandIn(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, AppDbContext db)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string SchemeName = "SignInStandIn";

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        if (!Request.Headers.TryGetValue("X-User-Id", out var header)) return AuthenticateResult.NoResult();
        var user = int.TryParse(header, out var id) ? await db.Users.FindAsync(id) : null;
        if (user is not { IsActive: true }) return AuthenticateResult.Fail("Unknown or inactive user.");
        Claim[] claims = [new(ClaimTypes.NameIdentifier, user.Id.ToString()), new(ClaimTypes.Name, user.FullName), new(ClaimTypes.Role, user.Role)];
        return AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName)), SchemeName));
    }
}
