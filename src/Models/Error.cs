/*
 * Defines the stored error row, with unbounded full texts and length-capped request and user
 * fields. CreationTime is indexed for the age-based delete.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace ObroZa.Models;

[Index(nameof(CreationTime))]
public class Error
{
	public int Id { get; set; }

	[MaxLength(int.MaxValue)]
	public string? ErrorMessage { get; set; }

	[MaxLength(int.MaxValue)]
	public string? Exception { get; set; }

	[MaxLength(1000)]
	public string? Url { get; set; }

	[MaxLength(1000)]
	public string? Namespace { get; set; }

	[MaxLength(1000)]
	public string? Controller { get; set; }

	[MaxLength(1000)]
	public string? Action { get; set; }

	[MaxLength(1000)]
	public string? Method { get; set; }

	[MaxLength(100)]
	public string? IpAddress { get; set; }
	public int? UserId { get; set; }

	[MaxLength(100)]
	public string? UserType { get; set; }

	[MaxLength(1000)]
	public string? UserName { get; set; }

	/// <summary>
	/// Set in UTC when the object is created, and compared against the 30-day cutoff.
	/// </summary>
	public DateTimeOffset CreationTime { get; set; } = DateTimeOffset.UtcNow;

	/// <summary>
	/// Retention span of 30 days used by the delete.
	/// </summary>
	public static readonly TimeSpan MaxTimeSpan = new(30, 0, 0, 0);


}
