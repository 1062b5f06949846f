// Stand-in for the identity services, whose own database cannot be had here: the three interfaces over
// records kept in memory per application id, for the tests and the example.
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Common;
using GALREVAN.Identity.Models.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.Identity.Business
{
    public class InMemoryIdentityServices : INavigationService, IRightService, IRoleService
    {
        private readonly List<(Guid ApplicationId, object Record)> _records = new();
        private readonly Dictionary<Guid, List<Guid>> _rightIdsOfRole = new();

        public Task<Pagination<NavigationModel>> GetAllAsync(Guid applicationId, NavigationQueryModel queryModel)
        {
            return Page<NavigationModel>(applicationId, queryModel);
        }

        public Task<IEnumerable<NavigationModel>> CreateAsync(Guid applicationId, IEnumerable<NavigationCreateRequestModel> models, Guid userId)
        {
            return Add(applicationId, models.Select(m => new NavigationModel { Id = Guid.NewGuid(), Name = m.Name, Url = m.Url }));
        }

        public Task<Pagination<RightModel>> GetPageAsync(Guid applicationId, RightQueryModel queryModel)
        {
            return Page<RightModel>(applicationId, queryModel);
        }

        // Each right is stored under the id the role import links to, replacing a right stored there.
        public Task<IEnumerable<RightModel>> SaveAsync(Guid applicationId, IEnumerable<RightModel> models, ActorModel actor)
        {
            var saved = models.Select(m => new RightModel { Id = $"{ObjectType.IdmRight}-{applicationId}-{m.Code}".GenerateGuidFromString(), Code = m.Code, Name = m.Name }).ToList();
            _records.RemoveAll(r => r.Record is RightModel right && saved.Any(s => s.Id == right.Id));
            return Add(applicationId, saved);
        }

        public Task<Pagination<RoleModel>> GetPageAsync(Guid applicationId, RoleQueryModel queryModel)
        {
            return Page<RoleModel>(applicationId, queryModel);
        }

        public Task<IEnumerable<RightModel>> ListRightsInRoleAsync(Guid applicationId, Guid roleId)
        {
            return Task.FromResult(Of<RightModel>(applicationId).Where(r => _rightIdsOfRole[roleId].Contains(r.Id)));
        }

        public Task<IEnumerable<RoleModel>> CreateAsync(Guid applicationId, IEnumerable<RoleCreateModel> models, ActorModel actor)
        {
            return Add(applicationId, models.Select(m =>
            {
                var role = new RoleModel { Id = Guid.NewGuid(), Code = m.Code, Name = m.Name };
                _rightIdsOfRole[role.Id] = m.ListAddRightId;
                return role;
            }));
        }

        private List<T> Of<T>(Guid applicationId)
        {
            return _records.Where(r => r.ApplicationId == applicationId).Select(r => r.Record).OfType<T>().ToList();
        }

        private Task<IEnumerable<T>> Add<T>(Guid applicationId, IEnumerable<T> models)
        {
            var records = models.ToList();
            _records.AddRange(records.Select(r => (applicationId, (object)r)));
            return Task.FromResult<IEnumerable<T>>(records);
        }

        private Task<Pagination<T>> Page<T>(Guid applicationId, BaseQueryModel queryModel)
        {
            var records = Of<T>(applicationId);
            var content = records.Skip((queryModel.CurrentPage - 1) * queryModel.PageSize).Take(queryModel.PageSize).ToList();
            return Task.FromResult(new Pagination<T>
            {
                Content = content,
                TotalPages = (records.Count + queryModel.PageSize - 1) / queryModel.PageSize,
                TotalRecords = records.Count
            });
        }
    }

    public static class InMemoryIdentityServicesExtensions
    {
        public static IServiceCollection AddInMemoryIdentityServices(this IServiceCollection services)
        {
            services.AddSingleton<InMemoryIdentityServices>();
            services.AddSingleton<INavigationService>(s => s.GetRequiredService<InMemoryIdentityServices>());
            services.AddSingleton<IRightService>(s => s.GetRequiredService<InMemoryIdentityServices>());
            return services.AddSingleton<IRoleService>(s => s.GetRequiredService<InMemoryIdentityServices>());
        }
    }
}
