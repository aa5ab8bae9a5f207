/*
 * Configures and starts the web API host. It registers controllers, a CORS policy for a fixed list
 * of front-end origins, Swagger, the database context and JWT bearer authentication, then builds
 * the app, creates the database schema if needed and sets up the request pipeline. The bearer
 * settings mirror the issuer, audience and key that JwtService signs with. In the pipeline, CORS
 * runs before authentication so preflight requests need no token, and authentication runs before
 * authorization so endpoints see the caller's identity.
 */
using galvotro.Data;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System.Text;
using System.Threading.Channels;

internal class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.Services.AddControllers();


        // Configure CORS
        builder.Services.AddCors(options =>
        {
            // Credentials are allowed together with an explicit origin list; the CORS service does
            // not accept credentials combined with any origin.
            options.AddPolicy("AllowFrontend", b => b
                .WithOrigins(
                    "http://localhost:4200", "http://203.0.113.10:807", "http://203.0.113.10:809",
                    "https://203.0.113.10:443", "https://203.0.113.10", "http://203.0.113.10:8011",
                    "http://203.0.113.10:802", "https://portal.example", "https://staging.example",
                    "https://university.example"
                )
                .AllowAnyHeader()
                .AllowAnyMethod()
                .AllowCredentials());
        });


        builder.WebHost.UseWebRoot("wwwroot");

        // Add services to the container.
        // Learn more about configuring Swagger/OpenAPI at https://aka.ms/aspnetcore/swashbuckle
        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddSwaggerGen();

        // A configured Sqlite connection string takes precedence; when it is absent, the SqlServer
        // connection string is used.
        builder.Services.AddDbContext<galvotro.Data.IssueDbContext>(o => {
            var sqlite = builder.Configuration.GetConnectionString("Sqlite");
            if (sqlite != null) o.UseSqlite(sqlite); else
            o.UseSqlServer(builder.Configuration.GetConnectionString("SqlServer"));
        }, ServiceLifetime.Scoped);
        //connect to the database

        builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme)
             .AddJwtBearer(x => {
                 // A ClockSkew of zero removes the default five-minute grace period, so a token
                 // fails as soon as its expiry passes. A missing jwtConfig:key makes GetBytes
                 // throw when these options are built.
                 x.TokenValidationParameters = new TokenValidationParameters()
                 {
                     ValidateIssuer = true,
                     ValidateAudience = true,
                     ValidateLifetime = true,
                     ValidateIssuerSigningKey = true,
                     ValidIssuer = "localhost",
                     ValidAudience = "localhost",
                     IssuerSigningKey = new SymmetricSecurityKey(
                       Encoding.UTF8.GetBytes(builder.Configuration["jwtConfig:key"]!)),
                     ClockSkew = TimeSpan.Zero
                 };
             });

        var app = builder.Build();

        // The context is registered as scoped, so it is resolved from a temporary scope.
        // EnsureCreated applies no migrations and leaves alone a database that already has tables.
        using (var scope = app.Services.CreateScope())
            scope.ServiceProvider.GetRequiredService<galvotro.Data.IssueDbContext>().Database.EnsureCreated();

        // Configure the HTTP request pipeline.
        if (app.Environment.IsDevelopment())
        {
            app.UseSwagger();
            app.UseSwaggerUI();
        }

        app.UseHttpsRedirection();
        app.UseCors("AllowFrontend"); // Apply the CORS policy
        app.UseRouting();
        app.UseAuthentication();
        app.UseAuthorization();


        app.MapControllers();

        // OPTIONS requests that reach this point are answered with 200 and an empty body, and CORS
        // preflight requests have already been answered by the CORS middleware.
        app.Use(async (context, next) => {
            if (context.Request.Method == "OPTIONS") {
                context.Response.StatusCode = 200;
                await context.Response.CompleteAsync();
            } else {
                await next(); // Continue processing other requests
            }
        });

        // Serves files from the web root set above.
        app.UseStaticFiles();

        // Serves wwwroot/uploads under /uploads; PhysicalFileProvider throws at startup if that
        // folder does not exist.
        app.UseStaticFiles(new StaticFileOptions {
            FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(
        Path.Combine(builder.Environment.WebRootPath, "uploads")),
            RequestPath = "/uploads"
        });

        // Run blocks until the host shuts down.
        app.Run();
    }
}
