using System.Configuration;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace Telerik.DataAccess
{
    public static class NolicsHelper
    {
        /// <summary>
        /// Connects the mapper to the named entry of the connectionStrings section; the provider
        /// also becomes the one that queries without a provider of their own use.
        /// </summary>
        public static OdbDataProvider SetConnection(string connectionStringName, string name)
        {
            OdbDataProvider provider = new SQLDataProvider(ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString);
            DataConnection.DefaultProvider = provider;
            return provider;
        }
    }
}
