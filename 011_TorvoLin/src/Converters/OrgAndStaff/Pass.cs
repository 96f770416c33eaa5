/*
 * Exports rows of the pass table whose server id is in the export server list, streaming them to
 * an XmlWriter as one pass element per row. For every exported row, the ids it references in
 * person, card, organisation, department and dictionary columns are handed to the owning
 * exporters' SaveReferential methods. OrgStructure and DictVal include an entity when its id was
 * recorded. This export therefore has to run before them for referenced records outside the export
 * servers to be carried along. Rows from other servers are skipped and record nothing.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Linq;
using VersionConverter.Common;

namespace TorvoLin.Converters.OrgAndStaff
{
    public static class Pass
    {
        /// <summary>
        /// Index constants are positions in the select list of QueryText and must be changed
        /// together with it.
        /// </summary>
        private static class SqlSelectPass
        {
            public const string QueryText = @"select PASSID, ACCESSLEVEL, PASSKINDID, CARDID, PERSONID, PINCODE, CARDSTATUS, OPERNO, ISGUEST, ACCEPTPERSON, STARTDATE, ENDDATE, 
VISITGOALID, CONFIRMPERSON, RETURNREASONID, NOAPB, ACCEPTDEPID, ACCEPTORGID, STARTTIME, ENDTIME, RETURNDATE, PASSTYPE, CORP_CODE, INIT, COMMENT, BLOCKEDID, PASS_NUMBER, ALTERDATE, CREATEDATE, SERVERID from pass";

            public const int PASSID         = 0x0;
            public const int ACCESSLEVEL    = 0x1;
            public const int PASSKINDID     = 0x2;
            public const int CARDID         = 0x3;
            public const int PERSONID       = 0x4;
            public const int PINCODE        = 0x5;
            public const int CARDSTATUS     = 0x6;
            public const int OPERNO         = 0x7;
            public const int ISGUEST        = 0x8;
            public const int ACCEPTPERSON   = 0x9;
            public const int STARTDATE      = 0xA;
            public const int ENDDATE        = 0xB;
            public const int VISITGOALID    = 0xC;
            public const int CONFIRMPERSON  = 0xD;
            public const int RETURNREASONID = 0xE;
            public const int NOAPB          = 0xF;
            public const int ACCEPTDEPID    = 0x10;
            public const int ACCEPTORGID    = 0x11;
            public const int STARTTIME      = 0x12;
            public const int ENDTIME        = 0x13;
            public const int RETURNDATE     = 0x14;
            public const int PASSTYPE       = 0x15;
            public const int CORP_CODE      = 0x16;
            public const int INIT           = 0x17;
            public const int COMMENT        = 0x18;
            public const int BLOCKEDID      = 0x19;
            public const int PASS_NUMBER    = 0x1A;
            public const int ALTERDATE      = 0x1B;
            public const int CREATEDATE     = 0x1C;
            /// <summary>
            /// Used only for the server filter; GetPassNodeFromReader does not write it.
            /// </summary>
            public const int SERVERID       = 0x1D;            
        }

        /// <summary>
        /// Copies every selected column except SERVERID into an attribute named after the column.
        /// Each value is read through DbHelper.GetNullableValue rather than the reader's typed
        /// getters.
        /// </summary>
        private static XElement GetPassNodeFromReader(FbDataReader reader)
        {
            return new XElement("pass",
                  new XAttribute("PASSID",DbHelper.GetNullableValue(reader, SqlSelectPass.PASSID)),
                  new XAttribute("ACCESSLEVEL", DbHelper.GetNullableValue(reader, SqlSelectPass.ACCESSLEVEL)),
                  new XAttribute("PASSKINDID", DbHelper.GetNullableValue(reader, SqlSelectPass.PASSKINDID)),
                  new XAttribute("CARDID", DbHelper.GetNullableValue(reader, SqlSelectPass.CARDID)),
                  new XAttribute("PERSONID", DbHelper.GetNullableValue(reader, SqlSelectPass.PERSONID)),
                  new XAttribute("PINCODE", DbHelper.GetNullableValue(reader, SqlSelectPass.PINCODE)),
                  new XAttribute("CARDSTATUS", DbHelper.GetNullableValue(reader, SqlSelectPass.CARDSTATUS)),
                  new XAttribute("OPERNO", DbHelper.GetNullableValue(reader, SqlSelectPass.OPERNO)),
                  new XAttribute("ISGUEST", DbHelper.GetNullableValue(reader, SqlSelectPass.ISGUEST)),
                  new XAttribute("ACCEPTPERSON", DbHelper.GetNullableValue(reader, SqlSelectPass.ACCEPTPERSON)),
                  new XAttribute("STARTDATE", DbHelper.GetNullableValue(reader, SqlSelectPass.STARTDATE)),
                  new XAttribute("ENDDATE", DbHelper.GetNullableValue(reader, SqlSelectPass.ENDDATE)),
                  new XAttribute("VISITGOALID", DbHelper.GetNullableValue(reader, SqlSelectPass.VISITGOALID)),
                  new XAttribute("CONFIRMPERSON", DbHelper.GetNullableValue(reader, SqlSelectPass.CONFIRMPERSON)),
                  new XAttribute("RETURNREASONID", DbHelper.GetNullableValue(reader, SqlSelectPass.RETURNREASONID)),
                  new XAttribute("NOAPB", DbHelper.GetNullableValue(reader, SqlSelectPass.NOAPB)),
                  new XAttribute("ACCEPTDEPID", DbHelper.GetNullableValue(reader, SqlSelectPass.ACCEPTDEPID)),
                  new XAttribute("ACCEPTORGID", DbHelper.GetNullableValue(reader, SqlSelectPass.ACCEPTORGID)),
                  new XAttribute("STARTTIME", DbHelper.GetNullableValue(reader, SqlSelectPass.STARTTIME)),
                  new XAttribute("ENDTIME", DbHelper.GetNullableValue(reader, SqlSelectPass.ENDTIME)),
                  new XAttribute("RETURNDATE", DbHelper.GetNullableValue(reader, SqlSelectPass.RETURNDATE)),
                  new XAttribute("PASSTYPE", DbHelper.GetNullableValue(reader, SqlSelectPass.PASSTYPE)),
                  new XAttribute("CORP_CODE", DbHelper.GetNullableValue(reader, SqlSelectPass.CORP_CODE)),
                  new XAttribute("INIT", DbHelper.GetNullableValue(reader, SqlSelectPass.INIT)),
                  new XAttribute("COMMENT", DbHelper.GetNullableValue(reader, SqlSelectPass.COMMENT)),
                  new XAttribute("BLOCKEDID", DbHelper.GetNullableValue(reader, SqlSelectPass.BLOCKEDID )),
                  new XAttribute("PASS_NUMBER", DbHelper.GetNullableValue(reader, SqlSelectPass.PASS_NUMBER)),
                  new XAttribute("ALTERDATE", DbHelper.GetNullableValue(reader, SqlSelectPass.ALTERDATE)),
                  new XAttribute("CREATEDATE", DbHelper.GetNullableValue(reader, SqlSelectPass.CREATEDATE))
                );
        }

        /// <summary>
        /// Columns of a pass row that hold ids of other entities, grouped by the exporter that owns
        /// them. SaveReferentialId walks these lists, so a new reference column needs its index
        /// added to the right list.
        /// </summary>
        private static readonly List<int> PersonFieldList = new List<int> { SqlSelectPass.PERSONID, SqlSelectPass.ACCEPTPERSON, SqlSelectPass.CONFIRMPERSON };
        private static readonly List<int> CardFieldList = new List<int> { SqlSelectPass.CARDID };
        private static readonly List<int> OrgFieldList = new List<int> { SqlSelectPass.ACCEPTORGID };
        private static readonly List<int> DepFieldList = new List<int> { SqlSelectPass.ACCEPTDEPID };
        private static readonly List<int> DictvalFieldList = new List<int> { SqlSelectPass.PASSKINDID, SqlSelectPass.VISITGOALID, SqlSelectPass.RETURNREASONID, SqlSelectPass.BLOCKEDID };

        /// <summary>
        /// Only the server id decides. Unlike dictionary and organisation data, a pass is not kept
        /// just because something else references it.
        /// </summary>
        private static bool ExportCheck(IEntityExportContext context, FbDataReader reader)
        {
            string serverName = DbHelper.GetNullableValue(reader, SqlSelectPass.SERVERID).ToString();
            return context.ExportServerNameList.Contains(serverName);
        }

        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт пропусков", VersionConverter.Common.Logger.OperationProgressType.SimpleOperation);

            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectPass.QueryText;

                using (FbDataReader reader = command.ExecuteReader())
                {
                    // Rows are written one at a time to a writer supplied by the context, so no
                    // element holding the whole pass list is built.
                    var writer = context.GetXmlWriter(ExportEntityType.PassList);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("passList");

                    while (reader.Read())
                    {
                        if (ExportCheck(context, reader))
                        {
                            // The row is first built as an XElement and then copied attribute by
                            // attribute into the writer. This keeps the column-to-attribute
                            // mapping in GetPassNodeFromReader alone.
                            XElement xPass = GetPassNodeFromReader(reader);
                            // Recorded only for passes that are exported, so references from
                            // filtered-out passes pull in nothing.
                            SaveReferentialId(reader);

                            writer.WriteStartElement(xPass.Name.ToString());
                            foreach (XAttribute attr in xPass.Attributes())
                            {
                                writer.WriteAttributeString(attr.Name.ToString(), attr.Value);
                            }
                            writer.WriteEndElement();
                        }
                    }

                    // Ends the passList element and the document, then closes the writer obtained
                    // from the context.
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Sends each referencing column of the current row to its owner. That covers three person
        /// columns, the card column, the accepting org and department columns, and four dictionary
        /// columns: pass kind, visit goal, return reason and blocked. OrgStructure and DictVal skip
        /// empty values and add the rest to the sets their own export filters on. Person and Card
        /// receive the same reader and column index.
        /// </summary>
        private static void SaveReferentialId(FbDataReader reader)
        {
            foreach (int fieldIndex in  PersonFieldList)
            {
                Person.SaveReferentialPersonId(reader, fieldIndex);
            }
            foreach (int fieldIndex in CardFieldList)
            {
                Card.SaveReferentialCardId(reader, fieldIndex);
            }
            foreach (int fieldIndex in OrgFieldList)
            {
                OrgStructure.SaveReferentialOrgId(reader, fieldIndex);
            }
            foreach (int fieldIndex in DepFieldList)
            {
                OrgStructure.SaveReferentialDepId(reader, fieldIndex);
            }
            foreach (int fieldIndex in DictvalFieldList)
            {
                DictVal.SaveReferentialDictvalId(reader, fieldIndex);
            }
        }
    }
}
