/*
 * Moves 1099-C records between in-memory I_1099_C objects and the [Forms2026].[1099-C] SQL Server
 * table, sending each batch as one table-valued parameter named @rows. Each public operation
 * checks that a connection was set, keeps only the I_1099_C items, packs them into a DataTable
 * shaped like the Forms2026.1099-C_tbl table type, and runs SQL built from that type's column
 * list. Select also writes the result rows back into the same objects by matching Id through a
 * dictionary. The column list is read from the database catalog once and then cached in a static
 * field, so the table type decides which fields are written, read and updated. Optional encrypt
 * and decrypt delegates send the creditor federal ID and the debtor TIN through companion "_enc"
 * columns, so call SetConnection, and SetEncryptionMethods if needed, before any operation.
 */
using FireFormInterfaces;
using FireFormInterfaces.Forms2026;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
namespace FireFormData.Forms2026
{

	/// <summary>
	/// Handles select, insert, update and delete for 2026 1099-C objects, tagged by attributes with
	/// its form type and year. An instance holds one connection and transaction, the current batch
	/// keyed by Id, and the encryption delegates, so one instance serves one caller at a time.
	/// </summary>
	[FormType("1099-C")]
	[FormYear(2026)]
	[DataOperations]
	public class _1099_C_DatabaseOperations : IDatabaseOperations
	{
		/// <summary>
		/// Set only by SetConnection. CheckConnection throws while it is null, and ExecuteData,
		/// ExecuteSql and the column lookup open it if they find it closed but never close it.
		/// </summary>
		private SqlConnection _connection;
		/// <summary>
		/// May be null. When set, every command built here joins this transaction, so all chunks of
		/// a large insert commit or roll back together with the caller's work.
		/// </summary>
		private SqlTransaction _transaction;

		/// <summary>
		/// Maps Id to object for the current batch. Select depends on it to find which object each
		/// returned row belongs to, and FillDictionary replaces it on every Select, Update and
		/// Delete.
		/// </summary>
		private Dictionary<long, I_1099_C> _IdDataObjectDict = new();
		private Dictionary<Guid, I_1099_C> _ObjectIdDataObjectDict = new();


		/// <summary>
		/// When non-null, GetDataIntoTableValue stores only ciphertext in the "_enc" columns and an
		/// empty string in the plain ID columns.
		/// </summary>
		private Func<string, string> _encrypt;
		/// <summary>
		/// When non-null, FillObjectFromDataRow decrypts the "_enc" column only if the plain ID
		/// column comes back null or blank.
		/// </summary>
		private Func<string, string> _decrypt;

		/// <summary>
		/// Either delegate may be left null to switch off that direction on its own. A value
		/// written without encryption is returned as plain text even if decryption is set later,
		/// because a non-blank plain column wins on read.
		/// </summary>
		public void SetEncryptionMethods(Func<string, string> encrypt = null, Func<string, string> decrypt = null)
		{
			_encrypt = encrypt;
			_decrypt = decrypt;
		}

		/// <summary>
		/// Copies out the underlying connection and transaction instead of keeping the wrapper.
		/// Calling it again points the next operation at the new pair.
		/// </summary>
		public void SetConnection(IDatabaseConnection connection)
		{
			_connection = connection.Connection;
			_transaction = connection.Transaction;
		}

		/// <summary>
		/// Reloads the given objects in place from the table. It returns success once every
		/// returned row has been mapped, and objects with no matching row keep their current
		/// values.
		/// </summary>
		public DatabaseOperationResult Select(List<object> dataItems)
		{
			CheckConnection();
			string sql = GetSelectSql();
			// Must run before ExecuteData, which looks up each result row by Id in this
			// dictionary. Duplicate Ids in the input make ToDictionary throw here, outside any
			// try, so the exception reaches the caller instead of a failed result.
			FillDictionary(ChangeListType(dataItems));
			return ExecuteData(ChangeListType(dataItems), sql);
		}

		public DatabaseOperationResult Insert(List<object> dataItems)
		{
			CheckConnection();
			string sql = GetInsertSql();

			// Batches under 1000 items go in one command. For example, 999 items run as a single
			// insert, while 1000 items take the chunked path below.
			if (dataItems.Count < 1000)
				return ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);

			var resultsBag = new ConcurrentBag<DatabaseOperationResult>();
			// ChunkBy is given the unfiltered list, so ChangeListType is applied to each slice
			// separately. Every slice is inserted, even after an earlier slice failed, because the
			// loop never stops early.
			var chunkedList = FireFormInterfaces.SplitItemsByFormtype.ChunkBy(dataItems, 500);
			foreach (var dataList in chunkedList)
			{
				DatabaseOperationResult chunkResult = ExecuteSql(ChangeListType(dataList), sql, _connection, _transaction);
				resultsBag.Add(chunkResult);
			}
			// Returns the first failed result found in the bag, so any failing chunk makes the
			// whole insert report failure. Chunks that ran before it are not undone here; only the
			// caller's transaction can roll them back.
			foreach (var result in resultsBag)
			{
				if (!result.Success)
					return result;
			}
			// Reached only when every chunk succeeded, so any result taken from the bag is a
			// success.
			resultsBag.TryTake(out var res);
			return res;
		}

