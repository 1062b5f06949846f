/*
 * Contract for moving an application's rights to and from JSON files: export a queried set, import
 * a file, or read a file back into rights.
 */
using GALREVAN.Identity.Models.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.UsersMng.ImportExportBusiness
{
    public interface IRightImportExportService
    {
        Task ExportJsonRights(Guid applicationId, string rootPath, string filename, RightQueryModel queryModel);

        Task ImportJsonRights(Guid applicationId, string filePath);

        Task<IEnumerable<RightModel>> DecryptJsonRights(string filePath);
    }
}
