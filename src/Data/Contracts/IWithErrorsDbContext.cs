using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using ObroZa.Models;

namespace ObroZa.Data.Contracts;

/// <summary>
/// Interface for DbContext implementations that provide error management capabilities
/// </summary>
public interface IWithErrorsDbContext : IDisposable
{
    /// <summary>
    /// Gets the Errors DbSet from the context
    /// </summary>
    /// <returns>DbSet of Error entities</returns>
    DbSet<Error> GetErrors();
    
    /// <summary>
    /// Saves all changes made in this context to the database
    /// </summary>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete</param>
    /// <returns>A task that represents the asynchronous save operation. The task result contains the number of state entries written to the database</returns>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
