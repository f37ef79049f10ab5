/*
 * Checks sign-in, password, SMS and profile endpoints by seeding rows straight into SQL, calling
 * the running service over HTTP through ServiceFixture, and then reading the JSON answer, the
 * tables and the SMS log. The helpers School, Parent and Staff each write one row to tbl_college,
 * tblLogin or Employee. AutoUpdate reads the app version that the login answers repeat. All tests
 * join the "Service" collection, so they share one service and one database. Rows are never
 * removed, so tests pick their own school ids and mobile numbers rather than relying on an empty
 * table.
 */
using System;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Sign in (LOGIN, SchoolLogin, PostLogin), passwords (ChangePasswordU,
/// ChangePasswordSchoolU, ForgetPassword with its SMS) and sign-up and profile (SignUpUserDetails,
/// PostSignUpUser, PostUserEditProfile, PostUpdateFcmKey, MobileAutoUpdate), through the running
/// service. Schools, staff ids 100-199, mobile numbers 98100000xx.
/// </summary>
[Collection("Service")]
public class SignInTests
{
    /// <summary>
    /// The message the service sends when credentials don't match. LOGIN, SchoolLogin, PostLogin,
    /// both password changes and PostUserEditProfile are all checked against this one text.
    /// </summary>
    const string Invalid = "Invalid Uname And Password";

    /// <summary>
    /// Adds one school. Its mobile is "98100000" followed by the last two digits of the id, and its
    /// logo is "logo" + id + ".png". For example, 105 gives mobile 9810000005 and logo logo105.png,
    /// which the PostLogin test checks. The default modules alternate on and off, and distance
    /// "NULL" leaves max_attendance_distance empty.
    /// </summary>
    static void School(int clgId, string pass, string modules = "1,0,1,0,1,0,1,0,1,0", string distance = "NULL")
    {
        // Only the id, name, password, mobile and logo are passed as @p0..@p4. The ten module
        // flags and the distance are pasted into the SQL text as written. Callers must therefore
        // pass SQL literals: exactly ten comma-separated values in the order of the Module_
        // columns, and a number or NULL for the distance.
        ServiceFixture.Sql("INSERT INTO tbl_college (ClgId, Clg_Name, Clg_Pass, clg_mobile, Clg_Logo, Module_FeeDeposit, Module_Assignment,"
            + " Module_Attendance, Module_Result, Module_LiveClass, Module_UploadPhoto, Module_Diary, Module_AdmissionForm, Module_EditProfile,"
            + " Module_Documents, max_attendance_distance) VALUES (@p0, @p1, @p2, @p3, @p4, " + modules + ", " + distance + ")",
            clgId, "School " + clgId, pass, "98100000" + (clgId % 100).ToString("00"), "logo" + clgId + ".png");
    }

    /// <summary>
    /// Adds one tblLogin row, which links a parent mobile to one school. Calling it again with the
    /// same mobile and another school gives that parent several schools. Pass an Active value other
    /// than "A" to make a row that LOGIN must skip.
    /// </summary>
    static void Parent(string mobile, string pass, int clgId, string active = "A")
    {
        ServiceFixture.Sql("INSERT INTO tblLogin (UserName, Password, ClgId, Active) VALUES (@p0, @p1, @p2, @p3)", mobile, pass, clgId, active);
    }

    /// <summary>
    /// Adds a staff member. UserName is the name used to sign in through SchoolLogin and PostLogin,
    /// and the mobile comes back as Mobile in PostLogin.
    /// </summary>
    static void Staff(int staffId, int clgId, string userName, string pass, string mobile)
    {
        ServiceFixture.Sql("INSERT INTO Employee (StaffID, ClgId, StaffName, MobileNo, UserName, Password) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
            staffId, clgId, "Staff " + staffId, mobile, userName, pass);
    }

    /// <summary>
    /// Reads the version from the first MobAutoUpdate row at call time. Tests call it just before
    /// signing in and compare against that value, because
    /// MobileAutoUpdateSetsTheVersionTheLoginsReturn rewrites it. A fixed expected value would make
    /// those tests depend on the order they run in.
    /// </summary>
    static string AutoUpdate()
    {
        return ServiceFixture.Sql("SELECT AutoUpdate FROM MobAutoUpdate").Rows[0][0].ToString();
    }

    // Sign in ---------------------------------------------------------------------------------------

    [Fact]
    public void LoginAnswersOncePerActiveSchoolOfTheParent()
    {
        School(101, "s101");
        School(102, "s102");
        School(103, "s103");
        Parent("9810000001", "pw1", 101);
        Parent("9810000001", "pw1", 102);
        // This third row has Active "D", so LOGIN must answer only for schools 101 and 102.
        Parent("9810000001", "pw1", 103, "D");
        string autoUpdate = AutoUpdate();

        JArray answer = (JArray)ServiceFixture.Get("LOGIN/UserName=9810000001,Pass=pw1");

        // The names are sorted before comparing, so the assertion doesn't depend on the order of
        // the rows in the answer.
        Assert.Equal(new[] { "School 101", "School 102" }, answer.Select(a => (string)a["SchoolName"]).OrderBy(n => n));
        Assert.All(answer, a => Assert.Equal("Login Successfully", (string)a["Message"]));
        // Substring(7) drops "School " (seven characters) and leaves the id, so "School 101" must
        // come with "logo101.png". Each row's logo must belong to the school on that same row.
        Assert.All(answer, a => Assert.Equal("logo" + ((string)a["SchoolName"]).Substring(7) + ".png", (string)a["SchoolLogo"]));
        Assert.All(answer, a => Assert.Equal(autoUpdate, (string)a["AutoUpdate"]));
    }

    [Fact]
    public void LoginFallsBackToSignedUpUserAndRejectsAWrongPassword()
    {
        // This user exists only in MobileDirectUser and has no tblLogin row, so a successful LOGIN
        // shows the fallback to signed-up users.
        ServiceFixture.Sql("INSERT INTO MobileDirectUser (STUDENT_NAME, SCHOOL_NAME, MOBILE_USERID, PASSWORD) VALUES ('Asha', 'Sunrise Public', '9810000002', 'su2')");
        Parent("9810000003", "pw3", 101);

        JArray direct = (JArray)ServiceFixture.Get("LOGIN/UserName=9810000002,Pass=su2");
        Assert.Single(direct);
        Assert.Equal("Sunrise Public", (string)direct[0]["SchoolName"]);
        // A signed-up user has no school row, so the logo is answered as an empty string rather
        // than left out.
        Assert.Equal("", (string)direct[0]["SchoolLogo"]);
        Assert.Equal("Login Successfully", (string)direct[0]["Message"]);

        // The mobile exists in tblLogin but the password is wrong. The answer is still one row,
        // carrying the Invalid message and no SchoolName.
        JArray wrong = (JArray)ServiceFixture.Get("LOGIN/UserName=9810000003,Pass=nope");
        Assert.Single(wrong);
        Assert.Equal(Invalid, (string)wrong[0]["Message"]);
        Assert.Null((string)wrong[0]["SchoolName"]);
    }

    [Fact]
    public void SchoolLoginTakesTheSchoolIdOrAStaffUserName()
    {
        School(104, "s104");
        // The staff id equals the school id (104), so the last assertion can show that the id path
        // checks only the school's password.
        Staff(104, 104, "rk104", "t104", "9810000004");

        // A numeric user name is matched against the school's ClgId and Clg_Pass.
        JArray school = (JArray)ServiceFixture.Get("SchoolLogin/UserName=104,Pass=s104");
        Assert.Equal("Login Successfully", (string)school.Single()["Message"]);
        Assert.Equal("School 104", (string)school[0]["SchoolName"]);
        Assert.Equal("logo104.png", (string)school[0]["SchoolLogo"]);

        // A staff user name signs in and is answered with the name of that staff member's school.
        JArray staff = (JArray)ServiceFixture.Get("SchoolLogin/UserName=rk104,Pass=t104");
        Assert.Equal("Login Successfully", (string)staff.Single()["Message"]);
        Assert.Equal("School 104", (string)staff[0]["SchoolName"]);

        // The id 104 with the staff password t104 fails. A staff member can't sign in by id, only
        // by user name.
        Assert.Equal(Invalid, (string)((JArray)ServiceFixture.Get("SchoolLogin/UserName=104,Pass=t104")).Single()["Message"]);
    }

    [Fact]
    public void PostLoginSchoolGetsModulesDistanceAndLocations()
    {
        School(105, "s105", "1,0,1,0,1,0,1,0,1,0", "250");
        ServiceFixture.Sql("INSERT INTO tbl_college_location (ClgId, latitude, longitude) VALUES (105, '23.25', '77.41'), (105, '23.26', '77.42')");
        string autoUpdate = AutoUpdate();

        // USER_TYPE is sent in mixed case as "School". APP_VERSION is sent as well, but nothing in
        // the answer is checked against it.
        JToken login = ServiceFixture.Post("PostLogin", new { USER_ID = "105", PASSWORD = "s105", USER_TYPE = "School", APP_VERSION = "3" });

        Assert.Equal("Success", (string)login["STATUS"]);
        Assert.Equal("Login Successfully", (string)login["MESSAGE"]);
        Assert.Equal("School", (string)login["LoginRole"]);
        // For a school login, ClgId, UserId and LoginId all carry the school id 105.
        Assert.Equal("105", (string)login["ClgId"]);
        Assert.Equal("105", (string)login["UserId"]);
        Assert.Equal("105", (string)login["LoginId"]);
        Assert.Equal("s105", (string)login["UserPassword"]);
        Assert.Equal("9810000005", (string)login["Mobile"]);
        Assert.Equal("School 105", (string)login["SchoolName"]);
        Assert.Equal("logo105.png", (string)login["SchoolLogo"]);
        Assert.Equal(autoUpdate, (string)login["AutoUpdate"]);
        string[] modules = { "FeeDeposit", "Assignment", "Attendance", "Result", "LiveClass", "UploadPhoto", "Diary", "AdmissionForm", "EditProfile", "Documents" };
        // Each stored flag comes back as a JSON boolean in column order (1 → true, 0 → false), so
        // the alternating default pattern must return alternating booleans.
        Assert.Equal(new[] { true, false, true, false, true, false, true, false, true, false }, modules.Select(m => (bool)login["Module_" + m]));
        Assert.Equal(250, (int)login["max_attendance_distance"]);
        // The two locations are compared sorted as "lat/long" strings, because their order in
        // School_Location isn't fixed.
        Assert.Equal(new[] { "23.25/77.41", "23.26/77.42" }, login["School_Location"].Select(l => l["latitude"] + "/" + l["longitude"]).OrderBy(l => l));
    }

    [Fact]
    public void PostLoginParentKeepsFirebaseIdAndStaffSignsInWithUserName()
    {
        // The flags are the reverse of the default, so Assignment is on and FeeDeposit is off.
        // Distance stays NULL.
        School(106, "s106", "0,1,0,1,0,1,0,1,0,1");
        Parent("9810000006", "pw6", 106);
        Staff(106, 106, "mk106", "t106", "9810000016");

        // The parent sends firebase_id, which the service must store as the FcmKey of the parent's
        // tblLogin row (checked at the end of this block).
        JToken parent = ServiceFixture.Post("PostLogin", new { USER_ID = "9810000006", PASSWORD = "pw6", USER_TYPE = "PARENT", firebase_id = "fcm-106" });
        Assert.Equal("Success", (string)parent["STATUS"]);
        Assert.Equal("106", (string)parent["ClgId"]);
        Assert.Equal("9810000006", (string)parent["LoginId"]);
        Assert.Equal("9810000006", (string)parent["Mobile"]);
        Assert.True((bool)parent["Module_Assignment"]);
        Assert.False((bool)parent["Module_FeeDeposit"]);
        // A NULL distance is answered as 0, and a school with no location rows gives an empty
        // School_Location array.
        Assert.Equal(0, (int)parent["max_attendance_distance"]);
        Assert.Empty(parent["School_Location"]);
        Assert.Equal("fcm-106", ServiceFixture.Sql("SELECT FcmKey FROM tblLogin WHERE UserName = '9810000006'").Rows[0][0]);

        // A staff login: UserId echoes the user name "mk106". LoginId is "106", which here is both
        // the staff id and the school id.
        JToken staff = ServiceFixture.Post("PostLogin", new { USER_ID = "mk106", PASSWORD = "t106", USER_TYPE = "TEACHER", firebase_id = "fcm-x" });
        Assert.Equal("Success", (string)staff["STATUS"]);
        Assert.Equal("TEACHER", (string)staff["LoginRole"]);
        Assert.Equal("106", (string)staff["ClgId"]);
        Assert.Equal("mk106", (string)staff["UserId"]);
        Assert.Equal("106", (string)staff["LoginId"]);
        Assert.Equal("9810000016", (string)staff["Mobile"]);
        Assert.Equal("School 106", (string)staff["SchoolName"]);
    }

    [Fact]
    public void PostLoginRejectsAWrongPasswordOrRole()
    {
        School(107, "s107");
        Parent("9810000007", "pw7", 107);

        // The two failing cases are a parent with a wrong password and a user name that no table
        // holds, sent with USER_TYPE "SCHOOL".
        foreach (var body in new[] { new { USER_ID = "9810000007", PASSWORD = "bad", USER_TYPE = "PARENT" }, new { USER_ID = "pk107", PASSWORD = "s107", USER_TYPE = "SCHOOL" } })
        {
            JToken login = ServiceFixture.Post("PostLogin", body);
            Assert.Equal("Faild", (string)login["STATUS"]);
            Assert.Equal(Invalid, (string)login["MESSAGE"]);
            // A failed PostLogin carries no school fields at all.
            Assert.Null((string)login["ClgId"]);
        }
    }

    // Passwords -------------------------------------------------------------------------------------

    [Fact]
    public void ChangePasswordUpdatesTheParentInEverySchool()
    {
        School(108, "s108");
        School(109, "s109");
        Parent("9810000008", "old8", 108);
        Parent("9810000008", "old8", 109);
        // A second parent with the same old password, who must not be changed by the other
        // parent's update.
        Parent("9810000009", "old8", 108);

        // A wrong old password is refused. The row check below shows this call wrote nothing.
        Assert.Equal(Invalid, (string)ServiceFixture.Post("ChangePassword", new { UName = "9810000008", OldPassword = "bad", NewPassword = "new8" })["Message"]);
        Assert.Equal("Update Successfully", (string)ServiceFixture.Post("ChangePassword", new { UName = "9810000008", OldPassword = "old8", NewPassword = "new8" })["Message"]);

        // Ordering by UserName, then ClgId, yields 08/108, 08/109, 09/108. The expected new8,
        // new8, old8 shows that both school rows of 9810000008 changed and the other mobile kept
        // its password.
        DataTable rows = ServiceFixture.Sql("SELECT UserName, Password FROM tblLogin WHERE UserName IN ('9810000008', '9810000009') ORDER BY UserName, ClgId");
        Assert.Equal(new[] { "new8", "new8", "old8" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Password"]));
        Assert.Equal("Login Successfully", (string)ServiceFixture.Get("LOGIN/UserName=9810000008,Pass=new8")[0]["Message"]);
    }

    [Fact]
    public void ChangePasswordSchoolSplitsSchoolAndStaff()
    {
        School(110, "s110");
        Staff(110, 110, "pk110", "t110", "9810000010");
        // Both staff share the password t110, so the checks below show that only the staff member
        // named by UName is changed.
        Staff(111, 110, "qk111", "t110", "9810000011");

        // LoginRole School changes Clg_Pass in tbl_college for ClgId 110.
        Assert.Equal("Update Successfully", (string)ServiceFixture.Post("ChangePasswordSchool", new { UName = "110", OldPassword = "s110", NewPassword = "n110", LoginRole = "School" })["Message"]);
        // With a staff role, UName "110" is taken as a StaffID. Only staff 110 gets e110, and
        // staff 111 keeps t110 (ordered by StaffID below).
        Assert.Equal("Update Successfully", (string)ServiceFixture.Post("ChangePasswordSchool", new { UName = "110", OldPassword = "t110", NewPassword = "e110", LoginRole = "TEACHER" })["Message"]);
        // s110 is no longer the school password after the first call, so this attempt is answered
        // Invalid.
        Assert.Equal(Invalid, (string)ServiceFixture.Post("ChangePasswordSchool", new { UName = "110", OldPassword = "s110", NewPassword = "x", LoginRole = "SCHOOL" })["Message"]);

        Assert.Equal("n110", ServiceFixture.Sql("SELECT Clg_Pass FROM tbl_college WHERE ClgId = 110").Rows[0][0]);
        Assert.Equal(new[] { "e110", "t110" }, ServiceFixture.Sql("SELECT Password FROM Employee WHERE ClgId = 110 ORDER BY StaffID").Rows.Cast<DataRow>().Select(r => (string)r[0]));
        // The changed staff password works at once through PostLogin, with the user name pk110.
        Assert.Equal("Success", (string)ServiceFixture.Post("PostLogin", new { USER_ID = "pk110", PASSWORD = "e110", USER_TYPE = "STAFF" })["STATUS"]);
    }

    [Fact]
    public void ForgetPasswordTextsThePasswordsToAKnownMobile()
    {
        School(112, "s112");
        School(113, "s113");
        // Turns SMS on (Status 1) for school 112 only. The mobile below belongs to schools 112 and
        // 113.
        ServiceFixture.Sql("INSERT INTO SMSSendActive (SMSCODE, Status, ClgID) VALUES (103, 1, 112)");
        Parent("9810000012", "a12", 112);
        Parent("9810000012", "b12", 113);
        // Sms returns the whole log, oldest first. Counting it now lets Skip(before) isolate the
        // messages this test causes.
        int before = ServiceFixture.Sms().Count;

        // The body is posted as the raw empty string; only the mobile in the path matters.
        JToken answer = ServiceFixture.Post("ForgetPassword/Mob=9810000012", "");

        Assert.Equal("Sucess", (string)answer["Status"]);
        Assert.Equal("Password Is Send Your Register Mobile No. Please Check SMS Inbox!", (string)answer["Message"]);
        JObject sms = ServiceFixture.Sms().Skip(before).Single();
        Assert.Equal("9810000012", (string)sms["number"]);
        // The passwords from every school row of the mobile are joined with ", " in the order they
        // were inserted (a12, b12).
        Assert.Equal("प्रिय अभिभावक आपका मोबाइल 9810000012 तथा पासवर्ड a12, b12 है |ABCXYZ", (string)sms["text"]);
        DataRow log = ServiceFixture.Sql("SELECT Type, Message, Status, clgid FROM SmsSend WHERE MobileNo = '9810000012'").Rows.Cast<DataRow>().Single();
        Assert.Equal("ForgetPassword", log["Type"]);
        // The SmsSend log keeps the same text, with the passwords replaced by eight asterisks and
        // without the ending that the sent text carries.
        Assert.Equal("प्रिय अभिभावक आपका मोबाइल 9810000012 तथा पासवर्ड ******** है |", log["Message"]);
        Assert.Equal("Send", log["Status"]);
        Assert.Equal(112, Convert.ToInt32(log["clgid"]));

        // A user who signed up in the app (MobileDirectUser) gets the password the same way.
        ServiceFixture.Sql("INSERT INTO MobileDirectUser (STUDENT_NAME, MOBILE_USERID, PASSWORD, CLGID) VALUES ('Nia', '9810000013', 'd13', 112)");
        Assert.Equal("Sucess", (string)ServiceFixture.Post("ForgetPassword/Mob=9810000013", "")["Status"]);
        // One SMS has already been sent in this test, so the new message is found after before +
        // 1.
        sms = ServiceFixture.Sms().Skip(before + 1).Single();
        Assert.Equal("9810000013", (string)sms["number"]);
        Assert.Equal("प्रिय अभिभावक आपका मोबाइल 9810000013 तथा पासवर्ड d13 है |ABCXYZ", (string)sms["text"]);

        // A password that is part of another one of the same mobile is sent too.
        Parent("9810000025", "p25x", 112);
        // p25 is contained in p25x. The check shows that both are listed rather than one being
        // swallowed by the other.
        Parent("9810000025", "p25", 113);
        Assert.Equal("Sucess", (string)ServiceFixture.Post("ForgetPassword/Mob=9810000025", "")["Status"]);
        Assert.Contains(" p25x, p25 ", (string)ServiceFixture.Sms().Skip(before + 2).Single()["text"]);
    }

    [Fact]
    public void ForgetPasswordSendsNothingForAnUnknownShortOrSwitchedOffMobile()
    {
        School(114, "s114");
        School(115, "s115");
        // School 114 has SMS on; school 115 has a row with Status 0, which counts as switched off.
        ServiceFixture.Sql("INSERT INTO SMSSendActive (SMSCODE, Status, ClgID) VALUES (103, 1, 114), (103, 0, 115)");
        // A nine-digit mobile, one digit shorter than the others.
        Parent("981000014", "a14", 114);
        Parent("9810000015", "a15", 115);
        int before = ServiceFixture.Sms().Count;

        // An unknown mobile is answered with neither Status nor Message, and writes no log row
        // (checked at the end).
        JToken unknown = ServiceFixture.Post("ForgetPassword/Mob=9810000099", "");
        Assert.Null((string)unknown["Status"]);
        Assert.Null((string)unknown["Message"]);

        // A mobile whose school has SMS switched off gets the same empty answer and no log row.
        JToken switchedOff = ServiceFixture.Post("ForgetPassword/Mob=9810000015", "");
        Assert.Null((string)switchedOff["Status"]);

        // SMS skips a number shorter than 10 characters; the log row is still written.
        JToken shortNumber = ServiceFixture.Post("ForgetPassword/Mob=981000014", "");
        // The short number still reports success, because the service writes the SmsSend row even
        // though no SMS goes out.
        Assert.Equal("Sucess", (string)shortNumber["Status"]);
        Assert.Single(ServiceFixture.Sql("SELECT 1 FROM SmsSend WHERE MobileNo = '981000014'").Rows.Cast<DataRow>());

        // No SMS at all was recorded since before, which covers all three cases above.
        Assert.Empty(ServiceFixture.Sms().Skip(before));
        Assert.Empty(ServiceFixture.Sql("SELECT 1 FROM SmsSend WHERE MobileNo IN ('9810000099', '9810000015')").Rows.Cast<DataRow>());
    }

    // Sign-up and profile ---------------------------------------------------------------------------

    static object SignUp(string mobile, string name, string pass = "su") => new
    {
        STUDENT_NAME = name, FATHER_NAME = "Father of " + name, SCHOOL_NAME = "Sunrise Public", SCHOOL_ADDRESS = "Bhopal",
        CLASS = "5", DOB = "01/02/2015", ADDRESS = "Main Road", MOBILE_USERID = mobile, PASSWORD = pass, PHOTO = "p.jpg"
    };

    [Fact]
    public void SignUpThenDetailsThenEditProfile()
    {
        // Sign-up stores the password su20 in lower case.
        JToken signUp = ServiceFixture.Post("PostSignUpUser", SignUp("9810000020", "Ravi", "su20"));
        Assert.Equal("Success", (string)signUp["Status"]);
        Assert.Equal("Registration Successfully", (string)signUp["Message"]);

        JToken details = ServiceFixture.Get("SignUpUserDetails/USERID=9810000020");
        Assert.Equal("Ravi", (string)details["STUDENT_NAME"]);
        Assert.Equal("Father of Ravi", (string)details["FATHER_NAME"]);
        Assert.Equal("Sunrise Public", (string)details["SCHOOL_NAME"]);
        Assert.Equal("Bhopal", (string)details["SCHOOL_ADDRESS"]);
        Assert.Equal("5", (string)details["CLASS"]);
        Assert.Equal("01/02/2015", (string)details["DOB"]);
        Assert.Equal("Main Road", (string)details["ADDRESS"]);
        Assert.Equal("9810000020", (string)details["MOBILE_USERID"]);
        // The details never show the stored password; PASSWORD is always eight asterisks here.
        Assert.Equal("********", (string)details["PASSWORD"]);
        Assert.Equal("p.jpg", (string)details["PHOTO"]);
        // Signing in with "SU20" succeeds against the stored "su20", so LOGIN matches this
        // password without regard to case.
        Assert.Equal("Login Successfully", (string)ServiceFixture.Get("LOGIN/UserName=9810000020,Pass=SU20")[0]["Message"]);

        // The profile is edited with the user's own password only, matched as LOGIN matches it; the password itself stays.
        JToken wrong = ServiceFixture.Post("PostUserEditProfile", SignUp("9810000020", "Someone", "other"));
        Assert.Equal("Faild", (string)wrong["Status"]);
        Assert.Equal(Invalid, (string)wrong["Message"]);
        // The refused edit left the stored name as it was.
        Assert.Equal("Ravi", ServiceFixture.Sql("SELECT STUDENT_NAME FROM MobileDirectUser WHERE MOBILE_USERID = '9810000020'").Rows[0][0]);
        // "SU20" in upper case is accepted, and the row check below shows the stored lower-case
        // su20 is kept.
        JToken edit = ServiceFixture.Post("PostUserEditProfile", SignUp("9810000020", "Ravi Kumar", "SU20"));
        Assert.Equal("Success", (string)edit["Status"]);
        Assert.Equal("Profile Update Successfully", (string)edit["Message"]);
        DataRow row = ServiceFixture.Sql("SELECT STUDENT_NAME, FATHER_NAME, PASSWORD FROM MobileDirectUser WHERE MOBILE_USERID = '9810000020'").Rows.Cast<DataRow>().Single();
        Assert.Equal("Ravi Kumar", row["STUDENT_NAME"]);
        Assert.Equal("Father of Ravi Kumar", row["FATHER_NAME"]);
        Assert.Equal("su20", row["PASSWORD"]);
    }

    [Fact]
    public void SignUpRefusesAnExistingUserAndEditProfileAddsANewOne()
    {
        // The first sign-up for this mobile, with the default password "su".
        ServiceFixture.Post("PostSignUpUser", SignUp("9810000021", "Mina"));

        // A second sign-up with the same MOBILE_USERID is refused, whatever the other fields are.
        JToken again = ServiceFixture.Post("PostSignUpUser", SignUp("9810000021", "Someone"));
        Assert.Equal("Faild", (string)again["Status"]);
        Assert.Equal("User Id Is Already Exist!", (string)again["Message"]);

        // Editing a mobile that has no row adds one. The apostrophe in the name must be stored
        // exactly as sent.
        JToken added = ServiceFixture.Post("PostUserEditProfile", SignUp("9810000022", "O'Neil", "su22"));
        Assert.Equal("Profile Update Successfully", (string)added["Message"]);

        DataTable rows = ServiceFixture.Sql("SELECT MOBILE_USERID, STUDENT_NAME, PASSWORD FROM MobileDirectUser WHERE MOBILE_USERID IN ('9810000021', '9810000022') ORDER BY MOBILE_USERID");
        Assert.Equal(new[] { "Mina", "O'Neil" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["STUDENT_NAME"]));
        // Rows[1] is 9810000022 under the ORDER BY. A profile created through the edit call keeps
        // the password it was sent.
        Assert.Equal("su22", rows.Rows[1]["PASSWORD"]);
        // An unknown id still answers 200 with an object whose STUDENT_NAME is null, not an error.
        Assert.Null((string)ServiceFixture.Get("SignUpUserDetails/USERID=9810000098")["STUDENT_NAME"]);
    }

    [Fact]
    public void UpdateFcmKeySetsTheKeyOfAKnownParentOnly()
    {
        Parent("9810000023", "pw23", 101);
        // The same parent in two schools, so the update must reach both rows.
        Parent("9810000023", "pw23", 102);

        JToken done = ServiceFixture.Post("PostUpdateFcmKey", new { UserName = "9810000023", Fcm_Key = "key-23" });
        Assert.Equal("Success", (string)done["Status"]);
        Assert.Equal("Update Successfully", (string)done["Message"]);
        // Every tblLogin row with that user name gets the new key.
        Assert.Equal(new[] { "key-23", "key-23" }, ServiceFixture.Sql("SELECT FcmKey FROM tblLogin WHERE UserName = '9810000023'").Rows.Cast<DataRow>().Select(r => (string)r[0]));

        JToken unknown = ServiceFixture.Post("PostUpdateFcmKey", new { UserName = "9810000097", Fcm_Key = "key-x" });
        // An unknown user gets no Status and the message "Invalid Uname", and no row takes the
        // key.
        Assert.Null((string)unknown["Status"]);
        Assert.Equal("Invalid Uname", (string)unknown["Message"]);
        Assert.Empty(ServiceFixture.Sql("SELECT 1 FROM tblLogin WHERE FcmKey = 'key-x'").Rows.Cast<DataRow>());
    }

    [Fact]
    public void MobileAutoUpdateSetsTheVersionTheLoginsReturn()
    {
        School(116, "s116");

        // A GET call writes the version. This changes state shared by every login test, which is
        // why they read AutoUpdate() at run time.
        JToken answer = ServiceFixture.Get("MobileAutoUpdate/AutoUpdate=4.7");
        Assert.Equal("Sucess", (string)answer["Status"]);
        Assert.Equal("AutoUpdate Successfully Update!", (string)answer["Message"]);
        // Afterwards the table holds exactly one row, so the call replaces the version instead of
        // adding another row.
        Assert.Equal(new[] { "4.7" }, ServiceFixture.Sql("SELECT AutoUpdate FROM MobAutoUpdate").Rows.Cast<DataRow>().Select(r => (string)r[0]));
        Assert.Equal("4.7", (string)ServiceFixture.Get("SchoolLogin/UserName=116,Pass=s116")[0]["AutoUpdate"]);
        Parent("9810000024", "pw", 116);
        // Both SchoolLogin and LOGIN repeat the new version.
        Assert.Equal("4.7", (string)ServiceFixture.Get("LOGIN/UserName=9810000024,Pass=pw")[0]["AutoUpdate"]);
    }
}
