/*
 * Holds the setup input, a full name and a password, both empty by default rather than null.
 */
namespace TaldaVel.Models.AuthModels
{
    public class SetupRequest
    {
        //Mandatory
        public string FullName { get; set; } = "";
        public string Password { get; set; } = "";
    }
}
