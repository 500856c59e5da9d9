namespace Telerik.Security.Permissions
{
    /// <summary>
    /// A secured object that names its own type key instead of its CLR type name.
    /// </summary>
    public interface ISecuredBase
    {
        string ObjectType { get; }
    }
}
