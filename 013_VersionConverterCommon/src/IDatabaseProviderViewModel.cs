/*
 * Exposes a provider together with its name and an error flag.
 */
namespace VersionConverter.Common
{
    public interface IDatabaseProviderViewModel
    {
        string Name { get; }
        IDatabaseProvider Provider { get; }
        bool HasErrors { get; }
    }
}
