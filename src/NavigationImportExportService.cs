/*
 * Exports and imports an application's navigations as JSON by handing navigation-specific
 * delegates to the shared base-class export and import handlers. Export gives the base a page
 * loader backed by the navigation service. Import gives it a callback that turns each file entry
 * into a create request and stores the requests under the actor the base supplies. Reading a file
 * without storing it uses the same import handler with an empty application id, a false flag and
 * no callback.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Configs;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Models.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.UsersMng.ImportExportBusiness
{
    public class NavigationImportExportService : BaseImportExportService, INavigationImportExportService
    {
        private const string CachePrefix = "Navigation-";
        private readonly INavigationService _navigationService;
        private readonly ILogger<NavigationImportExportService> _logger;

        public NavigationImportExportService(INavigationService navigationService, TokenProviderSettings tokenProviderSettings, IConfiguration configuration,
            ILogger<NavigationImportExportService> logger) : base(tokenProviderSettings, configuration)
        {
            _navigationService = navigationService;
            _logger = logger;
        }

        [DisableMultipleQueuedItemsFilter]
        public async Task ExportJsonNavigations(Guid applicationId, string rootPath, string filename, NavigationQueryModel queryModel)
        {
            await HandleExportJsonFile<NavigationModel, NavigationQueryModel>(applicationId, rootPath, filename, queryModel, async (x, s) =>
            {
                // The two arguments the base supplies are forwarded unchanged, and the page the
                // service returns goes straight back to the base.
                return await _navigationService.GetAllAsync(x, s);
            });
        }

        [DisableMultipleQueuedItemsFilter]
        public async Task ImportJsonNavigations(Guid applicationId, string filePath)
        {
            await HandleImportJsonFile<IEnumerable<NavigationModel>>(applicationId, filePath, true,
                async (applicationId, data, fakeActor) =>
                {
                    // The Select is lazy, so each mapping to a create request runs only when
                    // CreateAsync enumerates the sequence.
                    IEnumerable<NavigationCreateRequestModel> createRequestModels = data.Select(x => x.AutoMap<NavigationModel, NavigationCreateRequestModel>());
                    return await _navigationService.CreateAsync(applicationId, createRequestModels, fakeActor.UserId);
                });
        }

        public virtual async Task<IEnumerable<NavigationModel>> DecryptJsonNavigations(string filePath)
        {
            // Unlike ImportJsonNavigations, this passes false and no callback, so whatever the
            // base handler yields for the file is returned as the result.
            return await HandleImportJsonFile<IEnumerable<NavigationModel>>(Guid.Empty, filePath, false, null);
        }

        protected override void LogExportProgress<T>(int currentPage)
        {
            _logger.LogInformation($"--- Export {ObjectType.BsdNavigation} json getting page {currentPage}. ---");
        }
    }
}
