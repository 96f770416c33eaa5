namespace VersionConverter.Common
{
    using System.Xml.Linq;

    /// <summary>
    /// Описывает статистику миграции. Потокобезопасная.
    /// </summary>
    public interface IVideoMigrationStats
    {
        /// <summary>
        /// Добавляет информацию по конкретному драйверу.
        /// </summary>
        /// <param name="statistic">Информация по конкретному драйверу.</param>
        void Add(DriverMigrationStatistic statistic);

        /// <summary>
        /// Создает и возвращает отчет в формате XML-элемента.
        /// </summary>
        XElement GetReport();

        /// <summary>
        /// Gets information regarding a specific driver.
        /// </summary>
        DriverMigrationStatistic this[int driverId] { get; }

        /// <summary>
        /// Удалаяет данные статистики.
        /// </summary>
        void Clear();
    }
}
