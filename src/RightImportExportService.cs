/*
 * Exports and imports an application's rights as JSON through the shared base-class handlers,
 * supplying only the right-specific steps. Export pages through the right service's GetPageAsync.
 * Import passes the deserialized rights unchanged to SaveAsync, together with the actor the base
 * supplies. The read-only path calls the same import handler with an empty application id, a false
 * flag and no callback, and returns what it yields.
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
using System.Threading.Tasks;

namespace GALREVAN.UsersMng.ImportExportBusiness
{
    public class RightImportExportService : BaseImportExportService, IRightImportExportService
    {
        private const string CachePrefix = "Right-";
        private readonly IRightService _rightService;
        private readonly ILogger<RightImportExportService> _logger;

        public RightImportExportService(IRightService rightService, TokenProviderSettings tokenProviderSettings, IConfiguration configuration,
            ILogger<RightImportExportService> logger) : base(tokenProviderSettings, configuration)
        {
            _rightService = rightService;
            _logger = logger;
        }

        [DisableMultipleQueuedItemsFilter]
        public async Task ExportJsonRights(Guid applicationId, string rootPath, string filename, RightQueryModel queryModel)
        {
            await HandleExportJsonFile<RightModel, RightQueryModel>(applicationId, rootPath, filename, queryModel, async (x, s) =>
            {
                // Both base-supplied arguments are forwarded unchanged, and the returned page goes
                // straight back to the base.
                return await _rightService.GetPageAsync(x, s);
            });
        }

        [DisableMultipleQueuedItemsFilter]
        public async Task ImportJsonRights(Guid applicationId, string filePath)
        {
            await HandleImportJsonFile<IEnumerable<RightModel>>(applicationId, filePath, true,
                async (applicationId, data, fakeActor) =>
                {
                    // Unlike the navigation import, there is no mapping to a create model, and the
                    // whole actor is passed on rather than just its UserId.
                    return await _rightService.SaveAsync(applicationId, data, fakeActor);
                });
        }


        public virtual async Task<IEnumerable<RightModel>> DecryptJsonRights(string filePath)
        {
            return await HandleImportJsonFile<IEnumerable<RightModel>>(Guid.Empty, filePath, false, null);
        }

        protected override void LogExportProgress<T>(int currentPage)
        {
            _logger.LogInformation($"--- Export {ObjectType.IdmRight} json getting page {currentPage}. ---");
        }
    }
}
