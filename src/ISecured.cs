using System;

namespace Telerik.Security.Permissions
{
    /// <summary>
    /// An object of the host application that carries permissions.
    /// </summary>
    public interface ISecured
    {
        Guid ID { get; }

        ISecured Parent { get; }

        bool InheritsPermissions { get; }
    }
}
