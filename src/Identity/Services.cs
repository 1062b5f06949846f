/*
 * Interfaces of the identity services that the import/export code reads pages from and writes
 * into; every call is scoped by an application id.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Identity.Models.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.Identity.Business
{
    public interface INavigationService
    {
        /// <summary>
        /// Paged, like the other services' GetPageAsync.
        /// </summary>
        Task<Pagination<NavigationModel>> GetAllAsync(Guid applicationId, NavigationQueryModel queryModel);

        Task<IEnumerable<NavigationModel>> CreateAsync(Guid applicationId, IEnumerable<NavigationCreateRequestModel> models, Guid userId);
    }

    public interface IRightService
    {
        Task<Pagination<RightModel>> GetPageAsync(Guid applicationId, RightQueryModel queryModel);

        Task<IEnumerable<RightModel>> SaveAsync(Guid applicationId, IEnumerable<RightModel> models, ActorModel actor);
    }

    public interface IRoleService
    {
        Task<Pagination<RoleModel>> GetPageAsync(Guid applicationId, RoleQueryModel queryModel);

        /// <summary>
        /// Returns the rights linked to a role within the given application.
        /// </summary>
        Task<IEnumerable<RightModel>> ListRightsInRoleAsync(Guid applicationId, Guid roleId);

        Task<IEnumerable<RoleModel>> CreateAsync(Guid applicationId, IEnumerable<RoleCreateModel> models, ActorModel actor);
    }
}
