/*
 * Contract with a single Show method that takes nothing and returns nothing.
 */
namespace Challenger
{
    public interface IAppRating
    {
        void Show();
    }
}
