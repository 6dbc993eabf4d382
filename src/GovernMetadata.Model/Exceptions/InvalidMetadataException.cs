/*
 * Exception for a metadata value that could not be accepted. It puts the value, and the reason
 * when one is given, into the message and into the Data dictionary under "Metadata" and "Reason".
 */
using System;

namespace GovernMetadata.Model.Exceptions
{
    public class InvalidMetadataException : Exception
    {
        public InvalidMetadataException(object value, string reason) : base($"Invalid metadata '{value}' reason: " + reason)
        {
            Data.Add("Metadata", value);
            Data.Add("Reason", reason);
        }

        public InvalidMetadataException(object value) : base($"Invalid metadata '{value}'")
        {
            Data.Add("Metadata", value);
        }
    }
}
