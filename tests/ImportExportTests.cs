/*
 * xUnit tests that export from the in-memory identity services, check that the file holds no plain
 * text, decrypt it, import it into a second application id and compare. Each test builds its own
 * service provider, so stored records are not shared between tests. The last test drives Hangfire
 * directly on its own in-memory storage, checking that an identical job is refused until the first
 * one starts.
 */
using Hangfire;
using Hangfire.AspNetCore;
using Hangfire.InMemory;
using Hangfire.States;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Common;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Models.Models;
using Xunit;

namespace GALREVAN.UsersMng.ImportExportBusiness.Tests
{
    public class ImportExportTests
    {
        /// <summary>
        /// Static, so both ids are the same in every test; records stay apart because each test has
        /// its own provider.
        /// </summary>
        private static readonly Guid ApplicationA = Guid.NewGuid();
        private static readonly Guid ApplicationB = Guid.NewGuid();
        /// <summary>
        /// xUnit makes a new instance per test, so each test writes under its own folder below the
        /// working directory.
        /// </summary>
        private readonly string _folder = Path.Combine("exports", Guid.NewGuid().ToString());

        private static ServiceProvider BuildServices(string secretKey = "test-secret")
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(
                new Dictionary<string, string> { ["TokenProviderSettings:SecretKey"] = secretKey }.Where(s => s.Value != null)).Build();
            return new ServiceCollection().AddLogging().AddSingleton<IConfiguration>(configuration).AddInMemoryIdentityServices()
                .RegisterUserMngImportExportComponents(configuration).BuildServiceProvider();
        }

        private string ExportedFile(string filename, string recordText)
        {
            var path = Path.Combine(_folder, filename);
            // A readable record value must not appear in the file's text, which shows the content
            // was encrypted.
            Assert.DoesNotContain(recordText, File.ReadAllText(path));
            return path;
        }

        [Fact]
        public async Task Navigations_AreExportedPageByPage_ReadBack_AndImported_AndNotReadWithAnotherKey()
        {
            using var provider = BuildServices();
            var navigations = provider.GetRequiredService<INavigationService>();
            var names = new[] { "Home", "Users", "Roles" };
            // Three records with PageSize 2 give TotalPages (3 + 2 - 1) / 2 = 2, so the export
            // must fetch two pages.
            await navigations.CreateAsync(ApplicationA, names.Select(n => new NavigationCreateRequestModel { Name = n, Url = "/" + n }), Guid.Empty);
            var service = provider.GetRequiredService<INavigationImportExportService>();

            await service.ExportJsonNavigations(ApplicationA, _folder, "navigations.json", new NavigationQueryModel { PageSize = 2 });
            var file = ExportedFile("navigations.json", "Home");
            Assert.Equal(names, (await service.DecryptJsonNavigations(file)).Select(n => n.Name));
            await service.ImportJsonNavigations(ApplicationB, file);

            var imported = await navigations.GetAllAsync(ApplicationB, new NavigationQueryModel { CurrentPage = 1, PageSize = 10 });
            Assert.Equal(names.Select(n => "/" + n), imported.Content.Select(n => n.Url));
            using var otherKey = BuildServices("another-secret");
            // A provider with another secret hashes a different key, so decrypting the same file
            // must throw.
            await Assert.ThrowsAnyAsync<Exception>(() => otherKey.GetRequiredService<INavigationImportExportService>().DecryptJsonNavigations(file));
        }

