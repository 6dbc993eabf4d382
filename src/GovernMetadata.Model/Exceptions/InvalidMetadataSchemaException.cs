/*
 * Exception for a schema definition that failed its own checks.
 */
using System;
using Newtonsoft.Json;
using GovernMetadata.Model.Definitions;

namespace GovernMetadata.Model.Exceptions
{
    public class InvalidMetadataSchemaException : Exception
    {
        public InvalidMetadataSchemaException(string schema) : 
            base($"Invalid metadata schema {schema}")
        {
            Data.Add("Schema", schema);
        }

        /// <summary>
        /// The schema is serialized with Json.NET into both the message and Data["Schema"], so its
        /// bounds and default are visible. Properties marked JsonIgnore, such as
        /// DatabaseColumnName, are left out.
        /// </summary>
        public InvalidMetadataSchemaException(string message, ISchema schema) :
            base(message + " " + JsonConvert.SerializeObject(schema))
        {
            Data.Add("Schema", JsonConvert.SerializeObject(schema));
        }
    }
}
