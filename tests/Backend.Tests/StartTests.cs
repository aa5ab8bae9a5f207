/*
 * Smoke checks that the started application works: the schema exists so a class can be created and
 * read back through its Location header, the Swagger document is served, files placed under the
 * web root's uploads folder are served as static files, and CORS answers the listed front-end
 * origin but no other.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Backend.Tests;

public class StartTests : IClassFixture<AppFixture>
{
    private readonly AppFixture fx;
    public StartTests(AppFixture fx) => this.fx = fx;

    [Fact]
    public async Task Start_CreatesSchemaServesSwaggerAndUploads()
    {
        var created = await fx.Client.PostAsJsonAsync("/api/classes", new { name = "Start" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        // The Location header returned by the create call is followed as it is, which checks that
        // it points at a working read route.
        var read = await AppFixture.Json(await fx.Client.GetAsync(created.Headers.Location));
        Assert.Equal("Start", read.GetProperty("data").GetProperty("name").GetString());

        Assert.Equal(HttpStatusCode.OK, (await fx.Client.GetAsync("/swagger/v1/swagger.json")).StatusCode);

        var name = $"{Guid.NewGuid()}.txt";
        // The Guid name cannot clash with another file, and finally removes it even when the
        // assert fails.
        var file = Path.Combine(fx.Factory.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, "uploads", name);
        File.WriteAllText(file, "served");
        try { Assert.Equal("served", await fx.Client.GetStringAsync("/uploads/" + name)); }
        finally { File.Delete(file); }
    }

    [Fact]
    public async Task Cors_AllowsListedFrontendAndAnswersOptions()
    {
        var preflight = new HttpRequestMessage(HttpMethod.Options, "/api/Users");
        preflight.Headers.Add("Origin", "http://localhost:4200");
        preflight.Headers.Add("Access-Control-Request-Method", "POST");
        var answer = await fx.Client.SendAsync(preflight);
        // The allowed origin is echoed back in the preflight answer.
        Assert.Equal("http://localhost:4200", answer.Headers.GetValues("Access-Control-Allow-Origin").Single());

        var other = new HttpRequestMessage(HttpMethod.Options, "/api/Users");
        other.Headers.Add("Origin", "http://elsewhere.example");
        answer = await fx.Client.SendAsync(other);
        // An origin that is not listed still gets 200 but no Access-Control-Allow-Origin header,
        // so a browser would refuse the response.
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        Assert.False(answer.Headers.Contains("Access-Control-Allow-Origin"));
    }
}
