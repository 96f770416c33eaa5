/*
 * Exports access cards, but only the cards that are needed. A card is written when its id was
 * recorded earlier as referenced, through SaveReferentialCardId, or when its server id is among
 * the servers chosen for export. The referenced-id set is static and is never cleared here. Every
 * call to SaveReferentialCardId must therefore come before Export in the same run, or referenced
 * cards on unselected servers will be dropped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;

namespace TorvoLin.Converters.OrgAndStaff {
    public static class Card {
        public const string HumanReadableName = "Карты доступа";

        /// <summary>
        /// Shared across the process; it only grows.
        /// </summary>
        private static readonly HashSet<int> UsedCardIdHashSet = new HashSet<int>();

        /// <summary>
        /// Takes the value in the given column of another reader. An empty result is skipped;
        /// anything else is parsed as an int, so a non-integer value throws FormatException.
        /// </summary>
        public static void SaveReferentialCardId( FbDataReader reader, int fieldIndex ) {
            string idString = DbHelper.GetNullableValue( reader, fieldIndex ).ToString();

            if ( idString != "" ) {
                AddUsedCardId( int.Parse( idString ) );
            }
        }

        private static void AddUsedCardId( int cardId ) {
            UsedCardIdHashSet.Add( cardId );
        }

        private static bool IsCardIdUsed( int cardId ) {
            return UsedCardIdHashSet.Contains( cardId );
        }

        public static void Export( IEntityExportContext context ) {
            context.LogStartOperation( "Экспорт карт доступа" );

            var list = new XElement( "cardList" );

            using ( var fbCommand = context.Connection.CreateCommand() ) {
                fbCommand.CommandType = System.Data.CommandType.Text;
                fbCommand.CommandText = SqlSelectCardList.QueryText;
                using ( var reader = fbCommand.ExecuteReader() ) {
                    while ( reader.Read() ) {
                        // Rows that fail the filter are skipped without any log entry.
                        if ( ExportCheck( context, reader ) == false ) {
                            continue;
                        }

                        // If the card number cannot be read as a long, for example when it is
                        // null, it counts as 0 and the site code alone sets the value.
                        long cardNo;
                        try {
                            cardNo = reader.GetInt64( SqlSelectCardList.CardNo );
                        }
                        catch ( Exception ) {
                            cardNo = 0;
                        }
                        var cardElement = new XElement( "card",
                            new XAttribute( "id", reader.GetString( SqlSelectCardList.CardId ) ),
                            new XAttribute( "cardNo", cardNo + reader.GetInt64( SqlSelectCardList.SiteCode ) * 65536 ),
                            new XAttribute( "domain", reader.GetInt32( SqlSelectCardList.CardDomain ) ),
                            new XAttribute( "abbr", reader.IsDBNull( SqlSelectCardList.CardAbbr ) ? "" : reader.GetString( SqlSelectCardList.CardAbbr ) ),
                            new XAttribute( "status", reader.GetInt32( SqlSelectCardList.CardStatus ) ) );
                        list.Add( cardElement );
                    }
                }
            }

            context.SaveEntity( ExportEntityType.CardList, list );
        }

        /// <summary>
        /// The card id is checked first; the server id is turned into a string before it is
        /// compared with the selected names, so the comparison is between strings.
        /// </summary>
        private static bool ExportCheck( IEntityExportContext context, FbDataReader reader ) {
            string serverId = DbHelper.GetNullableValue( reader, SqlSelectCardList.ServerId ).ToString();

            return IsCardIdUsed( reader.GetInt32( SqlSelectCardList.CardId ) )
                   || context.ExportServerNameList.Contains( serverId );
        }

        private static class SqlSelectCardList {
            /// <summary>
            /// Card ids of 0 and below are never exported; rows come in id order.
            /// </summary>
            public const string QueryText = @"select cardid, cardno, sitecode, carddomain, cardabbr, cardstatus, serverid from card
where cardid > 0 
order by cardid";
            /// <summary>
            /// These indexes must match the select order above; ServerId is used only by
            /// ExportCheck.
            /// </summary>
            public const int CardId = 0;
            public const int CardNo = 1;
            public const int SiteCode = 2;
            public const int CardDomain = 3;
            public const int CardAbbr = 4;
            public const int CardStatus = 5;
            public const int ServerId = 6;
        }
    }
}
