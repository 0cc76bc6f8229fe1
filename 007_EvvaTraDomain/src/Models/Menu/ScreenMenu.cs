/*
 * Maps a named screen menu to TblScreenMenu, with its category column layout and its categories,
 * which start as an empty set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Menu
{
    [Table("TblScreenMenu")]

    public class ScreenMenu
    {
        public ScreenMenu()
        {
            ScreenMenuCategories = new HashSet<ScreenMenuCategory>();
        }
        [Key]
        public int Id { get; set; }
        public int CategoryColumnCount { get; set; }
        /// <summary>
        /// Nullable, so a menu may have no default category.
        /// </summary>
        public int? DefaultCategoryId { get; set; }
        public int CategoryColumnWidthRate { get; set; }
        public string Name { get; set; }

        public virtual ICollection<ScreenMenuCategory> ScreenMenuCategories { get; set; }
    }
}
