/*
 * Entity Framework entity classes for staff: employees, role-based permissions for two kinds of
 * roles, clock-in records tied to a branch, and a login request shape. An Employee points to a
 * required UserRole and an optional ConsoleUserRole, and each role kind has its own permission
 * table. To find what an employee may do, follow the matching role to its permission rows. Virtual
 * navigation properties let EF load related rows lazily.
 */
using EvvaTra.Domain.Models.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Employees
{
    /// <summary>
    /// Each row marks one named Action as allowed or denied, through Value, for one user role.
    /// </summary>
    [Table("TblPermissions")]
    public class Permission
    {
        [Key]
        public int Id { get; set; }
        public int UserRoleId { get; set; }
        public virtual UserRole UserRole { get; set; }
        public string Action { get; set; }
        public bool Value { get; set; }

    }

    [Table("TblEmployees")]
    public class Employee
    {
        public Employee()
        {
            // Creating the set here lets code add branches to a new employee before EF loads or
            // attaches anything, with no null check.
            Branchs = new HashSet<Branch>();
        }
        [Key]
        public int Id { get; set; }
        public enEmployeeType EmployeeType { get; set; }
        public int UserRoleId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string ContactNumber { get; set; }
        public string Email { get; set; }

        public bool IsUser { get; set; }
        public string LoginPIN { get; set; }

        public bool AllowConsoleAccess { get; set; }
        /// <summary>
        /// This is nullable, so ConsoleUserRole stays null when no console role is set. UserRoleId,
        /// by contrast, is a required int.
        /// </summary>
        public int? ConsoleUserRoleId { get; set; }
        public virtual  ConsoleUserRole ConsoleUserRole { get; set; }
        public  bool IsActive { get; set; }
        public virtual ICollection<Branch> Branchs { get; set; }
        public virtual UserRole UserRole { get; set; }
    }

    [Table("TblEmployeeClockIns")]
    public class EmployeeClockIn
    {
        [Key]
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public virtual Employee Employee { get; set; }
        /// <summary>
        /// ShiftId is a plain integer with no navigation property, so no relationship to a shift
        /// table is declared here.
        /// </summary>
        public int ShiftId { get; set; }

        public int BranchId { get; set; }
        public virtual Branch Branch { get; set; }
        public DateTime DOB { get; set; }
        public DateTime ClockIn { get; set; } 
        /// <summary>
        /// This stays null until a clock-out time is stored, while ClockIn always holds a value.
        /// </summary>
        public DateTime? ClockOut { get; set; }
        public bool IsFullyDeposited { get; set; }
    }


    /// <summary>
    /// Each row holds five separate flags (view, add, modify, remove, print) for one console role,
    /// module and page.
    /// </summary>
    [Table("TblConsolePermissions")]
    public class ConsolePermission
    {
        [Key]
        public int Id { get; set; }
        public int ConsoleUserRoleId { get; set; }
        public enConsoleAppModule ConsoleAppModule { get; set; }
        public enConsoleAppPage ConsoleAppPage { get; set; }
        public bool ViewPermission { get; set; }
        public bool AddPermission { get; set; }
        public bool ModifyPermission { get; set; }
        public bool RemovePermission { get; set; }
        public bool PrintPermission { get; set; }
        public virtual ConsoleUserRole ConsoleUserRole { get; set; }

    }

    /// <summary>
    /// This class has no [Table] attribute and no [Key], unlike the classes above, so it works as a
    /// request shape rather than a table row.
    /// </summary>
    public class LoginModel
    {
        public int BranchId { get; set; }
        public int EmployeeId { get; set; }
        public string LoginPIN { get; set; }
        public bool ConsoleLogin { get; set; }
    }
}
