/*
 * Maps staff profiles between XML elements and rows of staff.profiles in PostgreSQL. Each profile
 * carries an optional list of pass set definitions. Reading goes through GetFromXml or Load, and
 * Load fills PassSetDefList with PassSetDefinition.Load after the profile rows are read. Writing
 * goes through ToXml, Insert, Update or SetNotPredefined, and Insert and Update share
 * ConvertInfoToFields to bind their parameters. Insert stores the generated key in DbId, which the
 * child pass set rows and pass links then use. Two comparers match profiles either by name alone
 * or by name, description and predefined flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Policy;
using System.Xml.Linq;
using Npgsql;
using NpgsqlTypes;
using TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.Utils;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
    public class Profile
    {
        /// <summary>
        /// Stays null when the XML has no passSetDefList element or when loading the pass set
        /// definitions fails, so readers must check for null as well as for empty.
        /// </summary>
        public List<PassSetDefinition> PassSetDefList;
        /// <summary>
        /// Null for profiles read from XML until Insert sets it from the RETURNING value. Update
        /// and SetNotPredefined need it to be set.
        /// </summary>
        public int? DbId { get; private set; }
        public string Name { get; }
        public string Description { get; }
        public bool IsPredefined { get; }

        public Profile(int? dbId, string name, string description, bool isPredefined)
        {
            DbId = dbId;
            Name = name;
            Description = description;
            IsPredefined = isPredefined;
        }

        public static Profile GetFromXml(XElement profileInfo)
        {
            var result = new Profile(name: profileInfo.GetString("name"), description: profileInfo.GetString("description"),
                isPredefined: profileInfo.GetBool("predefined"), dbId: null);

            var passSetDefNode = profileInfo.Element("passSetDefList");
            // When the child element is missing, the list stays null rather than becoming empty.
            // ToXml omits an empty list, so an empty list also reads back as null.
            if (passSetDefNode != null) result.PassSetDefList = PassSetDefinition.GetFromXml(passSetDefNode.Elements()).ToList();
            return result;
        }

        public static IEnumerable<Profile> GetFromXml(IEnumerable<XElement> profileInfo)
        {
            return profileInfo.Select(GetFromXml);
        }


        /// <summary>
        /// Bool attributes are written in XML form, "true" or "false", which GetBool is expected to
        /// read back.
        /// </summary>
        public XElement ToXml()
        {
            var profileXml = new XElement("profile",
                new XAttribute("name", Name),
                new XAttribute("description", Description),
                new XAttribute("predefined", IsPredefined));
            if (PassSetDefList != null && PassSetDefList.Count > 0)
            {
                profileXml.Add(new XElement("passSetDefList",
                    PassSetDefList.Select(x => x.ToXml())));
            }

            return profileXml;
        }

        /// <summary>
        /// Ordinals match the column order of SqlLoadProfile: staff_profile_id is 0, name is 1,
        /// description is 2.
        /// </summary>
        public enum SqlLoadProfileCol
        {
            id,
            name,
            description,
        }

        public enum SqlLoadProfileParam
        {
            profileTypeId
        }

        /// <summary>
        /// Selects only predefined profiles of one profile type, ordered by key, so Load never
        /// returns non-predefined rows.
        /// </summary>
        public const string SqlLoadProfile =
            @"select p.staff_profile_id, p.name, p.description
  from staff.profiles p
 where p.staff_profile_type_id = :profileTypeId
   and p.predifined
 order by p.staff_profile_id";

        /// <summary>
        /// Returns (true, list) on success and (false, null) after logging any exception. When
        /// there are no rows it returns (true, null), so success does not guarantee a list.
        /// </summary>
        public static Tuple<bool, List<Profile>> Load(NpgsqlConnection conn, int profileTypeId)
        {
            try
            {
                var data = new List<Profile>();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = SqlLoadProfile;
                    cmd.Parameters.AddWithValue(SqlLoadProfileParam.profileTypeId.ToString(), profileTypeId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (!reader.HasRows)
                        {
                            return new Tuple<bool, List<Profile>>(true, null);
                        }
                        while (reader.Read())
                        {
                            // A NULL description becomes "", which keeps the comparers and ToXml
                            // from receiving null. IsPredefined is forced to true because the
                            // query filters on it.
                            data.Add(new Profile(dbId: reader.GetInt32((int) SqlLoadProfileCol.id), name: reader.GetString((int) SqlLoadProfileCol.name),
                                description: reader.IsDBNull((int)SqlLoadProfileCol.description) ? "" : reader.GetString((int) SqlLoadProfileCol.description),
                                isPredefined: true));
                        }
                    }
                }

                // The child loads run only after the reader is disposed, because they issue new
                // commands on the same connection. A failed child load leaves that profile's list
                // null but does not fail the whole call.
                foreach (var profile in data)
                {
                    var result = PassSetDefinition.Load(conn, profile.DbId.Value);
                    if (result.Item1)
                        profile.PassSetDefList = result.Item2;
                }

                return new Tuple<bool, List<Profile>>(true, data);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return new Tuple<bool, List<Profile>>(false, null);
            }
        }


        /// <summary>
        /// {0} receives the column names and {1} the matching ":PARAM" placeholders, both built
        /// from the dictionary returned by ConvertInfoToFields.
        /// </summary>
        public const string SqlProfileInsertTemplate = @"INSERT INTO staff.profiles ( {0} ) 
                                                                    VALUES ( {1} )
                                                             RETURNING staff_profile_id";


        /// <summary>
        /// Links every pass whose type matches the set, whose kind matches it (a set kind of 0
        /// accepts any kind) and whose cardstatus is 0, 1 or 2. Passes already held by any profile
        /// of the same profile type are skipped, and duplicate pairs are ignored through ON
        /// CONFLICT.
        /// </summary>
        public const string SqlSetNewProfileForPassSet = @"insert into staff.profile_passes (staff_profile_id, pass_id)
select :pProfileId, p.passid
  from staff.pass p, staff.pass_set ps
 where ps.visible = 1
   and ps.setid = :pSetId
   and ps.passtype = p.passtype
   and p.cardstatus in (0, 1, 2)
   and (ps.passkindid = 0 or ps.passkindid = p.passkindid)
   and not exists
 (select 1
          from staff.profile_passes pp2,
               staff.profiles       p2,
               staff.profiles       p3
         where p3.staff_profile_id = :pProfileId
           and p2.staff_profile_type_id = p3.staff_profile_type_id
           and pp2.staff_profile_id = p2.staff_profile_id
           and pp2.pass_id = p.passid)
  on conflict (staff_profile_id, pass_id) do nothing";
        
        /// <summary>
        /// The profile row is inserted first to obtain DbId. Each pass set definition is then
        /// inserted under that key, and the matching passes are linked to the new profile.
        /// </summary>
        public void Insert(NpgsqlConnection conn, int profileTypeId)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                var fieldParameters = ConvertInfoToFields(cmd, profileTypeId);
                // Example with DbId null: the columns are "name, description, predifined,
                // staff_profile_type_id" and the values are ":PRF_NAME, :PRF_DESCRIPTION,
                // :PRF_PREDIFINED, :PRF_PROFILETYPE". The Keys and Values of one dictionary
                // enumerate in matching order.
                cmd.CommandText = String.Format(SqlProfileInsertTemplate, string.Join(", ", fieldParameters.Keys),
                    string.Join(", ", fieldParameters.Values.Select(x => ":" + x.ParameterName)));
                
                DbId = (int) cmd.ExecuteScalar();
            }

            if (PassSetDefList == null) return;
            foreach (var passSetDef in PassSetDefList)
            {
                // This call runs before the link command, which reads passSetDef.Id for pSetId.
                passSetDef.Insert(conn, DbId.Value);

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = SqlSetNewProfileForPassSet;
                    cmd.Parameters.AddWithValue("pProfileId", NpgsqlDbType.Integer, DbId.Value);
                    cmd.Parameters.AddWithValue("pSetId", NpgsqlDbType.Integer, passSetDef.Id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public const string SqlProfileUpdate = @"UPDATE staff.profiles
                                                     SET name = :PRF_NAME,
                                                         description = :PRF_DESCRIPTION,
                                                         staff_profile_type_id = :PRF_PROFILETYPE,
                                                         predifined = :PRF_PREDIFINED
                                                     WHERE staff_profile_id = :PRF_ID";

        /// <summary>
        /// Rewrites name, description, type and predefined flag by key. ConvertInfoToFields adds
        /// PRF_ID only when DbId is set, so the profile must have been loaded or inserted first.
        /// Pass set definitions are not touched.
        /// </summary>
        public void Update(NpgsqlConnection conn, int profileTypeId)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = SqlProfileUpdate;
                ConvertInfoToFields(cmd, profileTypeId);
                cmd.ExecuteNonQuery();
            }
        }

        public const string SqlProfileSetUnPredefined = @"UPDATE staff.profiles
                                                     SET predifined = false
                                                     WHERE staff_profile_id = :PRF_ID";
        
        /// <summary>
        /// Clears only the predefined flag in the database. The in-memory IsPredefined stays
        /// unchanged.
        /// </summary>
        public void SetNotPredefined(NpgsqlConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("PRF_ID", NpgsqlDbType.Integer, DbId.Value);   
                cmd.CommandText = SqlProfileSetUnPredefined;
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Adds the parameters to cmd as a side effect and returns them keyed by column name. The
        /// same names serve both the INSERT template and SqlProfileUpdate.
        /// </summary>
        private Dictionary<string, NpgsqlParameter> ConvertInfoToFields(NpgsqlCommand cmd, int profileTypeId)
        {   
            var result = new Dictionary<string, NpgsqlParameter>();
            // With DbId set, Insert writes the key explicitly; without it, the database generates
            // the key.
            if (DbId != null)
            {
                result[@"staff_profile_id"] =
                    cmd.Parameters.AddWithValue("PRF_ID", NpgsqlDbType.Integer, DbId.Value);
            }

            result[@"name"] = cmd.Parameters.AddWithValue("PRF_NAME", NpgsqlDbType.Text, Name);

            result[@"description"] = cmd.Parameters.AddWithValue("PRF_DESCRIPTION", NpgsqlDbType.Text, Description);
            
            result[@"predifined"] = cmd.Parameters.AddWithValue("PRF_PREDIFINED", NpgsqlDbType.Boolean, IsPredefined);
            
            result[@"staff_profile_type_id"] =
                cmd.Parameters.AddWithValue("PRF_PROFILETYPE", NpgsqlDbType.Integer, profileTypeId);
            
            return result;
        }
    }

    /// <summary>
    /// Treats profiles with the same Name as one key. Two nulls compare equal because null == null,
    /// and GetHashCode requires a non-null Name.
    /// </summary>
    class ProfileKeyComparer : IEqualityComparer<Profile>
    {
        public bool Equals(Profile x, Profile y)
        {
            return x?.Name == y?.Name;
        }

        public int GetHashCode(Profile obj)
        {
            return obj.Name.GetHashCode();
        }
    }

    /// <summary>
    /// Unlike the key comparer, returns false when either side is null. Every compared field must
    /// be non-null for GetHashCode.
    /// </summary>
    class ProfileFullComparer : IEqualityComparer<Profile>
    {
        public bool Equals(Profile x, Profile y)
        {
            return x != null && y != null && x.Name == y.Name && x.Description == y.Description && x.IsPredefined == y.IsPredefined;
        }

        public int GetHashCode(Profile obj)
        {
            // Combines the field hashes with the usual 17/23 scheme, so profiles that are equal
            // under Equals always produce the same hash.
            var hash = 17;
            hash = hash * 23 + obj.Name.GetHashCode();
            hash = hash * 23 + obj.Description.GetHashCode();
            hash = hash * 23 + obj.IsPredefined.GetHashCode();
            return hash;
        }
    }
}
