/*
 * Exports personnel records, keeping only the persons whose ids were recorded earlier through
 * SaveReferentialPersonId. Those ids go into a static HashSet shared by every call in the process,
 * so the calls that record them must run before Export. Export reads every PERSON row and skips
 * any row whose id is not in the set. It streams each remaining row to an XmlWriter as a person
 * element with the columns as attributes. For each exported person, it also passes the
 * organization, department and dictionary-value ids to OrgStructure and DictVal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using FirebirdSql.Data.FirebirdClient;
using VersionConverter.Common;
using VersionConverter.Common.Logger;

namespace TorvoLin.Converters.OrgAndStaff
{
    public static class Person
    {
        public const string HumanReadableName = "Данные о персонале";

        /// <summary>
        /// Holds the person ids collected through SaveReferentialPersonId. Nothing in this class
        /// clears it, so ids recorded in earlier calls still count in later exports.
        /// </summary>
        private static readonly HashSet<int> UsedPersonIdHashSet = new HashSet<int>();

        /// <summary>
        /// An immutable pair of a full name and a workplace. Both fields are set once in the
        /// constructor.
        /// </summary>
        public class PersonInfo
        {
            public readonly string FullName;
            public readonly string WorkPlace;

            public PersonInfo(string fullName, string workPlace)
            {
                FullName = fullName;
                WorkPlace = workPlace;
            }
        }

        /// <summary>
        /// Reads the value at fieldIndex from the caller's current row and records it as a used
        /// person id. The value is turned into text first, and empty text is skipped. For example,
        /// a value of 42 gives "42", so 42 is added.
        /// </summary>
        public static void SaveReferentialPersonId(FbDataReader reader, int fieldIndex)
        {
            var personIdString = DbHelper.GetNullableValue(reader, fieldIndex).ToString();
            if (personIdString != "")
            {
                // int.Parse throws a FormatException for text that is not a whole number. Adding
                // an id that is already recorded leaves the set unchanged.
                AddUsedPersonId(int.Parse(personIdString));
            }
        }

        private static void AddUsedPersonId(int personId)
        {
            UsedPersonIdHashSet.Add(personId);
        }

        private static bool IsPersonIdUsed(int personId)
        {
            // Export checks each row against this lookup, which runs in constant time.
            return UsedPersonIdHashSet.Contains(personId);
        }

        #region Queries

        private static class SqlSelectPerson
        {
            /// <summary>
            /// The query has no filter and selects all persons in no set order. Export does the
            /// selection in code through ExportCheck.
            /// </summary>
            public const string QueryText = @"select PERSONID, PERSONCATID, NAME, FIRSTNAME, SECONDNAME, TABLENO, AUTOTABLENO, CORP_CODE, PHOTO, COMMENTS, PHONE, POSTID, 
UP_NAME, UP_FIRSTNAME, UP_SECONDNAME, UP_TABLENO, 
DOCTYPEID, DOCSER, DOCNO, DOCISSUEDATE, DOCISSUEORGANID, BIRTHDATE, BIRTHPLACE, ADDRESS, SITIZENSHIPID, SEX, 
PRIORITY, ORGID, DEPID, CREATEDATE, CANCONFIRMREQUESTS, 
ADDFLD1, ADDFLD2, ADDFLD3, ADDFLD4, ADDFLD5, ADDFLD6, ADDFLD7, ADDFLD8, ADDFLD9, ADDFLD10, 
ADDFLD11, ADDFLD12, ADDFLD13, ADDFLD14, ADDFLD15, ADDFLD16, ADDFLD17, ADDFLD18, ADDFLD19, ADDFLD20, SERVERID 
FROM PERSON";

            /// <summary>
            /// Each ordinal is the position of its column in the select list. For example, COMMENTS
            /// = 9 and PHOTO = 8 point at the two binary columns read directly in
            /// GetPersonNodeFromReader.
            /// </summary>
            public const int PERSONID = 0;
            public const int PERSONCATID = 1;
            public const int NAME = 2;
            public const int FIRSTNAME = 3;
            public const int SECONDNAME = 4;
            public const int TABLENO = 5;
            public const int AUTOTABLENO = 6;
            public const int CORP_CODE = 7;
            public const int PHOTO = 8;
            public const int COMMENTS = 9;
            public const int PHONE = 10;
            public const int POSTID = 11;
            public const int UP_NAME = 12;
            public const int UP_FIRSTNAME = 13;
            public const int UP_SECONDNAME = 14;
            public const int UP_TABLENO = 15;
            public const int DOCTYPEID = 16;
            public const int DOCSER = 17;
            public const int DOCNO = 18;
            public const int DOCISSUEDATE = 19;
            public const int DOCISSUEORGANID = 20;
            public const int BIRTHDATE = 21;
            public const int BIRTHPLACE = 22;
            public const int ADDRESS = 23;
            public const int SITIZENSHIPID = 24;
            public const int SEX = 25;
            public const int PRIORITY = 26;
            public const int ORGID = 27;
            public const int DEPID = 28;
            public const int CREATEDATE = 29;
            public const int CANCONFIRMREQUESTS = 30;
            public const int ADDFLD1 = 31;
            public const int ADDFLD2 = 32;
            public const int ADDFLD3 = 33;
            public const int ADDFLD4 = 34;
            public const int ADDFLD5 = 35;
            public const int ADDFLD6 = 36;
            public const int ADDFLD7 = 37;
            public const int ADDFLD8 = 38;
            public const int ADDFLD9 = 39;
            public const int ADDFLD10 = 40;
            public const int ADDFLD11 = 41;
            public const int ADDFLD12 = 42;
            public const int ADDFLD13 = 43;
            public const int ADDFLD14 = 44;
            public const int ADDFLD15 = 45;
            public const int ADDFLD16 = 46;
            public const int ADDFLD17 = 47;
            public const int ADDFLD18 = 48;
            public const int ADDFLD19 = 49;
            public const int ADDFLD20 = 50;
            public const int SERVERID = 51;
        }

        #endregion

        /// <summary>
        /// Builds one person element from the current row. COMMENTS and PHOTO are handled
        /// separately from the other columns because they are read as raw byte arrays.
        /// </summary>
        private static XElement GetPersonNodeFromReader(FbDataReader reader)
        {
            string comments = String.Empty;

            if (!reader.IsDBNull(SqlSelectPerson.COMMENTS))
            {
                // The COMMENTS bytes are decoded as Windows-1251 text.
                comments = Encoding.GetEncoding("windows-1251").GetString((Byte[])(reader[SqlSelectPerson.COMMENTS]));

                // If the decoded text holds any character that XML does not allow, the whole
                // comment is replaced with an empty string. Without this, writing the attribute
                // later could fail.
                if (XmlHelper.ContainsIllegalXmlChars(comments))
                {
                    comments = String.Empty;
                }
            }

            // The photo is written as Base64 text, or as an empty string when it is NULL. Every
            // other column goes through DbHelper.GetNullableValue.
            return new XElement("person",
                new XAttribute("PERSONID", DbHelper.GetNullableValue(reader, SqlSelectPerson.PERSONID)),
                new XAttribute("PERSONCATID", DbHelper.GetNullableValue(reader, SqlSelectPerson.PERSONCATID)),
                new XAttribute("NAME", DbHelper.GetNullableValue(reader, SqlSelectPerson.NAME)),
                new XAttribute("FIRSTNAME", DbHelper.GetNullableValue(reader, SqlSelectPerson.FIRSTNAME)),
                new XAttribute("SECONDNAME", DbHelper.GetNullableValue(reader, SqlSelectPerson.SECONDNAME)),
                new XAttribute("TABLENO", DbHelper.GetNullableValue(reader, SqlSelectPerson.TABLENO)),
                new XAttribute("AUTOTABLENO", DbHelper.GetNullableValue(reader, SqlSelectPerson.AUTOTABLENO)),
                new XAttribute("CORP_CODE", DbHelper.GetNullableValue(reader, SqlSelectPerson.CORP_CODE)),
                new XAttribute("PHOTO",
                    reader.IsDBNull(SqlSelectPerson.PHOTO)
                        ? ""
                        : Convert.ToBase64String((Byte[])(reader[SqlSelectPerson.PHOTO]))),
                new XAttribute("COMMENTS", comments),
                new XAttribute("PHONE", DbHelper.GetNullableValue(reader, SqlSelectPerson.PHONE)),
                new XAttribute("POSTID", DbHelper.GetNullableValue(reader, SqlSelectPerson.POSTID)),
                new XAttribute("UP_NAME", DbHelper.GetNullableValue(reader, SqlSelectPerson.UP_NAME)),
                new XAttribute("UP_FIRSTNAME", DbHelper.GetNullableValue(reader, SqlSelectPerson.UP_FIRSTNAME)),
                new XAttribute("UP_SECONDNAME", DbHelper.GetNullableValue(reader, SqlSelectPerson.UP_SECONDNAME)),
                new XAttribute("UP_TABLENO", DbHelper.GetNullableValue(reader, SqlSelectPerson.UP_TABLENO)),
                new XAttribute("DOCTYPEID", DbHelper.GetNullableValue(reader, SqlSelectPerson.DOCTYPEID)),
                new XAttribute("DOCSER", DbHelper.GetNullableValue(reader, SqlSelectPerson.DOCSER)),
                new XAttribute("DOCNO", DbHelper.GetNullableValue(reader, SqlSelectPerson.DOCNO)),
                new XAttribute("DOCISSUEDATE", DbHelper.GetNullableValue(reader, SqlSelectPerson.DOCISSUEDATE)),
                new XAttribute("DOCISSUEORGANID", DbHelper.GetNullableValue(reader, SqlSelectPerson.DOCISSUEORGANID)),
                new XAttribute("BIRTHDATE", DbHelper.GetNullableValue(reader, SqlSelectPerson.BIRTHDATE)),
                new XAttribute("BIRTHPLACE", DbHelper.GetNullableValue(reader, SqlSelectPerson.BIRTHPLACE)),
                new XAttribute("ADDRESS", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDRESS)),
                new XAttribute("SITIZENSHIPID", DbHelper.GetNullableValue(reader, SqlSelectPerson.SITIZENSHIPID)),
                new XAttribute("SEX", DbHelper.GetNullableValue(reader, SqlSelectPerson.SEX)),
                new XAttribute("PRIORITY", DbHelper.GetNullableValue(reader, SqlSelectPerson.PRIORITY)),
                new XAttribute("ORGID", DbHelper.GetNullableValue(reader, SqlSelectPerson.ORGID)),
                new XAttribute("DEPID", DbHelper.GetNullableValue(reader, SqlSelectPerson.DEPID)),
                new XAttribute("CREATEDATE", DbHelper.GetNullableValue(reader, SqlSelectPerson.CREATEDATE)),
                new XAttribute("CANCONFIRMREQUESTS", DbHelper.GetNullableValue(reader, SqlSelectPerson.CANCONFIRMREQUESTS)),
                new XAttribute("ADDFLD1", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD1)),
                new XAttribute("ADDFLD2", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD2)),
                new XAttribute("ADDFLD3", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD3)),
                new XAttribute("ADDFLD4", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD4)),
                new XAttribute("ADDFLD5", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD5)),
                new XAttribute("ADDFLD6", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD6)),
                new XAttribute("ADDFLD7", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD7)),
                new XAttribute("ADDFLD8", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD8)),
                new XAttribute("ADDFLD9", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD9)),
                new XAttribute("ADDFLD10", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD10)),
                new XAttribute("ADDFLD11", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD11)),
                new XAttribute("ADDFLD12", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD12)),
                new XAttribute("ADDFLD13", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD13)),
                new XAttribute("ADDFLD14", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD14)),
                new XAttribute("ADDFLD15", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD15)),
                new XAttribute("ADDFLD16", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD16)),
                new XAttribute("ADDFLD17", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD17)),
                new XAttribute("ADDFLD18", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD18)),
                new XAttribute("ADDFLD19", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD19)),
                new XAttribute("ADDFLD20", DbHelper.GetNullableValue(reader, SqlSelectPerson.ADDFLD20))
            );
        }

        /// <summary>
        /// These three lists name the columns whose values SaveReferentialId passes on: ORGID to
        /// OrgStructure as an organization id, DEPID as a department id, and five dictionary
        /// columns to DictVal.
        /// </summary>
        private static readonly List<int> OrgFieldList = new List<int>
        {
            SqlSelectPerson.ORGID,
        };

        private static readonly List<int> DepFieldList = new List<int>
        {
            SqlSelectPerson.DEPID,
        };

        private static readonly List<int> DictvalFieldList = new List<int>
        {
            SqlSelectPerson.PERSONCATID,
            SqlSelectPerson.DOCTYPEID,
            SqlSelectPerson.DOCISSUEORGANID,
            SqlSelectPerson.SITIZENSHIPID,
            SqlSelectPerson.POSTID,
        };

        /// <summary>
        /// Returns true only when this row's PERSONID was recorded beforehand. PERSONID is read
        /// with GetInt32, so a NULL id throws.
        /// </summary>
        private static bool ExportCheck(FbDataReader reader)
        {
            return IsPersonIdUsed(reader.GetInt32(SqlSelectPerson.PERSONID));
        }

        /// <summary>
        /// Streams the person list straight to the XmlWriter the context returns. Only one row's
        /// XElement exists at a time, which keeps memory use low even when rows carry photos.
        /// </summary>
        public static void Export(IEntityExportContext context)
        {
            context.LogStartOperation("Экспорт персонала", OperationProgressType.Indeterminate);

            using (var command = context.Connection.CreateCommand())
            {
                command.CommandType = CommandType.Text;
                command.CommandText = SqlSelectPerson.QueryText;
                using (var reader = command.ExecuteReader())
                {
                    var exportedCount = 0;
                    // The writer is opened while the reader is already open, and the root
                    // personList element is written before the first row.
                    var writer = context.GetXmlWriter(ExportEntityType.PersonList);

                    writer.WriteStartDocument();
                    writer.WriteStartElement("personList");

                    while (reader.Read())
                    {
                        // Rows for persons that were never recorded are skipped. They do not count
                        // toward exportedCount and do not trigger SaveReferentialId.
                        if (!ExportCheck(reader))
                        {
                            continue;
                        }

                        exportedCount++;
                        var personElement = GetPersonNodeFromReader(reader);

                        // Referenced ids are saved only for exported persons, so a skipped
                        // person's organization, department and dictionary values are not
                        // recorded.
                        SaveReferentialId(reader);

                        // The element is written by hand: its name first, then each attribute
                        // copied as a string, then the end element. Attributes must be written
                        // between the start and the end element.
                        writer.WriteStartElement(personElement.Name.ToString());

                        // Logs progress once every 1000 exported persons, so 2500 exported persons
                        // give log lines at 1000 and 2000.
                        if (exportedCount%1000 == 0)
                        {
                            context.LogEvent(String.Format("Экспортировано записей {0}", exportedCount));
                        }

                        foreach (var attr in personElement.Attributes())
                        {
                            writer.WriteAttributeString(attr.Name.ToString(), attr.Value);
                        }
                        writer.WriteEndElement();
                    }

                    // After the loop, the final count is logged once, whether or not it is a
                    // multiple of 1000. In the 2500 example, this line reports 2500.
                    context.LogEvent(String.Format("Экспортировано записей {0}", exportedCount));

                    writer.WriteEndElement();
                    writer.WriteEndDocument();

                    // Closing the writer after WriteEndDocument finishes the personList root
                    // element and the document.
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Sends each listed field of the current row to its collector: organization ids and
        /// department ids to OrgStructure, and dictionary-value ids to DictVal.
        /// </summary>
        private static void SaveReferentialId(FbDataReader reader)
        {
            foreach (int fieldIndex in OrgFieldList)
            {
                OrgStructure.SaveReferentialOrgId(reader, fieldIndex);
            }

            foreach (int fieldIndex in DepFieldList)
            {
                OrgStructure.SaveReferentialDepId(reader, fieldIndex);
            }

            foreach (int fieldIndex in DictvalFieldList)
            {
                DictVal.SaveReferentialDictvalId(reader, fieldIndex);
            }
        }
    }
}
