// Runs the import/export jobs as an application's start-up would. Arguments: a seed file, an output folder.
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using GALREVAN.Framework.Common;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Models.Models;
using GALREVAN.UsersMng.ImportExportBusiness;
using System.Text.Json;

// Builds a host with Hangfire on in-memory storage and the in-memory identity services, then seeds
// navigations, rights and roles for one application id from the JSON seed file. It queues three
// export jobs that write encrypted files, tries the roles export a second time, and only then
// starts the server. Once the exports finish, it decrypts the files, imports them into a second
// application id through jobs awaited one by one, and prints what that id holds.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
// With in-memory storage, jobs and their duplicate marks last only as long as this process.
builder.Services.AddHangfire(c => c.UseInMemoryStorage());
builder.Services.AddHangfireServer().AddInMemoryIdentityServices().RegisterUserMngImportExportComponents(builder.Configuration);
using var host = builder.Build();
var services = host.Services;

// The seed JSON must use the records' property names, since System.Text.Json matches them
// case-sensitively by default.
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(args[0]));
var output = Path.GetFullPath(args[1]);
// source holds the seeded data the exports read; target starts empty and only receives the
// imports.
var (source, target) = (Guid.NewGuid(), Guid.NewGuid());
var navigations = services.GetRequiredService<INavigationService>();
var rights = services.GetRequiredService<IRightService>();
var roles = services.GetRequiredService<IRoleService>();
await navigations.CreateAsync(source, seed.Navigations, Guid.Empty);
await rights.SaveAsync(source, seed.Rights, new ActorModel());
// Each right id is the MD5 GUID of "IdmRight-{source}-{code}", the same string
// InMemoryIdentityServices.SaveAsync hashes, so a role links to the seeded right with that code.
await roles.CreateAsync(source, seed.Roles.Select(r => new RoleCreateModel
    { Code = r.Code, Name = r.Name, ListAddRightId = r.Rights.Select(c => $"{ObjectType.IdmRight}-{source}-{c}".GenerateGuidFromString()).ToList() }), new ActorModel());

// Queued before the server starts, so that the second roles export finds the first still waiting.
var client = services.GetRequiredService<IBackgroundJobClient>();
// A page size of 2 makes any list of more than two records export over several pages.
string[] exports =
[
    client.Enqueue<NavigationImportExportService>(x => x.ExportJsonNavigations(source, output, "navigations.json", new NavigationQueryModel { PageSize = 2 })),
    client.Enqueue<RightImportExportService>(x => x.ExportJsonRights(source, output, "rights.json", new RightQueryModel { PageSize = 2 })),
    client.Enqueue<RoleImportExportService>(x => x.ExportJsonRoles(source, output, "roles.json", new RoleQueryModel { PageSize = 2 }))
];
// Same job type, method and arguments as the third export; Enqueue returns null when creation is
// canceled.
var again = client.Enqueue<RoleImportExportService>(x => x.ExportJsonRoles(source, output, "roles.json", new RoleQueryModel { PageSize = 2 }));
Console.WriteLine($"The roles export queued again at once: {again ?? "not queued"}");
await host.StartAsync();
foreach (var id in exports)
{
    await WaitFor(id);
}

var (navigationsFile, rightsFile, rolesFile) = (Path.Combine(output, "navigations.json"), Path.Combine(output, "rights.json"), Path.Combine(output, "roles.json"));
using (var scope = services.CreateScope())
{
    var scoped = scope.ServiceProvider;
    Print("Read back from navigations.json", await scoped.GetRequiredService<INavigationImportExportService>().DecryptJsonNavigations(navigationsFile));
    Print("Read back from rights.json", await scoped.GetRequiredService<IRightImportExportService>().DecryptJsonRights(rightsFile));
    Print("Read back from roles.json", await scoped.GetRequiredService<IRoleImportExportService>().DecryptJsonRoles(rolesFile));
}

// Each import is awaited before the next is queued, so rights are in place before roles.
await WaitFor(client.Enqueue<NavigationImportExportService>(x => x.ImportJsonNavigations(target, navigationsFile)));
await WaitFor(client.Enqueue<RightImportExportService>(x => x.ImportJsonRights(target, rightsFile)));
await WaitFor(client.Enqueue<RoleImportExportService>(x => x.ImportJsonRoles(target, rolesFile)));

Print("Imported navigations", (await navigations.GetAllAsync(target, new NavigationQueryModel { CurrentPage = 1, PageSize = 100 })).Content);
Print("Imported rights", (await rights.GetPageAsync(target, new RightQueryModel { CurrentPage = 1, PageSize = 100 })).Content);
// For each imported role, lists the codes of the rights it links to in the target application.
Print("Imported roles", await Task.WhenAll((await roles.GetPageAsync(target, new RoleQueryModel { CurrentPage = 1, PageSize = 100 })).Content
    .Select(async r => $"{r.Code}: {string.Join(", ", (await roles.ListRightsInRoleAsync(target, r.Id)).Select(s => s.Code))}")));
await host.StopAsync();

// Polls the job's state every 100 ms while it is Enqueued or Processing, then prints the first
// other state reached, such as Succeeded or Failed.
async Task WaitFor(string jobId)
{
    using var connection = services.GetRequiredService<JobStorage>().GetConnection();
    string state;
    while ((state = connection.GetStateData(jobId).Name) is "Enqueued" or "Processing")
    {
        await Task.Delay(100);
    }
    Console.WriteLine($"Job {jobId} {connection.GetJobData(jobId).Job.Method.Name}: {state}");
}

static void Print<T>(string title, IEnumerable<T> records)
{
    // Strings print as they are and other records as JSON, each on its own indented line; an empty
    // list prints only the title.
    Console.WriteLine($"{title}:{string.Concat(records.Select(r => $"{Environment.NewLine}  {(r as string ?? JsonSerializer.Serialize(r))}"))}");
}

record Seed(List<NavigationCreateRequestModel> Navigations, List<RightModel> Rights, List<SeedRole> Roles);

record SeedRole(string Code, string Name, List<string> Rights);
