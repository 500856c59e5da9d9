using System;

namespace Telerik.Security.Permissions
{
    /// <summary>
    /// Marks a list property whose items are secured children that inherit permission changes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SecuredAttribute : Attribute
    {
    }
}
