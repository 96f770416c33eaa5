/*
 * Holds one device type with its messages, actions and menu items, and moves them between XML
 * elements and PostgreSQL tables. GetFromXml builds a type from its id and whichever child list
 * nodes are present. ToXml writes the type back, leaving out empty lists and ordering menu items
 * by ItemOrder. Load first reads the types that have message or action types for a driver, then
 * fills each type's three child lists with separate queries on the same connection. Insert and
 * Delete pass the connection, the driver id and this type's Id to every child, and
 * DevTypeFullComparer treats two types as equal by Id alone.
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
    public class DevType
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public string PluralName { get; private set; }
        public List<DeviceMessage> DeviceMessageList;
        public List<DeviceAction> DeviceActionList;
        public List<DeviceMenu> DeviceMenuList;

        public static DevType GetFromXml(XElement deviceInfo)
        {
            // GetInt throws InvalidDataException when the id attribute is missing or is not an
            // integer; Name and PluralName are never read from XML and stay null.
            var devType = new DevType {Id = deviceInfo.GetInt("id")};

            // Парсим узел с текущими сообщениями
            var messageNode = deviceInfo.Element("messageList");
            // When a list node is absent its list stays null rather than empty, which is why
            // ToXml, Insert and Delete test for null before using it.
            if (messageNode != null)
                devType.DeviceMessageList = DeviceMessage.GetFromXml(messageNode.Elements()).ToList();

            // Парсим узел с действиями
            var actionNode = deviceInfo.Element("actionList");
            if (actionNode != null)
                devType.DeviceActionList = DeviceAction.GetFromXml(actionNode.Elements()).ToList();

            // Парсим узел с меню 
            var menuNode = deviceInfo.Element("menu");
            if (menuNode != null)
                devType.DeviceMenuList = DeviceMenu.GetFromXml(menuNode.Elements()).ToList();

            return devType;
        }

        /// <summary>
        /// Чтение информации по списку типов устройств из Xml-узлов
        /// </summary>
        public static IEnumerable<DevType> GetFromXml(IEnumerable<XElement> deviceList)
        {
            // Select is lazy, so each element is parsed only when the sequence is enumerated, and
            // a parse exception is raised at that point rather than by this call.
            return deviceList.Select(GetFromXml);
        }

        /// <summary>
        /// Запись информации по типу устройства в xml-файл
        /// </summary>
        /// <returns>Element XML-файла</returns>
        public XElement ToXml()
        {
            try
            {                
                // Only Id is written as an attribute; Name and PluralName are not, so a
                // ToXml/GetFromXml round trip keeps only the id and the child lists.
                var root = new XElement("devType", new XAttribute("id", Id));
                if (DeviceMessageList != null && DeviceMessageList.Count > 0)
                    root.Add(new XElement("messageList", DeviceMessageList.Select(x => x.ToXml(false))));
                if (DeviceActionList != null && DeviceActionList.Count > 0)
                    root.Add(new XElement("actionList", DeviceActionList.Select(x => x.ToXml(false))));
                if (DeviceMenuList != null && DeviceMenuList.Count > 0)
                {
                    // Sorts the stored list in place, so calling ToXml also reorders
                    // DeviceMenuList; List.Sort is unstable, so items with equal ItemOrder may
                    // swap places.
                    DeviceMenuList.Sort((m1, m2) => m1.ItemOrder.CompareTo(m2.ItemOrder));
                    root.Add(new XElement("menu", DeviceMenuList.Select(x => x.ToXml(false))));
                }
                return root;
            }
            catch (Exception)
            {
                // Any exception while building the element is swallowed, and the caller gets null
                // instead of a partial element.
                return null;
            } 
        }

        /// <summary>
        /// Загрузка типов устройств драйвера
        /// </summary>
        /// <param name="conn">Подключение к БД</param>
        /// <param name="driverId">Id драйвера</param>
        /// <returns>Item1: признак успешной операции; Item2: список типов устройств драйвера; при неудачной операции - null</returns>
        public static Tuple<bool, List<DevType>> Load(NpgsqlConnection conn, int driverId)
        {
            try
            {
                var listDevType = new List<DevType>();
                // Формируем запрос для получения типов устройств драйвера
                using (var command = conn.CreateCommand())
                {
                    command.CommandType = System.Data.CommandType.Text;
                    command.CommandText = SqlLoadBDevTypes;
                    // Задаем параметры
                    command.Parameters.AddWithValue(nameof(SqlLoadBDevTypesParam.driverId), driverId);

                    using (var reader = command.ExecuteReader())
                    {
                        // A driver with no matching types gives success with a null list, not an
                        // empty one, so callers must test Item2 for null even when Item1 is true.
                        if (!reader.HasRows)
                            return new Tuple<bool, List<DevType>>(true, null);                        
                        while (reader.Read())
                        {
                            // The ordinals come from SqlLoadBDevTypesCol and must follow the
                            // select list: id is 0 (device_type_id), name is 1, pluralName is 2.
                            var deviceType = new DevType()
                            {
                                Id = reader.GetInt32((int) SqlLoadBDevTypesCol.id),
                                Name            = reader.GetString((int) SqlLoadBDevTypesCol.name),
                                PluralName      = reader.GetString((int) SqlLoadBDevTypesCol.pluralName)
                            };
                            
                            listDevType.Add(deviceType);
                        }
                    }
                }

                // Child lists are loaded only after the reader has been disposed, because each
                // child Load issues its own command on the same connection.
                foreach (var devtype in listDevType)
                {
                    var messageData = DeviceMessage.Load(conn, driverId, devtype.Id);
                    // A failed child load leaves that list null and does not fail the overall
                    // Load; only an exception thrown here makes Item1 false.
                    if (messageData.Item1)
                        devtype.DeviceMessageList = messageData.Item2;

                    var actionData = DeviceAction.Load(conn, driverId, devtype.Id);
                    if (actionData.Item1)
                        devtype.DeviceActionList = actionData.Item2;

                    var menuData = DeviceMenu.Load(conn, driverId, devtype.Id);
                    if (menuData.Item1)
                        devtype.DeviceMenuList = menuData.Item2;
                }


                return new Tuple<bool, List<DevType>>(true, listDevType);
            }
            catch (Exception ex)
            {
                // Any exception, from the query or from a child load, is logged and turned into
                // (false, null).
                Logger.LogException(ex, "");
                return new Tuple<bool, List<DevType>>(false, null);
            }
        }

        /// <summary>
        /// nameof yields "driverId", which matches the :driverId placeholder that appears twice in
        /// the query.
        /// </summary>
        public enum SqlLoadBDevTypesParam { driverId }
        public enum SqlLoadBDevTypesCol { id, name, pluralName }       
        /// <summary>
        /// The union removes duplicates, so a type with both message and action types appears once;
        /// a type that has menu entries but neither kind is not returned.
        /// </summary>
        public const string SqlLoadBDevTypes = @"select a.device_type_id,
       dt.name,
       dt.plural_name
  from(select t.device_type_id from driver.message_types t where t.driver_type_id =:driverId
         union
        select sc.device_type_id from driver.action_types sc where sc.driver_type_id =:driverId) a,
       driver.device_types dt
 where a.device_type_id = dt.device_type_id
order by a.device_type_id";

        /// <summary>
        /// Запись информации по типу устройства в БД
        /// </summary>
        /// <param name="conn">Открытое подключение к БД</param>
        public void Insert(NpgsqlConnection conn, int driverId)
        {
            // Children are written in the order messages, actions, menu, each with this type's Id
            // as the owning key.
            if (DeviceMessageList != null && DeviceMessageList.Count > 0)
                DeviceMessageList.ForEach(x => x.Insert(conn, driverId, Id));
            if (DeviceActionList != null && DeviceActionList.Count > 0)
                DeviceActionList.ForEach(x =>  x.Insert(conn, driverId, Id));
            if (DeviceMenuList != null && DeviceMenuList.Count > 0)
                DeviceMenuList.ForEach(x => x.Insert(conn, driverId, Id));
        }

        public void Delete(NpgsqlConnection conn, int driverId)
        {
            // Deletes run in the reverse of Insert's order, menu first and messages last.
            if (DeviceMenuList != null && DeviceMenuList.Count > 0)
                DeviceMenuList.ForEach(x => x.Delete(conn, driverId, Id));
            if (DeviceActionList != null && DeviceActionList.Count > 0)
                DeviceActionList.ForEach(x => x.Delete(conn, driverId, Id));
            if (DeviceMessageList != null && DeviceMessageList.Count > 0)
                DeviceMessageList.ForEach(x => x.Delete(conn, driverId, Id));
        }
    }

    internal class DevTypeFullComparer : IEqualityComparer<DevType>
    {
        public bool Equals(DevType x, DevType y)
        {
            // Two nulls compare equal, while a null against a non-null compares unequal, because
            // the lifted int? comparison is used.
            return x?.Id == y?.Id;
        }

        public int GetHashCode(DevType obj)
        {
            // The hash uses Id alone, which keeps it consistent with Equals; a null obj throws
            // NullReferenceException here.
            return obj.Id.GetHashCode();
        }
    }
}
