/*
 * Carries an optional employee id and an employee name.
 */
namespace EvvaTra.Domain.Models.Common
{
    public class LocalStorageData
    {
        public int? EmployeeId { get; set; }
        public string EmployeeName { get; set; }
    }
}
