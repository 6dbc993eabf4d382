/*
 * Defines a term-picker field whose value is one or more Term objects, each carrying a Label and
 * an Id. Input, either a JSON string or an object serialized to JSON first, is read as a single
 * term or a list. Each term becomes one MetadataValue with the label in ValueText and the id in
 * ValueTaxonomyId, and GetValueObject rebuilds a Term from those two properties.
 * DatabaseColumnName starts as "ValueText", and ModifyFilterName can switch this instance to
 * "ValueTaxonomyId".
 */
using GovernMetadata.Model.Values;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Linq;
using GovernMetadata.Model.Exceptions;

namespace GovernMetadata.Model.Definitions
{
    public class TaxonomySchema : SchemaBase, ISchema
    {
        [JsonIgnore]
        private string _dynamicDatabaseColumnName { get; set; } = "ValueText";

        public string Type { get { return "taxonomy"; } }
        public Type Datatype { get { return typeof(List<Term>); } }
        [JsonIgnore]
        public string DatabaseColumnName { get { return _dynamicDatabaseColumnName; } }
        public string Placeholder { get; set; }
        public string HelpText { get; set; }
        public string TermSet { get; set; }
        public bool AllowOnlyOneTerm { get; set; }

        public object GetValueObject(string input)
        {
            return input;
        }

        public object GetDefaultValue()
        {
            return null;
        }

        public bool IsValidSchema()
        {
            return true;
        }

        public bool IsValidMetadata(object o)
        {
            if (o == null)
            {
                // A null value is valid exactly when the field is not Required.
                return !Required;
            }

            string serializedTerms = o is string ? o.ToString() : JsonConvert.SerializeObject(o);

            try
            {
                var term = JsonConvert.DeserializeObject<Term>(serializedTerms);
                // Only the JSON shape is checked here. A term with a blank Label or Id passes, but
                // ToMetadataValues rejects it.
                return term != null;
            }
            catch(Exception)
            {
            }

            try
            {
                var terms = JsonConvert.DeserializeObject<List<Term>>(serializedTerms);
                // Reached when the single-term parse threw, as it does for a JSON array. Any array
                // that parses, including [], returns true.
                return terms != null;
            }
            catch (Exception)
            {

            }

            // Text that is neither a term object nor a term array, such as "abc", gives false.
            return false;
        }

        public IEnumerable<MetadataValue> ToMetadataValues(object o)
        {
            List<MetadataValue> values = new List<MetadataValue>();
            if(o == null)
            {
                values.Add(new MetadataValue());
                return values;     
            }

            string serializedTerms = o is string ? o.ToString() : JsonConvert.SerializeObject(o);

            try
            {
                var term = JsonConvert.DeserializeObject<Term>(serializedTerms);
                if (term != null)
                {
                    // Both fields are needed for storage. The throw is caught just below, so the
                    // input moves on to the list attempt. For a JSON object that attempt fails and
                    // rethrows with the whole input.
                    if (string.IsNullOrWhiteSpace(term.Label) || string.IsNullOrWhiteSpace(term.Id))
                    {
                        throw new InvalidMetadataException(JsonConvert.SerializeObject(term));
                    }
                    values.Add(new MetadataValue() { ValueText = term.Label, ValueTaxonomyId = term.Id });
                }
            }
            catch (Exception)
            {

            }

            if (!values.Any())
            {
                try
                {
                    var terms = JsonConvert.DeserializeObject<List<Term>>(serializedTerms);
                    if (terms != null)
                    {
                        foreach (var term in terms)
                        {
                            if (string.IsNullOrWhiteSpace(term.Label) || string.IsNullOrWhiteSpace(term.Id))
                            {
                                throw new InvalidMetadataException(JsonConvert.SerializeObject(term));
                            }
                            values.Add(new MetadataValue() { ValueText = term.Label, ValueTaxonomyId = term.Id });
                        }
                    }
                }
                catch (Exception)
                {
                    // Wraps every list failure, including one bad entry, with the serialized input
                    // as the message, so one bad term rejects the whole list.
                    throw new InvalidMetadataException(serializedTerms);
                }
            }

            return values;
        }

        public object GetValueObject(MetadataValue metadataValue)
        {
            return new Term() { Id = metadataValue.ValueTaxonomyId, Label = metadataValue.ValueText };
        }

        internal void ModifyFilterName(string filterpostfix)
        {
            // The comparison ignores case, so "Id" and "ID" also select the id column; other
            // postfixes leave the column unchanged.
            if (filterpostfix.ToLower() == "id")
            {
                _dynamicDatabaseColumnName = "ValueTaxonomyId";
            }
        }

        public class Term
        {
            public string Label { get; set; }
            public string Id { get; set; }

            public override string ToString()
            {
                // Lets string formatting of a Term show its label.
                return Label;
            }
        }
    }
}
