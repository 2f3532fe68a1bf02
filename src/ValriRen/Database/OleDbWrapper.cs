/*
 * Wraps OLE DB access to a database file: it builds SQL text for create, select, insert, update,
 * delete and count, binds values as OleDbParameters, and runs each statement on a new connection
 * that is opened and disposed within the call. Methods return a bool and put failure text in
 * ErrorMessage and the last SQL built in QueryString. DatabaseFile or ConnectionString must be set
 * before any database call. Add and Edit first read the column types through GetFieldsOleDbType to
 * type their parameters, Delete and Edit run Find first when FindBeforeModify is set, and Find
 * appends ORDER BY from OrderBy and OrderDirection. After Add, GetLastAutoIncrement hands back the
 * new identity once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace ValriRen.Database
{
    public class OleDbWrapper
    {
        // Connection string template for OLE DB
        string _connection_string_template = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=[DATABASE];";
        /// <summary>
        /// Holds the text of the most recent failure; _Find and CreateTable also reset it, while
        /// the other operations write it only on error.
        /// </summary>
        string _ErrorMessage = string.Empty;
        string _OrderBy = string.Empty;
        /// <summary>
        /// NotAssigned leaves Find results unordered even when _OrderBy is set.
        /// </summary>
        OrderDirections _OrderDirection = OrderDirections.NotAssigned;
        string _QueryString = string.Empty;
        string _ConnectionString = string.Empty;
        string _DatabaseFile = string.Empty;
        /// <summary>
        /// Holds the first eight characters of a new GUID string, fixed per instance by the
        /// constructor.
        /// </summary>
        string _connection_id = string.Empty;
        /// <summary>
        /// When true, Delete and Edit query the matching rows first and stop if the row count is
        /// not what they require.
        /// </summary>
        bool _FindBeforeModify = false;
        /// <summary>
        /// Written by Add and reset by GetLastAutoIncrement.
        /// </summary>
        long _lastaddedautoincrimentid = -1; // -1 means no record added or failed to get the last key value.

        public bool FindBeforeModify
        {
            set { _FindBeforeModify = value; }
            get { return _FindBeforeModify; }
        }

        #region objects

        /// <summary>
        /// Describes one column for CreateTable; _CreateTable turns each instance into a column
        /// definition such as [Name] VARCHAR(50).
        /// </summary>
        public class DatabaseFieldParameters
        {
            public string Name { set; get; }
            public OleDbType FieldType { set; get; }
            public bool IsPrimaryKey { set; get; }
            /// <summary>
            /// Read only when IsPrimaryKey is also true, where it makes the column COUNTER instead
            /// of its mapped type.
            /// </summary>
            public bool IsAutoNumber { set; get; }
            /// <summary>
            /// Appended as a length only to non-key VarChar and Char columns; being a Byte, it
            /// ranges from 0 to 255.
            /// </summary>
            public Byte FieldLength { set; get; }

            #region constructors

            public DatabaseFieldParameters()
            {
                _DatabaseFieldParameters();
            }

            public DatabaseFieldParameters(string name, OleDbType type)
            {
                _DatabaseFieldParameters();

                Name = name;
                FieldType = type;

            }

            #endregion constructors

            /// <summary>
            /// Shared defaults for both constructors: an unnamed, non-key, non-auto VarChar column
            /// of length 50.
            /// </summary>
            private void _DatabaseFieldParameters()
            {
                Name = string.Empty;
                FieldType = OleDbType.VarChar;
                IsPrimaryKey = false;
                IsAutoNumber = false;
                FieldLength = 50;
            }
        }

        #endregion objects

        #region constructors

        public OleDbWrapper()
        {
            _connection_id = Guid.NewGuid().ToString().Substring(0, 8);          
        }

        #endregion constructors

        #region properties

        public string DatabaseFile
        {
            // Rebuilds the connection string from the template, so setting DatabaseFile after
            // ConnectionString replaces a custom string; for example, "data.mdb" gives a string
            // ending in "Data Source=data.mdb;".
            set { _DatabaseFile = value; _ConnectionString = _connection_string_template.Replace("[DATABASE]", _DatabaseFile); }
            get { return _DatabaseFile; }
        }

        public string ConnectionString
        {
            // Replaces the template result entirely; every operation builds its connection from
            // this value.
            set { _ConnectionString = value; }
            get { return _ConnectionString; }
        }

        public string QueryString
        {
            // Operations overwrite this with the SQL they build and never read it back, so it
            // serves only to inspect the last statement.
            set { _QueryString = value; }
            get { return _QueryString; }
        }

        public OrderDirections OrderDirection
        {
            set { _OrderDirection = value; }
            get { return _OrderDirection; }
        }

        public string OrderBy
        {
            set { _OrderBy = value; }
            get { return _OrderBy; }
        }

        public string ErrorMessage
        {
            set { _ErrorMessage = value; }
            get { return _ErrorMessage; }
        }

        #endregion properties

        #region database creation and manipulation methods

        /// <summary>
        /// Read the resource file template_empty.mdb and dump it to a file at the user defined path.
        /// </summary>
        public bool CreateEmptyDatabaseFile(string dest_filepath)
        {
            bool success = false;

            // Refuses to overwrite an existing file and returns false with a message instead of
            // throwing.
            if (File.Exists(dest_filepath)) _ErrorMessage = "File Already Exists.";
            else success = _CreateEmptyDatabaseFile(dest_filepath);


            return success;
        }

        /// <summary>
        /// Create new empty table.
        /// </summary>
        public bool CreateTable(string table_name, List<DatabaseFieldParameters> fields)
        {
            string s;
            // The error text is copied over _ErrorMessage even on success, where it is empty, so a
            // successful call clears an earlier error.
            bool success = _CreateTable(table_name, fields, out s);
            _ErrorMessage = s;
            return success;
        }

        /// <summary>
        /// Converts OLE DB Data Type to SQL Data Type for table creation.
        /// </summary>
        public string GetSQLDataType(OleDbType oledbtype)
        {
            string type = string.Empty;

            // Maps each provider type to an SQL type name for CREATE TABLE, widening where there
            // is no exact match; for example, BigInt and Single become DOUBLE and TinyInt becomes
            // INTEGER.
            switch (oledbtype)
            {
                case OleDbType.BSTR: type = "VARCHAR"; break;                            
                case OleDbType.BigInt: type = "DOUBLE"; break;
                case OleDbType.Binary: type = "MEMO"; break;
                case OleDbType.Boolean: type = "BIT"; break;
                case OleDbType.Char: type = "CHAR"; break;
                case OleDbType.Currency: type = "CURRENCY"; break;
                case OleDbType.DBDate: type = "DATE"; break;
                case OleDbType.DBTime: type = "TIME"; break;
                case OleDbType.DBTimeStamp: type = "DATE"; break;
                case OleDbType.Date: type = "DATE"; break;
                case OleDbType.Decimal: type = "DECIMAL"; break;
                case OleDbType.Double: type = "DOUBLE"; break;
                case OleDbType.Empty: type = "VARCHAR"; break;
                case OleDbType.Error: type = "VARCHAR"; break;
                case OleDbType.Filetime: type = "DATE"; break;
                case OleDbType.Guid: type = "VARCHAR"; break;
                case OleDbType.IDispatch: type = "MEMO"; break;
                case OleDbType.IUnknown: type = "MEMO"; break;
                case OleDbType.Integer: type = "INTEGER"; break;
                case OleDbType.LongVarBinary: type = "OLEOBJECT"; break;
                case OleDbType.LongVarChar: type = "MEMO"; break;
                case OleDbType.LongVarWChar: type = "MEMO"; break;
                case OleDbType.Numeric: type = "INTEGER"; break;
                case OleDbType.PropVariant: type = "MEMO"; break;
                case OleDbType.Single: type = "DOUBLE"; break;
                case OleDbType.SmallInt: type = "INTEGER"; break;
                case OleDbType.TinyInt: type = "INTEGER"; break;
                case OleDbType.UnsignedBigInt: type = "DOUBLE"; break;
                case OleDbType.UnsignedInt: type = "INTEGER"; break;
                case OleDbType.UnsignedSmallInt: type = "INTEGER"; break;
                case OleDbType.UnsignedTinyInt: type = "INTEGER"; break;
                case OleDbType.VarBinary: type = "MEMO"; break;
                case OleDbType.VarChar: type = "VARCHAR"; break;
                case OleDbType.VarNumeric: type = "DECIMAL"; break;
                case OleDbType.VarWChar: type = "VARCHAR"; break;
                case OleDbType.Variant: type = "MEMO"; break;
                case OleDbType.WChar: type = "CHAR"; break;
                // Any value not matched above falls back to its enum name in upper case.
                default: type = oledbtype.ToString().ToUpper(); break;
            }

            return type;
        }

        private bool _CreateTable(string table_name, List<DatabaseFieldParameters> fields, out string error_message)
        {
            bool success = false;
            error_message = string.Empty;

            // Build query string
            string query = "CREATE TABLE [" + table_name + "] (";
            // With no fields, nothing is executed and the method returns false with an empty error
            // message.
            if (fields.Count > 0)
            {
                // Example: Id (Integer, primary key, auto number) followed by Name (VarChar,
                // length 50) builds "CREATE TABLE [People] ([Id] COUNTER PRIMARY KEY,[Name]
                // VARCHAR(50)," before the comma is trimmed and the parenthesis closed below.
                foreach (DatabaseFieldParameters field in fields)
                {
                    query += "[" + field.Name + "] ";
                    
                    if (field.IsPrimaryKey)
                    {
                        // A key column gets no length suffix, so a VarChar key is emitted as plain
                        // VARCHAR.
                        if (field.IsAutoNumber)
                            query += "COUNTER ";
                        else
                            query += GetSQLDataType(field.FieldType) + " ";                        

                        if (field.IsPrimaryKey)
                            query += "PRIMARY KEY";
                    }
                    else
                    {
                        query += GetSQLDataType(field.FieldType);
                        if (field.FieldType == OleDbType.VarChar || field.FieldType == OleDbType.Char)
                            query += "(" + field.FieldLength.ToString() + ")";                        
                    }

                    query += ",";
                }
                success = true;

                query = query.Substring(0, query.Length - 1); // remove extra comma
                query += ")"; // terminate the create string

                if (success)
                {

                    // The using block disposes the connection even when the command throws, so the
                    // catch only has to record the message.
                    using (OleDbConnection connection = new OleDbConnection(_ConnectionString))
                    {
                        try
                        {
                            OleDbCommand command = new OleDbCommand(query, connection);
                            OpenConnection(connection);
                            command.ExecuteNonQuery();
                            CloseConnection(connection);
                        }
                        catch (Exception x)
                        {
                            success = false;
                            error_message = x.Message;
                        }
                    }
                }



            }

            return success;
        }

        /// <summary>
        /// The checks run in order and a later match wins: float first sets Double, then Single on
        /// the next line. A type that is not listed, such as Int64, stays VarChar.
        /// </summary>
        public OleDbType ConvertToOleDbType(Type type)
        {
            OleDbType oletype = OleDbType.VarChar;

            if (type == typeof(string)) oletype = OleDbType.VarChar;
            if (type == typeof(Int32)) oletype = OleDbType.Integer;
            if (type == typeof(bool)) oletype = OleDbType.Boolean;
            if (type == typeof(DateTime)) oletype = OleDbType.DBTimeStamp;
            if (type == typeof(char)) oletype = OleDbType.Char;
            if (type == typeof(decimal)) oletype = OleDbType.Decimal;
            if (type == typeof(double) || type == typeof(float)) oletype = OleDbType.Double;
            if (type == typeof(float)) oletype = OleDbType.Single;
            if (type == typeof(Byte[])) oletype = OleDbType.Binary;
            if (type == typeof(Guid)) oletype = OleDbType.Guid;

            return (oletype);
        }

        private bool _CreateEmptyDatabaseFile(string dest_filepath)
        {
            bool success = false;

            Stream ius = null;
            FileStream fs = null;
            try
            {
                Assembly a = Assembly.GetExecutingAssembly();
                string ns = a.GetName().Name;
                // The resource name is the assembly's simple name plus ".template_empty.mdb";
                // GetManifestResourceStream returns null when no such resource is embedded, which
                // makes the next line throw into the catch.
                ius = a.GetManifestResourceStream(ns + ".template_empty.mdb");

                Byte[] tmp = new byte[ius.Length];
                ius.Read(tmp, 0, (int)ius.Length);

                // FileMode.Create truncates a file that appeared after the existence check in
                // CreateEmptyDatabaseFile.
                fs = new System.IO.FileStream(dest_filepath, FileMode.Create);
                fs.Write(tmp, 0, (int)ius.Length);
                fs.Close();

                success = true;
            }
            catch (Exception x)
            {
                success = false;
                _ErrorMessage = x.Message;
            }
            finally
            {
                // The streams are closed again here so they are released when an exception skips
                // the explicit close above.
                if (fs != null) fs.Close();
                if (ius != null) ius.Close();
            }

            return success;
        }

        #endregion database creation and manipulation methods

        #region find and delete methods

        /// <summary>
        /// NotAssigned is the field's initial value and turns off automatic ordering in _Find.
        /// </summary>
        public enum OrderDirections
        {
            Ascending,
            Descending,
            NotAssigned
        }

        /// <summary>
        /// Falls back to ASC for NotAssigned, although _Find calls this only after a direction has
        /// been assigned.
        /// </summary>
        private string _GetOrderDirection(OrderDirections direction)
        {
            string sdirection = string.Empty;
            switch (direction)
            {
                case OrderDirections.Ascending: sdirection = "ASC"; break;
                case OrderDirections.Descending: sdirection = "DESC"; break;
                default: sdirection = "ASC"; break;
            }

            return sdirection;
        }

        /// <summary>
        /// Runs caller-written SQL with no parameters; _Find may still append ORDER BY to it.
        /// </summary>
        public bool Find(string query, out DataTable datatable)
        {
            Hashtable dbparameters = new Hashtable();
            return _Find(query, dbparameters, out datatable);
        }

        public bool Find(string table, object value, out DataTable datatable)
        {
            string query = string.Empty;
            Hashtable dbparameters = new Hashtable();

            // The string "*" builds a query that selects every row of the table.
            if (value.GetType() == typeof(string))
            {
                string svalue = (string)value;
                if (svalue == "*") query = "SELECT *  FROM [" + table + "]";
            }

            return _Find(query, dbparameters, out datatable);
        }

        public bool Find(string table, string field, object value, out DataTable datatable)
        {
            string oper = "=";
            Hashtable dbparameters = new Hashtable();

            if (value.GetType() == typeof(string))
            {
                string svalue = (string)value;
                // A * or % in a string value switches the comparison to LIKE; for example, "Sm*"
                // on field Name gives "WHERE [Name] LIKE @Name", and the value is passed unchanged
                // as the parameter.
                if (svalue.Contains("*") || svalue.Contains("%")) oper = "LIKE";

            }

            string query = "SELECT *  FROM [" + table + "] WHERE [" + field + "] " + oper + " @" + field + "";

            dbparameters.Add(field, value);

            return _Find(query, dbparameters, out datatable);
        }

        private bool _Find(string query, Hashtable dbparameters, out DataTable datatable)
        {
            bool success = false;
            datatable = new DataTable("Result");
            _ErrorMessage = string.Empty;

            // ORDER BY is appended only when the text has no "order by" in any letter case, a
            // direction is assigned and OrderBy is set; for example, OrderBy "Name" with
            // Descending appends " ORDER BY [Name] DESC".
            if (!query.ToLower().Contains("order by") && _OrderDirection != OrderDirections.NotAssigned && !string.IsNullOrEmpty(_OrderBy))
            {
                query += " ORDER BY [" + _OrderBy + "] " + _GetOrderDirection(_OrderDirection);
            }

            // Recorded after ORDER BY is appended, so QueryString shows the exact text executed.
            _QueryString = query;


            using (OleDbConnection connection = new OleDbConnection(_ConnectionString))
            {
                try
                {                   
                    OpenConnection(connection);
                    OleDbCommand command = new OleDbCommand(query, connection);

                    // OLE DB binds parameters by position, not by name, so they must be added in
                    // the order their placeholders appear; the public Find overloads pass at most
                    // one parameter.
                    foreach (DictionaryEntry parameter in dbparameters)
                    {
                        string key = (string)parameter.Key;
                        object value = parameter.Value;
                        command.Parameters.Add(new OleDbParameter("@" + key, value));
                    }

                    OleDbDataReader reader = command.ExecuteReader();
                    // Load copies every row before the reader and command are released, so the
                    // DataTable stays usable after the connection closes.
                    datatable.Load(reader);
                    reader.Close();
                    reader.Dispose();
                    command.Dispose();

                    CloseConnection(connection);
                    success = true;
                }
                catch (Exception x)
                {
                    _ErrorMessage = x.Message;
                }
            }

            return success;
        }

        public bool Delete(string table, string field, object value)
        {
            DataTable datatable = new DataTable();
            bool success = true;

            // The pre-check uses the same field and value as the DELETE, so it tests exactly the
            // rows about to be removed.
            if (_FindBeforeModify)
            {
                success = Find(table, field, value, out datatable);
                // A successful search that finds zero rows also counts as a failure, so nothing is
                // deleted; the not-found message then replaces any error text left by a failed
                // Find.
                if (success && datatable.Rows.Count == 0) success = false;
            }

            if (success)
            {
                string query = "DELETE FROM [" + table + "] WHERE [" + field + "]= @" + field;
                Hashtable dbparameters = new Hashtable();
                dbparameters.Add(field, value);

                success = _Delete(query, dbparameters);

            }
            else _ErrorMessage = "Delete failed, record(s) not found.";

            return success;
        }

        public bool Delete(string table, Hashtable dbparameters)
        {
            DataTable datatable = new DataTable();
            bool success = false;
            string query = "DELETE FROM [" + table + "] WHERE ";
            string strfields = string.Empty;
            string strvalues = string.Empty;

            // Each key becomes an equality joined by AND, and _Delete enumerates the same
            // Hashtable again to add parameters, so placeholders and values line up by position.
            // For example, {Name: Ann, Age: 3} gives "DELETE FROM [T] WHERE [Name]=@Name AND
            // [Age]=@Age" in whatever order the Hashtable yields.
            foreach (DictionaryEntry param in dbparameters)
            {
                strfields += "[" + (string)param.Key + "]=@" + (string)param.Key + " AND ";             
            }

            // clean up last AND
            if (!string.IsNullOrEmpty(strfields)) strfields = strfields.Substring(0, (strfields.Length - 5));

            query += strfields;

            success = _Delete(query, dbparameters);

            return success;
        }

        /// <summary>
        /// Runs caller-written SQL unchanged, with no parameters.
        /// </summary>
        public bool Delete(string query)
        {
            Hashtable dbparameters = new Hashtable();
            return _Delete(query, dbparameters);
        }

        private bool _Delete(string query, Hashtable dbparameters)
        {
            bool success = false;           
           
            _QueryString = query;
                      
            using (OleDbConnection connection = new OleDbConnection(_ConnectionString))
            {
                try
                {
                    OpenConnection(connection);
                    OleDbCommand command = new OleDbCommand(query, connection);

                    foreach (DictionaryEntry parameter in dbparameters)
                    {
                        string key = (string)parameter.Key;
                        object value = parameter.Value;
                        command.Parameters.Add(new OleDbParameter("@" + key, value));
                    }

                    // The count of affected rows is discarded, so deleting zero rows still returns
                    // true unless FindBeforeModify checked first.
                    command.ExecuteNonQuery();
                    CloseConnection(connection);
                    success = true;
                }
                catch (Exception x)
                {
                    _ErrorMessage = x.Message;
                    success = false;
                }
            }

            return success;

        }

        #endregion find and delete methods

        #region: Add, Retrieve and Edit methods.

        public bool Add(string table, Hashtable record)
        {
            bool success = false;
            string query = string.Empty;
            // Cleared up front, so a call that fails before the INSERT is built leaves QueryString
            // empty.
            _QueryString = query;

            if (record.Count > 0)
            {
                Dictionary<string, OleDbType> schema;
                // The schema supplies each column's type, so parameters get an explicit type
                // instead of one inferred from the value; reading it uses a separate connection
                // before the insert.
                if (GetFieldsOleDbType(table, out schema))
                {
                    query = "INSERT into [" + table + "](";

                    string strfields = string.Empty;
                    string strvalues = string.Empty;

                    // For example, {Name: Ann, Age: 3} yields "INSERT into [People]([Name],[Age])
                    // values(@Name,@Age)"; the loop below enumerates the same Hashtable, so the
                    // parameters follow the same order.
                    foreach (DictionaryEntry field in record)
                    {
                        strfields += "[" + (string)field.Key + "],";
                        strvalues += "@" + field.Key + ",";
                    }

                    // clean up last comma
                    if (!string.IsNullOrEmpty(strfields))
                    {
                        strfields = strfields.Substring(0, strfields.Length - 1);
                        strvalues = strvalues.Substring(0, strvalues.Length - 1);
                    }

                    query += "" + strfields + ") values(" + strvalues + ")";

                    _QueryString = query;


                    using (OleDbConnection connection = new OleDbConnection(_ConnectionString))
                    {
                        try
                        {                         
                            OpenConnection(connection);
                            OleDbCommand command = new OleDbCommand(query, connection);

                            foreach (DictionaryEntry field in record)
                            {
                                // Names are matched with the dictionary's default case-sensitive
                                // comparison, so "name" does not match a column "Name"; a miss
                                // throws before anything is executed.
                                if (!schema.ContainsKey((string)field.Key))
                                    throw (new SystemException("Field name not found, check spelling"));

                                command.Parameters.Add(new OleDbParameter("@" + (string)field.Key, schema[(string)field.Key]));
                                command.Parameters["@" + (string)field.Key].Value = field.Value;
                            }

                            command.ExecuteNonQuery();
                            command.Dispose();
                            
                            // @@Identity is read on this same open connection because it reports
                            // the last identity generated on that connection; a failure here only
                            // sets _ErrorMessage and stores -1, and Add still returns true.
                            _lastaddedautoincrimentid = _GetLastAutoIncrement(connection);
                            CloseConnection(connection);

                            success = true;
                        }
                        catch (Exception x)
                        {
                            _ErrorMessage = x.Message;
                        }
                    }
                }
                else _ErrorMessage = "Failed to get table fields type. " + _ErrorMessage;
            }
            else _ErrorMessage = "No record passed to add.";

            return success;
        }



        /// <summary>
        /// Reads the value once: if the last Add created id 42, the first call returns 42 and the
        /// next returns -1 until another Add succeeds.
        /// </summary>
        public long GetLastAutoIncrement()
        {
            long value = _lastaddedautoincrimentid;

            _lastaddedautoincrimentid = -1;

            return value;
        }

        public bool Edit(string table, string search_field, object search_value, Hashtable record)
        {
            bool success = false;
            string query = string.Empty;
            _QueryString = query;

            // An empty record fails without touching the database.
            if (record.Count > 0)
            {
                Dictionary<string, OleDbType> schema;
                if (GetFieldsOleDbType(table, out schema))
                {
                    success = true;

                    DataTable datatable;
                    if (_FindBeforeModify)
                    {
                        success = Find(table, search_field, search_value, out datatable);
                        // Exactly one matching row is required; zero or two matches both fail,
                        // with the row count in the message.
                        if (success && datatable.Rows.Count != 1)
                        {
                            _ErrorMessage = "Error in number of rows found to edit. Row count : " + datatable.Rows.Count.ToString();
                            success = false;
                        }
                    }

                    if (success)
                    {

                        query = "UPDATE [" + table + "] SET ";

                        string strfields = string.Empty;
                        string tmpstrfield = string.Empty;

                        foreach (DictionaryEntry field in record)
                        {
                            strfields += "[" + (string)field.Key + "]=@" + (string)field.Key + ",";

                        }

                        // clean up last comma
                        if (!string.IsNullOrEmpty(strfields))
                        {
                            strfields = strfields.Substring(0, strfields.Length - 1); ;
                        }

                        // For example, record {Name: Ann} with search field Id gives "UPDATE
                        // [People] SET [Name]=@Name WHERE [Id] = @Id".
                        query += "" + strfields + " WHERE [" + search_field + "] = @" + search_field;

                        _QueryString = query;

                        using (OleDbConnection connection = new OleDbConnection(_ConnectionString))
                        {
                            try
                            {                                
                                OpenConnection(connection);
                                OleDbCommand command = new OleDbCommand(query, connection);

                                foreach (DictionaryEntry field in record)
                                {
                                    if (!schema.ContainsKey((string)field.Key))
                                        throw (new SystemException("A field name not found, check spelling."));

                                    command.Parameters.Add(new OleDbParameter("@" + (string)field.Key, schema[(string)field.Key]));
                                    command.Parameters["@" + (string)field.Key].Value = field.Value;
                                }

                                // The search field must also be a column of the table; its
                                // parameter is added last because its placeholder comes last in
                                // the statement.
                                if (!schema.ContainsKey(search_field))
                                    throw (new SystemException("A field name not found, check spelling."));

                                command.Parameters.Add(new OleDbParameter("@" + search_field, schema[search_field])).Value = search_value;

                                command.ExecuteNonQuery();
                                command.Dispose();
                                CloseConnection(connection);

                                success = true;
                            }
                            catch (Exception x)
                            {
                                success = false;
                                _ErrorMessage = x.Message;
                            }
                        }
                    }
                }
                else _ErrorMessage = "Failed to get table fields type. " + _ErrorMessage;
            }
            else _ErrorMessage = "No record passed to add.";

            return success;
        }

        public bool GetFieldsOleDbType(string table, out Dictionary<string, OleDbType> field_schema)
        {
            bool success = false;
            field_schema = new Dictionary<string, OleDbType>();

            using (OleDbConnection connection = new OleDbConnection(_ConnectionString))
            {
                try
                {
                    OleDbCommand command = new OleDbCommand();
                    // TableDirect treats CommandText as a table name and returns all its columns,
                    // which is how the column names and .NET types are read without writing SQL.
                    command.CommandText = table;
                    command.CommandType = CommandType.TableDirect;
                    command.Connection = connection;
                    OpenConnection(connection);
                    OleDbDataReader reader = command.ExecuteReader();

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        Type t = reader.GetFieldType(i);
                        string name = reader.GetName(i);

                        // Each column's .NET type is mapped back to an OleDbType, for example
                        // Int32 to Integer and Int64 to Double.
                        field_schema.Add(name, _GetOleDbType(t));
                    }

                    command.Dispose();
                    CloseConnection(connection);
                    success = true;
                }
                catch (Exception x)
                {
                    _ErrorMessage = x.Message;
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Uses the same mapping as ConvertToOleDbType, except that Int64 also maps to Double;
        /// later checks win, so float ends as Single, and an unlisted type such as Int16 stays
        /// VarChar.
        /// </summary>
        private OleDbType _GetOleDbType(Type type)
        {
           OleDbType oletype = OleDbType.VarChar;

            if (type == typeof(string)) oletype= OleDbType.VarChar;
            if (type == typeof(Int32)) oletype = OleDbType.Integer;
            if (type == typeof(bool)) oletype = OleDbType.Boolean;
            if (type == typeof(DateTime)) oletype = OleDbType.DBTimeStamp;
            if (type == typeof(char)) oletype = OleDbType.Char;
            if (type == typeof(decimal)) oletype = OleDbType.Decimal;
            if (type == typeof(double) || type == typeof(float) || type == typeof(Int64)) oletype = OleDbType.Double;
            if (type == typeof(float)) oletype= OleDbType.Single;           
            if (type == typeof(Byte[])) oletype = OleDbType.Binary;
            if (type == typeof(Guid)) oletype = OleDbType.Guid;

            return (oletype);
        }

        #endregion: Add, Retrieve and Edit methods.

        #region file/record count methods

        public bool GetRecordCount(string table, out int recordcount)
        {
            recordcount = 0;
            Hashtable dbparameters = new Hashtable();

            return _GetRecordCount(table, dbparameters, out recordcount);

        }

        public bool GetRecordCount(string table, Hashtable dbparameters, out int recordcount)
        {
            return _GetRecordCount(table, dbparameters, out recordcount);
        }
        
        private bool _GetRecordCount(string table, Hashtable dbparameters, out int recordcount)
        {
            bool success = false;

            string query = "SELECT COUNT(*) FROM [" + table + "]";
            recordcount = 0;

            string strfields = string.Empty;
            // For example, {Status: 1} gives "SELECT COUNT(*) FROM [Orders] WHERE
            // [Status]=@Status"; with no parameters no WHERE is added and every row is counted.
            // The Substring below removes the trailing " AND ", which is 5 characters.
            foreach (DictionaryEntry param in dbparameters)
            {
                strfields += "[" + (string)param.Key + "]=@" + (string)param.Key + " AND ";
            }

            // clean up last AND
            if (!string.IsNullOrEmpty(strfields))
            {
                strfields = strfields.Substring(0, (strfields.Length - 5));
                query = query + " WHERE " + strfields;
            }

            _QueryString = query;

            using (OleDbConnection connection = new OleDbConnection(_ConnectionString))
            {
                try
                {
                   
                    OpenConnection(connection);
                    OleDbCommand command = new OleDbCommand(query, connection);

                    foreach (DictionaryEntry parameter in dbparameters)
                    {
                        string key = (string)parameter.Key;
                        object value = parameter.Value;
                        command.Parameters.Add(new OleDbParameter("@" + key, value));
                    }

                    // The result is unboxed straight to int, so the provider must return an Int32
                    // for COUNT(*); any other type throws into the catch and recordcount stays 0.
                    recordcount = (int)command.ExecuteScalar();

                    CloseConnection(connection);
                    success = true;
                }
                catch (Exception x)
                {
                    _ErrorMessage = x.Message;
                }
            }

            return success;
        }
      

        #endregion file/record count methods

        #region last auto id method

        /// <summary>
        /// Uses the caller's open connection instead of opening its own, since the identity is
        /// tracked per connection; returns -1 on any failure.
        /// </summary>
        private long _GetLastAutoIncrement(OleDbConnection connection)
        {
            string query = "Select @@Identity";
            long lastidentityvalue = -1;

            try
            {
                OleDbCommand command = new OleDbCommand(query, connection);
                command.CommandText = query;
                lastidentityvalue = Convert.ToInt64(command.ExecuteScalar());
            }
            catch (Exception x)
            {
                _ErrorMessage = x.Message;
            }

            return lastidentityvalue;
        }

        #endregion last auto id method

        #region connection management

        /// <summary>
        /// Thin wrappers; every caller also holds the connection in a using block, so it is
        /// disposed even when an exception skips CloseConnection.
        /// </summary>
        private void OpenConnection(OleDbConnection connection)
        {
            connection.Open();
        }

        private void CloseConnection(OleDbConnection connection)
        {
            connection.Close();
        }

        #endregion connection management


    }

}
