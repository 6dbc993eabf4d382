/*
 * Exception for an unrecognised metadata type value, which is placed in the message and in Data
 * under "Metadatatype".
 */
using System;

namespace GovernMetadata.Model.Exceptions
{
    public class InvalidMetadataTypeException : Exception
    {
        public InvalidMetadataTypeException(object value) :
            base($"Invalid metadatatype '{value}'")
        {
            Data.Add("Metadatatype", value);
        }
    }
}
