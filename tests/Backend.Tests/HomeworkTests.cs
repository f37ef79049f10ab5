/*
 * Exercises the homework, assignment and diary endpoints of the running service end to end. A
 * static constructor seeds two schools, their classes, sections, subjects and students. Each test
 * then posts through PostWithHeaders or calls ServiceFixture.Get or Post, and checks the rows
 * through ServiceFixture.Sql and the image files under Site. Each test works on its own dates, and
 * the readers filter on those dates and on schools 400 and 401, so tests sharing these seeded ids
 * do not see each other's rows. A new test needs a date no other test uses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Homework, assignments and diary through the running service. School 400
/// (code "400", homework visible at once) and school 401 (code "401", no by-pass row); classes
/// "401" (sections 411, 412) and "402" (section 413); subject code M400 (ids 421 in 401, 422 in
/// 402) and E400 (423 in 401); students 441 (401/411), 442 (401/412), 443 (402/413).
/// </summary>
[Collection("Service")]
public class HomeworkTests
{
    /// <summary>
    /// Base64 image payload sent as the homework, assignment and diary picture. Tests compare
    /// images read back against it, either as it stands or with '+' turned into '-' and '/' into
    /// '_'.
    /// </summary>
    const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";
    /// <summary>
    /// Absolute folder prefix for the homework image files. Joined with a subfolder and a row id,
    /// it names the file a test writes or expects.
    /// </summary>
    const string Portal = @"C:\WebSites\SchoolHubPortal\";

    /// <summary>
    /// A static constructor runs once, before the first use of the class, so the seed rows are
    /// inserted once per run and not once per test.
    /// </summary>
    static HomeworkTests()
    {
        // One batch seeds the fixed ids the summary lists. Section rows point at the class-stream
        // codes '401' and '402' through MCSID. Subject code M400 has one id per class, which the
        // fan-out tests depend on. Only school 400 gets a MobileByHomeWork row, which is what
        // makes its homework visible at once.
        ServiceFixture.Sql(@"INSERT INTO tbl_college (ClgId, Clg_Code, Clg_Name) VALUES (400, '400', 'School 400'), (401, '401', 'School 401');
INSERT INTO MobileByHomeWork (ClgId, HWByPass, VHWByPass) VALUES (400, 1, 1);
INSERT INTO Employee (StaffID, ClgId, StaffName, UserName, Password) VALUES (400, 400, 'Teacher 400', '9840000001', 'pw');
INSERT INTO MasterClass (Class_Code, Class_Name) VALUES (401, 'VI'), (402, 'VII');
INSERT INTO MasterStream (Stre_Code, Stre_Name) VALUES (400, 'GEN');
INSERT INTO Master_Class_Stream (Class_Stre_Code, Class_Code, Stre_Code) VALUES ('401', 401, 400), ('402', 402, 400);
INSERT INTO Section (SectionID, SectionName, MCSID, ClgId) VALUES (411, 'A', '401', 400), (412, 'B', '401', 400), (413, 'A', '402', 400);
INSERT INTO SubjectInfo (SubjectId, Sub_Code, SubjectName, MCSID, ClgId) VALUES (421, 'M400', 'Maths', '401', 400),
 (422, 'M400', 'Maths', '402', 400), (423, 'E400', 'English', '401', 400);
INSERT INTO Student (StudentId, ClgId, MCSID, Section, ScholarNo, Roll_No, Student_name, Fathers_Name) VALUES
 (441, 400, '401', 411, 'SC441', '1', 'Asha', 'Ram'), (442, 400, '401', 412, 'SC442', '2', 'Bina', 'Shyam'),
 (443, 400, '402', 413, 'SC443', '3', 'Chetan', 'Mohan')");
    }

    /// <summary>
    /// Path.Combine returns its second argument unchanged when that argument is rooted, as Portal
    /// is on Windows. Portal paths therefore do not land under ServiceFixture.Site, while relative
    /// paths such as "HomeWorkPhoto/..." do.
    /// </summary>
    static string Site(string path) { return Path.Combine(ServiceFixture.Site, path); }

    /// <summary>
    /// Sends a JSON body to a service path with the header set the mobile endpoints read. Only the
    /// password can change per call, and it defaults to "pw", the seeded teacher's password.
    /// </summary>
    static JToken PostWithHeaders(string path, object body, string password = "pw")
    {
        // USER_ID and VERSION come back as row columns in the assertions (USER_ID "9840000001",
        // VERSION "2.1"). Changing them here changes what those tests expect.
        var headers = new Dictionary<string, string> { { "USER_ID", "9840000001" }, { "VERSION", "2.1" }, { "PASSWORD", password }, { "PHONE_NO", "9840000001" } };
        // The body is serialized with JToken.FromObject, so anonymous-type property names become
        // the JSON field names exactly. A null property is sent as JSON null.
        var answer = ServiceFixture.Send("POST", path, Encoding.UTF8.GetBytes(JToken.FromObject(body).ToString()), "application/json", headers);
        // Any status other than 200 fails the test at once, and the message carries the path and
        // the response body.
        Assert.True(answer.Key == 200, path + " answered " + answer.Key + ": " + answer.Value);
        return JToken.Parse(answer.Value);
    }

    /// <summary>
    /// Reads every homework row for one date in the two seeded schools. Ordering by H_W_ID lets
    /// tests index rows in the order they were written, with the last row holding the id the
    /// service reports.
    /// </summary>
    static DataTable Homework(string date)
    {
        // HWDate is compared with the date in yyyy-MM-dd form, while the service is sent
        // dd/MM/yyyy, so "05/01/2026" is expected to be stored as 5 January 2026.
        return ServiceFixture.Sql("SELECT * FROM HomeWork_Class_DateWise WHERE HWDate = @p0 AND SchoolId IN ('400', '401') ORDER BY H_W_ID", date);
    }

    /// <summary>
    /// Builds a SENDASSIGNMENTDATA body. Section and class values can list several codes joined by
    /// "::", and "0" as section means every section. The default text contains an apostrophe so the
    /// stored encoding can be checked, and the default link contains none.
    /// </summary>
    static object Send(string school, string cls, string section, string subject, string date, string text = "Read ch'1", string image = Png, string link = "http://x/1")
    {
        return new { SchoolId = school, ClassID = cls, Section = section, Subject = subject, Type = "Image", Text = text, Hyperlink = link, Base64 = image, HWDate = date };
    }

    // ---- Homework ----

    [Fact]
    public void SendAssignmentDataFansOutOverSectionsAndWritesTheImages()
    {
        // Sections "411::412" in class 401 should give one row per section. The link carries an
        // apostrophe to show that LinkUrl is stored as sent.
        JToken answer = PostWithHeaders("SENDASSIGNMENTDATA", Send("400", "401", "411::412", "421", "05/01/2026", link: "http://x/?q=D'Souza"));

        DataTable rows = Homework("2026-01-05");
        Assert.Equal(2, rows.Rows.Count);
        Assert.Equal("Success", (string)answer["Status"]);
        // With two rows written, the reported Id is that of the last one, rows[1].
        Assert.Equal(rows.Rows[1]["H_W_ID"].ToString(), (string)answer["Id"]);
        Assert.Equal(new[] { 411, 412 }, rows.Rows.Cast<DataRow>().Select(r => (int)r["Section"]));
        foreach (DataRow row in rows.Rows)
        {
            Assert.Equal("400", row["SchoolId"]);
            Assert.Equal(421, row["Subject"]);
            // The apostrophe in "Read ch'1" is stored as "@123", giving "Read ch@1231".
            Assert.Equal("Read ch@1231", row["Text"]);
            Assert.Equal("http://x/?q=D'Souza", row["LinkUrl"]);
            // School 400 has a by-pass row, so Visible is true immediately.
            Assert.Equal(true, row["Visible"]);
            // BaseImage holds "True" rather than the picture, and HFleg 2 marks a row whose
            // picture was written.
            Assert.Equal("True", row["BaseImage"]);
            Assert.Equal(2, row["HFleg"]);
            Assert.Equal("9840000001", row["USER_ID"]);
            // Reading the homework back returns the picture in the URL-safe Base64 alphabet, so
            // the expected value swaps '+' for '-' and '/' for '_'.
            Assert.Equal(Png.Replace('+', '-').Replace('/', '_'), (string)ServiceFixture.Get("GetASSIGNMENTDATA/H_W_ID=" + row["H_W_ID"])["BaseImage"]);
        }
    }

    /// <summary>
    /// Fan-out over several classes by subject code, filtering by a section list, hiding homework
    /// for a school without a by-pass row, and failing for classes that have no students.
    /// </summary>
    [Fact]
    public void SendAssignmentDataFansOutOverClassesBySubjectCode()
    {
        // A teacher's mobile number stands for the school; classes "401::402" with section 0 take
        // every section that has students, each with its own subject id for the code.
        JToken answer = PostWithHeaders("SENDASSIGNMENTDATA", Send("9840000001", "401::402", "0", "M400", "06/01/2026", "Sums", null));
        // A null image gives HFleg 1 on every row below, against 2 when a picture is written.
        Assert.Equal("Success", (string)answer["Status"]);
        DataTable rows = Homework("2026-01-06");
        // The expected triples are sorted, so the assertion does not depend on the order the
        // service writes classes in. Subject 421 resolves for class 401 and 422 for class 402,
        // both from code M400.
        Assert.Equal(new[] { "401/411/421", "401/412/421", "402/413/422" },
            rows.Rows.Cast<DataRow>().Select(r => r["ClassID"] + "/" + r["Section"] + "/" + r["Subject"]).OrderBy(s => s));
        Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal("400", r["SchoolId"]));
        Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal(1, r["HFleg"]));

        // A list of sections keeps only those; school 401 has no by-pass, so its homework is hidden.
        PostWithHeaders("SENDASSIGNMENTDATA", Send("400", "401::402", "412::413", "M400", "07/01/2026", "Sums", link: "http://x/?q=D'Souza"));
        Assert.Equal(new[] { 412, 413 }, Homework("2026-01-07").Rows.Cast<DataRow>().Select(r => (int)r["Section"]).OrderBy(s => s));
        Assert.All(Homework("2026-01-07").Rows.Cast<DataRow>(), r => Assert.Equal("http://x/?q=D'Souza", r["LinkUrl"]));
        PostWithHeaders("SENDASSIGNMENTDATA", Send("401", "401", "411", "421", "08/01/2026", link: "http://x/?q=D'Souza"));
        Assert.Equal(false, Homework("2026-01-08").Rows[0]["Visible"]);
        Assert.Equal("http://x/?q=D'Souza", Homework("2026-01-08").Rows[0]["LinkUrl"]);

        // A class without students gives nothing to insert.
        JToken none = PostWithHeaders("SENDASSIGNMENTDATA", Send("400", "499::498", "0", "M400", "09/01/2026"));
        // The status string is "Faild" as the service spells it, and no row is written for that
        // date.
        Assert.Equal("Faild", (string)none["Status"]);
        Assert.Equal(0, Homework("2026-01-09").Rows.Count);
    }

    /// <summary>
    /// Section "0" expands to every section of the class, and the form-data endpoint writes one row
    /// per section just as the JSON one does.
    /// </summary>
    [Fact]
    public void SendAssignmentDataToSectionZeroAndByFormDataWriteOneRowPerSection()
    {
        Assert.Equal("Success", (string)PostWithHeaders("SENDASSIGNMENTDATA", Send("400", "401", "0", "421", "11/01/2026"))["Status"]);
        Assert.Equal(new[] { 411, 412 }, Homework("2026-01-11").Rows.Cast<DataRow>().Select(r => (int)r["Section"]));

        // This endpoint takes HWDate as yyyy-MM-dd ("2026-01-12"), not the dd/MM/yyyy used by
        // SENDASSIGNMENTDATA.
        Assert.Equal("Success", (string)PostWithHeaders("SENDASSIGNMENTDATABYFORMDATA", Send("400", "401", "411::412", "421", "2026-01-12"))["Status"]);
        Assert.Equal("Success", (string)PostWithHeaders("SENDASSIGNMENTDATABYFORMDATA", Send("400", "402", "0", "422", "2026-01-12"))["Status"]);
        DataTable rows = Homework("2026-01-12");
        // Rows come in id order: the first call writes 411 and 412 of class 401, then section 0 of
        // class 402 expands to its only section, 413.
        Assert.Equal(new[] { "401/411", "401/412", "402/413" }, rows.Rows.Cast<DataRow>().Select(r => r["ClassID"] + "/" + r["Section"]));
        Assert.Equal("Read ch@1231", rows.Rows[2]["Text"]);
        Assert.Equal("2.1", rows.Rows[2]["VERSION"]);
        // The picture is saved as <H_W_ID>.jpg in the Homework folder under Portal.
        Assert.True(File.Exists(Site(Portal + "Homework/" + rows.Rows[2]["H_W_ID"] + ".jpg")));
    }

    /// <summary>
    /// Without text, nothing is stored even though a picture and the other fields are present.
    /// </summary>
    [Fact]
    public void SendAssignmentDataWithoutTextFails()
    {
        JToken answer = PostWithHeaders("SENDASSIGNMENTDATA", Send("400", "401", "411", "421", "10/01/2026", null));
        Assert.Equal("Faild", (string)answer["Status"]);
        Assert.Equal(0, Homework("2026-01-10").Rows.Count);
    }

    /// <summary>
    /// HFleg values {0, 2} show the first row, whose picture could not be decoded, stored with flag
    /// 0, and the next row stored with flag 2. The reported Id belongs to the second row.
    /// </summary>
    [Fact]
    public void SendAssignmentDataWithAPictureThatIsNoBase64IsSavedAndTheNextOneToo()
    {
        // The homework is saved without its picture; the picture left unwritten holds up no later homework.
        Assert.Equal("Success", (string)PostWithHeaders("SENDASSIGNMENTDATA", Send("400", "401", "411", "421", "13/01/2026", image: "not*base64"))["Status"]);
        JToken next = PostWithHeaders("SENDASSIGNMENTDATA", Send("400", "401", "412", "421", "13/01/2026"));
        DataTable rows = Homework("2026-01-13");
        Assert.Equal("Success", (string)next["Status"]);
        Assert.Equal(rows.Rows[1]["H_W_ID"].ToString(), (string)next["Id"]);
        Assert.Equal(new[] { 0, 2 }, rows.Rows.Cast<DataRow>().Select(r => (int)r["HFleg"]));
    }

    static int InsertHomework(string date, int section, int subject, string image = "True")
    {
        return (int)ServiceFixture.Sql(@"INSERT INTO HomeWork_Class_DateWise (SchoolId, ClassID, Section, Subject, Type, Text, LinkUrl, BaseImage, HWDate, Visible, HFleg)
VALUES ('400', '401', @p0, @p1, 'Image', 'It@123s due', 'http://x/2', @p2, @p3, 1, 2); SELECT MAX(H_W_ID) AS Id FROM HomeWork_Class_DateWise", section, subject, image, date).Rows[0]["Id"];
    }

    /// <summary>
    /// GetASSIGNMENTDATA reads plain homework by numeric id, a video lesson by a "V" id, and a live
    /// class by an "L" id. Each case is checked for its own URL and picture.
    /// </summary>
    [Fact]
    public void GetAssignmentDataReadsTheHomeworkAndItsImage()
    {
        int id = InsertHomework("2026-02-01", 411, 421);
        // The file bytes 0xfb 0xff 0xfe encode to "+//+" in standard Base64, and that becomes
        // "-__-" in the URL-safe form expected below.
        File.WriteAllBytes(Site(Portal + "Homework/" + id + ".jpg"), new byte[] { 0xfb, 0xff, 0xfe });
        JToken hw = ServiceFixture.Get("GetASSIGNMENTDATA/H_W_ID=" + id);
        Assert.Equal(id.ToString(), (string)hw["H_W_ID"]);
        Assert.Equal("400", (string)hw["SchoolId"]);
        Assert.Equal("411", (string)hw["Section"]);
        // "It@123s due" is decoded back to "It's due" on read.
        Assert.Equal("It's due", (string)hw["Text"]);
        Assert.Equal("http://x/2", (string)hw["Hyperlink"]);
        // Dates are returned as dd-MMM-yyyy.
        Assert.Equal("01-Feb-2026", (string)hw["HWDate"]);
        Assert.Equal("http://portal.schoolhub.example/Homework/" + id + ".jpg", (string)hw["Url"]);
        Assert.Equal("-__-", (string)hw["BaseImage"]);

        // Without its file the image is the NoDoc picture; a video id reads the upload.
        int missing = InsertHomework("2026-02-01", 411, 421);
        JToken noFile = ServiceFixture.Get("GetASSIGNMENTDATA/H_W_ID=" + missing);
        Assert.Equal("http://portal.schoolhub.example/Homework/NoDoc.png", (string)noFile["Url"]);
        // When the row's image file is absent, the picture returned is the fixture's NoDoc.png
        // placeholder.
        Assert.Equal(ServiceFixture.Placeholder("NoDoc.png"), (string)noFile["BaseImage"]);
        int video = (int)ServiceFixture.Sql(@"INSERT INTO UploadVideoByApp (SchoolId, ClassID, Section, Subject, VHWDate, Title, FileName, FileEXT, Visibility)
VALUES ('400', '401', 411, 421, '2026-02-01', 'Lesson', 'v1.mp4', '.mp4', 1); SELECT MAX(VH_W_ID) AS Id FROM UploadVideoByApp").Rows[0]["Id"];
        JToken v = ServiceFixture.Get("GetASSIGNMENTDATA/H_W_ID=V" + video);
        Assert.Equal("V" + video, (string)v["H_W_ID"]);
        // FileEXT ".mp4" is reported as Type "MP4", and the title fills Text.
        Assert.Equal("MP4", (string)v["Type"]);
        Assert.Equal("Lesson", (string)v["Text"]);
        Assert.Equal("http://portal.schoolhub.example/UploadVideoByApp/v1.mp4", (string)v["Url"]);
        int live = (int)ServiceFixture.Sql(@"INSERT INTO OnlineLiveStream (SchoolId, ClassID, Section, Subject, Live_Class_Date, Title, Stram_Url)
VALUES ('400', '401', 411, 421, '2026-02-01', 'Live maths', 'http://live/1'); SELECT MAX(Live_ID) AS Id FROM OnlineLiveStream").Rows[0]["Id"];
        JToken l = ServiceFixture.Get("GetASSIGNMENTDATA/H_W_ID=L" + live);
        // All five live-class fields are joined into one string, so a single assertion checks them
        // together. The stream URL is returned as Hyperlink.
        Assert.Equal("L" + live + "/Live Class/Live maths/http://live/1/01-Feb-2026", l["H_W_ID"] + "/" + l["Type"] + "/" + l["Text"] + "/" + l["Hyperlink"] + "/" + l["HWDate"]);
        Assert.Equal("http://portal.schoolhub.example/Homework/LiveClass.png", (string)l["Url"]);
        Assert.Equal(ServiceFixture.Placeholder("LiveClass.png"), (string)l["BaseImage"]);
    }

    /// <summary>
    /// An id with no row still answers 200, but with no H_W_ID value.
    /// </summary>
    [Fact]
    public void GetAssignmentDataOfAnUnknownIdIsEmpty()
    {
        JToken hw = ServiceFixture.Get("GetASSIGNMENTDATA/H_W_ID=999999");
        Assert.Null((string)hw["H_W_ID"]);
    }

    /// <summary>
    /// Inserts a submission by copying school, class, section and subject from the homework row,
    /// and returns MAX(StuRet_H_W_ID) as its id. If the homework id matched no row, nothing would
    /// be inserted and the returned id would be an older one.
    /// </summary>
    static int Submit(int homework, int student, string text, string image = "True", int flag = 1)
    {
        return (int)ServiceFixture.Sql(@"INSERT INTO HomeWorkSbmitStudentsWise (H_W_ID, StudentId, SchoolId, ClassID, Section, Subject, Text, BaseImage, HFleg)
SELECT H_W_ID, @p0, SchoolId, ClassID, Section, Subject, @p1, @p2, @p3 FROM HomeWork_Class_DateWise WHERE H_W_ID = @p4;
SELECT MAX(StuRet_H_W_ID) AS Id FROM HomeWorkSbmitStudentsWise", student, text, image, flag, homework).Rows[0]["Id"];
    }

    /// <summary>
    /// A student's homework list for one day. Two maths homework rows on the same subject get
    /// numbered parts, a video lesson is added with a "V" id, and each entry carries a status taken
    /// from the student's submission.
    /// </summary>
    [Fact]
    public void GetAssignmentDataAllSubjectListsTheDaysHomeworkWithStatusAndParts()
    {
        int maths1 = InsertHomework("2026-02-02", 411, 421);
        int maths2 = InsertHomework("2026-02-02", 411, 421);
        int english = InsertHomework("2026-02-02", 411, 423);
        // This row is for section 412, and student 441 is in 411, so it must not appear in the
        // list.
        InsertHomework("2026-02-02", 412, 421);
        int video = (int)ServiceFixture.Sql(@"INSERT INTO UploadVideoByApp (SchoolId, ClassID, Section, Subject, VHWDate, Title, FileName, FileEXT, Visibility)
VALUES ('400', '401', 411, 423, '2026-02-02', 'Poem', 'p.mp3', '.mp3', 1); SELECT MAX(VH_W_ID) AS Id FROM UploadVideoByApp").Rows[0]["Id"];
        int submitted = Submit(maths2, 441, "done");
        int check = Submit(english, 441, "done");
        // Teacher text plus HFleg 2 is what turns this submission's status into "Checked".
        ServiceFixture.Sql("UPDATE HomeWorkSbmitStudentsWise SET Tech_Text = 'Good', HFleg = 2 WHERE StuRet_H_W_ID = @p0", check);
        // Marked Morning and Evening today: the attendance subquery yields two rows.
        ServiceFixture.Sql("INSERT INTO Attendance (StudentId, ClgId, type, Status, Date) VALUES (441, 400, 'Morning', 'P', @p0), (441, 400, 'Evening', 'P', @p0)", DateTime.Today);

        JArray list = (JArray)ServiceFixture.Get("GetASSIGNMENTDATA_AllSubject/SchoolId=400,StudentId=441,Date=2026-02-02");
        // English sorts before maths, and the video lesson comes last.
        Assert.Equal(new[] { english.ToString(), maths1.ToString(), maths2.ToString(), "V" + video }, list.Select(h => (string)h["H_W_ID"]));
        // The second part name has two spaces before "PART-2", and the assertion expects it as the
        // service returns it.
        Assert.Equal(new[] { "English", "Maths PART-1", "Maths  PART-2", "English (MP3)" }, list.Select(h => (string)h["SubjectName"]));
        // Status comes from the submission: no submission gives Incomplete, a submission gives
        // Submitted, and a checked one gives Checked. IS_SUBMITTED stays true for the checked
        // entry, as the next assertions show.
        Assert.Equal(new[] { "Checked", "Incomplete", "Submitted", "Incomplete" }, list.Select(h => (string)h["Status"]));
        Assert.Equal(new[] { true, false, false, false }, list.Select(h => (bool)h["IS_CHECKED"]));
        Assert.Equal(new[] { true, false, true, false }, list.Select(h => (bool)h["IS_SUBMITTED"]));
        Assert.Equal(submitted.ToString(), (string)list[2]["Homework_CheckedID"]);
        Assert.Equal("M400", (string)list[1]["SubjectCode"]);
        // Reading the list also writes the part name into the homework row's Remark column.
        Assert.Equal("Maths PART-1", ServiceFixture.Sql("SELECT Remark FROM HomeWork_Class_DateWise WHERE H_W_ID = @p0", maths1).Rows[0]["Remark"]);

        // A student id that does not exist gives an empty array, not an error.
        Assert.Empty((JArray)ServiceFixture.Get("GetASSIGNMENTDATA_AllSubject/SchoolId=400,StudentId=499,Date=2026-02-02"));
    }

    /// <summary>
    /// Submitting for a student. School, class, section and subject are taken from the homework,
    /// not from the empty or zero fields in the body.
    /// </summary>
    [Fact]
    public void StudentSubmitsHomeworkWithTextAndImage()
    {
        int homework = InsertHomework("2026-02-03", 411, 421);
        // A submission for a later homework exists before this one is posted. The reported Id must
        // therefore be this homework's submission, not the newest submission overall.
        Submit(InsertHomework("2026-02-03", 412, 421), 442, "A newer homework's submission");
        var body = new { H_W_ID = homework.ToString(), StudentId = "441", SchoolId = "", ClassID = "", Section = "0", Subject = "0", Text = "My answer's here", Base64 = Png };
        // The password header carries an apostrophe, and the call must still answer 200.
        JToken answer = PostWithHeaders("SENDASSIGNMENTDATABYSTUDENT", body, "it's-me");

        DataTable rows = ServiceFixture.Sql("SELECT * FROM HomeWorkSbmitStudentsWise WHERE H_W_ID = @p0", homework);
        Assert.Equal(1, rows.Rows.Count);
        DataRow row = rows.Rows[0];
        Assert.Equal("Success", (string)answer["Status"]);
        Assert.Equal(row["StuRet_H_W_ID"].ToString(), (string)answer["Id"]);
        Assert.Equal(441, row["StudentId"]);
        Assert.Equal("400", row["SchoolId"]);
        Assert.Equal("401", row["ClassID"]);
        Assert.Equal(411, row["Section"]);
        Assert.Equal(421, row["Subject"]);
        // The student's apostrophe is stored as "@123", as the teacher's was.
        Assert.Equal("My answer@123s here", row["Text"]);
        Assert.Equal("True", row["BaseImage"]);
        Assert.Equal(1, row["HFleg"]);
        Assert.Equal("2.1", row["VERSION"]);
        // The details call returns the stored submission picture in standard Base64, so it equals
        // Png without the URL-safe swap.
        Assert.Equal(Png, (string)ServiceFixture.Get("StudentCheckHomeworkDetails/Stu_HW_Id=" + row["StuRet_H_W_ID"])["Check_BaseImage"]);
    }

    [Fact]
    public void StudentSubmitsAVideoHomeworkAndAnEmptyOneFails()
    {
        // The submission takes the lesson's school, class, section and subject; the answer names it
        // even when a newer lesson already has a submission.
        const string Lesson = @"INSERT INTO UploadVideoByApp (SchoolId, ClassID, Section, Subject, VHWDate, Title, FileName, FileEXT, Visibility)
VALUES ('400', '401', 412, 423, '2026-02-03', 'Poem', 'p.mp4', '.mp4', 1); SELECT MAX(VH_W_ID) AS Id FROM UploadVideoByApp";
        int video = (int)ServiceFixture.Sql(Lesson).Rows[0]["Id"];
        // A second lesson from the same insert gets its own submission by student 441. This makes
        // it the "newer lesson" the comment above refers to.
        ServiceFixture.Sql("INSERT INTO UploadVideoByAppSubmitByStudents (VH_W_ID, StudentId, Text) VALUES (@p0, 441, 'newer')", (int)ServiceFixture.Sql(Lesson).Rows[0]["Id"]);
        JToken answer = PostWithHeaders("SENDASSIGNMENTDATABYSTUDENT", new { H_W_ID = "V" + video, StudentId = "442", SchoolId = "", ClassID = "", Section = "0", Subject = "0", Text = "Recited" }, "it's-me");
        DataRow row = ServiceFixture.Sql("SELECT * FROM UploadVideoByAppSubmitByStudents WHERE VH_W_ID = @p0", video).Rows[0];
        Assert.Equal("Success", (string)answer["Status"]);
        Assert.Equal(row["StuRet_H_W_ID"].ToString(), (string)answer["Id"]);
        Assert.Equal("400/401/412/423/Recited", row["SchoolId"] + "/" + row["ClassID"] + "/" + row["Section"] + "/" + row["Subject"] + "/" + row["Text"]);

        // Empty text fails with an empty Message. This body omits SchoolId, ClassID, Section and
        // Subject altogether.
        JToken empty = PostWithHeaders("SENDASSIGNMENTDATABYSTUDENT", new { H_W_ID = InsertHomework("2026-02-03", 411, 423).ToString(), StudentId = "441", Text = "" });
        Assert.Equal("Faild", (string)empty["Status"]);
        Assert.Equal("", (string)empty["Message"]);
    }

    /// <summary>
    /// The teacher's submission list, filtered by HCheck ("False" unchecked, "True" checked,
    /// anything else both), by section ("0" for all), by subject and by an inclusive date range.
    /// </summary>
    [Fact]
    public void StudentCheckHomeworkListsSubmissionsByCheckState()
    {
        int homework = InsertHomework("2026-02-04", 411, 423);
        int open = Submit(homework, 441, "a");
        int homework2 = InsertHomework("2026-02-04", 412, 423);
        int done = Submit(homework2, 442, "b");
        // Checking is simulated by setting Tech_Text and HFleg 2. HWDate is set on both
        // submissions because the list filters on it.
        ServiceFixture.Sql("UPDATE HomeWorkSbmitStudentsWise SET Tech_Text = 'Ok', HFleg = 2, HWDate = '2026-02-04' WHERE StuRet_H_W_ID = @p0", done);
        ServiceFixture.Sql("UPDATE HomeWorkSbmitStudentsWise SET HWDate = '2026-02-04' WHERE StuRet_H_W_ID = @p0", open);

        // StudentCheckHomework takes an array of one query object and returns an array of
        // submissions.
        Func<object, JArray> ask = q => (JArray)ServiceFixture.Post("StudentCheckHomework", new[] { q });
        JArray unchecked_ = ask(new { SchoolId = "400", ClassID = "401", Section = "0", Subject = "423", HCheck = "False", FDate = "2026-02-04", TDate = "2026-02-04" });
        Assert.Equal(new[] { open.ToString() }, unchecked_.Select(s => (string)s["Stu_HW_Id"]));
        Assert.Equal("Asha", (string)unchecked_[0]["Student_Name"]);
        Assert.Equal("SC441", (string)unchecked_[0]["ScholarNo"]);
        Assert.Equal("English", (string)unchecked_[0]["SubjectName"]);
        Assert.Equal("04-Feb-2026", (string)unchecked_[0]["HWDate"]);
        Assert.False((bool)unchecked_[0]["IS_CHECKED"]);

        JArray checked_ = ask(new { SchoolId = "400", ClassID = "401", Section = "412", Subject = "423", HCheck = "True", FDate = "2026-02-04", TDate = "2026-02-04" });
        Assert.Equal(new[] { done.ToString() }, checked_.Select(s => (string)s["Stu_HW_Id"]));
        Assert.True((bool)checked_[0]["IS_CHECKED"]);
        // A range after the submissions' date returns nothing.
        Assert.Empty(ask(new { SchoolId = "400", ClassID = "401", Section = "0", Subject = "423", HCheck = "False", FDate = "2026-02-05", TDate = "2026-02-06" }));

        // Any other check state lists both kinds, with the video submissions as "V" ids.
        int video = (int)ServiceFixture.Sql(@"INSERT INTO UploadVideoByApp (SchoolId, ClassID, Section, Subject, VHWDate, FileName, FileEXT, Visibility)
VALUES ('400', '402', 413, 422, '2026-02-04', 'q.mp4', '.mp4', 1); SELECT MAX(VH_W_ID) AS Id FROM UploadVideoByApp").Rows[0]["Id"];
        int videoSub = (int)ServiceFixture.Sql(@"INSERT INTO UploadVideoByAppSubmitByStudents (VH_W_ID, StudentId, SchoolId, ClassID, Section, Subject, Text, HWDate)
VALUES (@p0, 443, '400', '402', 413, 422, 'seen', '2026-02-04'); SELECT MAX(StuRet_H_W_ID) AS Id FROM UploadVideoByAppSubmitByStudents", video).Rows[0]["Id"];
        JArray all = ask(new { SchoolId = "400", ClassID = "0", Section = "0", Subject = "0", HCheck = "All", FDate = "2026-02-04", TDate = "2026-02-04" });
        // Ids are compared after a string sort, so the service's order does not matter. The video
        // submission is listed with a "V" prefix on its id.
        Assert.Equal(new[] { open.ToString(), done.ToString(), "V" + videoSub }, all.Select(x => (string)x["Stu_HW_Id"]).OrderBy(x => x));

        // A teacher (10-digit user name) sees the submissions of the videos they posted only.
        int own = (int)ServiceFixture.Sql(@"INSERT INTO UploadVideoByApp (SchoolId, ClassID, Section, Subject, VHWDate, FileName, FileEXT, USER_ID, Visibility)
VALUES ('400', '402', 413, 422, '2026-02-04', 'r.mp4', '.mp4', '9840000001', 1); SELECT MAX(VH_W_ID) AS Id FROM UploadVideoByApp").Rows[0]["Id"];
        int ownSub = (int)ServiceFixture.Sql(@"INSERT INTO UploadVideoByAppSubmitByStudents (VH_W_ID, StudentId, SchoolId, ClassID, Section, Subject, Text, HWDate)
VALUES (@p0, 443, '400', '402', 413, 422, 'seen', '2026-02-04'); SELECT MAX(StuRet_H_W_ID) AS Id FROM UploadVideoByAppSubmitByStudents", own).Rows[0]["Id"];
        JArray mine = ask(new { SchoolId = "9840000001", ClassID = "0", Section = "0", Subject = "0", HCheck = "All", FDate = "2026-02-04", TDate = "2026-02-04" });
        // The earlier video submission, from a lesson with no USER_ID, drops out. The homework
        // submissions open and done are still listed.
        Assert.Equal(new[] { open.ToString(), done.ToString(), "V" + ownSub }, mine.Select(x => (string)x["Stu_HW_Id"]).OrderBy(x => x));
    }

    /// <summary>
    /// The teacher's check of a submission. Details and HOMEWORK_RESPONSE show placeholders before
    /// the check, and the teacher's text, date and _R.jpg picture after it.
    /// </summary>
    [Fact]
    public void StudentCheckHomeworkDetailsAndResponseFollowTheTeachersCheck()
    {
        int homework = InsertHomework("2026-02-05", 411, 421);
        int sub = Submit(homework, 441, "Answer");
        // The student's picture file is named <submission id>.jpg in HomeworkCheckStudents.
        File.WriteAllBytes(Site(Portal + "HomeworkCheckStudents/" + sub + ".jpg"), new byte[] { 9, 8, 7 });

        JToken details = ServiceFixture.Get("StudentCheckHomeworkDetails/Stu_HW_Id=" + sub);
        Assert.Equal(sub.ToString(), (string)details["Stu_HW_Id"]);
        Assert.Equal("Answer", (string)details["Check_Text"]);
        Assert.Equal("http://portal.schoolhub.example/HomeworkCheckStudents/" + sub + ".jpg", (string)details["Check_Url"]);
        // The details call gives standard Base64 of the file bytes 9, 8, 7.
        Assert.Equal(Convert.ToBase64String(new byte[] { 9, 8, 7 }), (string)details["Check_BaseImage"]);
        Assert.Equal("http://portal.schoolhub.example/HomeworkCheckStudents/NoDoc.png", (string)details["Tech_Url"]);
        // Before any check, the response picture is the NoDoc.png placeholder.
        Assert.Equal(ServiceFixture.Placeholder("NoDoc.png"), (string)HomeworkResponse(sub)["Check_BaseImage"]);

        // Checking sets HFleg 2, stores the teacher's text, marks Tech_BaseImage "True", stamps
        // today's date and writes the picture as <id>_R.jpg.
        JToken answer = ServiceFixture.Post("StudentHomeworkChecked", new { Stu_HW_Id = sub.ToString(), Check_Text = "Well done", Check_BaseImage = Png });
        Assert.Equal("Success", (string)answer["Status"]);
        DataRow row = ServiceFixture.Sql("SELECT * FROM HomeWorkSbmitStudentsWise WHERE StuRet_H_W_ID = @p0", sub).Rows[0];
        Assert.Equal(2, row["HFleg"]);
        Assert.Equal("Well done", row["Tech_Text"]);
        Assert.Equal("True", row["Tech_BaseImage"]);
        Assert.Equal(DateTime.Today, (DateTime)row["Tech_HWDate"]);
        // The _R.jpg file holds exactly the decoded Png bytes, so this picture is written
        // unchanged.
        Assert.Equal(Convert.FromBase64String(Png), File.ReadAllBytes(Site(Portal + "HomeworkCheckStudents/" + sub + "_R.jpg")));

        JToken response = HomeworkResponse(sub);
        Assert.Equal("Well done", (string)response["Check_Text"]);
        Assert.Equal(DateTime.Today.ToString("dd-MMM-yyyy"), (string)response["Check_Date"]);
        Assert.Equal("http://portal.schoolhub.example/HomeworkCheckStudents/" + sub + "_R.jpg", (string)response["Check_Url"]);
        // HOMEWORK_RESPONSE returns the teacher's picture in URL-safe Base64, while the details
        // call below returns it in standard Base64.
        Assert.Equal(Png.Replace('+', '-').Replace('/', '_'), (string)response["Check_BaseImage"]);
        JToken after = ServiceFixture.Get("StudentCheckHomeworkDetails/Stu_HW_Id=" + sub);
        Assert.Equal("Well done", (string)after["Tech_Text"]);
        Assert.Equal(Png, (string)after["Tech_BaseImage"]);

        // A picture that is not Base64 makes the check fail.
        JToken bad = ServiceFixture.Post("StudentHomeworkChecked", new { Stu_HW_Id = sub.ToString(), Check_Text = "x", Check_BaseImage = "not*base64" });
        Assert.Equal("Faild", (string)bad["Status"]);
        Assert.Null((string)ServiceFixture.Get("StudentCheckHomeworkDetails/Stu_HW_Id=999999")["Stu_HW_Id"]);
    }

    /// <summary>
    /// Reads the teacher's response to one submission by its id.
    /// </summary>
    static JToken HomeworkResponse(int sub) { return ServiceFixture.Get("HOMEWORK_RESPONSE/Stu_HW_Id=" + sub); }

    // ---- Assignments ----

    static JToken Assignment(string id, string sections, string dates, string image = Png, string title = "Fractions")
    {
        // HWID "0" creates assignments and any other id updates that one. Dates are dd/MM/yyyy
        // pairs joined by '|', and SubjectCode is a code, not an id. A null image keeps or omits
        // the picture.
        return PostWithHeaders("CreateUpdateAssignmentData", new { HWID = id, SchoolId = "400", ClassCode = "401", SectionCode = sections, SubjectCode = "M400",
            Assignment_Date = dates, Object_Type = "Image", Title = title, Hyperlink_Url = "http://x/3", Remark = "Page 4", UserId = "400", app_version = "2.1", Base64 = image });
    }

    static DataTable Assignments(string from, string to)
    {
        // BETWEEN includes both ends of the date range.
        return ServiceFixture.Sql("SELECT * FROM HomeWork_Assignments WHERE SchoolId = 400 AND Assignment_Date BETWEEN @p0 AND @p1 ORDER BY HWID", from, to);
    }

    /// <summary>
    /// Creating an assignment expands over the listed sections and every day in the date range, and
    /// the reported id can then be updated alone.
    /// </summary>
    [Fact]
    public void CreateAssignmentFansOutOverSectionsAndDaysThenUpdatesOne()
    {
        // "411,412,411" gives two distinct sections, and 10 to 12 March gives three days. The six
        // rows below show the repeated 411 adds nothing.
        JToken answer = Assignment("0", "411,412,411", "10/03/2026|12/03/2026");
        DataTable rows = Assignments("2026-03-10", "2026-03-12");
        Assert.Equal(6, rows.Rows.Count);
        Assert.Equal("Success", (string)answer["Status"]);
        // The reported Id is the last row written, rows[5].
        Assert.Equal(rows.Rows[5]["HWID"].ToString(), (string)answer["Id"]);
        Assert.Equal(new[] { "411/2026-03-10", "411/2026-03-11", "411/2026-03-12", "412/2026-03-10", "412/2026-03-11", "412/2026-03-12" },
            rows.Rows.Cast<DataRow>().Select(r => r["SectionCode"] + "/" + ((DateTime)r["Assignment_Date"]).ToString("yyyy-MM-dd")));
        string path = (string)rows.Rows[0]["Object_Path"];
        // The picture path is built from school, class, section and subject code plus 14 digits.
        Assert.Matches(@"^/HomeWorkPhoto/400_401_411_M400_\d{14}\.jpg$", path);
        // The saved file starts with the JPEG marker bytes 0xff 0xd8.
        Assert.Equal(new byte[] { 0xff, 0xd8 }, File.ReadAllBytes(Site(path.TrimStart('/'))).Take(2));
        // All six rows share the one picture path, start unpublished (status 0) and record UserId
        // 400 as creator.
        Assert.All(rows.Rows.Cast<DataRow>(), r => Assert.Equal(path + "/0/400/Page 4", r["Object_Path"] + "/" + r["Publish_Status"] + "/" + r["Created_By"] + "/" + r["Remark"]));

        // An update of one id without a new image keeps the stored path; an unknown id fails.
        string id = (string)answer["Id"];
        // The update keeps the same id and changes title and date. The omitted image leaves
        // Object_Path as before.
        Assert.Equal(id, (string)Assignment(id, "412", "13/03/2026|13/03/2026", null, "Decimals")["Id"]);
        DataRow updated = ServiceFixture.Sql("SELECT * FROM HomeWork_Assignments WHERE HWID = @p0", id).Rows[0];
        Assert.Equal("Decimals/2026-03-13/" + path, updated["Title"] + "/" + ((DateTime)updated["Assignment_Date"]).ToString("yyyy-MM-dd") + "/" + updated["Object_Path"]);
        JToken unknown = Assignment("999999", "412", "13/03/2026|13/03/2026", null);
        Assert.Equal("Faild", (string)unknown["Status"]);
        // An unknown id answers "Faild" with this fixed message.
        Assert.Equal("Error during assignment creation", (string)unknown["Message"]);
    }

    /// <summary>
    /// A single date without the '|' range form is rejected, and no row is stored.
    /// </summary>
    [Fact]
    public void CreateAssignmentWithADateOutsideTheRangeFormFails()
    {
        JToken answer = Assignment("0", "411", "2026-03-14", null);
        Assert.Equal("Faild", (string)answer["Status"]);
        Assert.Empty(Assignments("2026-03-14", "2026-03-14").Rows.Cast<DataRow>());
    }

    /// <summary>
    /// The full assignment cycle: the school lists and publishes, the student sees only what is
    /// published and submits, and the teacher checks.
    /// </summary>
    [Fact]
    public void SchoolListsAndPublishesAssignmentsThatTheStudentThenSubmitsAndTheTeacherChecks()
    {
        Assignment("0", "411", "15/03/2026|16/03/2026", null);
        Assignment("0", "412", "15/03/2026|15/03/2026", null);
        // The ids come in HWID order: 411 on the 15th, 411 on the 16th, then 412 on the 15th.
        int[] ids = Assignments("2026-03-15", "2026-03-16").Rows.Cast<DataRow>().Select(r => (int)r["HWID"]).ToArray();

        // %7C is the URL encoding of '|' in the date range. The list comes newest date first, so
        // ids[1] precedes ids[0].
        JArray list = (JArray)ServiceFixture.Get("GetAssignmentDataForSchool/SchoolId=400,ClassID=401,Section=411,SubjectId=M400,AssignmentDate=15-03-2026%7C16-03-2026,UserId=400");
        Assert.Equal(new[] { ids[1], ids[0] }.Select(i => i.ToString()), list.Select(a => (string)a["HWID"]));
        // Class and stream names are joined with '-' ("VI-GEN"), and Publish_Status_Title is "-"
        // while unpublished.
        Assert.Equal("VI-GEN/A/Maths/16-Mar-2026/-", list[0]["ClassName"] + "/" + list[0]["SectionName"] + "/" + list[0]["SubjectName"] + "/" + list[0]["Assignment_Date"] + "/" + list[0]["Publish_Status_Title"]);
        // Section 0 and SubjectId 0 widen the list to all three rows.
        Assert.Equal(3, ((JArray)ServiceFixture.Get("GetAssignmentDataForSchool/SchoolId=400,ClassID=401,Section=0,SubjectId=0,AssignmentDate=15-03-2026%7C16-03-2026,UserId=400")).Count);

        // Only what is published reaches the student of that class and section.
        Func<JArray> student = () => (JArray)ServiceFixture.Get("GetAssignmentDataForStudent/SchoolId=400,StudentId=441,AssignmentDate=2026-03-15,UserId=400");
        Assert.Empty(student());
        foreach (int id in ids)
            Assert.Equal("Success", (string)PostWithHeaders("PublishAssignmentData", new { HWID = id.ToString(), SchoolId = "400", Publish_Status = "1", UserId = "400" })["Status"]);
        // Publishing records the UserId as Updated_By.
        Assert.Equal(400, ServiceFixture.Sql("SELECT Updated_By FROM HomeWork_Assignments WHERE HWID = @p0", ids[0]).Rows[0]["Updated_By"]);
        JArray mine = student();
        // Only 15 March and section 411 match the student, which leaves ids[0].
        Assert.Equal(new[] { ids[0].ToString() }, mine.Select(a => (string)a["HWID"]));
        // SHWID 0 and "Incomplete" mean no submission exists yet.
        Assert.Equal("0/Incomplete/Asha/PUBLISHED", mine[0]["SHWID"] + "/" + mine[0]["Status_Text"] + "/" + mine[0]["StudentName"] + "/" + mine[0]["Publish_Status_Title"]);

        var submit = new { SHWID = "0", HWID = ids[0].ToString(), StudentId = "441", SchoolId = "400", Object_Type = "Image", Title = "Mine", Remark = "done", Base64 = Png };
        Assert.Equal("Success", (string)PostWithHeaders("SubmitAssignmentDataByStudent", submit)["Status"]);
        // Submitting the same body twice still leaves one submitted row.
        Assert.Equal("Success", (string)PostWithHeaders("SubmitAssignmentDataByStudent", submit)["Status"]);
        DataTable sent = ServiceFixture.Sql("SELECT * FROM HomeWork_Assignments_Submitted WHERE HWID = @p0", ids[0]);
        Assert.Equal(1, sent.Rows.Count);
        string path = (string)sent.Rows[0]["Object_Path"];
        // The submission picture is named from school, student and HWID, followed by 14 digits.
        Assert.Matches(@"^/HomeWorkPhoto/400_441_" + ids[0] + @"_\d{14}\.jpg$", path);
        Assert.True(File.Exists(Site(path.TrimStart('/'))));
        Assert.Equal("Submitted/Mine", student()[0]["Status_Text"] + "/" + student()[0]["Submitted_Title"]);

        JArray submitted = (JArray)ServiceFixture.Get("GetAssignmentDataSubmittedByStudent/SchoolId=400,HWID=" + ids[0] + ",UserId=400");
        Assert.Single(submitted);
        string shwid = sent.Rows[0]["SHWID"].ToString();
        Assert.Equal(shwid + "/441/Asha/Submitted/" + path, submitted[0]["SHWID"] + "/" + submitted[0]["StudentId"] + "/" + submitted[0]["StudentName"] + "/" + submitted[0]["Status_Text"] + "/" + submitted[0]["Submitted_Object_Path"]);

        JToken check = PostWithHeaders("CheckAssignmentData", new { SHWID = shwid, HWID = ids[0].ToString(), SchoolId = "400", Checked_Status = "1", Checked_Remark = "Good", UserId = "400" });
        Assert.Equal("Success", (string)check["Status"]);
        // After the check, the student sees "Checked" with the remark and status.
        Assert.Equal("Checked/Good/1", student()[0]["Status_Text"] + "/" + student()[0]["Checked_Remark"] + "/" + student()[0]["Checked_Status"]);
        Assert.Equal("Checked", (string)((JArray)ServiceFixture.Get("GetAssignmentDataSubmittedByStudent/SchoolId=400,HWID=" + ids[0] + ",UserId=400"))[0]["Status_Text"]);
    }

    /// <summary>
    /// Non-numeric ids, a missing picture and unknown ids must each fail or come back empty, never
    /// error out.
    /// </summary>
    [Fact]
    public void AssignmentCallsWithMissingOrWrongFieldsFail()
    {
        // HWID "abc" is not a number.
        Assert.Equal("Faild", (string)PostWithHeaders("PublishAssignmentData", new { HWID = "abc", SchoolId = "400", Publish_Status = "1", UserId = "400" })["Status"]);
        Assert.Equal("Faild", (string)PostWithHeaders("CheckAssignmentData", new { SHWID = "x", HWID = "1", SchoolId = "400", Checked_Status = "1", UserId = "400" })["Status"]);
        // No Base64 field is sent, and the submission fails.
        Assert.Equal("Faild", (string)PostWithHeaders("SubmitAssignmentDataByStudent", new { SHWID = "0", HWID = "1", StudentId = "441", SchoolId = "400", Title = "No image" })["Status"]);
        Assert.Empty((JArray)ServiceFixture.Get("GetAssignmentDataForStudent/SchoolId=400,StudentId=499,AssignmentDate=2026-03-15,UserId=400"));
        Assert.Empty((JArray)ServiceFixture.Get("GetAssignmentDataSubmittedByStudent/SchoolId=400,HWID=999999,UserId=400"));
        // AssignmentDate "0" is sent with an unknown school, and the list comes back empty.
        Assert.Empty((JArray)ServiceFixture.Get("GetAssignmentDataForSchool/SchoolId=499,ClassID=0,Section=0,SubjectId=0,AssignmentDate=0,UserId=400"));
    }

    // ---- Diary ----

    static JToken Diary(string id, string section, string date)
    {
        // DID "0" creates a diary entry for one section, and any other DID updates that entry.
        // Diary_Date is yyyy-MM-dd here.
        return PostWithHeaders("CreateUpdateDiaryData", new { DID = id, SchoolId = "400", ClassCode = "401", SectionCode = section, Diary_Date = date,
            Object_Type = "Image", Title = "Trip", Hyperlink_Url = "http://x/4", Remark = "Bring lunch", UserId = "400", app_version = "2.1", Base64 = Png });
    }

    /// <summary>
    /// Diary entries are written per section, listed for the school, and shown to the student only
    /// after publishing.
    /// </summary>
    [Fact]
    public void SchoolWritesAndPublishesDiaryThatTheStudentThenReads()
    {
        JToken answer = Diary("0", "411", "2026-03-20");
        Diary("0", "412", "2026-03-20");
        DataTable rows = ServiceFixture.Sql("SELECT * FROM Diary WHERE SchoolId = 400 AND Diary_Date = '2026-03-20' ORDER BY DID");
        Assert.Equal(2, rows.Rows.Count);
        Assert.Equal("Success", (string)answer["Status"]);
        string did = rows.Rows[0]["DID"].ToString();
        // The first call's Id is its own row, the lower of the two DIDs.
        Assert.Equal(did, (string)answer["Id"]);
        string path = (string)rows.Rows[0]["Object_Path"];
        // The diary picture path is built from school, class and section plus 14 digits.
        Assert.Matches(@"^/DiaryPhoto/400_401_411_\d{14}\.jpg$", path);
        Assert.True(File.Exists(Site(path.TrimStart('/'))));

        JArray school = (JArray)ServiceFixture.Get("GetDiaryDataForSchool/SchoolId=400,ClassID=401,Section=411,DiaryDate=2026-03-20,UserId=400");
        Assert.Equal(new[] { did }, school.Select(d => (string)d["DID"]));
        Assert.Equal("VI-GEN/A/20-Mar-2026/Trip/Bring lunch/-/" + path, school[0]["ClassName"] + "/" + school[0]["SectionName"] + "/" + school[0]["Diary_Date"] + "/" + school[0]["Title"] + "/" + school[0]["Remark"] + "/" + school[0]["Publish_Status_Title"] + "/" + school[0]["Object_Path"]);
        // Section 0 lists both sections' entries.
        Assert.Equal(2, ((JArray)ServiceFixture.Get("GetDiaryDataForSchool/SchoolId=400,ClassID=401,Section=0,DiaryDate=2026-03-20,UserId=400")).Count);

        Func<JArray> student = () => (JArray)ServiceFixture.Get("GetDiaryDataForStudent/SchoolId=400,StudentId=441,DiaryDate=2026-03-20,UserId=400");
        Assert.Empty(student());
        Assert.Equal("Success", (string)PostWithHeaders("PublishDiaryData", new { DID = did, SchoolId = "400", Publish_Status = "1", UserId = "400" })["Status"]);
        JArray mine = student();
        Assert.Equal(new[] { did }, mine.Select(d => (string)d["DID"]));
        // Once published, the entry carries the student's id and name and the PUBLISHED title.
        Assert.Equal("441/Asha/PUBLISHED", mine[0]["StudentId"] + "/" + mine[0]["StudentName"] + "/" + mine[0]["Publish_Status_Title"]);
    }

    [Fact]
    public void DiaryCallsWithAnUnknownIdFail()
    {
        // Updating a DID that does not exist fails with a fixed message.
        JToken unknown = Diary("999999", "411", "2026-03-21");
        Assert.Equal("Faild", (string)unknown["Status"]);
        Assert.Equal("Error during diary creation", (string)unknown["Message"]);
        // A non-numeric DID cannot be published.
        Assert.Equal("Faild", (string)PostWithHeaders("PublishDiaryData", new { DID = "x", SchoolId = "400", Publish_Status = "1", UserId = "400" })["Status"]);
        Assert.Empty((JArray)ServiceFixture.Get("GetDiaryDataForStudent/SchoolId=400,StudentId=499,DiaryDate=2026-03-20,UserId=400"));
    }
}
