/*
 * Shared string constants for claim-type keys and for the two role names, so that all code using
 * them works with the same strings.
 */
namespace TaldaVel.Models.AuthModels
{
    public static class AuthClaims
    {
        public const string UserId = "sub";
        public const string UserName = "email";
        public const string FullName = "name";
        public const string Role = "role";
        public const string AccessToken = "access_token";

        public const string SuperUserRole = "SuperUser";
        public const string UserRole = "User";
    }
}
