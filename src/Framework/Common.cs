/*
 * Shared paging, actor and object-type models, plus a reflection-based property copier and a
 * deterministic string-to-GUID hash.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace GALREVAN.Framework.Common
{
    public enum ObjectType
    {
        BsdNavigation,
        IdmRight,
        IdmRole
    }

    public class Pagination<T>
    {
        public IEnumerable<T> Content { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int NumberOfRecords { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
    }

    public class BaseQueryModel
    {
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
    }

    public class ActorModel
    {
        public Guid UserId { get; set; }
    }

    public static class Extensions
    {
        /// <summary>
        /// Copies each TDest property that has a same-named TSource property of an assignable type;
        /// the others keep their defaults, and reference values are shared, not cloned.
        /// </summary>
        public static TDest AutoMap<TSource, TDest>(this TSource source) where TDest : new()
        {
            var dest = new TDest();
            foreach (var destProperty in typeof(TDest).GetProperties())
            {
                var sourceProperty = typeof(TSource).GetProperty(destProperty.Name);
                if (sourceProperty != null && destProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    destProperty.SetValue(dest, sourceProperty.GetValue(source));
                }
            }
            return dest;
        }

        public static Guid GenerateGuidFromString(this string value)
        {
            // MD5 yields exactly the 16 bytes a Guid needs, so equal strings always give equal
            // GUIDs, which the right ids and job marks rely on.
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(value)));
        }
    }
}
