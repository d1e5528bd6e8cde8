using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using FireFormData.Forms2026;
using FireFormInterfaces;
using SqlServerStandIn;
using Xunit;

namespace Forms1099C.Tests
{
    public sealed class SqlServerFixture : IDisposable
    {
        public SqlServerFixture()
        {
            Server = new TdsServer(Database.Load("1099-C.sql"), 0);
        }

        public TdsServer Server { get; }

        public string ConnectionString => $"Data Source=127.0.0.1,{Server.Port};User ID=host;Password=host;Connect Timeout=10";

        public void Dispose() => Server.Dispose();
    }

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

        private _1099_C_DatabaseOperations Operations(SqlConnection connection, SqlTransaction transaction = null)
        {
            var operations = new _1099_C_DatabaseOperations();
            operations.SetConnection(new HostConnection { Connection = connection, Transaction = transaction });
            return operations;
        }

        private static List<object> Fresh(IEnumerable<_1099_C> forms) => forms.Select(q => (object)new _1099_C { Id = q.Id }).ToList();

        [Fact]
        public void InsertedFormsComeBackThroughSelect()
        {
            using var connection = new SqlConnection(_server.ConnectionString);
            var operations = Operations(connection);
            var form = Forms.Valid(101);
            var other = Forms.Valid(102);
            other.Amount_debt_discharged_ = null;
            other.Date_identifiable_ = null;
            other.Debtor_liable_ = null;
            other.CORRECTED_ = false;
            other.DEBTORS_Address2_ = null;
            Assert.True(operations.Insert(new List<object> { form, other }).Success);

            var loaded = Fresh(new[] { form, other });
            var result = operations.Select(loaded);
            Assert.True(result.Success, result.Exception?.ToString());
            var first = (_1099_C)loaded[0];
            var second = (_1099_C)loaded[1];
            Assert.Equal("12-3456789", first.CREDITORS_federal_ID_no_);
            Assert.Equal("123-45-6789", first.DEBTORS_TIN_);
            Assert.Equal("Jane", first.DEBTORS_Name1_);
            Assert.Equal(new DateTime(2026, 3, 15), first.Date_identifiable_);
            Assert.Equal(1500.25m, first.Amount_debt_discharged_);
            Assert.True(first.Debtor_liable_);
            Assert.Null(second.Amount_debt_discharged_);
            Assert.Null(second.Date_identifiable_);
            Assert.Null(second.Debtor_liable_);
            Assert.False(second.CORRECTED_);
            Assert.Null(second.DEBTORS_Address2_);
        }
    }
}
