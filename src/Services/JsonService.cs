/*
 * Serializes and deserializes protocol files with Newtonsoft.Json through one shared settings
 * object, so both directions handle type names alike.
 */
using Newtonsoft.Json;
using BrinoRix.Converters;

namespace BrinoRix.Services
{
    public class JsonService
    {
        /// <summary>
        /// Auto writes a $type entry only where the runtime type differs from the declared one; the
        /// binder maps those names both ways.
        /// </summary>
        public static JsonSerializerSettings ProtocolFileJsonSerializerSettings = new JsonSerializerSettings()
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new TypeNameSerializationBinder()
        };

        public static string SerializeObject(object value = null, Formatting formatting = Formatting.Indented)
        {
            return JsonConvert.SerializeObject(value, formatting, ProtocolFileJsonSerializerSettings);
        }

        public static T DeserializeObject<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, ProtocolFileJsonSerializerSettings);
        }
    }
}
