/*
 * The context the exporters run in: the open connection, one XML file per entity type in the
 * export folder, and events through which the progress page shows the log and the progress. The
 * events are raised on the exporting thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin {
    public class ExportContext : IEntityExportContext {
        private readonly string _exportFolder;

        /// <summary>
        /// Creates the export folder when it does not exist yet.
        /// </summary>
        public ExportContext( FbConnection connection, string exportFolder, List<string> exportServerNameList ) {
            Connection = connection;
            _exportFolder = exportFolder;
            ExportServerNameList = exportServerNameList;
            Directory.CreateDirectory( exportFolder );
        }

        public FbConnection Connection { get; }

        public List<string> ExportServerNameList { get; }

        public event Action<string> EventLogged;

        public event Action<Exception> ExceptionLogged;

        public event Action<string, OperationProgressType> OperationStarted;

        public event Action<int> ProgressReported;

        public void LogEvent( string message ) {
            EventLogged?.Invoke( message );
        }

        public void LogException( Exception e ) {
            ExceptionLogged?.Invoke( e );
        }

        public void LogStartOperation( string name, OperationProgressType operationProgressType = OperationProgressType.Percentage ) {
            OperationStarted?.Invoke( name, operationProgressType );
        }

        public void ReportProgress( int percent ) {
            ProgressReported?.Invoke( percent );
        }

        /// <summary>
        /// The file of an entity type: its name with .xml in the export folder.
        /// </summary>
        private string GetEntityFilePath( ExportEntityType type ) {
            return Path.Combine( _exportFolder, type + ".xml" );
        }

        public void SaveEntity( ExportEntityType type, XElement info ) {
            new XDocument( info ).Save( GetEntityFilePath( type ) );
        }

        public XmlWriter GetXmlWriter( ExportEntityType type ) {
            return XmlWriter.Create( GetEntityFilePath( type ), new XmlWriterSettings { Indent = true } );
        }
    }
}
