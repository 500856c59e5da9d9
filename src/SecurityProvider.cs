using System;
using System.Collections;
using System.Configuration.Provider;

using Telerik.Security.Permissions;

namespace Telerik.Security
{
    /// <summary>
    /// Keeps role permissions on secured objects, variables and tracked user actions.
    /// </summary>
    public abstract class SecurityProvider : ProviderBase
    {
        public abstract string Application { get; }

        public abstract void SetVariable(string name, string value);

        public abstract void SetVariable(string name, string value, bool global);

        public abstract string GetVariable(string name);

        public abstract string GetVariable(string name, bool global);

        public abstract IAccessPermisson GetPermission(ISecured securedObject, string roleProvider, string role);

        public abstract IList GetPermissions(ISecured securedObject, string roleProvider);

        public abstract void SetPermissions(ISecured securedObject, int grant, int deny, string roleProvider, params string[] roles);

        public abstract void ResetPermissions(ISecured securedObject);

        /// <summary>
        /// Returns false if the identity already performed the action on the item; otherwise
        /// records it, unless skipTracking is set, and returns true.
        /// </summary>
        public bool ValidateAndTrackUserAction(Guid itemId, string action, string identity, bool skipTracking)
        {
            return ValidateAndTrackUserActionByIdentity(itemId, action, identity, skipTracking);
        }

        protected abstract bool ValidateAndTrackUserActionByIdentity(Guid itemId, string action, string identity, bool skipTracking);
    }
}
