/*
 * Extension methods that read typed values from XML attributes for the converter's loaders. Every
 * parse failure becomes a VersionConverterException with ExitCode.WrongObjectParametersError and a
 * Comments text built by ErrorMessageHelper. Get methods throw when the attribute is missing or
 * malformed. Optional methods return false and leave the ref value untouched when it is missing,
 * and Try methods return false and reset the out value; both still throw on a present but
 * malformed value. Int, long, bool and DateTime parse with the current culture, while float and
 * double use the invariant culture.
 */
namespace VersionConverter.Common
{
    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Xml;
    using System.Xml.Linq;

    public static class XmlHelper
    {
        /// <summary>
        /// Returns the first direct child with that name; deeper descendants are not searched. A
        /// missing child throws with a message naming the parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static XElement GetNestedNode(this XElement parentNode, string nestedNodeName)
        {
            var node = parentNode.Element(nestedNodeName);
            if (node == null)
            {
                // Comments carries the reason text, while the exit code is the same for every
                // failure in this class.
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments = ErrorMessageHelper.MissingNodeMessage(nestedNodeName, parentNode)
                };
            }

            return node;
        }

        /// <summary>
        /// int.TryParse with the current culture accepts surrounding spaces and a sign, so " -5 "
        /// gives -5. "1.0", or "2147483648" (one past int.MaxValue), throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetInt(this XAttribute att)
        {
            if (!int.TryParse(att.Value, out var result))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, att.Parent)
                };
            }

            return result;
        }

        /// <summary>
        /// Guid.TryParse accepts the usual forms, with or without hyphens and braces; any other
        /// text throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Guid GetGuid(this XAttribute att)
        {
            if (!Guid.TryParse(att.Value, out var result))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, att.Parent)
                };
            }

            return result;
        }

        /// <summary>
        /// When the attribute is absent the caller's value is kept, so callers can pre-load a
        /// default: a value of 10 with no attribute stays 10 and the method returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetInt(this XElement node, string attName, ref int value)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            if (!int.TryParse(att.Value, out var tempVal))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            value = tempVal;
            return true;
        }

        /// <summary>
        /// Both a missing and an unparsable attribute throw, each with its own ErrorMessageHelper
        /// text.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetInt(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }

            if (!int.TryParse(att.Value, out var tempVal))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            return tempVal;
        }

        /// <summary>
        /// The caller's message replaces the generated one only for a missing attribute; a
        /// malformed value still gets the ErrorMessageHelper text.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetInt(this XElement node, string attName, string missingErrorMessage)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments = missingErrorMessage
                };
            }

            if (!int.TryParse(att.Value, out var tempVal))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            return tempVal;
        }

        /// <summary>
        /// Unlike int.TryParse, a present but unparsable value throws instead of returning false.
        /// When the attribute is absent, value is 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryGetInt(this XElement node, string attName, out int value)
        {
            value = 0;
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            if (!int.TryParse(att.Value, out var tempVal))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            value = tempVal;
            return true;
        }

        /// <summary>
        /// Long counterpart of OptionalGetInt: the ref value survives a missing attribute, and a
        /// value beyond the long range, such as "9223372036854775808", throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetLong(this XElement node, string attName, ref long value)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            if (!long.TryParse(att.Value, out var tempVal))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            value = tempVal;
            return true;
        }

        /// <summary>
        /// Long counterpart of the two-argument GetInt, throwing on a missing or unparsable
        /// attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetLong(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }

            if (!long.TryParse(att.Value, out var tempVal))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            return tempVal;
        }

        /// <summary>
        /// As in the int overload, missingErrorMessage applies only when the attribute is absent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetLong(this XElement node, string attName, string missingErrorMessage)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments = missingErrorMessage
                };
            }

            if (!long.TryParse(att.Value, out var tempVal))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            return tempVal;
        }

        /// <summary>
        /// An empty attribute still counts as present: value becomes "" and the result is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetString(this XElement node, string attName, ref string value)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            value = att.Value;
            return true;
        }

        /// <summary>
        /// Presence is checked here, while parsing and its exception come from GetGuid(XAttribute).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetGuid(this XElement node, string attName, ref Guid value)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            value = att.GetGuid();
            return true;
        }

        /// <summary>
        /// Returns the raw text without checking its content, so an empty attribute gives "".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetString(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }

            return att.Value;
        }

        /// <summary>
        /// value is null when the attribute is absent, and the false result lets callers such as
        /// MessageProfile keep their own default.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryGetString(this XElement node, string attName, out string value)
        {
            value = null;
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            value = att.Value;
            return true;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false", in any letter case and with surrounding
        /// spaces, so "1" or "yes" throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetBool(this XElement node, string attName, ref bool value)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            if (!bool.TryParse(att.Value, out var tempValue))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            value = tempValue;
            return true;
        }

        /// <summary>
        /// Required form of OptionalGetBool, accepting the same spellings.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetBool(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }

            if (!bool.TryParse(att.Value, out var tempValue))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            return tempValue;
        }

        /// <summary>
        /// Same parsing as the element overloads; the message names the attribute's parent element.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetBool(this XAttribute att)
        {
            if (!bool.TryParse(att.Value, out var result))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, att.Parent)
                };
            }

            return result;
        }

        /// <summary>
        /// value is false when the attribute is absent, and a malformed value throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryGetBool(this XElement node, string attName, out bool value)
        {
            value = false;
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            if (!bool.TryParse(att.Value, out var tempValue))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, node)
                };
            }

            value = tempValue;
            return true;
        }

        /// <summary>
        /// Checks presence, then delegates parsing to GetGuid(XAttribute).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Guid GetGuid(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }
            return GetGuid(att);
        }

        /// <summary>
        /// Checks presence, then delegates to GetBinaryTime(XAttribute).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetBinaryTime(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }

            return GetBinaryTime(att);
        }

        /// <summary>
        /// The text is a hexadecimal long with no "0x" prefix, passed to DateTime.FromBinary, which
        /// packs ticks and Kind into 64 bits. Sixteen hex digits with the top bit set parse as a
        /// negative long, the form FromBinary uses for local times, and "0" gives
        /// DateTime.MinValue. A number whose ticks fall outside the DateTime range makes FromBinary
        /// throw ArgumentException rather than VersionConverterException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetBinaryTime(this XAttribute att)
        {
            if (!long.TryParse(att.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, att.Parent)
                };
            }

            return DateTime.FromBinary(value);

        }

        /// <summary>
        /// Checks presence, then delegates to GetTime(XAttribute).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetTime(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }

            return GetTime(att);
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture, so how a numeric date text splits into day
        /// and month depends on the machine's culture settings.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime GetTime(this XAttribute att)
        {
            if (!DateTime.TryParse(att.Value, out var value))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, att.Parent)
                };
            }

            return value;
        }

        /// <summary>
        /// Checks presence, then delegates to GetFloat(XAttribute).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float GetFloat(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }

            return GetFloat(att);
        }

        /// <summary>
        /// Uses the invariant culture with NumberStyles.Float: '.' is the decimal point and an
        /// exponent is allowed, so "1.5e3" gives 1500, while "1,5" throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float GetFloat(this XAttribute att) 
        {
            if (!float.TryParse(att.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, att.Parent)
                };
            }

            return value;
        }

        /// <summary>
        /// Same parsing as GetDouble(XAttribute), but the ref value is kept when the attribute is
        /// absent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool OptionalGetDouble(this XElement node, string attName, ref double value)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                return false;
            }

            if (!double.TryParse(att.Value, NumberStyles.Float, CultureInfo.InvariantCulture,
                out var tempValue))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, att.Parent)
                };
            }

            value = tempValue;
            return true;
        }

        /// <summary>
        /// Checks presence, then delegates to GetDouble(XAttribute).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetDouble(this XElement node, string attName)
        {
            var att = node.Attribute(attName);
            if (att == null)
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.MissingAttributeMessage(attName, node)
                };
            }

            return GetDouble(att);
        }

        /// <summary>
        /// Same invariant parsing as GetFloat but to double, so "2.5" gives 2.5 on any machine.
        /// "1,000" throws, because thousands separators are not allowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double GetDouble(this XAttribute att)
        {
            if (!double.TryParse(att.Value, NumberStyles.Float, CultureInfo.InvariantCulture,
                out var value))
            {
                throw new VersionConverterException(ExitCode.WrongObjectParametersError)
                {
                    Comments =
                        ErrorMessageHelper.WrongAttributeValueMessage(att, att.Parent)
                };
            }

            return value;
        }

        public static bool ContainsIllegalXmlChars(string str)
        {
            try
            {
                XmlConvert.VerifyXmlChars(str);
                return false;
            }
            catch (XmlException)
            {
                return true;
            }
        }
    }
}
