/*
 * Extension helpers that read typed values from XML attributes and node text, throwing
 * InvalidDataException with a message that names the node or attribute when required data is
 * absent or does not parse. Each value type follows one pattern. The XAttribute overload parses.
 * The XElement-plus-name overload checks that the attribute exists and then parses, usually by
 * calling the XAttribute overload. The plain XElement overload parses the node's text. Optional
 * variants return false and leave the ref argument untouched when the attribute is absent, but
 * still throw when it is present and malformed. The message builders at the top feed every one of
 * these throws, and an MD5 hex helper sits at the end.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Security.Cryptography;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.Utils
{
    internal static class XmlParserExtensions
    {
        #region Messages

        /// <summary>
        /// Messages use only the local name, so a namespace on the parent node does not appear in
        /// the text.
        /// </summary>
        public static string MissingNodeMessage(string missingNodeName, XElement parentNode)
        {
            return $"Для узла {parentNode.Name.LocalName} не задан обязательный дочерний узел {missingNodeName}";
        }

        public static string MissingAttributeMessage(string missingAttributeName, XElement parentNode)
        {
            return $"В узле {parentNode.Name.LocalName} не задан обязательный атрибут {missingAttributeName}";
        }

        public static string WrongNodeValueMessage(XElement node)
        {
            Debug.Assert(node != null, "node != null");
            // The value is cut to its first 8192 characters to keep the message bounded; for
            // example, a 10000-character value is shown as its first 8192 characters, and a
            // 20-character value is shown whole.
            return $"Неверное значение узла {node.Name.LocalName} (текущее значение {node.Value.Substring(0, node.Value.Length > 8192 ? 8192 : node.Value.Length)})";
        }

        public static string WrongAttributeValueMessage(XAttribute attribute, XElement parentNode)
        {
            Debug.Assert(parentNode != null, "parentNode != null");
            // The same 8192-character cut applies; the Debug.Assert checks parentNode only in
            // debug builds.
            return $"Неверное значение атрибута {attribute.Name.LocalName} в узле {parentNode.Name.LocalName} (текущее значение {attribute.Value.Substring(0, attribute.Value.Length > 8192 ? 8192 : attribute.Value.Length)})";
        }

        public static string WrongNodeSequence(string previosNodeName, XElement currentNode)
        {
            // The first argument is the expected earlier node's name and the second is the node
            // found out of order.
            return $"Неверная последовательность узлов. Узел {previosNodeName} должен идти перед узлом {currentNode.Name.LocalName}";
        }
       
        #endregion

        #region Nested Nodes

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static XElement GetNestedNode(this XElement parentNode, string nestedNodeName)
        {
            // A plain string converts to an XName with no namespace, so a child that sits in a
            // namespace is reported as missing.
            XElement result = parentNode.Element(nestedNodeName);
            if (result == null) throw new InvalidDataException(MissingNodeMessage(nestedNodeName, parentNode));

            return result;
        }

        #endregion

        #region Parse node/attribute value helpers

        #region GetInt
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetInt(this XAttribute att)
        {
            int val;

            // int.TryParse uses the current culture with integer style, which allows surrounding
            // whitespace and a sign; " -5 " gives -5, while "1.0" and "2147483648" fail and throw.
            if (!int.TryParse(att.Value, out val))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return val;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetInt(this XElement node, string attName)
        {
            // An absent attribute and a malformed one are told apart by different messages,
            // MissingAttributeMessage and WrongAttributeValueMessage.
            XAttribute val = node.Attribute(attName);
            if (val == null)
                throw new InvalidDataException(MissingAttributeMessage(attName, node));

            int result;
            if (!int.TryParse(val.Value, out result))
                throw new InvalidDataException(WrongAttributeValueMessage(val, node));

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetInt(this XElement node)
        {
            int result;

            // node.Value joins the text of all descendants, so mixed content such as
            // <a>1<b>2</b></a> is parsed as "12".
            if (!int.TryParse(node.Value, out result))
                throw new InvalidDataException(WrongNodeValueMessage(node));

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetInt(this XElement node, string attName, string missingErrorMessage)
        {
            // The caller's message replaces only the missing-attribute text; a malformed value
            // still gets the standard WrongAttributeValueMessage.
            XAttribute val = node.Attribute(attName);

            if (val == null)
                throw new InvalidDataException(missingErrorMessage);

            int result;
            if (!int.TryParse(val.Value, out result))
                throw new InvalidDataException(WrongAttributeValueMessage(val, node));

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetInt(this XElement node, string attName, ref int value)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) return false;
            int result;
            if (!int.TryParse(val.Value, out result))
                throw new InvalidDataException(WrongAttributeValueMessage(val, node));
            value = result;
            return true;
        }
        #endregion

        #region GetUint
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint GetUint(this XAttribute att)
        {
            uint val;

            // A negative value such as "-1" fails for uint, and the range is 0 to 4294967295;
            // anything outside it throws.
            if (!uint.TryParse(att.Value, out val))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return val;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint GetUint(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null)
                throw new InvalidDataException(MissingAttributeMessage(attName, node));

            // Delegates to the XAttribute overload, which reports the error using att.Parent, the
            // same node as here.
            return val.GetUint();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint GetUint(this XElement node)
        {
            uint result;

            if (!uint.TryParse(node.Value, out result))
                throw new InvalidDataException(WrongNodeValueMessage(node));

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint GetUint(this XElement node, string attName, string missingErrorMessage)
        {
            XAttribute val = node.Attribute(attName);

            if (val == null)
                throw new InvalidDataException(missingErrorMessage);

            // Only the missing case uses the caller's message; a parse failure comes from
            // GetUint(XAttribute).
            return val.GetUint();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetUint(this XElement node, string attName, ref uint value)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) return false;

            // value is assigned only after a successful parse, so a malformed attribute throws and
            // leaves it unchanged.
            value = val.GetUint();
            return true;
        }
        #endregion

        #region GetLong
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetLong(this XAttribute att)
        {
            long val;

            // long accepts from -9223372036854775808 to 9223372036854775807, with the same
            // whitespace and sign rules as int.
            if (!long.TryParse(att.Value, out val))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return val;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetLong(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) throw new InvalidDataException(MissingAttributeMessage(attName, node));
            return val.GetLong();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetLong(this XElement node)
        {
            long result;

            // Node text is parsed whole, just as in GetInt(XElement).
            if (!long.TryParse(node.Value, out result))
                throw new InvalidDataException(WrongNodeValueMessage(node));

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetLong(this XElement node, string attName, string missingErrorMessage)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) throw new InvalidDataException(missingErrorMessage);
            return val.GetLong();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetLong(this XElement node, string attName, ref long value)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) return false;

            value = val.GetLong();
            return true;
        }
        #endregion

        #region GetGuid
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Guid GetGuid(this XAttribute att)
        {
            Guid val;

            // Guid.TryParse accepts the usual textual forms: 32 plain hex digits, the hyphenated
            // form, and forms wrapped in braces or parentheses.
            if (!Guid.TryParse(att.Value, out val))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return val;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Guid GetGuid(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null)
                throw new InvalidDataException(MissingAttributeMessage(attName, node));

            return val.GetGuid();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetGuid(this XElement node, string attName, ref Guid value)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) return false;

            // The attribute is present at this point, so a malformed Guid throws rather than
            // returning false.
            value = val.GetGuid();
            return true;
        }
        #endregion

        #region String
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetString(this XElement node, string attName, ref string value)
        {
            XAttribute val = node.Attribute(attName);

            if (val == null)
                return false;

            // A present but empty attribute returns true with an empty string, unlike an absent
            // one, which returns false.
            value = val.Value;
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetString(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null)
                throw new InvalidDataException(MissingAttributeMessage(attName, node));

            return val.Value;
        }
        #endregion

        #region Bool
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetBool(this XElement node)
        {
            bool result;

            // bool.TryParse accepts "true" or "false" in any case, with surrounding whitespace;
            // "1", "0" and "yes" fail and throw.
            if (!bool.TryParse(node.Value, out result))
                throw new InvalidDataException(WrongNodeValueMessage(node));

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetBool(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);

            if (val == null)
                throw new InvalidDataException(MissingAttributeMessage(attName, node));
         
            bool result;
            // The same rules as the node overload apply, but the value comes from the named
            // attribute.
            if (!bool.TryParse(val.Value, out result))
                throw new InvalidDataException(WrongAttributeValueMessage(val, node));
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetBool(this XAttribute att)
        {
            bool val;

            if (!bool.TryParse(att.Value, out val))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return val;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetBool(this XElement node, string attName, ref bool value)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) return false;

            // A present attribute that is not a boolean word throws from GetBool(XAttribute)
            // instead of returning false.
            value = val.GetBool();
            return true;
        }
        #endregion

        #region DateTime
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetBinaryTime(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) throw new InvalidDataException(MissingAttributeMessage(attName, node));
            return val.GetBinaryTime();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetBinaryTime(this XAttribute att)
        {
            long binaryTime;

            // Expects hex digits without a "0x" prefix, as produced by formatting
            // DateTime.ToBinary() in hex; an argument DateTime.FromBinary rejects surfaces as its
            // own ArgumentException, not InvalidDataException.
            if (!long.TryParse(att.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out binaryTime))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return DateTime.FromBinary(binaryTime);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetTime(this XElement node, string attName, ref DateTime value)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) return false;

            // Goes through GetTime, so the accepted formats depend on the current culture.
            value = val.GetTime();
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetTime(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) throw new InvalidDataException(MissingAttributeMessage(attName, node));
            return val.GetTime();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetTime(this XAttribute att)
        {
            DateTime dateTime;
            // DateTime.TryParse uses the current culture, so a value such as "01/02/03" can give
            // different dates on machines with different regional settings.
            if (!DateTime.TryParse(att.Value, out dateTime))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return dateTime;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetTimeUniversal(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) throw new InvalidDataException(MissingAttributeMessage(attName, node));
            return val.GetTimeUniversal();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetTimeUniversal(this XAttribute att)
        {
            DateTime dateTime;
            // Only this exact layout with a literal trailing Z is accepted, and the result has
            // Kind Utc; fractional seconds or an offset such as "+03:00" make it fail.
            if (!DateTime.TryParseExact(att.Value, "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dateTime))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return dateTime;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetDateTime(this XElement node, string attName, string format)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null)
                throw new InvalidDataException(MissingAttributeMessage(attName, node));

            // Uses the format-only overload, which parses with the invariant culture and no style
            // flags.
            return val.GetDateTime(format);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetDateTime(this XElement node, string attName, string format, CultureInfo cultureInfo, DateTimeStyles styles)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null)
                throw new InvalidDataException(MissingAttributeMessage(attName, node));

            return val.GetDateTime(format, cultureInfo, styles);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetDateTime(this XAttribute att, string format, CultureInfo cultureInfo, DateTimeStyles styles)
        {
            DateTime dateTime;
            // The format, culture and styles all come from the caller, so the same attribute can
            // parse or fail depending on these arguments.
            if (!DateTime.TryParseExact(att.Value, format, cultureInfo, styles, out dateTime))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return dateTime;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetDateTime(this XAttribute att, string format)
        {
            DateTime dateTime;
            // Uses the invariant culture with DateTimeStyles.None, so the result has Kind
            // Unspecified unless the format carries zone information.
            if (!DateTime.TryParseExact(att.Value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return dateTime;
        }
        #endregion

        #region GetFloat
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float GetFloat(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) throw new InvalidDataException(MissingAttributeMessage(attName, node));
            return val.GetFloat();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float GetFloat(this XAttribute att)
        {
            float val;

            // Float style with the invariant culture takes "." as the decimal separator and allows
            // an exponent; "1e3" gives 1000, while "1,5" and thousands separators fail.
            if (!float.TryParse(att.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return val;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetDouble(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) throw new InvalidDataException(MissingAttributeMessage(attName, node));
            return val.GetDouble();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetDouble(this XAttribute att)
        {
            double val;
            // Uses the same parsing rules as GetFloat, but with double precision.
            if (!double.TryParse(att.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                throw new InvalidDataException(WrongAttributeValueMessage(att, att.Parent));

            return val;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetDouble(this XElement node, string attName, ref double value)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null) return false;
            double v;
            // Repeats GetDouble's parse inline, with node as the reported parent, rather than
            // calling the XAttribute overload.
            if (!double.TryParse(val.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                throw new InvalidDataException(WrongAttributeValueMessage(val, node));
            value = v;
            return true;
        }
        #endregion       

        #region Enum
        public static T GetEnum<T>(this XElement node, string attName)
        {
            XAttribute val = node.Attribute(attName);
            if (val == null)
                throw new InvalidDataException(MissingAttributeMessage(attName, node));

            // The match ignores case. A name that is not a member throws ArgumentException rather
            // than InvalidDataException. A numeric string is accepted even if no member has that
            // value, so "5" becomes (T)5.
            return (T)Enum.Parse(typeof(T), val.Value, true);
        }

        public static T GetEnum<T>(this XAttribute att)
        {
            // No presence check is done here; the same Enum.Parse rules and exceptions apply as in
            // the overload above.
            return (T)Enum.Parse(typeof(T), att.Value, true);
        }
        #endregion

        #region String Hash

        public static string GetMd5Hash(this byte[] input)
        {
            using (var md5Hash = MD5.Create())
            {
                // The hash covers the raw bytes, so the caller decides how any text is encoded
                // before it is hashed.
                byte[] data = md5Hash.ComputeHash(input);
                var sBuilder = new System.Text.StringBuilder();
                // Each byte becomes two lowercase hex digits, so the result is always 32
                // characters; for example, byte 10 becomes "0a".
                foreach (var t in data) sBuilder.Append(t.ToString("x2"));
                return sBuilder.ToString();
            }
        }
        #endregion
        #endregion
    }
}
