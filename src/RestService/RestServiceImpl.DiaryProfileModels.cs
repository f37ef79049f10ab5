/*
 * Provides WCF web endpoints for school diary entries, student profile edits, student document
 * images and a student attendance register, and defines request and response classes nested inside
 * the service. Each endpoint creates a fresh _Database and calls one of its methods. It then
 * either copies the returned DataTable column by column into HomeWorkAssignment objects or turns a
 * boolean outcome into a status object. The write endpoints flatten the raw request headers to
 * text and pass them, with the caller's app version, alongside the payload. Document upload
 * decodes each non-empty base64 field and rewrites it as a JPEG through SaveStudentDocuments, then
 * records the relative paths in one database update.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        #region Teacher HomeWork
        #region DiaryData
        /// <summary>
        /// Serves GET requests whose five values are bound from the path segment as strings and
        /// passed unparsed to getDiaryDataForSchool, so any date or id validation rests with that
        /// call. Each row becomes one HomeWorkAssignment in row order, and an empty table yields an
        /// empty array.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "GetDiaryDataForSchool/SchoolId={SchoolId},ClassID={ClassID},Section={Section},DiaryDate={DiaryDate},UserId={UserId}")]
        public HomeWorkAssignment[] GetDiaryDataForSchool(string SchoolId, string ClassID, string Section, string DiaryDate, string UserId)
        {
            _Database database = new _Database();
            DataTable dtdiary = new DataTable();

            List<HomeWorkAssignment> lstdiary = new List<HomeWorkAssignment>();
            try
            {
                dtdiary = database.getDiaryDataForSchool(SchoolId, ClassID, Section, DiaryDate, UserId);
                for (int i = 0; i < dtdiary.Rows.Count; i++)
                {
                    HomeWorkAssignment _diary = new HomeWorkAssignment();
                    // Columns are read by name, so a column missing from the result throws and
                    // fails the request. A database null becomes an empty string through ToString.
                    _diary.DID = dtdiary.Rows[i]["DID"].ToString();
                    _diary.SchoolId = dtdiary.Rows[i]["SchoolId"].ToString();
                    _diary.ClassCode = dtdiary.Rows[i]["ClassCode"].ToString();
                    _diary.ClassName = dtdiary.Rows[i]["ClassName"].ToString();
                    _diary.SectionCode = dtdiary.Rows[i]["SectionCode"].ToString();
                    _diary.SectionName = dtdiary.Rows[i]["SectionName"].ToString();
                    // Convert.ToDateTime throws on a database null, failing the whole request.
                    // Formatting follows the current culture: a two-digit day, an abbreviated
                    // month name and a four-digit year, so the fifth of March starts as 05-Mar-.
                    _diary.Diary_Date = Convert.ToDateTime(dtdiary.Rows[i]["Diary_Date"]).ToString("dd-MMM-yyyy");
                    _diary.Object_Type = dtdiary.Rows[i]["Object_Type"].ToString();
                    _diary.Object_Path = dtdiary.Rows[i]["Object_Path"].ToString();
                    _diary.Title = dtdiary.Rows[i]["Title"].ToString();
                    _diary.Hyperlink_Url = dtdiary.Rows[i]["Hyperlink_Url"].ToString();
                    _diary.Remark = dtdiary.Rows[i]["Remark"].ToString();
                    _diary.Publish_Status = dtdiary.Rows[i]["Publish_Status"].ToString();
                    // Only the exact text 1 maps to PUBLISHED. A 0, an empty value or any other
                    // code gives a dash, while the raw code stays in Publish_Status.
                    _diary.Publish_Status_Title = dtdiary.Rows[i]["Publish_Status"].ToString() == "1" ? "PUBLISHED" : "-";
                    _diary.Active_Status = dtdiary.Rows[i]["Active_Status"].ToString();
                    lstdiary.Add(_diary);

                }
            }
            catch (Exception)
            {
                // Rethrowing hands the error to the WCF runtime, so callers get a fault response
                // rather than a partial array.
                throw;
            }
            finally
            {

            }
            return lstdiary.ToArray();
        }
        #endregion

        #region PublishDIARY
        /// <summary>
        /// Receives a JSON HomeWorkAssignment and sets its publish state through publishDiary,
        /// reporting the outcome in a Sucessfully object instead of a fault. Only DID, SchoolId,
        /// Publish_Status, UserId and app_version are read from the body, plus the header text
        /// added below.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
            UriTemplate = "PublishDiaryData")]
        public Sucessfully PublishDiaryData(HomeWorkAssignment data)
        {
            _Database database = new _Database();
            // Headers come from the current WCF operation context, so this method depends on
            // running inside a web request handled by the service host.
            IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
            WebHeaderCollection headers = request.Headers;
            Sucessfully p_save = new Sucessfully();
            try
            {
                // The header collection is flattened to text, one name and value per line. It is
                // stored on the incoming object so it travels to the database with the other
                // values.
                data.request_header = headers.ToString();
                var result = database.publishDiary(data.DID, data.SchoolId, data.Publish_Status, data.UserId, data.request_header, data.app_version);
                if (result)
                {
                    p_save.Status = "Success";
                    p_save.Message = "Update Successfully";
                    // Id separates the outcomes: it is empty after success or an exception, and 0
                    // when publishDiary returned false.
                    p_save.Id = "";
                }
                else
                {
                    p_save.Status = "Faild";
                    p_save.Message = "Error during diary creation";
                    p_save.Id = "0";
                }
            }
            catch (Exception ex)
            {
                p_save.Status = "Faild";
                // Any exception, including one raised by a null body, is reported as a failed
                // status carrying the exception's own message.
                p_save.Message = ex.Message;
                p_save.Id = "";
            }
            finally
            {

            }
            return p_save;
        }
        #endregion
        #endregion

        #region Student HomeWork
        #region DiaryData
        /// <summary>
        /// Uses the same row mapping as the school diary endpoint but filters by student. Each item
        /// also carries StudentId and StudentName, so the query result must include those two
        /// columns or the request fails.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "GetDiaryDataForStudent/SchoolId={SchoolId},StudentId={StudentId},DiaryDate={DiaryDate},UserId={UserId}")]
        public HomeWorkAssignment[] GetDiaryDataForStudent(string SchoolId, string StudentId, string DiaryDate, string UserId)
        {
            _Database database = new _Database();
            DataTable dtdiary = new DataTable();

            List<HomeWorkAssignment> lstdiary = new List<HomeWorkAssignment>();
            try
            {
                dtdiary = database.getDiaryDataForStudent(SchoolId, StudentId, DiaryDate, UserId);
                for (int i = 0; i < dtdiary.Rows.Count; i++)
                {
                    HomeWorkAssignment _diary = new HomeWorkAssignment();
                    _diary.DID = dtdiary.Rows[i]["DID"].ToString();
                    _diary.SchoolId = dtdiary.Rows[i]["SchoolId"].ToString();
                    _diary.ClassCode = dtdiary.Rows[i]["ClassCode"].ToString();
                    _diary.ClassName = dtdiary.Rows[i]["ClassName"].ToString();
                    _diary.SectionCode = dtdiary.Rows[i]["SectionCode"].ToString();
                    _diary.SectionName = dtdiary.Rows[i]["SectionName"].ToString();
                    _diary.Diary_Date = Convert.ToDateTime(dtdiary.Rows[i]["Diary_Date"]).ToString("dd-MMM-yyyy");
                    _diary.Object_Type = dtdiary.Rows[i]["Object_Type"].ToString();
                    _diary.Object_Path = dtdiary.Rows[i]["Object_Path"].ToString();
                    _diary.Title = dtdiary.Rows[i]["Title"].ToString();
                    _diary.Hyperlink_Url = dtdiary.Rows[i]["Hyperlink_Url"].ToString();
                    _diary.Remark = dtdiary.Rows[i]["Remark"].ToString();
                    _diary.Publish_Status = dtdiary.Rows[i]["Publish_Status"].ToString();
                    _diary.Publish_Status_Title = dtdiary.Rows[i]["Publish_Status"].ToString() == "1" ? "PUBLISHED" : "-";
                    _diary.Active_Status = dtdiary.Rows[i]["Active_Status"].ToString();
                    _diary.StudentId = dtdiary.Rows[i]["StudentId"].ToString();
                    _diary.StudentName = dtdiary.Rows[i]["StudentName"].ToString();
                    lstdiary.Add(_diary);

                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {

            }
            return lstdiary.ToArray();
        }
        #endregion

        #endregion

        #region UploadStudentProfileData
        /// <summary>
        /// Passes the profile fields of the posted Students object to updateStudentProfile in one
        /// call, with the flattened headers and app version. The response follows the same Status,
        /// Message and Id pattern as PublishDiaryData, with Id 0 only when the database call
        /// returns false.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
           UriTemplate = "UpdateStudentProfile")]
        public Sucessfully UpdateStudentProfile(Students data)
        {
            _Database database = new _Database();
            IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
            WebHeaderCollection headers = request.Headers;
            Sucessfully p_save = new Sucessfully();
            try
            {
                string request_header = headers.ToString();
                // Arguments are positional, so their order must match the parameter order of
                // updateStudentProfile exactly. Swapping two string fields would still compile and
                // would store values under the wrong columns.
                var result = database.updateStudentProfile(data.StudentId, data.SchoolId, data.StudentName, data.FatherName, data.MotherName,
                    data.Mobile, data.Mobile_2, data.AdharNo, data.Address, data.UserId, request_header, data.app_version,
                    data.RollNo, data.PenNo, data.ScholarNo, data.DOB, data.DateOfAdmission, data.Gender, data.BloodGroup, data.height, data.weight);
                if (result)
                {
                    p_save.Status = "Success";
                    p_save.Message = "Update Successfully";
                    p_save.Id = "";
                }
                else
                {
                    p_save.Status = "Faild";
                    p_save.Message = "Error during assignment creation";
                    p_save.Id = "0";
                }
            }
            catch (Exception ex)
            {
                p_save.Status = "Faild";
                p_save.Message = ex.Message;
                p_save.Id = "";
            }
            finally
            {

            }
            return p_save;
        }
        #endregion

        #region PostStudentDocuments
        /// <summary>
        /// Returns Success, which has no Id, unlike the other write endpoints. Every failure,
        /// whether from the path check, image decoding, file writing or the database, ends as
        /// Status Failed with a message rather than a fault.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
           UriTemplate = "PostStudentDocuments")]
        public Success PostStudentDocuments(A_StudentFee documents)
        {
            _Database database = new _Database();
            IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
            WebHeaderCollection headers = request.Headers;
            Success objSuccess = new Success();
            bool result = false;
            try
            {
                string requestHeader = headers.ToString();
                // Each path starts empty, so a document left blank in the request reaches the
                // database as an empty string.
                string student_tc = string.Empty,
                    student_result = string.Empty,
                    student_birth_certificate = string.Empty,
                    student_aadhar_front = string.Empty,
                    student_aadhar_back = string.Empty,
                    father_photo = string.Empty,
                    father_aadhar_front = string.Empty,
                    father_aadhar_back = string.Empty,
                    mother_photo = string.Empty,
                    mother_aadhar_front = string.Empty,
                    mother_aadhar_back = string.Empty,
                    guardian_photo = string.Empty,
                    guardian_aadhar_front = string.Empty,
                    guardian_aadhar_back = string.Empty,
                    student_admission_form = string.Empty,
                    student_board_registration_form = string.Empty;
                // This relative prefix is shared by all files of one student. For example,
                // SchoolId 5 and StudentId 12 give /StudentDocuments/5_12_, and each document name
                // is appended to it.
                string file_path = "/StudentDocuments/" + documents.SchoolId + "_" + documents.StudentId + "_";
                // The folder is resolved to an absolute path and stripped of trailing separators
                // so it can be compared directly with the result of Path.GetDirectoryName.
                string documents_folder = Path.GetFullPath(System.Web.Hosting.HostingEnvironment.MapPath("~/StudentDocuments/"))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string file_prefix = Path.GetFullPath(System.Web.Hosting.HostingEnvironment.MapPath("~" + file_path));
                // Ids containing directory separators or dot segments resolve the prefix somewhere
                // other than directly inside StudentDocuments, so its parent no longer matches and
                // the request is rejected before any file is written. With ids 5 and 12 the parent
                // is the folder itself and the check passes.
                if (!string.Equals(Path.GetDirectoryName(file_prefix), documents_folder, StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid SchoolId or StudentId");
                }

                // Every document field is trimmed before the test, so a null field throws and
                // fails the whole request. A blank or whitespace-only value just skips that
                // document.
                if (documents.student_tc.Trim() != "")
                {
                    // Files are written one at a time in this order. An exception partway through
                    // leaves the earlier documents on disk, and the database update below never
                    // runs.
                    student_tc = SaveStudentDocuments(documents.student_tc, file_path, "student_tc.jpg");
                }
                if (documents.student_admission_form.Trim() != "")
                {
                    student_admission_form = SaveStudentDocuments(documents.student_admission_form, file_path, "student_admission_form.jpg");
                }
                if (documents.student_board_registration_form.Trim() != "")
                {
                    student_board_registration_form = SaveStudentDocuments(documents.student_board_registration_form, file_path, "student_board_registration_form.jpg");
                }
                if (documents.student_result.Trim() != "")
                {
                    student_result = SaveStudentDocuments(documents.student_result, file_path, "student_result.jpg");
                }
                if (documents.student_birth_certificate.Trim() != "")
                {
                    student_birth_certificate = SaveStudentDocuments(documents.student_birth_certificate, file_path, "student_birth_certificate.jpg");
                }
                if (documents.student_aadhar_front.Trim() != "")
                {
                    student_aadhar_front = SaveStudentDocuments(documents.student_aadhar_front, file_path, "student_aadhar_front.jpg");
                }
                if (documents.student_aadhar_back.Trim() != "")
                {
                    student_aadhar_back = SaveStudentDocuments(documents.student_aadhar_back, file_path, "student_aadhar_back.jpg");
                }
                if (documents.father_photo.Trim() != "")
                {
                    father_photo = SaveStudentDocuments(documents.father_photo, file_path, "father_photo.jpg");
                }
                if (documents.father_aadhar_front.Trim() != "")
                {
                    father_aadhar_front = SaveStudentDocuments(documents.father_aadhar_front, file_path, "father_aadhar_front.jpg");
                }
                if (documents.father_aadhar_back.Trim() != "")
                {
                    father_aadhar_back = SaveStudentDocuments(documents.father_aadhar_back, file_path, "father_aadhar_back.jpg");
                }
                if (documents.mother_photo.Trim() != "")
                {
                    mother_photo = SaveStudentDocuments(documents.mother_photo, file_path, "mother_photo.jpg");
                }
                if (documents.mother_aadhar_front.Trim() != "")
                {
                    mother_aadhar_front = SaveStudentDocuments(documents.mother_aadhar_front, file_path, "mother_aadhar_front.jpg");
                }
                if (documents.mother_aadhar_back.Trim() != "")
                {
                    mother_aadhar_back = SaveStudentDocuments(documents.mother_aadhar_back, file_path, "mother_aadhar_back.jpg");
                }
                if (documents.guardian_photo.Trim() != "")
                {
                    guardian_photo = SaveStudentDocuments(documents.guardian_photo, file_path, "guardian_photo.jpg");
                }
                if (documents.guardian_aadhar_front.Trim() != "")
                {
                    guardian_aadhar_front = SaveStudentDocuments(documents.guardian_aadhar_front, file_path, "guardian_aadhar_front.jpg");
                }
                if (documents.guardian_aadhar_back.Trim() != "")
                {
                    guardian_aadhar_back = SaveStudentDocuments(documents.guardian_aadhar_back, file_path, "guardian_aadhar_back.jpg");
                }

                // The database call runs only after all images are saved and receives the relative
                // paths returned by SaveStudentDocuments. Its argument order differs from the
                // write order: the admission and board registration forms come last here.
                result = database.UpdateStudentDocuments(documents.SchoolId, documents.StudentId, student_tc, student_result, student_birth_certificate,
                    student_aadhar_front, student_aadhar_back, father_photo, father_aadhar_front, father_aadhar_back, mother_photo,
                    mother_aadhar_front, mother_aadhar_back, guardian_photo, guardian_aadhar_front, guardian_aadhar_back,
                    documents.UserId, requestHeader, documents.app_version, student_admission_form, student_board_registration_form);

                if (result)
                {
                    objSuccess.Status = "Success";
                    objSuccess.Message = "Student Documents Uploaded Successfully";
                }
                else
                {
                    objSuccess.Status = "Failed";
                    objSuccess.Message = "Error in Student Documents Uploading! Contact administrator";
                }

            }
            catch (Exception ex)
            {
                objSuccess.Status = "Failed";
                objSuccess.Message = ex.Message;
            }
            return objSuccess;
        }
        /// <summary>
        /// Decodes a base64 image and writes it as a JPEG at the web path formed from the prefix
        /// and file name, then returns that relative path, for example
        /// /StudentDocuments/5_12_father_photo.jpg. Invalid base64 raises FormatException, and
        /// bytes that are not an image make Image.FromStream throw; both propagate to the caller.
        /// </summary>
        public string SaveStudentDocuments(string file, string file_path, string file_name)
        {
            try
            {
                byte[] image = new byte[file.Length];
                image = Convert.FromBase64String(file);
                file_path = file_path + file_name;
                string serverpath = System.Web.Hosting.HostingEnvironment.MapPath("~" + file_path);
                Image newImage = null;
                // The image is saved inside the stream's using block because a GDI+ image loaded
                // from a stream needs that stream open for as long as the image is used.
                using (MemoryStream ms = new MemoryStream(image))
                {
                    using (newImage = Image.FromStream(ms))
                    {
                        // Any earlier file for the same student and document is deleted first, so
                        // a re-upload replaces it. The image is re-encoded as JPEG whatever format
                        // was uploaded, which matches the .jpg names chosen by the caller.
                        if (System.IO.File.Exists(serverpath)) { System.IO.File.Delete(serverpath); }
                        newImage.Save(serverpath, ImageFormat.Jpeg);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            // The site-relative path is returned, not the physical one, and that relative path is
            // what the caller passes to the database.
            return file_path;
        }
        #endregion

        #region StudentAttendance

        /// <summary>
        /// Returns the attendance table as JSON text built by _Database.JsonString rather than as
        /// typed objects. Because the method returns a string under a JSON response format, that
        /// text reaches clients as a JSON string value that they must parse a second time.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json,
          UriTemplate = "GetAttendanceRegisterStudent/SchoolId={SchoolId},ClassID={ClassID},Section={Section},AttendanceDate={AttendanceDate},UserId={UserId}")]
        public string GetAttendanceRegisterStudent(string SchoolId, string ClassID, string Section, string AttendanceDate, string UserId)
        {
            string jsonResult = "";
            _Database database = new _Database();
            DataTable dtAttendance = new DataTable();
            List<HomeWorkAssignment> lstdiary = new List<HomeWorkAssignment>();
            try
            {
                dtAttendance = database.getAttendanceRegisterStudent(SchoolId, ClassID, Section, AttendanceDate, UserId);

                jsonResult = database.JsonString(dtAttendance);
            }
            catch (Exception ex)
            {
                // On failure the exception message takes the place of the JSON, so callers can
                // tell success from failure only by inspecting the returned text.
                jsonResult = ex.Message;
            }
            finally
            {

            }
            return jsonResult;
        }
        #endregion



        #region Update Notification

        /// <summary>
        /// Records a notification through updateNotifications and returns true only when the first
        /// returned row has a success column whose integer value is above zero. An empty table, a
        /// zero, a null or any exception all yield false.
        /// </summary>
        private bool UpdateNotification(string ClgId, string MCSID, string StudentId, string Contact_No, string message)
        {
            bool result = false;
            _Database database = new _Database();
            try
            {
                DataTable dtResult = database.updateNotifications(ClgId, MCSID, StudentId, Contact_No, message);
                if (dtResult.Rows.Count > 0)
                {
                    // Convert.ToInt32 throws on a database null or non-numeric text, and the catch
                    // turns that into false. Only the first row is examined, even when more rows
                    // come back.
                    if (Convert.ToInt32(dtResult.Rows[0]["success"]) > 0)
                        result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {

            }
            return result;
        }
        #endregion












        #region Exam Result
        /// <summary>
        /// Nested classes like this one are referenced from outside as
        /// RestServiceImpl.I_StudentSubject. All members are plain strings, with no parsing or
        /// validation in the class itself.
        /// </summary>
        public class I_StudentSubject
        {
            public string StudentId { get; set; }
            public string ClgId { get; set; }
            public string Term { get; set; }
        }
        /// <summary>
        /// Dates, times, marks and question counts are held as text, so clients receive them
        /// exactly as they were formatted when the object was filled.
        /// </summary>
        public class R_ShowSubject
        {
            public string ExamDate { get; set; }
            public string Subject { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
            public string TotalMarks { get; set; }
            public string TotalQuestions { get; set; }
        }

        #endregion

        #region Exam Defination Result
        public class DisplayQuestions
        {
            public string SubjectId { get; set; }
            public string ClgId { get; set; }
            public string StudentId { get; set; }
            public string Term { get; set; }
        }
        /// <summary>
        /// Holds exactly four options, OptA to OptD. A question with a different number of options
        /// cannot be represented without adding members.
        /// </summary>
        public class ShowQuestions
        {
            public string Question { get; set; }
            public string OptA { get; set; }
            public string OptB { get; set; }
            public string OptC { get; set; }
            public string OptD { get; set; }
            public string Marks { get; set; }
        }

        /// <summary>
        /// One answer is identified by student, subject, term, school and question together.
        /// FinalSave is plain text like every other member, not a boolean.
        /// </summary>
        public class P_QuestionAnsSaved
        {
            public string StudentId { get; set; }
            public string SubjectId { get; set; }
            public string Term { get; set; }
            public string ClgId { get; set; }
            public string QuestionId { get; set; }
            public string Answer { get; set; }
            public string FinalSave { get; set; }
        }
        #endregion

        #region Change Password
        /// <summary>
        /// Old and new passwords are carried as plain string properties, and the class itself
        /// neither checks nor transforms them.
        /// </summary>
        public class ChangePassword
        {
            public string UName { get; set; }
            public string OldPassword { get; set; }
            public string NewPassword { get; set; }
            public string LoginRole { get; set; }
        }
        #endregion  Change Password

        #region LOGIN

        /// <summary>
        /// Created with each service instance from the named connection string in configuration. A
        /// missing entry makes the lookup return null and ToString throw, so construction fails
        /// before any endpoint runs.
        /// </summary>
        private SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["conWellato"].ToString());
        private InsertUpdateDelete IUD = new InsertUpdateDelete();
        DataTable dtfee = new DataTable();

        /// <summary>
        /// Login request body. Member names are matched exactly when the JSON is bound, so clients
        /// must send the upper-case names and the lower-case firebase_id as written here.
        /// </summary>
        public class CPostLogin
        {
            public string USER_ID { get; set; }
            public string PASSWORD { get; set; }
            public string USER_TYPE { get; set; }
            public string APP_VERSION { get; set; }
            public string firebase_id { get; set; }
        }

        /// <summary>
        /// Login response. Unlike A_LOGIN, the Module_ flags are real booleans and serialize as
        /// true or false, max_attendance_distance serializes as a JSON number, and School_Location
        /// can carry several coordinate pairs.
        /// </summary>
        public class A_LOGIN2
        {
            public string STATUS { get; set; }
            public string MESSAGE { get; set; }
            public string SchoolName { get; set; }
            public string SchoolLogo { get; set; }
            public string AutoUpdate { get; set; }
            public string ClgId { get; set; }
            public string UserId { get; set; }
            public string UserPassword { get; set; }
            public string LoginId { get; set; }
            public string LoginRole { get; set; }
            public string Mobile { get; set; }
            public bool Module_FeeDeposit { get; set; }
            public bool Module_Assignment { get; set; }
            public bool Module_Attendance { get; set; }
            public bool Module_Result { get; set; }
            public bool Module_LiveClass { get; set; }
            public bool Module_UploadPhoto { get; set; }
            public bool Module_Diary { get; set; }
            public bool Module_AdmissionForm { get; set; }
            public bool Module_EditProfile { get; set; }
            public bool Module_Documents { get; set; }
            public int max_attendance_distance { get; set; }
            public List<SchoolLocation> School_Location { get; set; }
        }
        /// <summary>
        /// Coordinates are strings, so they are sent with whatever precision and formatting the
        /// source text had, and must be parsed before any distance arithmetic.
        /// </summary>
        public class SchoolLocation
        {
            public string latitude { get; set; }
            public string longitude { get; set; }
        }
        /// <summary>
        /// A smaller response shape sharing only the school name, logo and update fields with
        /// A_LOGIN2, which splits its outcome into separate STATUS and MESSAGE members.
        /// </summary>
        public class A_LOGIN
        {
            public string Message { get; set; }
            public string SchoolName { get; set; }
            public string SchoolLogo { get; set; }
            public string AutoUpdate { get; set; }
        }

        public class A_GETALLSTUDENTS
        {
            public string ClgId { get; set; }
            public string ClassID { get; set; }
            public string StudentId { get; set; }
            public string Stu_Name { get; set; }
            public string F_Name { get; set; }
        }

        public class A_STUDENTINFO
        {
            public string Name { get; set; }
            public string FatherName { get; set; }
            public string MotherName { get; set; }
            public string College { get; set; }
            public string Hostel { get; set; }
            public string Dob { get; set; }
            public string mobile { get; set; }
            public string ClassId { get; set; }
            public string Class { get; set; }
            public string ClassInRoman { get; set; }
            public string Section { get; set; }
            public string Photo { get; set; }
            public string Village { get; set; }
            public string RollNo { get; set; }
            public string ScholarNo { get; set; }
        }
        #endregion

        #region POST LOGIN

        public class CPostATTENDANCE
        {
            public string StudentId { get; set; }
            public string Att_Date { get; set; }
        }

        /// <summary>
        /// Two-field status reply returned by PostStudentDocuments, which sets Status to Success or
        /// Failed. Sucessfully below adds an Id.
        /// </summary>
        public class Success
        {
            public string Status { get; set; }
            public string Message { get; set; }
        }

        public class A_STUDENTATTENDANCE
        {
            public string SNo { get; set; }
            public string AttendanceDate { get; set; }
            public string Type { get; set; }
        }

        public class A_AllSchool
        {
            public string ClgId { get; set; }
            public string Clg_Code { get; set; }
            public string Clg_Name { get; set; }
        }

        public class A_AllTeacher
        {
            public string SNo { get; set; }
            public string StaffID { get; set; }
            public string TeacherName { get; set; }
        }

        public class A_AllClass
        {
            public string SNo { get; set; }
            public string Class_Stre_Code { get; set; }
            public string CName { get; set; }
        }

        public class A_AllDepartment
        {
            public string DepartmentID { get; set; }
            public string DepartmentName { get; set; }
        }

        public class A_Class_Section
        {
            public string SNo { get; set; }
            public string SectionID { get; set; }
            public string SectionName { get; set; }
        }

        public class A_GetAllSubjectClass
        {
            public string SubjectId { get; set; }
            public string SubjectCode { get; set; }
            public string SubjectName { get; set; }
        }
        #endregion

        #region --------SendAssignmentData

        /// <summary>
        /// Base64 carries an image payload as text beside the assignment keys. As with the other
        /// classes here, every member is a string.
        /// </summary>
        public class PictureData
        {
            public string Base64 { get; set; }
            public string SchoolId { get; set; }
            public string ClassID { get; set; }
            public string Section { get; set; }
            public string Subject { get; set; }
            public string Type { get; set; }
            public string Text { get; set; }
            public string HWDate { get; set; }
            public string StudentId { get; set; }
            public string H_W_ID { get; set; }
            public string USER_ID { get; set; }
            public string Hyperlink { get; set; }
        }

        public class C_CheckASSIGNMENTDATA
        {
            public string SchoolId { get; set; }
            public string FDate { get; set; }
            public string TDate { get; set; }
            public string ClassID { get; set; }
            public string Section { get; set; }
            public string Subject { get; set; }
            public string HCheck { get; set; }
        }

        public class C_Student_HomeWork
        {
            public string Stu_HW_Id { get; set; }
            public string ScholarNo { get; set; }
            public string Roll_No { get; set; }
            public string Student_Name { get; set; }
            public string Fathers_Name { get; set; }
            public string SubjectName { get; set; }
            public string HWDate { get; set; }
            public bool IS_CHECKED { get; set; }
        }
        public class P_StuHomeWork
        {
            public string Stu_HW_Id { get; set; }
            public string Check_Text { get; set; }
            public string Check_BaseImage { get; set; }
            public string Check_Url { get; set; }
            public string Check_Date { get; set; }
            public string Tech_Text { get; set; }
            public string Tech_BaseImage { get; set; }
            public string Tech_Url { get; set; }
            public string Tech_Date { get; set; }
        }
        /// <summary>
        /// Status reply used by PublishDiaryData and UpdateStudentProfile. Id is empty after
        /// success or an exception and 0 when the database call returns false.
        /// </summary>
        public class Sucessfully
        {
            public string Status { get; set; }
            public string Message { get; set; }
            public string Id { get; set; }
        }
        public class A_SENDASSIGNMENTDATA
        {
            public string H_W_ID { get; set; }
            public string SchoolId { get; set; }
            public string ClassID { get; set; }
            public string Section { get; set; }
            public string Subject { get; set; }
            public string Type { get; set; }
            public string Text { get; set; }
            public string HWDate { get; set; }
            public string BaseImage { get; set; }
            public string Url { get; set; }
            public string Hyperlink { get; set; }
        }
        /// <summary>
        /// IS_CHECKED and IS_SUBMITTED are independent booleans kept beside a free-text Status and
        /// a Homework_CheckedID string.
        /// </summary>
        public class A_SENDASSIGNMENTDATAALLSUBJECT
        {
            public string H_W_ID { get; set; }
            public string SchoolId { get; set; }
            public string ClassID { get; set; }
            public string SubjectId { get; set; }
            public string SubjectCode { get; set; }
            public string SubjectName { get; set; }
            public string Status { get; set; }
            public bool IS_CHECKED { get; set; }
            public bool IS_SUBMITTED { get; set; }
            public string Homework_CheckedID { get; set; }
        }
        #endregion

        #region Attendance

        /// <summary>
        /// Header of an attendance submission with one A_AttendanceData per student in
        /// AttendanceData. Department fields sit alongside the class and section fields in the same
        /// object.
        /// </summary>
        public class A_Attendance
        {
            public string SchoolId { get; set; }
            public string SMSLanguage { get; set; }
            public string SMSTo { get; set; }
            public string NotificationTo { get; set; }
            public string Type { get; set; }
            public string ClassId { get; set; }
            public string ClassName { get; set; }
            public string SectionId { get; set; }
            public string AttendanceById { get; set; }
            public string AttendaceByName { get; set; }
            public string SchoolName { get; set; }
            public string AttendanceDate { get; set; }
            public string AttendanceSubjectId { get; set; }
            public string AttendanceSubjectName { get; set; }
            public List<A_AttendanceData> AttendanceData { get; set; }

            public string DepartmentId { get; set; }
            public string DepartmentName { get; set; }
        }

        /// <summary>
        /// IsPresent is the only boolean. Latitude, longitude and distance are strings, so
        /// comparing them with the integer max_attendance_distance of A_LOGIN2 requires parsing
        /// first.
        /// </summary>
        public class A_AttendanceData
        {
            public string ClassId { get; set; }
            public string ClassName { get; set; }
            public string StudentId { get; set; }
            public string StudentName { get; set; }
            public string FatherName { get; set; }
            public string Village { get; set; }
            public string ScholarNo { get; set; }
            public string Mobile { get; set; }
            public string RollNo { get; set; }
            public string RegNo { get; set; }
            public bool IsPresent { get; set; }
            public string Type { get; set; }

            public string DepartmentId { get; set; }
            public string DepartmentName { get; set; }
            public string TeacherId { get; set; }
            public string TeacherName { get; set; }
            public string AttendanceDate { get; set; }
            public string photo_url { get; set; }
            public string SchoolId { get; set; }
            public string latitude { get; set; }
            public string longitude { get; set; }
            public string distance { get; set; }
        }
        #endregion

        #region StudentFee

        /// <summary>
        /// Amounts such as FEE_TOTAL, DepAmt and DisAmt are strings, while send_sms is an int and
        /// serializes as a JSON number. Fee lines and past deposits travel as two nested lists.
        /// </summary>
        public class A_StudentFeeMaster
        {
            public string StudentId { get; set; }
            public string StudentName { get; set; }
            public string FatherName { get; set; }
            public string ClassId { get; set; }
            public string ClassName { get; set; }
            public string RollNo { get; set; }
            public string FEE_TOTAL { get; set; }
            public string DepAmt { get; set; }
            public string DisAmt { get; set; }
            public string Remark { get; set; }
            public List<A_FeeDetails> FeeDetails { get; set; }
            public List<A_FeeDepositHistory> FeeDepositHistory { get; set; }

            public string clgId { get; set; }
            public string deposit_by { get; set; }
            public string deposit_by_roll { get; set; }
            public int send_sms { get; set; }
            public string PaymentType { get; set; }
        }

        public class A_FeeDetails
        {
            public string FeeCode { get; set; }
            public string FeeType { get; set; }
            public string Fee { get; set; }
            public string FeeTime { get; set; }
            public string FeeTotal { get; set; }
            public string Recived { get; set; }
            public string Adjest { get; set; }
            public string Balance { get; set; }
        }
        public class A_FeeDepositHistory
        {
            public string ReciptNo { get; set; }
            public string PayAmount { get; set; }
            public string Adjment { get; set; }
            public string date { get; set; }
            public string PaymentType { get; set; }
        }

        /// <summary>
        /// Receipt data with school contact details and a per-fee breakdown in feeSlipDetails.
        /// Every amount, including AmountInWords, is held as text exactly as supplied.
        /// </summary>
        public class A_StudentFeeDepositDetail
        {
            public string SchoolName { get; set; }
            public string SchoolAddress { get; set; }
            public string SchoolMobileNo { get; set; }
            public string SchoolEmail { get; set; }
            public string ReceiptNo { get; set; }
            public string ReceiptDate { get; set; }
            public string StudentId { get; set; }
            public string StudentName { get; set; }
            public string FatherName { get; set; }
            public string RollNo { get; set; }
            public string ClassName { get; set; }
            public string SectionName { get; set; }
            public string AmountInWords { get; set; }
            public string TotalFee { get; set; }
            public string FeeAmount { get; set; }
            public string DepositAmount { get; set; }
            public string DiscountAmount { get; set; }
            public string BalanceAmount { get; set; }
            public string PaymentType { get; set; }
            public string Remark { get; set; }
            public string Address { get; set; }
            public List<A_FeeDepositDetail> feeSlipDetails { get; set; }
        }
        public class A_FeeDepositDetail
        {
            public string Sno { get; set; }
            public string FeeType { get; set; }
            public string RecAmount { get; set; }
            public string AdjAmount { get; set; }
            public string BalAmount { get; set; }
        }
        #endregion

        #region  FcmKey

        /// <summary>
        /// Pairs a user name with its Fcm_Key value; both are plain strings bound by exact member
        /// name from the request body.
        /// </summary>
        public class UpdateFcmKey
        {
            public string UserName { get; set; }
            public string Fcm_Key { get; set; }

        }
        #endregion FcmKey




    }
}
