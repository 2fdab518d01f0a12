/*
 * Nests a private sealed class inside the page, with an empty constructor.
 */
namespace QuaroVio.Pages;

public partial class DettaglioItem : ContentPage
{
	private sealed partial class ds
	{
		/// <summary>
		/// Takes no arguments and sets no state.
		/// </summary>
		public ds()
		{
		}
	}
}
