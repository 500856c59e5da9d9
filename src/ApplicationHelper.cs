using System.Collections.Specialized;

namespace Telerik.Security
{
    public static class ApplicationHelper
    {
        /// <summary>
        /// The application name that a provider's config gives, else the root application "/".
        /// </summary>
        public static string GetApplication(NameValueCollection config)
        {
            string application = config["applicationName"];
            return string.IsNullOrEmpty(application) ? "/" : application;
        }
    }
}
