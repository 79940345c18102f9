/*
 * Tests of operation's database helpers for queries, statements, transactions and stored
 * procedures, all run against OPERATION_TEST. The constructor drops and makes that table again for
 * each test, since xUnit builds a new instance per test. The SQL, including the functions that
 * stand in for stored procedures, is PostgreSQL's, and parameters are OracleParameter objects.
 * Stored reads the table back by ID through a new operation, and each test checks its results
 * against that.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oracle.DataAccess.Client;
using Xunit;

namespace CaseMailAlerts.Tests
{
    public class OperationTests
    {
        readonly operation oper = new operation();

        public OperationTests()
        {
            oper.sqedit("DROP TABLE IF EXISTS OPERATION_TEST");
            oper.sqedit("CREATE TABLE OPERATION_TEST (ID NUMERIC(4), NAME VARCHAR(20))");
        }

        void Insert(params string[] names)
        {
            foreach (string name in names)
            {
                // The ID is the row count plus one, so names get IDs 1, 2, 3 in the order they are
                // inserted, and Stored's ORDER BY ID gives them back in that order.
                oper.sqinsert("INSERT INTO OPERATION_TEST SELECT COUNT(*) + 1, '" + name + "' FROM OPERATION_TEST");
            }
        }

        static string[] Names(DataSet ds)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(row => row["NAME"].ToString()).ToArray();
        }

        static string[] Names(OracleDataReader reader)
        {
            List<string> names = new List<string>();
            while (reader.Read())
            {
                names.Add(reader[0] + " " + reader["NAME"]);
            }
            reader.Close();
            return names.ToArray();
        }

        static string[] Stored()
        {
            return Names(new operation().DTSET("SELECT NAME FROM OPERATION_TEST ORDER BY ID"));
        }

        [Fact]
        public void QueriesGiveBackTheRowsPutIn()
        {
            Insert("ONE", "TWO", "TWO");
            Assert.Equal(new[] { "ONE", "TWO", "TWO" }, Stored());
            // The parameters are passed in the opposite order from their placeholders. Getting IDs
            // 2 and 3 (ID > 1 and NAME = TWO) shows they are bound by name. The NUMERIC column
            // comes back as decimal, hence 2m.
            DataSet bound = oper.DTSET("SELECT ID, NAME FROM OPERATION_TEST WHERE ID > :ID AND NAME = :NAME ORDER BY ID",
                new[] { new OracleParameter("NAME", "TWO"), new OracleParameter("ID", 1) });
            Assert.Equal(new object[] { 2m, 3m }, bound.Tables[0].Rows.Cast<DataRow>().Select(row => row["ID"]));
            Assert.Equal(new[] { "1 ONE", "2 TWO", "3 TWO" }, Names(oper.datadisp("SELECT ID, NAME FROM OPERATION_TEST ORDER BY ID")));
        }

        [Fact]
        public void StatementsChangeRowsAndCountThem()
        {
            Insert("ONE", "TWO", "THREE");
            oper.sqedit("UPDATE OPERATION_TEST SET NAME = 'FIRST' WHERE ID = 1");
            // IDs 2 and 3 become 20 and 30, so 2 rows change. Deleting ID 20 then leaves FIRST (1)
            // and THREE (30).
            Assert.Equal(2, oper.testsqedit("UPDATE OPERATION_TEST SET ID = ID * 10 WHERE ID > 1"));
            oper.sqdelete("DELETE FROM OPERATION_TEST WHERE ID = 20");
            Assert.Equal(new[] { "FIRST", "THREE" }, Stored());
        }

        [Fact]
        public void RollbackLeavesNothingAndCommitKeepsAll()
        {
            oper.Trans_Begin();
            Insert("ONE", "TWO");
            oper.Trans_Rollback();
            Assert.Empty(Stored());
            oper.Trans_Begin();
            Insert("ONE", "TWO");
            oper.Trans_Commit();
            Assert.Equal(new[] { "ONE", "TWO" }, Stored());
        }

        [Fact]
        public void StoredProceduresRun()
        {
            // A function returning VOID acts as a procedure with no outputs. Its SQL body is
            // quoted, so no dollar quoting is needed.
            oper.sqedit("CREATE OR REPLACE FUNCTION OPERATION_TEST_ADD(P_ID NUMERIC, P_NAME VARCHAR) RETURNS VOID AS 'INSERT INTO OPERATION_TEST VALUES (P_ID, P_NAME)' LANGUAGE SQL");
            oper.sqedit("CREATE OR REPLACE FUNCTION OPERATION_TEST_UPPER() RETURNS VOID AS 'UPDATE OPERATION_TEST SET NAME = UPPER(NAME)' LANGUAGE SQL");
            oper.ProcedureExec("OPERATION_TEST_ADD", new[] { new OracleParameter("P_ID", 1), new OracleParameter("P_NAME", "one") });
            oper.ProcedureExec("OPERATION_TEST_ADD", new[] { new OracleParameter("P_ID", 2), new OracleParameter("P_NAME", "two") });
            oper.ProcExecNoParam("OPERATION_TEST_UPPER");
            Assert.Equal(new[] { "ONE", "TWO" }, Stored());
        }

        static OracleParameter[] FromTwo()
        {
            // P_ROWS is an output ref cursor. OPERATION_TEST_FROM opens it over the rows with ID
            // >= 2.
            return new[] { new OracleParameter("P_ID", 2), new OracleParameter("P_ROWS", OracleDbType.RefCursor, ParameterDirection.Output) };
        }

        [Fact]
        public void StoredProceduresGiveTheRowsOfTheirCursor()
        {
            Insert("ONE", "TWO", "THREE");
            oper.sqedit("CREATE OR REPLACE FUNCTION OPERATION_TEST_FROM(P_ID NUMERIC, OUT P_ROWS REFCURSOR) AS 'BEGIN OPEN P_ROWS FOR SELECT ID, NAME FROM OPERATION_TEST WHERE ID >= P_ID ORDER BY ID; END' LANGUAGE PLPGSQL");
            Assert.Equal(new[] { "2 TWO", "3 THREE" }, Names(oper.ProcGetData("OPERATION_TEST_FROM", FromTwo())));
            Assert.Equal(new[] { "TWO", "THREE" }, Names(oper.ProcGetDataSet("OPERATION_TEST_FROM", FromTwo())));
            // The same call is made again inside an open transaction, so the cursor must be read
            // within it, before Commit.
            oper.Trans_Begin();
            Assert.Equal(new[] { "TWO", "THREE" }, Names(oper.ProcGetDataSet("OPERATION_TEST_FROM", FromTwo())));
            oper.Trans_Commit();
        }
    }
}
