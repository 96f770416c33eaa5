/*
 * Typed key/value store for per-object parameters, kept in four dictionaries keyed by parameter
 * name, one per value type. Load fills them from XML whose child elements carry a type attribute,
 * and Save writes them back in the same shape. The Read methods return a caller default when a
 * name is missing. Load adds to what is already stored without clearing it, so call Reset first
 * when a fresh set is wanted.
 */
namespace VersionConverter.Common.Entities
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Linq;

    public class SpecificParams
    {
        /// <summary>
        /// These names match the CLR type names and are the values of the type attribute in both
        /// Load and Save.
        /// </summary>
        private const string BoolTypeName = "Boolean";
        private const string StringTypeName = "String";
        private const string DoubleTypeName = "Double";
        private const string IntTypeName = "Int32";

        public SpecificParams()
        {
        }

        /// <summary>
        /// The same name can sit in more than one dictionary, and Save then writes one element per
        /// type under that name. Lookups are case-sensitive.
        /// </summary>
        private readonly Dictionary<string, bool> _boolParams = new Dictionary<string, bool>();
        private readonly Dictionary<string, double> _doubleParams = new Dictionary<string, double>();
        private readonly Dictionary<string, int> _intParams = new Dictionary<string, int>();
        private readonly Dictionary<string, string> _stringParams = new Dictionary<string, string>();
        /// <summary>
        /// Doubles are read and written with en-US number formatting, so 1.5 is saved as "1.5".
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.CreateSpecificCulture("en-US");

        public void Load(string data)
        {
            try
            {
                // Malformed XML throws XmlException before anything is stored; the catch below
                // swallows it and leaves the store unchanged.
                var doc = XDocument.Parse(data);
                if (doc.Root == null)
                {
                    return;
                }

                // The root name is matched case-insensitively, so the lowercase "specificParams"
                // root that Save writes loads back.
                if (!string.Equals(doc.Root.Name.LocalName, "SpecificParams", System.StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                foreach (var paramElement in doc.Root.Elements())
                {
                    // An element with no type attribute counts as type "" and is stored as a
                    // string.
                    var typeName = paramElement.Attribute("type")?.Value ?? string.Empty;

                    // A typed value that fails to parse, such as type "Int32" with text "abc",
                    // matches no case and is dropped, and unknown type names are dropped too. When
                    // an element name repeats within one type, the last value wins.
                    switch (typeName)
                    {
                        case BoolTypeName when
                            bool.TryParse(paramElement.Value, out var value):
                            _boolParams[paramElement.Name.LocalName] = value;
                            break;
                        case DoubleTypeName when
                            double.TryParse(paramElement.Value, NumberStyles.Float, Culture, out var value):
                            _doubleParams[paramElement.Name.LocalName] = value;
                            break;
                        case IntTypeName when
                            int.TryParse(paramElement.Value, out var value):
                            _intParams[paramElement.Name.LocalName] = value;
                            break;
                        case "":
                        case StringTypeName:
                            _stringParams[paramElement.Name.LocalName] = paramElement.Value;
                            break;
                    }
                }
            }
            catch (XmlException)
            {
            }
        }

        public string Save()
        {
            // Elements are written grouped by type, in the order bool, double, int, string, not in
            // the order they were loaded.
            var doc = new XElement("specificParams");

            foreach (var param in _boolParams)
            {
                doc.Add(
                    new XElement(param.Key,
                        new XAttribute("type", BoolTypeName),
                        param.Value));
            }

            foreach (var param in _doubleParams)
            {
                doc.Add(
                    new XElement(param.Key,
                        new XAttribute("type", DoubleTypeName),
                        param.Value.ToString(Culture)));
            }

            foreach (var param in _intParams)
            {
                doc.Add(
                    new XElement(param.Key,
                        new XAttribute("type", IntTypeName),
                        param.Value));
            }

            foreach (var param in _stringParams)
            {
                doc.Add(
                    new XElement(param.Key,
                        new XAttribute("type", StringTypeName),
                        param.Value));

            }

            return new XDocument(doc).ToString();
        }

        /// <summary>
        /// Each Read method returns the default when the name was never loaded or written, and each
        /// Write method adds or overwrites an entry.
        /// </summary>
        public string ReadString(string parameterName, string defaultValue)
        {
            return !_stringParams.TryGetValue(parameterName, out var value) ? defaultValue : value;
        }

        public void WriteString(string parameterName, string value)
        {
            _stringParams[parameterName] = value;
        }

        public bool ReadBool(string parameterName, bool defaultValue)
        {
            return !_boolParams.TryGetValue(parameterName, out var value) ? defaultValue : value;
        }

        public void WriteBool(string parameterName, bool value)
        {
            _boolParams[parameterName] = value;
        }

        public double ReadDouble(string parameterName, double defaultValue)
        {
            return !_doubleParams.TryGetValue(parameterName, out var value) ? defaultValue : value;
        }

        public void WriteDouble(string parameterName, double value)
        {
            _doubleParams[parameterName] = value;
        }

        public int ReadInt(string parameterName, int defaultValue)
        {
            return !_intParams.TryGetValue(parameterName, out var value) ? defaultValue : value;
        }

        public void WriteInt(string parameterName, int value)
        {
            _intParams[parameterName] = value;
        }

        public void Reset()
        {
            _doubleParams.Clear();
            _intParams.Clear();
            _stringParams.Clear();
            _boolParams.Clear();
        }
    }
}
