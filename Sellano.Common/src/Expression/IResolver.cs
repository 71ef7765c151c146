namespace Sellano.Common.Expression
{
    /// <summary>
    /// Resolves the names used in expressions. Nothing in the code calls a member of it yet.
    /// </summary>
    public interface IResolver
    {
    }
}
