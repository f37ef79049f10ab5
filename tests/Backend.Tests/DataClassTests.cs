/*
 * Calls the backend data classes directly, without going through HTTP. Each test calls Common,
 * InsertUpdateDelete, SMS, _Database or LedgerVoucher, then reads the tables back through
 * ServiceFixture.Sql or the messages the gateway received through ServiceFixture.Sms. The tests
 * expect a failure to come back as a zero count or the string "0" rather than as an exception.
 * Several tests check that a failure after a success is reported as a failure, not hidden by the
 * earlier result.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using RestService;
using Xunit;

/// <summary>
/// The data classes as the service and other callers use them, against the SQL Server stand-in
/// through the connection strings of App.config. Numbering is Common.UpdateInitilation.
/// </summary>
[Collection("Service")]
public class DataClassTests
{
    [Fact]
    public void UpdateInitilationSetsNewNumberOnTheMatchingRowOnly()
    {
        ServiceFixture.Sql("INSERT INTO Initialization (initial, val) VALUES ('RCPT', '41'), ('ADM', '7')");

        // The match on initial ignores case in effect: "rcpt" updates the RCPT row to 42. "NOSUCH"
        // matches no row and must neither throw nor change any other row.
        new Common { NewNo = "42" }.UpdateInitilation("rcpt");
        new Common { NewNo = "99" }.UpdateInitilation("NOSUCH");

        DataTable rows = ServiceFixture.Sql("SELECT initial, val, RecTimeStamp FROM Initialization ORDER BY initial");
        Assert.Equal(2, rows.Rows.Count);
        // Ordered by initial, ADM comes first, and its null RecTimeStamp shows that only the row
        // that was changed gets stamped.
        Assert.Equal("7", rows.Rows[0]["val"]);
        Assert.Equal(DBNull.Value, rows.Rows[0]["RecTimeStamp"]);
        Assert.Equal("42", rows.Rows[1]["val"]);
        // The stamp is compared with this machine's clock with five minutes of slack, so the test
        // does not depend on which clock set the value.
        Assert.True(Math.Abs((DateTime.Now - (DateTime)rows.Rows[1]["RecTimeStamp"]).TotalMinutes) < 5);
    }

    [Fact]
    public void InsertUpdateDeleteWritesAndReadsRowsAndReportsFailureAsZero()
    {
        InsertUpdateDelete IUD = new InsertUpdateDelete();
        IUD.Query = "INSERT INTO MyVillage (VillAutoID, VillName) VALUES (901, 'Rampur')";
        // Insert and Update return the number of rows affected, so a statement on one row gives 1;
        // FetchToDataBase hands the SELECT result back as a DataTable.
        Assert.Equal(1, IUD.Insert());
        IUD.Query = "UPDATE MyVillage SET VillName = 'Sitapur' WHERE VillAutoID = 901";
        Assert.Equal(1, IUD.Update());
        IUD.Query = "SELECT VillName FROM MyVillage WHERE VillAutoID = 901";
        Assert.Equal("Sitapur", IUD.FetchToDataBase().Rows[0]["VillName"]);
        IUD.Query = "DELETE FROM MyVillage WHERE VillAutoID = 901";
        IUD.Delete();
        IUD.Query = "SELECT VillName FROM MyVillage WHERE VillAutoID = 901";
        Assert.Equal(0, IUD.FetchToDataBase().Rows.Count);

        // A statement against a table that does not exist makes Insert return 0; the SQL error
        // does not reach the caller.
        IUD.Query = "INSERT INTO NoSuchTable (x) VALUES (1)";
        Assert.Equal(0, IUD.Insert());
    }

    [Fact]
    public void MarksOfAnotherClassGetTheirOwnRowAndAFailureAfterASuccessIsZero()
    {
        InsertUpdateDelete IUD = new InsertUpdateDelete();
        // The third argument is the MCSID, the eleventh the marks and the sixteenth the term. Term
        // "1" writes OBTANMARKS1, and the call for class CB adds its own row instead of
        // overwriting CA's row for the same school 904.
        Assert.Equal("1", IUD.result_Insert("0", "0", "CA", "0", "0", "SCH904", "1", "S904", "Maths", "100", "70", "0", "0", "B1", "0", "1", "Mar", "904", "904", "", "", "", "", ""));
        Assert.Equal("1", IUD.result_Insert("0", "0", "CB", "0", "0", "SCH904", "1", "S904", "Maths", "100", "80", "0", "0", "A2", "0", "1", "Apr", "904", "904", "", "", "", "", ""));
        DataTable rows = ServiceFixture.Sql("SELECT MCSID, OBTANMARKS1 FROM MARKS2 WHERE CLGID = 904 ORDER BY MCSID");
        Assert.Equal(2, rows.Rows.Count);
        Assert.Equal(70, Convert.ToInt32(rows.Rows[0]["OBTANMARKS1"]));
        Assert.Equal("CB", rows.Rows[1]["MCSID"]);
        Assert.Equal(80, Convert.ToInt32(rows.Rows[1]["OBTANMARKS1"]));

        // Term 9 has no columns: the update fails and says so, though the last call succeeded.
        Assert.Equal("0", IUD.result_Insert("0", "0", "CB", "0", "0", "SCH904", "1", "S904", "Maths", "100", "90", "0", "0", "A1", "0", "9", "May", "904", "904", "", "", "", "", ""));
        // A date that is no date fails before any transaction begins.
        Assert.Equal("0", new InsertUpdateDelete().attandance_Update("C1", "", "no date", "904", "", "904", "", "", "Morning", "P"));
    }

    [Fact]
    public void SmsSendsTheWholeMessageWithItsSignsToTheGateway()
    {
        // The SMS constructor sends at once, so the default proxy is pointed at the local capture
        // port first. The finally block restores the previous proxy for later tests even if the
        // send throws.
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:18025"); // as http_proxy does for the service
        try { new SMS("9890400001", "Fee #12 & 50% + late", "904"); }
        finally { WebRequest.DefaultWebProxy = proxy; }

        // The text contains #, &, % and +, which would cut off or change a query-string value
        // unless encoded. StartsWith allows the gateway's record to carry more after the message.
        Assert.StartsWith("Fee #12 & 50% + late", (string)ServiceFixture.Sms().Last(s => (string)s["number"] == "9890400001")["text"]);
    }

    [Fact]
    public void DatabaseCreatesThenUpdatesAnAssignmentThroughItsProcedure()
    {
        _Database db = new _Database();
        // Id "0" asks for a new assignment and returns its id. Passing that id back updates the
        // same row and returns the same id.
        string id = db.createHomeWorkAssignments("0", "902", "C1", "1", "5", "2024-03-05", "I", "/a.jpg", "Fractions", "", "Page 4", "0", "1", "", "1.0");
        Assert.NotEqual("0", id);
        Assert.Equal(id, db.createHomeWorkAssignments(id, "902", "C1", "1", "5", "2024-03-05", "I", "", "Fractions 2", "", "Page 5", "0", "1", "", "1.0"));

        DataTable rows = ServiceFixture.Sql("SELECT Title, Object_Path FROM HomeWork_Assignments WHERE SchoolId = 902");
        Assert.Equal(1, rows.Rows.Count);
        Assert.Equal("Fractions 2", rows.Rows[0]["Title"]);
        // The update passed an empty object path, yet the row keeps /a.jpg from the insert, so an
        // empty path leaves the stored path as it was.
        Assert.Equal("/a.jpg", rows.Rows[0]["Object_Path"]);
    }

    [Fact]
    public void LedgerVoucherWritesTheVoucherInItsTransaction()
    {
        LedgerVoucher voucher = new LedgerVoucher();
        // The count comes back as a string: "1" for the single voucher, number 12 of school 903.
        string count = voucher.VoucherInsertByStudentFee(903, "S-17", 17, 5, 12, new DateTime(2024, 3, 5), 1500f, 1, "Cash", true, "", "", "", "", "", "", "", 0, "", "", 1);

        Assert.Equal("1", count);
        // A date SQL Server can't hold fails, though the call before succeeded.
        Assert.Equal("0", voucher.VoucherInsertByStudentFee(903, "S-17", 17, 5, 13, DateTime.MinValue, 1500f, 1, "Cash", true, "", "", "", "", "", "", "", 0, "", "", 1));
        DataTable rows = ServiceFixture.Sql("SELECT VouchNum, VouchAmt, GrpNam, StudentID FROM E_LedgerTrans WHERE ClgID = 903");
        // Only voucher 12 is stored, so the failed call for voucher 13 left nothing behind.
        Assert.Equal(1, rows.Rows.Count);
        Assert.Equal(12, Convert.ToInt32(rows.Rows[0]["VouchNum"]));
        Assert.Equal(1500.0, Convert.ToDouble(rows.Rows[0]["VouchAmt"]));
        // GrpNam is not among the arguments yet reads Child Care Fees, so the method fills it in
        // itself.
        Assert.Equal("Child Care Fees", rows.Rows[0]["GrpNam"]);
    }
}
