/*
 * Records errors by logging their text and, outside development, saving an Error row that also
 * holds the current request's user and routing data. Each public RegisterError overload passes a
 * full text and a short message to RegisterBaseError. The database work runs in a fresh DI scope,
 * where rows older than Error.MaxTimeSpan are deleted before the new row is added.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using BrivonorDbContextLibrary;
using ObroZa.Options;
using BrivonorHelpers.Web;
using BrivonorLogger;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ObroZa.Models;

namespace ObroZa;

public class ErrorService
{
	private readonly IServiceProvider                  _serviceProvider;
	private readonly IOptions<ErrorServiceOptions> _options;

	public ErrorService(IServiceProvider serviceProvider, IOptions<ErrorServiceOptions> options)
	{
		_serviceProvider = serviceProvider;
		_options = options;
	}

	public async Task RegisterError(Exception exception)
	{
		await RegisterBaseError(exception.ToString(), exception.Message);
	}

	public async Task RegisterError(string exception)
	{
		await RegisterBaseError(exception, exception);

	}

	public async Task RegisterError(string exception, string errorMessage)
	{
		await RegisterBaseError(exception, errorMessage);
	}

	private async Task RegisterBaseError(string exception, string errorMessage)
	{
		// GetService returns null when no Logger is registered, so the text goes to the console
		// instead.
		var logger = _serviceProvider.GetService<Logger>();

		if (logger != null)
		{
			logger.Error(exception);
		}
		else
		{
			Console.WriteLine(exception);
		}
		// In development the error is only logged, and nothing is written to the database.
		if (_options.Value.IsDevelopment)
		{
			return;
		}

		// This transient service resolves the scoped IDbContext from its own scope, which is
		// disposed when the method ends.
		using var scope = _serviceProvider.CreateScope();

		using (var dbContext = scope.ServiceProvider.GetRequiredService<IDbContext>())
		{

			var httpContextAccessor = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();

			//delete 1 last month
			var maxTime = DateTimeOffset.UtcNow - Error.MaxTimeSpan;
			// With the 30-day span, a call at noon on day 31 removes every row created at or
			// before noon on day 1.
			dbContext.Set<Error>().Where(e => e.CreationTime <= maxTime).ExecuteDeleteAsync().Wait();

			var httpContext = httpContextAccessor.HttpContext;

			var error = new Error
			{
				ErrorMessage = errorMessage,
				Exception    = exception,
			};

			if (httpContext != null)
			{
				// Failures while reading claims or route data are swallowed, so the row is still
				// saved without those fields.
				try
				{
					var user = httpContext.User;

					if (user.IsLogged())
					{
						error.UserId = user.GetUserIdInt();
						error.UserName = user.ClaimValue(ClaimTypes.Name);
						if (!string.IsNullOrWhiteSpace(_options.Value.UserTypeClaim))
						{
							error.UserType = user.ClaimValue(_options.Value.UserTypeClaim!);
						}
					}
				}
				catch
				{
					// ignored
				}

				try
				{
					error.Namespace  = httpContext.Request.RouteValues["namespace"]?.ToString();
					error.Controller = httpContext.Request.RouteValues["controller"]?.ToString();
					error.Action     = httpContext.Request.RouteValues["action"]?.ToString();
					error.Method     = httpContext.Request.Method;
					error.IpAddress  = httpContext.Connection.RemoteIpAddress?.ToString();
					error.Url        = httpContext.Request.GetDisplayUrl();
				}
				catch
				{
					// ignored
				}
			}

			dbContext.Set<Error>().Add(error);
			await dbContext.SaveChangesAsync();
		}
	}
}
