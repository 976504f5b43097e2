/*
 * Resolves any registered type from the provider it is given. Registered scoped, that is the
 * request scope, so repositories share its context. Unregistered types throw.
 */
using Microsoft.Extensions.DependencyInjection;
using Sellerix.DAL.IRepositories;
using System;

namespace Sellerix.Purchases.DAL.Repository.NpgsqlEF
{
    public class RepositoryLibrary : IRepositoryLibrary
    {
        private readonly IServiceProvider _serviceProvider;

        public RepositoryLibrary(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public T Get<T>() where T : notnull
        {
            return _serviceProvider.GetRequiredService<T>();
        }
    }
}
