/*
 * Maps a device message type between an XML message element, an in-memory object and a row of
 * driver.message_types. GetFromXml and ToXml translate attributes that use named defaults such as
 * askDriver and notSet, and ToXml leaves out default values unless asked. Load reads every row for
 * a driver and device type. Insert, Update and Delete write single rows keyed by driver type,
 * device type and Code, and Insert and Update bind all columns through ConvertToFields.
 * DeviceMessageKeyComparer matches messages by Code alone, the same key the SQL uses within one
 * driver and device type.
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
    public class DeviceMessage
    {
        /// <summary>
        /// Stored in pass_direction as a nullable boolean: In is true, Out is false and NotSet is
        /// NULL.
        /// </summary>
        public enum PassDirection
        {
            NotSet = -1,
            In,
            Out
        }

        public int Code { get; private set; }

        public string Text { get; private set; }

        /// <summary>
        /// AskDriverState (0) and NotSetState (-1) are special values; any other value is taken as
        /// given.
        /// </summary>
        public int NewState { get; private set; }

        /// <summary>
        /// Stored in the is_passage column.
        /// </summary>
        public bool UseInCtrlAreas { get; private set; }

        /// <summary>
        /// Stored in message_profile_id, since no column named priority is used.
        /// </summary>
        public int Priority { get; private set; }

        public PassDirection Direction { get; private set; }

        public CredentialCheckResult CredentialCheckResult { get; private set; }

        /// <summary>
        /// Empty and null are treated alike: neither one is written to XML, and both are stored as
        /// NULL.
        /// </summary>
        public string CredentialCheckResultGroup { get; private set; }

        public bool NeedCheckCredential { get; protected set; }

        /// <summary>
        /// NewState defaults to AskDriverState here, while GetFromXml gives NotSetState when there
        /// is no newState attribute.
        /// </summary>
        public DeviceMessage(int code, int priority, string text, int newState = AskDriverState, bool useInCtrlAreas = false, PassDirection direction = PassDirection.NotSet, CredentialCheckResult credentialCheckResult = CredentialCheckResult.NotSet, string credentialCheckResultGroup = null, bool needCheckCredential = false)
        {
            Code = code;
            Priority = priority;
            Text = text;
            NewState = newState;
            UseInCtrlAreas = useInCtrlAreas;
            Direction = direction;
            CredentialCheckResult = credentialCheckResult;
            CredentialCheckResultGroup = credentialCheckResultGroup;
            NeedCheckCredential = needCheckCredential;
        }

        /// <summary>
        /// Used by the object initializer in Load, which can set the private setters because it
        /// runs inside the class.
        /// </summary>
        public DeviceMessage()
        {
        }

        public const int AskDriverState = 0;

        public const int NotSetState = -1;

        /// <summary>
        /// code, priority and text are read first through the constructor, and each other field is
        /// then overwritten from its attribute. newState is matched case-insensitively: askDriver
        /// gives 0, notSet gives -1, any other text is read with GetInt, and a missing attribute
        /// gives -1. useInCtrlAreas goes through bool.Parse, which throws on any text other than
        /// true or false.
        /// </summary>
        public static DeviceMessage GetFromXml(XElement description)
        {
            DeviceMessage dm = new DeviceMessage(
                description.GetInt("code"),
                description.GetInt("priority"),
                description.GetString("text"));

            var ns = description.Attribute("newState");
            if (ns != null)
            {
                switch (ns.Value.ToUpper())
                {
                    case "ASKDRIVER":
                        dm.NewState = AskDriverState;
                        break;
                    case "NOTSET":
                        dm.NewState = NotSetState;
                        break;
                    default:
                        dm.NewState = ns.GetInt();
                        break;
                }
            }
            else
            {
                dm.NewState = NotSetState;
            }

            var uica = description.Attribute("useInCtrlAreas");
            dm.UseInCtrlAreas = uica != null && bool.Parse(uica.Value);
           
            var dir = description.Attribute("passDirection");
            dm.Direction = dir != null ? description.GetEnum<PassDirection>("passDirection") : PassDirection.NotSet;

            // The ?. operator yields null when the attribute is missing, and ?? then supplies
            // NotSet.
            dm.CredentialCheckResult = (CredentialCheckResult?)description.Attribute("credentialCheckResult")?.GetEnum<CredentialCheckResult>() ?? CredentialCheckResult.NotSet;
            // A missing group becomes string.Empty here, whereas Load gives null for a NULL
            // column.
            dm.CredentialCheckResultGroup = description.Attribute("credentialCheckResultGroup")?.Value ?? string.Empty;
            dm.NeedCheckCredential = description.Attribute("needCheckCredential")?.GetBool() ?? false;

            return dm;

        }

        public static IEnumerable<DeviceMessage> GetFromXml(IEnumerable<XElement> deviceMessageList) => deviceMessageList.Select(GetFromXml);

        /// <summary>
        /// code, priority and text are always written. Every other attribute appears only when
        /// withDefaults is true or its value differs from the GetFromXml default, so an omitted
        /// attribute reads back as the same value. Booleans are written as lowercase true or false,
        /// which bool.Parse accepts.
        /// </summary>
        public XElement ToXml(bool withDefaults = false)
        {
            var msgElement = new XElement("message",
                new XAttribute("code", Code),
                new XAttribute("priority", Priority),
                new XAttribute("text", Text)
                );

            // For example, a NewState of 0 is written as askDriver and reads back as 0.
            // NotSetState is skipped unless withDefaults is true, and then it is written as
            // notSet.
            if (withDefaults || NewState != NotSetState)
            {
                switch (NewState)
                {
                    case NotSetState:
                        msgElement.SetAttributeValue("newState", "notSet");
                        break;
                    case AskDriverState:
                        msgElement.SetAttributeValue("newState", "askDriver");
                        break;
                    default:
                        msgElement.SetAttributeValue("newState", NewState);
                        break;
                }
            }

            if (withDefaults || UseInCtrlAreas)
            {
                msgElement.SetAttributeValue("useInCtrlAreas", UseInCtrlAreas);
            }

            if (withDefaults || Direction != PassDirection.NotSet)
            {
                // The enum value is written by name, such as In.
                msgElement.SetAttributeValue("passDirection", Direction);
            }

            if (withDefaults || CredentialCheckResult != CredentialCheckResult.NotSet)
            {
                msgElement.SetAttributeValue("credentialCheckResult", CredentialCheckResult);
            }

            // Written only when non-empty, even when withDefaults is true, because an empty value
            // reads back the same as a missing one.
            if (!string.IsNullOrEmpty(CredentialCheckResultGroup))
            {
                msgElement.SetAttributeValue("credentialCheckResultGroup", CredentialCheckResultGroup);
            }

            if (withDefaults || NeedCheckCredential)
            {
                msgElement.SetAttributeValue("needCheckCredential", NeedCheckCredential);
            }

            return msgElement;
        }

        /// <summary>
        /// Columns are read by position, following SqlLoadMsgTypesCol. message_profile_id at
        /// position 1 is what Priority holds, and ConvertToFields writes Priority back to that
        /// column.
        /// </summary>
        public const string SqlLoadMsgTypes = "select t.text,\r\n       t.message_profile_id,\r\n       t.code,\r\n       t.new_state,\r\n       t.is_passage,\r\n       t.pass_direction,\r\n       t.credential_check_result,\r\n       t.credential_check_result_group,\r\n       t.need_check_credential\r\n  from driver.message_types t\r\n where t.driver_type_id =:driverId\r\n   and t.device_type_id =:devType\r\norder by t.code";

        public enum SqlLoadMsgTypesCol
        {
            text,
            priority,
            code,
            newState,
            isPassage,
            passDirection,
            credentialCheckResult,
            credentialCheckResultGroup,
            needCheckCredential
        }

        public enum SqlLoadMsgTypesParam
        {
            driverId,
            devType
        }

        /// <summary>
        /// Has the same result shape as DeviceMenu.Load: (true, list), (true, null) when there are
        /// no rows, or (false, null) after logging an exception. A NULL new_state becomes
        /// AskDriverState rather than NotSetState, and a NULL pass_direction becomes NotSet. Any
        /// column read without an IsDBNull check throws on NULL, and that ends in the catch.
        /// </summary>
        public static Tuple<bool, List<DeviceMessage>> Load(NpgsqlConnection conn, int driverId, int devType)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = SqlLoadMsgTypes;
                cmd.Parameters.AddWithValue(SqlLoadMsgTypesParam.driverId.ToString(), driverId);
                cmd.Parameters.AddWithValue(SqlLoadMsgTypesParam.devType.ToString(), devType);


                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (!reader.HasRows)
                        {
                            return new Tuple<bool, List<DeviceMessage>>(true, null);
                        }
                        List<DeviceMessage> list = new List<DeviceMessage>();
                        while (reader.Read())
                        {
                            // pass_direction true maps to In and false to Out, mirroring how
                            // ConvertToFields binds Direction.
                            list.Add(new DeviceMessage
                            {
                                Code = reader.GetInt32((int)SqlLoadMsgTypesCol.code),
                                Text = reader.GetString((int)SqlLoadMsgTypesCol.text),
                                Priority = reader.GetInt32((int)SqlLoadMsgTypesCol.priority),
                                NewState = reader.IsDBNull((int)SqlLoadMsgTypesCol.newState) ? AskDriverState : reader.GetInt32((int)SqlLoadMsgTypesCol.newState),
                                UseInCtrlAreas = reader.GetBoolean((int)SqlLoadMsgTypesCol.isPassage),
                                Direction = reader.IsDBNull((int)SqlLoadMsgTypesCol.passDirection) ? PassDirection.NotSet : (reader.GetBoolean((int)SqlLoadMsgTypesCol.passDirection) ? PassDirection.In : PassDirection.Out),
                                CredentialCheckResult = (CredentialCheckResult)reader.GetInt32((int)SqlLoadMsgTypesCol.credentialCheckResult),
                                CredentialCheckResultGroup = reader.IsDBNull((int)SqlLoadMsgTypesCol.credentialCheckResultGroup) ? null : reader.GetString((int)SqlLoadMsgTypesCol.credentialCheckResultGroup),
                                NeedCheckCredential = reader.GetBoolean((int)SqlLoadMsgTypesCol.needCheckCredential)
                            });
                        }
                        return new Tuple<bool, List<DeviceMessage>>(true, list);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, "");
                    return new Tuple<bool, List<DeviceMessage>>(false, null);
                }
            }
        }

        /// <summary>
        /// Nothing is returned from this statement. Update and Delete later find the row by driver
        /// type, device type and code.
        /// </summary>
        public const string SqlMessageInsertTemplate = "INSERT INTO driver.message_types ({0}) \r\n  VALUES ({1})";

        /// <summary>
        /// Binds all eleven columns from ConvertToFields. Column names and placeholders line up
        /// because the Dictionary's Keys and Values enumerate in the same order.
        /// </summary>
        public void Insert(NpgsqlConnection conn, int driverId, int devType)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                var parameters = ConvertToFields(cmd, driverId, devType);
                cmd.CommandText = string.Format(SqlMessageInsertTemplate, string.Join(", ", parameters.Keys), string.Join(", ", parameters.Values.Select(x => ":" + x.ParameterName)));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The WHERE placeholders reuse DRIVERID, DEVICETYPE and MESSAGECODE, which ConvertToFields
        /// already adds for the SET list, so Update does not add them itself.
        /// </summary>
        public const string SqlMessageUpdateTemplate = "UPDATE driver.message_types\r\n   SET {0}\r\n WHERE driver_type_id = :DRIVERID\r\n   and device_type_id = :DEVICETYPE\r\n   and code = :MESSAGECODE";

        /// <summary>
        /// Because code is both set from and matched on Code, Update cannot change a message's
        /// code. An object whose code has no row updates nothing, and the ignored row count does
        /// not show this.
        /// </summary>
        public void Update(NpgsqlConnection conn, int driverId, int devType)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;

                var parameters = ConvertToFields(cmd, driverId, devType);

                cmd.CommandText = string.Format(SqlMessageUpdateTemplate, string.Join(", ", parameters.Select(x => x.Key + " = :" + x.Value.ParameterName)));
                cmd.ExecuteNonQuery();
            }
        }

        public const string SqlMessageDelete = "DELETE FROM driver.message_types\r\n WHERE driver_type_id = :DRIVERID\r\n   and device_type_id = :DEVICETYPE\r\n   and code = :MESSAGECODE";

        /// <summary>
        /// Adds only the three key parameters, under the names the delete text uses; no other field
        /// affects the result.
        /// </summary>
        public void Delete(NpgsqlConnection conn, int driverId, int devType)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("MESSAGECODE", NpgsqlDbType.Integer, Code);
                cmd.Parameters.AddWithValue("DEVICETYPE", NpgsqlDbType.Integer, devType);
                cmd.Parameters.AddWithValue("DRIVERID", NpgsqlDbType.Integer, driverId);
                cmd.CommandText = SqlMessageDelete;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds one parameter per column to cmd and maps each column to its parameter, so it must
        /// be called once per command. A Direction of NotSet and an empty or null group are bound
        /// as typed NULLs, which Load reads back as NotSet and null.
        /// </summary>
        private Dictionary<string, NpgsqlParameter> ConvertToFields(NpgsqlCommand cmd, int driverId, int devType)
        {
            return new Dictionary<string, NpgsqlParameter>
                          {
                              { "driver_type_id", cmd.Parameters.AddWithValue("DRIVERID", NpgsqlDbType.Integer, driverId) },
                              { "device_type_id", cmd.Parameters.AddWithValue("DEVICETYPE", NpgsqlDbType.Integer, devType) },
                              { "code", cmd.Parameters.AddWithValue("MESSAGECODE", NpgsqlDbType.Integer, Code) },
                              { "text", cmd.Parameters.AddWithValue("MESSAGETEXT", NpgsqlDbType.Varchar, Text) },
                              { "new_state", cmd.Parameters.AddWithValue("new_state", NpgsqlDbType.Integer, NewState) },
                              { "is_passage", cmd.Parameters.AddWithValue("isPassage", NpgsqlDbType.Boolean, UseInCtrlAreas) },
                              { "message_profile_id", cmd.Parameters.AddWithValue("priority", NpgsqlDbType.Integer, Priority) },
                              { "pass_direction", (Direction != PassDirection.NotSet ? cmd.Parameters.AddWithValue("passDirection", NpgsqlDbType.Boolean, (Direction == PassDirection.In)) : cmd.Parameters.AddWithValue("passDirection", NpgsqlDbType.Boolean, System.DBNull.Value)) },
                              { "credential_check_result", cmd.Parameters.AddWithValue("credentialCheckResult", NpgsqlDbType.Integer, (int)CredentialCheckResult) },
                              { "credential_check_result_group", (string.IsNullOrEmpty(CredentialCheckResultGroup) ? cmd.Parameters.AddWithValue("credentialCheckResultGroup", NpgsqlDbType.Varchar, System.DBNull.Value) : cmd.Parameters.AddWithValue("credentialCheckResultGroup", NpgsqlDbType.Varchar, CredentialCheckResultGroup)) },
                              { "need_check_credential", cmd.Parameters.AddWithValue("needCheckCredential", NpgsqlDbType.Boolean, NeedCheckCredential) }
                          };
        }
    }

    /// <summary>
    /// Identity rests on Code alone, the value that keys Update and Delete together with driver and
    /// device type, so differences in text or priority are ignored. A null argument gives false.
    /// </summary>
    internal class DeviceMessageKeyComparer : IEqualityComparer<DeviceMessage>
    {
        public bool Equals(DeviceMessage x, DeviceMessage y)
        {
            return !((x == null || y == null) || (x.Code != y.Code));
        }

        /// <summary>
        /// Stays consistent with Equals because both use only Code.
        /// </summary>
        public int GetHashCode(DeviceMessage obj)
        {
            return obj.Code.GetHashCode();
        }
    }
}
