/*
 * Same contract shape for roles, whose file entries are RoleDetailModel values, so each exported
 * role can carry its rights alongside it.
 */
using GALREVAN.Identity.Models.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.UsersMng.ImportExportBusiness
{
    public interface IRoleImportExportService
    {
        Task ExportJsonRoles(Guid applicationId, string rootPath, string filename, RoleQueryModel queryModel);

        Task ImportJsonRoles(Guid applicationId, string filePath);

        Task<IEnumerable<RoleDetailModel>> DecryptJsonRoles(string filePath);
    }
}
