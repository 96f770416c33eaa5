/*
 * Exports the photo-identification window settings from the PHOTOIDWS table as one XML list
 * entity. Export reads every row with no filter and writes a photoIdSettings element for each,
 * holding the profile id, sub-device number, position and text. The list is passed to SaveEntity
 * after all rows are read.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Opers
{
    public static class PhotoIdentification
    {
        public const string HumanReadableName = "Настройки отображения форм фотоидентификации";

        #region Queries

        private static class SqlSelectPhotoIdentification
        {
            /// <summary>
            /// There is no WHERE clause, so rows of every profile are read. The query orders only
            /// by PROFILEID, so it sets no order among rows of the same profile.
            /// </summary>
            public const string QueryText = @"select PROFILEID, SUBDEVICENO, X_POS, Y_POS, SUBTEXT from PHOTOIDWS 
order by PROFILEID";

            /// <summary>
            /// The ordinals follow the select list. SubDeviceNo = 1 is written to the short
            /// attribute name sdn.
            /// </summary>
            public const int ProfileId = 0;
            public const int SubDeviceNo = 1;
            public const int XPos = 2;
            public const int YPos = 3;
            public const int SubText = 4;
        }

        #endregion

        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт настроек фотоидентификации", OperationProgressType.Indeterminate);
            var photoIdSettingsList = new XElement("photoIdentificationList");

            using (var command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectPhotoIdentification.QueryText;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var photoIdSettingsElement = new XElement("photoIdSettings",
                            new XAttribute("profileId", reader.GetInt32(SqlSelectPhotoIdentification.ProfileId)),
                            new XAttribute("sdn", DbHelper.GetNullableValue(reader, SqlSelectPhotoIdentification.SubDeviceNo)),
                            new XAttribute("xPos", DbHelper.GetNullableValue(reader, SqlSelectPhotoIdentification.XPos)),
                            new XAttribute("yPos", DbHelper.GetNullableValue(reader, SqlSelectPhotoIdentification.YPos)),
                            new XAttribute("subText", DbHelper.GetNullableValue(reader, SqlSelectPhotoIdentification.SubText))
                            );
                        photoIdSettingsList.Add(photoIdSettingsElement);
                    }
                }
            }

            // The list is saved as the PhotoIdentification entity and may be empty if the table
            // has no rows.
            context.SaveEntity(ExportEntityType.PhotoIdentification, photoIdSettingsList);
        }
    }
}
