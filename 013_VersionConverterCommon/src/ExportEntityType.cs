namespace VersionConverter.Common
{
    /// <summary>
    /// Сущости данных базы, для которой возможен экспорт данных.
    /// </summary>
    public enum ExportEntityType
    {

        /// <summary>
        /// Список типов устройств. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DictValList"/>.
        /// </summary>
        DictValList,

        /// <summary>
        /// Список системных типов устройств. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DictValSystemValuesList"/>.
        /// </summary>
        DictValSystemValuesList,

        /// <summary>
        /// Список всех типов устройств по умолчанию. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DictValDefaultAllTypesList"/>.
        /// </summary>
        DictValDefaultAllTypesList,

        /// <summary>
        /// Список типов устройств по умолчанию для постоянных пропусков. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DictValDefaultPermanentList"/>.
        /// </summary>
        DictValDefaultPermanentList,

        /// <summary>
        /// Список типов устройств по умолчанию для временных пропусков. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DictValDefaultTempList"/>.
        /// </summary>
        DictValDefaultTempList,

        /// <summary>
        /// Список типов устройств по умолчанию для разовых пропусков. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DictValDefaultOnceList"/>.
        /// </summary>
        DictValDefaultOnceList,

        /// <summary>
        /// Структура подразделений - организаций. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.OrgStructure"/>.
        /// </summary>
        OrgStructure,

        /// <summary>
        /// Список карт. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.CardList"/>.
        /// </summary>
        CardList,

        /// <summary>
        /// Список карт осмотра паспорта. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.CardInsertedByPassPreparerList"/>.
        /// </summary>
        CardInsertedByPassPreparerList,

        /// <summary>
        /// Список специальных полей. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.AdditionalFieldList"/>.
        /// </summary>
        AdditionalFieldList,

        /// <summary>
        /// Список клиентов. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.PersonList"/>.
        /// </summary>
        PersonList,

        /// <summary>
        /// Список уровней доступа. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.AccessLevelList"/>.
        /// </summary>
        AccessLevelList,

        /// <summary>
        /// Список паспортов. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.PassList"/>
        /// </summary>
        PassList,

        /// <summary>
        /// Параметры нумерации паспортов. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.PassNumerationSettings"/>.
        /// </summary>
        PassNumerationSettings,

        /// <summary>
        /// Следующий номер паспорта при последовательной нумерации. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.PassNumerationNextNumber"/>.
        /// </summary>
        PassNumerationNextNumber,

        /// <summary>
        /// Список констант базы данных. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.BConsts"/>.
        /// </summary>
        BConsts,

        /// <summary>
        /// Список глобальных параметров. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.GlobParams"/>.
        /// </summary>
        GlobParams,

        /// <summary>
        /// Список праздников. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.HolidayList"/>.
        /// </summary>
        HolidayList,

        /// <summary>
        /// Список приоритетов заявок. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.PriorityList"/>.
        /// </summary>
        PriorityList,

        /// <summary>
        /// Фотографии клиентов. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.PhotoIdentification"/>.
        /// </summary>
        PhotoIdentification,

        /// <summary>
        /// Список рабочих мест. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.WorkstationList"/>.
        /// </summary>
        WorkstationList,

        /// <summary>
        /// Список сообщений. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.MessageList"/>.
        /// </summary>
        MessageList,

        /// <summary>
        ///  Операторские профили. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.OperatorProfiles"/>.
        /// </summary>
        OperatorProfiles,

        /// <summary>
        /// Операторские учетки. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.Opers"/>.
        /// </summary>
        Opers,

        /// <summary>
        /// Линии привилегий. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.OperatorProfilesPrivileges"/>.
        /// </summary>
        OperatorProfilesPrivileges,

        /// <summary>
        /// Логические привилегии. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.OperatorProfilesByPrivileges"/>.
        /// </summary>
        OperatorProfilesByPrivileges,

        /// <summary>
        /// Операторские привилегии. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.OpPrivList"/>.
        /// </summary>
        OpPrivList,

        /// <summary>
        /// Зоны контроля доступа. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DoorZoneList"/>.
        /// </summary>
        DoorZoneList,

        /// <summary>
        /// Функциональные зоны доступа. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DoorZoneDefinition"/>.
        /// </summary>
        DoorZoneDefinition,

        /// <summary>
        /// Сообщения оповащения о состоянии зоны контроля доступа. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.DoorZoneMessageList"/>.
        /// </summary>
        DoorZoneMessageList,

        /// <summary>
        /// Время доступа. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.TimeZoneList"/>.
        /// </summary>
        TimeZoneList,

        /// <summary>
        /// Атомарные привилегии доступа. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.AccessLevelStructureList"/>.
        /// </summary>
        AccessLevelStructureList,

        /// <summary>
        /// Перечень объектов, помещённых на карту. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.MapContentList"/>.
        /// </summary>
        MapContentList,

        /// <summary>
        /// Графические карты. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.MapList"/>.
        /// </summary>
        MapList,

        /// <summary>
        /// Множества карт. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.MapsetList"/>.
        /// </summary>
        MapsetList,

        /// <summary>
        /// Список устройств, помещённых на графические карты. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.MapDeviceList"/>.
        /// </summary>
        MapDeviceList,

        /// <summary>
        /// Список полигонов для зон контроля доступа. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.MapPolygonList"/>.
        /// </summary>
        MapPolygonList,

        /// <summary>
        /// Список скриптов. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.ScriptList"/>.
        /// </summary>
        ScriptList,

        /// <summary>
        /// Список действий скриптов. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.ScriptActionList"/>.
        /// </summary>
        ScriptActionList,

        /// <summary>
        /// Список тригреров скриптов. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.ScriptTriggerList"/>.
        /// </summary>
        ScriptTriggerList,

        /// <summary>
        /// Структура зависимостей непривязанных подразделений. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.OrphanDepStructure"/>.
        /// </summary>
        OrphanDepStructure,

        /// <summary>
        /// Информация для миграции данных на модифицированных драйверах видео.
        /// </summary>
        VideoMigration,

        /// <summary>
        /// Список привилегий использования скриптов. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.ScriptRestrictedProfileList"/>.
        /// </summary>
        ScriptRestrictedProfileList,

        /// <summary>
        /// Настройки контроля возврата пропуска. Тип <see cref="ExportEntityType"/> - <see cref="ExportEntityType.PassReturnSettings"/>.
        /// </summary>
        PassReturnSettings,
    }
}
