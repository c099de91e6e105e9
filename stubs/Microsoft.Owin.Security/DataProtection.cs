// Stand-in for Microsoft.Owin.Security, which NuGet does not serve here: the data-protection members SignalR.Core calls.
using System.Security.Cryptography;
using System.Text;
using Owin;

namespace Microsoft.Owin.Security.DataProtection
{
    /// <summary>
    /// Imitates the OWIN data-protection API: a provider read from the app builder's properties, or
    /// one whose Create returns a protector that feeds appName and purposes as entropy to
    /// current-user ProtectedData.
    /// </summary>
    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }

    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);
        byte[] Unprotect(byte[] protectedData);
    }

    public static class AppBuilderExtensions
    {
        // The provider a host put in the properties; none here, so SignalR on Mono uses its own protection.
        public static IDataProtectionProvider GetDataProtectionProvider(this IAppBuilder app)
        {
            object provider;
            app.Properties.TryGetValue("security.DataProtectionProvider", out provider);
            return provider as IDataProtectionProvider;
        }
    }

    public class DpapiDataProtectionProvider : IDataProtectionProvider, IDataProtector
    {
        private readonly string appName;
        private byte[] entropy;

        public DpapiDataProtectionProvider(string appName)
        {
            this.appName = appName;
        }

        public IDataProtector Create(params string[] purposes)
        {
            return new DpapiDataProtectionProvider(appName) { entropy = Encoding.UTF8.GetBytes(appName + "." + string.Join(".", purposes)) };
        }

        public byte[] Protect(byte[] userData)
        {
            return ProtectedData.Protect(userData, entropy, DataProtectionScope.CurrentUser);
        }

        public byte[] Unprotect(byte[] protectedData)
        {
            return ProtectedData.Unprotect(protectedData, entropy, DataProtectionScope.CurrentUser);
        }
    }
}
