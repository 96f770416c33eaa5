/*
 * Opens a PostgreSQL connection from the shared static builder, returning null when no builder is
 * set or opening fails.
 */
using System;

using Npgsql;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml {
	internal static class ConnectionPart {
		public static NpgsqlConnectionStringBuilder ConnectionSource;

		public static NpgsqlConnection GetConnection() {
			if(ConnectionSource == null) {
				return null;
			}

			try {
				NpgsqlConnection connection = new NpgsqlConnection(ConnectionSource.ConnectionString);
				connection.Open();
				return connection;
			} catch(Exception ex) {
				Logger.LogError("При подключении к БД произошла ошибка: " + ex.Message + ".");
				return null;
			}
		}
	}
}
