/*
 * Maps the Error entity to the Errors table through an EF Core configuration that ConfigureErrors
 * applies to a ModelBuilder.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace ObroZa.Data.Configuration;

public static class ErrorModelsConfiguration
{
	public static void ConfigureErrors(this ModelBuilder builder)
	{
		builder.ApplyConfiguration(new ErrorsConfiguration());
	}
}

internal class ErrorsConfiguration : IEntityTypeConfiguration<Models.Error>
{
	public void Configure(EntityTypeBuilder<Models.Error> builder)
	{
		builder.ToTable("Errors");
	}
}
