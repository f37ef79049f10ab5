/*
 * Runs the fee operations of the running service end to end. Helpers seed a school, its students
 * and their fee heads straight into the database, the test calls an operation over HTTP through
 * ServiceFixture.Get or Post, and then compares three things: the JSON answer, whole table rows
 * flattened by Rows, and the messages the gateway received. Each test uses its own school number
 * so its rows can be selected apart from other tests' rows. School must run before Student, and
 * Student before Fees, because the later inserts point at the codes the earlier ones created.
 * Deposit and PtaDeposit build the JSON bodies for FeeDepositByMob and FeeDepositByMobPTA.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Fees: the fee card (GetFeeDetails, GetFeeDetailsPTA), the fee lists of a teacher's
/// students (StudentFeeDeposit, StudentFeeDepositPTA), deposits from the app with their receipt and
/// SMS (FeeDepositByMob, FeeDepositByMobPTA) and the receipts (GetFeeDepositDetailsForReceipt,
/// GetPtaFeeDepositDetailsForReceipt, GetFeeDepositDetailsForReceiptGroup), through the running
/// service. Schools, students, classes, sections and fee ids 500-599, mobile numbers 98500000xx.
/// </summary>
[Collection("Service")]
public class FeesTests
{
    /// <summary>
    /// Fixed opening of every deposit SMS and notification. Tests append the amount and compare the
    /// whole text, so this must match the service's text character for character.
    /// </summary>
    const string Thanks = "आपका धन्यवाद, आपके बच्चे की जमा धनराशी रु० ";

    // A school with class "clg" (V-GEN), its section clg (A), village clg, teacher clg allowed on it,
    // and the fee SMS (code 102) on or off.
    static void School(int clg, bool sms = true)
    {
        // The school's mobile uses the same pattern as a student's on the last two digits, so
        // school 540 gets 9850000040.
        ServiceFixture.Sql("INSERT INTO tbl_college (ClgId, Clg_Name, Clg_Address, shortname, clg_mobile, clg_email) VALUES (@p0, @p1, 'Main Road', @p2, @p3, @p4)",
            clg, "Fee School " + clg, "FS" + clg, "98500000" + (clg % 100).ToString("00"), "fs" + clg + "@example.org");
        // Class, stream, section, village and class-stream codes all reuse the school number, so a
        // student of school 540 gets class 540, section 540, village 540 and MCSID "540". The
        // permission row lets LoginId 540 in role Teacher see that section, which is the login
        // List sends.
        ServiceFixture.Sql("INSERT INTO MasterClass (Class_Code, Class_Name) VALUES (@p0, 'V'); INSERT INTO MasterStream (Stre_Code, Stre_Name) VALUES (@p0, 'GEN');"
            + " INSERT INTO Master_Class_Stream (Class_Stre_Code, Class_Code, Stre_Code) VALUES (@p1, @p0, @p0);"
            + " INSERT INTO Section (SectionID, SectionName, MCSID, ClgId) VALUES (@p0, 'A', @p1, @p0); INSERT INTO sectionmaster (SectionID, SectionName, MCSID, ClgId) VALUES (@p0, 'A', @p1, @p0);"
            + " INSERT INTO MyVillage (VillAutoID, VillName) VALUES (@p0, @p2); INSERT INTO SMSSendActive (SMSCODE, Status, ClgID) VALUES (102, @p3, @p0);"
            + " INSERT INTO MOBILE_APP_CLASS_SECTION_PERMISSION (ClgId, LoginId, LoginRole, MCSID, SectionID) VALUES (@p0, @p0, 'Teacher', @p1, @p0)",
            clg, clg.ToString(), "Village " + clg, sms);
    }

    // Student id of school clg: scholar no SCHid, roll no id % 100, mobile 98500000(id % 100), address "Lane clg".
    static void Student(int id, int clg, string name, string group = null, string active = "P")
    {
        // The parent's number goes to Contact_No while Mobile stays empty. The address is built in
        // SQL from the MCSID string, so student 541 of school 540 lives at Lane 540 with roll no
        // 41. DeActivate P keeps the student active, D drops them from the lists.
        ServiceFixture.Sql("INSERT INTO Student (StudentId, ClgId, MCSID, Section, ScholarNo, Roll_No, Student_name, Fathers_Name, Contact_No, Mobile, Address, VillAutoID, DOB, DateOfAdmission, DeActivate)"
            + " VALUES (@p0, @p1, @p2, @p1, @p3, @p4, @p5, @p6, @p7, '', 'Lane ' + @p2, @p1, '2015-05-01', '2021-04-01', @p8)",
            id, clg, clg.ToString(), "SCH" + id, (id % 100).ToString(), name, "Father of " + name, Mobile(id), active);
        // Group membership is a separate row written only when a group code is given; students
        // without one show GroupCode 0 in the lists.
        if (group != null)
            ServiceFixture.Sql("INSERT INTO StudentGroupMaster (GroupCode, stuid, MCSID) VALUES (@p0, @p1, @p2)", group, id, clg.ToString());
    }

    /// <summary>
    /// Two-digit suffix from id % 100, so student 541 gets 9850000041; students in one test must
    /// differ in their last two digits to be told apart by SmsTo.
    /// </summary>
    static string Mobile(int id) { return "98500000" + (id % 100).ToString("00"); }

    static void SignedInParent(int id) // the app holds an FCM key for the parent's number
    {
        // The login row is for school 500 whatever the student's school is. The deposit tests show
        // the receipt text then going to Notifications rather than to the SMS gateway.
        ServiceFixture.Sql("INSERT INTO tblLogin (UserName, Password, ClgId, Active, FcmKey) VALUES (@p0, 'pw', 500, 'A', 'fcm')", Mobile(id));
    }

    // Fee heads of a student (master SWFID = student id): each head { fdid, fee type, rank, fee, times, received }
    // gets fee structure row fdid with fee code Fee_fdid.
    static void Fees(int student, params object[][] heads)
    {
        // FEE_TOTAL starts at 0 here, yet the fee card reports the sum of the heads, so the
        // service works the total out itself.
        ServiceFixture.Sql("INSERT INTO FEE_STUDENT_MASTER (SWFID, StudentId, MCSID, FEE_TOTAL) VALUES (@p0, @p0, (SELECT MCSID FROM Student WHERE StudentId = @p0), 0)", student);
        // Each head stores FTotal = fee × times and FBAL_AMT = FTotal − received; { 501,
        // "Tuition", 1, 250m, 2, 100m } gives a total of 500 and a balance of 400.
        foreach (object[] h in heads)
            ServiceFixture.Sql("INSERT INTO Class_Wise_Fee_Structure (FeeStrAutoId, FeeCode, FeeType, Rank) VALUES (@p0, @p1, @p2, @p3);"
                + " INSERT INTO FEE_DETAILS_STUDENTS (FDID, SWFID, StudentId, FeeStrAutoId, Fee, FTime, FTotal, FREC_AMT, F_ADJ, FBAL_AMT) VALUES (@p0, @p4, @p4, @p0, @p5, @p6, @p5 * @p6, @p7, 0, @p5 * @p6 - @p7)",
                h[0], "Fee_" + h[0], h[1], h[2], student, h[3], h[4], h[5]);
    }

    static object Deposit(int student, int clg, string amount, string discount, int sms)
    {
        // Amounts are strings so a test can send text that is no number. send_sms 1 asks for the
        // SMS; with 0 the message is only logged as Spam in SmsSend.
        return new { StudentId = student.ToString(), clgId = clg.ToString(), DepAmt = amount, DisAmt = discount, Remark = "Term 1", PaymentType = "Cash", send_sms = sms };
    }

    static object PtaDeposit(int student, int clg, string amount, int sms)
    {
        // PTA deposits carry no discount; deposit_by and deposit_by_roll record the school's login
        // as a teacher.
        return new { StudentId = student.ToString(), clgId = clg.ToString(), DepAmt = amount, Remark = "PTA", deposit_by = clg.ToString(), deposit_by_roll = "Teacher", send_sms = sms };
    }

    static string[] Rows(string sql, params object[] values)
    {
        // Joins each row's values with | so a whole row compares as one string. Money columns keep
        // their stored scale, such as 900.00, and a DBNull becomes an empty field.
        return ServiceFixture.Sql(sql, values).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
    }

    static JObject[] SmsTo(int student)
    {
        // Keeps only the captured gateway messages addressed to the number Mobile gives for the
        // student.
        return ServiceFixture.Sms().Where(s => (string)s["number"] == Mobile(student)).ToArray();
    }

    static JArray List(string operation, int clg, string role = "Teacher", string classId = "0", string mobile = "0", string group = "0", string order = "Name")
    {
        // Builds the path as comma-separated key=value pairs. LoginId equals the school number to
        // match the permission row School inserts, and the value 0 in ClassID, Mobile or GroupCode
        // leaves that filter off.
        return (JArray)ServiceFixture.Get(operation + "/SchoolId=" + clg + ",LoginId=" + clg + ",LoginRole=" + role + ",ClassID=" + classId + ",Section=0,Mobile=" + mobile
            + ",VillId=0,ScholarNo=0,GroupCode=" + group + ",IsPhotoUpload=0,order_by=" + order);
    }

    // GetFeeDetails ---------------------------------------------------------------------------------

    [Fact]
    public void GetFeeDetailsListsTheFeeHeadsInRankOrderAndTheReceiptsNewestFirst()
    {
        // Heads are inserted out of rank order, and the card must sort them by rank from 1 to 3.
        School(500);
        Student(501, 500, "Asha");
        Fees(501, new object[] { 503, "Sports", 3, 200m, 1, 0m }, new object[] { 501, "Tuition", 1, 250m, 2, 100m }, new object[] { 502, "Exam", 2, 300m, 1, 0m });
        // Receipt 8 belongs to school 599, so it stays out of the history although its student
        // matches.
        ServiceFixture.Sql("INSERT INTO NEW_FeeDepositReceipts (ReceiptNo, ClgId, StudentId, Date, ReceiveAmt, Discount, PaymentMode) VALUES"
            + " (7, 500, 501, '2026-04-02', 60, 0, 'Cash'), (9, 500, 501, '2026-05-03', 40, 10, 'Online'), (8, 599, 501, '2026-05-04', 5, 0, 'Cash')");

        JToken card = ServiceFixture.Get("GetFeeDetails/StudentId=501");

        // FEE_TOTAL 1000.00 is 500 + 300 + 200 from the heads, since the master row was seeded
        // with 0.
        Assert.Equal("Asha|Father of Asha|500|V-GEN|1|1000.00", string.Join("|", new[] { "StudentName", "FatherName", "ClassId", "ClassName", "RollNo", "FEE_TOTAL" }.Select(k => (string)card[k])));
        // Fee and FeeTotal both read 500 for Tuition's 250 × 2, and Balance is 500 − 100 received
        // = 400.
        Assert.Equal(new[] { "Fee_501 Tuition 500 500 100 0 400", "Fee_502 Exam 300 300 0 0 300", "Fee_503 Sports 200 200 0 0 200" },
            card["FeeDetails"].Select(f => string.Join(" ", new[] { "FeeCode", "FeeType", "Fee", "FeeTotal", "Recived", "Adjest", "Balance" }.Select(k => (string)f[k]))));
        // History is newest first with dates as dd-MM-yyyy; PayAmount reads 40 while Adjment reads
        // 10.00.
        Assert.Equal(new[] { "9 03-05-2026 40 10.00 Online", "7 02-04-2026 60 0.00 Cash" },
            card["FeeDepositHistory"].Select(h => string.Join(" ", new[] { "ReciptNo", "date", "PayAmount", "Adjment", "PaymentType" }.Select(k => (string)h[k]))));

        // A student with no row still gets an object, with null fields and FeeDetails null rather
        // than an empty array.
        JToken unknown = ServiceFixture.Get("GetFeeDetails/StudentId=598");
        Assert.Null((string)unknown["StudentId"]);
        Assert.Equal(JTokenType.Null, unknown["FeeDetails"].Type);
    }

    // GetFeeDetailsPTA and GetPtaFeeDepositDetailsForReceipt ------------------------------------------

    [Fact]
    public void PtaCardSumsTheDepositsAndTheReceiptShowsTheLatest()
    {
        School(510);
        Student(511, 510, "Bela");
        Student(512, 510, "Chetan");
        ServiceFixture.Sql("UPDATE Student SET Address2 = 'Block B' WHERE StudentId = 511");
        ServiceFixture.Sql("INSERT INTO StudentPTAFeeDeposit (RecieptNo, clgId, StudentId, PTA_Fee, deposit_remark, deposit_type, deposit_date, deposit_by, deposit_by_roll) VALUES"
            + " (4, 510, 511, 120, 'first', 'CASH', '2026-06-01', 510, 'Teacher'), (6, 510, 511, 80, 'second', 'CASH', '2026-07-15', 510, 'Teacher')");

        // FEE_TOTAL sums the PTA deposits, 120 + 80 = 200.00, and the history lists July's receipt
        // 6 before June's receipt 4.
        JToken card = ServiceFixture.Get("GetFeeDetailsPTA/StudentId=511");
        Assert.Equal("Bela|V-GEN|200.00", (string)card["StudentName"] + "|" + (string)card["ClassName"] + "|" + (string)card["FEE_TOTAL"]);
        Assert.Equal(new[] { "6 15-07-2026 80.00 CASH 0", "4 01-06-2026 120.00 CASH 0" },
            card["FeeDepositHistory"].Select(h => string.Join(" ", new[] { "ReciptNo", "date", "PayAmount", "PaymentType", "Adjment" }.Select(k => (string)h[k]))));
        // A PTA card has no fee heads, so FeeDetails is an empty array here, not the null an
        // unknown student gets.
        Assert.Empty(card["FeeDetails"]);
        // A student with no deposits totals 0.00 rather than null.
        Assert.Equal("0.00", (string)ServiceFixture.Get("GetFeeDetailsPTA/StudentId=512")["FEE_TOTAL"]);

        // The receipt shows only the newest deposit, receipt 6, dated as dd-MMM-yyyy, with Address
        // joining Address and Address2.
        JToken receipt = ServiceFixture.Get("GetPtaFeeDepositDetailsForReceipt/StudentId=511");
        Assert.Equal("6|15-Jul-2026|80.00|Fee School 510|Main Road|Lane 510 Block B", string.Join("|", new[] { "ReceiptNo", "ReceiptDate", "DepositAmount", "SchoolName", "SchoolAddress", "Address" }.Select(k => (string)receipt[k])));
        // Remark is built from the father's name, the first address line only, and the amount with
        // two decimals.
        Assert.Equal("Rs.80.00/- received from Mr. Father of Bela, Lane 510, in Parent-Teacher Association for school contribution/donation cash, thanks", (string)receipt["Remark"]);

        Assert.Null((string)ServiceFixture.Get("GetFeeDetailsPTA/StudentId=598")["StudentId"]);
        // With no deposit, the receipt object has null fields.
        Assert.Null((string)ServiceFixture.Get("GetPtaFeeDepositDetailsForReceipt/StudentId=512")["ReceiptNo"]);
    }

    [Fact]
    public void PtaCardCountsEachDepositOnceWhateverLoginsAreAllowedOnTheSection()
    {
        School(515);
        Student(516, 515, "Dinesh");
        // A second login allowed on the same section must not add the deposit twice: the single
        // deposit of 150 still totals 150.00.
        ServiceFixture.Sql("INSERT INTO MOBILE_APP_CLASS_SECTION_PERMISSION (ClgId, LoginId, LoginRole, MCSID, SectionID) VALUES (515, 599, 'School', '515', 515)");
        ServiceFixture.Sql("INSERT INTO StudentPTAFeeDeposit (RecieptNo, clgId, StudentId, PTA_Fee, deposit_type, deposit_date) VALUES (7, 515, 516, 150, 'CASH', '2026-06-01')");

        Assert.Equal("150.00", (string)ServiceFixture.Get("GetFeeDetailsPTA/StudentId=516")["FEE_TOTAL"]);
    }

    // StudentFeeDeposit -----------------------------------------------------------------------------

    [Fact]
    public void StudentFeeDepositListsTheTeachersActiveStudentsWithTheirFeeAndBalance()
    {
        School(520);
        Student(521, 520, "Chitra");
        Student(522, 520, "Arun", "G520");
        Student(523, 520, "Left", active: "D");
        // Arun's null dates check that the list gives empty strings for them instead of failing.
        ServiceFixture.Sql("UPDATE Student SET DOB = NULL, DateOfAdmission = NULL WHERE StudentId = 522");
        Fees(521, new object[] { 521, "Tuition", 1, 400m, 1, 150m }, new object[] { 522, "Exam", 2, 100m, 1, 0m });

        JArray byName = List("StudentFeeDeposit", 520);
        // Sorted by name, Arun comes before Chitra. Chitra's total is 400 + 100 = 500.00 and her
        // balance 500 − 150 = 350.00. Arun has no heads and shows 0.00. GroupItemClicked is 0 when
        // no group filter is set.
        Assert.Equal(new[] { "522 Arun 0.00 0.00 G520 0", "521 Chitra 500.00 350.00 0 0" },
            byName.Select(s => string.Join(" ", new[] { "StudentId", "StudentName", "TotalFee", "BalFee", "GroupCode", "GroupItemClicked" }.Select(k => (string)s[k]))));
        // DOB is formatted dd-MMM-yyyy, and the class, section and village names come from the
        // rows School created.
        Assert.Equal("9850000021|SCH521|V-GEN|A|Village 520|01-May-2015", string.Join("|", new[] { "Mobile", "ScholarNo", "ClassName", "SectionName", "Village", "DOB" }.Select(k => (string)byName[1][k])));
        Assert.Equal("|", (string)byName[0]["DOB"] + "|" + (string)byName[0]["DateOfAdmission"]);

        // ClassID takes a comma-ended list of class codes, and order_by=RollNo puts roll no 21
        // before 22.
        Assert.Equal(new[] { "521", "522" }, List("StudentFeeDeposit", 520, classId: "520,", order: "RollNo").Select(s => (string)s["StudentId"]));
        JArray group = List("StudentFeeDeposit", 520, group: "G520");
        // Filtering on the group returns only its member and marks GroupItemClicked 1.
        Assert.Equal("522|1", (string)group.Single()["StudentId"] + "|" + (string)group.Single()["GroupItemClicked"]);
        // Role Admin matches no permission row, so the list is empty.
        Assert.Empty(List("StudentFeeDeposit", 520, role: "Admin"));
    }

    // StudentFeeDepositPTA --------------------------------------------------------------------------

    [Fact]
    public void StudentFeeDepositPtaTotalsEachStudentsPtaDeposits()
    {
        School(530);
        Student(531, 530, "Dev");
        Student(532, 530, "Bina");
        ServiceFixture.Sql("INSERT INTO StudentPTAFeeDeposit (RecieptNo, clgId, StudentId, PTA_Fee, deposit_type, deposit_date) VALUES"
            + " (1, 530, 531, 100, 'CASH', '2026-06-01'), (2, 530, 531, 50, 'CASH', '2026-06-02'), (3, 599, 532, 70, 'CASH', '2026-06-03')");

        // Dev's two deposits add to 150.00. Bina's 70 was made at school 599 and is not counted,
        // so she shows 0.00. BalFee is 0 for both students.
        JArray list = List("StudentFeeDepositPTA", 530);
        Assert.Equal(new[] { "532 Bina 0.00 0", "531 Dev 150.00 0" },
            list.Select(s => string.Join(" ", new[] { "StudentId", "StudentName", "TotalFee", "BalFee" }.Select(k => (string)s[k]))));
        // The mobile filter matches the Contact_No that Mobile gives and returns only Dev.
        Assert.Equal("531", (string)List("StudentFeeDepositPTA", 530, mobile: Mobile(531)).Single()["StudentId"]);
        Assert.Empty(List("StudentFeeDepositPTA", 530, role: "Admin"));
    }

    // FeeDepositByMob -------------------------------------------------------------------------------

    [Fact]
    public void FeeDepositByMobSpreadsTheDepositOverTheFeeHeadsInRankOrderAndSendsTheReceiptSms()
    {
        School(540);
        Student(541, 540, "Esha");
        // balances: Tuition (rank 1) 500, Exam (rank 2) 300 - 100 received = 200, Sports (rank 3) 200; 900 in all
        Fees(541, new object[] { 543, "Sports", 3, 200m, 1, 0m }, new object[] { 541, "Tuition", 1, 250m, 2, 0m }, new object[] { 542, "Exam", 2, 300m, 1, 100m });

        JToken answer = ServiceFixture.Post("FeeDepositByMob", Deposit(541, 540, "650", "100", 1));

        // The master row below holds FEEAMOUNT 900, the balance before the deposit, and BALAMOUNT
        // 900 − 650 − 100 = 150. Its words spell 750, the payment plus the discount.
        Assert.Equal("Success|Update Successfully", (string)answer["Status"] + "|" + (string)answer["Message"]);
        // CalculateAmount: the discount 100 goes to Tuition, then 650 pays Tuition's other 400, Exam's 200 and 50 of Sports
        Assert.Equal(new[] { "1|541|541|900.00|650.00|SEVEN HUNDRED AND FIFTY RUPEES ONLY/-|540|150.00|Term 1|100.00|Cash" },
            Rows("SELECT RECIPTNO, STUDENTID, SWFID, FEEAMOUNT, PAYAMOUNT, AMTINWORD, CLGID, BALAMOUNT, Remark, Adjment, PaymentType FROM FEE_DepositMaster WHERE CLGID = 540"));
        // Each head gets a detail row on receipt 1 with what this deposit paid and discounted and
        // what is left on it: Sports received 50 of 200, leaving 150.
        Assert.Equal(new[] { "1|541|400.00|100.00|0.00|Tuition", "1|542|200.00|0.00|0.00|Exam", "1|543|50.00|0.00|150.00|Sports" },
            Rows("SELECT RECIPTNO, FDID, RECIVEDAMT, ADJAMT, BALAMT, FeeType FROM Fee_DepositDetails WHERE CLGID = 540"));
        // The student's heads accumulate: Exam's received becomes 100 + 200 = 300, and its balance
        // falls to 0.
        Assert.Equal(new[] { "541|400.00|100.00|0.00", "542|300.00|0.00|0.00", "543|50.00|0.00|150.00" },
            Rows("SELECT FDID, FREC_AMT, F_ADJ, FBAL_AMT FROM FEE_DETAILS_STUDENTS WHERE StudentId = 541 ORDER BY FDID"));
        // One receipt row records the paid 650 and the discount of 100 separately.
        Assert.Equal(new[] { "1|541|650.00|100.00|Cash|Term 1" }, Rows("SELECT ReceiptNo, StudentId, ReceiveAmt, Discount, PaymentMode, Remark FROM NEW_FeeDepositReceipts WHERE ClgId = 540"));
        // The SMS gives the payment without decimals and the remaining 150, then the name, the
        // address and the school's short name.
        string text = Thanks + "650 शेष धनराशी रु० 150, Esha, ADD- Lane 540, . ESCHOOL Regard.-FS540";
        JObject sms = SmsTo(541).Single();
        Assert.Equal("amazesms.in|" + text, (string)sms["gateway"] + "|" + (string)sms["text"]);
        // SmsSend logs the sent message inside the gateway's query string, so the text must sit
        // between &text= and the next &.
        Assert.Contains("&text=" + text + "&", Rows("SELECT Message FROM SmsSend WHERE clgid = 540 AND Status = 'Send'").Single());

        // a second deposit without SMS: the next receipt number, more than the balance, the SMS kept as spam
        ServiceFixture.Post("FeeDepositByMob", Deposit(541, 540, "200", "0", 0));
        // FEEAMOUNT is the 150 left from receipt 1, so paying 200 leaves BALAMOUNT −50. The words
        // for 200, with their double space, are asserted exactly as the converter gives them.
        Assert.Equal("2|150.00|200.00|TWO HUNDRED  RUPEES ONLY/-|-50.00", Rows("SELECT RECIPTNO, FEEAMOUNT, PAYAMOUNT, AMTINWORD, BALAMOUNT FROM FEE_DepositMaster WHERE CLGID = 540 AND RECIPTNO = 2").Single());
        // Only Sports still owed anything; it takes just its 150 and ends at 0, and the extra 50
        // goes to no head.
        Assert.Equal("2|543|150.00|0.00", Rows("SELECT RECIPTNO, FDID, RECIVEDAMT, BALAMT FROM Fee_DepositDetails WHERE CLGID = 540 AND RECIPTNO = 2").Single());
        // The logged Spam text gives the balance as 0, not −50.
        Assert.Contains(Thanks + "200 शेष धनराशी रु० 0, Esha", Rows("SELECT Message FROM SmsSend WHERE clgid = 540 AND Status = 'Spam'").Single());
        // Still one message at the gateway: the second deposit sent none.
        Assert.Single(SmsTo(541));
    }

    [Fact]
    public void FeeDepositByMobNotifiesASignedInParentWithTheMessageAndSendsNothingWhenSmsIsOff()
    {
        School(550);
        School(556, sms: false);
        Student(551, 550, "Farah");
        Student(557, 556, "Gopal");
        // Only Farah's parent is signed in, so her receipt text goes to Notifications and not to
        // the gateway.
        SignedInParent(551);
        Fees(551, new object[] { 551, "Tuition", 1, 1000m, 1, 0m });
        Fees(557, new object[] { 557, "Tuition", 1, 1000m, 1, 0m });

        Assert.Equal("Success", (string)ServiceFixture.Post("FeeDepositByMob", Deposit(551, 550, "1250", "0", 1))["Status"]);
        // Paying 1250 against a balance of 1000 leaves BALAMOUNT −250.
        Assert.Equal("1|1000.00|1250.00|ONE THOUSAND TWO HUNDRED AND FIFTY RUPEES ONLY/-|-250.00",
            Rows("SELECT RECIPTNO, FEEAMOUNT, PAYAMOUNT, AMTINWORD, BALAMOUNT FROM FEE_DepositMaster WHERE CLGID = 550").Single());
        // The notification carries the same text an SMS would, with the balance as 0, plus the
        // school's ClgId and MCSID and the parent's Contact_No.
        Assert.Equal("550|550|" + Mobile(551) + "|" + Thanks + "1250 शेष धनराशी रु० 0, Farah, ADD- Lane 550, . ESCHOOL Regard.-FS550",
            Rows("SELECT ClgId, MCSID, Contact_No, message FROM Notifications WHERE StudentId = 551").Single());
        Assert.Empty(SmsTo(551));

        // School 556 has the fee SMS off; 120000 paid plus a discount of 1 is spelled as 120001 in
        // words.
        Assert.Equal("Success", (string)ServiceFixture.Post("FeeDepositByMob", Deposit(557, 556, "120000", "1", 1))["Status"]);
        string words = Rows("SELECT AMTINWORD FROM FEE_DepositMaster WHERE CLGID = 556").Single();
        Assert.Equal("ONE LAKES TWENTY THOUSAND AND ONE RUPEES ONLY/-", words);
        // The stored words equal ConvertNumbertoWords(120001) plus the suffix, so the deposit
        // spells its amount with that converter.
        Assert.Equal(new RestService.RestServiceImpl().ConvertNumbertoWords(120001) + " RUPEES ONLY/-", words);
        // The discount of 1 is applied first, then 999 of the payment clears the head; the rest of
        // the 120000 goes to no head.
        Assert.Equal("557|999.00|1.00|0.00", Rows("SELECT FDID, FREC_AMT, F_ADJ, FBAL_AMT FROM FEE_DETAILS_STUDENTS WHERE StudentId = 557").Single());
        Assert.Empty(SmsTo(557));
        // Neither school logs anything in SmsSend: one got a notification, the other has the SMS
        // off.
        Assert.Empty(Rows("SELECT * FROM SmsSend WHERE clgid IN (550, 556)"));
    }

    [Fact]
    public void FeeDepositByMobFailsOnAnAmountThatIsNoNumberAndWritesNothingForAnUnknownStudent()
    {
        School(560);
        Student(561, 560, "Hari");
        Fees(561, new object[] { 561, "Tuition", 1, 500m, 1, 0m });

        // A non-numeric amount fails the conversion to a decimal parameter; the answer carries
        // Status Faild and the exception's message.
        JToken wrong = ServiceFixture.Post("FeeDepositByMob", Deposit(561, 560, "five hundred", "0", 1));
        Assert.Equal("Faild|Failed to convert parameter value from a String to a Decimal.", (string)wrong["Status"] + "|" + (string)wrong["Message"]);
        // The unknown student 569 still gets Success, yet nothing is written for school 560.
        Assert.Equal("Success", (string)ServiceFixture.Post("FeeDepositByMob", Deposit(569, 560, "100", "0", 1))["Status"]);
        Assert.Empty(Rows("SELECT * FROM FEE_DepositMaster WHERE CLGID = 560"));
        Assert.Empty(Rows("SELECT * FROM NEW_FeeDepositReceipts WHERE ClgId = 560"));
        // The failed call left Hari's head untouched, at 0.00 received.
        Assert.Equal("0.00", Rows("SELECT FREC_AMT FROM FEE_DETAILS_STUDENTS WHERE StudentId = 561").Single());
        Assert.Empty(SmsTo(561).Concat(SmsTo(569)));
    }

    // FeeDepositByMobPTA ----------------------------------------------------------------------------

    [Fact]
    public void FeeDepositByMobPtaNumbersTheReceiptsOfTheSchoolAndSendsTheSms()
    {
        School(570);
        Student(571, 570, "Indu");
        Student(572, 570, "Jai");
        Student(573, 570, "Kiran");
        SignedInParent(573);

        // Each PTA deposit at school 570 takes the next receipt number, 1, 2 and 3, whichever
        // student it is for.
        JToken answer = ServiceFixture.Post("FeeDepositByMobPTA", PtaDeposit(571, 570, "150", 1));
        Assert.Equal("Success|Update Successfully", (string)answer["Status"] + "|" + (string)answer["Message"]);
        ServiceFixture.Post("FeeDepositByMobPTA", PtaDeposit(572, 570, "75", 0));
        ServiceFixture.Post("FeeDepositByMobPTA", PtaDeposit(573, 570, "60", 1));

        // Remark, deposit_by and deposit_by_roll come from the body, and deposit_type is stored as
        // CASH; rows are read in insertion order by id.
        Assert.Equal(new[] { "1|571|150.00|PTA|CASH|570|Teacher", "2|572|75.00|PTA|CASH|570|Teacher", "3|573|60.00|PTA|CASH|570|Teacher" },
            Rows("SELECT RecieptNo, StudentId, PTA_Fee, deposit_remark, deposit_type, deposit_by, deposit_by_roll FROM StudentPTAFeeDeposit WHERE clgId = 570 ORDER BY id"));
        // The PTA SMS gives the amount with two decimals, 150.00, and the balance as 0.
        string text = Thanks + "150.00 शेष धनराशी रु० 0, Indu, ADD- Lane 570, . ESCHOOL Regard.-FS570";
        Assert.Equal(text, (string)SmsTo(571).Single()["text"]);
        Assert.Contains("&text=" + text + "&", Rows("SELECT Message FROM SmsSend WHERE MobileNo = @p0 AND Status = 'Send'", Mobile(571)).Single());
        Assert.Empty(SmsTo(572));
        // With send_sms 0 the message is logged as Spam and nothing is sent.
        Assert.Contains(Thanks + "75.00 शेष", Rows("SELECT Message FROM SmsSend WHERE MobileNo = @p0 AND Status = 'Spam'", Mobile(572)).Single());
        // Kiran's parent is signed in, so the text goes to Notifications and the gateway gets
        // nothing.
        Assert.Equal(Thanks + "60.00 शेष धनराशी रु० 0, Kiran, ADD- Lane 570, . ESCHOOL Regard.-FS570", Rows("SELECT message FROM Notifications WHERE StudentId = 573").Single());
        Assert.Empty(SmsTo(573));
    }

    [Fact]
    public void FeeDepositByMobPtaFailsForAnAmountThatIsNoNumber()
    {
        School(580);
        Student(581, 580, "Lata");

        JToken answer = ServiceFixture.Post("FeeDepositByMobPTA", PtaDeposit(581, 580, "fifty", 1));

        // A non-numeric amount answers Faild and leaves no deposit row and no SMS.
        Assert.Equal("Faild", (string)answer["Status"]);
        Assert.Empty(Rows("SELECT * FROM StudentPTAFeeDeposit WHERE clgId = 580"));
        Assert.Empty(SmsTo(581));
    }

    // GetFeeDepositDetailsForReceipt and GetFeeDepositDetailsForReceiptGroup --------------------------

    [Fact]
    public void ReceiptsShowTheLatestDepositOfTheStudentAndOfEachStudentOfTheGroup()
    {
        School(590);
        Student(591, 590, "Mira", "G590");
        Student(592, 590, "Anil", "G590");
        Student(593, 590, "Noor", "G590");
        Student(594, 590, "Om", "G599");
        Fees(591, new object[] { 591, "Tuition", 1, 600m, 1, 0m }, new object[] { 592, "Exam", 2, 200m, 1, 0m });
        // Four receipts for school 590: Mira has 1 and 3, Anil has 2, and Om, in group G599, has
        // 4; Noor has none.
        ServiceFixture.Sql("INSERT INTO FEE_DepositMaster (RECIPTNO, STUDENTID, SWFID, FEEAMOUNT, PAYAMOUNT, AMTINWORD, DATE, CLGID, BALAMOUNT, Remark, Adjment, PaymentType) VALUES"
            + " (1, 591, 591, 800, 100, 'ONE HUNDRED  RUPEES ONLY/-', '2026-04-01', 590, 700, 'first', 0, 'Cash'),"
            + " (2, 592, 592, 300, 300, 'THREE HUNDRED  RUPEES ONLY/-', '2026-04-05', 590, 0, 'all', 0, 'Cash'),"
            + " (3, 591, 591, 700, 550, 'SIX HUNDRED RUPEES ONLY/-', '2026-05-10', 590, 100, 'second', 50, 'Online'),"
            + " (4, 594, 594, 90, 90, 'NINETY RUPEES ONLY/-', '2026-05-11', 590, 0, 'other group', 0, 'Cash')");
        // The last detail row is on receipt 3 but belongs to school 599, so it must not appear on
        // Mira's slip.
        ServiceFixture.Sql("INSERT INTO Fee_DepositDetails (RECIPTNO, FDID, SWFID, RECIVEDAMT, ADJAMT, BALAMT, CLGID, FeeType) VALUES"
            + " (1, 591, 591, 100, 0, 500, 590, 'Tuition'), (3, 591, 591, 450, 50, 0, 590, 'Tuition'), (3, 592, 591, 100, 0, 100, 590, 'Exam'), (3, 599, 599, 5, 0, 0, 599, 'Other school')");

        JToken receipt = ServiceFixture.Get("GetFeeDepositDetailsForReceipt/StudentId=591");
        // Mira's newest deposit is receipt 3, dated 10-May-2026. FeeAmount 700, the deposit of
        // 550, the discount of 50 and the balance of 100 come from that master row, and roll no 91
        // from id 591.
        Assert.Equal("3|10-May-2026|Mira|Father of Mira|91|V-GEN|A|Fee School 590|SIX HUNDRED RUPEES ONLY/-|800.00|700.00|550.00|50.00|100.00|Online|second",
            string.Join("|", new[] { "ReceiptNo", "ReceiptDate", "StudentName", "FatherName", "RollNo", "ClassName", "SectionName", "SchoolName", "AmountInWords",
                "TotalFee", "FeeAmount", "DepositAmount", "DiscountAmount", "BalanceAmount", "PaymentType", "Remark" }.Select(k => (string)receipt[k])));
        // Slip lines are numbered from 1 and hold only school 590's rows of receipt 3.
        Assert.Equal(new[] { "1 Tuition 450.00 50.00 0.00", "2 Exam 100.00 0.00 100.00" },
            receipt["feeSlipDetails"].Select(d => string.Join(" ", new[] { "Sno", "FeeType", "RecAmount", "AdjAmount", "BalAmount" }.Select(k => (string)d[k]))));
        // Noor has no deposit, so her receipt object has null fields.
        Assert.Null((string)ServiceFixture.Get("GetFeeDepositDetailsForReceipt/StudentId=593")["ReceiptNo"]);

        JArray group = (JArray)ServiceFixture.Get("GetFeeDepositDetailsForReceiptGroup/SchoolId=590,GroupCode=G590");
        // The group lists each member's newest receipt, Anil's 2 and Mira's 3. Noor, who has no
        // deposit, and Om, who is in another group, are absent.
        Assert.Equal(new[] { "592 Anil 2 300.00 all", "591 Mira 3 550.00 second" },
            group.Select(r => string.Join(" ", new[] { "StudentId", "StudentName", "ReceiptNo", "DepositAmount", "Remark" }.Select(k => (string)r[k]))));
        // Group receipts carry an empty feeSlipDetails array.
        Assert.All(group, r => Assert.Empty(r["feeSlipDetails"]));
        // An unknown group gives an empty array.
        Assert.Empty((JArray)ServiceFixture.Get("GetFeeDepositDetailsForReceiptGroup/SchoolId=590,GroupCode=G598"));
    }
}
