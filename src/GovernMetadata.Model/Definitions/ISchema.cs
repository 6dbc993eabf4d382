/*
 * Contract that each metadata field type implements. It exposes the type name, the CLR datatype
 * and the storage column. It also covers checks for the schema itself and for candidate values,
 * conversion to and from MetadataValue records, parsing from text, and the default value.
 */
using System;
using System.Collections.Generic;
using GovernMetadata.Model.Values;

namespace GovernMetadata.Model.Definitions
{
    public interface ISchema
    {
        Type Datatype { get; }
        string Type { get; }
        string DatabaseColumnName { get; }

        bool IsValidSchema();
        bool IsValidMetadata(object o);
        IEnumerable<MetadataValue> ToMetadataValues(object o);
        object GetValueObject(MetadataValue metadataValue);
        object GetValueObject(string input);
        object GetDefaultValue();
    }
}
