/*
 * Exports the sample database once per test class and checks the XML files that the export page
 * writes. ExportFixture sets the connection, the ticked server list, the export folder and
 * Program's state, runs ExportProgressForm until it closes, and then saves the resulting state and
 * failure flags. xUnit creates the fixture once and hands it to ExportTests, whose tests only read
 * the saved results and the files in Folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TorvoLin.Tests {
    /// <summary>
    /// Runs the export page once over the sample database with SRV2 ticked (the exporters keep
    /// referenced ids in static sets, so one export per process).
    /// </summary>
    public sealed class ExportFixture : IDisposable {
        /// <summary>
        /// Created together with the fixture and dropped in Dispose, so the database outlives every
        /// test of the class.
        /// </summary>
        private readonly TestDatabase _database = new TestDatabase();

        public string Folder { get; } = TestDatabase.NewTempFolder( "torvolin-export-" );
        public AppState StateAfterExport { get; }
        public bool Failed { get; }
        public string FailMessage { get; }

        /// <summary>
        /// The static settings have to be in place before the form is shown, because the form reads
        /// them while exporting.
        /// </summary>
        public ExportFixture() {
            FireBirdConnectionPart.SetConnectionParams( TestDatabase.Password, _database.File, TestDatabase.Host, TestDatabase.Port );
            Exporter.SetExportServerNameList( new[] { "SRV2" } );
            Program.ExportFolder = Folder;
            // Reset so that a failure flag left behind by an earlier test cannot be read as a
            // failure of this export.
            Program.MainOperationFailed = false;
            Program.State = AppState.Exporting;

            Ui.Run( () => {
                using ( var form = new ExportProgressForm() ) {
                    form.ShowDialog();
                }
            } );

            // Copied right away, since Program's members are static and later tests overwrite
            // them.
            StateAfterExport = Program.State;
            Failed = Program.MainOperationFailed;
            FailMessage = Program.FailMessage;
        }

        /// <summary>
        /// Each entity type is written to its own file named after the type, for example
        /// PassList.xml.
        /// </summary>
        public XElement Load( string entityType ) => XElement.Load( Path.Combine( Folder, entityType + ".xml" ) );

        /// <summary>
        /// Drops the database first and then deletes the export folder with everything in it.
        /// </summary>
        public void Dispose() {
            _database.Dispose();
            Directory.Delete( Folder, true );
        }
    }

    public class ExportTests : IClassFixture<ExportFixture> {
        private readonly ExportFixture _export;

        public ExportTests( ExportFixture export ) {
            _export = export;
        }

        /// <summary>
        /// Returns the given attribute of every child element in document order; an element without
        /// the attribute gives null.
        /// </summary>
        private string[] Ids( string entityType, string attribute ) =>
            _export.Load( entityType ).Elements().Select( e => (string) e.Attribute( attribute ) ).ToArray();

        [Fact]
        public void ExportWritesEveryEntityFileAndMovesToFinish() {
            Assert.False( _export.Failed, _export.FailMessage );
            Assert.Equal( AppState.Finish, _export.StateAfterExport );

            var expected = new[] {
                "AccessLevelList", "AccessLevelStructureList", "AdditionalFieldList", "BConsts", "CardList",
                "DictValDefaultOnceList", "DictValDefaultPermanentList", "DictValDefaultTempList", "DictValList",
                "DoorZoneDefinition", "DoorZoneList", "DoorZoneMessageList", "GlobParams", "HolidayList",
                "MapContentList", "MapDeviceList", "MapList", "MapPolygonList", "MapsetList", "MessageList",
                "OpPrivList", "OperatorProfiles", "Opers", "OrgStructure", "OrphanDepStructure",
                "PassList", "PassNumerationNextNumber", "PassNumerationSettings", "PersonList",
                "PhotoIdentification", "PriorityList", "ScriptActionList", "ScriptList", "ScriptTriggerList",
                "TimeZoneList", "WorkstationList"
            };
            // Directory.GetFiles gives no fixed order, so the names are sorted ordinally to match
            // the list; comparing the whole sequence also fails on any missing or extra file.
            Assert.Equal( expected, Directory.GetFiles( _export.Folder ).Select( Path.GetFileNameWithoutExtension ).OrderBy( n => n, StringComparer.Ordinal ) );
            // Every file must hold at least one child element, so a type that exported no rows
            // fails here.
            Assert.All( expected, type => Assert.NotEmpty( _export.Load( type ).Elements() ) );
        }

        [Fact]
        public void PassesOfTheOwnAndTickedServersAreExportedAndOthersLeftOut() {
            // The array is compared in order, so the document order of the passes is checked as
            // well as which ids are present.
            Assert.Equal( new[] { "1", "2", "4" }, Ids( "PassList", "PASSID" ) );
        }

        [Fact]
        public void OnlyPersonsThatExportedPassesReferToAreExported() {
            Assert.Equal( new[] { "1", "4" }, Ids( "PersonList", "PERSONID" ) );
        }

        [Fact]
        public void CardsAndDictionaryValuesFollowServersAndPassReferences() {
            Assert.Equal( new[] { "1", "2", "4" }, Ids( "CardList", "id" ) );
            // Only this list is sorted before comparing, so the order in which dictionary values
            // are written is left open.
            Assert.Equal( new[] { "10", "11", "13", "14" }, Ids( "DictValList", "id" ).OrderBy( id => id ) );
        }

        [Fact]
        public void ExportedValuesComeFromTheRows() {
            var person = _export.Load( "PersonList" ).Elements().First();
            Assert.Equal( "Иванов", (string) person.Attribute( "NAME" ) );
            Assert.Equal( "Пропуск выдан", (string) person.Attribute( "COMMENTS" ) );
            // The photo blob is expected as the Base64 text of its bytes.
            Assert.Equal( Convert.ToBase64String( new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 } ), (string) person.Attribute( "PHOTO" ) );

            var card = _export.Load( "CardList" ).Elements().First();
            // The expected card number text is 1001 + 65536, that is "66537".
            Assert.Equal( ( 1001 + 65536 ).ToString(), (string) card.Attribute( "cardNo" ) );

            // Single fails unless exactly one orphan organization is exported; its department is a
            // nested dep element.
            var orphanOrg = _export.Load( "OrphanDepStructure" ).Elements().Single();
            Assert.Equal( "ООО Ромашка", (string) orphanOrg.Attribute( "name" ) );
            Assert.Equal( "Склад", (string) orphanOrg.Element( "dep" ).Attribute( "name" ) );

            // The trigger's enabled profile ids are written as a single attribute joined with ';'.
            Assert.Equal( "2;7", (string) _export.Load( "ScriptTriggerList" ).Element( "scriptTrigger" ).Attribute( "enabledProfileList" ) );
        }
    }
}
