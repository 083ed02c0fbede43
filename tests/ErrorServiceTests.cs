/*
 * Exercises the error service against a PostgreSQL database whose connection string comes from the
 * ConnectionStrings__Errors environment variable. Each test builds its own provider through
 * Provider and seeds aged rows with AddRowsDaysOld when it needs them. It may put a fake request
 * on the IHttpContextAccessor, then calls RegisterError and reads the table back through Rows. All
 * tests share one table, so the constructor empties it before each test; xUnit runs one class's
 * tests one after another.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using BrivonorDbContextLibrary;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using ObroZa.Data.Configuration;
using ObroZa.Extensions;
using ObroZa.Models;
using ObroZa.Options;
using Xunit;

namespace ObroZa.Tests;

/// <summary>
/// OnConfiguring supplies the connection, so tests can create the context with new as well as
/// resolve it from the provider.
/// </summary>
public class TestDbContext : DbContext, IDbContext
{
	protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseNpgsql(Environment.GetEnvironmentVariable("ConnectionStrings__Errors"));

	protected override void OnModelCreating(ModelBuilder builder) => builder.ConfigureErrors();
}

public class ErrorServiceTests
{
	/// <summary>
	/// xUnit creates a new instance for every test, so each test starts with the schema present and
	/// the Errors table empty. ExecuteDelete issues one DELETE without loading the rows.
	/// </summary>
	public ErrorServiceTests()
	{
		using var db = new TestDbContext();
		db.Database.EnsureCreated();
		db.Set<Error>().ExecuteDelete();
	}

	private static ServiceProvider Provider(bool isDevelopment = false)
	{
		var services = new ServiceCollection();
		// The tuple assignment sets both options at once; isDevelopment defaults to false, so
		// writes and cleanup run.
		services.AddErrorService<TestDbContext>(o => (o.IsDevelopment, o.UserTypeClaim) = (isDevelopment, "user_type"));
		return services.BuildServiceProvider();
	}

	private static void AddRowsDaysOld(params int[] days)
	{
		using var db = new TestDbContext();
		foreach (var day in days)
		{
			// The message holds the age in days so assertions can tell which seeded rows survived.
			// For example, days 31 and 29 give "31" and "29".
			db.Add(new Error { ErrorMessage = $"{day}", CreationTime = DateTimeOffset.UtcNow.AddDays(-day) });
		}
		db.SaveChanges();
	}

	private static DefaultHttpContext Request(string userId)
	{
		var context = new DefaultHttpContext();
		// A NameIdentifier of "7" parses to a number, while "ann" does not. The "user_type" claim
		// matches the claim name set in Provider.
		Claim[] claims = [new(ClaimTypes.NameIdentifier, userId), new(ClaimTypes.Name, "ann"), new("user_type", "admin")];
		context.User = new ClaimsPrincipal(new ClaimsIdentity(claims, "test"));
		context.Request.Method = "POST";
		context.Request.Scheme = "https";
		context.Request.Host = new HostString("localhost");
		context.Request.Path = "/home/index";
		context.Request.RouteValues["controller"] = "Home";
		context.Request.RouteValues["action"] = "Index";
		context.Connection.RemoteIpAddress = IPAddress.Loopback;
		return context;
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
		// Exception holds the full exception text, starting with the type name and message, while
		// ErrorMessage holds only the message.
		Assert.StartsWith("System.InvalidOperationException: boom", rows[0].Exception);
		// The one-string overload writes the text to both columns; the two-string overload puts
		// the first into Exception and the second into ErrorMessage.
		Assert.Equal(("one", "one"), (rows[1].Exception, rows[1].ErrorMessage));
		Assert.Equal(("text", "message"), (rows[2].Exception, rows[2].ErrorMessage));
		// With no request set, the ?? chain is null only if every request field is null.
		Assert.All(rows, r => Assert.Null(r.Url ?? r.Method ?? r.IpAddress ?? r.Controller ?? r.Action));
	}

	[Fact]
	public async Task RegisterErrorStoresRequestDetails()
	{
		var provider = Provider();
		var errors = provider.GetRequiredService<ErrorService>();
		var accessor = provider.GetRequiredService<IHttpContextAccessor>();

		accessor.HttpContext = Request("7");
		await errors.RegisterError("user");
		// A user id that is not a number drops the user details, not the error.
		accessor.HttpContext = Request("ann");
		await errors.RegisterError("bad user id");

		var rows = Rows();
		Assert.Equal((7, "ann", "admin"), (rows[0].UserId, rows[0].UserName, rows[0].UserType));
		Assert.Equal(("Home", "Index", "127.0.0.1"), (rows[0].Controller, rows[0].Action, rows[0].IpAddress));
		// The Url joins scheme, host and path: "https", "localhost" and "/home/index" give the
		// full address.
		Assert.All(rows, r => Assert.Equal(("POST", "https://localhost/home/index"), (r.Method, r.Url)));
		Assert.Null(rows[1].UserId);
	}

	[Fact]
	public void AddErrorServiceRegistersContextOnceAndOptions()
	{
		var services = new ServiceCollection();
		services.AddErrorService<TestDbContext>(o => o.UserTypeClaim = "role");
		services.AddErrorService<TestDbContext>(o => o.IsDevelopment = true);

		// A second call adds no further IDbContext registration, yet both configure actions apply:
		// "role" comes from the first and IsDevelopment from the second.
		Assert.Single(services, s => s.ServiceType == typeof(IDbContext));
		var options = services.BuildServiceProvider().GetRequiredService<IOptions<ErrorServiceOptions>>().Value;
		Assert.Equal(("role", true), (options.UserTypeClaim, options.IsDevelopment));
	}

	[Fact]
	public async Task RegisterErrorDeletesEntriesOlderThanThirtyDays()
	{
		// Only the 31-day row is past thirty days, so after "new" is saved the rows "29" and "new"
		// remain.
		AddRowsDaysOld(31, 29);

		await Provider().GetRequiredService<ErrorService>().RegisterError("new");

		Assert.Equal(["29", "new"], Rows().Select(e => e.ErrorMessage));
	}

	[Fact]
	public async Task DevelopmentModeSavesAndDeletesNothing()
	{
		AddRowsDaysOld(31);

		await Provider(isDevelopment: true).GetRequiredService<ErrorService>().RegisterError("dev");

		// In development mode no "dev" row is written and the 31-day row is not removed.
		Assert.Equal(["31"], Rows().Select(e => e.ErrorMessage));
	}

	[Fact]
	public void ConfigureErrorsMapsErrorsTableWithCreationTimeIndex()
	{
		using var db = new TestDbContext();
		var entity = db.Model.FindEntityType(typeof(Error))!;

		Assert.Equal("Errors", entity.GetTableName());
		Assert.Contains(entity.GetIndexes(), i => i.Properties.Single().Name == nameof(Error.CreationTime));
	}
}
