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
    /// One driver description: the driver.driver_types row with its group types, device types and
    /// profile types, as read from a .ddt file or from the database.
    /// </summary>
    public class Driver
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public string Version { get; private set; }
        public List<DevType> DevTypeList;
        public List<GroupType> GroupTypeList;
        public List<ProfileType> ProfileTypeList;

        /// <summary>
        /// Reads the root node of a .ddt file: its id, name and version attributes and the
        /// devTypeList, groupTypeList and profileTypeList nodes; a missing list node leaves its
        /// list null.
        /// </summary>
        public static Driver GetFromXml(XElement driverInfo)
        {
            var driver = new Driver
            {
                Id = driverInfo.GetInt("id"),
                Name = driverInfo.GetString("name"),
                Version = driverInfo.GetString("version")
            };

            var devTypeNode = driverInfo.Element("devTypeList");
            if (devTypeNode != null)
                driver.DevTypeList = DevType.GetFromXml(devTypeNode.Elements()).ToList();

            var groupTypeNode = driverInfo.Element("groupTypeList");
            if (groupTypeNode != null)
                driver.GroupTypeList = GroupType.GetFromXml(groupTypeNode.Elements()).ToList();

            var profileTypeNode = driverInfo.Element("profileTypeList");
            if (profileTypeNode != null)
                driver.ProfileTypeList = ProfileType.GetFromXml(profileTypeNode.Elements()).ToList();

            return driver;
        }

        public enum SqlLoadDriversCol { id, name, version }

        public const string SqlLoadDrivers = @"select d.driver_type_id,
       d.name,
       d.version
  from driver.driver_types d
order by d.driver_type_id";

        /// <summary>
        /// Item1 is false only when the driver query throws; Item2 is null when no driver is
        /// stored. A child list that fails to load stays null, as in DevType.Load.
        /// </summary>
        public static Tuple<bool, List<Driver>> Load(NpgsqlConnection conn)
        {
            try
            {
                var data = new List<Driver>();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = SqlLoadDrivers;
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (!reader.HasRows)
                        {
                            return new Tuple<bool, List<Driver>>(true, null);
                        }
                        while (reader.Read())
                        {
                            data.Add(new Driver
                            {
                                Id = reader.GetInt32((int) SqlLoadDriversCol.id),
                                Name = reader.GetString((int) SqlLoadDriversCol.name),
                                Version = reader.GetString((int) SqlLoadDriversCol.version)
                            });
                        }
                    }
                }

                // Child lists are queried after the reader is closed, since the connection cannot
                // run a second command while a reader is open.
                foreach (var driver in data)
                {
                    var devTypeData = DevType.Load(conn, driver.Id);
                    if (devTypeData.Item1)
                        driver.DevTypeList = devTypeData.Item2;

                    var groupTypeData = GroupType.Load(conn, driver.Id);
                    if (groupTypeData.Item1)
                        driver.GroupTypeList = groupTypeData.Item2;

                    var profileTypeData = ProfileType.Load(conn, driver.Id);
                    if (profileTypeData.Item1)
                        driver.ProfileTypeList = profileTypeData.Item2;
                }

                return new Tuple<bool, List<Driver>>(true, data);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return new Tuple<bool, List<Driver>>(false, null);
            }
        }

        public const string SqlDriverInsert = @"INSERT INTO driver.driver_types (driver_type_id, name, version)
                                                     VALUES (:DRIVERID, :DRIVERNAME, :DRIVERVERSION)";

        /// <summary>
        /// Writes the driver row, then its group types, device types and profile types.
        /// </summary>
        public void Insert(NpgsqlConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                ConvertToFields(cmd);
                cmd.CommandText = SqlDriverInsert;
                cmd.ExecuteNonQuery();
            }

            if (GroupTypeList != null && GroupTypeList.Count > 0)
                GroupTypeList.ForEach(x => x.Insert(conn, Id));
            if (DevTypeList != null && DevTypeList.Count > 0)
                DevTypeList.ForEach(x => x.Insert(conn, Id));
            if (ProfileTypeList != null && ProfileTypeList.Count > 0)
                ProfileTypeList.ForEach(x => x.Insert(conn, Id));
        }

        public const string SqlDriverUpdate = @"UPDATE driver.driver_types
                                                     SET name = :DRIVERNAME,
                                                         version = :DRIVERVERSION
                                                     WHERE driver_type_id = :DRIVERID";

        /// <summary>
        /// Rewrites the driver row only; the child lists are synced by DriverInfoUpdater.
        /// </summary>
        public void Update(NpgsqlConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                ConvertToFields(cmd);
                cmd.CommandText = SqlDriverUpdate;
                cmd.ExecuteNonQuery();
            }
        }

        private void ConvertToFields(NpgsqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("DRIVERID", NpgsqlDbType.Integer, Id);
            cmd.Parameters.AddWithValue("DRIVERNAME", NpgsqlDbType.Text, Name);
            cmd.Parameters.AddWithValue("DRIVERVERSION", NpgsqlDbType.Text, Version);
        }
    }

    /// <summary>
    /// Matches drivers by Id alone, to pair a stored driver with its description file.
    /// </summary>
    internal class DriverKeyComparer : IEqualityComparer<Driver>
    {
        public bool Equals(Driver x, Driver y)
        {
            return x != null && y != null && x.Id == y.Id;
        }

        public int GetHashCode(Driver obj)
        {
            return obj.Id.GetHashCode();
        }
    }

    /// <summary>
    /// Compares the fields of the driver row itself; the child lists are compared separately.
    /// </summary>
    internal class DriverFullComparer : IEqualityComparer<Driver>
    {
        public bool Equals(Driver x, Driver y)
        {
            return x != null && y != null && x.Id == y.Id && x.Name == y.Name && x.Version == y.Version;
        }

        public int GetHashCode(Driver obj)
        {
            var hash = 17;
            hash = hash * 23 + obj.Id.GetHashCode();
            hash = hash * 23 + (obj.Name ?? string.Empty).GetHashCode();
            hash = hash * 23 + (obj.Version ?? string.Empty).GetHashCode();
            return hash;
        }
    }
}
