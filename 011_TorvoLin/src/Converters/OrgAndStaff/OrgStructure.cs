/*
 * Exports the organisation-to-department hierarchy kept in dictvals and dictvalrel as two XML org
 * lists. Export first groups departments that have no parent relation under the organisation of
 * the people assigned to them. It then builds the regular structure from relation rows, plus
 * organisations that have no children. Both passes rely on rows sorted by organisation id, so that
 * each org element is built from one contiguous run of rows. The used-id sets that decide what is
 * kept are filled by other exporters and by the first pass.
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
    public static class OrgStructure
    {
        public const string HumanReadableName = "Структура организаций";

        private static class SqlSelectOrgStructure
        {
            /// <summary>
            /// The first branch pairs each relation's parent with its child. The second adds
            /// attribute-7 entries that have no child relation, with null department columns.
            /// Ordering by columns 1 and 4 (org id, then dep id) keeps each organisation's rows
            /// together, and the grouping loop in Export depends on that.
            /// </summary>
            public const string QueryText = @"select do.dictvalid org_id, do.attributeval org_name, do.serverid org_server_name, dp.dictvalid dep_id, dp.attributeval dep_name, dp.serverid dep_server_name from dictvals do, dictvals dp,  dictvalrel dr
where do.dictvalid = dr.dvparent and dp.dictvalid = dr.dvchild and dr.dvparent > 0
union all
select do.dictvalid org_id, do.attributeval org_name, do.serverid org_server_name, null, null, null from dictvals do
where do.attributeid = 7 and not exists (select 1 from dictvalrel dr where dr.dvparent = do.dictvalid)
order by 1, 4";
            public const int OrgId = 0x0;
            public const int OrgName = 0x1;
            public const int OrgServerName = 0x2;
            public const int DepId = 0x3;
            public const int DepName = 0x4;
            public const int DepServerName = 0x5;

            /// <summary>
            /// Selects departments with attribute 6 that have no parent relation, each attached to
            /// the organisation that person rows reference together with it. Distinct removes
            /// repeats caused by several people with the same pair. Its columns sit in the same
            /// positions as in QueryText, so one set of index constants serves both queries.
            /// </summary>
            public const string OrphanDepQueryText = @"select distinct p.orgid, do.attributeval org_name, do.serverid org_server_name, d.dictvalid dep_id, d.attributeval dep_name, d.serverid dep_server_name from dictvals d, person p, dictvals do
where d.attributeid = 6 and not exists (select 1 from dictvalrel dr where dr.dvchild = d.dictvalid) and p.depid = d.dictvalid and do.dictvalid = p.orgid
order by p.orgid, dep_id";

        }

        /// <summary>
        /// Org and department ids marked as needed by other exported data. Both sets are private
        /// and nothing here clears them, so they accumulate over the life of the process.
        /// </summary>
        private static readonly HashSet<int> UsedOrgIdHashSet = new HashSet<int>();
        private static readonly HashSet<int> UsedDepIdHashSet = new HashSet<int>();

        /// <summary>
        /// Records the org id held in column fieldIndex of the caller's row. Empty text is skipped,
        /// and any other text must parse as an integer.
        /// </summary>
        public static void SaveReferentialOrgId(FbDataReader reader, int fieldIndex)
        {
            string orgId = DbHelper.GetNullableValue(reader, fieldIndex).ToString();
            if (orgId != "")
            {
                AddUsedOrgId(int.Parse(orgId));
            }
        }
        private static void AddUsedOrgId(int orgId)
        {
            UsedOrgIdHashSet.Add(orgId);
        }

        private static bool IsOrgIdUsed(int orgId)
        {
            return UsedOrgIdHashSet.Contains(orgId);
        }

        /// <summary>
        /// Same rule as SaveReferentialOrgId, applied to department ids.
        /// </summary>
        public static void SaveReferentialDepId(FbDataReader reader, int fieldIndex)
        {
            string DepId = DbHelper.GetNullableValue(reader, fieldIndex).ToString();
            if (DepId != "")
            {
                AddUsedDepId(int.Parse(DepId));
            }
        }

        private static void AddUsedDepId(int depId)
        {
            UsedDepIdHashSet.Add(depId);
        }

        private static bool IsDepIdUsed(int depId)
        {
            return UsedDepIdHashSet.Contains(depId);
        }

        /// <summary>
        /// Reads the dep id with GetInt32, so callers must rule out a null dep id first. Both call
        /// sites do this with IsDBNull ahead of a short-circuiting &amp;&amp;.
        /// </summary>
        private static bool ExportCheckDep(IEntityExportContext context, FbDataReader reader)
        {
            
            string depserverName = DbHelper.GetNullableValue(reader, SqlSelectOrgStructure.DepServerName).ToString();
            if (IsDepIdUsed(reader.GetInt32(SqlSelectOrgStructure.DepId)) || context.ExportServerNameList.Contains(depserverName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the org id was marked as used, including by the orphan pass of Export, or when
        /// the org's server id text is in the export server list.
        /// </summary>
        private static bool ExportCheckOrg(IEntityExportContext context, FbDataReader reader)
        {
            string serverName = DbHelper.GetNullableValue(reader, SqlSelectOrgStructure.OrgServerName).ToString();
            if (IsOrgIdUsed(reader.GetInt32(SqlSelectOrgStructure.OrgId)) || context.ExportServerNameList.Contains(serverName))
            {
                return true;
            }
            return false;
        }

        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт структуры организаций", VersionConverter.Common.Logger.OperationProgressType.SimpleOperation);

            var xOrglist = new XElement("orgList");

            // Orphan pass. It runs before the main pass because the org ids it records make
            // ExportCheckOrg return true for the same organisations below.
            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectOrgStructure.OrphanDepQueryText;

                using (var reader = command.ExecuteReader())
                {
                    // Grouping state: xOrg is the element being filled, currOrgId is its id, and
                    // haveChild tells whether any department was added to it.
                    XElement xOrg = null;
                    int currOrgId = -1;
                    bool haveChild = false;
                    while (reader.Read())
                    {
                        int orgId = reader.GetInt32(SqlSelectOrgStructure.OrgId);
                        // A new org id closes the previous group. That group is kept, and its id
                        // recorded, only if it received a department; otherwise it is dropped.
                        if (xOrg == null || orgId != currOrgId)
                        {
                            if (haveChild)
                            {
                                xOrglist.Add(xOrg);
                                AddUsedOrgId(currOrgId);
                                haveChild = false;
                            }
                            xOrg = new XElement("org",
                                new XAttribute("name", reader.GetString(SqlSelectOrgStructure.OrgName)),
                                new XAttribute("id", orgId)
                            );
                            currOrgId = orgId;
                        }
                        if (!reader.IsDBNull(SqlSelectOrgStructure.DepId) && ExportCheckDep(context, reader))
                        {
                            var xdep = new XElement("dep",
                                new XAttribute("name", reader.GetString(SqlSelectOrgStructure.DepName)),
                                new XAttribute("id", reader.GetInt32(SqlSelectOrgStructure.DepId))
                            );
                            xOrg.Add(xdep);
                            haveChild = true;
                        }
                    }
                    // Closes the last group, which never meets a change of org id inside the loop.
                    if (haveChild)
                    {
                        xOrglist.Add(xOrg);
                        AddUsedOrgId(currOrgId);
                    }
                }
            }
            context.SaveEntity(ExportEntityType.OrphanDepStructure, xOrglist);

            xOrglist = new XElement("orgList");

            // Example rows (5,10), (5,11), (8,null). Org 5 opens with haveChild taken from
            // ExportCheckOrg, and departments 10 and 11 are added if they pass ExportCheckDep. At
            // org 8, org 5 is added if haveChild is true. Org 8 then depends only on
            // ExportCheckOrg, because its dep id is null.
            XElement xorg = null;
            int currId = -1;

            using (FbCommand command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectOrgStructure.QueryText;

                using (var reader = command.ExecuteReader())
                {
                    bool haveChild = false;
                    while (reader.Read())
                    {
                        int orgId = reader.GetInt32(SqlSelectOrgStructure.OrgId );
                        if(xorg == null || orgId != currId)
                        {
                            if(haveChild) xOrglist.Add(xorg);
                            xorg = new XElement("org",
                                new XAttribute("name", reader.GetString(SqlSelectOrgStructure.OrgName)),
                                new XAttribute("id",   orgId)
                                );
                            // Unlike the orphan pass, an org that passes its own check is written
                            // even with no exported departments. Its id is not added to the used
                            // set here.
                            haveChild = ExportCheckOrg(context, reader);
                            currId = orgId;
                        }
                        // Null dep ids come from the childless-organisation branch of the query.
                        if (!reader.IsDBNull(SqlSelectOrgStructure.DepId) && ExportCheckDep(context, reader))
                        {
                            var xdep = new XElement("dep",
                                new XAttribute("name", reader.GetString(SqlSelectOrgStructure.DepName)),
                                new XAttribute("id", reader.GetInt32(SqlSelectOrgStructure.DepId))
                            );
                            xorg.Add(xdep);
                            haveChild = true;
                        }
                    }
                    if(haveChild) xOrglist.Add(xorg);                   
                }
            }
            context.SaveEntity(ExportEntityType.OrgStructure, xOrglist);
        }
    }
}
