/*
 * Seeds one shared directory of schools, classes, sections, subjects, staff, villages and students
 * the first time any test here runs. Each test then calls the service's GET templates and compares
 * list contents, order and formatting. Tests that change data add their own student in school 202,
 * so the seeded school-201 rows stay as the read-only tests expect. Writes are checked in the
 * Student and StudentDocuments tables and in the files under ServiceFixture.Site. Values keeps the
 * answer's order, for assertions that fix an order; Names sorts first, for those that don't.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// School directory and students through the running service. Schools 201 (code 251)
/// and 202 (code 252), classes 201 (X-None) and 202 (IX-Science), sections 201-203, staff 201-204,
/// students 201-204 of school 201 (those a test changes are put in school 202), mobiles 98200000xx.
/// </summary>
[Collection("Service")]
public class StudentsTests
{
    /// <summary>
    /// Guards the one-time seeding. The flag is static, so the inserts run once per test process
    /// rather than once per test class instance.
    /// </summary>
    static readonly object seedLock = new object();
    static bool seeded;

    // A 300 x 200 PNG, red.
    const string Picture = "iVBORw0KGgoAAAANSUhEUgAAASwAAADICAIAAADdvUsCAAACRUlEQVR4nO3TMQ0AMAzAsCIpfyiDVRg5ZskA8mTeLhCavAA+Z0KImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGImhJgJIWZCiJkQYiaEmAkhZkKImRBiJoSYCSFmQoiZEGIH9yUXc/cR9NwAAAAASUVORK5CYII=";

    /// <summary>
    /// Inserts the whole fixed directory and the four seeded students. It is called at the start of
    /// every test and does nothing after the first success.
    /// </summary>
    static void Seed()
    {
        lock (seedLock)
        {
            // seeded is set only after every insert has returned, so a seed that throws is tried
            // again by the next test.
            if (seeded) return;
            // One batch of statements. Several INSERTs give no column list and rely on each
            // table's column order. Login 201 may see class 201 sections 201 and 202 plus class
            // 202 section 203; login 202 only class 202 section 203. Staff 201 and 202 are
            // teachers of school 201, 203 is a clerk, and 204 teaches in school 202. Only staff
            // 201 lives in the hostel.
            ServiceFixture.Sql(
                "INSERT INTO tbl_college (ClgId, Clg_Code, Clg_Name) VALUES (201,'251','Alpha School'),(202,'252','Beta School');" +
                "INSERT INTO MasterClass VALUES (201,'X'),(202,'IX');" +
                "INSERT INTO MasterStream VALUES (201,'None'),(202,'Science');" +
                "INSERT INTO Master_Class_Stream (Class_Stre_Code, Class_Code, Stre_Code) VALUES ('201',201,201),('202',202,202);" +
                "INSERT INTO sectionmaster VALUES (201,'A','201',201),(202,'B','201',201),(203,'C','202',201);" +
                "INSERT INTO Section SELECT * FROM sectionmaster WHERE ClgId = 201;" +
                "INSERT INTO College_WiseClassStream_Mobile VALUES (201,'201',201),(201,'201',202),(201,'202',203);" +
                "INSERT INTO MOBILE_APP_CLASS_SECTION_PERMISSION VALUES (201,201,'TEACHER','201',201),(201,201,'TEACHER','201',202)," +
                " (201,201,'TEACHER','202',203),(201,202,'TEACHER','202',203);" +
                "INSERT INTO SubjectInfo (SubjectId, Sub_Code, SubjectName, MCSID, ClgId) VALUES (201,'S1','Maths','201',201)," +
                " (202,'S2','Hindi','201',201),(203,'S1','Maths','202',201),(204,'S3','Physics','202',201),(205,'S4','Art','201',202);" +
                "INSERT INTO MyVillage VALUES (201,'Rampur'),(202,'Alipur'),(203,'Beta Gaon');" +
                "INSERT INTO Vill_Clg_Wise VALUES (201,201),(202,201),(203,202);" +
                "INSERT INTO Department VALUES (201,'TEACHER',201),(202,'CLERK',201),(203,'TEACHER',202);" +
                "INSERT INTO Employee (StaffID, ClgId, StaffName, FatherName, Department, UserName, Password) VALUES" +
                " (201,201,'Ravi','Mohan',201,'9820000001','p'),(202,201,'Anil','Kamal',201,'9820000002','p')," +
                " (203,201,'Clerk','Das',202,'9820000003','p'),(204,202,'Beta','Teacher',203,'9820000004','p');" +
                "INSERT INTO Hostel VALUES (201,'Boys Hostel');" +
                "INSERT INTO Hostelers VALUES (201,201,201);");
            // Students 201 and 202 share mobile 9820000010. Students 203 and 204 share 9820000012,
            // and their class and section differ so the filters can separate them.
            AddStudent(201, 201, "201", 201, "2", "Bina", "9820000010", 201);
            AddStudent(202, 201, "201", 201, "1", "Amit", "9820000010", 202);
            AddStudent(203, 201, "202", 203, "3", "Chetan", "9820000012", 201);
            AddStudent(204, 201, "201", 202, "4", "Dev", "9820000012", 201);
            seeded = true;
        }
    }

    static void AddStudent(int id, int school, string cls, int section, string roll, string name, string mobile, int village)
    {
        ServiceFixture.Sql("INSERT INTO Student (StudentId, ClgId, MCSID, Section, ScholarNo, Admission_No, Roll_No, Student_name," +
            " Fathers_Name, Mother_Name, DOB, DateOfAdmission, Contact_No, Mobile, VillAutoID, DeActivate) VALUES" +
            " (@p0, @p1, @p2, @p3, 'SC' + @p4, 'AD' + @p4, @p5, @p6, 'F' + @p6, 'M' + @p6, '2012-03-05', '2020-04-01', @p7, '', @p8, 'P')",
            id, school, cls, section, id.ToString(), roll, name, mobile, village);
    }

    /// <summary>
    /// Reads one field from each element in the order the service answered, for assertions that fix
    /// that order.
    /// </summary>
    static string[] Values(JToken list, string key) { return list.Select(x => (string)x[key]).ToArray(); }

    /// <summary>
    /// Sorts the field values and joins them with commas, so the assertion ignores the answer's
    /// order.
    /// </summary>
    static string Names(JToken list, string key) { return string.Join(",", Values(list, key).OrderBy(x => x)); }

    // ---- School directory ----

    [Fact]
    public void DirectoryListsSchoolsClassesSectionsSubjectsTeachersDepartmentsVillagesAndTerms()
    {
        Seed();
        var schools = ServiceFixture.Get("GETALLSchool");
        // A school's Clg_Name is answered as code, dash and name.
        Assert.Equal("251-Alpha School", (string)schools.Single(s => (string)s["ClgId"] == "201")["Clg_Name"]);
        Assert.Equal("252", (string)schools.Single(s => (string)s["ClgId"] == "202")["Clg_Code"]);

        var classes = ServiceFixture.Get("GETALLClasses");
        // CName joins class and stream with '-'.
        Assert.Equal("X-None", (string)classes.Single(c => (string)c["Class_Stre_Code"] == "201")["CName"]);
        Assert.Equal("IX-Science", (string)classes.Single(c => (string)c["Class_Stre_Code"] == "202")["CName"]);

        var mine = ServiceFixture.Get("GETALLClassesSChoolWise/ClgId=201,LoginId=201,LoginRole=TEACHER");
        // The school-wise list drops a "-None" stream, so class 201 shows as "X" while class 202
        // stays "IX-Science". SNo numbers the rows from 1.
        Assert.Equal("IX-Science,X", Names(mine, "CName"));
        Assert.Equal("1,2", Names(mine, "SNo"));

        var sections = ServiceFixture.Get("School_Class_Section/SchoolId=201,LoginId=201,LoginRole=TEACHER,ClassID=201");
        // Class 201 gives only sections A and B. Section C belongs to class 202.
        Assert.Equal("201,202", Names(sections, "SectionID"));
        Assert.Equal("A,B", Names(sections, "SectionName"));

        var subjects = ServiceFixture.Get("GetAllSubjectClass/SchoolId=201,ClassID=201");
        // Only class 201 subjects of school 201, in stored order. Art (205) belongs to school 202
        // and is left out.
        Assert.Equal(new[] { "S1", "S2" }, Values(subjects, "SubjectCode"));
        Assert.Equal(new[] { "Maths", "Hindi" }, Values(subjects, "SubjectName"));

        // GETALLTeacher takes the school code 251, not the id. The clerk and the teacher of school
        // 202 are left out. Each name is "name - father name", with Anil before Ravi.
        var teachers = ServiceFixture.Get("GETALLTeacher/ClgId=251");
        Assert.Equal(new[] { "Anil - Kamal", "Ravi - Mohan" }, Values(teachers, "TeacherName"));
        Assert.Equal(new[] { "202", "201" }, Values(teachers, "StaffID"));

        var departments = ServiceFixture.Get("GETALLDepartmentSchoolWise/SchoolId=201");
        // This template takes the school id 201, and lists both departments of that school.
        Assert.Equal("CLERK,TEACHER", Names(departments, "DepartmentName"));

        var villages = ServiceFixture.Get("GETVillage/SchoolId=251");
        // Villages also take the code. Beta Gaon is linked to school 202 and is left out. Alipur
        // comes before Rampur, and VillID follows the same order.
        Assert.Equal(new[] { "Alipur", "Rampur" }, Values(villages, "VillName"));
        Assert.Equal(new[] { "202", "201" }, Values(villages, "VillID"));

        var terms = ServiceFixture.Get("GetAllTerm");
        // Terms are a fixed list of eight, with ids 1 to 8 in order.
        Assert.Equal(Enumerable.Range(1, 8).Select(i => i.ToString()).ToArray(), Values(terms, "TermID"));
        Assert.Equal("I Term", (string)terms[0]["TermText"]);
        Assert.Equal("Unit Test IInd", (string)terms[7]["TermText"]);
    }

    [Fact]
    public void DirectoryTakesATeachersMobileForTheSchoolAndSeveralClassesAtOnce()
    {
        Seed();
        // A 10-digit id is a teacher's user name: the teacher list holds that teacher only.
        var teachers = ServiceFixture.Get("GETALLTeacher/ClgId=9820000002");
        Assert.Equal("202", (string)teachers.Single()["StaffID"]);
        // A teacher's ten-digit mobile stands for that teacher's school, both for villages and for
        // subjects.
        Assert.Equal(new[] { "Alipur", "Rampur" }, Values(ServiceFixture.Get("GETVillage/SchoolId=9820000001"), "VillName"));
        // Class 202 of school 201 has Maths and Physics.
        Assert.Equal("Maths,Physics", Names(ServiceFixture.Get("GetAllSubjectClass/SchoolId=9820000001,ClassID=202"), "SubjectName"));

        // Several classes: each section named with its class, "-None" dropped, ordered by that name.
        var sections = ServiceFixture.Get("School_Class_Section/SchoolId=201,LoginId=201,LoginRole=TEACHER,ClassID=201,202");
        // Sorted by the built name, "IX-Science (C)" comes before "X (A)", and SectionID follows
        // that order.
        Assert.Equal(new[] { "IX-Science (C)", "X (A)", "X (B)" }, Values(sections, "SectionName"));
        Assert.Equal(new[] { "203", "201", "202" }, Values(sections, "SectionID"));

        var subjects = ServiceFixture.Get("GetAllSubjectClass/SchoolId=251,ClassID=201,202");
        // S1 is Maths in both classes yet appears once, so subjects across several classes are
        // made distinct by code.
        Assert.Equal(new[] { "S1", "S2", "S3" }, Values(subjects, "SubjectCode"));

        // Another login sees only the classes and sections it is given.
        var other = ServiceFixture.Get("GETALLClassesSChoolWise/ClgId=201,LoginId=202,LoginRole=TEACHER");
        // Login 202 has a permission only for class 202.
        Assert.Equal("202", (string)other.Single()["Class_Stre_Code"]);
        // Login 202 has no section of class 201, so the answer is an empty array rather than an
        // error.
        Assert.Empty(ServiceFixture.Get("School_Class_Section/SchoolId=201,LoginId=202,LoginRole=TEACHER,ClassID=201"));
    }

    [Fact]
    public void DirectoryAnswersEmptyForAnUnknownSchoolOrLogin()
    {
        Seed();
        // Unknown codes, ids and mobiles all answer 200 with an empty array.
        Assert.Empty(ServiceFixture.Get("GETALLTeacher/ClgId=299"));
        Assert.Empty(ServiceFixture.Get("GETALLTeacher/ClgId=9820000099"));
        Assert.Empty(ServiceFixture.Get("GETVillage/SchoolId=299"));
        Assert.Empty(ServiceFixture.Get("GetAllSubjectClass/SchoolId=9820000099,ClassID=201"));
        Assert.Empty(ServiceFixture.Get("GETALLDepartmentSchoolWise/SchoolId=299"));
        // Every seeded permission row has role TEACHER, so the SCHOOL role with login 201 sees no
        // class.
        Assert.Empty(ServiceFixture.Get("GETALLClassesSChoolWise/ClgId=201,LoginId=201,LoginRole=SCHOOL"));
    }

    // ---- Students ----

    [Fact]
    public void StudentsOfAMobileAndTheirInformation()
    {
        Seed();

        var all = ServiceFixture.Get("GETALLSTUDENTS/Mob=9820000010");
        // Amit comes before Bina, so all[1] below is Bina.
        Assert.Equal(new[] { "Amit", "Bina" }, Values(all, "Stu_Name"));
        Assert.Equal(new[] { "202", "201" }, Values(all, "StudentId"));
        Assert.Equal("FBina", (string)all[1]["F_Name"]);
        Assert.Equal("201", (string)all[1]["ClassID"]);
        // The school-wise variant accepts either the code 251 or the id 201 and must return the
        // same JSON as the plain list.
        Assert.Equal(all.ToString(), ServiceFixture.Get("GETALLSTUDENTS_SchoolWise/Mob=9820000010,ClgId=251").ToString());
        Assert.Equal(all.ToString(), ServiceFixture.Get("GETALLSTUDENTS_SchoolWise/Mob=9820000010,ClgId=201").ToString());
        Assert.Empty(ServiceFixture.Get("GETALLSTUDENTS_SchoolWise/Mob=9820000010,ClgId=202"));

        // STUDENTINFO is asked by code 251, but College is answered with the id "201".
        var info = ServiceFixture.Get("STUDENTINFO/ClgId=251,StudentId=201").Single();
        Assert.Equal("Bina", (string)info["Name"]);
        // Dates are formatted as day, short month, year: 2012-03-05 becomes 05-Mar-2012.
        Assert.Equal("05-Mar-2012", (string)info["Dob"]);
        Assert.Equal("Boys Hostel", (string)info["Hostel"]);
        Assert.Equal("X-None", (string)info["Class"]);
        Assert.Equal("X", (string)info["ClassInRoman"]);
        Assert.Equal("A", (string)info["Section"]);
        Assert.Equal("Rampur", (string)info["Village"]);
        Assert.Equal("201", (string)info["College"]);
        // No photo is stored, so Photo is the shipped Photo.jpg placeholder in base64.
        Assert.Equal(ServiceFixture.Placeholder("Photo.jpg"), (string)info["Photo"]);
        var other = ServiceFixture.Get("STUDENTINFO/ClgId=201,StudentId=203").Single();
        // A student without a hostel row gets an empty Hostel, not null.
        Assert.Equal("", (string)other["Hostel"]);
        Assert.Equal("IX-Science", (string)other["Class"]);

        var list = ServiceFixture.Get("GetStudentList/SchoolId=201,Mobile=9820000010");
        Assert.Equal(new[] { "Amit", "Bina" }, Values(list, "StudentName"));
        Assert.Equal("Rampur", (string)list[1]["Village"]);
        Assert.Equal("X-None", (string)list[1]["ClassName"]);
        Assert.Equal("05-Mar-2012", (string)list[1]["DOB"]);
        Assert.Equal("01-Apr-2020", (string)list[1]["DateOfAdmission"]);
        // Without a stored Photo_url, the list gives the default image path.
        Assert.Equal("/StudentPhoto/no-image.png", (string)list[1]["StudentImage"]);

        var cls = ServiceFixture.Get("GetStudentsList/SchoolId=201,ClassID=201,Section=201");
        Assert.Equal(new[] { "Amit", "Bina" }, Values(cls, "StudentName"));
        Assert.Equal("Alpha School", (string)cls[0]["SchoolName"]);
        // RegNo is the ScholarNo that AddStudent built ("SC" + id).
        Assert.Equal("SC201", (string)cls[1]["RegNo"]);
    }

    [Fact]
    public void StudentListsFilterByClassAndSectionAndSumFees()
    {
        Seed();
        // Class 0 and section 0 mean all; a teacher's mobile stands for the school's code; by roll number.
        var school = ServiceFixture.Get("GetStudentsList/SchoolId=9820000001,ClassID=0,Section=0");
        Assert.Equal(new[] { "Amit", "Bina", "Chetan", "Dev" }, Values(school, "StudentName"));
        Assert.Equal(new[] { "X", "X", "IX", "X" }, Values(school, "ClassName"));
        Assert.Equal("251", (string)school[0]["SchoolId"]);
        Assert.Equal(new[] { "Amit", "Bina", "Dev" }, Values(ServiceFixture.Get("GetStudentsList/SchoolId=251,ClassID=201,Section=0"), "StudentName"));
        // Section 202 holds only student 204.
        Assert.Equal(new[] { "Dev" }, Values(ServiceFixture.Get("GetStudentsList/SchoolId=201,ClassID=0,Section=202"), "StudentName"));
        Assert.Empty(ServiceFixture.Get("GetStudentsList/SchoolId=299,ClassID=0,Section=0"));

        // Two fee rows for student 203 give TotalFee 1000 + 500 = 1500 and BalFee 400 + 500 = 900.
        ServiceFixture.Sql("INSERT INTO FEE_DETAILS_STUDENTS (FDID, SWFID, StudentId, FTotal, FBAL_AMT) VALUES (201,201,203,1000,400),(202,201,203,500,500)");
        var fees = ServiceFixture.Get("GetStudentList/SchoolId=201,Mobile=9820000012");
        Assert.Equal(new[] { "Chetan", "Dev" }, Values(fees, "StudentName"));
        Assert.Equal("1500", (string)fees[0]["TotalFee"]);
        Assert.Equal("900", (string)fees[0]["BalFee"]);
        // Student 204 has no fee rows, so TotalFee is an empty string, not 0.
        Assert.Equal("", (string)fees[1]["TotalFee"]);
        Assert.Equal("IX-Science", (string)fees[0]["ClassName"]);
        Assert.Equal("C", (string)fees[0]["SectionName"]);

        // A student without a birth or admission date is listed with those dates empty.
        AddStudent(214, 202, "201", 201, "14", "Undated", "9820000025", 201);
        ServiceFixture.Sql("UPDATE Student SET DOB = NULL, DateOfAdmission = NULL WHERE StudentId = 214");
        var undated = ServiceFixture.Get("GetStudentList/SchoolId=202,Mobile=9820000025").Single();
        // Joining the three values with '|' shows both dates empty: "Undated||".
        Assert.Equal("Undated||", undated["StudentName"] + "|" + undated["DOB"] + "|" + undated["DateOfAdmission"]);
    }

    [Fact]
    public void NsoStatusTogglesBetweenActiveAndPassive()
    {
        Seed();
        // A fresh student in school 202 that starts with DeActivate 'P'.
        AddStudent(210, 202, "201", 201, "10", "Nso", "9820000020", 201);
        Func<string> status = () => (string)ServiceFixture.Sql("SELECT DeActivate FROM Student WHERE StudentId = 210").Rows[0][0];
        var answer = ServiceFixture.Get("StudentNsoStatus/StudentId=210").Single();
        Assert.Equal("Success", (string)answer["Status"]);
        Assert.Equal("NSO status Updated Successfully", (string)answer["Message"]);
        // The first call switches 'P' to 'A'; the second switches it back.
        Assert.Equal("A", status());
        ServiceFixture.Get("StudentNsoStatus/StudentId=210");
        Assert.Equal("P", status());
        // The seeded student 201 is untouched by the toggles.
        Assert.Equal("P", (string)ServiceFixture.Sql("SELECT DeActivate FROM Student WHERE StudentId = 201").Rows[0][0]);
    }

    [Fact]
    public void UpdateStudentProfileWritesTheStudentsRowAndReportsABadDate()
    {
        Seed();
        AddStudent(211, 202, "201", 201, "11", "Old", "9820000021", 201);
        // Every field is sent as a string. DOB is given day first, while DateOfAdmission uses
        // year-month-day.
        var profile = new Dictionary<string, string>
        {
            { "StudentId", "211" }, { "SchoolId", "202" }, { "StudentName", "New Name" }, { "FatherName", "Papa" }, { "MotherName", "Mama" },
            { "Mobile", "9820000022" }, { "Mobile_2", "9820000023" }, { "AdharNo", "123412341234" }, { "Address", "Main Road" },
            { "RollNo", "7" }, { "PenNo", "PEN7" }, { "ScholarNo", "SCH7" }, { "DOB", "05/04/2012" }, { "DateOfAdmission", "2021-04-01" },
            { "UserId", "201" }, { "app_version", "1.0" }, { "Gender", "F" }, { "BloodGroup", "B+" }, { "height", "120" }, { "weight", "30" },
        };
        var answer = ServiceFixture.Post("UpdateStudentProfile", profile);
        Assert.Equal("Success", (string)answer["Status"]);
        Assert.Equal("Update Successfully", (string)answer["Message"]);
        DataRow row = ServiceFixture.Sql("SELECT * FROM Student WHERE StudentId = 211").Rows[0];
        // The expected order shows how fields map to columns: Mobile is stored in Contact_No,
        // Mobile_2 in Mobile, PenNo in Admission_No, and ScholarNo in ScholarNo.
        Assert.Equal("New Name|Papa|Mama|9820000022|9820000023|123412341234|Main Road|7|PEN7|SCH7|F|B+|120|30",
            string.Join("|", new[] { "Student_name", "Fathers_Name", "Mother_Name", "Contact_No", "Mobile", "AdharNo", "Address", "Roll_No",
                "Admission_No", "ScholarNo", "Gender", "BloodGroup", "height", "weight" }.Select(c => row[c].ToString())));
        // "05/04/2012" is read day first, giving 5 April 2012.
        Assert.Equal(new DateTime(2012, 4, 5), (DateTime)row["DOB"]);
        Assert.Equal(new DateTime(2021, 4, 1), (DateTime)row["DateOfAdmission"]);

        // An empty date keeps the stored one; a date that is no date fails the update.
        profile["DOB"] = ""; profile["StudentName"] = "Again";
        Assert.Equal("Success", (string)ServiceFixture.Post("UpdateStudentProfile", profile)["Status"]);
        row = ServiceFixture.Sql("SELECT Student_name, DOB FROM Student WHERE StudentId = 211").Rows[0];
        Assert.Equal("Again", row["Student_name"]);
        Assert.Equal(new DateTime(2012, 4, 5), (DateTime)row["DOB"]);
        // Month 31 can't be parsed. The update fails as a whole, so the name "Never" is not
        // written either.
        profile["DOB"] = "31/31/2012"; profile["StudentName"] = "Never";
        Assert.Equal("Faild", (string)ServiceFixture.Post("UpdateStudentProfile", profile)["Status"]);
        Assert.Equal("Again", ServiceFixture.Sql("SELECT Student_name FROM Student WHERE StudentId = 211").Rows[0][0]);
    }

    [Fact]
    public void PostStudentPhotoSavesAJpegAndThePhotoThatStudentInfoThenShows()
    {
        Seed();
        AddStudent(212, 202, "201", 201, "12", "Photo", "9820000024", 201);
        // The photo file is named after the student id under the site's StudentPhoto folder.
        string file = Path.Combine(ServiceFixture.Site, "StudentPhoto", "212.jpg");
        var answer = ServiceFixture.Post("PostStudentPhoto", new { SchoolId = "202", StudentId = "212", StudentImage = Picture });
        Assert.Equal("Success", (string)answer["Status"]);
        Assert.Equal("Student Photo Uploaded Successfully", (string)answer["Message"]);
        byte[] saved = File.ReadAllBytes(file);
        // FF D8 is the JPEG start-of-image marker, so the PNG sent is saved as a JPEG file.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, saved.Take(2).ToArray());
        DataRow row = ServiceFixture.Sql("SELECT Photo, Photo_url FROM Student WHERE StudentId = 212").Rows[0];
        Assert.Equal("/StudentPhoto/212.jpg", row["Photo_url"]);
        // The Photo column keeps the bytes exactly as sent, while the file holds the converted
        // JPEG.
        Assert.Equal(Convert.FromBase64String(Picture), (byte[])row["Photo"]);
        Assert.Equal("/StudentPhoto/212.jpg", (string)ServiceFixture.Get("GetStudentList/SchoolId=202,Mobile=9820000024").Single()["StudentImage"]);

        // STUDENTINFO answers the stored photo as a thumbnail of at most 150 x 150 (here 150 x 100, PNG).
        byte[] thumb = Convert.FromBase64String((string)ServiceFixture.Get("STUDENTINFO/ClgId=202,StudentId=212").Single()["Photo"]);
        // Bytes 16 to 23 of a PNG are the IHDR width and height as big-endian integers. 300 x 200
        // scaled to fit 150 x 150 keeps its ratio and gives 150 x 100.
        Assert.Equal(new byte[] { 0, 0, 0, 150, 0, 0, 0, 100 }, thumb.Skip(16).Take(8).ToArray());

        // A second photo replaces the first; what is no picture fails and keeps the stored one.
        Assert.Equal("Success", (string)ServiceFixture.Post("PostStudentPhoto", new { SchoolId = "202", StudentId = "212", StudentImage = Picture })["Status"]);
        // Four bytes that decode to no image are refused. The checks after it show the Photo
        // column and the file unchanged.
        var bad = ServiceFixture.Post("PostStudentPhoto", new { SchoolId = "202", StudentId = "212", StudentImage = Convert.ToBase64String(new byte[] { 1, 2, 3, 4 }) });
        Assert.Equal("Failed", (string)bad["Status"]);
        Assert.Equal(Convert.FromBase64String(Picture), (byte[])ServiceFixture.Sql("SELECT Photo FROM Student WHERE StudentId = 212").Rows[0][0]);
        Assert.True(File.Exists(file));

        // A stored photo that is no picture shows as the default picture.
        ServiceFixture.Sql("UPDATE Student SET Photo = @p0 WHERE StudentId = 212", new byte[] { 1, 2, 3, 4 });
        // The stored bytes are no image, so STUDENTINFO falls back to the same placeholder used
        // when no photo is stored.
        Assert.Equal(ServiceFixture.Placeholder("Photo.jpg"), (string)ServiceFixture.Get("STUDENTINFO/ClgId=202,StudentId=212").Single()["Photo"]);
    }

    [Fact]
    public void PostStudentDocumentsSavesTheSentOnesAndKeepsTheOthers()
    {
        Seed();
        // The sixteen document fields that PostStudentDocuments reads. Every request sends all of
        // them.
        string[] names = { "student_tc", "student_admission_form", "student_board_registration_form", "student_result", "student_birth_certificate",
            "student_aadhar_front", "student_aadhar_back", "father_photo", "father_aadhar_front", "father_aadhar_back", "mother_photo",
            "mother_aadhar_front", "mother_aadhar_back", "guardian_photo", "guardian_aadhar_front", "guardian_aadhar_back" };
        // Builds a request for student 213 in which the named fields carry the picture and every
        // other field is an empty string.
        Func<string, string[], JToken> post = (school, sent) =>
        {
            var body = names.ToDictionary(n => n, n => sent.Contains(n) ? Picture : "");
            body["SchoolId"] = school; body["StudentId"] = "213"; body["UserId"] = "201"; body["app_version"] = "1.0";
            return ServiceFixture.Post("PostStudentDocuments", body);
        };
        var answer = post("201", new[] { "student_tc", "father_photo" });
        Assert.Equal("Success", (string)answer["Status"]);
        Assert.Equal("Student Documents Uploaded Successfully", (string)answer["Message"]);
        // Each document is saved as school_student_field.jpg under the StudentDocuments folder.
        Assert.True(File.Exists(Path.Combine(ServiceFixture.Site, "StudentDocuments", "201_213_student_tc.jpg")));
        // The second request sends only mother_photo, and its empty fields leave the paths stored
        // by the first request (checked below).
        Assert.Equal("Success", (string)post("201", new[] { "mother_photo" })["Status"]);

        DataRow row = ServiceFixture.Sql("SELECT * FROM StudentDocuments WHERE StudentId = 213 AND SchoolId = 201").Rows[0];
        Assert.Equal("/StudentDocuments/201_213_student_tc.jpg", row["student_tc"]);
        Assert.Equal("/StudentDocuments/201_213_father_photo.jpg", row["father_photo"]);
        Assert.Equal("/StudentDocuments/201_213_mother_photo.jpg", row["mother_photo"]);
        // A field that was never sent stays NULL.
        Assert.Equal(DBNull.Value, row["student_result"]);
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(ServiceFixture.Site, "StudentDocuments", "201_213_mother_photo.jpg")).Take(2).ToArray());

        // A document that is no picture fails and keeps the stored one.
        var notPicture = names.ToDictionary(n => n, n => n == "student_tc" ? Convert.ToBase64String(new byte[] { 1, 2, 3, 4 }) : "");
        notPicture["SchoolId"] = "201"; notPicture["StudentId"] = "213"; notPicture["UserId"] = "201"; notPicture["app_version"] = "1.0";
        // One field that is no image makes the whole request fail, and the earlier file for that
        // field is kept.
        Assert.Equal("Failed", (string)ServiceFixture.Post("PostStudentDocuments", notPicture)["Status"]);
        Assert.True(File.Exists(Path.Combine(ServiceFixture.Site, "StudentDocuments", "201_213_student_tc.jpg")));

        // A school id that leaves the documents folder is refused.
        var bad = post("../201", new[] { "student_tc" });
        // A school id containing "../" is refused before anything is written, with its own
        // message.
        Assert.Equal("Failed", (string)bad["Status"]);
        Assert.Equal("Invalid SchoolId or StudentId", (string)bad["Message"]);
    }

    [Fact]
    public void PostSchoolLocationAddsOnlyANewLocation()
    {
        Seed();
        Func<string, string, JToken> post = (lat, lng) => ServiceFixture.Post("PostSchoolLocation", new { SchoolId = "202", latitude = lat, longitude = lng });
        // The second post repeats the first location and the third changes only the latitude. All
        // three answer Success.
        foreach (var answer in new[] { post("26.1", "80.2"), post("26.1", "80.2"), post("26.3", "80.2") })
        {
            Assert.Equal("Success", (string)answer["Status"]);
            Assert.Equal("Location updated successfully", (string)answer["Message"]);
        }
        var rows = ServiceFixture.Sql("SELECT latitude, longitude FROM tbl_college_location WHERE ClgId = 202 ORDER BY latitude").Rows;
        // Only two rows exist, so the repeated location was not stored again.
        Assert.Equal(new[] { "26.1/80.2", "26.3/80.2" }, rows.Cast<DataRow>().Select(r => r[0] + "/" + r[1]).ToArray());
    }

    [Fact]
    public void StudentsAnswerEmptyOrSuccessForAnUnknownStudent()
    {
        Seed();
        // An unknown student or mobile answers 200 with an empty array.
        Assert.Empty(ServiceFixture.Get("STUDENTINFO/ClgId=201,StudentId=299"));
        Assert.Empty(ServiceFixture.Get("GETALLSTUDENTS/Mob=9820000099"));
        Assert.Empty(ServiceFixture.Get("GetStudentList/SchoolId=201,Mobile=9820000099"));
        // The toggle of an unknown or non-numeric id changes nothing and still reports success.
        Assert.Equal("Success", (string)ServiceFixture.Get("StudentNsoStatus/StudentId=abc").Single()["Status"]);
        // None of the seeded students 201 to 204 has been switched to 'A', so the toggle with a
        // bad id changed no row.
        Assert.Equal(0, ServiceFixture.Sql("SELECT COUNT(*) FROM Student WHERE DeActivate = 'A' AND StudentId BETWEEN 201 AND 204").Rows[0][0]);
    }
}
