/*
 * Copies operator profile settings from the OPERPROFILE table into one XML list entity. The query
 * selects 26 columns, and the nested class holds one ordinal for each, in select-list order.
 * Export maps every row to an operProfile element whose attribute names are the column names. It
 * builds the list in memory and hands it to SaveEntity after the last row, so changing the column
 * set means editing three places together: the query, the ordinals and the attribute list.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.Opers
{
    public static class OperProfiles
    {
        public const string HumanReadableName = "Профили операторов";

        #region Queries

        /// <summary>
        /// Groups the query text with the column ordinals. An ordinal is valid only while its
        /// column keeps the same position in QueryText.
        /// </summary>
        private static class SqlSelectOperProfiles
        {
            /// <summary>
            /// The PROFILEID &gt; 0 filter leaves out profile ids of zero or less. Ordering by
            /// PROFILEID gives the output elements a fixed order.
            /// </summary>
            public const string QueryText = @"select PROFILEID, PROFILENAME, AUTOSWITCH, MAPSWITCHPRIOR, MINTROUBLEPRIOR, MSGVIEWFLAGS, EXTMSGVIEWFLAGS, EXTMSGUSEVARS, EXTMSGCLOSETIME, PHOTOIDENABLE, PHOTOIDMINMSGPRIOR, 
PHOTOIDMAXCARDPRIOR, PHOTOIDCLOSETIME, PHOTOIDCHECKPOINT, PHOTOIDMAXWIN, AUTOCLOSEGATES, AUTOCLOSEGATESMSGCLOSETM, AUTOCLOSEGATESSOUND, TOOLPANELS, LBOXMODE, SECURITYFLAGS, 
MAPSETID, PHOTOID_SHOWWITHMODAL, REPL_SHOW_REMOTE, PHOTOIDMONITOR, PHOTOID_WHENMINIMIZED from OPERPROFILE 
where PROFILEID > 0 
order by PROFILEID";

            /// <summary>
            /// The constants are named after their columns and count up from 0. For example,
            /// TOOLPANELS = 18 because TOOLPANELS is the 19th column in the select list.
            /// </summary>
            public const int PROFILEID = 0;
            public const int PROFILENAME = 1;
            public const int AUTOSWITCH = 2;
            public const int MAPSWITCHPRIOR = 3;
            public const int MINTROUBLEPRIOR = 4;
            public const int MSGVIEWFLAGS = 5;
            public const int EXTMSGVIEWFLAGS = 6;
            public const int EXTMSGUSEVARS = 7;
            public const int EXTMSGCLOSETIME = 8;
            public const int PHOTOIDENABLE = 9;
            public const int PHOTOIDMINMSGPRIOR = 10;
            public const int PHOTOIDMAXCARDPRIOR = 11;
            public const int PHOTOIDCLOSETIME = 12;
            public const int PHOTOIDCHECKPOINT = 13;
            public const int PHOTOIDMAXWIN = 14;
            public const int AUTOCLOSEGATES = 15;
            public const int AUTOCLOSEGATESMSGCLOSETM = 16;
            public const int AUTOCLOSEGATESSOUND = 17;
            public const int TOOLPANELS = 18;
            public const int LBOXMODE = 19;
            public const int SECURITYFLAGS = 20;
            public const int MAPSETID = 21;
            public const int PHOTOID_SHOWWITHMODAL = 22;
            public const int REPL_SHOW_REMOTE = 23;
            public const int PHOTOIDMONITOR = 24;
            /// <summary>
            /// This is the last ordinal. Its value 25 means the query has 26 columns, and a new
            /// column added to the select list would get index 26.
            /// </summary>
            public const int PHOTOID_WHENMINIMIZED = 25;
        }

        #endregion

        /// <summary>
        /// Opens a command on the context's connection and reads profiles row by row into
        /// operProfileList. Both the command and the reader are disposed by their using blocks,
        /// even if reading throws.
        /// </summary>
        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт профилей операторов", OperationProgressType.Indeterminate);
            var operProfileList = new XElement("operProfileList");

            using (var command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectOperProfiles.QueryText;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Writes each column under an upper-case attribute of the same name, with
                        // no trimming or conversion. So PROFILENAME keeps any trailing spaces,
                        // unlike the name attributes in the operator exports.
                        var operProfileElement = new XElement("operProfile",
                            new XAttribute("PROFILEID", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PROFILEID)),
                            new XAttribute("PROFILENAME", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PROFILENAME)),
                            new XAttribute("AUTOSWITCH", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.AUTOSWITCH)),
                            new XAttribute("MAPSWITCHPRIOR", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.MAPSWITCHPRIOR)),
                            new XAttribute("MINTROUBLEPRIOR", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.MINTROUBLEPRIOR)),
                            new XAttribute("MSGVIEWFLAGS", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.MSGVIEWFLAGS)),
                            new XAttribute("EXTMSGVIEWFLAGS", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.EXTMSGVIEWFLAGS)),
                            new XAttribute("EXTMSGUSEVARS", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.EXTMSGUSEVARS)),
                            new XAttribute("EXTMSGCLOSETIME", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.EXTMSGCLOSETIME)),
                            new XAttribute("PHOTOIDENABLE", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PHOTOIDENABLE)),
                            new XAttribute("PHOTOIDMINMSGPRIOR", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PHOTOIDMINMSGPRIOR)),
                            new XAttribute("PHOTOIDMAXCARDPRIOR", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PHOTOIDMAXCARDPRIOR)),
                            new XAttribute("PHOTOIDCLOSETIME", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PHOTOIDCLOSETIME)),
                            new XAttribute("PHOTOIDCHECKPOINT", DbHelper.GetNullableValue(reader,  SqlSelectOperProfiles.PHOTOIDCHECKPOINT)),
                            new XAttribute("PHOTOIDMAXWIN", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PHOTOIDMAXWIN)),
                            new XAttribute("AUTOCLOSEGATES", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.AUTOCLOSEGATES)),
                            new XAttribute("AUTOCLOSEGATESMSGCLOSETM", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.AUTOCLOSEGATESMSGCLOSETM)),
                            new XAttribute("AUTOCLOSEGATESSOUND", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.AUTOCLOSEGATESSOUND)),
                            new XAttribute("TOOLPANELS", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.TOOLPANELS)),
                            new XAttribute("LBOXMODE", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.LBOXMODE)),
                            new XAttribute("SECURITYFLAGS", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.SECURITYFLAGS)),
                            new XAttribute("MAPSETID", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.MAPSETID)),
                            new XAttribute("PHOTOID_SHOWWITHMODAL", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PHOTOID_SHOWWITHMODAL)),
                            new XAttribute("REPL_SHOW_REMOTE", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.REPL_SHOW_REMOTE)),
                            new XAttribute("PHOTOIDMONITOR", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PHOTOIDMONITOR)),
                            new XAttribute("PHOTOID_WHENMINIMIZED", DbHelper.GetNullableValue(reader, SqlSelectOperProfiles.PHOTOID_WHENMINIMIZED))
                            );
                        operProfileList.Add(operProfileElement);
                    }
                }
            }

            // The whole profile list is saved at once as the OperatorProfiles entity.
            context.SaveEntity(ExportEntityType.OperatorProfiles, operProfileList);
        }
    }
}
