namespace Sellerix.DAL.IRepositories
{
    /// <summary>
    /// Hands out the repositories registered for the current scope.
    /// </summary>
    public interface IRepositoryLibrary
    {
        T Get<T>() where T : notnull;
    }
}