        [Fact]
        public async Task RightsAndRoles_AreExportedPageByPage_ReadBack_AndImportedRolesLinkToTheImportedRights()
        {
            using var provider = BuildServices();
            var roles = provider.GetRequiredService<IRoleService>();
            var codes = new[] { "VIEW", "EDIT", "DELETE" };
            // Rights get only a code; SaveAsync derives each id from the application id and the
            // code.
            await provider.GetRequiredService<IRightService>().SaveAsync(ApplicationA, codes.Select(c => new RightModel { Code = c }), new ActorModel());
            var rightsOfRole = new Dictionary<string, string[]> { ["ADMIN"] = codes, ["READER"] = new[] { "VIEW" }, ["EDITOR"] = new[] { "VIEW", "EDIT" } };
            // The role right ids use the same hash as SaveAsync, so they point at the rights just
            // saved.
            await roles.CreateAsync(ApplicationA, rightsOfRole.Select(r => new RoleCreateModel
            {
                Code = r.Key,
                ListAddRightId = r.Value.Select(c => $"{ObjectType.IdmRight}-{ApplicationA}-{c}".GenerateGuidFromString()).ToList()
            }), new ActorModel());
            var rightService = provider.GetRequiredService<IRightImportExportService>();
            var service = provider.GetRequiredService<IRoleImportExportService>();

            await rightService.ExportJsonRights(ApplicationA, _folder, "rights.json", new RightQueryModel { PageSize = 2 });
            await service.ExportJsonRoles(ApplicationA, _folder, "roles.json", new RoleQueryModel { PageSize = 2 });
            var rightsFile = ExportedFile("rights.json", "DELETE");
            var file = ExportedFile("roles.json", "EDITOR");
            Assert.Equal(codes, (await rightService.DecryptJsonRights(rightsFile)).Select(r => r.Code));
            Assert.Equal(rightsOfRole, (await service.DecryptJsonRoles(file)).ToDictionary(r => r.Code, r => r.ListRights.Select(s => s.Code).ToArray()));
            await rightService.ImportJsonRights(ApplicationB, rightsFile);
            await service.ImportJsonRoles(ApplicationB, file);

            var imported = await roles.GetPageAsync(ApplicationB, new RoleQueryModel { CurrentPage = 1, PageSize = 10 });
            // Result is read at once, since the in-memory service's tasks are already completed.
            Assert.Equal(rightsOfRole, imported.Content.ToDictionary(r => r.Code, r => roles.ListRightsInRoleAsync(ApplicationB, r.Id).Result.Select(s => s.Code).ToArray()));
        }

        [Fact]
        public void Registration_WithoutTokenProviderSettings_Throws()
        {
            // Expects building the services to throw ArgumentNullException when no secret is
            // configured.
            Assert.Throws<ArgumentNullException>(() => BuildServices(secretKey: null));
        }

        [Fact]
        public void SameJob_IsNotQueuedAgain_UntilTheFirstStarts()
        {
            using var provider = BuildServices();
            // Its own storage and client, so no global Hangfire setup is needed and marks are not
            // shared with other tests.
            using var storage = new InMemoryStorage();
            var client = new BackgroundJobClient(storage);
            var query = new RoleQueryModel { PageSize = 2 };

            var first = client.Enqueue<RoleImportExportService>(x => x.ExportJsonRoles(ApplicationA, _folder, "roles.json", query));
            Assert.NotNull(first);
            // Identical type, method and arguments, so this one is expected to be refused and the
            // client returns null.
            Assert.Null(client.Enqueue<RoleImportExportService>(x => x.ExportJsonRoles(ApplicationA, _folder, "roles.json", query)));
            // Only the file name differs, which changes the mark, so this job is queued.
            Assert.NotNull(client.Enqueue<RoleImportExportService>(x => x.ExportJsonRoles(ApplicationA, _folder, "other.json", query)));

            // Resolves job classes from the provider through a service scope per job.
            var activator = new AspNetCoreJobActivator(provider.GetRequiredService<IServiceScopeFactory>());
            using (var server = new BackgroundJobServer(new BackgroundJobServerOptions { Activator = activator }, storage))
            using (var connection = storage.GetConnection())
            {
                // Waits up to 10 seconds for the first job to succeed; starting it has cleared its
                // mark.
                Assert.True(SpinWait.SpinUntil(() => connection.GetStateData(first).Name == SucceededState.StateName, TimeSpan.FromSeconds(10)));
            }
            // With the mark cleared, the identical job is accepted again.
            Assert.NotNull(client.Enqueue<RoleImportExportService>(x => x.ExportJsonRoles(ApplicationA, _folder, "roles.json", query)));
        }
    }
}
