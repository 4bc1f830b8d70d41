/*
 * License levels; the explicit values 0 to 2 fix each member's integer even if reordered.
 */
namespace Challenger
{
    public enum License
    { 
        Free = 0,
        Trial = 1,
        Complete = 2
    }
}
