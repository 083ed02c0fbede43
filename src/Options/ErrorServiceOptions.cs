/*
 * Holds the development flag and optional user-type claim that ErrorService reads.
 */
namespace ObroZa.Options;

public class ErrorServiceOptions
{
	public bool IsDevelopment { get; set; }
	public string? UserTypeClaim { get; set; }
}
