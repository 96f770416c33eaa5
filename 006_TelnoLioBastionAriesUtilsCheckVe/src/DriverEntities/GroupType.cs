/*
 * Converts a driver's group types between XML nodes and rows of driver.group_types. GetFromXml
 * reads nodes, Load reads one driver's rows ordered by group id, and Insert, Update and Delete
 * each write one row keyed by group id and driver id. Insert and Update share Execute, which binds
 * all three parameters, while Delete binds only the key. The key comparer pairs XML and stored
 * group types by Id, and the full comparer then shows whether a pair's name differs. Load logs its
 * errors and reports them in its tuple; the write methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.Utils;
using Npgsql;
using NpgsqlTypes;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
    /// <summary>
    /// One device group type of a driver, kept in XML and in driver.group_types; rows are keyed by
    /// driver and Id.
    /// </summary>
    public class GroupType
    {
        public int Id { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Builds one group type from the id and name attributes of a single node.
        /// </summary>
        public static GroupType GetFromXml(XElement groupTypeInfo)
        {
            return new GroupType {Id = groupTypeInfo.GetInt("id"), Name = groupTypeInfo.GetString("name")};
        }

        /// <summary>
        /// Select is lazy, so the nodes are read again each time the result is enumerated;
        /// Driver.GetFromXml calls ToList to read them once.
        /// </summary>
        public static IEnumerable<GroupType> GetFromXml(IEnumerable<XElement> groupTypeList)
        {
            return groupTypeList.Select(GetFromXml);
        }

        /// <summary>
        /// Column indexes in the order of the select list in SqlLoadGroupTypes; reordering the
        /// query's columns means reordering this enum.
        /// </summary>
        public enum SqlLoadGroupTypesCol { id, name }
        /// <summary>
        /// The member's name is used as the parameter name, so it must match :driverId in the query
        /// text.
        /// </summary>
        public enum SqlLoadGroupTypesParam { driverId }

        public const string SqlLoadGroupTypes = @"select gt.group_type_id,
       gt.name
  from driver.group_types gt
 where gt.driver_type_id = :driverId
order by gt.group_type_id";

        /// <summary>
        /// Same result convention as DevType.Load: false with null on an exception, true with null
        /// when the driver has no group types.
        /// </summary>
        public static Tuple<bool, List<GroupType>> Load(NpgsqlConnection conn, int driverId)
        {
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = SqlLoadGroupTypes;
                    cmd.Parameters.AddWithValue(SqlLoadGroupTypesParam.driverId.ToString(), driverId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        // A driver with no group types yields null rather than an empty list, so
                        // callers must check for null before using the list.
                        if (!reader.HasRows)
                        {
                            return new Tuple<bool, List<GroupType>>(true, null);
                        }
                        var data = new List<GroupType>();
                        while (reader.Read())
                        {
                            data.Add(new GroupType
                            {
                                Id = reader.GetInt32((int) SqlLoadGroupTypesCol.id),
                                Name = reader.GetString((int) SqlLoadGroupTypesCol.name)
                            });
                        }
                        // Returning inside both using blocks closes the reader and the command
                        // before the caller runs its next query on the same connection.
                        return new Tuple<bool, List<GroupType>>(true, data);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, from the connection, the SQL or reading a column, is logged here
                // and turned into (false, null) instead of being thrown.
                Logger.LogException(e);
                return new Tuple<bool, List<GroupType>>(false, null);
            }
        }

        public const string SqlGroupTypeInsert = @"INSERT INTO driver.group_types (group_type_id, driver_type_id, name)
                                                     VALUES (:GT_ID, :GT_DRIVERID, :GT_NAME)";

        public void Insert(NpgsqlConnection conn, int driverId)
        {
            // Inserting a row that already exists for this driver and id depends on the table's
            // constraints; the row count from ExecuteNonQuery is not checked.
            Execute(conn, driverId, SqlGroupTypeInsert);
        }

        public const string SqlGroupTypeUpdate = @"UPDATE driver.group_types
                                                     SET name = :GT_NAME
                                                     WHERE group_type_id = :GT_ID
                                                       AND driver_type_id = :GT_DRIVERID";

        public void Update(NpgsqlConnection conn, int driverId)
        {
            // An update that matches no row changes nothing and raises no error, because the
            // affected row count is ignored.
            Execute(conn, driverId, SqlGroupTypeUpdate);
        }

        public const string SqlGroupTypeDelete = @"DELETE FROM driver.group_types
                                                     WHERE group_type_id = :GT_ID
                                                       AND driver_type_id = :GT_DRIVERID";

        /// <summary>
        /// Binds only the two key parameters, because SqlGroupTypeDelete uses no name.
        /// </summary>
        public void Delete(NpgsqlConnection conn, int driverId)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("GT_ID", NpgsqlDbType.Integer, Id);
                cmd.Parameters.AddWithValue("GT_DRIVERID", NpgsqlDbType.Integer, driverId);
                cmd.CommandText = SqlGroupTypeDelete;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The parameter names must match the :GT_ placeholders in both the insert and the update
        /// statements.
        /// </summary>
        private void Execute(NpgsqlConnection conn, int driverId, string sql)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("GT_ID", NpgsqlDbType.Integer, Id);
                cmd.Parameters.AddWithValue("GT_DRIVERID", NpgsqlDbType.Integer, driverId);
                cmd.Parameters.AddWithValue("GT_NAME", NpgsqlDbType.Text, Name);
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Matches group types by Id alone.
    /// </summary>
    internal class GroupTypeKeyComparer : IEqualityComparer<GroupType>
    {
        public bool Equals(GroupType x, GroupType y)
        {
            // A null on either side never counts as equal, even when both are null.
            return x != null && y != null && x.Id == y.Id;
        }

        /// <summary>
        /// Hashes the Id alone so that items Equals pairs always fall into the same bucket.
        /// </summary>
        public int GetHashCode(GroupType obj)
        {
            return obj.Id.GetHashCode();
        }
    }

    /// <summary>
    /// Matches group types on every stored field, to spot a renamed group type.
    /// </summary>
    internal class GroupTypeFullComparer : IEqualityComparer<GroupType>
    {
        public bool Equals(GroupType x, GroupType y)
        {
            return x != null && y != null && x.Id == y.Id && x.Name == y.Name;
        }

        public int GetHashCode(GroupType obj)
        {
            // Example: Id 5 gives 17 * 23 + 5 = 396, then 396 * 23 plus the name's hash; a null
            // name is hashed as an empty string.
            var hash = 17;
            hash = hash * 23 + obj.Id.GetHashCode();
            hash = hash * 23 + (obj.Name ?? string.Empty).GetHashCode();
            return hash;
        }
    }
}
