/*
 * Demonstrates the security provider end to end. Main builds a parent and child Page, each of
 * which implements ISecured, and initializes DefaultSecurityProvider from a config that names only
 * a connection string. It then sets rights on the parent and reads them back for the parent and
 * the child, both before and after the child is reset to inherit. Finally it stores and reads a
 * variable and tracks the same user action twice.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Telerik.Security.Data;
using Telerik.Security.Permissions;

namespace Example
{
    /// <summary>
    /// A page of the host application, with its child pages.
    /// </summary>
    public class Page : ISecured
    {
        /// <summary>
        /// Each page gets a fresh random ID, so a page's identity is not kept between runs. Pass
        /// null as parent for a root page. The constructor does not add the page to its parent's
        /// Children, so the caller must do that, as Main does.
        /// </summary>
        public Page(Page parent)
        {
            ID = Guid.NewGuid();
            Parent = parent;
            Children = new List<Page>();
        }

        public Guid ID { get; private set; }

        public ISecured Parent { get; private set; }

        /// <summary>
        /// Defaults to false, so a new page does not inherit until this is set.
        /// </summary>
        public bool InheritsPermissions { get; set; }

        [Secured]
        public List<Page> Children { get; private set; }
    }

    internal static class Program
    {
        private static void Main()
        {
            // The host creates the provider and initializes it with the name of a connection
            // string of its App.config.
            NameValueCollection config = new NameValueCollection();
            config["connectionStringName"] = "Security";
            DefaultSecurityProvider security = new DefaultSecurityProvider();
            security.Initialize("DefaultSecurityProvider", config);

            Page parent = new Page(null);
            Page child = new Page(parent);
            parent.Children.Add(child);

            // Grants 3 and denies 4 to two roles of the "AppRoles" provider. The next line asks
            // for "editors" in lowercase, so its result depends on how the provider compares role
            // names.
            security.SetPermissions(parent, 3, 4, "AppRoles", "Editors", "Authors");
            Print("GetPermission(parent, editors)", security.GetPermission(parent, "AppRoles", "editors"));
            Console.WriteLine("GetPermissions(parent): {0} rows", security.GetPermissions(parent, "AppRoles").Count);
            Print("GetPermission(child, editors) before ResetPermissions", security.GetPermission(child, "AppRoles", "editors"));
            // The flag is set before ResetPermissions so that the reset sees the child as
            // inheriting.
            child.InheritsPermissions = true;
            security.ResetPermissions(child);
            Print("GetPermission(child, editors) after ResetPermissions", security.GetPermission(child, "AppRoles", "editors"));

            security.SetVariable("Greeting", "Hello");
            Console.WriteLine("GetVariable(Greeting): {0}", security.GetVariable("Greeting"));

            // A fresh item ID means no record from an earlier run matches. With tracking on,
            // SecurityProvider documents the first call as true and the repeat as false.
            Guid poll = Guid.NewGuid();
            for (int i = 0; i < 2; i++)
            {
                Console.WriteLine("ValidateAndTrackUserAction(poll, Vote, alice): {0}", security.ValidateAndTrackUserAction(poll, "Vote", "alice", false));
            }
        }

        private static void Print(string call, IAccessPermisson permission)
        {
            // A null permission, meaning no row for the role, prints "none" instead of failing on
            // Grant.
            Console.WriteLine(permission == null ? call + ": none" : call + ": grant " + permission.Grant + ", deny " + permission.Deny);
        }
    }
}
