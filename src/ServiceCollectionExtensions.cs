/*
 * Registers the three import/export services with dependency injection, each as scoped, after
 * binding the TokenProviderSettings section once into a singleton that their base class receives.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Common.Configs;

namespace GALREVAN.UsersMng.ImportExportBusiness
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection RegisterUserMngImportExportComponents(this IServiceCollection services, IConfiguration configuration)
        {
            // Get returns null when the section is absent, so the configuration must provide this
            // section for the services to be built.
            var tokenProviderSettings = configuration.GetSection("TokenProviderSettings").Get<TokenProviderSettings>();
            services.AddSingleton(typeof(TokenProviderSettings), tokenProviderSettings);

            services.AddScoped<INavigationImportExportService, NavigationImportExportService>();
            services.AddScoped<IRoleImportExportService, RoleImportExportService>();
            services.AddScoped<IRightImportExportService, RightImportExportService>();

            return services;
        }
    }
}
