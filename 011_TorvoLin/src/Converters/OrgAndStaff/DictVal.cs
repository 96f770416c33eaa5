/*
 * Exports dictionary values from the dictvals table as four XML lists: three default lists, chosen
 * by the permanent, temporary and once-only default flags, and one full list filtered by use.
 * Export runs the three default queries first and records each id it writes in a shared set. The
 * final query over all values keeps a row only if its id is in that set or its server id is in the
 * context's export server list. Other exporters feed the same set through
 * SaveReferentialDictvalId, so ids they record before Export runs also pass the filter.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using VersionConverter.Common;

namespace TorvoLin.Converters.OrgAndStaff
{
    public static class DictVal
    {
        /// <summary>
        /// Column positions below must match the select order that all four queries share:
        /// dictvalid, attributeid, attributeval, serverid.
        /// </summary>
        private static class SqlSelectDictVals
        {
            public const string QueryTextAll = @"select d.dictvalid, d.attributeid, d.attributeval, d.serverid from dictvals d 
where d.attributeid not in (0, 6, 7)";
            public const string QueryTextPermanentDefault = @"select d.dictvalid, d.attributeid, d.attributeval, d.serverid from dictvals d 
where d.attributeid not in (0, 6, 7) and d.isdefault = 1";
            public const string QueryTextTempDefault = @"select d.dictvalid, d.attributeid, d.attributeval, d.serverid from dictvals d 
where d.attributeid not in (0, 6, 7) and d.isdefaulttemp = 1";
            public const string QueryTextOnceDefault = @"select d.dictvalid, d.attributeid, d.attributeval, d.serverid from dictvals d 
where d.attributeid not in (0, 6, 7) and d.isdefaultonceonly = 1";

            public const int Id = 0x0;
            public const int AttributeId = 0x1;
            public const int Value = 0x2;
            public const int ServerId = 0x3;
        }

        public static int DefaultReturnReasonId = 0;
        public static int MaxDictValId = 0;

        /// <summary>
        /// Ids that must appear in the full list. It is private and nothing in the class clears it,
        /// so it keeps growing for the life of the process, across repeated Export calls.
        /// </summary>
        private static readonly HashSet<int> UsedDictvalIdHashSet = new HashSet<int>();

        /// <summary>
        /// Records the dict value id held in column fieldIndex of the caller's current row. A value
        /// whose text form is empty is skipped. Any other text goes through int.Parse, which throws
        /// if the text is not an integer.
        /// </summary>
        public static void SaveReferentialDictvalId(FbDataReader reader, int fieldIndex)
        {
            string dictValId = DbHelper.GetNullableValue(reader, fieldIndex).ToString();
            if (dictValId != "")
            {
                AddUsedDictvalId(int.Parse(dictValId));
            }
        }
        private static void AddUsedDictvalId(int dictValId)
        {
            UsedDictvalIdHashSet.Add(dictValId);
        }

        private static bool IsDictvalIdUsed(int dictValId)
        {
            return UsedDictvalIdHashSet.Contains(dictValId);
        }

        /// <summary>
        /// Builds one dictVal element with value, id and attributeId attributes. The server id
        /// column is read only for filtering and is not written.
        /// </summary>
        private static XElement GetDictValNodeFromReader(IDataRecord reader)
        {
            int dictValId = reader.GetInt32(SqlSelectDictVals.Id);
            string attributeId = reader.GetString(SqlSelectDictVals.AttributeId);
            string value = reader.GetString(SqlSelectDictVals.Value);

            return new XElement("dictVal",
                 new XAttribute("value", value),
                 new XAttribute("id", dictValId),
                 new XAttribute("attributeId", attributeId)
             );
        }

        /// <summary>
        /// A row passes if some earlier step marked its id as used. It also passes if its server
        /// id, read through DbHelper.GetNullableValue and turned into text with ToString, is listed
        /// in context.ExportServerNameList.
        /// </summary>
        private static bool ExportCheck(IEntityExportContext context, FbDataReader reader)
        {
            string serverName = DbHelper.GetNullableValue(reader, SqlSelectDictVals.ServerId).ToString();
            return IsDictvalIdUsed(reader.GetInt32(SqlSelectDictVals.Id)) || context.ExportServerNameList.Contains(serverName);
        }

        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт словарей", VersionConverter.Common.Logger.OperationProgressType.SimpleOperation);

            var xDictvals = new XElement("dictValList");

           
            // Defaults are exported first and their ids recorded, so the full list below keeps
            // every default value whatever its server.
            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectDictVals.QueryTextPermanentDefault;

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        xDictvals.Add(GetDictValNodeFromReader(reader));
                        AddUsedDictvalId(reader.GetInt32(SqlSelectDictVals.Id));
                    }
                    context.SaveEntity(ExportEntityType.DictValDefaultPermanentList, xDictvals);
                }
            }


            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectDictVals.QueryTextTempDefault;

                using (var reader = command.ExecuteReader())
                {
                    // A new list element for each query keeps each saved list limited to its own
                    // query's rows.
                    xDictvals = new XElement("dictValList");
                    while (reader.Read())
                    {
                        xDictvals.Add(GetDictValNodeFromReader(reader));
                        AddUsedDictvalId(reader.GetInt32(SqlSelectDictVals.Id));
                    }
                    context.SaveEntity(ExportEntityType.DictValDefaultTempList, xDictvals);
                }
            }

            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectDictVals.QueryTextOnceDefault;

                using (var reader = command.ExecuteReader())
                {
                    xDictvals = new XElement("dictValList");
                    while (reader.Read())
                    {
                        xDictvals.Add(GetDictValNodeFromReader(reader));
                        AddUsedDictvalId(reader.GetInt32(SqlSelectDictVals.Id));
                    }
                    context.SaveEntity(ExportEntityType.DictValDefaultOnceList, xDictvals);
                }
            }

            // Full pass. For example, a value with id 40 on a server outside the export list is
            // still written if a default query or Pass.SaveReferentialId recorded 40 earlier.
            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectDictVals.QueryTextAll;

                using (var reader = command.ExecuteReader())
                {
                    xDictvals = new XElement("dictValList");
                    while (reader.Read())
                    {
                        if(ExportCheck(context, reader))
                        {
                            xDictvals.Add(GetDictValNodeFromReader(reader));
                        }
                    }
                }
            }
            // Saved after the reader and command are disposed. The element holds only the rows
            // that passed ExportCheck.
            context.SaveEntity(ExportEntityType.DictValList, xDictvals);
        }
    }
}
