using System.Collections.Generic;
using System.Xml.Linq;
using TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.Utils;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
  /// <summary>
  /// One optional argument of a device action, with its type and optional integer bounds.
  /// </summary>
  public class Parameter
  {
    public Parameter(string name, ParameterType type, int? minValue, int? maxValue)
    {
      Name = name;
      Type = type;
      MinValue = minValue;
      MaxValue = maxValue;
    }


    /// <summary>
    /// Gets the parameter name.
    /// </summary>
    /// <value>
    /// The parameter name.
    /// </value>
    public string Name { get; }

    /// <summary>
    /// Gets the type.
    /// </summary>
    /// <value>
    /// The type.
    /// </value>
    public ParameterType Type { get; }

    /// <summary>
    /// Gets the minimum value.
    /// </summary>
    /// <value>
    /// The minimum value.
    /// </value>
    public int? MinValue { get; }

    /// <summary>
    /// Gets the maximum value.
    /// </summary>
    /// <value>
    /// The maximum value.
    /// </value>
    public int? MaxValue { get; }

    /// <summary>
    /// Gets from XML.
    /// </summary>
    /// <param name="description">The description.</param>
    public static Parameter GetFromXml(XElement description)
    {
      // A missing or NotSet type yields null instead of a Parameter, and callers that add the
      // result to a list receive that null.
      var type = description.GetEnum<ParameterType>("type");
      if(type == ParameterType.NotSet)
        return null;
      var maxVAlue = description.Attribute("maxValue");
      var minValue = description.Attribute("minValue");
      // An absent minValue or maxValue attribute stays null, so ToXml omits it again and the full
      // comparer treats it as different from any number.
      return new Parameter(description.GetString("name"), type, minValue == null ? (int?)null : minValue.GetInt(), maxVAlue == null ? (int?)null : maxVAlue.GetInt());
    }

    /// <summary>
    /// Converts to XML.
    /// </summary>
    public XElement ToXml()
    {
      var elem = new XElement("param",
        new XAttribute("name", Name),
        new XAttribute("type", Type)
      );
      // Limits are written only when set, so a parameter without them round-trips as a bare name
      // and type.
      if(MinValue.HasValue)
      {
        elem.SetAttributeValue("minValue", MinValue.Value);
      }
      if(MaxValue.HasValue)
      {
        elem.SetAttributeValue("maxValue", MaxValue.Value);
      }
      return elem;
    }
  }

  /// <summary>
  /// Class to compare two device action parameters
  /// </summary>
  /// <seealso cref="System.Collections.Generic.IEqualityComparer{T}" />
  public class ParameterFullComparer : IEqualityComparer<Parameter>
  {
    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    /// <param name="x">The first object of type <see cref="Parameter" /> to compare.</param>
    /// <param name="y">The second object of type <see cref="Parameter" /> to compare.</param>
    /// <returns><see langword="true" /> if the specified objects are equal; otherwise, <see langword="false" />.</returns>
    public bool Equals(Parameter x, Parameter y)
    {
      // All four fields must match; nullable limits compare equal only when both are null or both
      // hold the same number.
      return x.Type == y.Type
             && x.Name == y.Name
             && x.MinValue == y.MinValue && x.MaxValue == y.MaxValue;
    }

    /// <summary>
    /// Returns a hash code for the specified object.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> for which a hash code is to be returned.</param>
    /// <returns>A hash code for the specified object.</returns>
    public int GetHashCode(Parameter obj)
    {
      // Combines the same four fields that Equals compares, so equal parameters always hash alike;
      // a null Name throws here.
      var result = 17;

      result = result * 23 + obj.Type.GetHashCode();
      result = result * 23 + obj.Name.GetHashCode();
      result = result * 23 + obj.MinValue.GetHashCode();
      result = result * 23 + obj.MaxValue.GetHashCode();

      return result;
    }
  }
}
