/*
 * Maps schema JSON to concrete ISchema classes. On first use it finds the types in this assembly
 * that implement ISchema and records each one's Type name. Parse then reads a JSON string twice:
 * first only for its type name, then fully into the matching class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GovernMetadata.Model.Definitions;
using GovernMetadata.Model.Exceptions;
using Newtonsoft.Json;

namespace GovernMetadata.Model.Metadata.Schemas
{
    public static class SchemaParser
    {
        public class SchemaObject
        {
            public string Name { get; set; }
            public Type SchemaType { get; set; }
        }

        class SchemaForTemporaryParsing : SchemaBase
        {
            public string Type { get; set; }
        }

        private static List<SchemaObject> _schemaObjects = new List<SchemaObject>();

        private static List<SchemaObject> SchemaObjects
        {
            get
            {
                // The list is refilled only while it is empty. Each discovered type needs a public
                // parameterless constructor so Activator can create it and read its Type name.
                if (_schemaObjects.Count() == 0)
                {
                    _schemaObjects = typeof(SchemaParser).Assembly.GetTypes()
                        .Where(x => x.GetInterface("ISchema") != null)
                        .Select(x => new SchemaObject()
                        {
                            Name = (Activator.CreateInstance(x) as ISchema).Type,
                            SchemaType = x
                        })
                        .ToList();
                }
                return _schemaObjects;
            }
        }

        internal static ISchema Parse(string schema)
        {
            // SchemaBase plus Type is enough to read the "type" field. Json.NET falls back to
            // matching property names regardless of case, so camel-case JSON fits.
            var schemaBase = JsonConvert.DeserializeObject<SchemaForTemporaryParsing>(schema);

            if (schemaBase == null) throw new InvalidMetadataSchemaException(schema);

            // The lookup is case-sensitive: "email" finds EmailSchema, but "Email" throws
            // InvalidMetadataTypeException.
            var schemaObject = SchemaObjects.FirstOrDefault(x => x.Name == schemaBase.Type);

            if (schemaObject == null) throw new InvalidMetadataTypeException(schemaBase.Type);

            return JsonConvert.DeserializeObject(schema, schemaObject.SchemaType) as ISchema;
        }

        internal static IEnumerable<string> GetSchemaTypes()
        {
            return SchemaObjects.Select(x => x.Name).OrderBy(x => x);
        }
    }
}
