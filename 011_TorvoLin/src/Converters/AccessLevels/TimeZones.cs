/*
 * Reads every row of the TMZONES table over the context's Firebird connection and turns each row
 * into a timeZone element under one timeZoneList root. The root is then handed to the context as a
 * TimeZoneList entity. The nested query class holds the SQL text together with the column ordinals
 * the reader uses, so the two must change together. Export logs the start first, builds the whole
 * tree in memory, and saves only after the reader is closed.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Xml.Linq;

namespace TorvoLin.Converters.AccessLevels
{
	/// <summary>
	/// Расписания\Временные блоки и временные зоны
	/// </summary>
	public static class TimeZones
	{
		/// <summary>
		/// Display name for this export step; nothing inside this class uses it.
		/// </summary>
		public const string HumanReadableName = "Временнные блоки и временные зоны";

		/// <summary>
		/// Returns true after saving the list, or false when the query yields no rows, in which
		/// case nothing is saved. Database errors are not caught here and reach the caller.
		/// </summary>
		public static bool Export(IEntityExportContext context)
		{
			context.LogStartOperation("Экспорт временных зон");

			// The root is filled inside the loop and saved only after the loop ends.
			XElement info = new XElement("timeZoneList");

			// These using blocks dispose the command and reader, but the connection belongs to the
			// context and must already be open, since nothing here opens it.
			using (FbCommand cmd = context.Connection.CreateCommand())
			{
				cmd.CommandType = System.Data.CommandType.Text;
				cmd.CommandText = SqlSelectTimeZones.QueryText;

				using (FbDataReader reader = cmd.ExecuteReader())
				{
					// An empty table ends the export early: the start of the operation has been
					// logged, but no entity is saved and the caller sees false.
					if (!reader.HasRows) return false;

					while (reader.Read())
					{
						// Each row becomes one element, and every column becomes an attribute
						// named after it, read by ordinal through DbHelper.GetNullableValue. Block
						// fields repeat on each zone row, so block 1 with zones 1 and 2 yields two
						// timeZone elements that both carry BLOCKNO 1 and the same BLOCKNAME.
						XElement xtimeZone =
							new XElement(
								"timeZone",
								new XAttribute("BLOCKNO", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.BLOCKNO)),
								new XAttribute("BLOCKNAME", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.BLOCKNAME)),
								new XAttribute("PERIOD", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.PERIOD)),
								new XAttribute("STARTDATE", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.STARTDATE)),
								new XAttribute("ELSNOTUSEHOL", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.ELSNOTUSEHOL)),
								new XAttribute("ZONENO", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.ZONENO)),
								new XAttribute("ZONENAME", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.ZONENAME)),
								new XAttribute("STARTTIME", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.STARTTIME)),
								new XAttribute("ENDTIME", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.ENDTIME)),
								new XAttribute("SUNDAY", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.SUNDAY)),
								new XAttribute("MONDAY", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.MONDAY)),
								new XAttribute("TEUSDAY", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.TEUSDAY)),
								new XAttribute("WEDNESDAY", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.WEDNESDAY)),
								new XAttribute("THIRSDAY", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.THIRSDAY)),
								new XAttribute("FRIDAY", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.FRIDAY)),
								new XAttribute("SATURDAY", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.SATURDAY)),
								new XAttribute("HOLIDAY", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.HOLIDAY)),
								new XAttribute("HOLIDAY2", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.HOLIDAY2)),
								new XAttribute("DAY8", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY8)),
								new XAttribute("DAY9", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY9)),
								new XAttribute("DAY10", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY10)),
								new XAttribute("DAY11", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY11)),
								new XAttribute("DAY12", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY12)),
								new XAttribute("DAY13", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY13)),
								new XAttribute("DAY14", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY14)),
								new XAttribute("DAY15", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY15)),
								new XAttribute("DAY16", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY16)),
								new XAttribute("DAY17", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY17)),
								new XAttribute("DAY18", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY18)),
								new XAttribute("DAY19", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY19)),
								new XAttribute("DAY20", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY20)),
								new XAttribute("DAY21", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY21)),
								new XAttribute("DAY22", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY22)),
								new XAttribute("DAY23", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY23)),
								new XAttribute("DAY24", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY24)),
								new XAttribute("DAY25", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY25)),
								new XAttribute("DAY26", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY26)),
								new XAttribute("DAY27", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY27)),
								new XAttribute("DAY28", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY28)),
								new XAttribute("DAY29", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY29)),
								new XAttribute("DAY30", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY30)),
								new XAttribute("DAY31", DbHelper.GetNullableValue(reader, SqlSelectTimeZones.DAY31))
								);


						info.Add(xtimeZone);
					}
				}
			}

			// This call comes after the using blocks, so the reader is closed before the context
			// handles the entity.
			context.SaveEntity(VersionConverter.Common.ExportEntityType.TimeZoneList, info);

			return true;
		}

		/// <summary>
		/// Keeps the query and the positions of its columns together; each constant is the
		/// zero-based index of that column in the select list.
		/// </summary>
		private static class SqlSelectTimeZones
		{
			/// <summary>
			/// Sorting by BLOCKNO and then ZONENO makes the exported elements come out grouped by
			/// block, with zones in ascending order inside each block.
			/// </summary>
			public const string QueryText =
@"select BLOCKNO, BLOCKNAME, PERIOD, STARTDATE, ELSNOTUSEHOL, ZONENO, ZONENAME, STARTTIME, ENDTIME, SUNDAY, MONDAY, TEUSDAY, WEDNESDAY, THIRSDAY, FRIDAY, SATURDAY, HOLIDAY, HOLIDAY2, 
DAY8, DAY9, DAY10, DAY11, DAY12, DAY13, DAY14, DAY15, DAY16, DAY17, DAY18, DAY19, DAY20, DAY21, DAY22, DAY23, DAY24, DAY25, DAY26, DAY27, DAY28, DAY29, DAY30, DAY31 
from TMZONES 
order by BLOCKNO, ZONENO";

			/// <summary>
			/// The ordinals follow the select list exactly. Adding, removing or reordering a column
			/// in QueryText means renumbering every constant after it, or attributes will read the
			/// wrong column.
			/// </summary>
			public const int BLOCKNO = 0;
			public const int BLOCKNAME = 1;
			public const int PERIOD = 2;
			public const int STARTDATE = 3;
			public const int ELSNOTUSEHOL = 4;
			public const int ZONENO = 5;
			public const int ZONENAME = 6;
			public const int STARTTIME = 7;
			public const int ENDTIME = 8;
			public const int SUNDAY = 9;
			public const int MONDAY = 10;
			public const int TEUSDAY = 11;
			public const int WEDNESDAY = 12;
			public const int THIRSDAY = 13;
			public const int FRIDAY = 14;
			public const int SATURDAY = 15;
			public const int HOLIDAY = 16;
			public const int HOLIDAY2 = 17;
			/// <summary>
			/// DAY8 to DAY31 take indexes 18 to 41, so the 42 selected columns map to 0 through 41.
			/// </summary>
			public const int DAY8 = 18;
			public const int DAY9 = 19;
			public const int DAY10 = 20;
			public const int DAY11 = 21;
			public const int DAY12 = 22;
			public const int DAY13 = 23;
			public const int DAY14 = 24;
			public const int DAY15 = 25;
			public const int DAY16 = 26;
			public const int DAY17 = 27;
			public const int DAY18 = 28;
			public const int DAY19 = 29;
			public const int DAY20 = 30;
			public const int DAY21 = 31;
			public const int DAY22 = 32;
			public const int DAY23 = 33;
			public const int DAY24 = 34;
			public const int DAY25 = 35;
			public const int DAY26 = 36;
			public const int DAY27 = 37;
			public const int DAY28 = 38;
			public const int DAY29 = 39;
			public const int DAY30 = 40;
			public const int DAY31 = 41;
		}
	}
}
