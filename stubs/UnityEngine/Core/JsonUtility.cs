// Stand-in for Unity's UnityEngine.JsonUtility over Newtonsoft.Json, with Unity's field rules: public and
// [SerializeField] fields of serializable types, no properties, enums as numbers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Serializes with Newtonsoft.Json under Unity's field rules, but an array or primitive passed
    /// at top level becomes a JSON array or bare value, whereas Unity's ToJson writes it as an
    /// object of its public fields, which for an array is empty.
    /// </summary>
    public static class JsonUtility
    {
        sealed class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) => Object.SerializedFields(type).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
            // As Unity's serializer, an object with no parameterless constructor is made without calling one.
            protected override JsonObjectContract CreateObjectContract(Type type)
            {
                var c = base.CreateObjectContract(type);
                if (c.DefaultCreator == null && !type.IsAbstract) c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                return c;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFields(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) => string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject(json, type, Settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
    }
}
