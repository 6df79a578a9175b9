// Stand-in for the JsonFx serializer (namespace Pathfinding.Serialization.JsonFx) that the
// project's files were written against. It keeps only the members they call and hands the work
// on to Newtonsoft.Json: JsonName gives a member's key and this JsonIgnore leaves it out.
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Pathfinding.Serialization.JsonFx
{
    /// <summary>Key a field or property is written and read under.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonNameAttribute : Attribute
    {
        public string Name { get; private set; }

        public JsonNameAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>Leaves a field or property out of reading and writing.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class JsonIgnoreAttribute : Attribute
    {
    }

    public static class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, JsonFxContractResolver.Settings);
        }
    }

    public static class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, JsonFxContractResolver.Settings);
        }
    }

    internal class JsonFxContractResolver : DefaultContractResolver
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new JsonFxContractResolver()
        };

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            JsonNameAttribute name = member.GetCustomAttribute<JsonNameAttribute>();
            if (name != null)
                property.PropertyName = name.Name;
            if (member.GetCustomAttribute<JsonIgnoreAttribute>() != null)
                property.Ignored = true;
            return property;
        }
    }
}
