/*
 * Empty class whose only member is a parameterless constructor.
 */
using Xamarin.Forms;

namespace Challenger.NonPersistent
{
	public class CustomList
	{
		public CustomList()
		{
		}
	}
}
