/*
 * The checks the wizard runs on the old system's database before the export, the list of
 * replication servers the user chooses from, and the export run itself. Everything reads the
 * connection kept by FireBirdConnectionPart. The checks report every failure through their return
 * value and out parameter, because WaitForm calls them outside any try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using TorvoLin.Converters.AccessLevels;
using TorvoLin.Converters.Devices;
using TorvoLin.Converters.DoorZones;
using TorvoLin.Converters.MainSettings;
using TorvoLin.Converters.Maps;
using TorvoLin.Converters.Opers;
using TorvoLin.Converters.OrgAndStaff;
using TorvoLin.Converters.Scripts;

namespace TorvoLin {
    public static class Exporter {
        /// <summary>
        /// The only database version the exporters' SQL is written for.
        /// </summary>
        public const string RequiredDatabaseVersion = "1.7.5.07";

        /// <summary>
        /// The BCONSTS constant that holds the database version.
        /// </summary>
        private const string DatabaseVersionConstName = "DB_VERSION";

        private const string SelectDatabaseVersionSql =
@"select CONST_VALUE from BCONSTS
where upper(CONST_NAME) = @constName";

        /// <summary>
        /// The card number is worked out the way Card.Export writes it.
        /// </summary>
        private const string SelectCardNumbersSql =
@"select CARDID, CARDNO, SITECODE from CARD
where CARDID > 0
order by CARDID";

        /// <summary>
        /// The operators Oper.Export writes whose password is NULL or blank.
        /// </summary>
        private const string SelectOpersWithEmptyPasswordSql =
@"select OPERNAME from OPERS
where OPERNO > 0 and (PWD is null or trim(PWD) = '')
order by OPERNO";

        /// <summary>
        /// The server names of the tables whose export is filtered by server.
        /// </summary>
        private const string SelectServerNamesSql =
@"select SERVERID from CARD where SERVERID is not null
union
select SERVERID from DICTVALS where SERVERID is not null
union
select SERVERID from PASS where SERVERID is not null";

        /// <summary>
        /// The replication servers the user ticked on the server page; empty until then.
        /// </summary>
        public static List<string> ExportServerNameList { get; private set; } = new List<string>();

        /// <summary>
        /// Keeps a copy, since the caller hands over a lazy query over its list items.
        /// </summary>
        public static void SetExportServerNameList( IEnumerable<string> serverNames ) {
            ExportServerNameList = serverNames.ToList();
        }

        /// <summary>
        /// True when the database's version is the required one. currentVersion is the version
        /// found, or says why none was found.
        /// </summary>
        public static bool CheckDatabaseVersion( out string currentVersion ) {
            try {
                using ( var cmd = FireBirdConnectionPart.Connection.CreateCommand() ) {
                    cmd.CommandText = SelectDatabaseVersionSql;
                    cmd.Parameters.AddWithValue( "@constName", DatabaseVersionConstName );

                    var value = cmd.ExecuteScalar();
                    currentVersion = value == null || value is DBNull ? "" : value.ToString().Trim();
                }
            }
            catch ( Exception ex ) {
                currentVersion = $"не определена ({ex.Message})";
                return false;
            }

            if ( currentVersion == "" ) {
                currentVersion = "не определена";
                return false;
            }

            return currentVersion == RequiredDatabaseVersion;
        }

        /// <summary>
        /// True when no two cards share a card number. Otherwise the list holds one line per
        /// shared number with the ids of its cards. Throws when the database cannot be read.
        /// </summary>
        public static bool CheckCardDuplicate( out List<string> cardDuplicatesList ) {
            cardDuplicatesList = new List<string>();
            var cards = new List<KeyValuePair<long, int>>();

            using ( var cmd = FireBirdConnectionPart.Connection.CreateCommand() ) {
                cmd.CommandText = SelectCardNumbersSql;

                using ( var reader = cmd.ExecuteReader() ) {
                    while ( reader.Read() ) {
                        var cardNo = reader.IsDBNull( 1 ) ? 0 : reader.GetInt64( 1 );
                        var siteCode = reader.IsDBNull( 2 ) ? 0 : reader.GetInt64( 2 );
                        cards.Add( new KeyValuePair<long, int>( cardNo + siteCode * 65536, reader.GetInt32( 0 ) ) );
                    }
                }
            }

            foreach ( var group in cards.GroupBy( card => card.Key ).Where( group => group.Count() > 1 ).OrderBy( group => group.Key ) ) {
                cardDuplicatesList.Add(
                    $"Номер карты {group.Key}: карты с идентификаторами {string.Join( ", ", group.Select( card => card.Value ) )}" );
            }

            return cardDuplicatesList.Count == 0;
        }

        /// <summary>
        /// True when every operator has a password. Otherwise the list holds the names of the
        /// operators without one. Throws when the database cannot be read.
        /// </summary>
        public static bool CheckOpersPasswords( out List<string> operNameList ) {
            operNameList = new List<string>();

            using ( var cmd = FireBirdConnectionPart.Connection.CreateCommand() ) {
                cmd.CommandText = SelectOpersWithEmptyPasswordSql;

                using ( var reader = cmd.ExecuteReader() ) {
                    while ( reader.Read() ) {
                        operNameList.Add( DbHelper.GetNullableValue( reader, 0 ).ToString().TrimEnd() );
                    }
                }
            }

            return operNameList.Count == 0;
        }

        /// <summary>
        /// A new, sorted list of the replication servers the data names, without the server the
        /// program runs on. Throws when the database cannot be read.
        /// </summary>
        public static List<string> GetServerNameList() {
            var connection = FireBirdConnectionPart.Connection;
            var selfServerName = GlobalSettings.GetSelfServerName( connection );
            var serverNames = new List<string>();

            using ( var cmd = connection.CreateCommand() ) {
                cmd.CommandText = SelectServerNamesSql;

                using ( var reader = cmd.ExecuteReader() ) {
                    while ( reader.Read() ) {
                        var serverName = reader.GetString( 0 );
                        if ( serverName != "" && serverName != selfServerName && !serverNames.Contains( serverName ) ) {
                            serverNames.Add( serverName );
                        }
                    }
                }
            }

            serverNames.Sort( StringComparer.Ordinal );
            return serverNames;
        }

        /// <summary>
        /// The server names whose rows are exported: the ticked servers, the server the program
        /// runs on, and "" for rows without a server.
        /// </summary>
        public static List<string> GetExportServerNames( FbConnection connection ) {
            var serverNames = new List<string>( ExportServerNameList ) {
                GlobalSettings.GetSelfServerName( connection ),
                ""
            };

            return serverNames.Distinct().ToList();
        }

        /// <summary>
        /// Pass records the persons, cards, organisations, departments and dictionary values
        /// its rows refer to, and Person the organisations, departments and dictionary values,
        /// so Pass runs before Person and Card, and both before OrgStructure and DictVal.
        /// </summary>
        private static readonly Action<IEntityExportContext>[] ExportSteps = {
            GlobalSettings.Export,
            Net.Export,
            AccessLevel.Export,
            AccessLevelStructure.Export,
            Holidays.Export,
            context => TimeZones.Export( context ),
            Messages.Export,
            Priors.Export,
            DoorZone.Export,
            context => DoorZoneDefinition.Export( context ),
            context => DoorZoneMessages.Export( context ),
            Mapset.Export,
            Map.Export,
            MapContent.Export,
            MapDevice.Export,
            MapPolygons.Export,
            OpPrivs.Export,
            OperProfiles.Export,
            Oper.Export,
            PhotoIdentification.Export,
            AdditionalField.Export,
            PassNumeration.Export,
            Pass.Export,
            Person.Export,
            Card.Export,
            OrgStructure.Export,
            DictVal.Export,
            Script.Export,
            ScriptActions.Export,
            ScriptTriggers.Export
        };

        /// <summary>
        /// Runs every exporter once, reporting the share done in percent after each. The
        /// exporters keep referenced ids in static sets, so this runs once per process.
        /// </summary>
        public static void Export( IEntityExportContext context, Action<int> reportOverallProgress ) {
            for ( var i = 0; i < ExportSteps.Length; i++ ) {
                ExportSteps[i]( context );
                reportOverallProgress( ( i + 1 ) * 100 / ExportSteps.Length );
            }
        }
    }
}
