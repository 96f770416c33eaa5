namespace VersionConverter.Common
{
    using System.Xml.Linq;

    /// <summary>
    /// Описывает единицу миграции версии устройства из исходного представления в целевое. 
    /// </summary>
    public interface IMigrationUnit
    {
        /// <summary>
        /// Идентификационный номер драйвера, которому соотвествует данная единица миграции.
        /// </summary>
        int DriverId { get; }

        /// <summary>
        /// Название миграции.
        /// </summary>
        /// <remarks> Используется только при формировании отчета о миграции. Локализация не требуется. </remarks>
        string Description { get; }

        /// <summary>
        /// Выполняет миграцию. Преобразует <see cref="IVideoMigrationDataContext.TargetRecords"/> контекста миграции.
        /// </summary>
        /// <remarks>Для обратной совместимости. Будет удален после отказа от старого драйвера.</remarks>
        /// <param name="dataContext">Контекст миграции.</param>
        void Migrate(IVideoMigrationDataContext dataContext);

        /// <summary>
        /// Выполняет миграцию. Преобразует структуру контекста миграции.
        /// </summary>
        /// <param name="updateTargetsNode">Контекст миграции.</param>
        void Migrate(XElement updateTargetsNode);

        /// <summary>
        /// Gets the name of the driver associated with these data.
        /// </summary>
        string DriverName { get; }

    }
}
