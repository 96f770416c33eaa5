/*
 * Exports one driver through the given context and returns a bool result.
 */
namespace VersionConverter.Common
{
    public interface IDriverConverter
    {
        bool ExportDriver(IExportContext context);
    }
}
