/*
 * Maps a device menu item between an XML menuItem element, an in-memory object and a row of
 * driver.device_menu in PostgreSQL through Npgsql. GetFromXml fills in defaults for missing
 * attributes, and ToXml leaves out values equal to those defaults unless asked to write them. Load
 * reads every row for a driver and device type. Insert, Update and Delete each build one command,
 * and Insert and Update share ConvertToFields to bind every column. DbId ties an object to its
 * row: Insert sets it from the generated key, and Update and Delete find the row by it alone.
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
    public class DeviceMenu
    {
        /// <summary>
        /// Holds the device_menu_id key. It stays 0 for items built from XML until Insert assigns
        /// it, and Update and Delete target rows only by this value.
        /// </summary>
        public int DbId { get; private set; }

        public int ItemOrder { get; private set; }

        public bool IsDefaultAction { get; private set; }

        public string AllowedStates { get; private set; }

        public VerifyType VerifyType { get; private set; }

        /// <summary>
        /// This is the only property with a public setter. ActionNotSet (-1) marks it as absent,
        /// and in that case ToXml leaves actionCode out.
        /// </summary>
        public int ActionCode { get; set; }

        public bool LineBefore { get; private set; }

        public string Caption { get; private set; }

        public const int ActionNotSet = -1;

        /// <summary>
        /// Columns are read by position, so their order here must match SqlLoadMenuCol: action_code
        /// is 0, device_menu_id is 1, and so on up to default_action at 7. Parameters bind as
        /// :driverId and :devType, the names of the SqlLoadMenuParam members.
        /// </summary>
        public const string SqlLoadMenu = "select dmd.action_code,\r\n       dmd.device_menu_id,\r\n       dmd.menu_order,\r\n       dmd.has_line_before,\r\n       dmd.caption,\r\n       dmd.verify_type,\r\n       dmd.allowed_states,\r\n       dmd.default_action\r\n  from driver.device_menu dmd\r\n where dmd.driver_type_id = :driverId\r\n   and dmd.device_type_id = :devType\r\norder by dmd.action_code";

        /// <summary>
        /// Gives the ordinal of each selected column. definitionId names device_menu_id.
        /// </summary>
        public enum SqlLoadMenuCol
        {
            actionCode,
            definitionId,
            itemOrder,
            lineBefore,
            caption,
            verifyType,
            allowedStates,
            defaultAction
        }

        public enum SqlLoadMenuParam
        {
            driverId,
            devType,
            parentId
        }

        /// <summary>
        /// {0} receives the column list and {1} the matching :parameter list. RETURNING hands the
        /// new key back for Insert to read with ExecuteScalar.
        /// </summary>
        public const string SqlMenuInsertTemplate = "INSERT INTO driver.device_menu ( {0} ) \r\n                                                            VALUES ( {1} )\r\n                                                        RETURNING device_menu_id";

        /// <summary>
        /// {0} receives comma-separated column = :parameter pairs. DEFINITIONID is added
        /// separately, from DbId.
        /// </summary>
        public const string SqlMenuUpdateTemplate = "UPDATE driver.device_menu\r\n                                                            SET     {0}\r\n                                                            WHERE  device_menu_id = :DEFINITIONID";

        public const string SqlMenuDelete = "DELETE FROM driver.device_menu\r\n                                                            WHERE  device_menu_id = :DEFINITIONID";

        /// <summary>
        /// This is the stored allowed_states value for no state restriction. In XML it appears as
        /// notSet or as a missing attribute.
        /// </summary>
        public const string AllStates = "-1";

        /// <summary>
        /// itemOrder is passed in rather than read from XML. Boolean attributes go through
        /// bool.Parse, so any text other than true or false, in any case, throws FormatException.
        /// verifyType accepts allowedStates in any case, or else an integer cast straight to
        /// VerifyType; a missing attribute also means AllowedStates. For example,
        /// allowedStates="NotSet", an empty value or no attribute all store "-1".
        /// </summary>
        public static DeviceMenu GetFromXml(XElement description, int itemOrder)
        {
            DeviceMenu dm = new DeviceMenu
            {
                ActionCode = description.GetInt("actionCode")
            };
            var caption = description.Attribute("caption");
            // A missing caption becomes the empty string, as a NULL caption does in Load.
            dm.Caption = caption?.Value ?? "";
            
            var lb = description.Attribute("lineBefore");
            dm.LineBefore = lb != null && bool.Parse(lb.Value);
            
            var da = description.Attribute("defaultAction");
            dm.IsDefaultAction = da != null && bool.Parse(da.Value);
            
            dm.ItemOrder = itemOrder;
            
            var vt = description.Attribute("verifyType");
            dm.VerifyType = vt != null
                ? vt.Value.Equals("ALLOWEDSTATES", System.StringComparison.OrdinalIgnoreCase) ? VerifyType.AllowedStates : (VerifyType)int.Parse(vt.Value)
                : VerifyType.AllowedStates;

            var allowedStates = description.Attribute("allowedStates");
            if (string.IsNullOrEmpty(allowedStates?.Value) || allowedStates.Value.Equals("notset", System.StringComparison.OrdinalIgnoreCase))
            {
                dm.AllowedStates = AllStates;
            }
            else
            {
                dm.AllowedStates = allowedStates.Value;
            }
            return dm;
        }

        /// <summary>
        /// Select with this method group binds to GetFromXml(XElement, int) through the indexed
        /// overload, so ItemOrder becomes each element's zero-based position: the third menuItem
        /// gets 2. Parsing is deferred until the result is enumerated.
        /// </summary>
        public static IEnumerable<DeviceMenu> GetFromXml(IEnumerable<XElement> deviceMenuList) => deviceMenuList.Select(GetFromXml);

        /// <summary>
        /// Attributes are skipped when they equal the GetFromXml defaults, unless withDefaults is
        /// true. ItemOrder and DbId are never written; on reading, ItemOrder comes back from the
        /// element's position. verifyType and allowedStates are written together whenever either
        /// one differs from its default, and a non-default VerifyType is written as its integer.
        /// </summary>
        public XElement ToXml(bool withDefaults = false)
        {
            var menuElement = new XElement("menuItem");

            if (withDefaults || !string.IsNullOrEmpty(Caption))
            {
                menuElement.SetAttributeValue("caption", Caption);
            }

            if (withDefaults || LineBefore)
            {
                menuElement.SetAttributeValue("lineBefore", LineBefore);
            }

            if (withDefaults || ActionCode != ActionNotSet)
            {
                menuElement.SetAttributeValue("actionCode", ActionCode);
            }

            if (withDefaults || VerifyType != VerifyType.AllowedStates || AllowedStates != AllStates)
            {
                if (VerifyType == VerifyType.AllowedStates)
                {
                    menuElement.SetAttributeValue("verifyType", "allowedStates");
                }
                else
                {
                    menuElement.SetAttributeValue("verifyType", (int)VerifyType);
                }
                    
                // AllStates is written as notSet, which GetFromXml compares case-insensitively and
                // maps back to "-1".
                menuElement.SetAttributeValue("allowedStates", AllowedStates == AllStates ? "notSet" : AllowedStates);
            }


            if (withDefaults || IsDefaultAction)
            {
                menuElement.SetAttributeValue("defaultAction", IsDefaultAction);
            }

            return menuElement;
        }

        /// <summary>
        /// Returns (true, list) on success, (true, null) when no row matches, and (false, null)
        /// after logging any exception from running or reading the query, such as a NULL read with
        /// GetInt32 or GetBoolean. Rows come back ordered by action_code, not by menu_order.
        /// </summary>
        public static Tuple<bool, List<DeviceMenu>> Load(NpgsqlConnection conn, int driverId, int devType)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = SqlLoadMenu;
                cmd.Parameters.AddWithValue(SqlLoadMenuParam.driverId.ToString(), driverId);
                cmd.Parameters.AddWithValue(SqlLoadMenuParam.devType.ToString(), devType);

                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Callers get a null list here, not an empty one.
                        if (!reader.HasRows)
                        {
                            return new Tuple<bool, List<DeviceMenu>>(true, null);
                        }
                        List<DeviceMenu> list = new List<DeviceMenu>();
                        while (reader.Read())
                        {
                            DeviceMenu dm = new DeviceMenu
                            {
                                ItemOrder = reader.GetInt32((int)SqlLoadMenuCol.itemOrder),
                                DbId = reader.GetInt32((int)SqlLoadMenuCol.definitionId),
                                ActionCode = reader.GetInt32((int)SqlLoadMenuCol.actionCode),
                                VerifyType = (VerifyType) reader.GetInt32((int) SqlLoadMenuCol.verifyType),
                                IsDefaultAction = reader.GetBoolean((int)SqlLoadMenuCol.defaultAction),
                                LineBefore = reader.GetBoolean((int)SqlLoadMenuCol.lineBefore),
                                Caption = !reader.IsDBNull((int)SqlLoadMenuCol.caption) ? reader.GetString((int)SqlLoadMenuCol.caption) : ""
                            };
                            // Unlike a NULL caption, a NULL here is not replaced, so AllowedStates
                            // does not become AllStates.
                            if (!reader.IsDBNull((int)SqlLoadMenuCol.allowedStates))
                            {
                                dm.AllowedStates = reader.GetString((int)SqlLoadMenuCol.allowedStates);
                            }
                            list.Add(dm);
                        }
                        return new Tuple<bool, List<DeviceMenu>>(true, list);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, "");
                    return new Tuple<bool, List<DeviceMenu>>(false, null);
                }
            }
        }

        /// <summary>
        /// Inserts every column from ConvertToFields, including the given driver and device type,
        /// then stores the key from RETURNING in DbId. The Dictionary's Keys and Values enumerate
        /// in the same order, so each column lines up with its :parameter.
        /// </summary>
        public void Insert(NpgsqlConnection conn, int driverId, int devType)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                var parameters = ConvertToFields(cmd, driverId, devType);
                cmd.CommandText = string.Format(SqlMenuInsertTemplate, string.Join(",", parameters.Keys), string.Join(",", parameters.Values.Select(x => ":" + x.ParameterName)));
                // Unboxing with (int) requires device_menu_id to come back as a 32-bit integer.
                DbId = (int) cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Rewrites all nine columns, driver and device type included, on the row whose
        /// device_menu_id equals DbId. DbId must come from Load or Insert, because objects built
        /// from XML keep 0. A missing row is not reported, since the affected-row count is ignored.
        /// </summary>
        public void Update(NpgsqlConnection conn, int driverId, int devType)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                var parameters = ConvertToFields(cmd, driverId, devType);
                cmd.Parameters.AddWithValue("DEFINITIONID", NpgsqlDbType.Integer, DbId);

                cmd.CommandText = string.Format(SqlMenuUpdateTemplate, string.Join(", ", parameters.Select(x => x.Key + " = :" + x.Value.ParameterName)));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Only DbId selects the row to delete.
        /// </summary>
        public void Delete(NpgsqlConnection conn, int driverId, int devType)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("DEFINITIONID", NpgsqlDbType.Integer, DbId);
                cmd.CommandText = SqlMenuDelete;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds one typed parameter per column to cmd as a side effect and maps each column name to
        /// its parameter. It must therefore be called once per command, before CommandText is
        /// built. VerifyType is stored as its integer, matching the cast in Load.
        /// </summary>
        private Dictionary<string, NpgsqlParameter> ConvertToFields(NpgsqlCommand cmd, int driverId, int devType)
        {
            var pcol = cmd.Parameters;

            return new Dictionary<string, NpgsqlParameter>
            {
                {"action_code", pcol.AddWithValue("ACTIONID", NpgsqlDbType.Integer, ActionCode)},
                {"allowed_states", pcol.AddWithValue("ALLOWEDSTATES", NpgsqlDbType.Varchar, AllowedStates)},
                {"caption", pcol.AddWithValue("CAPTION", NpgsqlDbType.Varchar, Caption)},
                {"default_action", pcol.AddWithValue("DEFAULTACTION", NpgsqlDbType.Boolean, IsDefaultAction)},
                {"device_type_id", pcol.AddWithValue("DEVTYPE", NpgsqlDbType.Integer, devType)},
                {"driver_type_id", pcol.AddWithValue("DRIVERID", NpgsqlDbType.Integer, driverId)},
                {"menu_order", pcol.AddWithValue("ITEMORDER", NpgsqlDbType.Integer, ItemOrder)},
                {"has_line_before", pcol.AddWithValue("LINEBEFORE", NpgsqlDbType.Boolean, LineBefore)},
                {"verify_type", pcol.AddWithValue("VERIFYTYPE", NpgsqlDbType.Integer, (int)VerifyType)}
            };
        }
    }

    /// <summary>
    /// Compares every content field except DbId, so a row loaded from the database can match an
    /// item read from XML. If either argument is null the result is false, even when both are null.
    /// </summary>
    internal class DeviceMenuFullComparer : IEqualityComparer<DeviceMenu>
    {
        public bool Equals(DeviceMenu x, DeviceMenu y)
        {
            return !((x == null || y == null) || (x.ActionCode != y.ActionCode || x.AllowedStates != y.AllowedStates || x.Caption != y.Caption ||
                                                  x.IsDefaultAction != y.IsDefaultAction || x.ItemOrder != y.ItemOrder || x.LineBefore != y.LineBefore ||
                                                  x.VerifyType != y.VerifyType));

        }

        public int GetHashCode(DeviceMenu obj)
        {
            // Combines the same seven fields that Equals compares, starting from 17 and
            // multiplying by 23 before adding each field's hash, so equal items hash alike.
            var hash = 17;

            hash = hash * 23 + obj.ActionCode.GetHashCode();
            // Load can leave AllowedStates null (a NULL allowed_states); it hashes as 0.
            hash = hash * 23 + (obj.AllowedStates?.GetHashCode() ?? 0);
            hash = hash * 23 + obj.Caption.GetHashCode();
            hash = hash * 23 + obj.IsDefaultAction.GetHashCode();
            hash = hash * 23 + obj.ItemOrder.GetHashCode();
            hash = hash * 23 + obj.LineBefore.GetHashCode();
            hash = hash * 23 + obj.VerifyType.GetHashCode();

            return hash;
        }
    }
}
