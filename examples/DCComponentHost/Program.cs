// A Blazor Server host for the certificate components: opens a .dorisdb file (importing a CSV file
// first) and shows certificate N at /certificate/N.
// Usage: npm install --prefix examples/DCComponentHost
//        dotnet run --project examples/DCComponentHost -- --urls http://127.0.0.1:5080 <file.dorisdb or certificates.csv>
using DCComponentHost;
using DCComponentHost.Components;
using DorisLocalDb;
using Microsoft.Extensions.FileProviders;
using Radzen;

var builder = WebApplication.CreateBuilder(args);
// Serves the components' and Radzen's _content/ files when run from the build output.
builder.WebHost.UseStaticWebAssets();
string file = Path.GetFullPath(args.Last(a => !a.StartsWith("--") && !a.StartsWith("http")));
var config = new DorisConfig.DorisConfig(Path.GetDirectoryName(file), Path.Combine(AppContext.BaseDirectory, "conf"));
var provider = new DbDeathCertificateProvider(config);
if (file.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
    await provider.ImportFromCSVAsync(file, ",", false);
else
    await provider.OpenDorisDb(file);
Console.WriteLine($"{provider.Count} certificates in {provider.DorisDbFullFileName}");

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
builder.Services.AddSingleton(config);
builder.Services.AddSingleton(provider);
builder.Services.AddSingleton(Labels.Load(Path.Combine(AppContext.BaseDirectory, "labels.en.txt")));
builder.Services.AddScoped<HostDependency>();

var app = builder.Build();
app.UseStaticFiles();
string mermaid = Path.Combine(builder.Environment.ContentRootPath, "node_modules", "mermaid", "dist");
if (Directory.Exists(mermaid))
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(mermaid), RequestPath = "/lib/mermaid" });
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
