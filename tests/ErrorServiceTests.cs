using System;
using System.Linq;
using System.Threading.Tasks;
using BrivonorDbContextLibrary;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ObroZa.Data.Configuration;
using ObroZa.Extensions;
using ObroZa.Models;
using Xunit;

namespace ObroZa.Tests;

public class TestDbContext : DbContext, IDbContext
{
	protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseNpgsql(Environment.GetEnvironmentVariable("ConnectionStrings__Errors"));

	protected override void OnModelCreating(ModelBuilder builder) => builder.ConfigureErrors();
}

public class ErrorServiceTests
{
	public ErrorServiceTests()
	{
		using var db = new TestDbContext();
		db.Database.EnsureCreated();
		db.Set<Error>().ExecuteDelete();
	}

	private static ServiceProvider Provider()
	{
		var services = new ServiceCollection();
		services.AddErrorService<TestDbContext>(_ => { });
		return services.BuildServiceProvider();
	}

	private static Error[] Rows()
	{
		using var db = new TestDbContext();
		return db.Set<Error>().OrderBy(e => e.Id).ToArray();
	}

	[Fact]
	public async Task RegisterErrorSavesEachOverload()
	{
		var errors = Provider().GetRequiredService<ErrorService>();

		await errors.RegisterError(new InvalidOperationException("boom"));
		await errors.RegisterError("one");
		await errors.RegisterError("text", "message");

		var rows = Rows();
		Assert.Equal(3, rows.Length);
		Assert.Equal("boom", rows[0].ErrorMessage);
		Assert.StartsWith("System.InvalidOperationException: boom", rows[0].Exception);
		Assert.Equal(("one", "one"), (rows[1].Exception, rows[1].ErrorMessage));
		Assert.Equal(("text", "message"), (rows[2].Exception, rows[2].ErrorMessage));
		Assert.All(rows, r => Assert.Null(r.Url ?? r.Method ?? r.IpAddress ?? r.Controller ?? r.Action));
	}
}
