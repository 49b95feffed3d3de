using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace NorviRio
{
    /*==================================================================
     * ReportResult
     *                                  
     * This class contains the results from a call to
     * the net_report_run function.
     * 
     * A list of CP_RESULT objects work together to represent
     * the entire output of your report.
     * 
     * Note that net_report_run guarantees one row in their
     * header so that at least one CP_RESULT object will
     * be present (though with zero rows, so the .RowCount 
     * property will be empty).
     * 
     * So if you are expecting one result from your report, you
     * should retrieve the first CP_RESULT object in your rs object
     * as follows:
     *     var firstTable = rs.TableList[0];
     * 
     * And then iterate over all rows of that result set as shown here:
     * 
     * for(int row=0; row<firstTable.RowCount; row++)
     * {
     *      DataRow dr = firstTable.FieldValues.Rows[row];
     *      string val1 = dr["fieldname1"].ToString();
     *      string val2 = dr["my second field"].ToString();
     *      and so forth...
     * }
     *==================================================================*/
    public class ReportResult
    {
        /// <summary>
        /// One entry per distinct table name, in the order the header lines first name them.
        /// </summary>
        public List<CP_RESULT> TableList;
        public string ErrorMessage;

        // constructor
        public ReportResult(string errormsg = "")
        {
            TableList = new List<CP_RESULT>();
            ErrorMessage = errormsg;
        }

        // Given a table name, iterate over your TableList object to
        // return the result set associated with that table name.
        public CP_RESULT GetTable(string table_name)
        {
            try
            {
                // Returns null when no table has this name.
                return TableList.Find(t => t.TableName == table_name);
            }
            catch (Exception ex)
            {
                ErrorMessage = "GetTable: Exception thrown: " + ex.Message;
                cputilities.Log(ErrorMessage);
                return null;
            }
        }

        /*--------------------------------------------------------
         * Purpose: Parse a report buffer to extract the tables,
         *          their field types, field names and the actual
         *          data, adding one CP_RESULT per table to TableList
         * Passed:  Response/query buffer
         * Returns: Empty string on success, otherwise the reason
         *          the data could not be parsed
         * 
         *  SAMPLE OF THE DATA RETURNED BY net_report_run:
         * 
         *  NET_REPORT:SALES<vh_account_no,INT>|<vh_company_code,INT>|<vh_ship_to,INT>|<vh_shp_date<DATE>|<LNShip<STRING,30>|<CoName<STRING,30>|
         *  100001^AB^1^06/07/17^Sample Site One^^Sample Company^
         *  100002^AB^1^08/16/17^Sample Site Two^^Sample Company^
         *  100003^AB^1^09/27/17^Sample Site Three^^Sample Company^
         *  NET_REPORT:PARAM_TEST<varchar_var_Nf,STRING>|<varint2_Nx,INTEGER>|<varnchr_var_Nx,STRING>|
         *  abc<SEP>def<SEP>ghi^1^def^
         *  
         *--------------------------------------------------------*/
        public string ParseReport(PacketParser call)
        {
            CP_RESULT atable = null;

            // Cleared first so that the error checks below, which test its length, are not tripped
            // by a value left from an earlier call.
            ErrorMessage = string.Empty;

            string headerLine = "";

            // Carriage returns are stripped before any line is read, so the parser only has to
            // handle '\n'.
            call.cleanup_carriagereturns();

            try
            {
                headerLine = call.get_headerline();
                if (headerLine.Length == 0)
                {
                    ErrorMessage = "ParseReport: Error! No header returned.";
                    cputilities.Log(ErrorMessage);
                    return "ParseReport: Error! No header returned.";
                }
            }
            catch (Exception ex)
            {
                ErrorMessage =  "ParseReport: Exception thrown calling get_headerline: " + ex.Message;
                cputilities.Log(ErrorMessage);
                return ErrorMessage;
            }

            // If we received an immediate error, then return
            if (string.Compare(headerLine, 0, "ERROR", 0, 5, true) == 0)
            {
                ErrorMessage = headerLine;
                return headerLine;
            }

            try
            {
                /*--------------------------------------------------------------------------
                 * Start reading header lines and building fields for each one including
                 * checking the current listing of tables to see if this table is already
                 * present
                 * ---------------------------------------------------------------------------*/
                while (headerLine.Length > 0)
                {
                    // Table name is comprised here
                    // Continue looping over the header and building a
                    // list to hold header fields

                    string table_name = "";

                    int i;

                    // The table name runs to the first '^'. On exit i points just past it, where
                    // the field tokens begin.
                    for (i = 0; i != headerLine.Length; i++)
                    {
                        if (headerLine[i] == '^')
                        {
                            i++;
                            break;
                        }
                        table_name += headerLine[i];
                    }

                    if (table_name.Length == 0)
                    {
                        ErrorMessage = "ParseReport: No table name found in header.";
                        cputilities.Log(ErrorMessage);
                        return ErrorMessage;
                    }

                    // Names longer than 16 characters are rejected as malformed headers.
                    if (table_name.Length > 16)
                    {
                        ErrorMessage =  "ParseReport: Invalid table name: " + table_name + " in header.";
                        cputilities.Log(ErrorMessage);
                        return ErrorMessage;
                    }

                    atable = TableList.Find(t => t.TableName == table_name);
                    
                    // new table name, so create the CP_RESULT and add it to the TableList
                    if (atable == null)
                    {
                        atable = new CP_RESULT();
                        atable.TableName = table_name;
                        TableList.Add(atable);
                    }
                    // field names were changed, so backup the headerline we just
                    // read for the next table(s)
                    else
                    {
                        // A header naming a table already seen ends the header block. The line and
                        // its newline are pushed back so the reader is positioned as if this
                        // header had not been read.
                        call.BackUp(headerLine.Length + 1);
                        break;
                    }

                    /*--------------------------------------------------------------------
                    * At this point we are ready to start building the list of fields 
                    *---------------------------------------------------------------------*/
                    var fieldList = new ArrayList();

                    while (true)
                    {
                        string buf = "";
                        // Fields are split on '^'. A '\n' met on an empty token yields the token
                        // "\n", which marks the end of the header line.
                        for (; i < headerLine.Length; i++)
                        {
                            if (headerLine[i] == '^')
                            {
                                i++;
                                break;
                            }
                            else if (headerLine[i] == '\n')
                            {
                                if (buf.Length == 0)
                                {
                                    buf += headerLine[i];
                                }
                                i++;
                                break;
                            }
                            buf += headerLine[i];
                        }
                        if ((i == headerLine.Length) && (buf.Length == 0))
                        {
                            break;
                        }

                        if (buf.Length == 0)
                        {
                            ErrorMessage = "ParseReport: Blank fieldname found.";
                            cputilities.Log(ErrorMessage);
                            return ErrorMessage;
                        }

                        if (buf == "\n")
                        {
                            break;
                        }

                        FieldInfo finf = atable.GetField(buf);

                        // An empty name from GetField means the token was invalid. The loop stops,
                        // and the error is raised once the arrays and DataTable below have been
                        // created.
                        if (finf.fieldname.Length == 0)
                        {
                            ErrorMessage = atable.ErrorMessage;
                            break;
                        }

                        fieldList.Add(finf);
                    }

                    // The arrays and the DataTable are rebuilt from fieldList, so their index
                    // order matches the header order.
                    atable.FieldCount = fieldList.Count;
                    atable.FieldTypes = new FieldType[atable.FieldCount];
                    atable.FieldNames = new string[atable.FieldCount];
                    
                    // Create a DataTable of the correct column names
                    atable.FieldValues = new DataTable("ReportOutput") { Locale = CultureInfo.InvariantCulture };

                    // check we are not having any errors building the headerline
                    if (ErrorMessage.Length > 0)
                    {
                        cputilities.Log(ErrorMessage);
                        return ErrorMessage;
                    }

                    /*--------------------------------------------------------
                    * Walk the list of fields to fill in the field
                    * types and names as we build the columns
                    *--------------------------------------------------------*/
                    var fieldinf = fieldList.GetEnumerator();

                    int index = 0;

                    // Add these columns to our FieldValues dataset so it
                    // will be properly typed before we load the individual data rows
                    while (fieldinf.MoveNext())
                    {
                        FieldInfo finf = (FieldInfo)fieldinf.Current;
                        atable.FieldTypes[index] = finf.fieldtype;

                        // Every FieldType handled here gets a column. A type with no case gets no
                        // column, but its name is still stored, so a later row assignment by that
                        // name would fail.
                        switch (finf.fieldtype)
                        {
                            case FieldType.ftString:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof (string));
                                break;
                            case FieldType.ftCharacter:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof(string));
                                break;
                            case FieldType.ftBoolean:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof (bool));
                                break;
                            case FieldType.ftInteger:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof (int));
                                break;
                            case FieldType.ftShort:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof(short));
                                break;
                            case FieldType.ftFloat:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof(Double));
                                break;
                            case FieldType.ftCurrency:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof(Double));
                                break;
                            case FieldType.ftDate:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof(DateTime));
                                break;
                            case FieldType.ftTime:
                                atable.FieldValues.Columns.Add(finf.fieldname, typeof(DateTime));
                                break;
                        }
                        atable.FieldNames[index] = finf.fieldname;
                        index++;
                  }

                    // The next header line is read at the end of each pass. The loop ends on an
                    // empty line or on a repeated table name.
                    headerLine = call.get_headerline();
                }

            }
            catch (Exception ex)
            {
                ErrorMessage = "ParseReport: Exception thrown parsing headerline: " + ex.Message;
                cputilities.Log(ErrorMessage);
                return ErrorMessage;
            }

            /*--------------------------------------------------------
            * Now read in the actual data.
            * NULL values are stored as empty strings so it is the
            * reponsibility of the application linked with the library
            * to tell the difference between an empty string and NULL
            * date is returned as an empty string
            *--------------------------------------------------------*/
            try
            {
                // Each data line starts with its table name, which selects the target table,
                // followed by one value per field of that table.
                while (!call.Eof())
                {
                    // Each call parses the data for one tuple,
                    // starting with its table name
                    string table_name = call.get_field();

                    // if no table name, we are done
                    if (table_name == null || table_name.Length == 0)   
                        break;

                    // find this table in the TableList
                    atable = TableList.Find(t => t.TableName == table_name);
                    // A data line for a table that had no header is fatal and stops all further
                    // rows.
                    if (atable == null)
                    {
                        ErrorMessage = "ParseReport: Invalid table name found: " + table_name + " while processing data lines.";
                        cputilities.Log(ErrorMessage);
                        break;
                    }

                    // NOTE:             
                    // Create a blank row for each table with the proper number of columns, 
                    // which we will populate as we load the data.
                    // If we have two tables, create two distinct rows.
                    // This is sub-optimal in that we are sitting on an active row
                    // waiting for it to populated before moving on to the next table.

                    DataRow row = atable.FieldValues.NewRow();
                    string loglinestr = "Row: ";

                    // for each field, parse the data line to 
                    // generate the actual field values
                    for (int i = 0; i < atable.FieldCount; i++)
                    {
                        // handle exception of premature end of packet
                        if (call.Eof())
                        {
                            break;
                        }

                        string line = call.get_field(); // get one field

                        // NULLs are returned as zero length strings
                        if (line == null)
                        {
                            ErrorMessage = "ParseReport: Unexpected end of file found while loading rows.";
                            cputilities.Log(ErrorMessage);
                            break;
                        }

                        string name = atable.FieldNames[i];

                        // This try/catch block is required because the off-chance that
                        // the data coming back is not correctly typed. Now that we
                        // are using typed datasets instead of a string based Java HashMap, 
                        // we will get an exception thrown on a mistmatch instead of receiving
                        // incorrect field values.
                        try
                        {
                            // An empty value is stored as the zero default of the column type,
                            // because a typed column rejects an empty string. Float and currency
                            // get the int 0, which the double column converts to 0.0.
                            if (line.Length == 0)
                            {
                                // NOTE: We need to try to accurately guess the data type based on field type
                                // rather than using the default of string, so that a typed column
                                // receives a default value instead of throwing an exception.

                                switch (atable.FieldTypes[i])
                                {
                                    case FieldType.ftDate:
                                        row[name] = default(DateTime);
                                        break;
                                    case FieldType.ftBoolean:
                                        row[name] = default(Boolean);
                                        break;
                                    case FieldType.ftInteger:
                                        row[name] = default(Int32);
                                        break;
                                    case FieldType.ftShort:
                                        row[name] = default(Int32);
                                        break;
                                    case FieldType.ftFloat:
                                        row[name] = default(Int32);
                                        break;
                                    case FieldType.ftCurrency:
                                        row[name] = default(Int32);
                                        break;
                                    case FieldType.ftTime:
                                        row[name] = default(DateTime);
                                        break;
                                    default:
                                        row[name] = line;
                                        break;
                                }

                            }
                            else
                            {
                                row[name] = line;
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorMessage = "Exception caught while parsing table: " + ex.Message;
                            cputilities.Log(ErrorMessage);
                            break;
                        }

                        loglinestr += name + "=" + line + "    ";

                    }

                    // The row that failed is not added.
                    if (ErrorMessage.Length > 0) break; // abort

                    // make sure there is no more data on this line
                    if (call.get_field().Length != 0)
                    {
                        ErrorMessage = "ParseReport: Additional data found on the end of a row.";
                        cputilities.Log(ErrorMessage);
                        break;
                    }

                    atable.FieldValues.Rows.Add(row);
                    // RowCount is kept in step with the rows added, since the header pass never
                    // sets it.
                    atable.RowCount++;

                }

            } 
            catch (Exception ex)
            {
                ErrorMessage = "ParseReport: Exception thrown parsing row data: " + ex.Message;
                cputilities.Log(ErrorMessage);
            }

            // Tables parsed before an error stay in TableList even when an error message is
            // returned.
            return ErrorMessage;
        }
    }
}
