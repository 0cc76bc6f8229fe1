/*
 * Testing or production mode, numbered from 1, so a zero default matches neither.
 */
namespace EvvaTra.MyEnums
{
    public enum IntegrationMode
    {
        Testing = 1,
        Production = 2
    }
}
