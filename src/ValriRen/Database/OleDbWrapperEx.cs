/*
 * Wraps one OLE DB connection to a database file: each public method builds SQL text, runs it, and
 * reports the outcome as a bool, with any exception message kept in ErrorMessage. Most methods run
 * on the shared _connection, so OpenConnection() must be called first, after DatabaseFile or
 * ConnectionString is set. The record-count methods instead open and close their own connection
 * from ConnectionString. Inserting takes two calls: BuildAddQuery stores the INSERT text in
 * QueryString and loads column types into FieldsSchema, then Add(record) runs that text with
 * parameters typed from that schema. Every query is stored in QueryString before it runs, and Find
 * appends the ORDER BY clause set through OrderBy and OrderDirection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reflection;

namespace ValriRen.Database {

    public class OleDbWrapperEx {

        private OleDbConnection _connection;
        /// <summary>
        /// Connection string pattern; the DatabaseFile setter replaces the "[DATABASE]" marker with
        /// the file path to build _ConnectionString.
        /// </summary>
        private string _connection_string_template = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=[DATABASE];";
        /// <summary>
        /// Holds the message of the last failure. Only _Find and CreateTable reset it, so after
        /// other successful calls it can still hold an older message.
        /// </summary>
        private string _ErrorMessage = string.Empty;
        private string _OrderBy = string.Empty;
        /// <summary>
        /// _Find adds an ORDER BY only when this is not NotAssigned and _OrderBy is non-empty.
        /// </summary>
        private OrderDirections _OrderDirection = OrderDirections.NotAssigned;
        /// <summary>
        /// Holds the last SQL text built or run. Add also executes this text, so it must still hold
        /// the INSERT from BuildAddQuery when Add is called.
        /// </summary>
        private string _QueryString = string.Empty;
        private string _ConnectionString = string.Empty;
        private string _DatabaseFile = string.Empty;
        private string _connection_id = string.Empty;
        /// <summary>
        /// Maps column name to OleDbType. BuildAddQuery fills it and Add reads it to type each
        /// parameter. It stays null until BuildAddQuery or the FieldsSchema setter assigns it.
        /// </summary>
        private Dictionary<string, OleDbType> _fields_schema;

        public Dictionary<string, OleDbType> FieldsSchema {
            get { return _fields_schema; }
            set { _fields_schema = value; }
        }

        public string DatabaseFile {
            get {
                return _DatabaseFile;
            }
            // Each assignment rebuilds _ConnectionString from the template. For example, "db.mdb"
            // gives "...;Data Source=db.mdb;". Setting DatabaseFile after ConnectionString
            // therefore overwrites a hand-written connection string.
            set {
                _DatabaseFile = value;
                _ConnectionString = _connection_string_template.Replace("[DATABASE]", _DatabaseFile);
            }
        }

        public string ConnectionString {
            get { return _ConnectionString; }
            set { _ConnectionString = value; }
        }

        public string QueryString {
            get { return _QueryString; }
            set { _QueryString = value; }
        }

        public OrderDirections OrderDirection {
            get { return _OrderDirection; }
            set { _OrderDirection = value; }
        }

        public string OrderBy {
            get { return _OrderBy; }
            set { _OrderBy = value; }
        }

        public string ErrorMessage {
            get { return _ErrorMessage; }
            set { _ErrorMessage = value; }
        }

        /// <summary>
        /// NotAssigned disables sorting in _Find. _GetOrderDirection maps both other values to the
        /// SQL keywords.
        /// </summary>
        public enum OrderDirections {

            Ascending,
            Descending,
            NotAssigned
        }

        public OleDbWrapperEx() {

            // Guid.ToString() starts with eight hex digits followed by a hyphen, so the substring
            // is that first group alone.
            _connection_id = Guid.NewGuid().ToString().Substring(0, 8);
        }

        /// <summary>
        /// Copies the message from _CreateTable into ErrorMessage. That message starts empty, so a
        /// successful call also clears ErrorMessage.
        /// </summary>
        public bool CreateTable(string table_name, List<DatabaseFieldParameters> fields) {

            string error_message = string.Empty;
            bool result = _CreateTable(table_name, fields, out error_message);
            _ErrorMessage = error_message;
            return result;
        }

        /// <summary>
        /// Turns an OleDbType into the column type keyword used in CREATE TABLE. Several types are
        /// widened or folded together: BigInt and Single become DOUBLE, Guid becomes VARCHAR, and
        /// DBTimeStamp and Filetime become DATE. The result carries no length; _CreateTable appends
        /// one only for VarChar and Char.
        /// </summary>
        public string GetSQLDataType(OleDbType oledbtype) {

            string type_name = string.Empty;

            switch (oledbtype) {
                case OleDbType.BSTR:
                    type_name = "VARCHAR";
                    break;
                case OleDbType.BigInt:
                    type_name = "DOUBLE";
                    break;
                case OleDbType.Binary:
                    type_name = "MEMO";
                    break;
                case OleDbType.Boolean:
                    type_name = "BIT";
                    break;
                case OleDbType.Char:
                    type_name = "CHAR";
                    break;
                case OleDbType.Currency:
                    type_name = "CURRENCY";
                    break;
                case OleDbType.DBDate:
                    type_name = "DATE";
                    break;
                case OleDbType.DBTime:
                    type_name = "TIME";
                    break;
                case OleDbType.DBTimeStamp:
                    type_name = "DATE";
                    break;
                case OleDbType.Date:
                    type_name = "DATE";
                    break;
                case OleDbType.Decimal:
                    type_name = "DECIMAL";
                    break;
                case OleDbType.Double:
                    type_name = "DOUBLE";
                    break;
                case OleDbType.Empty:
                    type_name = "VARCHAR";
                    break;
                case OleDbType.Error:
                    type_name = "VARCHAR";
                    break;
                case OleDbType.Filetime:
                    type_name = "DATE";
                    break;
                case OleDbType.Guid:
                    type_name = "VARCHAR";
                    break;
                case OleDbType.IDispatch:
                    type_name = "MEMO";
                    break;
                case OleDbType.IUnknown:
                    type_name = "MEMO";
                    break;
                case OleDbType.Integer:
                    type_name = "INTEGER";
                    break;
                case OleDbType.LongVarBinary:
                    type_name = "OLEOBJECT";
                    break;
                case OleDbType.LongVarChar:
                    type_name = "MEMO";
                    break;
                case OleDbType.LongVarWChar:
                    type_name = "MEMO";
                    break;
                case OleDbType.Numeric:
                    type_name = "INTEGER";
                    break;
                case OleDbType.PropVariant:
                    type_name = "MEMO";
                    break;
                case OleDbType.Single:
                    type_name = "DOUBLE";
                    break;
                case OleDbType.SmallInt:
                    type_name = "INTEGER";
                    break;
                case OleDbType.TinyInt:
                    type_name = "INTEGER";
                    break;
                case OleDbType.UnsignedBigInt:
                    type_name = "DOUBLE";
                    break;
                case OleDbType.UnsignedInt:
                    type_name = "INTEGER";
                    break;
                case OleDbType.UnsignedSmallInt:
                    type_name = "INTEGER";
                    break;
                case OleDbType.UnsignedTinyInt:
                    type_name = "BYTE";
                    break;
                case OleDbType.VarBinary:
                    type_name = "MEMO";
                    break;
                case OleDbType.VarChar:
                    type_name = "VARCHAR";
                    break;
                case OleDbType.VarNumeric:
                    type_name = "DECIMAL";
                    break;
                case OleDbType.VarWChar:
                    type_name = "VARCHAR";
                    break;
                case OleDbType.Variant:
                    type_name = "MEMO";
                    break;
                case OleDbType.WChar:
                    type_name = "CHAR";
                    break;
                default:
                    // Any type not listed falls back to its enum name in upper case.
                    type_name = oledbtype.ToString().ToUpper();
                    break;
            }

            return type_name;
        }

        /// <summary>
        /// Builds and runs one CREATE TABLE statement on the shared connection. For example, [Id:
        /// key, auto number] and [Name: VarChar, length 50] in table T give "CREATE TABLE [T] ([Id]
        /// COUNTER PRIMARY KEY,[Name] VARCHAR(50))". Each field adds its text plus a comma, and the
        /// last comma is cut before ")" is added.
        /// </summary>
        private bool _CreateTable(string table_name, List<DatabaseFieldParameters> fields, out string error_message) {

            bool success = false;
            error_message = string.Empty;

            string query = "CREATE TABLE [" + table_name + "] (";
            // With an empty list, success stays false. The unfinished text "CREATE TABLE [T] (" is
            // still stored in _QueryString, nothing runs, and the error message stays empty.
            if (fields.Count > 0) {

                foreach (DatabaseFieldParameters field in fields) {

                    query += "[" + field.Name + "] ";
                    if (field.IsPrimaryKey) {
                        // An auto-number key uses COUNTER in place of its mapped type. A plain key
                        // gets its mapped type, for example "[Code] INTEGER PRIMARY KEY", and no
                        // length.
                        if (field.IsAutoNumber) {
                            query += "COUNTER ";
                        }
                        else {
                            query += GetSQLDataType(field.FieldType) + " ";
                        }
                        if (field.IsPrimaryKey) {
                            query += "PRIMARY KEY";
                        }
                    }
                    else {

                        query += GetSQLDataType(field.FieldType);

                        // A length suffix is added only to non-key VarChar and Char fields, using
                        // FieldLength (50 by default).
                        if (field.FieldType == OleDbType.VarChar || field.FieldType == OleDbType.Char) {
                            query += "(" + field.FieldLength.ToString() + ")";
                        }
                    }

                    query += ",";

                }

                success = true;
                // Cuts the comma left by the last field so the column list closes cleanly.
                query = query.Substring(0, query.Length - 1);
                query += ")";

            }

            _QueryString = query;

            if (success) {
                try {
                    // Needs the connection opened by OpenConnection(). Any failure, including a
                    // duplicate table name, is caught and its message returned through
                    // error_message.
                    OleDbCommand cmd = new OleDbCommand(query, _connection);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex) {
                    success = false;
                    error_message = ex.Message;
                }
            }

            return success;
        }

        /// <summary>
        /// Maps a CLR type to an OleDbType through a chain of separate if tests, so the last match
        /// wins. A float first matches the Double test and is then reset to Single. Types not
        /// listed, such as long or short, stay VarChar.
        /// </summary>
        public OleDbType ConvertToOleDbType(Type type) {

            OleDbType _type = System.Data.OleDb.OleDbType.VarChar;

            if (type == typeof(string)) {

                _type = System.Data.OleDb.OleDbType.VarChar;
            }
            if (type == typeof(int)) {

                _type = System.Data.OleDb.OleDbType.Integer;

            }
            if (type == typeof(bool)) {

                _type = System.Data.OleDb.OleDbType.Boolean;
            }
            if (type == typeof(DateTime)) {

                _type = System.Data.OleDb.OleDbType.DBTimeStamp;
            }
            if (type == typeof(char)) {

                _type = System.Data.OleDb.OleDbType.Char;
            }
            if (type == typeof(decimal)) {

                _type = System.Data.OleDb.OleDbType.Decimal;
            }
            if (type == typeof(double) || type == typeof(float)) {

                _type = System.Data.OleDb.OleDbType.Double;
            }
            if (type == typeof(float)) {

                _type = System.Data.OleDb.OleDbType.Single;
            }
            if (type == typeof(byte[])) {

                _type = System.Data.OleDb.OleDbType.Binary;
            }
            if (type == typeof(Guid)) {
                _type = System.Data.OleDb.OleDbType.Guid;
            }
            return _type;
        }

        /// <summary>
        /// Refuses to overwrite an existing file. In that case it returns false with "File Already
        /// Exists." in ErrorMessage.
        /// </summary>
        public bool CreateEmptyDatabaseFile(string dest_filepath) {

            bool success = false;

            if (File.Exists(dest_filepath)) {
                _ErrorMessage = "File Already Exists.";
            }
            else {
                success = _CreateEmptyDatabaseFile(dest_filepath);
            }

            return success;
        }

        /// <summary>
        /// Copies the embedded resource "&lt;assembly name&gt;.template_empty.mdb" to dest_filepath
        /// as a new empty database. If the resource is absent, GetManifestResourceStream returns
        /// null, the Length access throws, and the catch returns false with that message.
        /// </summary>
        private bool _CreateEmptyDatabaseFile(string dest_filepath) {

            Stream strm = null;
            FileStream fstream = null;
            bool success = false;

            try {

                Assembly asm = Assembly.GetExecutingAssembly();
                string assembly_name = asm.GetName().Name;
                strm = asm.GetManifestResourceStream(assembly_name + ".template_empty.mdb");
                byte[] bfr = new byte[strm.Length];
                strm.Read(bfr, 0, (int)strm.Length);//Read strem data into byte array
                // FileMode.Create truncates an existing file. This call is only reached through
                // CreateEmptyDatabaseFile, which has already checked that no file exists.
                fstream = new FileStream(dest_filepath, FileMode.Create);//Open file, overwrite if exists.
                fstream.Write(bfr, 0, (int)strm.Length);
                fstream.Close();
                success = true;
            }
            catch (Exception ex) {
                success = false;
                _ErrorMessage = ex.Message;
            }
            finally {

                // Closes both streams whether or not the copy failed.
                if (fstream != null) {
                    fstream.Close();
                }
                if (strm != null) {
                    strm.Close();
                }
            }

            return success;

        }

        /// <summary>
        /// Gives "ASC" or "DESC". Any other value falls back to "ASC", although _Find never calls
        /// this with NotAssigned.
        /// </summary>
        private string _GetOrderDirection(OrderDirections direction) {

            string dir = string.Empty;

            switch (direction) {
                case OrderDirections.Ascending:
                    dir = "ASC";
                    break;
                case OrderDirections.Descending:
                    dir = "DESC";
                    break;
                default:
                    dir = "ASC";
                    break;
            }

            return dir;
        }

        /// <summary>
        /// Runs caller-written SQL with no parameters. The ORDER BY is still appended if configured
        /// and the text has no "order by" of its own.
        /// </summary>
        public bool Find(string query, out DataTable datatable) {

            Hashtable dbparameters = new Hashtable();
            bool success = _Find(query, dbparameters, out datatable);
            return success;
        }

        /// <summary>
        /// Only the string "*" builds a query, selecting every row of the table. Any other value
        /// leaves the query empty, so the command fails and the method returns false with the
        /// provider's message. A null value throws at GetType before anything runs.
        /// </summary>
        public bool Find(string table, object value, out DataTable datatable) {
            // * all
            string query = string.Empty;
            Hashtable dbparameters = new Hashtable();
            if (value.GetType() == typeof(string)) {
                string val = (string)value;
                if (val == "*") {
                    query = "SELECT *  FROM [" + table + "]";
                }
            }

            bool success = _Find(query, dbparameters, out datatable);
            return success;
        }

        public bool Find(string table, string field, object value, out DataTable datatable) {

            string operator_ = "=";

            Hashtable dbparameters = new Hashtable();

            string val_str;
            if (value.GetType() == typeof(string)) {
                val_str = (string)value;

                if (val_str.Contains("*") || val_str.Contains("%")) {
                    operator_ = "LIKE";
                }
            }

            string query = "SELECT *  FROM [" + table + "] WHERE [" + field + "] " + operator_ + " @" + field;
            dbparameters.Add(field, value);

            bool success = _Find(query, dbparameters, out datatable);
            return success;
        }

        /// <summary>
        /// Shared query runner for all Find overloads. It always returns a DataTable named
        /// "Result", which stays empty on failure, and it clears ErrorMessage first. For example,
        /// OrderBy "Name" with Descending adds " ORDER BY [Name] DESC", unless the lowercased query
        /// already contains "order by".
        /// </summary>
        private bool _Find(string query, Hashtable dbparameters, out DataTable datatable) {

            bool success = false;

            datatable = new DataTable("Result");
            _ErrorMessage = string.Empty;

            if (!query.ToLower().Contains("order by")) {
                if (_OrderDirection != OrderDirections.NotAssigned && !string.IsNullOrEmpty(_OrderBy)) {
                    query += " ORDER BY [" + _OrderBy + "] " + _GetOrderDirection(_OrderDirection);
                }
            }

            _QueryString = query;

            try {
                OleDbCommand cmd = new OleDbCommand(query, _connection);

                // OLE DB binds parameters by position, not by name. Callers therefore build their
                // placeholders by enumerating the same Hashtable that is enumerated here, which
                // keeps both orders matched.
                foreach (DictionaryEntry item in dbparameters) {
                    string field_name = (string)item.Key;
                    object value = item.Value;
                    cmd.Parameters.Add(new OleDbParameter("@" + field_name, value));
                }

                OleDbDataReader q = cmd.ExecuteReader();
                // Load reads every row and column from the reader into the table before the reader
                // is closed.
                datatable.Load(q);

                q.Close();
                q.Dispose();
                cmd.Dispose();

                success = true;
            }
            catch (Exception ex) {
                _ErrorMessage = ex.Message;
            }

            return success;
        }

        public bool Delete(string table, string field, object value) {

            DataTable datatable = new DataTable();
            bool success = true;

            if (success) {
                string query = "DELETE FROM [" + table + "] WHERE [" + field + "]= @" + field;
                Hashtable dbparameters = new Hashtable();
                dbparameters.Add(field, value);

                success = _Delete(query, dbparameters);

            }
            else {
                _ErrorMessage = "Delete failed, record(s) not found.";
            }

            return success;
        }

        public bool Delete(string table, Hashtable dbparameters) {

            DataTable datatable = new DataTable();

            bool success = false;

            string query = "DELETE FROM [" + table + "] WHERE ";
            string queries = string.Empty;
            string field_name = string.Empty;

            foreach (DictionaryEntry item in dbparameters) {
                field_name = (string)item.Key;
                queries += "[" + field_name + "]=@" + field_name + " AND ";
            }
            if (!string.IsNullOrEmpty(queries)) {
                // Removes the trailing " AND ", which is exactly 5 characters.
                queries = queries.Substring(0, queries.Length - 5);
            }

            query += queries;

            success = _Delete(query, dbparameters);

            return success;
        }

        /// <summary>
        /// Runs any caller-written statement through _Delete with no parameters.
        /// </summary>
        public bool Delete(string query) {

            Hashtable dbparameters = new Hashtable();

            return _Delete(query, dbparameters);

        }

        /// <summary>
        /// Runs a non-query on the shared connection and records the text in QueryString. It
        /// returns true even when no row matched, because the affected-row count is not checked.
        /// </summary>
        private bool _Delete(string query, Hashtable dbparameters) {

            bool success;

            _QueryString = query;

            try {
                OleDbCommand cmd = new OleDbCommand(query, _connection);
                foreach (DictionaryEntry item in dbparameters) {

                    string field_name = (string)item.Key;
                    object value = item.Value;
                    cmd.Parameters.Add(new OleDbParameter("@" + field_name, value));
                }

                cmd.ExecuteNonQuery();

                success = true;

            }
            catch (Exception ex) {
                _ErrorMessage = ex.Message;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Executes the INSERT stored by BuildAddQuery. Each key must exist in _fields_schema, or
        /// the thrown exception makes it return false with "Field name not found, check spelling".
        /// Pass the same Hashtable given to BuildAddQuery so that the parameters follow its
        /// placeholder order. Without a prior BuildAddQuery, _fields_schema is null and the catch
        /// returns false.
        /// </summary>
        public bool Add(Hashtable record) {

            bool success = false;

            try {

                OleDbCommand cmd = new OleDbCommand(_QueryString, _connection);

                foreach (DictionaryEntry item in record) {

                    if (!_fields_schema.ContainsKey((string)item.Key)) {
                        throw new SystemException("Field name not found, check spelling");
                    }

                    // The parameter takes the column's schema type, so the provider converts
                    // item.Value to that type.
                    cmd.Parameters.Add(new OleDbParameter("@" + (string)item.Key, _fields_schema[(string)item.Key]));
                    cmd.Parameters["@" + (string)item.Key].Value = item.Value;
                }

                cmd.ExecuteNonQuery();
                cmd.Dispose();

                success = true;

            }
            catch (Exception ex) {
                _ErrorMessage = ex.Message;
            }

            return success;
        }

        public bool BuildAddQuery(string table, Hashtable record) {

            string query = string.Empty;
            // QueryString is cleared at the start, so a failed build leaves no stale INSERT for
            // Add to run.
            _QueryString = query;

            if (record.Count > 0) {

                if (GetFieldsOleDbType(table, out _fields_schema)) {

                    query = "INSERT into [" + table + "](";

                    string fields = string.Empty;
                    string values = string.Empty;

                    foreach (DictionaryEntry item in record) {

                        fields += "[" + (string)item.Key + "],";

                        values += "@" + item.Key + ",";
                    }

                    // Trim out ending coma
                    if (!string.IsNullOrEmpty(fields)) {
                        fields = fields.Substring(0, fields.Length - 1);
                        values = values.Substring(0, values.Length - 1);
                    }

                    query += (fields + ") values(" + values + ")");
                    _QueryString = query;

                }
                else {
                    // Puts this prefix before the message that GetFieldsOleDbType stored.
                    _ErrorMessage = "Failed to get table fields type. " + _ErrorMessage;
                }
            }
            else {
                _ErrorMessage = "No record passed to add.";
            }

            return !(string.IsNullOrEmpty(query));
        }

        public bool Edit(string table, string search_field, object search_value, Hashtable record) {

            bool success = false;

            string query = string.Empty;
            _QueryString = query;

            if (record.Count > 0) {

                Dictionary<string, OleDbType> fields_schema;
                if (GetFieldsOleDbType(table, out fields_schema)) {

                    success = true;

                    if (success) {

                        query = "UPDATE [" + table + "] SET ";


                        string fields = string.Empty;
                        string values = string.Empty;

                        foreach (DictionaryEntry item in record) {
                            fields += "[" + (string)item.Key + "]=@" + (string)item.Key + ",";
                        }

                        if (!string.IsNullOrEmpty(fields)) {
                            fields = fields.Substring(0, fields.Length - 1);
                        }

                        query += (fields + " WHERE [" + search_field + "] = @" + search_field);
                        _QueryString = query;

                        try {

                            OleDbCommand cmd = new OleDbCommand(query, _connection);

                            foreach (DictionaryEntry item in record) {


                                // Every record key, and the search field below, must be a real
                                // column. Otherwise the method returns false with "A field name
                                // not found, check spelling."
                                if (!fields_schema.ContainsKey((string)item.Key)) {
                                    throw new SystemException("A field name not found, check spelling.");
                                }

                                cmd.Parameters.Add(new OleDbParameter("@" + (string)item.Key, fields_schema[(string)item.Key])).Value = item.Value;
                            }

                            //search field
                            if (!fields_schema.ContainsKey(search_field)) {
                                throw new SystemException("A field name not found, check spelling.");
                            }

                            // Typing the search parameter from the schema lets the provider
                            // convert search_value to the key column's type.
                            cmd.Parameters.Add(new OleDbParameter("@" + search_field, fields_schema[search_field])).Value = search_value;
                            // end Search field

                            cmd.ExecuteNonQuery();
                            cmd.Dispose();

                            success = true;
                        }
                        catch (Exception ex) {
                            success = false;
                            _ErrorMessage = ex.Message;
                        }
                    }
                }
                else {
                    _ErrorMessage = "Failed to get table fields type. " + _ErrorMessage;
                }
            }
            else {
                // An empty record skips the update and returns false.
                _ErrorMessage = "No record passed to add.";
            }

            return success;
        }

        /// <summary>
        /// Reads a table's column names and types without reading any rows, by opening a
        /// TableDirect reader on the table name. Each CLR field type is mapped through
        /// _GetOleDbType. Runs on the shared connection and returns false with the message on
        /// failure.
        /// </summary>
        public bool GetFieldsOleDbType(string table, out Dictionary<string, OleDbType> field_schema) {

            bool success = false;
            field_schema = new Dictionary<string, OleDbType>();

            try {

                OleDbCommand cmd = new OleDbCommand();

                cmd.CommandText = table;
                cmd.CommandType = CommandType.TableDirect;
                cmd.Connection = _connection;

                OleDbDataReader reader = cmd.ExecuteReader();

                for (int i = 0; i < reader.FieldCount; i++) {
                    Type type = reader.GetFieldType(i);
                    string field_name = reader.GetName(i);
                    field_schema.Add(field_name, _GetOleDbType(type));
                }

                reader.Close();
                reader.Dispose();

                cmd.Dispose();

                success = true;
            }
            catch (Exception ex) {
                _ErrorMessage = ex.Message;
            }

            return success;
        }

        /// <summary>
        /// Same mapping as ConvertToOleDbType, except that long also maps to Double here. Unlisted
        /// column types such as short stay VarChar, and float ends as Single because the last
        /// matching test wins.
        /// </summary>
        private OleDbType _GetOleDbType(Type type) {

            OleDbType _type = System.Data.OleDb.OleDbType.VarChar;

            if (type == typeof(string)) {
                _type = OleDbType.VarChar;
            }
            if (type == typeof(int)) {
                _type = OleDbType.Integer;
            }
            if (type == typeof(bool)) {
                _type = OleDbType.Boolean;
            }
            if (type == typeof(DateTime)) {
                _type = OleDbType.DBTimeStamp;
            }
            if (type == typeof(char)) {
                _type = OleDbType.Char;
            }
            if (type == typeof(decimal)) {
                _type = OleDbType.Decimal;
            }
            if (type == typeof(double) || type == typeof(float) || type == typeof(long)) {
                _type = OleDbType.Double;
            }
            if (type == typeof(float)) {
                _type = OleDbType.Single;
            }
            if (type == typeof(byte[])) {
                _type = OleDbType.Binary;
            }
            if (type == typeof(Guid)) {
                _type = OleDbType.Guid;
            }

            return _type;

        }

        public long GetLastAutoIncrement() {

            _QueryString = "Select @@Identity";

            long id = -1;

            try {
                OleDbCommand cmd = new OleDbCommand(_QueryString, _connection);
                cmd.CommandText = _QueryString;

                id = Convert.ToInt64(cmd.ExecuteScalar());

            }
            catch (Exception ex) {
                _ErrorMessage = ex.Message;
            }

            return id;

        }

        /// <summary>
        /// Counts all rows in the table by passing an empty condition set.
        /// </summary>
        public bool GetRecordCount(string table, out int recordcount) {

            recordcount = 0;
            Hashtable dbparameters = new Hashtable();

            return _GetRecordCount(table, dbparameters, out recordcount);

        }

        public bool GetRecordCount(string table, Hashtable dbparameters, out int recordcount) {
            return _GetRecordCount(table, dbparameters, out recordcount);
        }

        private bool _GetRecordCount(string table, Hashtable dbparameters, out int recordcount) {

            bool success = false;

            string query = "SELECT COUNT(*) FROM [" + table + "]";

            recordcount = 0;

            string queries = string.Empty;
            foreach (DictionaryEntry item in dbparameters) {
                queries += "[" + (string)item.Key + "]=@" + (string)item.Key + " AND ";
            }

            if (!string.IsNullOrEmpty(queries)) {
                queries = queries.Substring(0, queries.Length - 5);
                query += " WHERE " + queries;
            }

            _QueryString = query;

            // The using block disposes the temporary connection even when the query throws.
            using (OleDbConnection conn = new OleDbConnection(_ConnectionString)) {

                try {

                    OpenConnection(conn);

                    OleDbCommand cmd = new OleDbCommand(query, conn);

                    foreach (DictionaryEntry item in dbparameters) {
                        string field_name = (string)item.Key;
                        object value = item.Value;
                        cmd.Parameters.Add(new OleDbParameter("@" + field_name, value));
                    }

                    // ExecuteScalar returns the single COUNT value, which is unboxed directly to
                    // int; a failed cast is caught like any other error.
                    recordcount = (int)cmd.ExecuteScalar();

                    CloseConnection(conn);

                    success = true;
                }
                catch (Exception ex) {
                    _ErrorMessage = ex.Message;
                }
            }

            return success;
        }

        private void OpenConnection(OleDbConnection connection) {
            connection.Open();

        }

        private void CloseConnection(OleDbConnection connection) {
            connection.Close();
        }

        /// <summary>
        /// Creates a new shared connection from the current ConnectionString each time, so
        /// DatabaseFile or ConnectionString must be set first.
        /// </summary>
        public void OpenConnection() {
            _connection = new OleDbConnection(_ConnectionString);

            _connection.Open();
        }

        /// <summary>
        /// Needs a prior OpenConnection() call, because _connection is only created there.
        /// </summary>
        public void CloseConnection() {
            _connection.Close();
        }


        /// <summary>
        /// Describes one column for CreateTable: name, type, key flags and text length.
        /// </summary>
        public class DatabaseFieldParameters {
            public string Name { get; set; }
            public OleDbType FieldType { get; set; }
            public bool IsPrimaryKey { get; set; }
            public bool IsAutoNumber { get; set; }
            /// <summary>
            /// Being a byte, this holds 0 to 255. It is used only for non-key VarChar and Char
            /// columns.
            /// </summary>
            public byte FieldLength { get; set; }

            public DatabaseFieldParameters() {
                _DatabaseFieldParameters();
            }

            public DatabaseFieldParameters(string name, OleDbType type) {

                _DatabaseFieldParameters();

                Name = name;
                FieldType = type;
            }

            /// <summary>
            /// Shared defaults for both constructors: an empty name, VarChar type, not a key, not
            /// auto number, and length 50.
            /// </summary>
            private void _DatabaseFieldParameters() {
                Name = string.Empty;
                FieldType = OleDbType.VarChar;
                IsPrimaryKey = false;
                IsAutoNumber = false;
                FieldLength = 50;

            }
        }
    }
}
