/*
 * Employee kind, with Default at zero, or Driver.
 */
namespace EvvaTra.MyEnums
{
    public enum enEmployeeType
    {
        Default = 0,
        Driver = 1
    }
}
