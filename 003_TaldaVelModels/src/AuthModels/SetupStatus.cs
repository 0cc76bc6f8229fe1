/*
 * Reports whether setup is still required and gives the super user's name, which is empty by
 * default.
 */
namespace TaldaVel.Models.AuthModels
{
    public class SetupStatus
    {
        public bool IsRequired { get; set; }

        public string SuperUserName { get; set; } = "";
    }
}
