/*
 * Image element with a URL, untyped content and load start and end notices.
 */
namespace DRATEREX.IAP.Overlay.UI
{
	public interface IUIImage : IUIElement
	{
		string ImageURL
		{
			get;
			set;
		}

		object ImageContent
		{
			get;
			set;
		}

		void InformLoadStarted();

		void InformLoadEnded();
	}
}
