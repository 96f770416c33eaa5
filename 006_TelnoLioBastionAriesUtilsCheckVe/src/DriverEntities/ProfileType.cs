/*
 * Maps driver profile types between XML elements and rows of staff.profile_types, each type owning
 * a list of profiles. Load reads a driver's types and then calls Profile.Load for each one. Insert
 * writes the type, takes its generated key and inserts every child profile under it. Update
 * matches rows by driver and internal id rather than by DbId, so it works on types read from XML.
 * Two comparers match types either by DriverInternalId alone or by every scalar field except DbId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using NpgsqlTypes;
using System.Xml.Linq;
using TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.Utils;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
    public class ProfileType
    {
        /// <summary>
        /// Null when the XML has no profileList element, or when Profile.Load fails or finds no
        /// predefined profiles for this type.
        /// </summary>
        public List<Profile> ProfileList;
        /// <summary>
        /// Null for types read from XML until Insert assigns it from the RETURNING value. Delete
        /// binds it directly.
        /// </summary>
        public int? DbId { get; private set; }
        /// <summary>
        /// Together with the driver id, this identifies the row for Update and is the key used by
        /// ProfileTypeKeyComparer.
        /// </summary>
        public int DriverInternalId { get; }
        public string Name { get; }
        public bool IsNotNull { get; }
        public int PassLinkType { get; }

        public ProfileType(int? dbId, int driverInternalId, string name, bool isNotNull, int passLinkType)
        {
            DbId = dbId;
            DriverInternalId = driverInternalId;
            Name = name;
            IsNotNull = isNotNull;
            PassLinkType = passLinkType;
        }

        /// <summary>
        /// DbId starts as null, and the child profiles are parsed through Profile.GetFromXml, which
        /// in turn parses their pass set definitions.
        /// </summary>
        public static ProfileType GetFromXml(XElement profileTypeInfo)
        {
            var result = new ProfileType(null, profileTypeInfo.GetInt("driverInternalId"), profileTypeInfo.GetString("name"), profileTypeInfo.GetBool("isNotNull"), profileTypeInfo.GetInt("passLinkType"));

            var profilesList = profileTypeInfo.Element("profileList");
            if (profilesList != null)
                result.ProfileList = Profile.GetFromXml(profilesList.Elements()).ToList();
            return result;
        }

        public static IEnumerable<ProfileType> GetFromXml(IEnumerable<XElement> profileTypeInfo)
        {
            return profileTypeInfo.Select(GetFromXml);
        }

        /// <summary>
        /// An empty or null ProfileList writes no profileList element, so the list reads back as
        /// null.
        /// </summary>
        public XElement ToXml()
        {
            var profileTypeXml = new XElement("profileType", 
                new XAttribute("driverInternalId", DriverInternalId),
                new XAttribute("name", Name),
                new XAttribute("isNotNull", IsNotNull),
                new XAttribute("passLinkType", PassLinkType));
            if (ProfileList != null && ProfileList.Count > 0)
            {
                profileTypeXml.Add(new XElement("profileList",
                    ProfileList.Select(x => x.ToXml())));
            }

            return profileTypeXml;
        }

        /// <summary>
        /// Ordinals follow the select list of SqlLoadProfileType: 0 is the key, 1 is internal_id, 2
        /// is name, 3 is is_not_null and 4 is pass_link_type.
        /// </summary>
        public enum SqlLoadProfileTypeCol
        {
            id,
            driverInternalId,
            name,
            isNotNull,
            passLinkType
        }

        public enum SqlLoadProfileTypeParam
        {
            driverId
        }

        public const string SqlLoadProfileType =
            @"select pt.staff_profile_type_id,
       pt.internal_id,
       pt.name,
       pt.is_not_null,
       pt.pass_link_type
  from staff.profile_types pt
 where pt.driver_type_id = :driverId
order by pt.staff_profile_type_id";

        /// <summary>
        /// Returns (true, null) when the driver has no types, (true, list) otherwise, and (false,
        /// null) after logging an exception. An exception inside a nested Profile.Load is caught
        /// there and does not fail this call.
        /// </summary>
        public static Tuple<bool, List<ProfileType>> Load(NpgsqlConnection conn, int driverId)
        {
            try
            {
                var data = new List<ProfileType>();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = SqlLoadProfileType;
                    cmd.Parameters.AddWithValue(SqlLoadProfileTypeParam.driverId.ToString(), driverId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (!reader.HasRows)
                        {
                            return new Tuple<bool, List<ProfileType>>(true, null);
                        }
                        while (reader.Read())
                        {
                            data.Add(new ProfileType(dbId: reader.GetInt32((int) SqlLoadProfileTypeCol.id),
                                driverInternalId: reader.GetInt32((int) SqlLoadProfileTypeCol.driverInternalId),
                                name: reader.GetString((int) SqlLoadProfileTypeCol.name),
                                isNotNull: reader.GetBoolean((int) SqlLoadProfileTypeCol.isNotNull),
                                passLinkType: reader.GetInt32((int) SqlLoadProfileTypeCol.passLinkType)));
                        }
                    }
                }

                // Child profiles are loaded only after the reader is closed, because Profile.Load
                // runs its own commands on this connection.
                foreach (var profileType in data)
                {
                    var result = Profile.Load(conn, profileType.DbId.Value);
                    if (result.Item1)
                        profileType.ProfileList = result.Item2;
                }
                return new Tuple<bool, List<ProfileType>>(true, data);
            }

            catch (Exception e)
            {
                Logger.LogException(e);
                return new Tuple<bool, List<ProfileType>>(false, null);
            }
        }


        public const string SqlProfileTypeInsertTemplate = @"INSERT INTO staff.profile_types ( {0} ) 
                                                                    VALUES ( {1} )
                                                             RETURNING staff_profile_type_id";

        /// <summary>
        /// The profile type row must exist before its profiles, because each Profile.Insert
        /// receives the new DbId as staff_profile_type_id. The profiles in turn insert their pass
        /// set definitions and pass links.
        /// </summary>
        public void Insert(NpgsqlConnection conn, int driverId)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                var fieldParameters = ConvertInfoToFields(cmd, driverId);
                cmd.CommandText = String.Format(SqlProfileTypeInsertTemplate, string.Join(", ", fieldParameters.Keys),
                    string.Join(", ", fieldParameters.Values.Select(x => ":" + x.ParameterName)));
                
                // The RETURNING clause makes ExecuteScalar yield the new key. The cast to int
                // assumes an integer column.
                DbId = (int) cmd.ExecuteScalar();
            }

            if (ProfileList != null && ProfileList.Count > 0)
            {
                ProfileList.ForEach(x=>x.Insert(conn, DbId.Value));
            }
        }

        /// <summary>
        /// Rows are identified by internal_id and driver_type_id, not by staff_profile_type_id, so
        /// a type read from XML with a null DbId can still update its stored row. Profiles are not
        /// updated here.
        /// </summary>
        public const string SqlProfileTypeUpdate = @"UPDATE staff.profile_types
                                                     SET name = :PT_NAME,
                                                         is_not_null = :IS_NOT_NULL,
                                                         pass_link_type = :PT_PASS_LINK_TYPE
                                                     WHERE internal_id = :PT_DRIVERINTERNAL_ID 
                                                       AND driver_type_id = :PT_DRIVERID";

        public void Update(NpgsqlConnection conn, int driverId)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("PT_DRIVERINTERNAL_ID", NpgsqlDbType.Integer, DriverInternalId);
                cmd.Parameters.AddWithValue("PT_NAME", NpgsqlDbType.Text, Name);
                cmd.Parameters.AddWithValue("IS_NOT_NULL", NpgsqlDbType.Boolean, IsNotNull);
                cmd.Parameters.AddWithValue("PT_PASS_LINK_TYPE", NpgsqlDbType.Integer, PassLinkType);
                cmd.Parameters.AddWithValue("PT_DRIVERID", NpgsqlDbType.Integer, driverId);
                cmd.CommandText = SqlProfileTypeUpdate;
                cmd.ExecuteNonQuery();
            }
        }

        public const string SqlProfileTypeDelete = @"DELETE FROM staff.profile_types
                                                     WHERE staff_profile_type_id = :PT_ID";
        
        /// <summary>
        /// Deletes by DbId, so the type must have been loaded or inserted first. The driverId
        /// argument is not used.
        /// </summary>
        public void Delete(NpgsqlConnection conn, int driverId)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("PT_ID", NpgsqlDbType.Integer, DbId);   
                cmd.CommandText = SqlProfileTypeDelete;
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Adds the parameters to cmd as a side effect and returns them keyed by column name. The
        /// same parameter names are the placeholders in SqlProfileTypeUpdate, although Update binds
        /// its own.
        /// </summary>
        private Dictionary<string, NpgsqlParameter> ConvertInfoToFields(NpgsqlCommand cmd, int driverId)
        {   
            var result = new Dictionary<string, NpgsqlParameter>();
            // PT_ID is bound only for a known key. Without it, the insert omits
            // staff_profile_type_id and the database generates it.
            if (DbId != null)
            {
                result[@"staff_profile_type_id"] =
                    cmd.Parameters.AddWithValue("PT_ID", NpgsqlDbType.Integer, DbId.Value);
            }

            result[@"internal_id"] =
                cmd.Parameters.AddWithValue("PT_DRIVERINTERNAL_ID", NpgsqlDbType.Integer, DriverInternalId);

            result[@"name"] = cmd.Parameters.AddWithValue("PT_NAME", NpgsqlDbType.Text, Name);

            result[@"is_not_null"] = cmd.Parameters.AddWithValue("IS_NOT_NULL", NpgsqlDbType.Boolean, IsNotNull);
            
            result[@"pass_link_type"] =
                cmd.Parameters.AddWithValue("PT_PASS_LINK_TYPE", NpgsqlDbType.Integer, PassLinkType);
            
            result[@"driver_type_id"] =
                cmd.Parameters.AddWithValue("PT_DRIVERID", NpgsqlDbType.Integer, driverId);

            return result;
        }
    }

    /// <summary>
    /// Types with the same DriverInternalId count as the same key. The nullable comparison makes
    /// two null references equal.
    /// </summary>
    class ProfileTypeKeyComparer : IEqualityComparer<ProfileType>
    {
        public bool Equals(ProfileType x, ProfileType y)
        {
            return x?.DriverInternalId == y?.DriverInternalId;
        }

        public int GetHashCode(ProfileType obj)
        {
            return obj.DriverInternalId.GetHashCode();
        }
    }

    /// <summary>
    /// Compares every scalar field except DbId and returns false if either side is null. Name must
    /// be non-null for GetHashCode.
    /// </summary>
    class ProfileTypeFullComparer : IEqualityComparer<ProfileType>
    {
        public bool Equals(ProfileType x, ProfileType y)
        {
            return x != null && y != null && x.DriverInternalId == y.DriverInternalId && x.IsNotNull == y.IsNotNull && x.Name == y.Name && x.PassLinkType == y.PassLinkType;
        }

        public int GetHashCode(ProfileType obj)
        {
            // Folds the four fields in the same order as Equals, using 17 as the seed and 23 as
            // the multiplier.
            var hash = 17;
            hash = hash * 23 + obj.DriverInternalId.GetHashCode();
            hash = hash * 23 + obj.IsNotNull.GetHashCode();
            hash = hash * 23 + obj.Name.GetHashCode();
            hash = hash * 23 + obj.PassLinkType.GetHashCode();
            return hash;
        }
    }
}
