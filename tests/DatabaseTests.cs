/*
 * Runs _1099_C_DatabaseOperations against a TDS server that SqlServerFixture starts once per class
 * with the 1099-C schema, so every test shares one database. Each test therefore uses its own ids
 * and may not assume an empty table. Tests insert, update or delete forms, then read them back
 * into blank forms that carry only an Id and compare what Select filled in.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using FireFormData.Forms2026;
using FireFormInterfaces;
using FireFormInterfaces.Forms2026;
using SqlServerStandIn;
using Xunit;

namespace Forms1099C.Tests
{
    public sealed class SqlServerFixture : IDisposable
    {
        public SqlServerFixture()
        {
            // Port 0 is passed in, and the connection string reads the port back from Server.Port.
            Server = new TdsServer(Database.Load("1099-C.sql"), 0);
        }

        public TdsServer Server { get; }

        public string ConnectionString => $"Data Source=127.0.0.1,{Server.Port};User ID=host;Password=host;Connect Timeout=10";

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// Hands a connection and an optional transaction to SetConnection. Transaction stays null
    /// unless a test passes one.
    /// </summary>
    internal class HostConnection : IDatabaseConnection
    {
        public SqlConnection Connection { get; set; }
        public SqlTransaction Transaction { get; set; }
    }

    public class DatabaseTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture _server;

        public DatabaseTests(SqlServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Each call gives a new operations object, so encryption methods set on one object do not
        /// carry over to another; the encryption test relies on this.
        /// </summary>
        private _1099_C_DatabaseOperations Operations(SqlConnection connection, SqlTransaction transaction = null)
        {
            var operations = new _1099_C_DatabaseOperations();
            operations.SetConnection(new HostConnection { Connection = connection, Transaction = transaction });
            return operations;
        }

        /// <summary>
        /// Blank copies hold only the Id, so any field that Select does not fill stays null. The
        /// cast to object is there because Select takes a List&lt;object&gt;.
        /// </summary>
        private static List<object> Fresh(IEnumerable<_1099_C> forms) => forms.Select(q => (object)new _1099_C { Id = q.Id }).ToList();

        /// <summary>
        /// Compares every property declared on I_1099_C with object.Equals, so decimals and
        /// nullable values compare by value. The failure message names the property and both
        /// values.
        /// </summary>
        private static void AssertSameFields(_1099_C expected, _1099_C actual)
        {
            foreach (PropertyInfo property in typeof(I_1099_C).GetProperties())
                Assert.True(Equals(property.GetValue(expected), property.GetValue(actual)), $"{property.Name}: {property.GetValue(expected)} <> {property.GetValue(actual)}");
        }

        [Fact]
        public void InsertedFormsComeBackThroughSelect()
        {
            using var connection = new SqlConnection(_server.ConnectionString);
            var operations = Operations(connection);
            var form = Forms.Valid(101);
            form.CORRECTED_ = false;
            form.VOID_ = true;
            form.Fair_market_value_ = 99.5m;
            form.DEBTORS_country_ = "CA";
            var other = Forms.Valid(102);
            // Nulls in the amounts, date, flag and name must survive the round trip as nulls.
            other.Amount_debt_discharged_ = other.Interest_included_ = null;
            other.Date_identifiable_ = null;
            other.Debtor_liable_ = null;
            other.DEBTORS_Name1_ = null;
            // A non-form item in the list does not make the insert fail.
            Assert.True(operations.Insert(new List<object> { form, other, "not a form" }).Success);

            var loaded = Fresh(new[] { form, other });
            Assert.True(operations.Select(loaded).Success);
            AssertSameFields(form, (_1099_C)loaded[0]);
            AssertSameFields(other, (_1099_C)loaded[1]);
            // Pins the stored amount to the known value, beyond matching the object it came from.
            Assert.Equal(1500.25m, ((_1099_C)loaded[0]).Amount_debt_discharged_);
            Assert.Null(((_1099_C)loaded[1]).Date_identifiable_);
        }

        [Fact]
        public void UpdateChangesWhatSelectGives()
        {
            using var connection = new SqlConnection(_server.ConnectionString);
            var operations = Operations(connection);
            var form = Forms.Valid(201);
            Assert.True(operations.Insert(new List<object> { form }).Success);
            form.Debt_description1_ = "Auto loan";
            form.Amount_debt_discharged_ = 75.1m;
            form.VOID_ = true;
            // Update must write null over a stored date, not skip the field.
            form.Date_identifiable_ = null;
            Assert.True(operations.Update(new List<object> { form }).Success);

            var loaded = Fresh(new[] { form });
            Assert.True(operations.Select(loaded).Success);
            AssertSameFields(form, (_1099_C)loaded[0]);
        }

        [Fact]
        public void DeletedFormsAreNotFilledBySelect()
        {
            using var connection = new SqlConnection(_server.ConnectionString);
            var operations = Operations(connection);
            var kept = Forms.Valid(301);
            var deleted = Forms.Valid(302);
            Assert.True(operations.Insert(new List<object> { kept, deleted }).Success);
            Assert.True(operations.Delete(new List<object> { deleted }).Success);

            var loaded = Fresh(new[] { kept, deleted });
            Assert.True(operations.Select(loaded).Success);
            Assert.Equal("Jane", ((_1099_C)loaded[0]).DEBTORS_Name1_);
            // A deleted row leaves the blank form untouched, so its name and TIN stay null.
            Assert.Null(((_1099_C)loaded[1]).DEBTORS_Name1_);
            Assert.Null(((_1099_C)loaded[1]).DEBTORS_TIN_);
        }

        [Fact]
        public void EncryptedTinsAreStoredOnlyEncryptedAndDecryptedOnSelect()
        {
            using var connection = new SqlConnection(_server.ConnectionString);
            var operations = Operations(connection);
            // Reversing a string twice gives it back, so one function serves as both encrypt and
            // decrypt.
            Func<string, string> flip = q => q == null ? null : new string(q.Reverse().ToArray());
            operations.SetEncryptionMethods(flip, flip);
            var form = Forms.Valid(401);
            Assert.True(operations.Insert(new List<object> { form }).Success);

            var plain = Fresh(new[] { form });
            Assert.True(Operations(connection).Select(plain).Success);
            // A second operations object without decryption gets empty strings for both TINs, not
            // the stored text.
            Assert.Equal("", ((_1099_C)plain[0]).DEBTORS_TIN_);
            Assert.Equal("", ((_1099_C)plain[0]).CREDITORS_federal_ID_no_);

            var decrypted = Fresh(new[] { form });
            Assert.True(operations.Select(decrypted).Success);
            Assert.Equal("123-45-6789", ((_1099_C)decrypted[0]).DEBTORS_TIN_);
            Assert.Equal("12-3456789", ((_1099_C)decrypted[0]).CREDITORS_federal_ID_no_);
        }

        [Fact]
        public void ThousandFormsGoInByChunks()
        {
            using var connection = new SqlConnection(_server.ConnectionString);
            var operations = Operations(connection);
            // Ids 10000 to 11200 make 1201 forms in one Insert call, and every one must come back.
            var forms = Enumerable.Range(10000, 1201).Select(q => Forms.Valid(q)).ToList();
            Assert.True(operations.Insert(forms.Cast<object>().ToList()).Success);

            var loaded = Fresh(forms);
            Assert.True(operations.Select(loaded).Success);
            Assert.All(loaded.Cast<_1099_C>(), q => Assert.Equal("Credit card debt", q.Debt_description1_));
        }

        [Fact]
        public void DuplicateIdFailsWithTheExceptionAndSql()
        {
            using var connection = new SqlConnection(_server.ConnectionString);
            var operations = Operations(connection);
            Assert.True(operations.Insert(new List<object> { Forms.Valid(501) }).Success);

            // Id 502 comes first in this batch, and 501 duplicates the earlier insert.
            var result = operations.Insert(new List<object> { Forms.Valid(502), Forms.Valid(501) });
            Assert.False(result.Success);
            Assert.Contains("PRIMARY KEY", Assert.IsType<SqlException>(result.Exception).Message);
            Assert.StartsWith("INSERT INTO [Forms2026].[1099-C] ([Id], ", result.Sql);
            var loaded = Fresh(new[] { Forms.Valid(502) });
            Assert.True(operations.Select(loaded).Success);
            // 502 is absent after the failure, so the failing Insert stored nothing from its
            // batch.
            Assert.Null(((_1099_C)loaded[0]).DEBTORS_TIN_);
        }

        [Fact]
        public void CallsBeforeSetConnectionThrow()
        {
            // Without SetConnection the call throws a plain Exception with this exact message.
            var exception = Assert.Throws<Exception>(() => new _1099_C_DatabaseOperations().Select(new List<object> { Forms.Valid(601) }));
            Assert.Equal("SetConnection must be called before other methods", exception.Message);
        }

        [Fact]
        public void RolledBackTransactionLeavesNothing()
        {
            using var connection = new SqlConnection(_server.ConnectionString);
            // The connection is opened here because BeginTransaction needs an open connection.
            connection.Open();
            var kept = Forms.Valid(701);
            Assert.True(Operations(connection).Insert(new List<object> { kept }).Success);
            using (var transaction = connection.BeginTransaction())
            {
                var operations = Operations(connection, transaction);
                Assert.True(operations.Insert(new List<object> { Forms.Valid(702) }).Success);
                kept.Debt_description1_ = "Changed";
                Assert.True(operations.Update(new List<object> { kept }).Success);
                // Rolling back must undo both the insert of 702 and the update of 701.
                transaction.Rollback();
            }

            var loaded = Fresh(new[] { kept, Forms.Valid(702) });
            Assert.True(Operations(connection).Select(loaded).Success);
            Assert.Equal("Credit card debt", ((_1099_C)loaded[0]).Debt_description1_);
            Assert.Null(((_1099_C)loaded[1]).Debt_description1_);
        }
    }
}
