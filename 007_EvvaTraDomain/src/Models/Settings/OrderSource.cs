/*
 * Names an order source with its enOrderSourceType; an instance created in code is active by
 * default, while loaded rows keep their stored flag.
 */
using EvvaTra.MyEnums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblOrderSources")]
    public class OrderSource
    {
        [Key]
        public int Id { get; set; }// Auto Number
        public string Name { get; set; }
        public enOrderSourceType Type { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
