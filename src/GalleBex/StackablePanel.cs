/*
 * Contract for panels that can be built, then shown and hidden.
 */
namespace GalleBex
{
	public interface StackablePanel
	{
		void Build();
		void Show();
		void Hide();
	}
}
