/*
 * Builds each sample database with only its CREATE TABLE statements and checks that each of the
 * three converters then returns false and saves no entity.
 */
namespace DriverConverters.Tests
{
    using VersionConverter.Common;
    using Xunit;

    public class EmptyDatabaseTests
    {
        /// <summary>
        /// The property is read anew for every theory run, so each case gets a fresh converter
        /// instance.
        /// </summary>
        public static TheoryData<string, IDriverConverter> Converters => new TheoryData<string, IDriverConverter>
        {
            { "peridect.sql", new VersionConverter.Driver.Peridect.Converter() },
            { "c2000.sql", new VersionConverter.Driver.C2000.Converter() },
            { "zarya.sql", new ZaryaConverter.Converter() },
        };

        [Theory]
        [MemberData(nameof(Converters))]
        public void ExportOfTablesWithoutRowsIsFalseAndSavesNothing(string script, IDriverConverter converter)
        {
            // false as the second argument skips every statement that is not a table creation, so
            // the tables exist but hold no rows.
            using (var database = new SampleDatabase(script, false))
            {
                Assert.False(database.Export(converter, out var saved));
                Assert.Empty(saved);
            }
        }
    }
}
