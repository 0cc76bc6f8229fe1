/*
 * Maps a modifier group to TblModifierGroups with its selection limits, button layout and styling,
 * and its items, which start as an empty set.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblModifierGroups")]
    public class ModifierGroup
    {
        public ModifierGroup()
        {
            ModifierGroupItems = new HashSet<ModifierGroupItem>();
        }

        [Key]
        public int Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }

        public string AlternateName { get; set; }

        /// <summary>
        /// Min and Max are plain ints, and this class checks no relation between them.
        /// </summary>
        public int Min { get; set; }

        public int Max { get; set; }

        public int ColumnCount { get; set; }

        public enFlatStyle ButtonStyle { get; set; }

        /// <summary>
        /// Colours are kept as strings, in whatever format the code that writes them uses.
        /// </summary>
        public string ButtonBackColor { get; set; }

        public string ButtonForeColor { get; set; }

        public int ButtonHeight { get; set; }

        public double FontSize { get; set; }

        public virtual ICollection<ModifierGroupItem> ModifierGroupItems { get; set; }
    }
}
