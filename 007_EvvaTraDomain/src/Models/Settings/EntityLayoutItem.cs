/*
 * Places one Entity on one EntityLayout with a width, a height and an X/Y position; both ids are
 * non-nullable, so each item needs both parents.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblEntityLayoutItems")]
    public class EntityLayoutItem
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public int EntityLayoutId { get; set; }
        public int EntityId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// The position is float while the width and height are int.
        /// </summary>
        public float TableX { get; set; }
        public float TableY { get; set; }
        public virtual EntityLayout EntityLayout { get; set; }
        public virtual Entity Entity { get; set; }
    }
}
