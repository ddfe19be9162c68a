using System.IO;
using UnityEngine;

namespace DRATEREX.IAP.Base
{
    /// <summary>
    /// Keeps the item database between runs, as JSON in a file under the persistent data path.
    /// </summary>
    public class StorageIO
    {
        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "DPIAPItemDatabase.json"); }
        }

        public bool HasCache()
        {
            return File.Exists(FilePath);
        }

        public IAPItemDatabase Load()
        {
            return JsonUtility.FromJson<IAPItemDatabase>(ReadText());
        }

        public void Save(IAPItemDatabase itemDatabase)
        {
            File.WriteAllText(FilePath, JsonUtility.ToJson(itemDatabase));
        }

        public string ReadText()
        {
            return File.ReadAllText(FilePath);
        }

        public void Delete()
        {
            File.Delete(FilePath);
        }
    }
}
