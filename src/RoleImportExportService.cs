/*
 * Exports and imports an application's roles as JSON through the shared base-class handlers,
 * carrying each role's rights inside its file entry. Export loads a page of roles, fetches the
 * rights of each role, and wraps the enriched list in a new page that keeps the original paging
 * figures. Import turns each entry into a create model whose right ids are rebuilt from the right
 * codes, creates the roles, and maps the results back to detail models. The read-only path reuses
 * the import handler with an empty application id, a false flag and no callback.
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
    public class RoleImportExportService : BaseImportExportService, IRoleImportExportService
    {
        private const string CachePrefix = "Right-";
        private readonly IRoleService _roleService;
        private readonly ILogger<RoleImportExportService> _logger;

        public RoleImportExportService(IRoleService roleService, TokenProviderSettings tokenProviderSettings, IConfiguration configuration, ILogger<RoleImportExportService> logger) :
            base(tokenProviderSettings, configuration)
        {
            _roleService = roleService;
            _logger = logger;
        }

        [DisableMultipleQueuedItemsFilter]
        public async Task ExportJsonRoles(Guid applicationId, string rootPath, string filename, RoleQueryModel queryModel)
        {
            await HandleExportJsonFile<RoleDetailModel, RoleQueryModel>(applicationId, rootPath, filename, queryModel, async (x, s) =>
            {
                var rolePage = await _roleService.GetPageAsync(x, s);

                List<RoleDetailModel> roleDetails = new();
                foreach (var role in rolePage.Content)
                {
                    // Rights are loaded with one call per role, so a page of 20 roles costs 21
                    // service calls in total.
                    var rights = await _roleService.ListRightsInRoleAsync(x, role.Id);
                    RoleDetailModel roleDetail = role.AutoMap<RoleModel, RoleDetailModel>();
                    roleDetail.ListRights = rights.ToList();
                    roleDetails.Add(roleDetail);
                }

                // The paging figures are copied unchanged from rolePage, and only Content is
                // replaced by the enriched list.
                return new Pagination<RoleDetailModel>()
                {
                    Content = roleDetails,
                    CurrentPage = rolePage.CurrentPage,
                    PageSize = rolePage.PageSize,
                    NumberOfRecords = rolePage.NumberOfRecords,
                    TotalPages = rolePage.TotalPages,
                    TotalRecords = rolePage.TotalRecords
                };
            });
        }

        [DisableMultipleQueuedItemsFilter]
        public async Task ImportJsonRoles(Guid applicationId, string filePath)
        {
            await HandleImportJsonFile<IEnumerable<RoleDetailModel>>(applicationId, filePath, true,
                async (applicationId, data, fakeActor) =>
                {
                    IEnumerable<RoleCreateModel> createModels = data.Select(x =>
                    {
                        var roleCreateModel = x.AutoMap<RoleDetailModel, RoleCreateModel>();
                        // Right ids are not read from the file; each one is generated from
                        // ObjectType.IdmRight, the target applicationId and the right's Code. For
                        // example, code READ in application A gives the Guid generated from
                        // "{ObjectType.IdmRight}-A-READ". Every entry's ListRights must be
                        // non-null, because the lazy Select dereferences it when CreateAsync
                        // enumerates the sequence.
                        roleCreateModel.ListAddRightId = x.ListRights.Select(s => $"{ObjectType.IdmRight}-{applicationId}-{s.Code}".GenerateGuidFromString()).ToList();
                        return roleCreateModel;
                    });
                    return (await _roleService.CreateAsync(applicationId, createModels, fakeActor)).
                            Select(x => x.AutoMap<RoleModel, RoleDetailModel>());
                });
        }

        public virtual async Task<IEnumerable<RoleDetailModel>> DecryptJsonRoles(string filePath)
        {
            return await HandleImportJsonFile<IEnumerable<RoleDetailModel>>(Guid.Empty, filePath, false, null);
        }

        protected override void LogExportProgress<T>(int currentPage)
        {
            _logger.LogInformation($"--- Export {ObjectType.IdmRole} json getting page {currentPage}. ---");
        }
    }
}
