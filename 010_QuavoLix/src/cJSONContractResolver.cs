/*
 * Limits Json.NET serialization to members marked with one of three attributes, by overriding
 * member discovery, so unmarked public members of any type serialized through this resolver are
 * left out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QuavoLix
{
    internal sealed class cJSONContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Serialisieren nur der Felder, die eines der Serialisierungs-Attribute haben
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            // Filters the base result, so a member must first pass the default selection and then
            // carry at least one of the attributes.
            return base.GetSerializableMembers(objectType).
                Where(mi => mi.GetCustomAttribute<Core.IsFeldAttribute>() != null ||
                            mi.GetCustomAttribute<Core.DisplayInGrid>() != null ||
                            mi.GetCustomAttribute<Core.SerializeToJsonAttribute>() != null).ToList();
        }
    }
}
