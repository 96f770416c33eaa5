/*
 * Maps device action definitions between XML descriptions, rows of the driver.action_types table
 * and in-memory DeviceAction objects that each hold at most one typed Parameter. XML is read with
 * GetFromXml and written with ToXml, which leaves out attributes that equal the constructor
 * defaults. Load reads every action of one driver type and device type. Insert, Update and Delete
 * write single rows keyed by driver type, device type and code, and Insert and Update share the
 * column-to-parameter map built by ConvertToFields. The two comparers match actions either by code
 * alone or by every field, including their parameter sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.Utils;
using Npgsql;
using NpgsqlTypes;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities
{
  public class DeviceAction
  {
    /// <summary>
    /// Load reads columns by position, so this select list must stay in the same order as
    /// SqlLoadActionsCol.
    /// </summary>
    public const string SqlLoadActions = @"select sc.action_type_id,
       sc.code,
       sc.name,
       sc.parameter_name,
       sc.parameter_type,
       sc.parameter_min_value,
       sc.parameter_max_value,
       sc.is_script_action,
       sc.execute_in_main_thread,
       sc.image_index,
       sc.driver_host_execute
  from driver.action_types sc
 where sc.driver_type_id = :driverId
   and sc.device_type_id = :devType
order by sc.code";

    /// <summary>
    /// Each value is the ordinal of one column in SqlLoadActions, from dbId = 0 (action_type_id) to
    /// executeOnServer = 10 (driver_host_execute), so reordering either list makes Load read the
    /// wrong columns.
    /// </summary>
    public enum SqlLoadActionsCol
    {
      dbId,
      code,
      name,
      paramName,
      paramType,
      minParamValue,
      maxParamValue,
      isScenarioAction,
      executeInMainThread,
      imageIndex,
      executeOnServer,
    }
    /// <summary>
    /// Load turns these names into parameter names with ToString, so they must match the :driverId
    /// and :devType placeholders in the query.
    /// </summary>
    public enum SqlLoadActionsParam
    {
      driverId,
      devType
    }

    /// <summary>
    /// When ImageIndex holds this value, ToXml writes no imageIndex attribute and ConvertToFields
    /// stores NULL, and a NULL column read by Load leaves the value in place.
    /// </summary>
    public const int ImageNotSet = -1;

    /// <summary>
    /// Stays null until Load reads the row id or Insert stores the id returned by RETURNING.
    /// </summary>
    public int? DbId { get; private set; }

    public int Code { get; }

    public string Name { get; }

    public bool IsScenarioAction { get; private set; }
    public bool ExecuteInMainThread { get; private set; }
    public bool ExecuteOnServer { get; private set; }
    public int ImageIndex { get; private set; }
    public bool HasParameters => Parameters != null && Parameters.Count > 0;

    public List<Parameter> Parameters { get; } = new List<Parameter>();

    /// <summary>
    /// Missing attributes keep the constructor defaults (scenario action true, main thread false,
    /// on server true, image -1), which are the values ToXml leaves out, so a written action reads
    /// back the same. bool.Parse and int.Parse throw on malformed attribute text.
    /// </summary>
    public static DeviceAction GetFromXml(XElement description)
    {
      var action = new DeviceAction(description.GetInt("code"), description.GetString("name"));

      var attr = description.Attribute("isScenarioAction");
      if(attr != null)
        action.IsScenarioAction = bool.Parse(attr.Value);

      attr = description.Attribute("executeInMainThread");
      if(attr != null)
        action.ExecuteInMainThread = bool.Parse(attr.Value);

      attr = description.Attribute("executeOnServer");
      if(attr != null)
        action.ExecuteOnServer = bool.Parse(attr.Value);

      attr = description.Attribute("imageIndex");
      if(attr != null)
        action.ImageIndex = int.Parse(attr.Value);

      // A missing or childless paramList yields an action with an empty Parameters list.
      var elem = description.Element("paramList");
      if(elem == null || !elem.HasElements)
        return action;

      foreach(var elParams in elem.Elements("param").Select(Parameter.GetFromXml))
      {
        action.Parameters.Add(elParams);
      }

      return action;

    }

    /// <summary>
    /// These defaults are the baseline that ToXml compares against when it decides which attributes
    /// to omit.
    /// </summary>
    public DeviceAction(int code, string name, bool isScenarioAction = true, bool executeInMainThread = false, bool executeOnServer = true, int imageIndex = ImageNotSet)
    {
      Code = code;
      Name = name;
      IsScenarioAction = isScenarioAction;
      ExecuteInMainThread = executeInMainThread;
      ExecuteOnServer = executeOnServer;
      ImageIndex = imageIndex;

    }
    /// <summary>
    /// Select is deferred, so the elements are parsed again each time the result is enumerated.
    /// </summary>
    public static IEnumerable<DeviceAction> GetFromXml(IEnumerable<XElement> actionList)
    {
      return actionList.Select(GetFromXml);
    }
    /// <summary>
    /// Unless withDefaults is set, only values that differ from the defaults are written. For
    /// example, code 5 with name "Open" and everything else at its default gives just code="5"
    /// name="Open".
    /// </summary>
    public XElement ToXml(bool withDefaults = false)
    {
      var elem = new XElement("action",
        new XAttribute("code", Code)
      );

      if(withDefaults || !string.IsNullOrEmpty(Name))
      {
        elem.SetAttributeValue("name", Name);
      }

      if(withDefaults || !IsScenarioAction)
      {
        elem.SetAttributeValue("isScenarioAction", IsScenarioAction);
      }
      if(withDefaults || ExecuteInMainThread)
      {
        elem.SetAttributeValue("executeInMainThread", ExecuteInMainThread);
      }
      if(withDefaults || !ExecuteOnServer)
      {
        elem.SetAttributeValue("executeOnServer", ExecuteOnServer);
      }
      if(withDefaults || ImageIndex != ImageNotSet)
      {
        elem.SetAttributeValue("imageIndex", ImageIndex);
      }

      if(Parameters == null || !(Parameters.Count > 0))
        return elem;
      var paramList = new XElement("paramList",
      Parameters.Select(x => x.ToXml())
      );

      elem.Add(paramList);
      return elem;
    }

    /// <summary>
    /// Item1 is false only when the query or a read throws, after the exception has been logged. A
    /// successful query with no rows returns (true, null) rather than an empty list, so callers
    /// must handle both.
    /// </summary>
    public static Tuple<bool, List<DeviceAction>> Load(NpgsqlConnection conn, int driverId, int devType)
    {
      using(var cmd = conn.CreateCommand())
      {
        cmd.CommandType = System.Data.CommandType.Text;
        cmd.CommandText = SqlLoadActions;
        cmd.Parameters.AddWithValue(SqlLoadActionsParam.driverId.ToString(), driverId);
        cmd.Parameters.AddWithValue(SqlLoadActionsParam.devType.ToString(), devType);
        try
        {
          using(var reader = cmd.ExecuteReader())
          {
            if(!reader.HasRows)
            {
              return new Tuple<bool, List<DeviceAction>>(true, null);
            }
            var res = new List<DeviceAction>();
            while(reader.Read())
            {
              // DbId and the three flags are read without null checks, so these columns must hold
              // values in every row. Only image and parameter columns may be NULL.
              var item = new DeviceAction(reader.GetInt32((int)SqlLoadActionsCol.code),
                reader.GetString((int)SqlLoadActionsCol.name))
              {
                DbId = reader.GetInt32((int)SqlLoadActionsCol.dbId),
                IsScenarioAction = reader.GetBoolean((int)SqlLoadActionsCol.isScenarioAction),
                ExecuteInMainThread = reader.GetBoolean((int)SqlLoadActionsCol.executeInMainThread),
                ExecuteOnServer = reader.GetBoolean((int)SqlLoadActionsCol.executeOnServer)
              };
              if(!reader.IsDBNull((int)SqlLoadActionsCol.imageIndex))
                item.ImageIndex = reader.GetInt32((int)SqlLoadActionsCol.imageIndex);

              int paramType;
              // The && short-circuit stops GetInt32 from running on a NULL type. A type of 0 also
              // means the row has no parameter, and a missing name becomes "".
              if(!reader.IsDBNull((int)SqlLoadActionsCol.paramType) && (paramType = reader.GetInt32((int)SqlLoadActionsCol.paramType)) != 0)
              {
                var name = "";
                if(!reader.IsDBNull((int)SqlLoadActionsCol.paramName))
                {
                  name = reader.GetString((int)SqlLoadActionsCol.paramName);
                }
                int? minValue = null;
                if(!reader.IsDBNull((int)SqlLoadActionsCol.minParamValue))
                  minValue = reader.GetInt32((int)SqlLoadActionsCol.minParamValue);
                int? maxValue = null;
                if(!reader.IsDBNull((int)SqlLoadActionsCol.maxParamValue))
                  maxValue = reader.GetInt32((int)SqlLoadActionsCol.maxParamValue);
                item.Parameters.Add(new Parameter(name, (ParameterType)paramType, minValue, maxValue));
              }
              res.Add(item);
            }
            return new Tuple<bool, List<DeviceAction>>(true, res);
          }
        }
        catch(Exception e)
        {
          Logger.LogException(e, "");
          return new Tuple<bool, List<DeviceAction>>(false, null);
        }
      }
    }

    public const string SqlActionInsertTemplate = @"INSERT INTO driver.action_types ( {0} ) 
                                                            VALUES ( {1} )
                                                        RETURNING action_type_id";
    public void Insert(NpgsqlConnection conn, int driverId, int devType)
    {
      using(var cmd = conn.CreateCommand())
      {
        cmd.CommandType = System.Data.CommandType.Text;
        var pars = ConvertToFields(cmd, driverId, devType);
        // Dictionary Keys and Values enumerate in matching order, so the two joined lists line up,
        // e.g. "code,name,…" with ":pCode,:pName,…".
        cmd.CommandText = string.Format(SqlActionInsertTemplate, string.Join(",", pars.Keys), string.Join(",", pars.Values.Select(x => ":" + x.ParameterName)));
        // ExecuteScalar returns the action_type_id from RETURNING, which the cast unboxes into
        // DbId.
        DbId = (int)cmd.ExecuteScalar();
      }
    }

    public const string SqlActionUpdateTemplate = @"UPDATE driver.action_types
                                                            SET     {0}
                                                            WHERE  driver_type_id = :DRIVERNO
                                                              and  device_type_id = :DEVTYPE
                                                              and  code = :ACTIONCODE";
    /// <summary>
    /// Every column from ConvertToFields goes into the SET clause, e.g. "code = :pCode, name =
    /// :pName, …". The row is found by driver, device type and Code.
    /// </summary>
    public void Update(NpgsqlConnection conn, int driverId, int devType)
    {
      using(var cmd = conn.CreateCommand())
      {
        cmd.CommandType = System.Data.CommandType.Text;
        var pars = ConvertToFields(cmd, driverId, devType);
        cmd.CommandText = string.Format(SqlActionUpdateTemplate, string.Join(", ", pars.Select(x => x.Key + " = :" + x.Value.ParameterName)));
        // The WHERE placeholders have their own names, so they cannot clash with the pXxx
        // parameters that ConvertToFields has already added to the command.
        cmd.Parameters.AddWithValue("ACTIONCODE", NpgsqlDbType.Integer, Code);
        cmd.Parameters.AddWithValue("DEVTYPE", NpgsqlDbType.Integer, devType);
        cmd.Parameters.AddWithValue("DRIVERNO", NpgsqlDbType.Integer, driverId);
        cmd.ExecuteNonQuery();
      }

    }

    public const string SqlActionDelete = @"DELETE FROM driver.action_types
                                                            WHERE  driver_type_id = :DRIVERNO
                                                              and  device_type_id = :DEVTYPE
                                                              and  code = :ACTIONCODE";
    /// <summary>
    /// Removes the row matched by driver, device type and Code. DbId is not used or cleared.
    /// </summary>
    public void Delete(NpgsqlConnection conn, int driverId, int devType)
    {
      using(var cmd = conn.CreateCommand())
      {
        cmd.CommandType = System.Data.CommandType.Text;
        cmd.Parameters.AddWithValue("ACTIONCODE", NpgsqlDbType.Integer, Code);
        cmd.Parameters.AddWithValue("DEVTYPE", NpgsqlDbType.Integer, devType);
        cmd.Parameters.AddWithValue("DRIVERNO", NpgsqlDbType.Integer, driverId);
        cmd.CommandText = SqlActionDelete;
        cmd.ExecuteNonQuery();
      }
    }
    /// <summary>
    /// Each AddWithValue both attaches a parameter to cmd and returns it, so the map's keys are
    /// column names and its values are the parameters those columns are bound to.
    /// </summary>
    private Dictionary<string, NpgsqlParameter> ConvertToFields(NpgsqlCommand cmd, int driverId, int devType)
    {
      var dict = new Dictionary<string, NpgsqlParameter>
      {
        { "code", cmd.Parameters.AddWithValue("pCode", NpgsqlDbType.Integer, Code) },
        { "name", cmd.Parameters.AddWithValue("pName", NpgsqlDbType.Text, Name) },
        { "is_script_action", cmd.Parameters.AddWithValue("pIsScriptAction", NpgsqlDbType.Boolean, IsScenarioAction) },
        { "driver_host_execute", cmd.Parameters.AddWithValue("pDriverHostExecute", NpgsqlDbType.Boolean, ExecuteOnServer) },
        { "execute_in_main_thread", cmd.Parameters.AddWithValue("pExecuteInMainThread", NpgsqlDbType.Boolean, ExecuteInMainThread) },
        { "device_type_id", cmd.Parameters.AddWithValue("pDeviceTypeId", NpgsqlDbType.Integer, devType) },
        { "driver_type_id", cmd.Parameters.AddWithValue("pDriverTypeId", NpgsqlDbType.Integer, driverId) },
        { "image_index", cmd.Parameters.AddWithValue("IMAGEINDEX", NpgsqlDbType.Integer, ImageIndex != ImageNotSet ? ImageIndex : (object)DBNull.Value) }
      };

      // Without a parameter the parameter columns are written as NULL, so an update clears a
      // parameter the action no longer has.
      if(!(Parameters != null && Parameters.Count > 0))
      {
        dict["parameter_name"] = cmd.Parameters.AddWithValue("pParameterName", NpgsqlDbType.Text, DBNull.Value);
        dict["parameter_type"] = cmd.Parameters.AddWithValue("pParameterType", NpgsqlDbType.Integer, DBNull.Value);
        dict["parameter_min_value"] = cmd.Parameters.AddWithValue("pParameterMinValue", NpgsqlDbType.Integer, DBNull.Value);
        dict["parameter_max_value"] = cmd.Parameters.AddWithValue("pParameterMaxValue", NpgsqlDbType.Integer, DBNull.Value);
        return dict;
      }

      // The table row has room for one parameter, so only Parameters[0] is stored and any others
      // are dropped after a warning.
      if(Parameters.Count > 1)
      {
        Logger.LogWarning("Can't insert more then one device action parameter");
      }
      var par = Parameters[0];
      {
        dict["parameter_name"] = cmd.Parameters.AddWithValue("pParameterName", NpgsqlDbType.Text, par.Name);
        dict["parameter_type"] = cmd.Parameters.AddWithValue("pParameterType", NpgsqlDbType.Integer, (int)par.Type);
      }
      // When MinValue or MaxValue has no value, its column is left out of the map. Insert then
      // does not set that column, and Update leaves its stored value unchanged.
      if(par.MinValue.HasValue)
      {
        dict["parameter_min_value"] = cmd.Parameters.AddWithValue("pParameterMinValue", NpgsqlDbType.Integer, par.MinValue.Value);
      }
      if(par.MaxValue.HasValue)
      {
        dict["parameter_max_value"] = cmd.Parameters.AddWithValue("pParameterMaxValue", NpgsqlDbType.Integer, par.MaxValue.Value);
      }
      return dict;
    }
  }

  /// <summary>
  /// Actions match on Code alone. A null on either side, including two nulls, makes them unequal.
  /// </summary>
  internal class DeviceActionKeyComparer : IEqualityComparer<DeviceAction>
  {
    public bool Equals(DeviceAction x, DeviceAction y)
    {
      return x != null && y != null && x.Code == y.Code;
    }

    public int GetHashCode(DeviceAction obj)
    {
      return obj.Code.GetHashCode();
    }
  }

  /// <summary>
  /// Counts must be equal and every parameter of x must have a ParameterFullComparer match in y.
  /// Order is ignored.
  /// </summary>
  internal class DeviceActionFullComparer : IEqualityComparer<DeviceAction>
  {
    public bool Equals(DeviceAction x, DeviceAction y)
    {
      return x != null && y != null
         && x.Code == y.Code
         && x.ExecuteInMainThread == y.ExecuteInMainThread
         && x.ExecuteOnServer == y.ExecuteOnServer
         && x.HasParameters == y.HasParameters
         && x.ImageIndex == y.ImageIndex
         && x.IsScenarioAction == y.IsScenarioAction
         && x.Name == y.Name
         && x.Parameters.Count == y.Parameters.Count
         && !x.Parameters.Except(y.Parameters, new ParameterFullComparer()).Any();
    }

    public int GetHashCode(DeviceAction obj)
    {
      // Combines the scalar fields with the seed 17 and multiplier 23. For example, Code 5 gives
      // 17 * 23 + 5 = 396 before the next field is mixed in.
      var result = 17;
      result = result * 23 + obj.Code.GetHashCode();
      result = result * 23 + obj.ExecuteInMainThread.GetHashCode();
      result = result * 23 + obj.ExecuteOnServer.GetHashCode();
      result = result * 23 + obj.HasParameters.GetHashCode();
      result = result * 23 + obj.ImageIndex.GetHashCode();
      result = result * 23 + obj.IsScenarioAction.GetHashCode();
      result = result * 23 + obj.Name.GetHashCode();
      var parameterComparer = new ParameterFullComparer();
      // Parameter hashes are summed, so the same set in another order hashes alike, as Equals
      // matches it.
      return obj.Parameters.Aggregate(result, (current, parameter) => current + parameterComparer.GetHashCode(parameter));
    }
  }
}
