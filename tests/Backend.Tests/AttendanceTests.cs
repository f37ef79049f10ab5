/*
 * Tests the attendance endpoints of a running service, using ServiceFixture to seed the database
 * with SQL, call GET and POST routes, and read back both the JSON answers and the stored rows.
 * Each test first builds its own school with School and, for teachers, Staff, so the calls that
 * follow find classes, sections, permissions and departments keyed by that school's number.
 * Student tests cover the month view, self-marking, class posting with SMS and app notifications,
 * the teacher's list and the monthly register. Teacher tests cover bulk posting, corrections,
 * repeats and self-marking with a photo and location. The SMS log is shared by all tests, so a
 * test counts it before posting and inspects only the messages added afterwards.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Student attendance and teacher attendance through the running service. Each test
/// uses its own school (ClgId 300-313), whose id is also its class, section and department;
/// students are 320-333, staff 360-363.
/// </summary>
[Collection("Service")]
public class AttendanceTests
{
    /// <summary>A school with class and section "clg", a teacher clg allowed to see them, a
    /// department clg and the given students (id, roll no, name, mobile).</summary>
    static void School(int clg, params object[][] students)
    {
        // Parameters bind in order as @p0, @p1 and so on. The school number becomes the ClgId, and
        // "S" plus the number becomes Clg_Code, which later shows up as LogBy. The "SCH" short
        // name appears at the end of the SMS text.
        ServiceFixture.Sql("INSERT INTO tbl_college (ClgId, Clg_Code, Clg_Name, shortname) VALUES (@p0, @p1, @p2, @p3)", clg, "S" + clg, "School " + clg, "SCH" + clg);
        ServiceFixture.Sql("INSERT INTO MasterClass (Class_Code, Class_Name) VALUES (@p0, 'Fifth')", clg);
        ServiceFixture.Sql("INSERT INTO MasterStream (Stre_Code, Stre_Name) VALUES (@p0, 'General')", clg);
        // The class-stream code is the school number as a string, and both the permission row and
        // each student's MCSID point to this code. That is why students and permissions use
        // clg.ToString() while the class and stream use the int.
        ServiceFixture.Sql("INSERT INTO Master_Class_Stream (Class_Stre_Code, Class_Code, Stre_Code) VALUES (@p0, @p1, @p1)", clg.ToString(), clg);
        // Login clg with role TEACHER may see section clg of this class. GetAttendance with
        // LoginId equal to the school number therefore lists the students, while any other login
        // gets an empty list.
        ServiceFixture.Sql("INSERT INTO MOBILE_APP_CLASS_SECTION_PERMISSION (ClgId, LoginId, LoginRole, MCSID, SectionID) VALUES (@p0, @p0, 'TEACHER', @p1, @p0)", clg, clg.ToString());
        // Staff rows use this department id, which is what PostTeacherAttendanceSelf later stores
        // as Deptid.
        ServiceFixture.Sql("INSERT INTO Department (DepartmentID, DepartmentName, ClgId) VALUES (@p0, 'TEACHER', @p0)", clg);
        // Each student array is read positionally as id, roll no, name and mobile. Every student
        // goes into section clg with DeActivate 'P', and the tests treat that value as an active
        // student.
        foreach (object[] s in students)
            ServiceFixture.Sql("INSERT INTO Student (StudentId, ClgId, MCSID, Section, ScholarNo, Roll_No, Student_name, Fathers_Name, Contact_No, DeActivate, LogBy) VALUES (@p0, @p1, @p2, @p1, @p3, @p4, @p5, 'Father', @p6, 'P', 'admin')",
                s[0], clg, clg.ToString(), "SC" + s[0], s[1], s[2], s[3]);
    }

    static void Staff(int clg, int staffId, string name)
    {
        // The Department column is set to clg, so every staff member belongs to the single
        // department that School creates.
        ServiceFixture.Sql("INSERT INTO Employee (StaffID, ClgId, StaffName, FatherName, MobileNo, Department) VALUES (@p0, @p1, @p2, 'Father', '9830000099', @p1)", staffId, clg, name);
    }

    // ---- Student attendance ----

    [Fact]
    public void StudentMonthListsEveryDayWithItsStatusOrH()
    {
        School(300, new object[] { 320, "1", "Asha", "9830000001" });
        // Two Morning rows on the fifth and sixth of the month. In the zero-based day list they
        // land at indices 4 and 5.
        ServiceFixture.Sql("INSERT INTO Attendance (Class, StudentId, ClgId, AttendanceDate, Status, type) VALUES ('300', 320, 300, '2024-02-05 09:10:00', 'P', 'Morning'), ('300', 320, 300, '2024-02-06 09:10:00', 'A', 'Morning')");

        JArray days = (JArray)ServiceFixture.Get("GETALLSTUDENTATTENDANCE/SchoolId=300,Year=2024,Month=2,StudentId=320");

        // The month has 29 entries, one per calendar day of a leap-year February. A day with no
        // attendance row reports Type "H".
        Assert.Equal(29, days.Count);
        Assert.Equal("2024-02-01", (string)days[0]["AttendanceDate"]);
        Assert.Equal("H", (string)days[0]["Type"]);
        Assert.Equal("P", (string)days[4]["Type"]);
        Assert.Equal("A", (string)days[5]["Type"]);
        Assert.Equal("2024-02-29", (string)days[28]["AttendanceDate"]);
        // SNo is the 1-based day number returned as a string, so the last of 29 days has SNo "29".
        Assert.Equal("29", (string)days[28]["SNo"]);

        // A student with no rows at all still gets a full month, with every day marked "H".
        JArray unknown = (JArray)ServiceFixture.Get("GETALLSTUDENTATTENDANCE/SchoolId=300,Year=2024,Month=2,StudentId=399");
        Assert.True(unknown.All(d => (string)d["Type"] == "H"));
    }

    [Fact]
    public void StudentMarksHimselfPresentOnceADay()
    {
        School(301, new object[] { 321, "1", "Bina", "9830000002" });

        // The request carries only the student id. Class, school and the current date come from
        // the service, and the second call on the same day updates the existing row instead of
        // adding a new one.
        JToken first = ServiceFixture.Post("Post_Stu_ATTENDANCE", new { StudentId = "321" });
        JToken second = ServiceFixture.Post("Post_Stu_ATTENDANCE", new { StudentId = "321" });

        Assert.Equal("Success", (string)first["Status"]);
        Assert.Equal("Attendace Update Successfully", (string)second["Message"]);
        DataTable rows = ServiceFixture.Sql("SELECT Class, Date, AttendanceDate, Status, ClgId, LogBy, LogType, type FROM Attendance WHERE StudentId = 321");
        // After two posts there is still one row, which confirms that the second call updated the
        // row rather than inserting.
        Assert.Equal(1, rows.Rows.Count);
        Assert.Equal("301", rows.Rows[0]["Class"]);
        Assert.Equal(DateTime.Today, rows.Rows[0]["Date"]);
        Assert.Equal("P", rows.Rows[0]["Status"]);
        Assert.Equal("admin", rows.Rows[0]["LogBy"]);
        Assert.Equal("Morning", rows.Rows[0]["type"]);

        // A student id that does not exist yields a null Status rather than a failure string.
        JToken unknown = ServiceFixture.Post("Post_Stu_ATTENDANCE", new { StudentId = "399" });
        Assert.Equal(JTokenType.Null, unknown["Status"].Type);
    }

    [Fact]
    public void TeacherPostsClassAttendanceAndParentsGetSms()
    {
        School(302, new object[] { 322, "1", "Chetan", "9830000003" }, new object[] { 323, "2", "Divya", "9830000004" });
        ServiceFixture.Sql("INSERT INTO SMSSendActive (SMSCODE, Status, ClgID) VALUES (102, 1, 302)");
        // The SMS log is shared by all tests, so only messages after this count belong to the post
        // below.
        int before = ServiceFixture.Sms().Count;

        JToken answer = ServiceFixture.Post("PostAttendance", new
        {
            SchoolId = "302", AttendanceDate = "05/03/2024 09:15:00", Type = "Morning", SMSLanguage = "English", SMSTo = "BOTH", NotificationTo = "",
            AttendanceData = new[]
            {
                new { ClassId = "302", ClassName = "Fifth", StudentId = "322", StudentName = "Chetan", Mobile = "9830000003", IsPresent = true, Type = "P" },
                new { ClassId = "302", ClassName = "Fifth", StudentId = "323", StudentName = "Divya", Mobile = "9830000004", IsPresent = false, Type = "A" },
            }
        });

        Assert.Equal("Sucess", (string)answer["Status"]);
        DataTable rows = ServiceFixture.Sql("SELECT StudentId, Status, AttendanceDate, ClgId, type FROM Attendance WHERE ClgId = 302 ORDER BY StudentId");
        Assert.Equal(2, rows.Rows.Count);
        Assert.Equal("P", rows.Rows[0]["Status"]);
        Assert.Equal("A", rows.Rows[1]["Status"]);
        Assert.Equal(new DateTime(2024, 3, 5, 9, 15, 0), rows.Rows[1]["AttendanceDate"]);
        var sms = ServiceFixture.Sms().Skip(before).ToList();
        // Both students' parents get one message each, the absent one naming the student, class
        // and school short name. Each message is also logged in SmsSend with Type
        // AttendanceSendSMS.
        Assert.Equal(2, sms.Count);
        Assert.Contains(sms, m => (string)m["number"] == "9830000004" && ((string)m["text"]).Contains("Divya of Class Fifth is absent today. EVLETOR-SCH302"));
        Assert.Contains(sms, m => (string)m["number"] == "9830000003" && ((string)m["text"]).Contains("is Present today"));
        Assert.Equal(2, ServiceFixture.Sql("SELECT * FROM SmsSend WHERE clgid = 302 AND Type = 'AttendanceSendSMS'").Rows.Count);

        // The GET route takes comma-separated name=value pairs, with AttendanceDate as yyyyMMdd.
        // OrderBy=Roll puts roll no 1 first.
        JToken list = ServiceFixture.Get("GetAttendance/SchoolId=302,LoginId=302,LoginRole=TEACHER,ClassID=302,Section=302,AttendanceDate=20240305,Type=Morning,OrderBy=Roll");
        JArray data = (JArray)list["AttendanceData"];
        Assert.Equal(2, data.Count);
        // A present student's name comes back with the marking time in HH:mm appended in brackets.
        Assert.Equal("Chetan (09:15)", (string)data[0]["StudentName"]);
        Assert.True((bool)data[0]["IsPresent"]);
        Assert.False((bool)data[1]["IsPresent"]);
        Assert.Equal("A", (string)data[1]["Type"]);
        // ClassID "0" and a bare "," both select every class. In both cases the absent student
        // keeps IsPresent false and Type "A".
        foreach (string allClasses in new[] { "0", "," })
        {
            JArray all = (JArray)ServiceFixture.Get("GetAttendance/SchoolId=302,LoginId=302,LoginRole=TEACHER,ClassID=" + allClasses + ",Section=302,AttendanceDate=20240305,Type=Morning,OrderBy=Roll")["AttendanceData"];
            Assert.False((bool)all[1]["IsPresent"]);
            Assert.Equal("A", (string)all[1]["Type"]);
        }

        // An empty AttendanceData with a date that is not day-first is rejected with "Faild".
        JToken bad = ServiceFixture.Post("PostAttendance", new { SchoolId = "302", AttendanceDate = "2024-03-05", Type = "Morning", AttendanceData = new object[0] });
        Assert.Equal("Faild", (string)bad["Status"]);
        var row = new[] { new { ClassId = "302", ClassName = "Fifth", StudentId = "322", StudentName = "Chetan", Mobile = "9830000003", IsPresent = true, Type = "P" } };
        // An unknown school and a request without SMSLanguage each fail the whole post, even
        // though the row itself is valid.
        JToken unknownSchool = ServiceFixture.Post("PostAttendance", new { SchoolId = "399", AttendanceDate = "05/03/2024 09:15:00", Type = "Morning", SMSLanguage = "English", SMSTo = "", NotificationTo = "", AttendanceData = row });
        JToken noLanguage = ServiceFixture.Post("PostAttendance", new { SchoolId = "302", AttendanceDate = "05/03/2024 09:15:00", Type = "Morning", SMSTo = "", NotificationTo = "", AttendanceData = row });
        Assert.Equal("Faild", (string)unknownSchool["Status"]);
        Assert.Equal("Faild", (string)noLanguage["Status"]);
    }

    [Fact]
    public void EveningPostAndMorningCorrectionKeepOneRowPerStudentAndSession()
    {
        School(313, new object[] { 333, "1", "Esha", "9830000013" });
        Func<string, bool, JToken> post = (type, present) => ServiceFixture.Post("PostAttendance", new
        {
            SchoolId = "313", AttendanceDate = "06/03/2024 09:15:00", Type = type, SMSLanguage = "English", SMSTo = "", NotificationTo = "",
            AttendanceData = new[] { new { ClassId = "313", ClassName = "Fifth", StudentId = "333", StudentName = "Esha", Mobile = "9830000013", IsPresent = present, Type = "A" } }
        });

        // Posting Morning present, then Evening present, then Morning absent should leave two
        // rows: the Evening row, and the Morning row corrected in place.
        Assert.Equal("Sucess", (string)post("Morning", true)["Status"]);
        Assert.Equal("Sucess", (string)post("Evening", true)["Status"]);
        Assert.Equal("Sucess", (string)post("Morning", false)["Status"]);
        // Sorting by type puts Evening before Morning, so the expected order is "Evening P" then
        // "Morning A".
        Assert.Equal(new[] { "Evening P", "Morning A" }, ServiceFixture.Sql("SELECT type + ' ' + Status FROM Attendance WHERE StudentId = 333 ORDER BY type").Rows.Cast<DataRow>().Select(r => (string)r[0]));
    }

    [Fact]
    public void HindiSmsGoesOnlyToAbsentParentsWithoutTheApp()
    {
        School(304, new object[] { 326, "1", "Gopal", "9830000007" }, new object[] { 327, "2", "Hema", "9830000008" }, new object[] { 328, "3", "Isha", "9830000009" });
        ServiceFixture.Sql("INSERT INTO SMSSendActive (SMSCODE, Status, ClgID) VALUES (102, 1, 304)");
        // A tblLogin row whose UserName equals the second student's mobile, with an FCM key, marks
        // that parent as an app user. That parent gets an app notification instead of an SMS.
        ServiceFixture.Sql("INSERT INTO tblLogin (UserName, Password, ClgId, FcmKey) VALUES ('9830000008', 'x', 304, 'fcm-304')");
        int before = ServiceFixture.Sms().Count;

        // SMSTo "ABSENT" limits texts to students who are not present. The second row has
        // IsPresent false with Type "L", and the third is present with an empty Type.
        JToken answer = ServiceFixture.Post("PostAttendance", new
        {
            SchoolId = "304", AttendanceDate = "07/03/2024 13:05:00", Type = "Evening", SMSLanguage = "Hindi", SMSTo = "ABSENT", NotificationTo = "",
            AttendanceData = new[]
            {
                new { ClassId = "304", ClassName = "Fifth", StudentId = "326", StudentName = "Gopal", Mobile = "9830000007", IsPresent = false, Type = "A" },
                new { ClassId = "304", ClassName = "Fifth", StudentId = "327", StudentName = "Hema", Mobile = "9830000008", IsPresent = false, Type = "L" },
                new { ClassId = "304", ClassName = "Fifth", StudentId = "328", StudentName = "Isha", Mobile = "9830000009", IsPresent = true, Type = "" },
            }
        });

        Assert.Equal("Update Sucessfully!", (string)answer["Message"]);
        DataTable evening = ServiceFixture.Sql("SELECT StudentId, Status, Date, Time, LogBy FROM Attendance WHERE ClgId = 304 AND type = 'Evening' ORDER BY StudentId");
        // Statuses come back as A, L and P. The absent rows keep their sent Type, and the present
        // row with an empty Type is stored as "P".
        Assert.Equal(new[] { "A", "L", "P" }, evening.Rows.Cast<DataRow>().Select(r => (string)r["Status"]).ToArray());
        // Date holds today rather than the posted day, and Time is the posted time on a 12-hour
        // clock, so 13:05 becomes "01:05 PM". LogBy is the school's Clg_Code.
        Assert.Equal(DateTime.Today, evening.Rows[0]["Date"]);
        Assert.Equal("01:05 PM", evening.Rows[0]["Time"]);
        Assert.Equal("S304", evening.Rows[0]["LogBy"]);
        var sms = ServiceFixture.Sms().Skip(before).ToList();
        // Exactly one SMS goes out. It reaches the absent student whose parent has no app login,
        // because the on-leave student's parent is notified through the app and the present
        // student gets nothing under "ABSENT".
        Assert.Single(sms);
        Assert.Equal("9830000007", (string)sms[0]["number"]);
        // The Hindi text carries today's date in dd-MMM-yyyy, not the posted date, and ends with
        // the school short name.
        Assert.Equal("प्रिय अभिभावक, आपका बच्चा Gopal कक्षा - Fifth आज " + DateTime.Now.ToString("dd-MMM-yyyy") + " को स्कूल में उपस्थित नहीं है | Regards-SCH304", (string)sms[0]["text"]);
        DataTable notified = ServiceFixture.Sql("SELECT StudentId, Contact_No, MCSID FROM Notifications WHERE ClgId = 304");
        Assert.Equal(1, notified.Rows.Count);
        Assert.Equal(327, notified.Rows[0]["StudentId"]);
        Assert.Equal("9830000007", ServiceFixture.Sql("SELECT MobileNo FROM SmsSend WHERE clgid = 304").Rows.Cast<DataRow>().Single()["MobileNo"]);

        // With SMS switched off for the school, even SMSTo "BOTH" sends nothing, yet the post
        // still succeeds.
        ServiceFixture.Sql("UPDATE SMSSendActive SET Status = 0 WHERE ClgID = 304");
        before = ServiceFixture.Sms().Count;
        answer = ServiceFixture.Post("PostAttendance", new
        {
            SchoolId = "304", AttendanceDate = "08/03/2024 13:05:00", Type = "Evening", SMSLanguage = "English", SMSTo = "BOTH", NotificationTo = "",
            AttendanceData = new[] { new { ClassId = "304", ClassName = "Fifth", StudentId = "326", StudentName = "Gopal", Mobile = "9830000007", IsPresent = true, Type = "" } }
        });
        Assert.Equal("Sucess", (string)answer["Status"]);
        Assert.Equal(before, ServiceFixture.Sms().Count);
    }

    [Fact]
    public void AttendanceListKeepsToTheTeachersSectionsAndActiveStudents()
    {
        // Roll numbers are given out of name order so that OrderBy=Name can be told apart from
        // ordering by roll.
        School(305, new object[] { 329, "2", "Zubin", "9830000010" }, new object[] { 330, "1", "Anu", "9830000011" }, new object[] { 331, "3", "Left", "9830000012" });
        ServiceFixture.Sql("INSERT INTO MyVillage (VillAutoID, VillName) VALUES (305, 'Rampur')");
        ServiceFixture.Sql("UPDATE Student SET VillAutoID = 305 WHERE StudentId = 329");
        ServiceFixture.Sql("UPDATE Student SET DeActivate = 'A' WHERE StudentId = 331");
        ServiceFixture.Sql("INSERT INTO Student (StudentId, ClgId, MCSID, Section, Roll_No, Student_name, DeActivate) VALUES (332, 305, '305', 306, '4', 'Other', 'P')");
        ServiceFixture.Sql("INSERT INTO Attendance (Class, StudentId, ClgId, AttendanceDate, Status, type) VALUES ('305', 329, 305, '2024-03-05 08:40:00', 'L', 'Morning'), ('305', 330, 305, '2024-03-05 08:45:00', 'P', 'Evening')");

        JToken byName = ServiceFixture.Get("GetAttendance/SchoolId=305,LoginId=305,LoginRole=TEACHER,ClassID=305,Section=305,AttendanceDate=20240305,Type=Morning,OrderBy=Name");
        // LoginId 399 holds no section permission, so its list is empty.
        JToken other = ServiceFixture.Get("GetAttendance/SchoolId=305,LoginId=399,LoginRole=TEACHER,ClassID=305,Section=305,AttendanceDate=20240305,Type=Morning,OrderBy=Name");

        JArray data = (JArray)byName["AttendanceData"];
        Assert.Equal(new[] { "Anu", "Zubin" }, data.Select(d => (string)d["StudentName"]).ToArray());
        Assert.True((bool)data[0]["IsPresent"]);
        Assert.Equal("P", (string)data[0]["Type"]);
        Assert.False((bool)data[1]["IsPresent"]);
        Assert.Equal("L", (string)data[1]["Type"]);
        Assert.Equal("Rampur", (string)data[1]["Village"]);
        Assert.Equal("School 305", (string)byName["SchoolName"]);
        // The answer echoes the requested day at midnight, formatted as yyyy-MM-dd HH:mm:ss.
        Assert.Equal("2024-03-05 00:00:00", (string)byName["AttendanceDate"]);
        Assert.Empty((JArray)other["AttendanceData"]);
    }

    [Fact]
    public void RegisterCountsTheMonthPerStudent()
    {
        School(303, new object[] { 324, "2", "Esha", "9830000005" }, new object[] { 325, "1", "Farid", "9830000006" });
        ServiceFixture.Sql("INSERT INTO Attendance (Class, StudentId, ClgId, AttendanceDate, Status, type) VALUES ('303', 324, 303, '2024-03-01 09:00:00', 'P', 'Morning'), ('303', 324, 303, '2024-03-04 09:00:00', 'A', 'Morning'), ('303', 325, 303, '2024-03-04 09:00:00', 'L', 'Morning'), ('303', 325, 303, '2024-04-01 09:00:00', 'P', 'Morning')");

        // The register route returns a JSON string rather than an object, so it is parsed
        // separately. Any day in a month selects that whole month, which leaves out the row from
        // the following month.
        string text = (string)ServiceFixture.Get("GetAttendanceRegisterStudent/SchoolId=303,ClassID=303,Section=0,AttendanceDate=20240315,UserId=303");
        JArray rows = JArray.Parse(text);

        Assert.Equal(2, rows.Count);
        // Rows are in roll-number order, so roll no 1 comes first. Each day of the month is a D
        // column holding that day's status.
        Assert.Equal("Farid", (string)rows[0]["Student_name"]);
        Assert.Equal("L", (string)rows[0]["D4"]);
        // Present counts only "P", so a student whose single mark is "L" has Present 0.
        Assert.Equal(0, (int)rows[0]["Present"]);
        Assert.Equal("P", (string)rows[1]["D1"]);
        Assert.Equal("A", (string)rows[1]["D4"]);
        Assert.Equal(1, (int)rows[1]["Present"]);
        Assert.Equal(1, (int)rows[1]["Absent"]);

        // A non-numeric UserId returns the parameter-conversion error as text instead of a
        // register.
        string bad = (string)ServiceFixture.Get("GetAttendanceRegisterStudent/SchoolId=303,ClassID=303,Section=0,AttendanceDate=20240315,UserId=abc");
        Assert.StartsWith("Failed to convert parameter value", bad);
    }

    // ---- Teacher attendance ----

    [Fact]
    public void SchoolPostsTeacherAttendanceAndReadsItBack()
    {
        // No students are needed here. The school still supplies the department that both staff
        // members belong to.
        School(310);
        Staff(310, 360, "Gita");
        Staff(310, 361, "Hari");
        // Teacher posts use the same day-first format, here pinned to today so the readback can
        // ask for today's date.
        string today = DateTime.Today.ToString("dd/MM/yyyy") + " 10:00:00";

        JToken answer = ServiceFixture.Post("PostTeacherAttendance", new
        {
            SchoolId = "310", AttendanceDate = today,
            AttendanceData = new[]
            {
                new { DepartmentId = "310", TeacherId = "360", IsPresent = true, Type = "P" },
                new { DepartmentId = "310", TeacherId = "361", IsPresent = false, Type = "A" },
            }
        });

        Assert.Equal("Sucess", (string)answer["Status"]);
        DataTable rows = ServiceFixture.Sql("SELECT Staffid, Deptid, AtDate, Status, LogBy, Logtype, type FROM EmpAttandance WHERE ClgId = 310 ORDER BY Staffid");
        Assert.Equal(2, rows.Rows.Count);
        Assert.Equal("P", rows.Rows[0]["Status"]);
        Assert.Equal("A", rows.Rows[1]["Status"]);
        Assert.Equal(DateTime.Today, rows.Rows[0]["AtDate"]);
        // LogBy is the school's Clg_Code, just as for student posts.
        Assert.Equal("S310", rows.Rows[0]["LogBy"]);

        JToken list = ServiceFixture.Get("GetTeacherAttendance/SchoolId=310,LoginId=310,LoginRole=SCHOOL,DepartmentID=310,AttendanceDate=" + DateTime.Today.ToString("yyyyMMdd") + ",OrderBy=Name");
        JArray data = (JArray)list["AttendanceData"];
        Assert.Equal(2, data.Count);
        // The present teacher's name carries the marking time in brackets, while the absent
        // teacher's name comes back unchanged.
        Assert.StartsWith("Gita (", (string)data[0]["TeacherName"]);
        Assert.True((bool)data[0]["IsPresent"]);
        Assert.Equal("P", (string)data[0]["Type"]);
        Assert.Equal("Hari", (string)data[1]["TeacherName"]);
        Assert.False((bool)data[1]["IsPresent"]);
        Assert.Equal("A", (string)data[1]["Type"]);
        // DepartmentID "0" and "," both select every department, and the absent teacher stays
        // absent in both cases.
        foreach (string allDepartments in new[] { "0", "," })
        {
            JArray all = (JArray)ServiceFixture.Get("GetTeacherAttendance/SchoolId=310,LoginId=310,LoginRole=SCHOOL,DepartmentID=" + allDepartments + ",AttendanceDate=" + DateTime.Today.ToString("yyyyMMdd") + ",OrderBy=Name")["AttendanceData"];
            Assert.False((bool)all[1]["IsPresent"]);
            Assert.Equal("A", (string)all[1]["Type"]);
        }

        // A correction of Hari alone, with Gita sent again unchanged.
        JToken correction = ServiceFixture.Post("PostTeacherAttendance", new { SchoolId = "310", AttendanceDate = today, AttendanceData = new[]
        {
            new { DepartmentId = "310", TeacherId = "360", IsPresent = true, Type = "P" },
            new { DepartmentId = "310", TeacherId = "361", IsPresent = true, Type = "P" },
        } });
        Assert.Equal("Sucess", (string)correction["Status"]);
        // The second post changed only the absent teacher, and that row now reads "P".
        Assert.Equal("P", ServiceFixture.Sql("SELECT Status FROM EmpAttandance WHERE Staffid = 361").Rows[0]["Status"]);

        JToken bad = ServiceFixture.Post("PostTeacherAttendance", new { SchoolId = "310", AttendanceDate = "yesterday", AttendanceData = new object[0] });
        Assert.Equal("Faild", (string)bad["Status"]);
        JToken unknownSchool = ServiceFixture.Post("PostTeacherAttendance", new { SchoolId = "399", AttendanceDate = today, AttendanceData = new[] { new { DepartmentId = "310", TeacherId = "360", IsPresent = true, Type = "P" } } });
        Assert.Equal("Faild", (string)unknownSchool["Status"]);
    }

    [Fact]
    public void TeacherAttendanceForAnotherDayStaysOnThatDayAndRepeatsChangeNothing()
    {
        School(312);
        Staff(312, 363, "Jaya");
        object body = new { SchoolId = "312", AttendanceDate = "05/03/2024 10:00:00", AttendanceData = new[] { new { DepartmentId = "312", TeacherId = "363", IsPresent = false, Type = "L" } } };

        // The same body is posted twice for a day other than today.
        JToken first = ServiceFixture.Post("PostTeacherAttendance", body);
        JToken repeat = ServiceFixture.Post("PostTeacherAttendance", body);

        Assert.Equal("Sucess", (string)first["Status"]);
        // The repeat changes nothing and answers with a null Status.
        Assert.Equal(JTokenType.Null, repeat["Status"].Type);
        DataTable rows = ServiceFixture.Sql("SELECT AtDate, Status FROM EmpAttandance WHERE ClgId = 312");
        Assert.Equal(1, rows.Rows.Count);
        // The row is stored on the posted day, not today, and stays the only row for the school.
        Assert.Equal(new DateTime(2024, 3, 5), rows.Rows[0]["AtDate"]);
        JArray data = (JArray)ServiceFixture.Get("GetTeacherAttendance/SchoolId=312,LoginId=312,LoginRole=SCHOOL,DepartmentID=312,AttendanceDate=20240305,OrderBy=Name")["AttendanceData"];
        Assert.Equal("L", (string)data.Single()["Type"]);
        Assert.False((bool)data.Single()["IsPresent"]);
    }

    [Fact]
    public void TeacherMarksHimselfWithPhotoAndReadsHisRange()
    {
        School(311);
        Staff(311, 362, "Indu");
        // The photo travels in the request as a string, and the service saves it as an image file
        // under the site.
        string photo = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        JToken answer = ServiceFixture.Post("PostTeacherAttendanceSelf", new { TeacherId = "362", SchoolId = "311", photo_url = photo, latitude = "22.71", longitude = "75.85", distance = "12" });
        // A second self-mark on the same day is refused with an "already marked" message, whether
        // or not location fields are sent.
        JToken again = ServiceFixture.Post("PostTeacherAttendanceSelf", new { TeacherId = "362", SchoolId = "311", photo_url = photo });

        Assert.Equal("Attendacne Marked Successfully", (string)answer["Message"]);
        Assert.Equal("Todays Attendacne Already Marked", (string)again["Message"]);
        DataTable rows = ServiceFixture.Sql("SELECT photo_url, Deptid, AtDate, Status, Logtype, latitude, longitude, distance FROM EmpAttandance WHERE ClgId = 311");
        Assert.Equal(1, rows.Rows.Count);
        string url = (string)rows.Rows[0]["photo_url"];
        Assert.StartsWith("/TeacherAttendancePhoto/362_", url);
        Assert.True(System.IO.File.Exists(ServiceFixture.Site + url));
        // Deptid is taken from the employee's Department, because the request carries no
        // department.
        Assert.Equal(311, rows.Rows[0]["Deptid"]);
        Assert.Equal("22.71", rows.Rows[0]["latitude"]);
        Assert.Equal("12", rows.Rows[0]["distance"]);

        // Two extra absences are added, 2 and 10 days back. A range from 3 days back to today
        // takes in today's self-mark and the 2-day-old row, but not the 10-day-old one.
        ServiceFixture.Sql("INSERT INTO EmpAttandance (Staffid, Deptid, AtDate, Ondate, Status, ClgId) VALUES (362, 311, @p0, @p0, 'A', 311), (362, 311, @p1, @p1, 'A', 311)", DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-10));
        string from = DateTime.Today.AddDays(-3).ToString("yyyyMMdd"), to = DateTime.Today.ToString("yyyyMMdd");
        JToken self = ServiceFixture.Get("GetTeacherAttendanceSelf/SchoolId=311,LoginId=362,AttendanceDateFrom=" + from + ",AttendanceDateTo=" + to);
        JArray data = (JArray)self["AttendanceData"];
        // Two entries come back, newest first: today's present mark, then the absence 2 days back,
        // dated in dd-MMM-yyyy hh:mm tt.
        Assert.Equal(2, data.Count);
        Assert.True((bool)data[0]["IsPresent"]);
        Assert.False((bool)data[1]["IsPresent"]);
        Assert.Equal(DateTime.Today.AddDays(-2).ToString("dd-MMM-yyyy hh:mm tt"), (string)data[1]["AttendanceDate"]);
        // The self-mark entry returns the same photo path and the location fields that were stored
        // with it.
        Assert.Equal(url, (string)data[0]["photo_url"]);
        Assert.Equal("75.85", (string)data[0]["longitude"]);
        Assert.Equal("School 311", (string)self["SchoolName"]);
    }
}
