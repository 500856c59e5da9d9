namespace Telerik.Security.Permissions
{
    /// <summary>
    /// The rights granted and denied to a role on a secured object.
    /// </summary>
    public interface IAccessPermisson
    {
        int Grant { get; }

        int Deny { get; }
    }
}
