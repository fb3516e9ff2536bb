/*
 * Carries a new display index and a used height, both zero at first.
 */
namespace DirMap
{
	public class result
	{
		public int _new_display_indice = 0;
		public int _h_used = 0;

		public result()
		{


		}
	}
}
