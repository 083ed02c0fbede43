/*
 * Registers what ErrorService resolves: its options, IHttpContextAccessor, a scoped IDbContext
 * mapped to TDbContext unless that exact mapping already exists, and ErrorService itself as
 * transient. A missing Logger only prints a console notice, because ErrorService then writes to
 * the console.
 */
using System;
using System.Linq;
using ObroZa.Options;
using BrivonorDbContextLibrary;
using BrivonorLogger;
using Microsoft.Extensions.DependencyInjection;

namespace ObroZa.Extensions;

public static class ServiceCollectionExtensions
{
	public static void AddErrorService<TDbContext>(this IServiceCollection services, Action<ErrorServiceOptions> options) where TDbContext : IDbContext
	{

		if (services.All(s => s.ServiceType != typeof(Logger)))
		{
			Console.WriteLine("Brivonor Logger service is recommended");
		}

		if (!services.Any(s => s.ServiceType == typeof(IDbContext) && s.ImplementationType == typeof(TDbContext)))
		{
			services.AddScoped( typeof(IDbContext), typeof(TDbContext));
		}

		services.AddOptions<ErrorServiceOptions>().Configure(options);
		services.AddHttpContextAccessor();

		services.AddTransient<ErrorService>();

	}
}
