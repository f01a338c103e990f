/*
 * Configures and starts the web API: a SQLite context, scoped services, a header-based
 * authentication scheme, role policies and schema creation at start-up. A handler turns exceptions
 * into HTTP status codes with a JSON message.
 */
using Application.Services;
using Infrastructure.Data;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Stubs;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddHttpContextAccessor();
builder.Services.AddDbContext<AppDbContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("Default")));
// An open generic registration, so any entity and DTO pair, such as M_Area with MasterDto,
// resolves to MasterService.
builder.Services.AddScoped(typeof(IMasterService<,>), typeof(MasterService<,>));
builder.Services.AddScoped<IServiceService, ServiceService>();
builder.Services.AddScoped<IUserDirectory, UserDirectory>();
builder.Services.AddScoped<ITechnicianPortalService, TechnicianPortalService>();
builder.Services.AddScoped<IAppSettingService, AppSettingService>();
builder.Services.AddScoped<IServiceStatusService, ServiceStatusService>();
builder.Services.AddScoped<ICustomFieldDefinitionService, CustomFieldDefinitionService>();
builder.Services.AddScoped<ISystemAnnouncementService, SystemAnnouncementService>();

// This is the default scheme. A request without the header fails the policies with 401, while a
// known user with the wrong role gets 403.
builder.Services.AddAuthentication(SignInStandIn.SchemeName).AddScheme<AuthenticationSchemeOptions, SignInStandIn>(SignInStandIn.SchemeName, null);
builder.Services.AddAuthorizationBuilder()
    .AddPolicy("Staff", policy => policy.RequireRole("SuperAdmin", "Admin", "Technician"))
    .AddPolicy("AdminOnly", policy => policy.RequireRole("SuperAdmin", "Admin"))
    .AddPolicy("SuperAdminOnly", policy => policy.RequireRole("SuperAdmin"))
    .AddPolicy("TechnicianOnly", policy => policy.RequireRole("Technician"));

var app = builder.Build();

// Creates the database and seed rows when the database does not exist yet; an existing schema is
// not altered.
using (var scope = app.Services.CreateScope()) scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreated();

app.UseExceptionHandler(error => error.Run(async context =>
{
    var exception = context.Features.Get<IExceptionHandlerFeature>()?.Error;
    // KeyNotFoundException gives 404, and ArgumentException (including its subclasses) or
    // InvalidOperationException gives 400. DbUpdateException gives 409, for example when deleting
    // a status still in use.
    context.Response.StatusCode = exception switch
    {
        KeyNotFoundException => 404,
        ArgumentException or InvalidOperationException => 400,
        DbUpdateException => 409,
        _ => 500
    };
    await context.Response.WriteAsJsonAsync(new { message = exception?.Message });
}));
// Authentication runs before authorization so the policies see the role claim.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();
