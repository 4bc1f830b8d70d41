/*
 * Enum with exactly two members, Male and Female, declared in order.
 */
namespace Challenger
{
    public enum Gender
    {
        Male,
        Female
    }
}
