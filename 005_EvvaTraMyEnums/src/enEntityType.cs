/*
 * Entity kind, with Table as the zero default, or Room.
 */
namespace EvvaTra.MyEnums
{
    public enum enEntityType
    {
        Table = 0,
        Room = 1
    }

}
