/*
 * Reading helpers shared by the exporters.
 */
using System;
using System.Data;

namespace TorvoLin {
    public static class DbHelper {
        /// <summary>
        /// The column's value, or "" when it is NULL, so callers can call ToString on the result
        /// and compare it with "".
        /// </summary>
        public static object GetNullableValue( IDataRecord reader, int index ) {
            return reader.IsDBNull( index ) ? "" : reader.GetValue( index );
        }
    }
}
