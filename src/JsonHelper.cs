/*
 * JsonUtility needs an object at the top level, so arrays are wrapped in one whose Items field
 * holds them. Incoming JSON must use that field name.
 */
using UnityEngine;

public static class JsonHelper {
    public static T[] FromJson<T>(string json) {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        return wrapper.Items;
    }

    public static string ToJson<T>(T[] array) {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper);
    }

    [System.Serializable]
    private class Wrapper<T> {
        public T[] Items;
    }
}
