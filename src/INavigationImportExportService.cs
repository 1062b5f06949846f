/*
 * Contract for moving an application's navigations to and from JSON files: export a queried set to
 * a file, import a file, or read a file back into models.
 */
using GALREVAN.Identity.Models.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.UsersMng.ImportExportBusiness
{
    public interface INavigationImportExportService
    {
        Task ExportJsonNavigations(Guid applicationId, string rootPath, string filename, NavigationQueryModel queryModel);

        Task ImportJsonNavigations(Guid applicationId, string filePath);
        Task<IEnumerable<NavigationModel>> DecryptJsonNavigations(string filePath);
    }
}
