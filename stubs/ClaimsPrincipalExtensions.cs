// Stand-in for the maker's BrivonorHelpers.Web package: the claim helpers this library calls.
using System.Security.Claims;

namespace BrivonorHelpers.Web;

public static class ClaimsPrincipalExtensions
{
	public static bool IsLogged(this ClaimsPrincipal user) => user.Identity?.IsAuthenticated == true;

	public static int GetUserIdInt(this ClaimsPrincipal user) => int.Parse(user.ClaimValue(ClaimTypes.NameIdentifier)!);

	public static string? ClaimValue(this ClaimsPrincipal user, string claimType) => user.FindFirst(claimType)?.Value;
}
