/*
 * Runs one SQL text against the export context's Firebird connection and reads its rows forward
 * only, returning typed values looked up by column name. A caller builds it with the context and
 * SQL, calls Open, then loops on ReadData and reads fields with the GetFieldByNameAs methods. Each
 * getter returns the supplied default when the query is not open, the column is missing, the value
 * is NULL or the read throws. Errors in Open and in the getters are logged through the context
 * rather than rethrown. Close disposes the reader and command and also clears the context and SQL,
 * so running the query again needs a new instance.
 */
using System;
using System.Data;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;

namespace VersionConverter.Driver.Solrilor
{
    internal class Query
    {
        IExportContext fExportContext;

        private string fSQL;
        private FbCommand fCommand;
        private FbDataReader fReader;
        /// <summary>
        /// Set to true only by a successful Open and reset by ClearQuery; every getter checks it
        /// before touching fReader.
        /// </summary>
        private bool fActive;

        /// <summary>
        /// Only stores the inputs; no command or reader exists until Open.
        /// </summary>
        private void InitQuery(IExportContext aContext, string aSQL)
        {
            fExportContext = aContext;

            fSQL = aSQL;
            fActive = false;
        }

        public Query(IExportContext aContext, string aSQL)
        {
            InitQuery(aContext, aSQL);
        }

        /// <summary>
        /// The finalizer only clears fields; Close also disposes the reader and command.
        /// </summary>
        ~Query()
        {
            ClearQuery();
        }

        public bool Open()
        {
            try
            {
                fCommand = fExportContext.Connection.CreateCommand();
                fCommand.CommandType = CommandType.Text;
                fCommand.CommandText = fSQL;

                // The new reader sits before the first row, so ReadData must succeed before any
                // getter sees data.
                fReader = fCommand.ExecuteReader();

                fActive = true;
            }
            catch (Exception E)
            {
                // ExecuteReader may have failed after fCommand was already created, so Close is
                // still needed to dispose it.
                fActive = false;
                fExportContext.LogEvent(String.Format("Exception Query.Open() Message: {0} Source: {1}", E.Message, E.Source));
            }
            return fActive;
        }

        public bool ReadData()
        {
            // False when Open never produced a reader, so a read loop over a failed query simply
            // runs zero times.
            return ((fReader != null) && fReader.Read());
        }

        private void ClearQuery()
        {
            if (fExportContext != null)
            {
                fExportContext = null;
            }

            fSQL = "";

            if (fReader != null)
            {
                fReader = null;
            }

            if (fCommand != null)
            {
                fCommand = null;
            }

            fActive = false;
        }

        public void Close()
        {
            // The reader is disposed before the command that produced it.
            fReader?.Dispose();
            fCommand?.Dispose();
            ClearQuery();
        }

        /// <summary>
        /// Linear scan comparing upper-cased names that returns the first match, or -1 when none
        /// matches or the query is inactive; for example "name" finds a column NAME at index 2 and
        /// returns 2. Every getter call repeats this scan.
        /// </summary>
        private int GetFieldColumn(string aFieldName)
        {
            int Result = -1;
            if (fActive)
            {
                for (int i = 0; i < fReader.FieldCount; i++)
                {
                    if (fReader.GetName(i).ToUpper() == aFieldName.ToUpper())
                    {
                        Result = i;
                        break;
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// If the column holds a type that GetInt32 cannot convert, the exception is logged and
        /// DefValue is returned, as in the other getters.
        /// </summary>
        public int GetFieldByNameAsInt32(string aFieldName, int DefValue)
        {
            int res = DefValue;
            try
            {
                if (fActive)
                {
                    int colId = GetFieldColumn(aFieldName);
                    if ((colId != -1) && !fReader.IsDBNull(colId))
                    {
                        res = fReader.GetInt32(colId);
                    }
                }
            }
            catch (Exception E)
            {
                fExportContext.LogEvent(String.Format("Exception Query.GetFieldByNameAsInt32() Message: {0} Source: {1}", E.Message, E.Source));
            }
            return res;
        }

        public string GetFieldByNameAsString(string aFieldName, string DefValue)
        {
            string res = DefValue;
            try
            {
                if (fActive)
                {
                    int colId = GetFieldColumn(aFieldName);
                    if ((colId != -1) && !fReader.IsDBNull(colId))
                    {
                        // Trailing blanks are removed, so a value "ABC" padded with spaces to ten
                        // characters comes back as "ABC".
                        res = fReader.GetString(colId).TrimEnd();
                    }
                }
            }
            catch (Exception E)
            {
                fExportContext.LogEvent(String.Format("Exception Query.GetFieldByNameAsString() Message: {0} Source: {1}", E.Message, E.Source));
            }
            return res;
        }

        public string GetFieldByNameAsBlobString(string aFieldName, string DefValue)
        {
            string res = DefValue;

            try
            {
                if (fActive)
                {
                    int colId = GetFieldColumn(aFieldName);
                    if ((colId != -1) && !fReader.IsDBNull(colId))
                    {
                        // A non-binary column makes the cast throw, which is logged and leaves the
                        // default.
                        var blob = (byte[])fReader[colId];
                        // Bytes are always decoded with code page 1251, whatever character set the
                        // column declares.
                        res = Encoding.GetEncoding("windows-1251").GetString(blob);
                    }
                }
            }
            catch (Exception E)
            {
                fExportContext.LogEvent(String.Format("Exception Query.GetFieldByNameAsString() Message: {0} Source: {1}", E.Message, E.Source));
            }

            return res;
        }

        public double GetFieldByNameAsDouble(string aFieldName, double DefValue)
        {
            double res = DefValue;
            try
            {
                if (fActive)
                {
                    int colId = GetFieldColumn(aFieldName);
                    if ((colId != -1) && !fReader.IsDBNull(colId))
                    {
                        // A value that cannot be converted to double is logged and leaves
                        // DefValue.
                        res = fReader.GetDouble(colId);
                    }
                }
            }
            catch (Exception E)
            {
                fExportContext.LogEvent(String.Format("Exception Query.GetFieldByNameAsDouble() Message: {0} Source: {1}", E.Message, E.Source));
            }
            return res;
        }

        public DateTime GetFieldByNameAsDateTime(string aFieldName, DateTime DefValue)
        {
            var res = DefValue;
            try
            {
                if (fActive)
                {
                    int colId = GetFieldColumn(aFieldName);
                    if ((colId != -1) && !fReader.IsDBNull(colId))
                    {
                        // A NULL timestamp keeps DefValue, so callers can pass a sentinel date to
                        // detect a missing value.
                        res = fReader.GetDateTime(colId);
                    }
                }
            }
            catch (Exception E)
            {
                fExportContext.LogEvent(String.Format("Exception Query.GetFieldByNameAsDateTime() Message: {0} Source: {1}", E.Message, E.Source));
            }
            return res;
        }
    }
}
