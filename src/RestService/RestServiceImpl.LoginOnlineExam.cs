/*
 * Serves the sign-in and online exam endpoints of the REST service. LOGIN and SchoolLogin each
 * query one table and fall back to a second when it returns no rows; both then pass the rows to
 * LoginResult, which attaches the AutoUpdate value read by MobileAutoUpdateValue. PostLogin picks
 * a user table from USER_TYPE, then loads that school's row, module switches and locations, and
 * for parents stores the firebase id. On the exam side, StudentSubjectShow lists a term's exams,
 * StudentTestQuestions lists an exam's questions, and QuestionAnsSaved stores answers until one is
 * saved with FinalSave. Every query goes through FetchWithParameters or ExecuteWithParameters with
 * QueryParameter values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceModel.Web;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        #region LOGIN

        /// <summary>
        /// Parents sign in with the mobile number kept in tblLogin, or as a mobile user who signed up
        /// directly (MobileDirectUser). One answer per school the number belongs to.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "LOGIN/UserName={UserName},Pass={Pass}")]
        public A_LOGIN[] LOGIN(string UserName, string Pass)
        {
            // Only active rows (Active='A') match. DISTINCT merges repeated login rows into one
            // row per school name and logo pair.
            DataTable Dt = FetchWithParameters("SELECT DISTINCT tbl_college.Clg_Name, tbl_college.Clg_Logo FROM tblLogin INNER JOIN tbl_college ON tblLogin.ClgId = tbl_college.ClgId WHERE tblLogin.UserName=@UserName AND tblLogin.Password=@Pass AND tblLogin.Active='A'", QueryParameter("@UserName", UserName), QueryParameter("@Pass", Pass));
            // MobileDirectUser is tried only when tblLogin gave no row. Its columns are aliased to
            // Clg_Name and an empty Clg_Logo, so LoginResult reads both tables the same way.
            if (Dt.Rows.Count == 0)
                Dt = FetchWithParameters("SELECT SCHOOL_NAME AS Clg_Name, '' AS Clg_Logo FROM MobileDirectUser WHERE MOBILE_USERID=@UserName AND PASSWORD=@Pass", QueryParameter("@UserName", UserName), QueryParameter("@Pass", Pass));
            return LoginResult(Dt);
        }

        /// <summary>
        /// Schools sign in with their ClgId and school password, staff with their Employee user name.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "SchoolLogin/UserName={UserName},Pass={Pass}")]
        public A_LOGIN[] SchoolLogin(string UserName, string Pass)
        {
            // ClgId is cast to varchar so it can be compared as text with the sent user name;
            // "105" matches a ClgId of 105.
            DataTable Dt = FetchWithParameters("SELECT Clg_Name, Clg_Logo FROM tbl_college WHERE CAST(ClgId AS varchar(20))=@UserName AND Clg_Pass=@Pass", QueryParameter("@UserName", UserName), QueryParameter("@Pass", Pass));
            if (Dt.Rows.Count == 0)
                Dt = FetchWithParameters("SELECT tbl_college.Clg_Name, tbl_college.Clg_Logo FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE Employee.UserName=@UserName AND Employee.Password=@Pass", QueryParameter("@UserName", UserName), QueryParameter("@Pass", Pass));
            return LoginResult(Dt);
        }

        /// <summary>
        /// Builds one success answer per row. With no rows it returns a single answer holding the
        /// failure message, so the array always has at least one element.
        /// </summary>
        private A_LOGIN[] LoginResult(DataTable Dt)
        {
            List<A_LOGIN> Logins = new List<A_LOGIN>();
            // The AutoUpdate value is read once and shared by every answer. It isn't read at all
            // when there are no rows.
            string AutoUpdate = Dt.Rows.Count > 0 ? MobileAutoUpdateValue() : "";
            foreach (DataRow Row in Dt.Rows)
                Logins.Add(new A_LOGIN { Message = "Login Successfully", SchoolName = Row["Clg_Name"].ToString(), SchoolLogo = Row["Clg_Logo"].ToString(), AutoUpdate = AutoUpdate });
            if (Logins.Count == 0)
                Logins.Add(new A_LOGIN { Message = "Invalid Uname And Password" });
            return Logins.ToArray();
        }

        private string MobileAutoUpdateValue()
        {
            DataTable Dt = FetchWithParameters("SELECT AutoUpdate FROM MobAutoUpdate");
            // Only the first MobAutoUpdate row counts; an empty table gives "".
            return Dt.Rows.Count > 0 ? Dt.Rows[0]["AutoUpdate"].ToString() : "";
        }

        /// <summary>
        /// USER_TYPE SCHOOL signs in against tbl_college, PARENT against tblLogin and every other role
        /// against Employee, as ChangePasswordSchoolU splits them. The school's module switches,
        /// attendance distance and locations come back with the sign-in.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "PostLogin")]
        public A_LOGIN2 PostLogin(CPostLogin CPL)
        {
            // Starts as the failure answer. An unmatched user returns it unchanged, and an
            // exception only replaces its MESSAGE.
            A_LOGIN2 Login = new A_LOGIN2 { STATUS = "Faild", MESSAGE = "Invalid Uname And Password", LoginRole = CPL.USER_TYPE, School_Location = new List<SchoolLocation>() };
            try
            {
                // A null USER_TYPE becomes "". Like any role other than SCHOOL or PARENT, it
                // selects the Employee query; ToUpper lets "parent" match PARENT.
                string Role = (CPL.USER_TYPE ?? "").ToUpper();
                // Each branch aliases its columns to the same five names (ClgId, UserId,
                // UserPassword, LoginId, Mobile), so the reads below don't depend on the role.
                string Query = Role == "SCHOOL" ? "SELECT ClgId, ClgId AS UserId, Clg_Pass AS UserPassword, ClgId AS LoginId, clg_mobile AS Mobile FROM tbl_college WHERE CAST(ClgId AS varchar(20))=@UserId AND Clg_Pass=@Password"
                    : Role == "PARENT" ? "SELECT ClgId, UserName AS UserId, Password AS UserPassword, UserName AS LoginId, UserName AS Mobile FROM tblLogin WHERE UserName=@UserId AND Password=@Password AND Active='A'"
                    : "SELECT ClgId, UserName AS UserId, Password AS UserPassword, StaffID AS LoginId, MobileNo AS Mobile FROM Employee WHERE UserName=@UserId AND Password=@Password";
                DataTable Dt = FetchWithParameters(Query, QueryParameter("@UserId", CPL.USER_ID), QueryParameter("@Password", CPL.PASSWORD));
                if (Dt.Rows.Count == 0)
                    return Login;
                // When several rows match, only the first is used.
                Login.ClgId = Dt.Rows[0]["ClgId"].ToString();
                Login.UserId = Dt.Rows[0]["UserId"].ToString();
                Login.UserPassword = Dt.Rows[0]["UserPassword"].ToString();
                Login.LoginId = Dt.Rows[0]["LoginId"].ToString();
                Login.Mobile = Dt.Rows[0]["Mobile"].ToString();

                // Rows[0] needs a college row for the ClgId. Without one, it throws and the catch
                // below puts the exception's message in MESSAGE.
                DataRow Clg = FetchWithParameters("SELECT * FROM tbl_college WHERE ClgId=@ClgId", QueryParameter("@ClgId", Login.ClgId)).Rows[0];
                Login.SchoolName = Clg["Clg_Name"].ToString();
                Login.SchoolLogo = Clg["Clg_Logo"].ToString();
                // Equals(true) holds only for a boxed boolean true, so false and DBNull both give
                // false.
                Login.Module_FeeDeposit = Clg["Module_FeeDeposit"].Equals(true);
                Login.Module_Assignment = Clg["Module_Assignment"].Equals(true);
                Login.Module_Attendance = Clg["Module_Attendance"].Equals(true);
                Login.Module_Result = Clg["Module_Result"].Equals(true);
                Login.Module_LiveClass = Clg["Module_LiveClass"].Equals(true);
                Login.Module_UploadPhoto = Clg["Module_UploadPhoto"].Equals(true);
                Login.Module_Diary = Clg["Module_Diary"].Equals(true);
                Login.Module_AdmissionForm = Clg["Module_AdmissionForm"].Equals(true);
                Login.Module_EditProfile = Clg["Module_EditProfile"].Equals(true);
                Login.Module_Documents = Clg["Module_Documents"].Equals(true);
                // A null distance becomes 0.
                Login.max_attendance_distance = Clg["max_attendance_distance"] == DBNull.Value ? 0 : Convert.ToInt32(Clg["max_attendance_distance"]);
                // Adds one entry per location row. With no rows, School_Location stays the empty
                // list it was given at creation.
                foreach (DataRow Row in FetchWithParameters("SELECT LATITUDE, LONGITUDE FROM tbl_college_location WHERE CLGID=@ClgId", QueryParameter("@ClgId", Login.ClgId)).Rows)
                    Login.School_Location.Add(new SchoolLocation { latitude = Row["LATITUDE"].ToString(), longitude = Row["LONGITUDE"].ToString() });
                Login.AutoUpdate = MobileAutoUpdateValue();

                // Only parents who sent a firebase_id get it stored in FcmKey, on the row keyed by
                // the sent USER_ID.
                if (Role == "PARENT" && !string.IsNullOrEmpty(CPL.firebase_id))
                    ExecuteWithParameters("UPDATE tblLogin SET FcmKey=@FcmKey WHERE UserName=@UserId", QueryParameter("@FcmKey", CPL.firebase_id), QueryParameter("@UserId", CPL.USER_ID));
                // Success is set only after every query above completed without an exception.
                Login.STATUS = "Success";
                Login.MESSAGE = "Login Successfully";
            }
            catch (Exception ex)
            {
                Login.MESSAGE = ex.Message;
            }
            return Login;
        }

        /// <summary>
        /// The parent-side twin of ChangePasswordSchoolU: the mobile user's password in tblLogin.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "ChangePassword")]
        public A_LOGIN ChangePasswordU(ChangePassword CP)
        {
            A_LOGIN Login = new A_LOGIN { Message = "Invalid Uname And Password" };
            try
            {
                // Requiring the old password in the WHERE clause means a wrong one updates no rows
                // and the failure message stays. An exception also leaves that message.
                if (ExecuteWithParameters("UPDATE tblLogin SET Password=@NewPassword WHERE UserName=@UName AND Password=@OldPassword", QueryParameter("@NewPassword", CP.NewPassword), QueryParameter("@UName", CP.UName), QueryParameter("@OldPassword", CP.OldPassword)) > 0)
                    Login.Message = "Update Successfully";
            }
            catch (Exception)
            {
            }
            return Login;
        }

        #endregion

        #region Online Exam

        /// <summary>
        /// The term's online exams of the student's class, with how many questions each holds.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "StudentSubjectShow")]
        public R_ShowSubject[] StudentSubjectShow(I_StudentSubject StudentSubject)
        {
            // The correlated subquery counts the questions with the same school, subject and term
            // as each exam. The exams are found through the student's MCSID and ordered by date,
            // then start time.
            DataTable Dt = FetchWithParameters(@"SELECT OnlineExam.ExamDate, SubjectInfo.SubjectName, OnlineExam.StartTime, OnlineExam.EndTime, OnlineExam.TotalMarks,
                            (SELECT COUNT(1) FROM OnlineExamQuestion Q WHERE Q.ClgId = OnlineExam.ClgId AND Q.SubjectId = OnlineExam.SubjectId AND Q.Term = OnlineExam.Term) AS TotalQuestions
                            FROM OnlineExam INNER JOIN Student ON Student.ClgId = OnlineExam.ClgId AND Student.MCSID = OnlineExam.MCSID
                            INNER JOIN SubjectInfo ON SubjectInfo.SubjectId = OnlineExam.SubjectId
                            WHERE Student.StudentId = @StudentId AND OnlineExam.ClgId = @ClgId AND OnlineExam.Term = @Term ORDER BY OnlineExam.ExamDate, OnlineExam.StartTime",
                QueryParameter("@StudentId", StudentSubject.StudentId), QueryParameter("@ClgId", StudentSubject.ClgId), QueryParameter("@Term", StudentSubject.Term));
            List<R_ShowSubject> Subjects = new List<R_ShowSubject>();
            // ExamDate is written as dd/MM/yyyy; a 5 March 2021 date gives "05/03/2021". The other
            // columns are passed on as text.
            foreach (DataRow Row in Dt.Rows)
                Subjects.Add(new R_ShowSubject { ExamDate = Convert.ToDateTime(Row["ExamDate"]).ToString("dd/MM/yyyy"), Subject = Row["SubjectName"].ToString(), StartTime = Row["StartTime"].ToString(), EndTime = Row["EndTime"].ToString(), TotalMarks = Row["TotalMarks"].ToString(), TotalQuestions = Row["TotalQuestions"].ToString() });
            return Subjects.ToArray();
        }

        /// <summary>
        /// The questions of one subject's exam in question order, without their answers.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "StudentTestQuestions")]
        public ShowQuestions[] StudentTestQuestions(DisplayQuestions Exam)
        {
            // Only question text, options and marks are selected, in QuestionId order, so the
            // client never receives the answers.
            DataTable Dt = FetchWithParameters("SELECT Question, OptA, OptB, OptC, OptD, Marks FROM OnlineExamQuestion WHERE ClgId=@ClgId AND SubjectId=@SubjectId AND Term=@Term ORDER BY QuestionId",
                QueryParameter("@ClgId", Exam.ClgId), QueryParameter("@SubjectId", Exam.SubjectId), QueryParameter("@Term", Exam.Term));
            List<ShowQuestions> Questions = new List<ShowQuestions>();
            foreach (DataRow Row in Dt.Rows)
                Questions.Add(new ShowQuestions { Question = Row["Question"].ToString(), OptA = Row["OptA"].ToString(), OptB = Row["OptB"].ToString(), OptC = Row["OptC"].ToString(), OptD = Row["OptD"].ToString(), Marks = Row["Marks"].ToString() });
            return Questions.ToArray();
        }

        /// <summary>
        /// Saves or replaces the student's answer to one question. Once an answer of that exam was
        /// saved with FinalSave, the exam is closed for the student.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "QuestionAnsSaved")]
        public Success QuestionAnsSaved(P_QuestionAnsSaved PQuestAns)
        {
            Success Saved = new Success { Status = "Failed" };
            try
            {
                // The check and the delete below share this clause, so both target the same
                // student, school, subject and term.
                const string Exam = " WHERE StudentId=@StudentId AND ClgId=@ClgId AND SubjectId=@SubjectId AND Term=@Term";
                // Any stored answer with FinalSave=1 closes the exam, and every later save is
                // refused with Status still "Failed".
                if (FetchWithParameters("SELECT 1 FROM OnlineExamAnswer" + Exam + " AND FinalSave=1", QueryParameter("@StudentId", PQuestAns.StudentId), QueryParameter("@ClgId", PQuestAns.ClgId), QueryParameter("@SubjectId", PQuestAns.SubjectId), QueryParameter("@Term", PQuestAns.Term)).Rows.Count > 0)
                {
                    Saved.Message = "Test Already Submitted";
                    return Saved;
                }
                // "1", or "true" in any letter case, counts as final; null or any other text
                // counts as not final.
                bool FinalSave = PQuestAns.FinalSave == "1" || string.Equals(PQuestAns.FinalSave, "true", StringComparison.OrdinalIgnoreCase);
                // The delete and insert run as one batch that replaces an earlier answer to the
                // same question, keeping one row per question.
                ExecuteWithParameters("DELETE FROM OnlineExamAnswer" + Exam + " AND QuestionId=@QuestionId; INSERT INTO OnlineExamAnswer (StudentId, ClgId, SubjectId, Term, QuestionId, Answer, FinalSave, EntryDate) VALUES (@StudentId, @ClgId, @SubjectId, @Term, @QuestionId, @Answer, @FinalSave, GETDATE())",
                    QueryParameter("@StudentId", PQuestAns.StudentId), QueryParameter("@ClgId", PQuestAns.ClgId), QueryParameter("@SubjectId", PQuestAns.SubjectId), QueryParameter("@Term", PQuestAns.Term), QueryParameter("@QuestionId", PQuestAns.QuestionId), QueryParameter("@Answer", PQuestAns.Answer), QueryParameter("@FinalSave", FinalSave));
                Saved.Status = "Success";
                Saved.Message = FinalSave ? "Test Submitted Successfully" : "Answer Saved Successfully";
            }
            catch (Exception ex)
            {
                // The exception's message is returned with Status left as "Failed".
                Saved.Message = ex.Message;
            }
            return Saved;
        }

        #endregion
    }
}
