/*
 * Converts the links between a staff profile and existing pass sets between XML passSetDef nodes
 * and rows of staff.profile_pass_sets. GetFromXml and ToXml read and write the same setId
 * attribute, so one profile's links can be exported and read back. Load reads one profile's set
 * ids in ascending order, and Insert adds one link row.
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
    /// Links a profile to an existing pass set (staff.pass_set.setid); the link is kept in XML and
    /// in staff.profile_pass_sets.
    /// </summary>
    public class PassSetDefinition
    {
        public int Id { get; private set; }

        public static PassSetDefinition GetFromXml(XElement passSetDefInfo)
        {
            // Reads only the setId attribute and does not check the element's name.
            return new PassSetDefinition {Id = passSetDefInfo.GetInt("setId")};
        }

        public static IEnumerable<PassSetDefinition> GetFromXml(IEnumerable<XElement> passSetDefList)
        {
            return passSetDefList.Select(GetFromXml);
        }

        public XElement ToXml()
        {
            // Writes the same attribute name that GetFromXml reads, so output from here can be
            // read back.
            return new XElement("passSetDef", new XAttribute("setId", Id));
        }

        /// <summary>
        /// Index of the single column in SqlLoadPassSetDef.
        /// </summary>
        public enum SqlLoadPassSetDefCol { id }
        /// <summary>
        /// Used as the parameter name, so it must match :profileId in the query.
        /// </summary>
        public enum SqlLoadPassSetDefParam { profileId }

        public const string SqlLoadPassSetDef = @"select pps.setid
  from staff.profile_pass_sets pps
 where pps.staff_profile_id = :profileId
 order by pps.setid";

        /// <summary>
        /// Same result convention as Profile.Load: false with null on an exception, true with null
        /// when the profile has no pass sets.
        /// </summary>
        public static Tuple<bool, List<PassSetDefinition>> Load(NpgsqlConnection conn, int profileId)
        {
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = SqlLoadPassSetDef;
                    cmd.Parameters.AddWithValue(SqlLoadPassSetDefParam.profileId.ToString(), profileId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (!reader.HasRows)
                        {
                            // A profile with no linked sets yields null rather than an empty list.
                            return new Tuple<bool, List<PassSetDefinition>>(true, null);
                        }
                        var data = new List<PassSetDefinition>();
                        while (reader.Read())
                        {
                            data.Add(new PassSetDefinition {Id = reader.GetInt32((int) SqlLoadPassSetDefCol.id)});
                        }
                        return new Tuple<bool, List<PassSetDefinition>>(true, data);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged and reported as (false, null), not thrown.
                Logger.LogException(e);
                return new Tuple<bool, List<PassSetDefinition>>(false, null);
            }
        }

        public const string SqlPassSetDefInsert = @"INSERT INTO staff.profile_pass_sets (staff_profile_id, setid)
                                                     VALUES (:PSD_PROFILEID, :PSD_SETID)";

        /// <summary>
        /// The row holds just the two ids; the profile id comes from the caller, not from this
        /// object.
        /// </summary>
        public void Insert(NpgsqlConnection conn, int profileId)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("PSD_PROFILEID", NpgsqlDbType.Integer, profileId);
                cmd.Parameters.AddWithValue("PSD_SETID", NpgsqlDbType.Integer, Id);
                cmd.CommandText = SqlPassSetDefInsert;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
