/*
 * Serves the student-facing homework list and the staff attendance read and write endpoints over
 * SQL Server. All of them share the one `con` connection, which FetchWithParameters and
 * ExecuteWithParameters open and close around each statement. Because of that, no query here can
 * start while another holds the connection open. Attendance is read as a roster first, every
 * student defaulting to present, and then overlaid with any marks already stored for the date and
 * type. Posting attendance resolves the college, then updates or inserts one mark per student. It
 * then builds a parent message in English or Hindi and may log it, or send it through an SMS
 * gateway URL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web.Configuration;
using System.Security.Cryptography;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlTypes;
using System.Security.Policy;
using System.Net.Mail;
using Newtonsoft.Json.Converters;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        //------------------------------------------------------------------------------------
        #region Get Home Work on Data

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GetASSIGNMENTDATA_AllSubject/SchoolId={SchoolId},StudentId={StudentId},Date={Date}")]
        public A_SENDASSIGNMENTDATAALLSUBJECT[] GetASSIGNMENTDATA_AllSubject(string SchoolId, string StudentId, string Date)
        {
            // A 10-character SchoolId is treated as an employee user name and replaced by the
            // Clg_Code of that employee's college. Any other length, or a user name with no match,
            // is used exactly as given.
            if (SchoolId.Length == 10)
            {
                DataTable dtsch = FetchWithParameters("SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = @UserName)", QueryParameter("@UserName", SchoolId));
                if (dtsch.Rows.Count > 0)
                {
                    SchoolId = dtsch.Rows[0]["Clg_Code"].ToString();
                }
            }

            DataTable dt = new System.Data.DataTable();
            List<A_SENDASSIGNMENTDATAALLSUBJECT> objlist = new List<A_SENDASSIGNMENTDATAALLSUBJECT>();
            // Returns one row per visible homework item for the student's class and section on the
            // given date, with the school matched by either code or ClgId. Status is derived in
            // SQL: no submission row gives Incomplete; a submission with null Tech_Text and HFleg
            // '1' gives Submitted; any other submission gives Checked.
            string sq = "SELECT   Distinct     HomeWork_Class_DateWise.H_W_ID, HomeWork_Class_DateWise.SchoolId, HomeWork_Class_DateWise.ClassID, HomeWork_Class_DateWise.Subject, HomeWork_Class_DateWise.Section, \r\n                         HomeWork_Class_DateWise.Type, HomeWork_Class_DateWise.Text, HomeWork_Class_DateWise.BaseImage, HomeWork_Class_DateWise.HWDate, HomeWork_Class_DateWise.RectimeStam, \r\n                         Student.StudentId, tbl_college.ClgId, SubjectInfo.Sub_Code, SubjectInfo.SubjectName,HomeWorkSbmitStudentsWise.StuRet_H_W_ID, \r\n                         CASE WHEN Isnull(HomeWorkSbmitStudentsWise.StuRet_H_W_ID, 0) > 0 THEN CASE WHEN (HomeWorkSbmitStudentsWise.Tech_Text IS NULL) AND (HomeWorkSbmitStudentsWise.HFleg = '1') THEN 'Submitted' ELSE 'Checked' END ELSE 'Incomplete' END AS Status\r\nFROM            HomeWork_Class_DateWise INNER JOIN\r\n                         Student ON HomeWork_Class_DateWise.ClassID = Student.MCSID AND HomeWork_Class_DateWise.Section = Student.Section INNER JOIN\r\n                         tbl_college ON HomeWork_Class_DateWise.SchoolId = tbl_college.Clg_Code INNER JOIN\r\n                         SubjectInfo ON HomeWork_Class_DateWise.Subject = SubjectInfo.SubjectId AND HomeWork_Class_DateWise.ClassID = SubjectInfo.MCSID AND tbl_college.ClgId = SubjectInfo.ClgId LEFT OUTER JOIN\r\n                         HomeWorkSbmitStudentsWise ON HomeWork_Class_DateWise.H_W_ID = HomeWorkSbmitStudentsWise.H_W_ID AND Student.StudentId = HomeWorkSbmitStudentsWise.StudentId Where (HomeWork_Class_DateWise.SchoolId=@SchoolId OR tbl_college.ClgId=@SchoolId) AND (Student.StudentId=@StudentId) AND (HomeWork_Class_DateWise.HWDate=@Date) AND (HomeWork_Class_DateWise.Visible = 1) ORDER BY SubjectInfo.SubjectName,HomeWork_Class_DateWise.H_W_ID";

            SqlDataAdapter da = new SqlDataAdapter(sq, con);
            da.SelectCommand.Parameters.AddWithValue("@SchoolId", SchoolId);
            da.SelectCommand.Parameters.AddWithValue("@StudentId", StudentId);
            da.SelectCommand.Parameters.AddWithValue("@Date", Date);
            // The shared connection is opened only for this fill and closed again before the next
            // helper call, which opens it itself.
            con.Open();
            da.Fill(dt);
            con.Close();

            // subname holds the previous row's subject name and i counts its parts. Rows are
            // ordered by SubjectName, so repeated subjects arrive adjacent and can be numbered in
            // one pass.
            string subname = "";
            int i = 1;
            DataTable dtDates = FetchWithParameters("SELECT '1' AS Date, (SELECT TOP (1) HWDate FROM HomeWork_Class_DateWise WHERE (SchoolId = @SchoolId) ORDER BY HWDate) AS FD, (SELECT TOP (1) HWDate FROM HomeWork_Class_DateWise AS HomeWork_Class_DateWise_1 WHERE (SchoolId = @SchoolId) ORDER BY HWDate DESC) AS LD, (SELECT TOP (1) AttendanceID FROM  Attendance WHERE (StudentId = @StudentId) AND (Date = '" + DateTime.Now.ToString("dd-MMM-yyyy") + "')) AS S_Att", QueryParameter("@SchoolId", SchoolId), QueryParameter("@StudentId", StudentId));

            // sqlQuery collects one parameterised UPDATE per renamed homework item, with its
            // values in remarkParameters. The whole batch runs once, after every row has been
            // read.
            string sqlQuery = "";
            List<SqlParameter> remarkParameters = new List<SqlParameter>();
            // Get HomeWork
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                A_SENDASSIGNMENTDATAALLSUBJECT obj = new A_SENDASSIGNMENTDATAALLSUBJECT();
                obj.H_W_ID = dt.Rows[j]["H_W_ID"].ToString().Trim();
                obj.SchoolId = dt.Rows[j]["SchoolId"].ToString().Trim();
                obj.ClassID = dt.Rows[j]["ClassID"].ToString().Trim();
                obj.SubjectId = dt.Rows[j]["Subject"].ToString().Trim();
                obj.SubjectCode = dt.Rows[j]["Sub_Code"].ToString().Trim();
                obj.Homework_CheckedID = dt.Rows[j]["StuRet_H_W_ID"].ToString().Trim();
                obj.Status = dt.Rows[j]["Status"].ToString().Trim();
                obj.IS_CHECKED = false;
                obj.IS_SUBMITTED = false;
                // Submitted sets only IS_SUBMITTED, Checked sets both flags, and Incomplete leaves
                // both false.
                if (dt.Rows[j]["Status"].ToString() == "Submitted")
                    obj.IS_SUBMITTED = true;
                else if (dt.Rows[j]["Status"].ToString() == "Checked")
                {
                    obj.IS_SUBMITTED = true;
                    obj.IS_CHECKED = true;
                }
                if (j == 0)
                    obj.SubjectName = dt.Rows[j]["SubjectName"].ToString().Trim();
                else
                {
                    // Example with rows Math, Math, Science. Row 0 stays "Math". Row 1 matches and
                    // i is 1, so row 0 is renamed "Math PART-1" and row 1 becomes "Math  PART-2".
                    // Science then resets i to 1 and keeps its plain name.
                    if (subname == dt.Rows[j]["SubjectName"].ToString().Trim())
                    {
                        if (i == 1)
                        {
                            // objlist[j - 1] is the previous row's object because exactly one
                            // object is added per homework row. The first item of a run is renamed
                            // only once, when the second item appears.
                            objlist[j - 1].SubjectName = objlist[j - 1].SubjectName + " PART-" + i.ToString();
                            // Names are suffixed with the current parameter count, so every pair
                            // in the batch is distinct: the first pair is @Remark0/@HWID0, the
                            // next @Remark2/@HWID2, and so on.
                            int firstRemark = remarkParameters.Count;
                            sqlQuery = sqlQuery + "UPDATE HomeWork_Class_DateWise SET Remark = @Remark" + firstRemark + " WHERE (H_W_ID = @HWID" + firstRemark + "); ";
                            remarkParameters.Add(QueryParameter("@Remark" + firstRemark, objlist[j - 1].SubjectName));
                            remarkParameters.Add(QueryParameter("@HWID" + firstRemark, objlist[j - 1].H_W_ID));
                        }

                        // This label has two spaces before PART. Each further repeat keeps
                        // counting, so a third Math row gets "PART-3" without revisiting the
                        // earlier rows.
                        obj.SubjectName = dt.Rows[j]["SubjectName"].ToString().Trim() + "  PART-" + (i + 1).ToString();
                        i = i + 1;
                        int nextRemark = remarkParameters.Count;
                        sqlQuery = sqlQuery + "UPDATE HomeWork_Class_DateWise SET Remark = @Remark" + nextRemark + " WHERE (H_W_ID = @HWID" + nextRemark + "); ";
                        remarkParameters.Add(QueryParameter("@Remark" + nextRemark, obj.SubjectName));
                        remarkParameters.Add(QueryParameter("@HWID" + nextRemark, obj.H_W_ID));
                    }
                    else
                    {
                        // A new subject name restarts numbering, so a later run of the same name
                        // in a different block would start again at PART-1.
                        i = 1;
                        obj.SubjectName = dt.Rows[j]["SubjectName"].ToString().Trim();
                    }
                }

                subname = dt.Rows[j]["SubjectName"].ToString().Trim();

                objlist.Add(obj);
            }

            // Get Video
            DataTable dtVideo = FetchWithParameters("SELECT 'V' + CAST(UploadVideoByApp.VH_W_ID AS varchar) AS H_W_ID, UploadVideoByApp.SchoolId, UploadVideoByApp.ClassID, UploadVideoByApp.Section, UploadVideoByApp.Subject, SubjectInfo.Sub_Code, UploadVideoByApp.VHWDate, UploadVideoByApp.FileName, UploadVideoByApp.FileEXT, UploadVideoByApp.Title, SubjectInfo.SubjectName, Student.StudentId, Student.ClgId FROM UploadVideoByApp INNER JOIN  SubjectInfo ON UploadVideoByApp.Subject = SubjectInfo.SubjectId AND UploadVideoByApp.ClassID = SubjectInfo.MCSID INNER JOIN  tbl_college ON UploadVideoByApp.SchoolId = tbl_college.Clg_Code AND SubjectInfo.ClgId = tbl_college.ClgId INNER JOIN  Student ON tbl_college.ClgId = Student.ClgId AND UploadVideoByApp.ClassID = Student.MCSID AND UploadVideoByApp.Section = Student.Section WHERE  (UploadVideoByApp.Visibility = 'True') And (UploadVideoByApp.VHWDate = '" + Convert.ToDateTime(Date).ToString("dd-MMM-yyyy") + "') AND (Student.StudentId = @StudentId) AND (Student.ClgId = @SchoolId) ORDER BY SubjectInfo.SubjectName", QueryParameter("@StudentId", StudentId), QueryParameter("@SchoolId", SchoolId));

            // Video items are read after the homework loop, so they are never part-numbered. Their
            // ids get a 'V' prefix to keep them apart from numeric homework ids. The filter is
            // Student.ClgId = @SchoolId, so here only a ClgId value matches, not a college code.
            for (int j = 0; j < dtVideo.Rows.Count; j++)
            {
                A_SENDASSIGNMENTDATAALLSUBJECT obj = new A_SENDASSIGNMENTDATAALLSUBJECT();
                obj.H_W_ID = dtVideo.Rows[j]["H_W_ID"].ToString().Trim();
                obj.SchoolId = dtVideo.Rows[j]["SchoolId"].ToString().Trim();
                obj.ClassID = dtVideo.Rows[j]["ClassID"].ToString().Trim();
                obj.SubjectId = dtVideo.Rows[j]["Subject"].ToString().Trim();
                obj.SubjectCode = dtVideo.Rows[j]["Sub_Code"].ToString().Trim();
                // Videos carry no submission, so they are always reported as Incomplete with both
                // flags false and a Homework_CheckedID of "0".
                obj.Homework_CheckedID = "0";
                obj.Status = "Incomplete";
                obj.IS_CHECKED = false;
                obj.IS_SUBMITTED = false;
                // The file extension is appended without its dot and in upper case, e.g. Science
                // with ".mp4" becomes "Science (MP4)".
                obj.SubjectName = dtVideo.Rows[j]["SubjectName"].ToString().Trim() + " (" + dtVideo.Rows[j]["FileEXT"].ToString().Replace(".", "").ToUpper() + ")";
                objlist.Add(obj);
            }

            // The Remark batch runs only when at least one subject repeated. It runs after the
            // whole list is built, so an error here throws and no list is returned.
            if (sqlQuery != string.Empty)
            {
                ExecuteWithParameters(sqlQuery, remarkParameters.ToArray());
            }

            // Homework items come first in subject order, followed by video items.
            return objlist.ToArray();
        }
        #endregion

        //------------------------------------------------------------------------------------

        /// <summary>
        /// Sent GetAttendance on 
        /// </summary>
        /// <param name="SchoolId"></param>
        /// <param name="ClassId"></param>
        /// <param name="AttendanceDate"></param>
        /// <returns></returns>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GetAttendance/SchoolId={SchoolId},LoginId={LoginId},LoginRole={LoginRole},ClassID={ClassID},Section={Section},AttendanceDate={AttendanceDate},Type={Type},OrderBy={OrderBy}")]
        public A_Attendance GetAttendance(string SchoolId, string LoginId, string LoginRole, string ClassID, string Section, string AttendanceDate, string Type, string OrderBy)
        {
            // Builds the roster for the login's permitted classes and sections, overlays stored
            // marks for the date and type, then maps each row into the response.
            DataTable dtUserClassID = new DataTable();
            List<string> classIds = new List<string>();
            List<string> sections = new List<string>();

            // "0" means no class filter. Each non-blank comma-separated value is trimmed into
            // classIds, and ClassID is rebuilt as a quoted list, e.g. " 5, ,7" becomes "'5','7'".
            // After this it is only tested for being empty or "0".
            if (ClassID != "0")
            {
                string[] words = ClassID.Split(',');
                ClassID = "";
                for (int i = 0; i < words.Length; i++)
                {
                    if (words[i].Trim() != "")
                    {
                        ClassID = ClassID + (ClassID == "" ? "" : ",") + "'" + words[i].Trim() + "'";
                        classIds.Add(words[i].Trim());
                    }
                }
            }

            // Same parsing for sections. The quoted form, e.g. "'A','B'", is what the response
            // later returns as SectionId.
            if (Section != "0")
            {
                string[] words = Section.Split(',');
                Section = "";
                for (int i = 0; i < words.Length; i++)
                {
                    if (words[i].Trim() != "")
                    {
                        Section = Section + (Section == "" ? "" : ",") + "'" + words[i].Trim() + "'";
                        sections.Add(words[i].Trim());
                    }
                }
            }

            // AttendanceDate must arrive as yyyyMMdd and is turned into yyyy-MM-dd. ParseExact
            // throws FormatException otherwise, and nothing in this method catches it.
            AttendanceDate = DateTime.ParseExact(AttendanceDate, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");

            A_Attendance attendance = new A_Attendance();

            // Every student starts as IsPresent 'True' with Type 'P'. The join to the permission
            // function limits rows to class and section pairs granted to this LoginId and
            // LoginRole.
            string strQuery = @"SELECT Student.Contact_No,Student.StudentId, 'True' AS IsPresent,'P' AS Type, Student.Student_name,  
                            Student.ScholarNo,Student.Fathers_Name,MyVillage.VillName as Village, Student.DateOfAdmission, 
                            Student.Roll_No, Student.DOB, Student.MCSID, Student.Section, MasterClass.Class_Name AS ClassName, 
                            tbl_college.Clg_Name 
                            FROM Student 
							INNER JOIN tbl_college ON Student.ClgId = tbl_college.ClgId 
							INNER JOIN Master_Class_Stream ON Student.MCSID=Master_Class_Stream.Class_Stre_code 
							INNER JOIN MasterClass ON MasterClass.Class_Code = Master_Class_Stream.Class_Code 
                            INNER JOIN  MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code                             								
                            INNER JOIN dbo.MOBILE_APP_CLASS_SECTION_PERMISSION(NOLOCK) as P ON Student.MCSID = P.MCSID AND Student.ClgId=P.ClgId AND Student.Section=P.SectionID
                            LEFT OUTER JOIN MyVillage ON Student.VillAutoID= MyVillage.VillAutoID
                            where tbl_college.ClgId = @SchoolId AND P.LoginId = @LoginId AND P.LoginRole = @LoginRole ";
            List<SqlParameter> studentParameters = new List<SqlParameter> { QueryParameter("@SchoolId", SchoolId), QueryParameter("@LoginId", LoginId), QueryParameter("@LoginRole", LoginRole) };


            // The base query already contains "where", so the " and" branch is the one taken.
            // Class values are bound as @ClassID0, @ClassID1 and so on.
            if (ClassID != "" && ClassID != "0")
            {
                if (strQuery.Contains("where"))
                {
                    strQuery = strQuery + " and Student.MCSID in(" + InListParameters("@ClassID", classIds, studentParameters) + ")";
                }
                else
                {
                    strQuery = strQuery + "where Student.MCSID in(" + InListParameters("@ClassID", classIds, studentParameters) + ")";
                }
            }

            // Sections use the @Section prefix, so their parameter names cannot collide with the
            // class parameters in the same list.
            if (Section != "" && Section != "0")
            {
                if (strQuery.Contains("where"))
                {
                    strQuery = strQuery + " and Student.Section in(" + InListParameters("@Section", sections, studentParameters) + ")";
                }
                else
                {
                    strQuery = strQuery + "where Student.Section in(" + InListParameters("@Section", sections, studentParameters) + ")";
                }
            }

            // Only students whose DeActivate value is 'P' are listed.
            strQuery += " AND Student.DeActivate = 'P' ";

            // Only the exact value "Name" sorts by name. Any other value sorts by roll number,
            // with a null roll treated as 0.
            if(OrderBy == "Name")
                { strQuery += " ORDER BY Student.Student_name"; }
            else
                { strQuery += " ORDER BY CAST(ISNULL(Student.Roll_No, 0) AS int)"; }
            
            DataTable dtAttendance = FetchWithParameters(strQuery, studentParameters.ToArray());

            if (dtAttendance.Rows.Count > 0)
            {
                try
                {
                    try
                    {
                        // The marks query has its own parameter list, so the @ClassID0… names can
                        // be bound again here without clashing.
                        List<SqlParameter> markParameters = new List<SqlParameter> { QueryParameter("@SchoolId", SchoolId), QueryParameter("@LoginId", LoginId), QueryParameter("@LoginRole", LoginRole), QueryParameter("@Type", Type) };
                        string classFilter = ClassID == "0" || ClassID == "" ? "" : " And Class in(" + InListParameters("@ClassID", classIds, markParameters) + ")";
                        // Reads stored marks for the same calendar day and attendance type within
                        // the login's permitted classes. Only statuses P, L and A are read.
                        string markQuery = @"SELECT DISTINCT Attendance.StudentId,Attendance.Status as IsPresent, tbl_college.Clg_Code,Attendance.AttendanceDate 
                                    FROM Attendance 
                                    INNER JOIN tbl_college ON Attendance.ClgId = tbl_college.ClgId 
                                    INNER JOIN dbo.MOBILE_APP_CLASS_SECTION_PERMISSION(NOLOCK) as P ON Attendance.Class = P.MCSID AND Attendance.ClgId=P.ClgId
                                    WHERE tbl_college.ClgId = @SchoolId AND P.LoginId = @LoginId AND P.LoginRole = @LoginRole AND Cast(Attendance.AttendanceDate as date)='" + Convert.ToDateTime(AttendanceDate).ToString("dd-MMM-yyyy") + "' and Attendance.type=@Type  and  ((tbl_college.ClgId = @SchoolId) OR (tbl_college.Clg_Code = @SchoolId))" + classFilter + " And (Status in ('P','L','A'))";

                        DataTable dtAttendcn = FetchWithParameters(markQuery, markParameters.ToArray());

                        // Students with no stored mark keep the default present/P. For each
                        // student, the first mark row with the same StudentId decides the outcome.
                        // P appends the mark time, e.g. "Asha (09:15)", and keeps IsPresent True.
                        // L or A sets IsPresent False and copies that letter into Type.
                        if (dtAttendcn.Rows.Count > 0)
                        {
                            for (int i = 0; i < dtAttendance.Rows.Count; i++)
                            {
                                for (int j = 0; j < dtAttendcn.Rows.Count; j++)
                                {
                                    if (dtAttendance.Rows[i]["StudentId"].ToString() == dtAttendcn.Rows[j]["StudentId"].ToString() && dtAttendcn.Rows[j]["IsPresent"].ToString().Trim().ToUpper() == "P")
                                    {
                                        dtAttendance.Rows[i]["Student_name"] = dtAttendance.Rows[i]["Student_name"].ToString() + " (" + Convert.ToDateTime(dtAttendcn.Rows[j]["AttendanceDate"].ToString()).ToString("HH:mm") + ")";
                                        dtAttendance.Rows[i]["IsPresent"] = "True";
                                        dtAttendance.Rows[i]["Type"] = dtAttendcn.Rows[j]["IsPresent"].ToString().Trim().ToUpper();
                                        break;
                                    }
                                    if (dtAttendance.Rows[i]["StudentId"].ToString() == dtAttendcn.Rows[j]["StudentId"].ToString())
                                    {
                                        dtAttendance.Rows[i]["IsPresent"] = "False";
                                        dtAttendance.Rows[i]["Type"] = dtAttendcn.Rows[j]["IsPresent"].ToString().Trim().ToUpper();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch { throw; }
                }
                finally
                {
                }
            }

            // Class and school names come from the first roster row. With an empty roster,
            // ClassId, ClassName and SchoolName are left unset.
            attendance.SchoolId = SchoolId;
            attendance.Type = Type;
            
            if (dtAttendance.Rows.Count > 0)
            {
                attendance.ClassId = dtAttendance.Rows[0]["MCSID"].ToString().Trim();
                attendance.ClassName = dtAttendance.Rows[0]["ClassName"].ToString().Trim();
                attendance.SchoolName = dtAttendance.Rows[0]["Clg_Name"].ToString().Trim();
            }

            // SectionId returns the quoted section list built above, or "0" when no section filter
            // was given.
            attendance.SectionId = Section;
            attendance.AttendanceById = "";
            attendance.AttendaceByName = "";            

            try
            {
                try
                {
                    // Only a date was parsed, so the time part is always 00:00:00. If conversion
                    // throws, the fixed 1900 value is returned instead.
                    attendance.AttendanceDate = Convert.ToDateTime(AttendanceDate).ToString("yyyy-MM-dd HH:mm:ss");
                }
                catch (Exception ex)
                {
                    // Handle the exception without logging
                    attendance.AttendanceDate = "1900-01-01 00:00:00";
                }

            }
            finally
            {
            }
            attendance.AttendanceSubjectId = "";
            attendance.AttendanceSubjectName = "";
            attendance.AttendanceData = new List<A_AttendanceData>();

            for (int j = 0; j < dtAttendance.Rows.Count; j++)
            {
                A_AttendanceData AttendanceData = new A_AttendanceData();
                AttendanceData.ClassId = dtAttendance.Rows[j]["MCSID"].ToString().Trim();
                AttendanceData.ClassName = dtAttendance.Rows[j]["ClassName"].ToString().Trim();
                AttendanceData.StudentId = dtAttendance.Rows[j]["StudentId"].ToString().Trim();
                AttendanceData.StudentName = dtAttendance.Rows[j]["Student_name"].ToString().Trim();
                AttendanceData.FatherName = dtAttendance.Rows[j]["Fathers_Name"].ToString().Trim();
                AttendanceData.Village = dtAttendance.Rows[j]["Village"].ToString().Trim();
                AttendanceData.ScholarNo = dtAttendance.Rows[j]["ScholarNo"].ToString().Trim();
                AttendanceData.Mobile = dtAttendance.Rows[j]["Contact_No"].ToString().Trim();
                AttendanceData.RollNo = dtAttendance.Rows[j]["Roll_No"].ToString().Trim();
                AttendanceData.RegNo = dtAttendance.Rows[j]["ScholarNo"].ToString().Trim();
                // The IsPresent column holds the strings "True" or "False", which are compared
                // case-insensitively to produce the boolean.
                if (dtAttendance.Rows[j]["IsPresent"].ToString().ToUpper() == "TRUE")
                    AttendanceData.IsPresent = true;
                else
                    AttendanceData.IsPresent = false;
                // Type is P for present or the stored L or A letter.
                AttendanceData.Type = dtAttendance.Rows[j]["Type"].ToString().Trim();                

                attendance.AttendanceData.Add(AttendanceData);
            }

            return attendance;
        }

        //------------------------------------------------------------------------------------

        /// <summary>
        /// Insert and Update Atendance 
        /// Attanance Tables
        /// </summary>
        /// <param name="Attendance"></param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "PostAttendance")]
        public Sucessfully PostAttendance(A_Attendance Attendance)
        {
            // result keeps the return of the latest update or insert call, while saved stays true
            // only if every call returned "1".
            string result = "";
            bool saved = true;

            MessageProperties messageProperties = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty requestProperty = messageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

            int headerCount = requestProperty.Headers.Count;
            int length = Convert.ToInt32(requestProperty.Headers["Content-Length"]);

            Sucessfully atSucessfully = new Sucessfully();

            try
            {
                try
                {
                    // SCHOOL ID
                    DataTable dtsh = FetchWithParameters("SELECT ClgId,Clg_Code,shortname From tbl_college(NOLOCK) Where ClgId=@ClgId", QueryParameter("@ClgId", Attendance.SchoolId));

                    // The request's SchoolId is a ClgId, replaced here by the college code and
                    // short name. If no college row exists, SchoolId stays unchanged and the later
                    // dtsh.Rows[0] reads throw inside each student's try, so every student counts
                    // as failed.
                    if (dtsh.Rows.Count > 0)
                    {
                        Attendance.SchoolId = dtsh.Rows[0]["Clg_Code"].ToString();
                        Attendance.SchoolName = dtsh.Rows[0]["shortname"].ToString();
                    }

                    // The posted date must be dd/MM/yyyy HH:mm:ss. A parse failure reaches the
                    // outer catch and the whole call returns "Faild".
                    Attendance.AttendanceDate = DateTime.ParseExact(Attendance.AttendanceDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                    
                    // Each student runs in its own try, so one failure does not stop the rest but
                    // does make the whole response a failure.
                    for (int i = 0; i < Attendance.AttendanceData.Count; i++)
                    {
                        try
                        {
                            try
                            {
                                string Status = "";
                                bool success = false;
                                bool flg_Absent_Present = false;
                                bool IsHindi = false;

                                // SMSLanguage is compared case-insensitively. A null value throws
                                // here, and that is caught as a failure for this student.
                                if (Attendance.SMSLanguage.ToUpper()=="HINDI")
                                {
                                    IsHindi = true;
                                }


                                Status = Attendance.AttendanceData[i].Type;
                                
                                // A present student is always saved as "P". An absent student is
                                // saved with the client-supplied Type, e.g. "A" or "L".
                                if (Attendance.AttendanceData[i].IsPresent.ToString().ToUpper() == "TRUE") // Present
                                {
                                    Status = "P";
                                    flg_Absent_Present = true;
                                }
                                else                                                           // Absent
                                {
                                    Status = Attendance.AttendanceData[i].Type;
                                    flg_Absent_Present = false;
                                }

                                // Looks for an existing mark for this student on the same calendar
                                // day, of the same type, and at this college code. This decides
                                // between updating and inserting.
                                DataTable dtattendance = FetchWithParameters("SELECT Attendance.Status,tbl_college.ClgId, tbl_college.Clg_Code FROM Attendance(NOLOCK) INNER JOIN tbl_college(NOLOCK) ON Attendance.ClgId = tbl_college.ClgId where Attendance.StudentId=@StudentId and Cast(Attendance.AttendanceDate as date)='"+ Convert.ToDateTime(Attendance.AttendanceDate).ToString("dd-MMM-yyyy") + "' and Attendance.type=@Type  and  (tbl_college.Clg_Code = @SchoolId)",
                                    QueryParameter("@StudentId", Attendance.AttendanceData[i].StudentId),
                                    QueryParameter("@Type", Attendance.Type),
                                    QueryParameter("@SchoolId", Attendance.SchoolId));

                                if (dtattendance.Rows.Count > 0)
                                {
                                    success = true;
                                    // The update and insert calls take the mark time and today's
                                    // date in different argument positions, so each call must keep
                                    // its own order.
                                    result = IUD.attandance_Update(Attendance.AttendanceData[i].ClassId, DateTime.Now.Date.ToString(), Attendance.AttendanceDate, Attendance.AttendanceData[i].StudentId, Convert.ToDateTime(Attendance.AttendanceDate).ToString("hh:mm tt"), dtsh.Rows[0]["ClgId"].ToString(), Attendance.SchoolId, "SCHOOL", Attendance.Type, Status);
                                }
                                else
                                {
                                    result = IUD.attandance_Insert(Attendance.AttendanceData[i].ClassId, Convert.ToDateTime(Attendance.AttendanceDate).ToString("hh:mm tt"), DateTime.Now.Date.ToString(), Attendance.AttendanceDate, Attendance.AttendanceData[i].StudentId, dtsh.Rows[0]["ClgId"].ToString(), Attendance.SchoolId, "SCHOOL", Attendance.Type, Status);
                                    success = true;
                                }
                                // Example: three students returning "1", "0", "1" leave saved
                                // false, so the response is never marked successful.
                                saved = saved && result == "1";

                                // success is set in both branches, so a notification is attempted
                                // for every student whose save did not throw.
                                if (success)
                                {
                                    string NotificationBody = "";
                                    string url = "";

                                    // Language and present/absent select one of four message
                                    // bodies and gateway template ids. The Hindi texts include
                                    // today's server date. Mobile number and text are URL-escaped
                                    // into the query string.
                                    if(IsHindi==false && flg_Absent_Present == false)
                                    {
                                        NotificationBody = "Dear Parents, Your ward " + Attendance.AttendanceData[i].StudentName.ToString() + " of Class " + Attendance.AttendanceData[i].ClassName + " is absent today. EVLETOR-" + Attendance.SchoolName;
                                        url = "http://amazesms.in/api/pushsms?user=YOUR_SMS_USER&authkey=YOUR_SMS_AUTHKEY&sender=BRAROVO&mobile=" + Uri.EscapeDataString(Attendance.AttendanceData[i].Mobile) + "&text=" + Uri.EscapeDataString(NotificationBody) + "&entityid=YOUR_DLT_ENTITY_ID&templateid=YOUR_TEMPLATE_ID_ABSENT_EN&rpt=1&type=1";

                                    }
                                    else if (IsHindi == true && flg_Absent_Present == false)
                                    {
                                        NotificationBody = "प्रिय अभिभावक, आपका बच्चा " + Attendance.AttendanceData[i].StudentName.ToString() + " कक्षा - " + Attendance.AttendanceData[i].ClassName + " आज " + System.DateTime.Now.ToString("dd-MMM-yyyy") + " को स्कूल में उपस्थित नहीं है | Regards-" + Attendance.SchoolName;
                                        
                                        url = "http://amazesms.in/api/pushsms?user=YOUR_SMS_USER&authkey=YOUR_SMS_AUTHKEY&sender=BRAROVO&mobile=" + Uri.EscapeDataString(Attendance.AttendanceData[i].Mobile) + "&text=" + Uri.EscapeDataString(NotificationBody) + "&entityid=YOUR_DLT_ENTITY_ID&templateid=YOUR_TEMPLATE_ID_ABSENT_HI&rpt=1&type=1";
                                    }
                                    else if (IsHindi == false && flg_Absent_Present == true)
                                    {
                                        NotificationBody = "Dear Parents, Your ward " + Attendance.AttendanceData[i].StudentName.ToString() + " of Class " + Attendance.AttendanceData[i].ClassName + " is Present today. EVLETOR - " + Attendance.SchoolName;
                                        url = "http://amazesms.in/api/pushsms?user=YOUR_SMS_USER&authkey=YOUR_SMS_AUTHKEY&sender=BRAROVO&mobile=" + Uri.EscapeDataString(Attendance.AttendanceData[i].Mobile) + "&text=" + Uri.EscapeDataString(NotificationBody) + "&entityid=YOUR_DLT_ENTITY_ID&templateid=YOUR_TEMPLATE_ID_PRESENT_EN&rpt=1&type=1";
                                    }
                                    else if (IsHindi == true && flg_Absent_Present == true)
                                    {
                                        NotificationBody = "प्रिय अभिभावक, आपका बच्चा " + Attendance.AttendanceData[i].StudentName.ToString() + " कक्षा - " + Attendance.AttendanceData[i].ClassName + " आज " + System.DateTime.Now.ToString("dd-MMM-yyyy") + " को स्कूल में उपस्थित है | Regards-" + Attendance.SchoolName;

                                        url = "http://amazesms.in/api/pushsms?user=YOUR_SMS_USER&authkey=YOUR_SMS_AUTHKEY&sender=BRAROVO&mobile=" + Uri.EscapeDataString(Attendance.AttendanceData[i].Mobile) + "&text=" + Uri.EscapeDataString(NotificationBody) + "&entityid=YOUR_DLT_ENTITY_ID&templateid=YOUR_TEMPLATE_ID_PRESENT_HI&rpt=1&type=1";
                                    }


                                    // The notification step is skipped unless the mobile number
                                    // has 10 or 11 characters.
                                    if (Attendance.AttendanceData[i].Mobile != string.Empty && (Attendance.AttendanceData[i].Mobile.Length == 10 || Attendance.AttendanceData[i].Mobile.Length == 11) && url != string.Empty)
                                    {
                                        try
                                        {
                                            // Exceptions in the notification step are caught and
                                            // discarded, so they never change saved or the
                                            // response.
                                            try
                                            {
                                                // Looks up the college's row for SMS code '102'.
                                                // Whether a row exists and its Status value decide
                                                // whether the gateway may be used.
                                                DataTable dt1 = FetchWithParameters("SELECT SMSCODE, Status FROM SMSSendActive(NOLOCK) WHERE (SMSCODE = '102') And (clgid=@ClgId)", QueryParameter("@ClgId", dtsh.Rows[0]["ClgId"].ToString()));
                                                // Continues when the college has a code-102 row, or
                                                // when NotificationTo is ABSENT, PRESENT or BOTH in
                                                // any case.
                                                if ((dt1.Rows.Count > 0 || (Attendance.NotificationTo.ToUpper() == "ABSENT" || Attendance.NotificationTo.ToUpper() == "PRESENT")) || Attendance.NotificationTo.ToUpper() == "BOTH")
                                                {
                                                    // When UpdateNotification returns true, no SMS log
                                                    // row is written and no gateway request is built for
                                                    // this student.
                                                    bool notified = UpdateNotification(dtsh.Rows[0]["ClgId"].ToString(), Attendance.AttendanceData[i].ClassId, Attendance.AttendanceData[i].StudentId, Attendance.AttendanceData[i].Mobile, NotificationBody);

                                                    if (!notified)
                                                    {
                                                        string smsQuery = "INSERT INTO SmsSend (Type, MobileNo, Message, Status, clgid) VALUES ('AttendanceSendSMS',@MobileNo,@Message,'Send',@ClgId)";

                                                        // SMSTo or NotificationTo must match the student's
                                                        // state: ABSENT only for absent students, PRESENT
                                                        // only for present ones, and BOTH for either.
                                                        if ((Attendance.SMSTo.ToUpper() == "ABSENT" && !flg_Absent_Present) ||
                                                          (Attendance.SMSTo.ToUpper() == "PRESENT" && flg_Absent_Present) ||
                                                          (Attendance.SMSTo.ToUpper() == "BOTH") ||
                                                          (Attendance.NotificationTo.ToUpper() == "ABSENT" && !flg_Absent_Present) ||
                                                          (Attendance.NotificationTo.ToUpper() == "PRESENT" && flg_Absent_Present) ||
                                                          (Attendance.NotificationTo.ToUpper() == "BOTH"))
                                                        {

                                                            // The gateway URL is used only when the code-102
                                                            // row's Status is TRUE and SMSTo itself matches. A
                                                            // match through NotificationTo alone only writes the
                                                            // log row.
                                                            if (dt1.Rows.Count > 0 && dt1.Rows[0]["Status"].ToString().ToUpper() == "TRUE" && ((Attendance.SMSTo.ToUpper() == "ABSENT" && !flg_Absent_Present) ||
                                                (Attendance.SMSTo.ToUpper() == "PRESENT" && flg_Absent_Present) ||
                                                (Attendance.SMSTo.ToUpper() == "BOTH")))
                                                            {
                                                                SMS sms = new SMS(url);

                                                            }
                                                            // The SmsSend row with Status 'Send' is written
                                                            // whenever the condition above holds, whether or not
                                                            // a gateway request was made.
                                                            ExecuteWithParameters(smsQuery,
                                                                QueryParameter("@MobileNo", Attendance.AttendanceData[i].Mobile),
                                                                QueryParameter("@Message", NotificationBody),
                                                                QueryParameter("@ClgId", dtsh.Rows[0]["ClgId"].ToString()));
                                                        }

                                                    }

                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                        finally
                                        {
                                        }
                                    }                                    
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing student marks the whole call failed, and the message
                                // kept is that of the last student that threw.
                                saved = false;
                                atSucessfully.Status = "Faild";
                                atSucessfully.Message = ex.Message;
                            }
                        }
                        finally
                        {
                        }
                    }

                    // Success needs the last result to be "1" and saved still true. With an empty
                    // AttendanceData list, result stays "", so the response fields are left unset.
                    if(result=="1" && saved)
                    {
                        atSucessfully.Status = "Sucess";
                        atSucessfully.Message = "Update Sucessfully!";
                        atSucessfully.Id = "";
                    }
                    

                    return atSucessfully;
                }
                catch (Exception ex)
                {
                    // Reached by errors outside the per-student loop, such as the college lookup
                    // or the date parse.
                    atSucessfully.Status = "Faild";
                    atSucessfully.Message = ex.Message;
                    atSucessfully.Id = "";
                    return atSucessfully;
                }
            }
            finally
            {
            }
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GETALLDepartmentSchoolWise/SchoolId={SchoolId}")]
        public A_AllDepartment[] GETALLDepartmentSchoolWise(string SchoolId)
        {
            DataTable dt = new System.Data.DataTable();
            // Returns each distinct department id and name for the given ClgId.
            string query = "SELECT DISTINCT DepartmentId,DepartmentName FROM department WHERE ClgId=@SchoolId";
            SqlDataAdapter da = new SqlDataAdapter(query, con);
            da.SelectCommand.Parameters.AddWithValue("@SchoolId", SchoolId);
            List<A_AllDepartment> departments = new List<A_AllDepartment>();
            con.Open();
            da.Fill(dt);
            con.Close();
       
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                A_AllDepartment department = new A_AllDepartment();
                department.DepartmentID = dt.Rows[i]["DepartmentId"].ToString();
                // "-None" is removed wherever it appears in the name, e.g. "Science-None" becomes
                // "Science".
                department.DepartmentName = dt.Rows[i]["DepartmentName"].ToString().Replace("-None", "");
               
                departments.Add(department);
            }
            return departments.ToArray();

        }

        /// <summary>
        /// Opens the shared connection for one fill and closes it in finally even if Fill throws.
        /// Callers must not hold the connection open, since opening an already open SqlConnection
        /// throws.
        /// </summary>
        private DataTable FetchWithParameters(string query, params SqlParameter[] parameters)
        {
            DataTable table = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter(query, con);
            adapter.SelectCommand.Parameters.AddRange(parameters);
            con.Open();
            try
            {
                adapter.Fill(table);
            }
            finally
            {
                con.Close();
            }
            return table;
        }

        /// <summary>
        /// Returns the affected row count from ExecuteNonQuery and closes the shared connection
        /// even when the command throws.
        /// </summary>
        private int ExecuteWithParameters(string query, params SqlParameter[] parameters)
        {
            SqlCommand command = new SqlCommand(query, con);
            command.Parameters.AddRange(parameters);
            con.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                con.Close();
            }
        }

        private static SqlParameter QueryParameter(string name, object value)
        {
            // A null value becomes an empty string, so every parameter is sent with a value and
            // null inputs match '' in SQL.
            return new SqlParameter(name, value ?? string.Empty);
        }

        private static string InListParameters(string prefix, List<string> values, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < values.Count; i++)
            {
                string name = prefix + i;
                names.Add(name);
                parameters.Add(QueryParameter(name, values[i]));
            }
            return string.Join(",", names);
        }
    }
}
