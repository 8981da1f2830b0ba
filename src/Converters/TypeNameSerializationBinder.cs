using System;
using System.Linq;
using Newtonsoft.Json.Serialization;
using BrinoRix.Model.EISModels;

namespace BrinoRix.Converters
{
    /// <summary>
    /// Writes the "$type" of the EIS models as their bare class name ("GalvanostaticEISModel"), so
    /// the files do not depend on namespaces or assembly names, and reads it back to the model of
    /// that name. Other types go through the default binder.
    /// </summary>
    public class TypeNameSerializationBinder : ISerializationBinder
    {
        private static readonly Type[] EISModelTypes =
        {
            typeof(GalvanostaticEISModel), typeof(PotentiostaticEISModel), typeof(HybridEISModel)
        };

        private readonly DefaultSerializationBinder defaultBinder = new DefaultSerializationBinder();

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            if (EISModelTypes.Contains(serializedType))
            {
                assemblyName = null;
                typeName = serializedType.Name;
                return;
            }
            defaultBinder.BindToName(serializedType, out assemblyName, out typeName);
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            Type eisModelType = EISModelTypes.FirstOrDefault(t => t.Name == typeName);
            return eisModelType ?? defaultBinder.BindToType(assemblyName, typeName);
        }
    }
}