		/// <summary>
		/// Overwrites every table-type column of the matching rows, joined on Id, with the object's
		/// current values, including nulls. Objects whose Id has no row in the table are skipped
		/// without error.
		/// </summary>
		public DatabaseOperationResult Update(List<object> dataItems)
		{
			CheckConnection();
			string sql = GetUpdateSql();
			// Fills the Id dictionary even though ExecuteSql does not read it. As in Select,
			// duplicate Ids throw here before any SQL runs.
			FillDictionary(ChangeListType(dataItems));
			return ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);
		}

		public DatabaseOperationResult Delete(List<object> dataItems)
		{
			CheckConnection();
			var sql = GetDeleteSql();
			FillDictionary(ChangeListType(dataItems));
			return ExecuteSql(ChangeListType(dataItems), sql, _connection, _transaction);
		}

		/// <summary>
		/// Keeps only items whose runtime type implements I_1099_C, dropping other form types
		/// without notice. A null item throws at GetType.
		/// </summary>
		private List<I_1099_C> ChangeListType(List<object> objects)
		{
			Type t = typeof(I_1099_C);
			return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_1099_C)q).ToList();
		}

		/// <summary>
		/// Applies the same type filter as ChangeListType but keeps items typed as object, so a
		/// caller can pick out this handler's share of a mixed list.
		/// </summary>
		public List<object> ExtractOperableItems(List<object> objects)
		{
			Type t = typeof(I_1099_C);
			return objects.Where(q => t.IsAssignableFrom(q.GetType())).ToList();
		}

		/// <summary>
		/// Guards each public CRUD method, so a missing SetConnection shows up as this message and
		/// not as a NullReferenceException deeper in.
		/// </summary>
		private void CheckConnection()
		{
			if (_connection != null)
				return;
			throw new Exception("SetConnection must be called before other methods");
		}

		private void ClearDictionaries()
		{
			_IdDataObjectDict.Clear();
		}

		/// <summary>
		/// Clearing first and then assigning a new dictionary leaves only the current batch's Ids,
		/// so rows from an earlier call can't map onto stale objects.
		/// </summary>
		private void FillDictionary(List<I_1099_C> dataItems)
		{
			ClearDictionaries();

			_IdDataObjectDict = dataItems.ToDictionary(x => x.Id, x => x);
		}

		private DatabaseOperationResult ExecuteData(List<I_1099_C> dataItems, string sql)
		{
			if (_connection.State == ConnectionState.Closed)
				_connection.Open();
			using var cmd = new SqlCommand();
			if (_transaction != null)
				cmd.Transaction = _transaction;
			cmd.Connection = _connection;
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = sql;


			// The DataTable columns come from the table type in column_id order. The type name
			// below tells SQL Server how to read the parameter, and the two must match position by
			// position.
			var rows = GetDataIntoTableValue(dataItems);
			var rowsParameter = new SqlParameter("@rows", SqlDbType.Structured) { Value = rows, TypeName = "Forms2026.1099-C_tbl" };
			cmd.Parameters.Add(rowsParameter);


			try
			{
				using (var adapter = new SqlDataAdapter(cmd))
				{
					DataSet dataSet = new DataSet();
					// Fill runs the query and loads the single result set into dataSet.Tables[0].
					// An empty batch just produces zero rows and a success result.
					adapter.Fill(dataSet);
					DataTable dataTable = dataSet.Tables[0];
					foreach (DataRow row in dataTable.Rows)
					{
						
							// A row whose Id is not in the batch throws, and the catch below turns
							// that into a failed result. Rows mapped before it keep their new
							// values.
							I_1099_C dataObject = FindDataObjectUsingDataRow(row);
							if (dataObject == null)
								throw new Exception("Value not found when mapping results");
							FillObjectFromDataRow(row, dataObject);
						
					}
				}
				return new DatabaseOperationResult(true);
			}
			catch (Exception ex)
			{
				return new DatabaseOperationResult(false, ex, sql);
			}
		}

		private I_1099_C FindDataObjectUsingDataRow(DataRow row)
		{
			// The unboxing cast needs the Id column to come back as a bigint. Any other type
			// throws InvalidCastException, which ExecuteData reports as a failure.
			var id = (long)row["Id"];
			if (_IdDataObjectDict.ContainsKey(id))
			{
				return _IdDataObjectDict[id];
			}
			return null;
		}

		/// <summary>
		/// Copies only the fields whose column exists in the table type, matching what GetSelectSql
		/// put in the SELECT list. Field&lt;T&gt; turns a database null into null for string and
		/// nullable fields.
		/// </summary>
		private void FillObjectFromDataRow(DataRow row, I_1099_C dataObject)
		{
			// Runs once per row, but after the first call it returns the static cached list
			// without a database round trip.
			List<string> selectedColumnNames = GetTableParameterColumnNames("Forms2026", "1099-C_tbl");
			HashSet<string> columnNamesFromSQL = new HashSet<string>();
			foreach (var val in selectedColumnNames)
			{
				columnNamesFromSQL.Add(val);
			}
			// Reassigns Id from the row, which already equals the dictionary key that was used to
			// find this object.
			dataObject.Id = (long)row["Id"];
			// Read rule for the encrypted pair: with a decryptor set, a non-blank plain value is
			// used as stored, and a blank or null one means the real value is in the "_enc"
			// column. With no decryptor, the plain column is taken as is, so an encrypted row
			// reads back as an empty string.
			if (columnNamesFromSQL.Contains("CREDITORS_federal_ID_no_"))
			{
				if (_decrypt != null)
				{
					if (!String.IsNullOrWhiteSpace(row.Field<string>("CREDITORS_federal_ID_no_")))
						dataObject.CREDITORS_federal_ID_no_ = row.Field<string>("CREDITORS_federal_ID_no_");
					else
						dataObject.CREDITORS_federal_ID_no_ = _decrypt(row.Field<string>("CREDITORS_federal_ID_no__enc"));
				}
				else
					dataObject.CREDITORS_federal_ID_no_ = row.Field<string>("CREDITORS_federal_ID_no_");
			}
			if (columnNamesFromSQL.Contains("CREDITORS_firstname_"))
				dataObject.CREDITORS_firstname_ = row.Field<string>("CREDITORS_firstname_");
			if (columnNamesFromSQL.Contains("CREDITORS_lastname_"))
				dataObject.CREDITORS_lastname_ = row.Field<string>("CREDITORS_lastname_");
			if (columnNamesFromSQL.Contains("CREDITORS_Name1_"))
				dataObject.CREDITORS_Name1_ = row.Field<string>("CREDITORS_Name1_");
			if (columnNamesFromSQL.Contains("CREDITORS_address1_"))
				dataObject.CREDITORS_address1_ = row.Field<string>("CREDITORS_address1_");
			if (columnNamesFromSQL.Contains("CREDITORS_address2_"))
				dataObject.CREDITORS_address2_ = row.Field<string>("CREDITORS_address2_");
			if (columnNamesFromSQL.Contains("CREDITORS_city_"))
				dataObject.CREDITORS_city_ = row.Field<string>("CREDITORS_city_");
			if (columnNamesFromSQL.Contains("CREDITORS_state_"))
				dataObject.CREDITORS_state_ = row.Field<string>("CREDITORS_state_");
			if (columnNamesFromSQL.Contains("CREDITORS_ZIP_code_"))
				dataObject.CREDITORS_ZIP_code_ = row.Field<string>("CREDITORS_ZIP_code_");
			if (columnNamesFromSQL.Contains("CREDITORS_country_"))
				dataObject.CREDITORS_country_ = row.Field<string>("CREDITORS_country_");
			if (columnNamesFromSQL.Contains("CREDITORS_telephone_number_"))
				dataObject.CREDITORS_telephone_number_ = row.Field<string>("CREDITORS_telephone_number_");
			if (columnNamesFromSQL.Contains("Creditors_email_"))
				dataObject.Creditors_email_ = row.Field<string>("Creditors_email_");
			if (columnNamesFromSQL.Contains("CREDITORS_contact_name_"))
				dataObject.CREDITORS_contact_name_ = row.Field<string>("CREDITORS_contact_name_");
			// Same plain-or-encrypted rule as the creditor federal ID above, applied to the debtor
			// TIN and its "_enc" column.
			if (columnNamesFromSQL.Contains("DEBTORS_TIN_"))
			{
				if (_decrypt != null)
				{
					if (!String.IsNullOrWhiteSpace(row.Field<string>("DEBTORS_TIN_")))
						dataObject.DEBTORS_TIN_ = row.Field<string>("DEBTORS_TIN_");
					else
						dataObject.DEBTORS_TIN_ = _decrypt(row.Field<string>("DEBTORS_TIN__enc"));
				}
				else
					dataObject.DEBTORS_TIN_ = row.Field<string>("DEBTORS_TIN_");
			}
			if (columnNamesFromSQL.Contains("DEBTORS_Name1_"))
				dataObject.DEBTORS_Name1_ = row.Field<string>("DEBTORS_Name1_");
			if (columnNamesFromSQL.Contains("DEBTORS_middle_"))
				dataObject.DEBTORS_middle_ = row.Field<string>("DEBTORS_middle_");
			if (columnNamesFromSQL.Contains("DEBTORS_Name2_"))
				dataObject.DEBTORS_Name2_ = row.Field<string>("DEBTORS_Name2_");
			if (columnNamesFromSQL.Contains("DEBTORS_suffix_"))
				dataObject.DEBTORS_suffix_ = row.Field<string>("DEBTORS_suffix_");
			if (columnNamesFromSQL.Contains("DEBTORS_businessname_"))
				dataObject.DEBTORS_businessname_ = row.Field<string>("DEBTORS_businessname_");
			if (columnNamesFromSQL.Contains("DEBTORS_Address1_"))
				dataObject.DEBTORS_Address1_ = row.Field<string>("DEBTORS_Address1_");
			if (columnNamesFromSQL.Contains("DEBTORS_Address2_"))
				dataObject.DEBTORS_Address2_ = row.Field<string>("DEBTORS_Address2_");
			if (columnNamesFromSQL.Contains("DEBTORS_city_"))
				dataObject.DEBTORS_city_ = row.Field<string>("DEBTORS_city_");
			if (columnNamesFromSQL.Contains("DEBTORS_state_"))
				dataObject.DEBTORS_state_ = row.Field<string>("DEBTORS_state_");
			if (columnNamesFromSQL.Contains("DEBTORS_country_"))
				dataObject.DEBTORS_country_ = row.Field<string>("DEBTORS_country_");
			if (columnNamesFromSQL.Contains("DEBTORS_ZIP_"))
				dataObject.DEBTORS_ZIP_ = row.Field<string>("DEBTORS_ZIP_");
			if (columnNamesFromSQL.Contains("Recipient_phone_"))
				dataObject.Recipient_phone_ = row.Field<string>("Recipient_phone_");
			if (columnNamesFromSQL.Contains("Recipient_email_"))
				dataObject.Recipient_email_ = row.Field<string>("Recipient_email_");
			// Date and money columns are read as nullable types, so a database null becomes null
			// on the object instead of throwing.
			if (columnNamesFromSQL.Contains("Date_identifiable_"))
				dataObject.Date_identifiable_ = row.Field<DateTime?>("Date_identifiable_");
			if (columnNamesFromSQL.Contains("Amount_debt_discharged_"))
				dataObject.Amount_debt_discharged_ = row.Field<decimal?>("Amount_debt_discharged_");
			if (columnNamesFromSQL.Contains("Interest_included_"))
				dataObject.Interest_included_ = row.Field<decimal?>("Interest_included_");
			if (columnNamesFromSQL.Contains("Debt_description1_"))
				dataObject.Debt_description1_ = row.Field<string>("Debt_description1_");
			// The bool? reads for Debtor_liable_, CORRECTED_ and VOID_ keep a database null
			// separate from false.
			if (columnNamesFromSQL.Contains("Debtor_liable_"))
				dataObject.Debtor_liable_ = row.Field<bool?>("Debtor_liable_");
			if (columnNamesFromSQL.Contains("Identifiable_event_code_"))
				dataObject.Identifiable_event_code_ = row.Field<string>("Identifiable_event_code_");
			if (columnNamesFromSQL.Contains("Fair_market_value_"))
				dataObject.Fair_market_value_ = row.Field<decimal?>("Fair_market_value_");
			if (columnNamesFromSQL.Contains("Account_number_"))
				dataObject.Account_number_ = row.Field<string>("Account_number_");
			if (columnNamesFromSQL.Contains("CORRECTED_"))
				dataObject.CORRECTED_ = row.Field<bool?>("CORRECTED_");
			if (columnNamesFromSQL.Contains("VOID_"))
				dataObject.VOID_ = row.Field<bool?>("VOID_");
		}
		private DatabaseOperationResult ExecuteSql(List<I_1099_C> dataItems, string sql, SqlConnection connection, SqlTransaction transaction)
		{
			// Opens a closed connection and leaves it open, so later commands in the same call
			// reuse it.
			if (connection.State == ConnectionState.Closed)
				connection.Open();
			using var cmd = new SqlCommand();
			if (transaction != null)
				cmd.Transaction = transaction;
			cmd.Connection = connection;
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = sql;


			var rows = GetDataIntoTableValue(dataItems);
			var rowsParameter = new SqlParameter("@rows", SqlDbType.Structured) { Value = rows, TypeName = "Forms2026.1099-C_tbl" };
			cmd.Parameters.Add(rowsParameter);


			try
			{
				// The affected row count is ignored, so an update or delete that matches no rows
				// still reports success.
				cmd.ExecuteNonQuery();
				return new DatabaseOperationResult(true);
			}
			catch (Exception ex)
			{
				return new DatabaseOperationResult(false, ex, sql);
			}
		}

		private DataTable GetDataIntoTableValue(List<I_1099_C> dataItems)
		{
			var table = new DataTable();
			// The table type has to include Id and, for each ID field it lists, the matching
			// "_enc" column too. Otherwise the row indexer below throws for the missing column.
			var selectedColumnNames = GetTableParameterColumnNames("Forms2026", "1099-C_tbl");
			HashSet<string> columnNamesFromSQL = new HashSet<string>();
			foreach(var columnName in selectedColumnNames)
			{
				// Columns are added without a type, so they take DataTable's default type, string.
				table.Columns.Add(columnName);
				columnNamesFromSQL.Add(columnName);
			}
			foreach (var data in dataItems)
			{

				var row = table.NewRow();
				// Id is written without checking that the column exists, so the table type has to
				// include an Id column.
				row["Id"] = data.Id;
				// Nullable bools get an explicit DBNull when empty, so a null stays null in the
				// parameter instead of becoming false.
				if(columnNamesFromSQL.Contains("VOID_"))
				{
					if (data.VOID_ == null)
						row["VOID_"] = DBNull.Value;
					else
						row["VOID_"] = data.VOID_;
				}
				if(columnNamesFromSQL.Contains("CORRECTED_"))
				{
					if(data.CORRECTED_ == null)
						row["CORRECTED_"] = DBNull.Value;
					else
						row["CORRECTED_"] = data.CORRECTED_;
				}
				// Reference-type fields are assigned directly, so the row indexer receives null
				// whenever the property is null.
				if(columnNamesFromSQL.Contains("CREDITORS_Name1_"))
					row["CREDITORS_Name1_"] = data.CREDITORS_Name1_;
				if(columnNamesFromSQL.Contains("Date_identifiable_"))
					row["Date_identifiable_"] = data.Date_identifiable_;
				if(columnNamesFromSQL.Contains("CREDITORS_address1_"))
					row["CREDITORS_address1_"] = data.CREDITORS_address1_;
				if(columnNamesFromSQL.Contains("Amount_debt_discharged_"))
					row["Amount_debt_discharged_"] = data.Amount_debt_discharged_;
				if(columnNamesFromSQL.Contains("CREDITORS_address2_"))
					row["CREDITORS_address2_"] = data.CREDITORS_address2_;
				if(columnNamesFromSQL.Contains("CREDITORS_city_"))
					row["CREDITORS_city_"] = data.CREDITORS_city_;
				if(columnNamesFromSQL.Contains("CREDITORS_telephone_number_"))
					row["CREDITORS_telephone_number_"] = data.CREDITORS_telephone_number_;
				// Write rule for the encrypted pair: with an encryptor, the plain column gets an
				// empty string and "_enc" gets the ciphertext; without one, the plain column gets
				// the value and "_enc" is empty. Either way exactly one side carries the value,
				// and FillObjectFromDataRow relies on that when it reads back.
				if(columnNamesFromSQL.Contains("CREDITORS_federal_ID_no_"))
				{
					if (_encrypt != null)
					{
						row["CREDITORS_federal_ID_no_"] = string.Empty;
						row["CREDITORS_federal_ID_no__enc"] = _encrypt(data.CREDITORS_federal_ID_no_);
					}
					else
					{
						row["CREDITORS_federal_ID_no_"] = data.CREDITORS_federal_ID_no_;
						row["CREDITORS_federal_ID_no__enc"] = String.Empty;
					}
				}
				// Same split between plain and "_enc" columns as the creditor federal ID, applied
				// to the debtor TIN.
				if(columnNamesFromSQL.Contains("DEBTORS_TIN_"))
				{
					if (_encrypt != null)
					{
						row["DEBTORS_TIN_"] = string.Empty;
						row["DEBTORS_TIN__enc"] = _encrypt(data.DEBTORS_TIN_);
					}
					else
					{
						row["DEBTORS_TIN_"] = data.DEBTORS_TIN_;
						row["DEBTORS_TIN__enc"] = String.Empty;
					}
				}
				if(columnNamesFromSQL.Contains("Debt_description1_"))
					row["Debt_description1_"] = data.Debt_description1_;
				if(columnNamesFromSQL.Contains("DEBTORS_Name1_"))
					row["DEBTORS_Name1_"] = data.DEBTORS_Name1_;
				if(columnNamesFromSQL.Contains("DEBTORS_Name2_"))
					row["DEBTORS_Name2_"] = data.DEBTORS_Name2_;
				if(columnNamesFromSQL.Contains("DEBTORS_city_"))
					row["DEBTORS_city_"] = data.DEBTORS_city_;
				if(columnNamesFromSQL.Contains("DEBTORS_state_"))
					row["DEBTORS_state_"] = data.DEBTORS_state_;
				if(columnNamesFromSQL.Contains("DEBTORS_country_"))
					row["DEBTORS_country_"] = data.DEBTORS_country_;
				if(columnNamesFromSQL.Contains("DEBTORS_ZIP_"))
					row["DEBTORS_ZIP_"] = data.DEBTORS_ZIP_;
				if(columnNamesFromSQL.Contains("Account_number_"))
					row["Account_number_"] = data.Account_number_;
				if(columnNamesFromSQL.Contains("Debtor_liable_"))
				{
					if(data.Debtor_liable_ == null)
						row["Debtor_liable_"] = DBNull.Value;
					else
						row["Debtor_liable_"] = data.Debtor_liable_;
				}
				if(columnNamesFromSQL.Contains("Identifiable_event_code_"))
					row["Identifiable_event_code_"] = data.Identifiable_event_code_;
				if(columnNamesFromSQL.Contains("Fair_market_value_"))
					row["Fair_market_value_"] = data.Fair_market_value_;
				if(columnNamesFromSQL.Contains("Interest_included_"))
				{
					if(data.Interest_included_ == null)
						row["Interest_included_"] = DBNull.Value;
					else
						row["Interest_included_"] = data.Interest_included_;
				}
				if(columnNamesFromSQL.Contains("Recipient_phone_"))
					row["Recipient_phone_"] = data.Recipient_phone_;
				if(columnNamesFromSQL.Contains("DEBTORS_Address2_"))
					row["DEBTORS_Address2_"] = data.DEBTORS_Address2_;
				if(columnNamesFromSQL.Contains("DEBTORS_Address1_"))
					row["DEBTORS_Address1_"] = data.DEBTORS_Address1_;
				if(columnNamesFromSQL.Contains("Recipient_email_"))
					row["Recipient_email_"] = data.Recipient_email_;
				if(columnNamesFromSQL.Contains("Creditors_email_"))
					row["Creditors_email_"] = data.Creditors_email_;
				if(columnNamesFromSQL.Contains("CREDITORS_state_"))
					row["CREDITORS_state_"] = data.CREDITORS_state_;
				if(columnNamesFromSQL.Contains("CREDITORS_country_"))
					row["CREDITORS_country_"] = data.CREDITORS_country_;
				if(columnNamesFromSQL.Contains("CREDITORS_ZIP_code_"))
					row["CREDITORS_ZIP_code_"] = data.CREDITORS_ZIP_code_;
				if(columnNamesFromSQL.Contains("CREDITORS_firstname_"))
					row["CREDITORS_firstname_"] = data.CREDITORS_firstname_;
				if(columnNamesFromSQL.Contains("DEBTORS_businessname_"))
					row["DEBTORS_businessname_"] = data.DEBTORS_businessname_;
				if(columnNamesFromSQL.Contains("DEBTORS_middle_"))
					row["DEBTORS_middle_"] = data.DEBTORS_middle_;
				if(columnNamesFromSQL.Contains("DEBTORS_suffix_"))
					row["DEBTORS_suffix_"] = data.DEBTORS_suffix_;
				if(columnNamesFromSQL.Contains("CREDITORS_lastname_"))
					row["CREDITORS_lastname_"] = data.CREDITORS_lastname_;
				if(columnNamesFromSQL.Contains("CREDITORS_contact_name_"))
					row["CREDITORS_contact_name_"] = data.CREDITORS_contact_name_;
				// Each object becomes one row of @rows. An empty batch yields a table with columns
				// and no rows.
				table.Rows.Add(row);
			}
			return table;
		}

		private string GetInsertSql()
		{
			var sqlSelectedColumns = GetTableParameterColumnNames("Forms2026", "1099-C_tbl");
			HashSet<string> selectedSQLColumns = new HashSet<string>();
			foreach(var column in sqlSelectedColumns)
			{
				selectedSQLColumns.Add(column);
			}
			// The column list and the SELECT list are built side by side in the same order, so
			// each inserted column takes the @rows column of the same name.
			string sql = "INSERT INTO [Forms2026].[1099-C] (";
			string selectColumns = ") SELECT ";

			// Every entry, Id included, ends with ", ", so the final trim below only has to drop
			// the last separator.
			sql += "[Id], ";
			selectColumns += "[Id], ";
			if(selectedSQLColumns.Contains("VOID_"))
			{
				sql += "[VOID_], ";
				selectColumns += "[VOID_], ";
			}
			if (selectedSQLColumns.Contains("CORRECTED_"))
			{
				sql += "[CORRECTED_], ";
				selectColumns += "[CORRECTED_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_Name1_"))
			{
				sql += "[CREDITORS_Name1_], ";
				selectColumns += "[CREDITORS_Name1_], ";
			}
			if (selectedSQLColumns.Contains("Date_identifiable_"))
			{
				sql += "[Date_identifiable_], ";
				selectColumns += "[Date_identifiable_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_address1_"))
			{
				sql += "[CREDITORS_address1_], ";
				selectColumns += "[CREDITORS_address1_], ";
			}
			if (selectedSQLColumns.Contains("Amount_debt_discharged_"))
			{
				sql += "[Amount_debt_discharged_], ";
				selectColumns += "[Amount_debt_discharged_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_address2_"))
			{
				sql += "[CREDITORS_address2_], ";
				selectColumns += "[CREDITORS_address2_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_city_"))
			{
				sql += "[CREDITORS_city_], ";
				selectColumns += "[CREDITORS_city_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_telephone_number_"))
			{
				sql += "[CREDITORS_telephone_number_], ";
				selectColumns += "[CREDITORS_telephone_number_], ";
			}
			// A present ID column always brings its "_enc" partner into both lists, whether or not
			// encryption is set.
			if (selectedSQLColumns.Contains("CREDITORS_federal_ID_no_"))
			{
				sql += "[CREDITORS_federal_ID_no_], ";
				selectColumns += "[CREDITORS_federal_ID_no_], ";
				sql += "[CREDITORS_federal_ID_no__enc], ";
				selectColumns += "[CREDITORS_federal_ID_no__enc], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_TIN_"))
			{
				sql += "[DEBTORS_TIN_], ";
				selectColumns += "[DEBTORS_TIN_], ";
				sql += "[DEBTORS_TIN__enc], ";
				selectColumns += "[DEBTORS_TIN__enc], ";
			}
			if (selectedSQLColumns.Contains("Debt_description1_"))
			{
				sql += "[Debt_description1_], ";
				selectColumns += "[Debt_description1_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_Name1_"))
			{
				sql += "[DEBTORS_Name1_], ";
				selectColumns += "[DEBTORS_Name1_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_Name2_"))
			{
				sql += "[DEBTORS_Name2_], ";
				selectColumns += "[DEBTORS_Name2_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_city_"))
			{
				sql += "[DEBTORS_city_], ";
				selectColumns += "[DEBTORS_city_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_state_"))
			{
				sql += "[DEBTORS_state_], ";
				selectColumns += "[DEBTORS_state_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_country_"))
			{
				sql += "[DEBTORS_country_], ";
				selectColumns += "[DEBTORS_country_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_ZIP_"))
			{
				sql += "[DEBTORS_ZIP_], ";
				selectColumns += "[DEBTORS_ZIP_], ";
			}
			if (selectedSQLColumns.Contains("Account_number_"))
			{
				sql += "[Account_number_], ";
				selectColumns += "[Account_number_], ";
			}
			if (selectedSQLColumns.Contains("Debtor_liable_"))
			{
				sql += "[Debtor_liable_], ";
				selectColumns += "[Debtor_liable_], ";
			}
			if (selectedSQLColumns.Contains("Identifiable_event_code_"))
			{
				sql += "[Identifiable_event_code_], ";
				selectColumns += "[Identifiable_event_code_], ";
			}
			if (selectedSQLColumns.Contains("Fair_market_value_"))
			{
				sql += "[Fair_market_value_], ";
				selectColumns += "[Fair_market_value_], ";
			}
			if (selectedSQLColumns.Contains("Interest_included_"))
			{
				sql += "[Interest_included_], ";
				selectColumns += "[Interest_included_], ";
			}
			if (selectedSQLColumns.Contains("Recipient_phone_"))
			{
				sql += "[Recipient_phone_], ";
				selectColumns += "[Recipient_phone_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_Address2_"))
			{
				sql += "[DEBTORS_Address2_], ";
				selectColumns += "[DEBTORS_Address2_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_Address1_"))
			{
				sql += "[DEBTORS_Address1_], ";
				selectColumns += "[DEBTORS_Address1_], ";
			}
			if (selectedSQLColumns.Contains("Recipient_email_"))
			{
				sql += "[Recipient_email_], ";
				selectColumns += "[Recipient_email_], ";
			}
			if (selectedSQLColumns.Contains("Creditors_email_"))
			{
				sql += "[Creditors_email_], ";
				selectColumns += "[Creditors_email_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_state_"))
			{
				sql += "[CREDITORS_state_], ";
				selectColumns += "[CREDITORS_state_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_country_"))
			{
				sql += "[CREDITORS_country_], ";
				selectColumns += "[CREDITORS_country_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_ZIP_code_"))
			{
				sql += "[CREDITORS_ZIP_code_], ";
				selectColumns += "[CREDITORS_ZIP_code_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_firstname_"))
			{
				sql += "[CREDITORS_firstname_], ";
				selectColumns += "[CREDITORS_firstname_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_businessname_"))
			{
				sql += "[DEBTORS_businessname_], ";
				selectColumns += "[DEBTORS_businessname_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_middle_"))
			{
				sql += "[DEBTORS_middle_], ";
				selectColumns += "[DEBTORS_middle_], ";
			}
			if (selectedSQLColumns.Contains("DEBTORS_suffix_"))
			{
				sql += "[DEBTORS_suffix_], ";
				selectColumns += "[DEBTORS_suffix_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_lastname_"))
			{
				sql += "[CREDITORS_lastname_], ";
				selectColumns += "[CREDITORS_lastname_], ";
			}
			if (selectedSQLColumns.Contains("CREDITORS_contact_name_"))
			{
				sql += "[CREDITORS_contact_name_], ";
				selectColumns += "[CREDITORS_contact_name_], ";
			}

			// Drops the trailing ", ". With only Id and VOID_ in the type, the result is "INSERT
			// INTO [Forms2026].[1099-C] ([Id], [VOID_]) SELECT [Id], [VOID_] FROM @rows".
			sql = sql.Substring(0, sql.Length - 2);
			selectColumns = selectColumns.Substring(0, selectColumns.Length - 2);
			return sql + selectColumns + " FROM @rows";
		}

		private string GetUpdateSql()
		{
			var sqlFormatColumns = GetTableParameterColumnNames("Forms2026", "1099-C_tbl");
			HashSet<string> sqlSelectedSQLColumns = new HashSet<string>();
			foreach(var column in sqlFormatColumns)
			{
				sqlSelectedSQLColumns.Add(column);
			}
			// The table is aliased a and the parameter b. The joined UPDATE form changes only
			// table rows whose Id appears in @rows.
			string sql = "UPDATE a SET ";
			string join = " FROM [Forms2026].[1099-C] a INNER JOIN @rows b ";
			string queryEnd = "ON a.[Id] = b.Id";
			if(sqlSelectedSQLColumns.Contains("VOID_"))
				sql += "a.[VOID_] = b.[VOID_], ";
			if (sqlSelectedSQLColumns.Contains("CORRECTED_"))
				sql += "a.[CORRECTED_] = b.[CORRECTED_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_Name1_"))
				sql += "a.[CREDITORS_Name1_] = b.[CREDITORS_Name1_], ";
			if (sqlSelectedSQLColumns.Contains("Date_identifiable_"))
				sql += "a.[Date_identifiable_] = b.[Date_identifiable_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_address1_"))
				sql += "a.[CREDITORS_address1_] = b.[CREDITORS_address1_], ";
			if (sqlSelectedSQLColumns.Contains("Amount_debt_discharged_"))
				sql += "a.[Amount_debt_discharged_] = b.[Amount_debt_discharged_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_address2_"))
				sql += "a.[CREDITORS_address2_] = b.[CREDITORS_address2_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_city_"))
				sql += "a.[CREDITORS_city_] = b.[CREDITORS_city_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_telephone_number_"))
				sql += "a.[CREDITORS_telephone_number_] = b.[CREDITORS_telephone_number_], ";
			// Both halves of the encrypted pair are written, so a value that switches between
			// plain and encrypted storage leaves the other column empty.
			if (sqlSelectedSQLColumns.Contains("CREDITORS_federal_ID_no_"))
			{
				sql += "a.[CREDITORS_federal_ID_no_] = b.[CREDITORS_federal_ID_no_], ";
				sql += "a.[CREDITORS_federal_ID_no__enc] = b.[CREDITORS_federal_ID_no__enc], ";
			}
			if (sqlSelectedSQLColumns.Contains("DEBTORS_TIN_"))
			{
				sql += "a.[DEBTORS_TIN_] = b.[DEBTORS_TIN_], ";
				sql += "a.[DEBTORS_TIN__enc] = b.[DEBTORS_TIN__enc], ";
			}
			if (sqlSelectedSQLColumns.Contains("Debt_description1_"))
				sql += "a.[Debt_description1_] = b.[Debt_description1_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_Name1_"))
				sql += "a.[DEBTORS_Name1_] = b.[DEBTORS_Name1_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_Name2_"))
				sql += "a.[DEBTORS_Name2_] = b.[DEBTORS_Name2_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_city_"))
				sql += "a.[DEBTORS_city_] = b.[DEBTORS_city_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_state_"))
				sql += "a.[DEBTORS_state_] = b.[DEBTORS_state_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_country_"))
				sql += "a.[DEBTORS_country_] = b.[DEBTORS_country_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_ZIP_"))
				sql += "a.[DEBTORS_ZIP_] = b.[DEBTORS_ZIP_], ";
			if (sqlSelectedSQLColumns.Contains("Account_number_"))
				sql += "a.[Account_number_] = b.[Account_number_], ";
			if (sqlSelectedSQLColumns.Contains("Debtor_liable_"))
				sql += "a.[Debtor_liable_] = b.[Debtor_liable_], ";
			if (sqlSelectedSQLColumns.Contains("Identifiable_event_code_"))
				sql += "a.[Identifiable_event_code_] = b.[Identifiable_event_code_], ";
			if (sqlSelectedSQLColumns.Contains("Fair_market_value_"))
				sql += "a.[Fair_market_value_] = b.[Fair_market_value_], ";
			if (sqlSelectedSQLColumns.Contains("Interest_included_"))
				sql += "a.[Interest_included_] = b.[Interest_included_], ";
			if (sqlSelectedSQLColumns.Contains("Recipient_phone_"))
				sql += "a.[Recipient_phone_] = b.[Recipient_phone_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_Address2_"))
				sql += "a.[DEBTORS_Address2_] = b.[DEBTORS_Address2_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_Address1_"))
				sql += "a.[DEBTORS_Address1_] = b.[DEBTORS_Address1_], ";
			if (sqlSelectedSQLColumns.Contains("Recipient_email_"))
				sql += "a.[Recipient_email_] = b.[Recipient_email_], ";
			if (sqlSelectedSQLColumns.Contains("Creditors_email_"))
				sql += "a.[Creditors_email_] = b.[Creditors_email_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_state_"))
				sql += "a.[CREDITORS_state_] = b.[CREDITORS_state_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_country_"))
				sql += "a.[CREDITORS_country_] = b.[CREDITORS_country_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_ZIP_code_"))
				sql += "a.[CREDITORS_ZIP_code_] = b.[CREDITORS_ZIP_code_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_firstname_"))
				sql += "a.[CREDITORS_firstname_] = b.[CREDITORS_firstname_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_businessname_"))
				sql += "a.[DEBTORS_businessname_] = b.[DEBTORS_businessname_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_middle_"))
				sql += "a.[DEBTORS_middle_] = b.[DEBTORS_middle_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_suffix_"))
				sql += "a.[DEBTORS_suffix_] = b.[DEBTORS_suffix_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_lastname_"))
				sql += "a.[CREDITORS_lastname_] = b.[CREDITORS_lastname_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_contact_name_"))
				sql += "a.[CREDITORS_contact_name_] = b.[CREDITORS_contact_name_], ";
			// With only VOID_ besides Id, this gives "UPDATE a SET a.[VOID_] = b.[VOID_] FROM
			// [Forms2026].[1099-C] a INNER JOIN @rows b ON a.[Id] = b.Id".
			sql = sql.Substring(0, sql.Length - 2);
			return sql + join + queryEnd;
		}

		private string GetSelectSql()
		{
			var sqlSelectedColumns = GetTableParameterColumnNames("Forms2026", "1099-C_tbl");
			HashSet<string> sqlSelectedSQLColumns = new HashSet<string>();
			foreach(var column in sqlSelectedColumns)
			{
				sqlSelectedSQLColumns.Add(column);
			}
			// Id is always selected first because FindDataObjectUsingDataRow needs it to map each
			// row back to its object.
			string sql = "SELECT a.[Id], ";
			string join = " FROM [Forms2026].[1099-C] a INNER JOIN @rows b ";
			string queryEnd = "ON a.[Id] = b.Id";
			if(sqlSelectedSQLColumns.Contains("VOID_"))
				sql += "a.[VOID_], ";
			if (sqlSelectedSQLColumns.Contains("CORRECTED_"))
				sql += "a.[CORRECTED_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_Name1_"))
				sql += "a.[CREDITORS_Name1_], ";
			if (sqlSelectedSQLColumns.Contains("Date_identifiable_"))
				sql += "a.[Date_identifiable_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_address1_"))
				sql += "a.[CREDITORS_address1_], ";
			if (sqlSelectedSQLColumns.Contains("Amount_debt_discharged_"))
				sql += "a.[Amount_debt_discharged_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_address2_"))
				sql += "a.[CREDITORS_address2_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_city_"))
				sql += "a.[CREDITORS_city_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_telephone_number_"))
				sql += "a.[CREDITORS_telephone_number_], ";
			// Both the plain and "_enc" ID columns are selected, so the decrypt rule in
			// FillObjectFromDataRow can choose between them.
			if (sqlSelectedSQLColumns.Contains("CREDITORS_federal_ID_no_"))
			{
				sql += "a.[CREDITORS_federal_ID_no_], ";
				sql += "a.[CREDITORS_federal_ID_no__enc], ";
			}
			if (sqlSelectedSQLColumns.Contains("DEBTORS_TIN_"))
			{
				sql += "a.[DEBTORS_TIN_], ";
				sql += "a.[DEBTORS_TIN__enc], ";
			}
			if (sqlSelectedSQLColumns.Contains("Debt_description1_"))
				sql += "a.[Debt_description1_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_Name1_"))
				sql += "a.[DEBTORS_Name1_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_Name2_"))
				sql += "a.[DEBTORS_Name2_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_city_"))
				sql += "a.[DEBTORS_city_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_state_"))
				sql += "a.[DEBTORS_state_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_country_"))
				sql += "a.[DEBTORS_country_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_ZIP_"))
				sql += "a.[DEBTORS_ZIP_], ";
			if (sqlSelectedSQLColumns.Contains("Account_number_"))
				sql += "a.[Account_number_], ";
			if (sqlSelectedSQLColumns.Contains("Debtor_liable_"))
				sql += "a.[Debtor_liable_], ";
			if (sqlSelectedSQLColumns.Contains("Identifiable_event_code_"))
				sql += "a.[Identifiable_event_code_], ";
			if (sqlSelectedSQLColumns.Contains("Fair_market_value_"))
				sql += "a.[Fair_market_value_], ";
			if (sqlSelectedSQLColumns.Contains("Interest_included_"))
				sql += "a.[Interest_included_], ";
			if (sqlSelectedSQLColumns.Contains("Recipient_phone_"))
				sql += "a.[Recipient_phone_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_Address2_"))
				sql += "a.[DEBTORS_Address2_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_Address1_"))
				sql += "a.[DEBTORS_Address1_], ";
			if (sqlSelectedSQLColumns.Contains("Recipient_email_"))
				sql += "a.[Recipient_email_], ";
			if (sqlSelectedSQLColumns.Contains("Creditors_email_"))
				sql += "a.[Creditors_email_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_state_"))
				sql += "a.[CREDITORS_state_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_country_"))
				sql += "a.[CREDITORS_country_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_ZIP_code_"))
				sql += "a.[CREDITORS_ZIP_code_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_firstname_"))
				sql += "a.[CREDITORS_firstname_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_businessname_"))
				sql += "a.[DEBTORS_businessname_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_middle_"))
				sql += "a.[DEBTORS_middle_], ";
			if (sqlSelectedSQLColumns.Contains("DEBTORS_suffix_"))
				sql += "a.[DEBTORS_suffix_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_lastname_"))
				sql += "a.[CREDITORS_lastname_], ";
			if (sqlSelectedSQLColumns.Contains("CREDITORS_contact_name_"))
				sql += "a.[CREDITORS_contact_name_], ";
			// Drops the trailing ", " of the last selected column before the FROM and join are
			// added.
			sql = sql.Substring(0, sql.Length - 2);
			return sql + join + queryEnd;
		}

		private string GetDeleteSql()
		{
			string sql = "DELETE a ";
			string join = "FROM [Forms2026].[1099-C] a INNER JOIN @rows b ";
			string queryEnd = "ON a.[Id] = b.Id";
			return sql + join + queryEnd;
		}
		private delegate void SetSqlParameters(SqlParameterCollection parameters, I_1099_C data);

		/// <summary>
		/// Static, so every instance in the process shares it. The first non-empty lookup is reused
		/// for all later calls, whatever schema and type names they pass.
		/// </summary>
		private static List<string> _tableColumnNames = new List<string>();

		/// <summary>
		/// Returns the column names of a user-defined table type in declaration order. Callers
		/// reach it only after CheckConnection, because it uses _connection without checking it.
		/// </summary>
		public List<string> GetTableParameterColumnNames(string schemaName, string tableTypeName)
		{
			// An empty result is not cached, so a missing table type is queried again on the next
			// call.
			if(_tableColumnNames.Count > 0)
				return _tableColumnNames;
			if (_connection.State == ConnectionState.Closed)
				_connection.Open();
			List<string> columnNames = new List<string>();
			// Reads the table type's columns from the catalog views, ordered by column_id. That
			// order sets the DataTable column order, which has to follow the type's columns by
			// position.
			var sql = @"SELECT c.name AS ColumnName
                FROM sys.table_types tt
                	INNER JOIN sys.columns c ON c.object_id = tt.type_table_object_id
                	INNER JOIN sys.schemas s ON tt.schema_id=s.schema_id
                WHERE tt.name=@tableTypeName
                	AND s.name=@schemaName
                	ORDER BY tt.name, c.column_id";
			using var cmd = new SqlCommand();
			if(_transaction != null)
				cmd.Transaction = _transaction;
			cmd.Connection = _connection;
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = sql;
			// The names are bound as parameters, not concatenated into the query text.
			cmd.Parameters.AddWithValue("tableTypeName", tableTypeName);
			cmd.Parameters.AddWithValue("schemaName", schemaName);
			using (var adapter = new SqlDataAdapter(cmd))
			{
				DataSet dataSet = new DataSet();
				adapter.Fill(dataSet);
				DataTable dataTable = dataSet.Tables[0];
				foreach (DataRow row in dataTable.Rows)
				{
					columnNames.Add(row["ColumnName"].ToString());
				}
            }
			// The same list object is cached and returned, so a caller that changes it changes the
			// cached column set for every instance.
			_tableColumnNames = columnNames;
			return columnNames;
		}
	}
}
