/*
 * A catalog checkbox row with the permission's action key, group heading and description.
 */
namespace CalmeVia.SetupModule
{
    public class PermissionItem : CheckItem
    {
        public string Action { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
    }
}
