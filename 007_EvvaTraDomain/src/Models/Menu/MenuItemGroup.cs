/*
 * Maps a named menu item group to TblMenuItemGroups and holds its items, which start as an empty
 * set so a new group can take items at once.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Menu
{
    [Table("TblMenuItemGroups")]
    public class MenuItemGroup
    {
        public MenuItemGroup()
        {
            menuItems = new HashSet<MenuItem>();
        }
        [Key]
        public int Id { get; set; }

        public string GroupName { get; set; }
        public virtual ICollection<MenuItem> menuItems { get; set; }
    }
}
