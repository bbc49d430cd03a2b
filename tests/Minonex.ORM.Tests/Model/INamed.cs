namespace Minonex.ORM.Tests.Model
{
    /// <summary>
    /// An interface beside the entities, which the generator passes over.
    /// </summary>
    public interface INamed
    {
        string Name { get; }
    }
}
