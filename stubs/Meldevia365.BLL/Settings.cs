// Stand-in for the product platform Meldevia365.BLL: its IoC container and app settings, as far as
// GovernMetadata.Model calls them. Connection strings come from the environment variables
// ConnectionStrings__<name>, as the platform's host settings give them.
using System;
using Meldevia365.BLL.Managers;

namespace Meldevia365.BLL.Managers
{
    public interface IAppSettingsManager
    {
        string GetConnectionString(string name);
    }

    public class AppSettingsManager : IAppSettingsManager
    {
        public string GetConnectionString(string name)
        {
            return Environment.GetEnvironmentVariable("ConnectionStrings__" + name);
        }
    }
}

namespace Meldevia365.BLL.IoC
{
    public static class Ioc
    {
        public static T Resolve<T>() where T : class
        {
            return new AppSettingsManager() as T;
        }
    }
}
