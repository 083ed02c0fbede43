// Stand-in for the maker's BrivonorDbContextLibrary package: the context members this library calls.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace BrivonorDbContextLibrary;

public interface IDbContext : IDisposable
{
	DbSet<TEntity> Set<TEntity>() where TEntity : class;

	Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
