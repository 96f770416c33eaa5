/*
 * Message profile read from an XML element by LoadFromXml and written back by SaveToXml. Only
 * priority is required. The other attributes are optional and keep their defaults when absent, but
 * a present, malformed one throws VersionConverterException.
 */
namespace VersionConverter.Common.Entities
{
    using System.Xml.Linq;

    public class MessageProfile
    {
        public MessageProfile()
        {
        }

        /// <summary>
        /// -1 marks an id that is not set, and SaveToXml then writes no id attribute. LoadFromXml
        /// never reads id, so a loaded profile keeps -1 until a caller sets it.
        /// </summary>
        public int Id { get; set; } = -1;
        
        public int Priority { get; set; }
        
        public string Name { get; set; }
        
        public int FontColor { get; set; }
        
        public int BackColor { get; set; }
        
        public int SoundRepeat { get; set; }

        public bool ExtendedMessage { get; set; }

        public bool UseVars { get; set; }

        public static MessageProfile LoadFromXml(XElement profileNode)
        {
            var profile = new MessageProfile
            {
                Priority = profileNode.GetInt("priority")
            };

            if (profileNode.TryGetString("name", out var name))
            {
                profile.Name = name;
            }

            if (profileNode.TryGetInt("fontColor", out var fontColor))
            {
                profile.FontColor = fontColor;
            }

            if (profileNode.TryGetInt("backColor", out var backColor))
            {
                profile.BackColor = backColor;
            }

            if (profileNode.TryGetInt("soundRepeat", out var soundRepeat))
            {
                profile.SoundRepeat = soundRepeat;
            }

            if (profileNode.TryGetInt("extendedMessage", out var extendedMessage))
            {
                // Only the exact value 1 means true; 0, 2 or -1 all give false.
                profile.ExtendedMessage = extendedMessage == 1;
            }

            if (profileNode.TryGetInt("useVars", out var useVars))
            {
                profile.UseVars = useVars == 1;
            }

            return profile;
        }

        /// <summary>
        /// extendedMessage and useVars are written as the integer flags 1/0 that LoadFromXml reads.
        /// </summary>
        public XElement SaveToXml()
        {
            var result = new XElement("messageProfile",
                new XAttribute("priority", Priority),
                new XAttribute("fontColor", FontColor),
                new XAttribute("backColor", BackColor),
                new XAttribute("soundRepeat", SoundRepeat),
                new XAttribute("extendedMessage", ExtendedMessage ? 1 : 0),
                new XAttribute("useVars", UseVars ? 1 : 0));

            // A null Name writes no attribute, so loading the result again leaves Name null rather
            // than empty.
            if (Name != null)
            {
                result.SetAttributeValue("name", Name);
            }

            if (Id != -1)
            {
                result.SetAttributeValue("id", Id);
            }

            return result;
        }
    }
}
