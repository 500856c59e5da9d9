using System;

namespace Telerik.DataAccess
{
    /// <summary>
    /// Thrown when a provider's database needs an upgrade that the running code may not perform.
    /// </summary>
    public class ProviderDatabaseUpgradeException : Exception
    {
        public ProviderDatabaseUpgradeException(string name)
            : base("The database of provider '" + name + "' needs an upgrade, which requires unrestricted code access permission.")
        {
        }
    }
}
