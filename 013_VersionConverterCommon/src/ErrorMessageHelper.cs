/*
 * Builds the Russian-language error texts for XML reading, each naming the element by its local
 * name, so a namespace prefix never appears in the message.
 */
namespace VersionConverter.Common
{
    using System.Diagnostics;
    using System.Xml.Linq;

    /// <summary>
    /// Texts of the XML reading errors, naming the node or attribute at fault.
    /// </summary>
    public static class ErrorMessageHelper
    {
        public static string MissingNodeMessage(string missingNodeName, XElement parentNode)
        {
            return $"Для узла {parentNode.Name.LocalName} не задан обязательный дочерний узел {missingNodeName}";
        }

        public static string MissingAttributeMessage(string missingAttributeName, XElement parentNode)
        {
            return $"В узле {parentNode.Name.LocalName} не задан обязательный атрибут {missingAttributeName}";
        }

        public static string WrongAttributeValueMessage(XAttribute attribute, XElement parentNode)
        {
            Debug.Assert(parentNode != null, "parentNode != null");
            // The attribute value is cut to its first 8192 characters, so a 10000-character value
            // shows only 8192 of them while a 5-character value is shown whole; the assertion
            // above checks only in debug builds.
            return $"Неверное значение атрибута {attribute.Name.LocalName} в узле {parentNode.Name.LocalName} (текущее значение {attribute.Value.Substring(0, attribute.Value.Length > 8192 ? 8192 : attribute.Value.Length)})";
        }
    }
}
