/*
 * Exports a paged list of records to an AES-encrypted JSON file and reads such a file back,
 * optionally handing its data to an import callback. An export fetches pages through the caller's
 * page function up to the last page, then writes the random IV followed by the CBC ciphertext of
 * the whole list; reading splits the file the same way. Both sides hash
 * TokenProviderSettings.SecretKey into the key, so a file reads back only under the same secret.
 */
using Microsoft.Extensions.Configuration;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    public abstract class BaseImportExportService
    {
        /// <summary>
        /// AES block size in bytes; the IV at the start of every file has this length.
        /// </summary>
        private const int IvLength = 16;
        private readonly TokenProviderSettings _tokenProviderSettings;
        private readonly IConfiguration _configuration;

        protected BaseImportExportService(TokenProviderSettings tokenProviderSettings, IConfiguration configuration)
        {
            _tokenProviderSettings = tokenProviderSettings;
            _configuration = configuration;
        }

        protected async Task HandleExportJsonFile<TModel, TQuery>(Guid applicationId, string rootPath, string filename, TQuery queryModel,
            Func<Guid, TQuery, Task<Pagination<TModel>>> getPage) where TQuery : BaseQueryModel
        {
            List<TModel> records = new();
            Pagination<TModel> page;
            // The caller's query object is changed: paging always restarts at page 1, whatever
            // CurrentPage held.
            queryModel.CurrentPage = 0;
            // At least one page is fetched even when TotalPages is 0. Example: 3 records with
            // PageSize 2 give TotalPages 2, so pages 1 and 2 are fetched and the loop ends at 2.
            do
            {
                queryModel.CurrentPage++;
                LogExportProgress<TModel>(queryModel.CurrentPage);
                page = await getPage(applicationId, queryModel);
                records.AddRange(page.Content);
            }
            while (queryModel.CurrentPage < page.TotalPages);

            // Aes.Create makes a fresh random IV, so exporting the same data twice gives different
            // files.
            using var aes = CreateAes();
            Directory.CreateDirectory(rootPath);
            await File.WriteAllBytesAsync(Path.Combine(rootPath, filename),
                aes.IV.Concat(aes.EncryptCbc(JsonSerializer.SerializeToUtf8Bytes(records), aes.IV)).ToArray());
        }

        /// <summary>
        /// Reads the file back as T. On import the callback gets the data and the import's own actor,
        /// whose id is the ImportExport:ActorId setting.
        /// </summary>
        protected async Task<T> HandleImportJsonFile<T>(Guid applicationId, string filePath, bool isImport, Func<Guid, T, ActorModel, Task<T>> callback)
        {
            var file = await File.ReadAllBytesAsync(filePath);
            using var aes = CreateAes();
            // The first 16 bytes are the IV and the rest ciphertext; under another secret the
            // padding or the JSON fails and an exception is thrown.
            var data = JsonSerializer.Deserialize<T>(aes.DecryptCbc(file.AsSpan(IvLength), file.AsSpan(0, IvLength)));
            if (!isImport)
            {
                return data;
            }
            // GetValue gives Guid.Empty when ImportExport:ActorId is not configured.
            return await callback(applicationId, data, new ActorModel { UserId = _configuration.GetValue<Guid>("ImportExport:ActorId") });
        }

        protected abstract void LogExportProgress<T>(int currentPage);

        private Aes CreateAes()
        {
            var aes = Aes.Create();
            // SHA-256 yields 32 bytes, so the key is AES-256 whatever the secret's length.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(_tokenProviderSettings.SecretKey));
            return aes;
        }
    }
}
