/*
 * Runs a minimal web app that stores errors in PostgreSQL through the error service. Startup
 * registers the logger, the context on the "Errors" connection string and the service with
 * "user_type" as the user type claim, then creates the schema. After that it serves
 * /fail/{message}, which saves an exception and answers 500 with the message, and /errors, which
 * lists every stored row.
 */
using System;
using System.Linq;
using BrivonorDbContextLibrary;
using BrivonorLogger;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ObroZa;
using ObroZa.Data.Configuration;
using ObroZa.Data.Contracts;
using ObroZa.Extensions;
using ObroZa.Models;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton<Logger>();
builder.Services.AddDbContext<ExampleDbContext>(o => o.UseNpgsql(builder.Configuration.GetConnectionString("Errors")));
builder.Services.AddErrorService<ExampleDbContext>(o => o.UserTypeClaim = "user_type");

var app = builder.Build();
// AddDbContext registers the context as scoped, so it is resolved inside a scope that disposes it.
// EnsureCreated builds the tables before the first request writes to them.
using (var scope = app.Services.CreateScope())
{
	scope.ServiceProvider.GetRequiredService<ExampleDbContext>().Database.EnsureCreated();
}

app.MapGet("/fail/{message}", async (string message, ErrorService errors) =>
{
	await errors.RegisterError(new InvalidOperationException(message));
	return Results.Text(message, statusCode: 500);
});
app.MapGet("/errors", (ExampleDbContext db) => db.GetErrors().ToList());
app.Run();

public class ExampleDbContext(DbContextOptions<ExampleDbContext> options) : DbContext(options), IDbContext, IWithErrorsDbContext
{
	public DbSet<Error> GetErrors() => Set<Error>();

	protected override void OnModelCreating(ModelBuilder builder) => builder.ConfigureErrors();
}
