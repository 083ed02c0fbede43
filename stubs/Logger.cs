// Stand-in for the maker's BrivonorLogger package: writes errors to standard error.
using System;

namespace BrivonorLogger;

public class Logger
{
	public void Error(string message)
	{
		Console.Error.WriteLine($"{DateTime.UtcNow:O} ERROR {message}");
	}
}
