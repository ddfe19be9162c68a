/*
 * Downloads item images through BackendServer into DPIAPImages under the persistent data path, and
 * turns the saved files into sprites. A caller checks IsCached, calls LoadSpriteFromWeb when it is
 * false, and then calls LoadSpriteFromDisk, because the web load only saves bytes and returns no
 * sprite. Unload destroys a sprite together with its texture.
 */
using System.Collections.Generic;
using System.IO;
using DPBackend;
using DRATEREX.IAP.Overlay.Data;
using DRATEREX.IAP.Promises;
using UnityEngine;

namespace DRATEREX.IAP.Overlay.Unity
{
    /// <summary>
    /// Item images: downloaded from the backend into files under the persistent data path, and
    /// made into sprites from there.
    /// </summary>
    public class SpriteLoader : ISpriteLoader
    {
        private static string GetFilePath(string imageURL)
        {
            // Files are keyed only by the URL's last segment, so ".../a/icon.png" and
            // ".../b/icon.png" share one file.
            return Path.Combine(Application.persistentDataPath, "DPIAPImages", Path.GetFileName(imageURL));
        }

        public bool IsCached(string imageURL)
        {
            return File.Exists(GetFilePath(imageURL));
        }

        public IPromise<ImageData> LoadSpriteFromDisk(string imageURL)
        {
            Promise<ImageData> promise = new Promise<ImageData>();
            // LoadImage resizes the texture to the image, so the 2x2 size is only a starting
            // value.
            Texture2D texture = new Texture2D(2, 2);
            if (texture.LoadImage(File.ReadAllBytes(GetFilePath(imageURL))))
            {
                // The sprite covers the whole texture and pivots at its centre.
                promise.Resolve(new ImageData(Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f))));
            }
            else
            {
                promise.Reject(new PromiseException("Not an image: " + imageURL));
            }

            return promise;
        }

        public IPromise LoadSpriteFromWeb(string imageURL)
        {
            Promise promise = new Promise();
            BackendServer.Request(imageURL, content =>
            {
                string path = GetFilePath(imageURL);
                // The folder is created on the first download.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, content);
                promise.Resolve();
            }, error => promise.Reject(new PromiseException(error)));
            return promise;
        }

        public void Unload(object imageContent)
        {
            Sprite sprite = imageContent as Sprite;
            if (sprite != null)
            {
                // Each sprite made from disk owns a texture of its own, so the texture is
                // destroyed with it.
                Object.Destroy(sprite.texture);
                Object.Destroy(sprite);
            }
        }
    }
}
