using System.Web.Security;

namespace Telerik.Security
{
    public class UserManager
    {
        private static readonly UserManager defaultManager = new UserManager();

        public static UserManager Default
        {
            get { return defaultManager; }
        }

        /// <summary>
        /// The application's default role provider, as the roleManager section names it.
        /// </summary>
        public RoleProvider RoleProvider
        {
            get { return Roles.Provider; }
        }
    }
}
