/*
 * Converts a specific-parameters XElement using two maps: old SDN to new SDN, and temporary id to
 * new SDN.
 */
namespace VersionConverter.Common
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    public interface ISpecificParamsSdnConverter
    {
        XElement Convert(XElement specificParams, Dictionary<int, int> oldSdnNewSdnDictionary, Dictionary<int, int> tempIdNewSdnDictionary);
    }
     
}
