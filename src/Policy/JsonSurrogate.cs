/*
 * Lets a DataContract serializer carry Dictionary<string, object> values by swapping each one for
 * an SDictionary that holds the dictionary as a JSON string, and swapping it back on read.
 * GetDataContractType tells the serializer which contract type to use in place of the dictionary.
 * GetObjectToSerialize builds the JSON wrapper on write, and GetDeserializedObject parses it back
 * on read. Every other type passes through these hooks unchanged. On schema import, a generic
 * Dictionary`2 reference resolves to Dictionary<string, object>, while the export and
 * code-generation hooks add nothing.
 */
using System;
using System.CodeDom;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Belrabex.Utilities.Policy
{
    public class JsonSurrogate : IDataContractSurrogate
    {
        /// <summary>
        /// The wire shape that stands in for a dictionary is one string member holding the whole
        /// dictionary as JSON.
        /// </summary>
        [DataContract]
        public class SDictionary
        {
            [DataMember]
            public string data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Type GetDataContractType(Type type)
        {
            // Only the exact type Dictionary<string, object> is mapped, so Dictionary<string,
            // string> keeps its normal contract.
            if (type == typeof(Dictionary<string, object>))
            {
                return typeof(SDictionary);
            }

            return type;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetObjectToSerialize(object obj, Type targetType)
        {
            if (obj is Dictionary<string, object>)
            {
                var dict = new SDictionary();
                // A new JavaScriptSerializer is created on each call, so the surrogate keeps no
                // state between calls.
                var serializer = new JavaScriptSerializer();
                dict.data = serializer.Serialize(obj);
                return dict;
            }

            return obj;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetDeserializedObject(object obj, Type targetType)
        {
            if (obj is SDictionary)
            {
                var dict = (SDictionary)obj;
                var serializer = new JavaScriptSerializer();
                // The JSON text in data is parsed back into a fresh Dictionary<string, object>
                // rather than restoring the original instance.
                return serializer.Deserialize<Dictionary<string, object>>(dict.data);
            }

            return obj;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Type GetReferencedTypeOnImport(string typeName, string typeNamespace, object customData)
        {
            // Any Dictionary`2 from System.Collections.Generic maps to the string/object form,
            // whatever its type arguments are. Returning null below leaves every other type to the
            // default import.
            if (typeNamespace.Equals("System.Collections.Generic") &&
                typeName.Equals("Dictionary`2"))
            {
                return typeof(Dictionary<string, object>);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetCustomDataToExport(MemberInfo memberInfo, Type dataContractType)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetCustomDataToExport(Type clrType, Type dataContractType)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetKnownCustomDataTypes(Collection<Type> customDataTypes)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CodeTypeDeclaration ProcessImportedType(CodeTypeDeclaration typeDeclaration, CodeCompileUnit compileUnit)
        {
            return typeDeclaration;
        }
    }
}
