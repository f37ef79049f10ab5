/*
 * Drives the web service through ServiceFixture for alerts and sent messages, file and video
 * uploads, live classes, subject-wise marks and online exams. Each test seeds its rows straight
 * into the database with ServiceFixture.Sql, calls the endpoints with Get, Post or Send, and
 * checks both the JSON answer and the rows the call left behind. The School helper lays out a
 * school with an id and a separate code, one class with sections A and B, one subject, and
 * students spread over both sections, so a test can tell whether an endpoint stores the id or the
 * code. Within a test the steps run in order, and later asserts count on rows that earlier calls
 * wrote, such as a mark that is first inserted and then updated.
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
/// Alerts and messages, uploads and live classes, marks, online exams. Ids 600-699, mobile
/// numbers 98600000xx.
/// </summary>
[Collection("Service")]
public class AlertsUploadsMarksExamTests
{
    /// <summary>A school (ClgId, Clg_Code) with class MCSID of sections A and B (ids ClgId and ClgId + 1), subject and students.</summary>
    static void School(int clgId, string code, string mcsid, int subjectId, string subCode, params int[] students)
    {
        // Most callers pass a code one above the id (610 and "611"), so asserts can show whether
        // an endpoint stores or matches the id or the code.
        ServiceFixture.Sql("INSERT INTO tbl_college (ClgId, Clg_Code, Clg_Name) VALUES (@p0, @p1, 'School ' + @p1)", clgId, code);
        // The class row uses the school id as its class and stream code, and mcsid as the
        // Class_Stre_Code that the other tables point to.
        ServiceFixture.Sql("INSERT INTO MasterClass (Class_Code, Class_Name) VALUES (@p0, 'Class ' + @p1); INSERT INTO Master_Class_Stream (Class_Stre_Code, Class_Code, Stre_Code, CLASS_NAME) VALUES (@p1, @p0, @p0, 'Class ' + @p1)", clgId, mcsid);
        ServiceFixture.Sql("INSERT INTO MasterStream (Stre_Code, Stre_Name) VALUES (@p0, 'General')", clgId);
        // Arguments come as (mcsid, clgId) here, so @p0 is the class and @p1 the school: section A
        // takes the school id as its id and B that id plus one, and both are written to Section
        // and to sectionmaster.
        ServiceFixture.Sql("INSERT INTO Section (SectionID, SectionName, MCSID, ClgId) VALUES (@p1, 'A', @p0, @p1), (@p1 + 1, 'B', @p0, @p1); INSERT INTO sectionmaster (SectionID, SectionName, MCSID, ClgId) VALUES (@p1, 'A', @p0, @p1), (@p1 + 1, 'B', @p0, @p1)", mcsid, clgId);
        // Term-1 maxima are 80 theory, 10 practical, 5 activity and 5 oral, 100 in all; Marks2
        // sets a term-2 theory maximum of 50, which the marks tests read back.
        ServiceFixture.Sql("INSERT INTO SubjectInfo (SubjectId, Sub_Code, SubjectName, MCSID, ClgId, Marks1, PracticalMarks1, ActivityMarks1, Oralmarks1, Marks2) VALUES (@p0, @p1, 'Maths', @p2, @p3, 80, 10, 5, 5, 50); INSERT INTO MasterSubject (SubCode, SubName, Rank) VALUES (@p1, 'Maths', 1)", subjectId, subCode, mcsid, clgId);
        // Student i goes to section A when i is even and to B when odd. Scholar numbers and names
        // run backwards (of two students, the first is SC2 and Student Z, the second SC1 and
        // Student Y) while roll numbers run forwards, so sorting by name or scholar number
        // reverses the insertion order and roll number keeps it. The mobile ends in the last two
        // digits of the student id.
        for (int i = 0; i < students.Length; i++)
            ServiceFixture.Sql("INSERT INTO Student (StudentId, ClgId, MCSID, Section, ScholarNo, Roll_No, Student_name, Fathers_Name, Contact_No, DeActivate) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 'Father', @p7, 'P')",
                students[i], clgId, mcsid, clgId + i % 2, "SC" + (students.Length - i), (i + 1).ToString(), "Student " + (char)('Z' - i), "98600000" + (students[i] % 100).ToString("00"));
    }

    // Alerts and messages

    [Fact]
    public void AlertsListsTheUsersAlertsAndPostAlertsTogglesReadStatus()
    {
        // Alert 601 is unread and actionable, 602 is already read, and 603 belongs to another
        // mobile, so 603 must stay out of the list and be left alone by the toggles below.
        ServiceFixture.Sql("INSERT INTO Alerts (Id, CreatedOn, AssignedTo, ReadStatus, Actionable, Action, ActionId, Deleted, Title, Description) VALUES ('601', '2026-03-05 10:00', '9860000001', 0, 1, 'Fee', '61', 0, 'Fee due', 'Pay by Friday'), ('602', '2026-03-06', '9860000001', 1, 0, '', '', 0, 'Holiday', 'Closed Monday'), ('603', '2026-03-06', '9860000002', 0, 0, '', '', 0, 'Other', 'Not yours')");

        // Parameters travel in the path as Name=value, and only alerts assigned to that mobile
        // come back.
        JArray alerts = (JArray)ServiceFixture.Get("Alerts/UserID=9860000001");
        Assert.Equal(new[] { "601", "602" }, alerts.Select(a => (string)a["Id"]));
        // CreatedOn comes back as dd-MMM-yyyy text with the time dropped, and the 0/1 columns come
        // back as JSON booleans.
        Assert.Equal("05-Mar-2026", (string)alerts[0]["CreatedOn"]);
        Assert.False((bool)alerts[0]["ReadStatus"]);
        Assert.True((bool)alerts[0]["Actionable"]);
        Assert.True((bool)alerts[1]["ReadStatus"]);
        Assert.Equal("Fee", (string)alerts[0]["Action"]);
        Assert.Equal("Pay by Friday", (string)alerts[0]["Description"]);

        // PostAlerts flips ReadStatus rather than setting it: unread 601 becomes read here, and
        // read 602 becomes unread two steps below.
        JToken answer = ServiceFixture.Post("PostAlerts", new { Id = "601" });
        Assert.Equal("Success", (string)answer["Status"]);
        Assert.Equal("Update Successfully", (string)answer["Message"]);
        Assert.True((bool)ServiceFixture.Get("Alerts/UserID=9860000001")[0]["ReadStatus"]);
        ServiceFixture.Post("PostAlerts", new { Id = "602" });
        Assert.False((bool)ServiceFixture.Get("Alerts/UserID=9860000001")[1]["ReadStatus"]);
        // Read straight from the table, 603 keeps ReadStatus 0 after both posts.
        Assert.Equal(0, Convert.ToInt32(ServiceFixture.Sql("SELECT ReadStatus FROM Alerts WHERE Id = '603'").Rows[0][0]));

        // A mobile with no alerts gives an empty array, not an error.
        Assert.Empty(ServiceFixture.Get("Alerts/UserID=9860000099"));
    }

    [Fact]
    public void GetMessageListGivesTheMobilesSentMessagesNewestFirst()
    {
        // Students 600 and 601 share the class; their mobiles end in 00 and 01, which the message
        // rows below repeat.
        School(600, "600", "C600", 600, "S600", 600, 601);
        // IDENTITY_INSERT lets the rows take fixed ids, which the asserts compare against.
        ServiceFixture.Sql("SET IDENTITY_INSERT Notifications ON; INSERT INTO Notifications (id, ClgId, MCSID, StudentId, Contact_No, message) VALUES (600, 600, 'C600', 600, '9860000000', 'Fees due'), (601, 600, 'C600', 600, '9860000000', 'School closed'), (602, 600, 'C600', 601, '9860000001', 'Other child'); SET IDENTITY_INSERT Notifications OFF");
        // Each message needs a Notification_Sent row, whose sent_date gives the date, time and
        // weekday in the answer; 602 goes to the other child.
        ServiceFixture.Sql("INSERT INTO Notification_Sent (notification_id, StudentId, sent_date) VALUES (600, 600, '2026-03-05 09:15'), (601, 600, '2026-03-07 14:30'), (602, 601, '2026-03-08 08:00')");

        // Only messages for the given mobile in this school come back, newest sent first, so 601
        // comes before 600.
        JArray messages = (JArray)ServiceFixture.Get("GetMessageList/SchoolId=600,Mobile=9860000000");
        Assert.Equal(2, messages.Count);
        Assert.Equal(601, (long)messages[0]["id"]);
        Assert.Equal("School closed", (string)messages[0]["message"]);
        Assert.Equal("07-Mar-2026", (string)messages[0]["date"]);
        // The time is in 12-hour form with AM/PM, and the day is the English weekday name of
        // sent_date.
        Assert.Equal("02:30 PM", (string)messages[0]["time"]);
        Assert.Equal("Saturday", (string)messages[0]["day"]);
        Assert.Equal(600, (long)messages[1]["id"]);

        Assert.Empty(ServiceFixture.Get("GetMessageList/SchoolId=600,Mobile=9860000099"));
    }

    // Uploads and live classes

    [Fact]
    public void UploadCopiesTheBodyIntoTheUploadFolder()
    {
        // The byte cast wraps i * 7 modulo 256, giving a repeating but non-trivial pattern of
        // 700000 bytes, so a cut-off or reordered copy would fail the byte comparison.
        byte[] body = Enumerable.Range(0, 700000).Select(i => (byte)(i * 7)).ToArray();
        // Send returns the HTTP status as Key and the body text as Value.
        var answer = ServiceFixture.Send("POST", "Upload/", body, "application/octet-stream");
        Assert.Equal(200, answer.Key);
        JToken file = JToken.Parse(answer.Value);
        Assert.Equal("Success", (string)file["Status"]);
        Assert.Equal("700000", (string)file["FileLength"]);
        string path = (string)file["FilePath"];
        Assert.StartsWith("C:/FinalFile/WellaToService/UploadFile/img_", path);
        // The reported path is combined with ServiceFixture.Site to find the written file, whose
        // bytes must equal the body.
        Assert.Equal(body, File.ReadAllBytes(Path.Combine(ServiceFixture.Site, path)));

        // three uploads within a second keep three files
        byte[][] bodies = { new byte[] { 1 }, new byte[] { 2 }, new byte[] { 3 } };
        // Each one-byte body is read back from its own path, so a name reused within the same
        // second would show up as a count below three or a wrong byte.
        string[] paths = bodies.Select(b => (string)JToken.Parse(ServiceFixture.Send("POST", "Upload/", b, "application/octet-stream").Value)["FilePath"]).ToArray();
        Assert.Equal(3, paths.Distinct().Count());
        Assert.Equal(bodies, paths.Select(p => File.ReadAllBytes(Path.Combine(ServiceFixture.Site, p))));
    }

    static KeyValuePair<int, string> VideoUpload(string schoolId, string section, string ext, byte[] file)
    {
        // Builds a multipart/form-data body by hand: one part named file, with file name a plus
        // ext, wrapped in the boundary lines. The form values travel as request headers, and the
        // title is padded with spaces that the stored row must not keep.
        string boundary = "----b610";
        byte[] head = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"a" + ext + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
        byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
        // VERSION, USER_ID, PHONE_NO and PASSWORD match the Employee row that callers insert;
        // ClassID, Subject and VHWDate are fixed, while schoolId, section and ext vary per call.
        var headers = new Dictionary<string, string> { { "VERSION", "1.6" }, { "USER_ID", "9860000010" }, { "PHONE_NO", "9860000010" }, { "PASSWORD", "pw" },
            { "SchoolId", schoolId }, { "ClassID", "C610" }, { "Section", section }, { "Subject", "610" }, { "VHWDate", "2026-03-05" }, { "Title", " Lesson 1 " }, { "Hyperlink", "http://v.example/1" }, { "FEXT", ext } };
        return ServiceFixture.Send("POST", "PostVideoUpload", head.Concat(file).Concat(tail).ToArray(), "multipart/form-data; boundary=" + boundary, headers);
    }

    [Fact]
    public void PostVideoUploadSavesTheFileAndARowPerSection()
    {
        // School 610 has code 611, with student 610 in section 610 (A) and student 611 in section
        // 611 (B).
        School(610, "611", "C610", 610, "S610", 610, 611);
        // The Employee row's user name and password match the headers that VideoUpload sends.
        ServiceFixture.Sql("INSERT INTO Employee (StaffID, ClgId, StaffName, UserName, Password) VALUES (610, 610, 'Teacher', '9860000010', 'pw'); INSERT INTO MobileByHomeWork (ClgId, HWByPass, VHWByPass) VALUES (610, 0, 1)");
        byte[] file = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();

        // SchoolId carries the teacher's user name instead of a school, and the two sections are
        // joined by ::, so one upload must give a row for each section; ext has no leading dot.
        var answer = VideoUpload("9860000010", "610::611", "mp4", file);
        Assert.Equal(200, answer.Key);
        Assert.True((bool)JToken.Parse(answer.Value)["PostVideoUploadResult"]);
        DataTable rows = ServiceFixture.Sql("SELECT SchoolId, ClassID, Section, Subject, VHWDate, Title, FileName, FileEXT, USER_ID, Visibility FROM UploadVideoByApp WHERE ClassID = 'C610' ORDER BY Section");
        Assert.Equal(2, rows.Rows.Count);
        // The stored SchoolId is the school's code, 611, reached through the teacher, not its id
        // 610.
        Assert.Equal("611", rows.Rows[0]["SchoolId"]);
        Assert.Equal(new[] { 610, 611 }, rows.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["Section"])));
        Assert.Equal("Lesson 1", rows.Rows[0]["Title"]);
        Assert.Equal(".mp4", rows.Rows[0]["FileEXT"]);
        Assert.Equal(new DateTime(2026, 3, 5), Convert.ToDateTime(rows.Rows[0]["VHWDate"]));
        Assert.True(Convert.ToBoolean(rows.Rows[0]["Visibility"]));
        string name = (string)rows.Rows[0]["FileName"];
        // The saved file's name starts with the school code and an underscore, and the next line
        // reads that file from the upload folder under the site.
        Assert.StartsWith("611_", name);
        Assert.Equal(file, File.ReadAllBytes(Path.Combine(ServiceFixture.Site, @"C:\Solnora Com\eduindialogin\UploadVideoByApp", name)));

        // Section 0: one row per section that has students of the class.
        Assert.Equal(200, VideoUpload("611", "0", ".pdf", file).Key);
        Assert.Equal(2, ServiceFixture.Sql("SELECT 1 FROM UploadVideoByApp WHERE ClassID = 'C610' AND FileEXT = '.pdf'").Rows.Count);

        // A file extension that is no plain file name is refused and nothing is written.
        answer = VideoUpload("611", "610", "x/y", file);
        Assert.False((bool)JToken.Parse(answer.Value)["PostVideoUploadResult"]);
        // Still four rows: two from the mp4 upload and two from the pdf one.
        Assert.Equal(4, ServiceFixture.Sql("SELECT 1 FROM UploadVideoByApp WHERE ClassID = 'C610'").Rows.Count);
    }

    [Fact]
    public void GetAllUploadVideoPdfAudioListsHomeworkAndVisibleUploads()
    {
        // There is only one student, so only section 615 (A) has students.
        School(615, "616", "C615", 615, "S615", 615);
        ServiceFixture.Sql("INSERT INTO Employee (StaffID, ClgId, StaffName, UserName, Password) VALUES (615, 615, 'Teacher', '9860000015', 'pw')");
        // Three homework rows: one visible by the teacher, one visible by another user, and one
        // hidden. BaseImage 'True' on the first makes its FileUrl an image named after its id.
        ServiceFixture.Sql("INSERT INTO HomeWork_Class_DateWise (SchoolId, ClassID, Section, Subject, Type, Text, LinkUrl, BaseImage, HWDate, USER_ID, Visible) VALUES ('616', 'C615', 615, 615, 'T', 'Read page 4', 'http://hw.example/4', 'True', '2026-03-05', '9860000015', 1), ('616', 'C615', 615, 615, 'T', 'By another', '', '', '2026-03-06', '9860000016', 1), ('616', 'C615', 615, 615, 'T', 'Hidden', '', '', '2026-03-06', '9860000015', 0)");
        // Four uploads: the teacher's video with a file, another user's pdf without a file name, a
        // hidden one, and one dated after ToDate.
        ServiceFixture.Sql("INSERT INTO UploadVideoByApp (SchoolId, ClassID, Section, Subject, VHWDate, Title, Hyperlink, FileName, FileEXT, USER_ID, Visibility) VALUES ('616', 'C615', 615, 615, '2026-03-05', 'Video 1', 'http://v.example/1', '616_a.mp4', '.mp4', '9860000015', 1), ('616', 'C615', 615, 615, '2026-03-06', 'Video 2', '', '', '.pdf', '9860000016', 1), ('616', 'C615', 615, 615, '2026-03-06', 'Hidden', '', '', '.mp4', '9860000015', 0), ('616', 'C615', 615, 615, '2026-04-06', 'Later', '', '', '.mp4', '9860000015', 1)");

        // Homework rows come first and uploads after; the hidden rows and the row outside
        // FDate..ToDate are left out, whoever posted them.
        JArray all = (JArray)ServiceFixture.Get("GetAllUploadVideo_Pdf_Audio/SchoolId=616,ClassID=C615,Subject=615,FDate=2026-03-01,ToDate=2026-03-31");
        Assert.Equal(new[] { "Read page 4", "By another", "Video 1", "Video 2" }, all.Select(a => (string)a["Title"]));
        JToken homework = all[0], video = all[2];
        Assert.Equal("http://hw.example/4", (string)homework["LinkUrl"]);
        Assert.Equal("http://login.school-portal.example/Homework/" + (string)homework["H_W_ID"] + ".jpg", (string)homework["FileUrl"]);
        Assert.Equal("Class C615", (string)homework["Class"]);
        Assert.Equal("S615", (string)homework["SubjectCode"]);
        // Upload ids start with V, which keeps them apart from homework ids in the same list.
        Assert.StartsWith("V", (string)video["H_W_ID"]);
        // Ext is the extension upper-cased without its dot, and it is appended to the subject name
        // in brackets.
        Assert.Equal("MP4", (string)video["Ext"]);
        Assert.Equal("Maths (MP4)", (string)video["SubjectName"]);
        Assert.Equal("http://v.example/1", (string)video["LinkUrl"]);
        Assert.Equal("http://login.school-portal.example/UploadVideoByApp/616_a.mp4", (string)video["FileUrl"]);
        // An upload without a file name points at the NoDoc.png placeholder instead.
        Assert.Equal("http://login.school-portal.example/Homework/NoDoc.png", (string)all[3]["FileUrl"]);

        // A teacher (10-digit user name) sees only what they posted.
        JArray own = (JArray)ServiceFixture.Get("GetAllUploadVideo_Pdf_Audio/SchoolId=9860000015,ClassID=0,Subject=0,FDate=2026-03-01,ToDate=2026-03-31");
        Assert.Equal(new[] { "Read page 4", "Video 1" }, own.Select(a => (string)a["Title"]));

        // A range a year earlier holds no rows, so the answer is an empty array.
        Assert.Empty(ServiceFixture.Get("GetAllUploadVideo_Pdf_Audio/SchoolId=616,ClassID=C615,Subject=615,FDate=2025-03-01,ToDate=2025-03-31"));
    }

    [Fact]
    public void PostLiveStreamWritesClassesThatGetStudentWiseLiveStreamShows()
    {
        // School 620 has code 621, with student 620 in section 620 (A) and student 621 in section
        // 621 (B).
        School(620, "621", "C620", 620, "S620", 620, 621);
        ServiceFixture.Sql("INSERT INTO Employee (StaffID, ClgId, StaffName, UserName, Password) VALUES (620, 620, 'Mrs Rao', '9860000020', 'pw')");
        // The same credentials as the Employee row go in the headers of every request.
        var headers = new Dictionary<string, string> { { "VERSION", "1.6" }, { "USER_ID", "9860000020" }, { "PHONE_NO", "9860000020" }, { "PASSWORD", "pw" } };
        // Serializes the anonymous body to JSON, sends it with the headers, and parses the answer.
        Func<object, JToken> post = body => JToken.Parse(ServiceFixture.Send("POST", "PostLiveStream", Encoding.UTF8.GetBytes(JToken.FromObject(body).ToString()), "application/json", headers).Value);

        // Start and end lie years before HWDate, so the class counts as over when it is read back
        // below; SchoolId is the teacher's user name, and :: joins two sections.
        JToken answer = post(new { SchoolId = "9860000020", ClassID = "C620", Section = "620::621", Subject = "620", HWDate = "2026-03-05", StaffID = "620", StartTime = "2020-01-01 08:00", EndTime = "2020-01-01 09:00", Hyperlink = "http://live.example/1", Text = "Algebra" });
        Assert.Equal("Success", (string)answer["Status"]);
        DataTable rows = ServiceFixture.Sql("SELECT SchoolId, Section, Live_Class_Date, Title, Stram_Url, StaffID, USER_ID FROM OnlineLiveStream WHERE ClassID = 'C620' ORDER BY Section");
        Assert.Equal(2, rows.Rows.Count);
        // The school code is stored, not the id 620.
        Assert.Equal("621", rows.Rows[0]["SchoolId"]);
        // Live_Class_Date comes from HWDate, not from the date inside StartTime.
        Assert.Equal(new DateTime(2026, 3, 5), Convert.ToDateTime(rows.Rows[1]["Live_Class_Date"]));
        Assert.Equal("9860000020", rows.Rows[1]["USER_ID"]);

        // Section 0: the class's sections that have students.
        Assert.Equal("Success", (string)post(new { SchoolId = "621", ClassID = "C620", Section = "0", Subject = "620", HWDate = "2026-03-06", StaffID = "620", StartTime = "08:00", EndTime = "09:00", Hyperlink = "", Text = "Geometry" })["Status"]);
        Assert.Equal(2, ServiceFixture.Sql("SELECT 1 FROM OnlineLiveStream WHERE Title = 'Geometry'").Rows.Count);

        // Several classes ("::"): each class's sections with students, the subject given by its code.
        ServiceFixture.Sql("INSERT INTO Master_Class_Stream (Class_Stre_Code, Class_Code, Stre_Code) VALUES ('C625', 620, 620); INSERT INTO Section (SectionID, SectionName, MCSID, ClgId) VALUES (625, 'A', 'C625', 620); INSERT INTO SubjectInfo (SubjectId, Sub_Code, SubjectName, MCSID, ClgId) VALUES (625, 'S620', 'Maths', 'C625', 620); INSERT INTO Student (StudentId, ClgId, MCSID, Section, Student_name) VALUES (625, 620, 'C625', 625, 'Student C')");
        // With Subject given as the code S620 and two classes joined by ::, C620 gets subject 620
        // and C625 gets subject 625.
        Assert.Equal("Success", (string)post(new { SchoolId = "621", ClassID = "C620::C625", Section = "0", Subject = "S620", HWDate = "2026-03-07", StaffID = "620", StartTime = "08:00", EndTime = "09:00", Hyperlink = "", Text = "Both" })["Status"]);
        rows = ServiceFixture.Sql("SELECT ClassID, Section, Subject FROM OnlineLiveStream WHERE Title = 'Both' ORDER BY Section");
        Assert.Equal(new[] { "C620/620/620", "C620/621/620", "C625/625/625" }, rows.Rows.Cast<DataRow>().Select(r => r[0] + "/" + r[1] + "/" + r[2]));

        // Student 621 sits in section B, so of the first day's rows only the Algebra class for
        // section 621 is listed.
        JArray classes = (JArray)ServiceFixture.Get("GetStudentWiseLiveStream/SchoolId=621,StudentId=621,Date=2026-03-05");
        Assert.Single(classes);
        Assert.Equal("B", (string)classes[0]["Section"]);
        Assert.Equal("Algebra", (string)classes[0]["Text"]);
        // Subject and StaffID come back as the subject and staff names, not their ids.
        Assert.Equal("Maths", (string)classes[0]["Subject"]);
        Assert.Equal("Mrs Rao", (string)classes[0]["StaffID"]);
        Assert.Equal("http://live.example/1", (string)classes[0]["Hyperlink"]);
        Assert.Equal("Over", (string)classes[0]["Status"]);
        // StudentId 0 lists every class of that day in the school, here the two Algebra rows.
        Assert.Equal(2, ServiceFixture.Get("GetStudentWiseLiveStream/SchoolId=620,StudentId=0,Date=2026-03-05").Count());

        // A class in progress is "Current", one not yet started "Upcoming".
        Func<int, string> status = start =>
        {
            // Moves the Geometry rows' times relative to now: start -1 runs from an hour ago to an
            // hour ahead, and start 1 begins in an hour. Student 621 then reads its single
            // Geometry row for that day.
            ServiceFixture.Sql("UPDATE OnlineLiveStream SET StartTime = @p0, EndTime = @p1 WHERE Title = 'Geometry'",
                DateTime.Now.AddHours(start).ToString("yyyy-MM-dd HH:mm"), DateTime.Now.AddHours(start + 2).ToString("yyyy-MM-dd HH:mm"));
            return (string)ServiceFixture.Get("GetStudentWiseLiveStream/SchoolId=621,StudentId=621,Date=2026-03-06")[0]["Status"];
        };
        Assert.Equal("Current", status(-1));
        Assert.Equal("Upcoming", status(1));

        // A bad date in the body is answered as a failure, and nothing is written.
        answer = post(new { SchoolId = "621", ClassID = "C620", Section = "620", Subject = "620", HWDate = "not a date", StaffID = "620", StartTime = "", EndTime = "", Hyperlink = "", Text = "Bad" });
        // An unparsable HWDate is answered with the status text Faild.
        Assert.Equal("Faild", (string)answer["Status"]);
        Assert.Empty(ServiceFixture.Get("GetStudentWiseLiveStream/SchoolId=621,StudentId=699,Date=2026-03-05"));
    }

    // Marks

    static JObject Mark(JToken student, int obt, int pra, int act, int orl)
    {
        // DeepClone leaves the row from the GET untouched, so z can be reused later for the term-2
        // mark with its MAUTOID still 0.
        JObject mark = (JObject)student.DeepClone();
        mark["Obt"] = obt; mark["Pra"] = pra; mark["Act"] = act; mark["Orl"] = orl;
        return mark;
    }

    [Fact]
    public void PostSubjectWiseMarksInsertsThenUpdatesWithGradeAndGetSubjectWiseMarksReadsThem()
    {
        // Student 630 is Student Z in section A with roll 1; student 631 is Student Y in section B
        // with roll 2.
        School(630, "631", "C630", 630, "S630", 630, 631);

        // Section 0 takes both sections, and OrderBy=Name puts Student Y first.
        JArray list = (JArray)ServiceFixture.Get("GetSubjectWiseMarks/SchoolId=630,ClassID=C630,Section=0,TermId=1,SubjectId=S630,OrderBy=Name");
        JToken sheet = list.Single();
        // SchoolId echoes the school id, not its code 631.
        Assert.Equal("630", (string)sheet["SchoolId"]);
        JArray students = (JArray)sheet["SubjectWiseStudentList"];
        Assert.Equal(new[] { "Student Y", "Student Z" }, students.Select(s => (string)s["StudentName"]));
        JToken y = students[0], z = students[1];
        // MAUTOID 0 marks a student with no saved mark; the maxima come from SubjectInfo's term-1
        // columns.
        Assert.Equal("0", (string)y["MAUTOID"]);
        Assert.Equal(80, (int)y["Max_Obt"]);
        Assert.Equal(10, (int)y["Max_Pra"]);
        Assert.Equal("1", (string)y["TermId"]);
        Assert.Equal("S630", (string)y["SubjectId"]);
        Assert.Equal("B", (string)y["SectionName"]);
        Assert.Equal("1", (string)y["Status"]);

        // 90 of 100 is A2 and passes; 32 of 100 is D and fails.
        JToken answer = ServiceFixture.Post("PostSubjectWiseMarks", new JObject { ["SchoolId"] = "630", ["SubjectWiseStudentList"] = new JArray(Mark(y, 76, 9, 3, 2), Mark(z, 28, 2, 1, 1)) });
        Assert.Equal("Success", (string)answer["Status"]);
        // Ordered by StudentId, row 0 is Z (630) and row 1 is Y (631); RESULT1 holds 1 for the
        // failing mark and 0 for the passing one.
        DataTable rows = ServiceFixture.Sql("SELECT StudentId, MCSID, OBTANMARKS1, MAXMARKS1, OBTAINPRACTICAL1, OBTORAL1, GRADE1, RESULT1, RTYPE1 FROM MARKS2 WHERE CLGID = 630 ORDER BY StudentId");
        Assert.Equal(2, rows.Rows.Count);
        Assert.Equal("C630", rows.Rows[0]["MCSID"]);
        Assert.Equal(28, Convert.ToInt32(rows.Rows[0]["OBTANMARKS1"]));
        Assert.Equal("D", rows.Rows[0]["GRADE1"]);
        Assert.Equal("1", rows.Rows[0]["RESULT1"]);
        Assert.Equal(76, Convert.ToInt32(rows.Rows[1]["OBTANMARKS1"]));
        // MAXMARKS1 keeps the theory maximum, 80, not the 100 total.
        Assert.Equal(80, Convert.ToInt32(rows.Rows[1]["MAXMARKS1"]));
        Assert.Equal("A2", rows.Rows[1]["GRADE1"]);
        Assert.Equal("0", rows.Rows[1]["RESULT1"]);
        Assert.Equal("1", rows.Rows[1]["RTYPE1"]);

        // Read back by roll number; the saved row (MAUTOID) is then updated in place.
        students = (JArray)ServiceFixture.Get("GetSubjectWiseMarks/SchoolId=630,ClassID=C630,Section=631,TermId=1,SubjectId=0,OrderBy=RollNo")[0]["SubjectWiseStudentList"];
        JToken saved = students.Single();
        Assert.Equal(76, (int)saved["Obt"]);
        Assert.NotEqual("0", (string)saved["MAUTOID"]);
        // Y's saved row is posted again with 41 + 5 + 3 + 2 = 51 of 100, which grades C1.
        ServiceFixture.Post("PostSubjectWiseMarks", new JObject { ["SchoolId"] = "630", ["SubjectWiseStudentList"] = new JArray(Mark(saved, 41, 5, 3, 2)) });
        rows = ServiceFixture.Sql("SELECT OBTANMARKS1, GRADE1, RESULT1 FROM MARKS2 WHERE CLGID = 630 AND StudentId = 631");
        Assert.Equal(1, rows.Rows.Count);
        Assert.Equal(41, Convert.ToInt32(rows.Rows[0]["OBTANMARKS1"]));
        Assert.Equal("C1", rows.Rows[0]["GRADE1"]);
        // Still two rows for the school, so the post with a nonzero MAUTOID updated the row rather
        // than inserting one.
        Assert.Equal(2, ServiceFixture.Sql("SELECT 1 FROM MARKS2 WHERE CLGID = 630").Rows.Count);

        // A new mark (MAUTOID 0) of another term fills that term's columns of the student's row.
        JObject term2 = Mark(z, 45, 0, 0, 0);
        // Z's clone still carries MAUTOID 0; with term 2's maxima set to 50 and 0, a mark of 45 of
        // 50 is 90 percent, which again grades A2.
        term2["TermId"] = "2"; term2["Max_Obt"] = 50; term2["Max_Pra"] = 0; term2["Max_Act"] = 0; term2["Max_Orl"] = 0;
        ServiceFixture.Post("PostSubjectWiseMarks", new JObject { ["SchoolId"] = "630", ["SubjectWiseStudentList"] = new JArray(term2) });
        // The term-2 mark lands in the OBTANMARKS2 and GRADE2 columns of Z's existing row, leaving
        // the term-1 mark of 28 in place.
        rows = ServiceFixture.Sql("SELECT OBTANMARKS1, OBTANMARKS2, GRADE2 FROM MARKS2 WHERE CLGID = 630 AND StudentId = 630");
        Assert.Equal(1, rows.Rows.Count);
        Assert.Equal(28, Convert.ToInt32(rows.Rows[0]["OBTANMARKS1"]));
        Assert.Equal(45, Convert.ToInt32(rows.Rows[0]["OBTANMARKS2"]));
        Assert.Equal("A2", rows.Rows[0]["GRADE2"]);
    }

    [Fact]
    public void GetSubjectWiseMarksJoinsTermsAndSkipsTermsThatAreNoNumber()
    {
        School(640, "641", "C640", 640, "S640", 640);
        // TermId=1,2 keeps its comma inside the route value and yields one row per term for the
        // student; term 2's Max_Obt is the 50 from SubjectInfo.Marks2.
        JArray students = (JArray)ServiceFixture.Get("GetSubjectWiseMarks/SchoolId=640,ClassID=0,Section=0,TermId=1,2,SubjectId=0,OrderBy=Scholar")[0]["SubjectWiseStudentList"];
        Assert.Equal(new[] { "1", "2" }, students.Select(s => (string)s["TermId"]).OrderBy(t => t));
        Assert.Equal(50, (int)students.Single(s => (string)s["TermId"] == "2")["Max_Obt"]);

        // The x in x,2 is skipped, leaving only term 2.
        students = (JArray)ServiceFixture.Get("GetSubjectWiseMarks/SchoolId=640,ClassID=0,Section=0,TermId=x,2,SubjectId=0,OrderBy=Name")[0]["SubjectWiseStudentList"];
        Assert.Equal("2", (string)students.Single()["TermId"]);

        // Term 0 or no term that is a number: one empty sheet.
        foreach (string term in new[] { "0", "x" })
            Assert.Empty(ServiceFixture.Get("GetSubjectWiseMarks/SchoolId=640,ClassID=0,Section=0,TermId=" + term + ",SubjectId=0,OrderBy=Name").Single()["SubjectWiseStudentList"]);

        // An unknown school: one empty sheet without a school.
        JToken sheet = ServiceFixture.Get("GetSubjectWiseMarks/SchoolId=699,ClassID=0,Section=0,TermId=1,SubjectId=0,OrderBy=Name").Single();
        Assert.Null((string)sheet["SchoolId"]);
        Assert.Empty(sheet["SubjectWiseStudentList"]);
    }

    // Online exam

    [Fact]
    public void OnlineExamShowsSubjectsAndQuestionsAndSavesAnswersUntilFinalSave()
    {
        // School 650 has one student, 650, in class C650.
        School(650, "651", "C650", 650, "S650", 650);
        ServiceFixture.Sql("INSERT INTO SubjectInfo (SubjectId, Sub_Code, SubjectName, MCSID, ClgId) VALUES (651, 'S651', 'Science', 'C650', 650)");
        // Of the four exams, only the two for class C650 in term 1 concern the student: Maths and
        // Science. The term-2 row and the C699 row must be ignored.
        ServiceFixture.Sql("INSERT INTO OnlineExam (ClgId, MCSID, SubjectId, Term, ExamDate, StartTime, EndTime, TotalMarks) VALUES (650, 'C650', 651, '1', '2026-03-06', '10:00', '11:00', 20), (650, 'C650', 650, '1', '2026-03-05', '10:00', '11:00', 10), (650, 'C650', 650, '2', '2026-04-05', '10:00', '11:00', 10), (650, 'C699', 650, '1', '2026-03-05', '09:00', '10:00', 10)");
        // The Maths term-1 questions are inserted as id 2 and then id 1, so the id order asserted
        // later has to come from sorting; the term-2 question must not be counted.
        ServiceFixture.Sql("INSERT INTO OnlineExamQuestion (QuestionId, ClgId, SubjectId, Term, Question, OptA, OptB, OptC, OptD, Marks) VALUES (2, 650, 650, '1', '3*3?', '6', '8', '9', '12', 5), (1, 650, 650, '1', '2+2?', '3', '4', '5', '6', 5), (1, 650, 650, '2', 'Other term', '', '', '', '', 1)");

        // Subjects come back by name, Maths before Science, with ExamDate as dd/MM/yyyy and counts
        // and marks as strings; Science has an exam but no question rows, so its count is 0.
        JArray subjects = (JArray)ServiceFixture.Post("StudentSubjectShow", new { StudentId = "650", ClgId = "650", Term = "1" });
        Assert.Equal(new[] { "Maths", "Science" }, subjects.Select(s => (string)s["Subject"]));
        Assert.Equal("05/03/2026", (string)subjects[0]["ExamDate"]);
        Assert.Equal("2", (string)subjects[0]["TotalQuestions"]);
        Assert.Equal("10", (string)subjects[0]["TotalMarks"]);
        Assert.Equal("0", (string)subjects[1]["TotalQuestions"]);
        // A student id with no Student row gets an empty array.
        Assert.Empty(ServiceFixture.Post("StudentSubjectShow", new { StudentId = "699", ClgId = "650", Term = "1" }));

        // Questions come back sorted by QuestionId, so 2+2? (id 1) comes before 3*3? (id 2).
        JArray questions = (JArray)ServiceFixture.Post("StudentTestQuestions", new { SubjectId = "650", ClgId = "650", StudentId = "650", Term = "1" });
        Assert.Equal(new[] { "2+2?", "3*3?" }, questions.Select(q => (string)q["Question"]));
        Assert.Equal("4", (string)questions[0]["OptB"]);
        Assert.Equal("5", (string)questions[1]["Marks"]);

        // Each call saves one answer; FinalSave is sent as text, 0 for a draft and true for the
        // submitting save.
        Func<string, string, string, JToken> save = (question, answer, final) => ServiceFixture.Post("QuestionAnsSaved", new { StudentId = "650", SubjectId = "650", Term = "1", ClgId = "650", QuestionId = question, Answer = answer, FinalSave = final });
        // Saving question 1 twice keeps one row holding the later answer, B.
        Assert.Equal("Answer Saved Successfully", (string)save("1", "A", "0")["Message"]);
        Assert.Equal("Success", (string)save("1", "B", "0")["Status"]);
        Assert.Equal("Test Submitted Successfully", (string)save("2", "C", "true")["Message"]);
        DataTable rows = ServiceFixture.Sql("SELECT QuestionId, Answer, FinalSave FROM OnlineExamAnswer WHERE ClgId = 650 ORDER BY QuestionId");
        Assert.Equal(new[] { "B", "C" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Answer"]));
        Assert.True(Convert.ToBoolean(rows.Rows[1]["FinalSave"]));

        // After submission, any further save is refused with Failed, and the stored answer to
        // question 1 stays B.
        JToken refused = save("1", "D", "0");
        Assert.Equal("Failed", (string)refused["Status"]);
        Assert.Equal("Test Already Submitted", (string)refused["Message"]);
        Assert.Equal("B", ServiceFixture.Sql("SELECT Answer FROM OnlineExamAnswer WHERE ClgId = 650 AND QuestionId = 1").Rows[0][0]);
    }
}
