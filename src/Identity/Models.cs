/*
 * Plain models for navigations, rights and roles as the identity services and the import/export
 * code pass them around; the three query models add nothing to BaseQueryModel's paging.
 */
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;

namespace GALREVAN.Identity.Models.Models
{
    public class NavigationModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class NavigationCreateRequestModel
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class RightModel
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    public class RoleModel
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A role together with the rights linked to it.
    /// </summary>
    public class RoleDetailModel : RoleModel
    {
        public List<RightModel> ListRights { get; set; }
    }

    public class RoleCreateModel
    {
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Ids of the rights the new role links to; InMemoryIdentityServices keeps this list as
        /// given.
        /// </summary>
        public List<Guid> ListAddRightId { get; set; }
    }

    public class NavigationQueryModel : BaseQueryModel
    {
    }

    public class RightQueryModel : BaseQueryModel
    {
    }

    public class RoleQueryModel : BaseQueryModel
    {
    }
}
