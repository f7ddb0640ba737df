/*
 * Supplies the secret that token signing and token validation both use, decoded once as UTF-8 from
 * the bytes stored under a fixed id.
 */
using System.Text;
using DalneTec.Common.InternalData;

namespace DalneTec.Online.Api.Authentication
{
    public class AuthConfig
    {
        internal static readonly string Secret;

        static AuthConfig()
        {
            const long id = 8750284547744059523;

            var data = InternalData.GetDataForId(id);

            Secret = Encoding.UTF8.GetString(data);
        }
    }
}
