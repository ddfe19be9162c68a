/*
 * Loads images by URL: a cache check, disk and web loads as promises, and unload.
 */
using DRATEREX.IAP.Promises;

namespace DRATEREX.IAP.Overlay.Data
{
	public interface ISpriteLoader
	{
		bool IsCached(string imageURL);

		IPromise<ImageData> LoadSpriteFromDisk(string imageURL);

		IPromise LoadSpriteFromWeb(string imageURL);

		void Unload(object imageContent);
	}
}
