/*
 * Declares an Entry subclass that adds no members or behavior yet.
 */
using Xamarin.Forms;

namespace JalmeBex.CustomRenderers
{
	public class ZahlenEntry : Entry
	{
		public ZahlenEntry()
		{
		}
	}
}
