/*
 * Holds a room type's Name and LocalName, each up to 500 characters; Entity.RoomTypeId points
 * here, and Id is the key by naming convention.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblRoomTypes")]
    public class RoomType
    {
        public int Id { get; set; }
        [StringLength(500)]
        public string Name { get; set; }
        [StringLength(500)]
        public string LocalName { get; set; }
    }
}
