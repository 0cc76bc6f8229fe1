/*
 * Maps a TblAppEvents row that ties an enEventsType value to one AppAction and carries an active
 * flag.
 */
using EvvaTra.MyEnums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblAppEvents")]
    public class AppEvent
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public string Name { get; set; }
        public enEventsType EventType { get; set; }
        /// <summary>
        /// Non-nullable, so every event must reference an AppAction row.
        /// </summary>
        [ForeignKey("AppAction")]
        public int AppActionId { get; set; }
        public bool IsActive { get; set; }
        public virtual AppAction AppAction { get; set; }
    }
}
