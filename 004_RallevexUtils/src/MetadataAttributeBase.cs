/*
 * Base attribute for metadata; ResolveMetadatas gathers every MetadataAttributeBase on a member as
 * IMetadata and returns an empty sequence when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Utils;

namespace Rallevex.Utils
{
    public abstract class MetadataAttributeBase : Attribute
    {
        public static IEnumerable<IMetadata> ResolveMetadatas(System.Reflection.MemberInfo prop)
        {
            // Each attribute found must implement IMetadata, or the cast, forced by ToArray,
            // throws InvalidCastException.
            var atts = ReflectionUtil.EGetAttributes<MetadataAttributeBase>(prop, true).Cast<IMetadata>().ToArray();
            if ( atts.Any())
            {
                return atts;
            } else
            {
                return Enumerable.Empty<IMetadata>();
            }
        }
    }
}
