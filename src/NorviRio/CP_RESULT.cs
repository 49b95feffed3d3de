/*
 * Holds one result table's field names, field types and rows, which it fills in two ways.
 * ParseQuery reads a versioned binary query buffer from a PacketParser: a version, a results flag,
 * counts, per-field sizes, type codes and names, then one string per cell. It builds a typed
 * DataTable from these. GetField parses one header spec of the form name<type,size,label>;
 * ReportResult calls it while it builds each table, and a failure shows up as an empty fieldname
 * plus ErrorMessage. FieldNames, FieldTypes and the columns of FieldValues share one index order,
 * which the lookup methods rely on.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace NorviRio
{
    public class CP_RESULT
    {
        /// <summary>
        /// ReportResult sets this when it creates a table and finds tables by exact, case-sensitive
        /// equality; ParseQuery leaves it as the constructor's empty string.
        /// </summary>
        public string TableName;
        public string[] FieldNames;
        /// <summary>
        /// Parallel to FieldNames: entry i is the type of the field named FieldNames[i].
        /// </summary>
        public FieldType[] FieldTypes;
        public int FieldCount;
        /// <summary>
        /// ParseQuery takes this from the buffer, while ReportResult starts it at zero and adds one
        /// for each row it appends.
        /// </summary>
        public int RowCount;
        public int CurrentRow;
        /// <summary>
        /// Its columns are added in FieldNames order, so a field index from ColIndexByFieldName is
        /// also a column index here.
        /// </summary>
        public DataTable FieldValues;
        public string ErrorMessage;

        // constructor
        public CP_RESULT(string errormsg = "")
        {
            TableName = "";
            FieldNames = null;
            FieldValues = null;
            FieldTypes = null;
            CurrentRow = 0;
            FieldCount = 0;
            // ErrorMessage starts as the passed text; ParseQuery clears it before it reads rows.
            ErrorMessage = errormsg;
        }

        public DataColumn ColumnByFieldname(string fieldname)
        {
            try
            {
                // The match is exact and case-sensitive. A name that is not found gives -1, and
                // Columns[-1] throws. A null FieldNames also throws. Both cases end in the catch,
                // which returns null.
                int index = Array.FindIndex(FieldNames, w => w == fieldname);
                return FieldValues.Columns[index];
            }
            catch (Exception ex)
            {
                cputilities.Log("ColumnByFieldname: Exception thrown getting column " + fieldname + ": " + ex.Message);
                return null;
            }
        }

        // Return the column index for a given column name
        public int ColIndexByFieldName(string fieldname)
        {
            try
            {
                // Returns -1 when no name matches. If FieldNames is still null because no header
                // was parsed, FindIndex throws and the catch also returns -1.
                return Array.FindIndex(FieldNames, w => w == fieldname);
            }
            catch (Exception ex)
            {
                cputilities.Log("ColIndexByFieldName: Exception thrown: " + ex.Message);
                return -1;
            }
        }

        /*--------------------------------------------------------
        * Purpose: Parse a query buffer to extract field types,
        *          field names and the actual data, loading them
        *          into FieldNames, FieldTypes and FieldValues
        * Passed:  Response/query buffer
        * Returns: Empty string on success, otherwise the reason
        *          the data could not be parsed
        *--------------------------------------------------------*/
        public string ParseQuery(PacketParser call)
        {
            // Starts at -1 so it can never match the only supported version unless the read
            // succeeds.
            int version = -1; // query version

            try { version = Convert.ToInt16(call.get_char()); }
            catch (Exception ex)
            {
                ErrorMessage = "ParseQuery: Exception thrown attempting to read version number: " + ex.Message;
                return ErrorMessage;
            }

            // Only version 1 is understood; any other value skips all parsing and returns the
            // version error below.
            if (version == 1)
            {
                short[] sizelist = null;
                short[] types = null;
                string[][] fieldvalues = null;
                // Counters and the error are reset so that parsing a second buffer into the same
                // object does not keep the old field count or an earlier error.
                CurrentRow = 0;
                FieldCount = 0;
                // Cleared here so that a successful parse returns an empty string, which callers
                // test as success.
                ErrorMessage = "";

                try
                {
                    // if results flag == 1, then we are 
                    // supposed to return results
                    if (Convert.ToInt16(call.get_char()) == 1)
                    {
                        // Field count is a short and row count an int. A negative row count makes
                        // the array allocation below throw, and the outer catch turns that into an
                        // error message.
                        FieldCount = call.get_short();
                        RowCount = call.get_int();

                        sizelist = new short[FieldCount];
                        types = new short[FieldCount];
                        FieldNames = new string[FieldCount];
                        FieldTypes = new FieldType[FieldCount];

                        fieldvalues = new string[RowCount][];
                        ArrayList fieldlist;

                        // fetch field info lists
                        for (int i = 0; i < FieldCount; i++)
                        {
                            // The buffer holds all sizes, then all type bytes, then all names, so
                            // these three loops must run in this order.
                            sizelist[i] = call.get_short();
                        }

                        for (int i = 0; i < FieldCount; i++)
                        {
                            types[i] = Convert.ToInt16(call.get_byte());
                        }

                        for (int i = 0; i < FieldCount; i++)
                        {
                            FieldNames[i] = call.get_string();
                        }

                        // Convert field info into a more useful list
                        fieldlist = new ArrayList();
                        // A fresh table replaces any earlier FieldValues. Its culture is fixed to
                        // invariant so string handling does not follow the machine's regional
                        // settings.
                        FieldValues = new DataTable("ReportOutput") { Locale = CultureInfo.InvariantCulture };

                        for (int i = 0; i < FieldCount; i++)
                        {
                            FieldInfo finf;
                            finf = new FieldInfo();

                            finf.fieldname = FieldNames[i];
                            // Wire type codes map to column types. For example, codes {3, 7, 9}
                            // give an int column, a DateTime column and a string column, and the
                            // last one keeps its size from sizelist.
                            switch (types[i])
                            {
                                case 2:
                                    finf.fieldtype = FieldType.ftBoolean;
                                    FieldValues.Columns.Add(finf.fieldname, typeof(bool));
                                    break;

                                case 3:
                                case 4:
                                    finf.fieldtype = FieldType.ftInteger;
                                    FieldValues.Columns.Add(finf.fieldname, typeof(int));
                                    break;

                                case 5:
                                case 6:
                                    finf.fieldtype = FieldType.ftFloat;
                                    FieldValues.Columns.Add(finf.fieldname, typeof(double));
                                    break;

                                case 7:
                                    finf.fieldtype = FieldType.ftDate;
                                    FieldValues.Columns.Add(finf.fieldname, typeof(DateTime));
                                    break;

                                case 8:
                                    finf.fieldtype = FieldType.ftTime;
                                    FieldValues.Columns.Add(finf.fieldname, typeof(DateTime));
                                    break;

                                default:
                                    finf.fieldtype = FieldType.ftString;
                                    // Only string fields record a size; the size read for other
                                    // types is dropped.
                                    finf.size = sizelist[i];
                                    FieldValues.Columns.Add(finf.fieldname, typeof(string));
                                    break;
                            }
                            FieldTypes[i] = finf.fieldtype;
                            fieldlist.Add(finf);
                        }

                        // fetch field values
                        for (int i = 0; i < RowCount; i++)
                        {
                            fieldvalues[i] = new string[FieldCount];

                            // The row is filled cell by cell from strings and is added to the
                            // table even when a missing value cuts it short.
                            DataRow dr = FieldValues.NewRow();
                            string loglinestr = "Row: ";

                            for (int j = 0; j < FieldCount; j++)
                            {
                                string valstr = call.get_string();
                                // A null means the buffer ran out mid-row. The inner loop stops,
                                // and the outer loop stops after this partial row is added.
                                if (valstr == null)
                                {
                                    ErrorMessage = "ParseQuery: Unexpected end of file found";
                                    break;
                                }

                                // store in the fieldvalues 2D array
                                try { fieldvalues[i][j] = valstr; }
                                catch (ArgumentException ex) { cputilities.Log("ParseQuery: Exception thrown while parsing(1): " + ex.Message); }

                                // also store values in the DataRow object
                                string fieldname = FieldNames[j];

                                try
                                {
                                    // Assigning a string to a typed column makes the DataRow
                                    // convert it. A value that cannot be stored raises
                                    // ArgumentException, which is logged, and that cell is left
                                    // unset.
                                    dr[fieldname] = valstr;
                                }
                                catch (ArgumentException ex) { cputilities.Log("ParseQuery: Exception thrown while parsing(2): " + ex.Message); }

                                loglinestr += fieldname + "=" + valstr + "    ";
                            }

                            // add the dr to the collective DataTable object
                            FieldValues.Rows.Add(dr);

                            // A missing value stops after the current row.
                            if (ErrorMessage.Length > 0) break;
                        }
                    }
                    else RowCount = call.get_int();

                    // Empty on success. When the results flag is not 1, only a row count is read
                    // and the field arrays are not rebuilt.
                    return ErrorMessage;
                }
                catch (Exception ex)
                {
                    // Any failure while reading counts, names or cells ends up here, is logged and
                    // is also kept in ErrorMessage.
                    ErrorMessage = "ParseQuery: Exception thrown while parsing: " + ex.Message;
                    cputilities.Log(ErrorMessage);
                    return ErrorMessage;
                }
            }
            else
            {
                ErrorMessage = "Invalid query result version, please update your software";
                return ErrorMessage;
            }
        }

 
        /// <summary>
        /// Splits a header spec such as "CoName&lt;STRING,30&gt;" into name "CoName", type string
        /// and size 30. On any failure it returns a FieldInfo whose fieldname is empty and sets
        /// ErrorMessage. An empty input gives an empty fieldname without setting ErrorMessage, and
        /// text with no '&lt;' becomes a string field named by the whole text.
        /// </summary>
        public FieldInfo GetField(string text)
        {
            FieldInfo fi;
            int i;
            string typestr, sizestr, displaylabel;

            fi = new FieldInfo();

            try
            {
                fi.fieldtype = FieldType.ftString;
                fi.fieldname = "";
                for (i = 0; i < text.Length; i++)
                {
                    // Everything before the first '<' is the name, including any spaces.
                    if (text[i] == '<') break;
                    fi.fieldname += text[i];
                }

                fi.displaylabel = "";
                typestr = "";
                sizestr = "";
                displaylabel = "";

                // Only reached with a '<' present; otherwise typestr stays empty and the field
                // defaults to a string.
                if (i < text.Length && text[i] == '<')
                {
                    i++;                    // skip past the '<' character
                    // Whitespace is skipped only before each part, so trailing spaces stay in the
                    // part. For example, "INT ,5" gives type "INT ", which matches no known type.
                    for (; i < text.Length; i++)
                    {
                        if (text[i] != ' ' && text[i] != '\t')
                            break;
                    }

                    while (true)
                    {
                        // Running off the end before '>' is an error for each of the three parts
                        // alike.
                        if (i == text.Length)
                        {
                            ErrorMessage = "Error occurred parsing '" + text + "' while looking for '>'";
                            fi.fieldname = "";
                            return fi;
                        }

                        if (text[i] == '>')
                        {
                            break;
                        }

                        // A comma ends the type, and the next part is collected as sizestr until
                        // ',' or '>'.
                        if (text[i] == ',')
                        {
                            //
                            // This would have the form "varname<type,size>"
                            //
                            i++;
                            for (; i < text.Length; i++)
                            {
                                if (text[i] != ' ' && text[i] != '\t')
                                    break;
                            }

                            while (true)
                            {
                                if (i == text.Length)
                                {
                                    ErrorMessage = "Error occurred parsing '" + text + "' while looking for '>'";
                                    fi.fieldname = "";
                                    return fi;
                                }

                                if (text[i] == '>')
                                {
                                    break;
                                }

                                // A second comma starts the display label, which runs up to '>'.
                                if (text[i] == ',')
                                {
                                    //
                                    // Form is:          varname<type,size,displaylabel>
                                    //
                                    i++;                    // skip past the , character
                                    for (; i < text.Length; i++)
                                    {
                                        if (text[i] != ' ' && text[i] != '\t')
                                            break;
                                    }

                                    while (true)
                                    {
                                        if (i == text.Length)
                                        {
                                            ErrorMessage = "Error occurred parsing '" + text + "' while looking for '>'";
                                            fi.fieldname = "";
                                            return fi;
                                        }

                                        if (text[i] == '>')
                                        {
                                            break;
                                        }

                                        displaylabel += text[i];
                                        i++;
                                    }
                                    break;
                                }

                                sizestr += text[i];
                                i++;
                            }
                            // After the size and optional label the whole spec has been read, so
                            // the type loop ends here too.
                            break; // we're done here
                        }
                        typestr += text[i];

                        i++;
                    }
                }

                // An empty type means string. The size is parsed only for strings, and a
                // non-numeric size throws into the catch below, which clears the fieldname.
                if (typestr == "" || String.Compare(typestr, "STRING", true) == 0)
                {
                    // For strings the second part is a size. "name<STRING,30,Customer>" gives size
                    // 30 and label "Customer"; without a size, a label is never recorded.
                    if (sizestr.Length != 0)
                    {
                        fi.size = Int16.Parse(sizestr);
                        if (displaylabel.Length > 0) fi.displaylabel = displaylabel;
                    }
                }
                else
                {
                    // Type names compare case-insensitively, so "int", "Integer" and "INT" all
                    // give ftInteger.
                    if (String.Compare(typestr, "INT", true) == 0 || String.Compare(typestr, "INTEGER", true) == 0)
                    {
                        fi.fieldtype = FieldType.ftInteger;
                    }
                    else if (String.Compare(typestr, "BOOL", true) == 0 || String.Compare(typestr, "BOOLEAN", true) == 0)
                    {
                        fi.fieldtype = FieldType.ftBoolean;
                    }
                    else if (String.Compare(typestr, "REAL", true) == 0)
                    {
                        fi.fieldtype = FieldType.ftFloat;
                    }
                    else if (String.Compare(typestr, "MONEY", true) == 0)
                    {
                        fi.fieldtype = FieldType.ftCurrency;
                    }
                    else if (String.Compare(typestr, "DATE", true) == 0)
                    {
                        fi.fieldtype = FieldType.ftDate;
                    }
                    else if (String.Compare(typestr, "TIME", true) == 0)
                    {
                        fi.fieldtype = FieldType.ftTime;
                    }
                    else
                    {
                        ErrorMessage = "Invalid field type specified '" + typestr + "'. Valid types are: STRING, INT, BOOL, REAL, MONEY, DATE, TIME";
                        fi.fieldname = "";
                        return fi;
                    }

                    // For non-string types the second part becomes the display label. For example,
                    // "qty<INT,Quantity>" gives ftInteger with label "Quantity".
                    if (sizestr.Length > 0)
                    {
                        fi.displaylabel = sizestr;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached on a null text, a non-numeric size or one outside the Int16 range. The
                // name is cleared so callers see the failure.
                ErrorMessage = "GetField: Exception thrown while parsing: " + ex.Message;
                cputilities.Log(ErrorMessage);
                fi.fieldname = "";
            }
            
            return fi;
        }
    }
}
