/*
 * Exports the definitions of the extra staff fields from personfname. It writes one
 * additionalField element per row, ordered by id, and saves the additionalFieldList through the
 * context. A field with no name, or a blank one, is given a generated name built from its string
 * id, so every exported field has a usable name.
 */
using System.Xml.Linq;
using System.Xml.XPath;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;

namespace TorvoLin.Converters.OrgAndStaff {
    public static class AdditionalField {
        public const string HumanReadableName = "Описание дополнительных полей";

        public static void Export( IEntityExportContext context ) {
            context.LogStartOperation( "Экспорт настроек дополнительных полей" );

            var list = new XElement( "additionalFieldList" );

            using ( var fbCommand = context.Connection.CreateCommand() ) {
                fbCommand.CommandType = System.Data.CommandType.Text;
                fbCommand.CommandText = SqlSelectAdditionalFieldList.QueryText;

                using ( var reader = fbCommand.ExecuteReader() ) {
                    while ( reader.Read() ) {
                        // Id and string id are read with no null check, unlike the other columns.
                        var id = reader.GetInt32( SqlSelectAdditionalFieldList.Id );
                        var stringId = reader.GetString( SqlSelectAdditionalFieldList.StringId );
                        // The fallback drops the first six characters of the string id and appends
                        // the rest. For example, "SField3" becomes the prefix plus "3". That
                        // branch needs a string id of at least six characters, or Remove throws.
                        var name = ( reader.IsDBNull( SqlSelectAdditionalFieldList.Name ) ||
                                     string.IsNullOrWhiteSpace( reader.GetString( SqlSelectAdditionalFieldList.Name ) ) )
                            ? $"Дополнительное поле {stringId.Remove( 0, 6 )}" //Удаляем SField
                            : reader.GetString( SqlSelectAdditionalFieldList.Name );

                        var additionalFieldElement = new XElement( "additionalField",
                            new XAttribute( "id", id ),
                            new XAttribute( "stringId", stringId ),
                            new XAttribute( "name", name ),
                            new XAttribute( "type", DbHelper.GetNullableValue( reader, SqlSelectAdditionalFieldList.Type ) ),
                            new XAttribute( "isUsed", DbHelper.GetNullableValue( reader, SqlSelectAdditionalFieldList.IsUsed ) ),
                            new XAttribute( "isRequired", DbHelper.GetNullableValue( reader, SqlSelectAdditionalFieldList.IsRequired ) ),
                            new XAttribute( "pos", DbHelper.GetNullableValue( reader, SqlSelectAdditionalFieldList.Pos ) ) );

                        list.Add( additionalFieldElement );
                    }
                }
            }

            // Saved as the AdditionalField entity; an empty table still produces an empty list.
            context.SaveEntity( ExportEntityType.AdditionalFieldList, list );
        }

        private static class SqlSelectAdditionalFieldList {
            /// <summary>
            /// The index constants below must follow this column order.
            /// </summary>
            public const string QueryText = @"select ID, FLDSTRID, FLDNAME, FLDTYPE, USEFIELD, FLDREQUIRED, POS from personfname
order by id";
            public const int Id = 0;
            public const int StringId = 1;
            public const int Name = 2;
            public const int Type = 3;
            public const int IsUsed = 4;
            public const int IsRequired = 5;
            public const int Pos = 6;

        }
    }
}
