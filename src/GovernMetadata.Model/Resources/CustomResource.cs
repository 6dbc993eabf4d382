/*
 * Free-form resource data kept as a dictionary with case-insensitive keys, with Name and Url as
 * views over those entries. IsValid accepts any content.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GovernMetadata.Model.Resources
{
    public class CustomResource : Dictionary<string, object>, IResourceData
    {
        public CustomResource() : base(StringComparer.OrdinalIgnoreCase) { }

        /// <summary>
        /// Reads return null when the key is absent or holds null. An entry keyed "name" and the
        /// Name property are the same entry.
        /// </summary>
        public string Name { get => TryGetValue(nameof(Name), out var name) ? name?.ToString() : null; set => this[nameof(Name)] = value; }

        public string Url { get => TryGetValue(nameof(Url), out var url) ? url?.ToString() : null; set => this[nameof(Url)] = value; }

        public bool IsValid()
        {
            return true;
        }
    }
}
