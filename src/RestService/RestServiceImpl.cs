/*
 * Serves WCF REST endpoints that return JSON for school data: password changes, students looked up
 * by mobile number, a student profile with a resized photo, a month of attendance, marking a
 * student present, and lists of schools, classes, teachers, sections and subjects. Each method
 * binds its inputs as SQL parameters and fills a DataTable through the shared con connection. It
 * opens con just before each Fill or ExecuteNonQuery and closes it right after, then copies each
 * row into a result object. Post_Stu_ATTENDANCE writes by setting IUD.Query and then calling
 * IUD.Update or IUD.Insert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        #region Version -1
        /// <summary>
        /// Changes a password only when the old one matches. It first selects a row by id and old
        /// password, and only if one exists does it run an UPDATE whose WHERE repeats the same id
        /// and old-password test. A LoginRole of SCHOOL in any letter case targets tbl_college;
        /// every other role targets Employee. Any exception, including one from a null LoginRole,
        /// is caught and its text is returned in Message instead of being thrown to the client.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "ChangePasswordSchool")]
        public A_LOGIN ChangePasswordSchoolU(ChangePassword CP)
        {
            // These header reads sit outside the try block, so a failure here is not turned into a
            // Message and propagates to the caller. A missing Content-Length header yields null,
            // which Convert.ToInt32 turns into 0.
            MessageProperties prop = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty request = prop[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            int num_of_headers = request.Headers.Count;
            int requestLength = Convert.ToInt32(request.Headers["Content-Length"]);



            A_LOGIN Login = new A_LOGIN();
            try
            {

                // ToUpper makes the role test case-insensitive, so "school" and "School" both
                // reach tbl_college. A null LoginRole throws here and ends up in the catch below.
                if (CP.LoginRole.ToUpper() == "SCHOOL")
                {
                    DataTable Dt = new DataTable();
                    SqlDataAdapter Da = new SqlDataAdapter("select * from tbl_college Where ClgId=@UName And Clg_Pass=@OldPassword", con);
                    // A null UName or OldPassword becomes an empty string, so the query still runs
                    // and can only match a row stored with empty values.
                    Da.SelectCommand.Parameters.AddWithValue("@UName", CP.UName ?? "");
                    Da.SelectCommand.Parameters.AddWithValue("@OldPassword", CP.OldPassword ?? "");
                    con.Open();
                    Da.Fill(Dt);
                    con.Close();
                    if (Dt.Rows.Count > 0)
                    {
                        // The UPDATE repeats the old-password predicate so it only changes the row
                        // that still holds the old password. The affected-row count is not
                        // checked, and the success message is set whenever no exception occurs.
                        SqlCommand Cmd = new SqlCommand("Update tbl_college Set Clg_Pass=@NewPassword Where ClgId=@UName And Clg_Pass=@OldPassword", con);
                        Cmd.Parameters.AddWithValue("@NewPassword", CP.NewPassword ?? "");
                        Cmd.Parameters.AddWithValue("@UName", CP.UName ?? "");
                        Cmd.Parameters.AddWithValue("@OldPassword", CP.OldPassword ?? "");
                        con.Open();
                        Cmd.ExecuteNonQuery();
                        con.Close();
                        Login.Message = "Update Successfully";
                    }
                    else
                    {
                        Login.Message = "Invalid Uname And Password";
                    }

                }
                else
                {

                    DataTable Dt = new DataTable();
                    SqlDataAdapter Da = new SqlDataAdapter("select * from Employee Where StaffID=@UName And Password=@OldPassword", con);
                    // A null UName here is sent as DBNull. Under SQL's default NULL comparison,
                    // StaffID=NULL matches no row, so a null id falls through to "Invalid Uname
                    // And Password".
                    Da.SelectCommand.Parameters.AddWithValue("@UName", (object)CP.UName ?? DBNull.Value);
                    Da.SelectCommand.Parameters.AddWithValue("@OldPassword", CP.OldPassword ?? "");
                    con.Open();
                    Da.Fill(Dt);
                    con.Close();
                    if (Dt.Rows.Count > 0)
                    {
                        SqlCommand Cmd = new SqlCommand("Update Employee Set Password=@NewPassword Where StaffID=@UName And Password=@OldPassword", con);
                        Cmd.Parameters.AddWithValue("@NewPassword", CP.NewPassword ?? "");
                        Cmd.Parameters.AddWithValue("@UName", (object)CP.UName ?? DBNull.Value);
                        Cmd.Parameters.AddWithValue("@OldPassword", CP.OldPassword ?? "");
                        con.Open();
                        Cmd.ExecuteNonQuery();
                        con.Close();
                        Login.Message = "Update Successfully";
                    }
                    else
                    {
                        Login.Message = "Invalid Uname And Password";
                    }
                }



            }
            catch (Exception e)
            {
                // The exception text goes back in Message, so the caller sees a 200 response whose
                // Message is the error rather than a fault.
                Login.Message = e.Message;
            }
            finally
            {
                // Closes con if an exception struck between an Open and its Close, so the next
                // method can open it again.
                if (con.State == ConnectionState.Open)
                    con.Close();
            }
            return Login;
        }


        /// <summary>
        /// Returns every student, across all colleges, whose Contact_No equals Mob, sorted by name.
        /// No match gives an empty array. MCSID is exposed as ClassID.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GETALLSTUDENTS/Mob={Mob}")]
        public A_GETALLSTUDENTS[] GETALLSTUDENTS(string Mob)
        {

            DataTable Dt = new DataTable();
            string Query = "select StudentId,ClgId,MCSID,Student_name, Fathers_Name from Student Where Contact_No=@Mob Order by Student_name";

            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            Da.SelectCommand.Parameters.AddWithValue("@Mob", Mob ?? "");
            List<A_GETALLSTUDENTS> A_GETALLSTUDENTS = new List<A_GETALLSTUDENTS>();
            con.Open();
            Da.Fill(Dt);
            con.Close();
            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_GETALLSTUDENTS ob = new A_GETALLSTUDENTS();
                // A NULL column is DBNull, and its ToString is an empty string, so missing values
                // come back as "" rather than null.
                ob.ClgId = Dt.Rows[i]["ClgId"].ToString();
                ob.ClassID = Dt.Rows[i]["MCSID"].ToString();
                ob.StudentId = Dt.Rows[i]["StudentId"].ToString();
                ob.Stu_Name = Dt.Rows[i]["Student_name"].ToString();
                ob.F_Name = Dt.Rows[i]["Fathers_Name"].ToString();
                A_GETALLSTUDENTS.Add(ob);
            }
            return A_GETALLSTUDENTS.ToArray();
        }

        /// <summary>
        /// Same shape as GETALLSTUDENTS but limited to one school. The OR in the WHERE lets ClgId
        /// be either the college's ClgId or its Clg_Code.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GETALLSTUDENTS_SchoolWise/Mob={Mob},ClgId={ClgId}")]
        public A_GETALLSTUDENTS[] GETALLSTUDENTS_SchoolWise(string Mob, string ClgId)
        {

            DataTable Dt = new DataTable();
            string Query = "SELECT Student.StudentId, Student.ClgId, Student.MCSID, Student.Student_name, Student.Fathers_Name FROM Student INNER JOIN tbl_college ON Student.ClgId = tbl_college.ClgId Where (Student.Contact_No=@Mob) And (tbl_college.ClgId = @ClgId OR tbl_college.Clg_Code = @ClgId) Order by Student_name";

            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            Da.SelectCommand.Parameters.AddWithValue("@Mob", Mob ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@ClgId", ClgId ?? "");
            List<A_GETALLSTUDENTS> A_GETALLSTUDENTS = new List<A_GETALLSTUDENTS>();
            con.Open();
            Da.Fill(Dt);
            con.Close();
            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_GETALLSTUDENTS ob = new A_GETALLSTUDENTS();
                ob.ClgId = Dt.Rows[i]["ClgId"].ToString();
                ob.ClassID = Dt.Rows[i]["MCSID"].ToString();
                ob.StudentId = Dt.Rows[i]["StudentId"].ToString();
                ob.Stu_Name = Dt.Rows[i]["Student_name"].ToString();
                ob.F_Name = Dt.Rows[i]["Fathers_Name"].ToString();
                A_GETALLSTUDENTS.Add(ob);
            }
            return A_GETALLSTUDENTS.ToArray();
        }

        /// <summary>
        /// Builds a full profile for one student. The hostel tables sit on the outer side of a
        /// RIGHT OUTER JOIN, so a student with no Hostelers row still appears, and ISNULL turns the
        /// missing hostel name into ''. Section, class, stream, college and village are inner
        /// joins, so a student missing any of them returns no row. Class is "Class_Name-Stre_Name",
        /// and the WHERE accepts ClgId as either Clg_Code or ClgId.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "STUDENTINFO/ClgId={ClgId},StudentId={StudentId}")]
        public A_STUDENTINFO[] STUDENTINFO(string ClgId, string StudentId)
        {

            DataTable Dt = new DataTable();
            string Query = "SELECT        Student.Student_name, Student.Fathers_Name, Student.Mother_Name, Student.Photo, Student.DOB, Student.Contact_No, ISNULL(Hostel.HostelName, '') AS HostelName, Student.ClgId, Student.ScholarNo, Student.Roll_No, \r\n" +
                         "                         Section.SectionName, MasterClass.Class_Name + '-' + MasterStream.Stre_Name AS Class, MasterClass.Class_Name AS Class_IN_Roman, Student.MCSID AS ClassId, MyVillage.VillName\r\n" +
                         "FROM            Hostelers INNER JOIN\r\n                         Hostel ON Hostelers.HostelID = Hostel.HostelID RIGHT OUTER JOIN\r\n                         Section INNER JOIN\r\n                         Student INNER JOIN\r\n                         MasterClass INNER JOIN\r\n                         " +
                         "Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code INNER JOIN\r\n                         MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code ON Student.MCSID = Master_Class_Stream.Class_Stre_Code " +
                         "ON Section.SectionID = Student.Section INNER JOIN\r\n                         tbl_college ON Student.ClgId = tbl_college.ClgId INNER JOIN\r\n                         MyVillage ON Student.VillAutoID = MyVillage.VillAutoID ON Hostelers.StudentId = Student.StudentId AND Hostelers.ClgId = Student.ClgId\r\n" +
                         "                         WHERE ((tbl_college.Clg_Code = @ClgId) AND (Student.StudentId = @StudentId))" +
                         " OR ((tbl_college.ClgId = @ClgId) AND (Student.StudentId = @StudentId))";
            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            Da.SelectCommand.Parameters.AddWithValue("@ClgId", ClgId ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@StudentId", StudentId ?? "");
            List<A_STUDENTINFO> A_STUDENTINFO = new List<A_STUDENTINFO>();
            con.Open();
            Da.Fill(Dt);
            con.Close();
            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_STUDENTINFO ob = new A_STUDENTINFO();
                ob.College = Dt.Rows[i]["ClgId"].ToString();
                // If DOB is NULL or does not parse, the exception is swallowed and Dob stays
                // unassigned. Otherwise it becomes a two-digit day, an abbreviated month name in
                // the current culture, and a four-digit year, joined by dashes.
                try
                {
                    ob.Dob = Convert.ToDateTime(Dt.Rows[i]["DOB"].ToString()).ToString("dd-MMM-yyyy");
                }
                catch (Exception e)
                {

                }

                ob.FatherName = Dt.Rows[i]["Fathers_Name"].ToString();
                ob.MotherName = Dt.Rows[i]["Mother_Name"].ToString();
                ob.Hostel = Dt.Rows[i]["HostelName"].ToString();
                ob.mobile = Dt.Rows[i]["Contact_No"].ToString();
                ob.Name = Dt.Rows[i]["Student_name"].ToString();
                ob.ClassId = Dt.Rows[i]["ClassId"].ToString();
                ob.Class = Dt.Rows[i]["Class"].ToString();
                ob.ClassInRoman = Dt.Rows[i]["Class_IN_Roman"].ToString();
                ob.Section = Dt.Rows[i]["SectionName"].ToString();
                ob.Village = Dt.Rows[i]["VillName"].ToString();
                ob.RollNo = Dt.Rows[i]["Roll_No"].ToString();
                ob.ScholarNo = Dt.Rows[i]["ScholarNo"].ToString();
                // A NULL Photo gives an empty string here and goes straight to the default image
                // in the else branch.
                if (!string.IsNullOrEmpty(Dt.Rows[i]["Photo"].ToString()))
                {
                    try
                    {
                        // If the column is not a byte array or the bytes are not a readable image,
                        // the cast or Image.FromStream throws and the catch sends the default
                        // image.
                        byte[] imag = (byte[])Dt.Rows[i]["Photo"];
                        MemoryStream ms = new MemoryStream(imag);
                        Image img = Image.FromStream(ms);

                        // Scales the image to fit inside a 150×150 box and keeps its shape. For a
                        // 600×400 image, widthRatio is 0.25 and heightRatio is 0.375; the smaller
                        // ratio, 0.25, gives 150×100. A 100×50 image gets ratios 1.5 and 3, so it
                        // is enlarged to 150×75.
                        double widthRatio = 150d / img.Width;
                        double heightRatio = 150d / img.Height;

                        // Choose the smaller ratio to maintain the aspect ratio
                        double scaleFactor = Math.Min(widthRatio, heightRatio);
                        // The int cast truncates. A 1000×333 image scales by 0.15 to 150×49.95,
                        // which becomes 150×49.
                        int newWidth = (int)(img.Width * scaleFactor);
                        int newHeight = (int)(img.Height * scaleFactor);

                        Bitmap thumbnail = new Bitmap(newWidth, newHeight);
                        using (Graphics graphics = Graphics.FromImage(thumbnail))
                            graphics.DrawImage(img, 0, 0, newWidth, newHeight);

                        // The thumbnail is copied into a new Bitmap, and ImageConverter turns that
                        // copy into a byte array for Base64 encoding.
                        Bitmap bitmap = new Bitmap(thumbnail);
                        ImageConverter converter = new ImageConverter();

                        imag = (byte[])converter.ConvertTo(bitmap, typeof(byte[]));
                        // ms is disposed after img because an Image created by Image.FromStream
                        // needs its stream open for as long as the image is in use.
                        bitmap.Dispose();
                        thumbnail.Dispose();
                        img.Dispose();
                        ms.Dispose();
                        ob.Photo = Convert.ToBase64String(imag, 0, imag.Length);
                    }
                    catch
                    {
                        // Fallback when decoding fails: a fixed image file on the server is read
                        // and sent instead. If that file cannot be read, ReadAllBytes throws out
                        // of this catch and the whole request fails.
                        string imagePath4 = @"C:\Solnora Com\EduIndiaService\img/Photo.jpg";
                        byte[] imageData4 = System.IO.File.ReadAllBytes(imagePath4);
                        ob.Photo = Convert.ToBase64String(imageData4);


                    }
                    finally
                    {
                    }
                }
                else
                {
                    // A student with no photo gets the same fallback image as a student whose
                    // photo fails to decode.
                    string imagePath4 = @"C:\Solnora Com\EduIndiaService\img/Photo.jpg";
                    byte[] imageData4 = System.IO.File.ReadAllBytes(imagePath4);
                    ob.Photo = Convert.ToBase64String(imageData4);
                }

                A_STUDENTINFO.Add(ob);
            }
            return A_STUDENTINFO.ToArray();
        }

        /// <summary>
        /// Returns one row per calendar day of the requested month, up to today, with the student's
        /// status for each day. The recursive CTE walks from day 1 to EOMONTH; its 28 to 31 levels
        /// stay under SQL Server's default recursion limit of 100. The inner query filters only by
        /// month, but the join on the exact date also pins the year. Days with no record get status
        /// 'H', and getdate() drops future days, so the current month stops at today.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GETALLSTUDENTATTENDANCE/SchoolId={SchoolId},Year={Year},Month={Month},StudentId={StudentId}")]
        public A_STUDENTATTENDANCE[] STUDENTATTENDANCE(string SchoolId, string Year, string Month, string StudentId)
        {

            DataTable Dt = new DataTable();
            // A February in a leap year yields 29 dates before the getdate() cut. Two Attendance
            // rows for the same date would make that day appear twice.
            string Query = @";WITH DateRange AS (SELECT CAST(DATEFROMPARTS(@Year, @Month, 1) AS DATE) AS DateValue UNION ALL SELECT DATEADD(DAY, 1, DateValue) FROM DateRange WHERE DATEADD(DAY, 1, DateValue) <= EOMONTH(DATEFROMPARTS(@Year, @Month, 1))) SELECT d.DateValue as AttendanceDate,ISNULL(x.Status,'H') as Status FROM DateRange d LEFT JOIN (SELECT CAST(Attendance.AttendanceDate as DATE) AttendanceDate, Attendance.Status FROM Student INNER JOIN Attendance ON Attendance.ClgId = Student.ClgId AND Attendance.StudentId = Student.StudentId WHERE(Student.StudentId = @StudentId And Datepart(month, AttendanceDate) = @Month) ) X ON d.DateValue=X.AttendanceDate WHERE d.DateValue<=getdate()";

            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            Da.SelectCommand.Parameters.AddWithValue("@Year", Year ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@Month", Month ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@StudentId", StudentId ?? "");
            List<A_STUDENTATTENDANCE> A_STUDENTATTENDANCE = new List<A_STUDENTATTENDANCE>();
            con.Open();
            Da.Fill(Dt);
            con.Close();

            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_STUDENTATTENDANCE ob = new A_STUDENTATTENDANCE();
                // SNo is the 1-based row position in the result, not a database key.
                ob.SNo = (i + 1).ToString();
                try
                {
                    // A successful parse is sent as year-month-day. The fallback below uses a
                    // day-month-year text, so clients receive one of two formats.
                    ob.AttendanceDate = Convert.ToDateTime(Dt.Rows[i]["AttendanceDate"].ToString()).ToString("yyyy-MM-dd");

                }
                catch (Exception e)
                {
                    ob.AttendanceDate = "01-Jan-1900";
                }
                finally
                {
                }
                ob.Type = Dt.Rows[i]["Status"].ToString();
                A_STUDENTATTENDANCE.Add(ob);
            }
            return A_STUDENTATTENDANCE.ToArray();
        }


        /// <summary>
        /// Marks a student present for the current day. If an Attendance row for the student
        /// already carries today's Date, its Status becomes 'P' and Time is refreshed. Otherwise
        /// the student's class, college and LogBy are read and a new 'P' row is inserted. If the
        /// student does not exist, neither branch runs and ret returns with Status and Message
        /// unset. Time uses the service's clock in 12-hour form with AM/PM.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "Post_Stu_ATTENDANCE")]
        public Success Post_Stu_ATTENDANCE(CPostATTENDANCE S_Att)
        {
            MessageProperties prop = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty request = prop[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            int num_of_headers = request.Headers.Count;
            int requestLength = Convert.ToInt32(request.Headers["Content-Length"]);

            Success ret = new Success();


            DataTable Dt = new DataTable();
            // Today's date is compared as text in day-abbreviated month-year form. The match uses
            // StudentId alone, so a row for that id from any college counts.
            SqlDataAdapter Da = new SqlDataAdapter("SELECT AttendanceID FROM Attendance WHERE (StudentId = @StudentId) AND (Date = '" + DateTime.Now.ToString("dd-MMM-yyyy") + "')", con);
            Da.SelectCommand.Parameters.AddWithValue("@StudentId", (object)S_Att.StudentId ?? DBNull.Value);
            con.Open();
            Da.Fill(Dt);
            con.Close();
            if (Dt.Rows.Count > 0)
            {
                // Only the first matching row, Rows[0], is updated, even if several rows exist for
                // today.
                IUD.Query = "UPDATE Attendance SET Status = 'P' , Time='" + DateTime.Now.ToString("hh:mm tt") + "' WHERE (AttendanceID = " + Dt.Rows[0]["AttendanceID"].ToString() + ")";
                IUD.Update();
                ret.Status = "Success";
                ret.Message = "Attendace Update Successfully";
            }
            else
            {
                DataTable Dt2 = new DataTable();
                // The literal 'SCHOOL' and 'Morning' columns let the INSERT below take every value
                // from this single row.
                SqlDataAdapter Da2 = new SqlDataAdapter("SELECT Student.MCSID, Student.StudentId, Student.ClgId, Student.LogBy, 'SCHOOL' AS LogType, 'Morning' AS type FROM  Student WHERE (Student.StudentId = @StudentId)", con);
                Da2.SelectCommand.Parameters.AddWithValue("@StudentId", (object)S_Att.StudentId ?? DBNull.Value);
                con.Open();
                Da2.Fill(Dt2);
                con.Close();
                if (Dt2.Rows.Count > 0)
                {
                    // Date and AttendanceDate both come from getdate() on the database server,
                    // while Time comes from the service machine's clock. Session is stored as an
                    // empty string.
                    IUD.Query = "INSERT INTO Attendance (Class, Session, Date, AttendanceDate, StudentId, Time, Status, ClgId, LogBy, LogType, type) VALUES  ('" + Dt2.Rows[0]["MCSID"].ToString() + "','',getdate(),getdate(),'" + Dt2.Rows[0]["StudentId"].ToString() + "','" + DateTime.Now.ToString("hh:mm tt") + "','P','" + Dt2.Rows[0]["ClgId"].ToString() + "','" + Dt2.Rows[0]["LogBy"].ToString() + "','" + Dt2.Rows[0]["LogType"].ToString() + "','" + Dt2.Rows[0]["type"].ToString() + "')";
                    IUD.Insert();
                    ret.Status = "Success";
                    ret.Message = "Attendace Update Successfully";
                }
            }


            return ret;
        }

        /// <summary>
        /// Lists all colleges with Clg_Name returned as "code-name". Casting Clg_Code to int sorts
        /// numerically, so code 2 comes before 10. Any Clg_Code that is not an integer makes the
        /// cast, and so the whole query, fail.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GETALLSchool")]
        public A_AllSchool[] GETALLSchool()
        {

            DataTable Dt = new DataTable();
            string Query = "select ClgId,Clg_Code, (Clg_Code +'-'+Clg_Name) as Clg_Name from tbl_college Order by Cast(Clg_Code as int)";

            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            List<A_AllSchool> A_AllSchool = new List<A_AllSchool>();
            con.Open();
            Da.Fill(Dt);
            con.Close();
            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_AllSchool ob = new A_AllSchool();
                ob.ClgId = Dt.Rows[i]["ClgId"].ToString();
                ob.Clg_Code = Dt.Rows[i]["Clg_Code"].ToString();
                ob.Clg_Name = Dt.Rows[i]["Clg_Name"].ToString();
                A_AllSchool.Add(ob);
            }
            return A_AllSchool.ToArray();
        }

        /// <summary>
        /// Lists every class-stream pair as "Class-Stream", built from two scalar subqueries. If
        /// either lookup finds nothing, the concatenation with NULL gives NULL under default
        /// settings, so CName comes back as "". With no ORDER BY, row order and therefore SNo are
        /// whatever order SQL Server returns.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GETALLClasses")]
        public A_AllClass[] GETALLClasses()
        {

            DataTable Dt = new DataTable();
            string Query = "select Class_Stre_Code,(select Class_Name from MasterClass where MasterClass.Class_Code=Master_Class_Stream.Class_Code )+'-'+ (select Stre_Name from MasterStream where MasterStream.Stre_Code=Master_Class_Stream.Stre_Code ) as CName from Master_Class_Stream";

            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            List<A_AllClass> A_AllClass = new List<A_AllClass>();
            con.Open();
            Da.Fill(Dt);
            con.Close();
            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_AllClass ob = new A_AllClass();
                ob.SNo = (i + 1).ToString();
                ob.Class_Stre_Code = Dt.Rows[i]["Class_Stre_Code"].ToString();
                ob.CName = Dt.Rows[i]["CName"].ToString();
                A_AllClass.Add(ob);
            }
            return A_AllClass.ToArray();
        }

        /// <summary>
        /// Lists employees in the department named TEACHER, with "StaffName - FatherName" as the
        /// display name, sorted by that name. A ClgId of exactly 10 characters is treated as an
        /// Employee.UserName and filtered on directly. Any other length is passed through
        /// GetSchoolID and compared with Employee.ClgId. A null ClgId throws at .Length.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GETALLTeacher/ClgId={ClgId}")]
        public A_AllTeacher[] GETALLTeacher(string ClgId)
        {
            string Query = "";
            string Value = "";
            if (ClgId.Length == 10)
            {
                Query = "SELECT Employee.StaffID,Employee.StaffName+' - '+Employee.FatherName As Name FROM Employee INNER JOIN Department ON Employee.Department = Department.DepartmentID AND Employee.ClgId = Department.ClgId WHERE (Department.DepartmentName = 'TEACHER')  AND (Employee.UserName = @ClgId) ORDER BY Name ";
                Value = ClgId;
            }
            else
            {
                Query = "SELECT Employee.StaffID,Employee.StaffName+' - '+Employee.FatherName As Name FROM Employee INNER JOIN Department ON Employee.Department = Department.DepartmentID AND Employee.ClgId = Department.ClgId WHERE (Department.DepartmentName = 'TEACHER')  AND  (Employee.ClgId = @ClgId) ORDER BY Name";
                Value = GetSchoolID(ClgId).ToString();
            }
            DataTable Dt = new DataTable();
            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            Da.SelectCommand.Parameters.AddWithValue("@ClgId", Value);
            con.Open();
            Da.Fill(Dt);
            con.Close();
            List<A_AllTeacher> A_AllTeacher = new List<A_AllTeacher>();
            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_AllTeacher ob = new A_AllTeacher();
                ob.SNo = (i + 1).ToString();
                ob.StaffID = Dt.Rows[i]["StaffID"].ToString();
                ob.TeacherName = Dt.Rows[i]["Name"].ToString();
                A_AllTeacher.Add(ob);
            }
            return A_AllTeacher.ToArray();
        }

        /// <summary>
        /// Returns only the classes this login may use, taken from
        /// MOBILE_APP_CLASS_SECTION_PERMISSION for the given college, login and role. DISTINCT
        /// collapses the repeats that occur when one class has several permitted sections.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GETALLClassesSChoolWise/ClgId={ClgId},LoginId={LoginId},LoginRole={LoginRole}")]
        public A_AllClass[] GETALLClassesSChoolWise(string ClgId, string LoginId, string LoginRole)
        {

            DataTable Dt = new DataTable();
            string Query = @"SELECT DISTINCT Master_Class_Stream.Class_Stre_Code,
                            (SELECT Class_Name FROM MasterClass WHERE (Class_Code = Master_Class_Stream.Class_Code)) + '-' +(SELECT Stre_Name FROM MasterStream WHERE (Stre_Code = Master_Class_Stream.Stre_Code)) AS CName
                            FROM Master_Class_Stream 
                            INNER JOIN dbo.MOBILE_APP_CLASS_SECTION_PERMISSION(NOLOCK) as P  ON Master_Class_Stream.Class_Stre_Code = P.MCSID 
                            WHERE P.ClgId=@ClgId AND P.LoginId=@LoginId AND P.LoginRole=@LoginRole";

            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            Da.SelectCommand.Parameters.AddWithValue("@ClgId", ClgId ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@LoginId", LoginId ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@LoginRole", LoginRole ?? "");
            List<A_AllClass> A_AllClass = new List<A_AllClass>();
            con.Open();
            Da.Fill(Dt);
            con.Close();
            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_AllClass ob = new A_AllClass();
                ob.SNo = (i + 1).ToString();
                ob.Class_Stre_Code = Dt.Rows[i]["Class_Stre_Code"].ToString();
                // Strips the "-None" suffix, so a class whose stream is None, such as "X-None",
                // shows as "X".
                ob.CName = Dt.Rows[i]["CName"].ToString().Replace("-None", "");
                A_AllClass.Add(ob);
            }
            return A_AllClass.ToArray();
        }

        /// <summary>
        /// Returns the permitted sections for one class, or for several when ClassID is a
        /// comma-separated list. One id runs the simple query and returns bare section names. A
        /// list switches to a query whose SectionName reads "Class-Stream (Section)", sorted by
        /// that name. A null ClassID throws at Contains.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "School_Class_Section/SchoolId={SchoolId},LoginId={LoginId},LoginRole={LoginRole},ClassID={ClassID}")]
        public A_Class_Section[] School_Class_Section(string SchoolId, string LoginId, string LoginRole, string ClassID)
        {

            DataTable Dt = new DataTable();
            string Query = @"SELECT DISTINCT Section.SectionName, Section.SectionID 
                            FROM sectionmaster(NOLOCK) Section
                            INNER JOIN dbo.MOBILE_APP_CLASS_SECTION_PERMISSION(NOLOCK) P ON
                            Section.ClgId = P.ClgId AND Section.SectionID = P.SectionID AND Section.MCSID = P.MCSID
                            WHERE P.ClgId = @SchoolId AND P.LoginId = @LoginId AND P.LoginRole = @LoginRole AND P.MCSID=@ClassID";

            string[] arrClassId = null;
            // For "5,7", ClassID becomes "@ClassID0,@ClassID1" and the values 5 and 7 are bound
            // below. Only these placeholder names are spliced into the SQL text. A trailing comma
            // adds an empty id bound as "".
            if (ClassID.Contains(","))
            {
                arrClassId = ClassID.Split(',');
                for (int i = 0; i < arrClassId.Length; i++)
                {
                    if (i == 0)
                        ClassID = "@ClassID" + i;
                    else
                        ClassID = ClassID + ",@ClassID" + i;
                }

                Query = @"SELECT DISTINCT Section.SectionID, MasterClass.Class_Name+'-'+ MasterStream.Stre_Name +' ('+RTrim(Section.SectionName)+')' AS SectionName
                        FROM MasterClass(NOLOCK) INNER JOIN
                         Master_Class_Stream(NOLOCK) ON MasterClass.Class_Code = Master_Class_Stream.Class_Code INNER JOIN
                         MasterStream(NOLOCK) ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code INNER JOIN                         
                         College_WiseClassStream_Mobile(NOLOCK) M ON M.Class_Stre_Code=Master_Class_Stream.Class_Stre_Code INNER JOIN
                         sectionmaster(NOLOCK) as Section ON Section.SectionID=M.Section_Code INNER JOIN
						 dbo.MOBILE_APP_CLASS_SECTION_PERMISSION(NOLOCK) as P  ON M.Class_Stre_Code = P.MCSID AND M.Collid=P.ClgId AND M.Section_Code=P.SectionID
                         WHERE P.ClgId = @SchoolId AND P.LoginId = @LoginId AND P.LoginRole = @LoginRole AND P.MCSID IN (" + ClassID + ") ORDER BY SectionName";
            }

            SqlDataAdapter Da = new SqlDataAdapter(Query, con);
            Da.SelectCommand.Parameters.AddWithValue("@SchoolId", SchoolId ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@LoginId", LoginId ?? "");
            Da.SelectCommand.Parameters.AddWithValue("@LoginRole", LoginRole ?? "");
            // Parameter binding must mirror the branch above: one @ClassID for a single id, or
            // @ClassID0…@ClassIDn-1 for a list. A mismatch leaves a placeholder without a value
            // and the query fails.
            if (arrClassId == null)
                Da.SelectCommand.Parameters.AddWithValue("@ClassID", ClassID);
            else
                for (int i = 0; i < arrClassId.Length; i++)
                    Da.SelectCommand.Parameters.AddWithValue("@ClassID" + i, arrClassId[i]);
            List<A_Class_Section> A_Class_Section = new List<A_Class_Section>();
            con.Open();
            Da.Fill(Dt);
            con.Close();
            for (int i = 0; i < Dt.Rows.Count; i++)
            {
                A_Class_Section ob = new A_Class_Section();
                ob.SNo = (i + 1).ToString();
                ob.SectionID = Dt.Rows[i]["SectionID"].ToString();
                // Trim comes before Replace, so "VI-None (A)" becomes "VI (A)". Fields are read by
                // column name, so the two queries' different column order does not matter.
                ob.SectionName = Dt.Rows[i]["SectionName"].ToString().Trim().Replace("-None", "");
                A_Class_Section.Add(ob);
            }

            return A_Class_Section.ToArray();
        }

        /// <summary>
        /// Returns the distinct subjects for one class or a comma-separated list of classes in a
        /// school. A SchoolId of 10 characters is first swapped for the Clg_Code of the employee
        /// with that UserName. Any exception is swallowed and the method returns null, so a client
        /// sees null on failure but an empty array when nothing matches.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GetAllSubjectClass/SchoolId={SchoolId},ClassID={ClassID}")]
        public A_GetAllSubjectClass[] GetAllSubjectClass(string SchoolId, string ClassID)
        {
            try
            {
                DataTable Dt = new DataTable();
                // If no employee has that UserName, SchoolId keeps its 10-character value and the
                // query below most likely matches no college.
                if (SchoolId.Length == 10)
                {
                    DataTable DtID = new DataTable();
                    SqlDataAdapter DaID = new SqlDataAdapter("SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = @SchoolId)", con);
                    DaID.SelectCommand.Parameters.AddWithValue("@SchoolId", SchoolId);
                    con.Open();
                    DaID.Fill(DtID);
                    con.Close();
                    if (DtID.Rows.Count > 0)
                    {
                        // Only the first row is used if the UserName maps to several employees.
                        SchoolId = DtID.Rows[0]["Clg_Code"].ToString();
                    }
                }

                string Query = "SELECT DISTINCT SubjectInfo.Sub_Code, SubjectInfo.SubjectName\r\n                         FROM SubjectInfo INNER JOIN\r\n                         tbl_college ON SubjectInfo.ClgId = tbl_college.ClgId\r\n                          WHERE (tbl_college.Clg_Code = @SchoolId OR tbl_college.ClgId = @SchoolId) AND (MCSID = @ClassID) ORDER BY Sub_Code";
                string[] arrClassId = null;
                if (ClassID.Contains(","))
                {
                    arrClassId = ClassID.Split(',');
                    for (int i = 0; i < arrClassId.Length; i++)
                    {
                        if (i == 0)
                            ClassID = "@ClassID" + i;
                        else
                            ClassID = ClassID + ",@ClassID" + i;

                    }
                    // The list form groups by code and name so each subject appears once even when
                    // it belongs to several of the listed classes. Placeholders are built the same
                    // way as in School_Class_Section.
                    Query = "SELECT DISTINCT SubjectInfo.Sub_Code, SubjectInfo.SubjectName, COUNT(SubjectInfo.Sub_Code) AS Expr1\r\n                        FROM     SubjectInfo INNER JOIN\r\n                         tbl_college ON SubjectInfo.ClgId = tbl_college.ClgId\r\n                        WHERE   (tbl_college.Clg_Code = @SchoolId OR tbl_college.ClgId = @SchoolId) AND (SubjectInfo.MCSID IN (" + ClassID + ")) GROUP BY SubjectInfo.Sub_Code, SubjectInfo.SubjectName  ORDER BY SubjectInfo.Sub_Code";

                }
                SqlDataAdapter Da = new SqlDataAdapter(Query, con);
                Da.SelectCommand.Parameters.AddWithValue("@SchoolId", SchoolId);
                if (arrClassId == null)
                    Da.SelectCommand.Parameters.AddWithValue("@ClassID", ClassID);
                else
                    for (int i = 0; i < arrClassId.Length; i++)
                        Da.SelectCommand.Parameters.AddWithValue("@ClassID" + i, arrClassId[i]);
                List<A_GetAllSubjectClass> B_Subject = new List<A_GetAllSubjectClass>();
                con.Open();
                Da.Fill(Dt);
                con.Close();
                for (int i = 0; i < Dt.Rows.Count; i++)
                {
                    A_GetAllSubjectClass ob = new A_GetAllSubjectClass();
                    // Trim strips surrounding spaces, so a padded code such as "ENG  " is returned
                    // as "ENG".
                    ob.SubjectCode = Dt.Rows[i]["Sub_Code"].ToString().Trim();
                    ob.SubjectName = Dt.Rows[i]["SubjectName"].ToString().Trim();
                    B_Subject.Add(ob);
                }
                return B_Subject.ToArray();
            }
            catch (Exception e)
            {

            }
            // Reached only through the catch block, because the try block returns on success.
            return null;
        }


        #endregion
    }
}
