/*
 * Holds the secret that the export files' AES key is hashed from.
 */
namespace GALREVAN.Framework.Common.Configs
{
    public class TokenProviderSettings
    {
        public string SecretKey { get; set; }
    }
}
