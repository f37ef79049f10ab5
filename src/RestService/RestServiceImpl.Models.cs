/*
 * Declares the data shapes that the partial service class exchanges, such as alert, student, fee,
 * media, marks and homework records. Each is a nested public class with no behaviour, so any
 * validation or conversion happens in the code that fills or reads them. Almost every value,
 * including dates, times, amounts and identifiers, is held as a string, so callers must format and
 * parse them themselves. A few types expose public fields rather than properties; Json.NET
 * serializes both by default, but reflection over properties alone would miss the fields.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Mail;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        #region "Classes"
        /// <summary>
        /// ReadStatus and Actionable are the only non-string members; being bool, they are false
        /// when never set or when an incoming payload omits them, while Deleted stays a string with
        /// no fixed values.
        /// </summary>
        public class A_Alerts
        {
            public string Id { get; set; }
            public string CreatedOn { get; set; }
            public string AssignedTo { get; set; }
            public Boolean ReadStatus { get; set; }
            public Boolean Actionable { get; set; }
            public string Action { get; set; }
            public string ActionId { get; set; }
            public string Deleted { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
        }
        public class A_Village
        {
            public string VillID { get; set; }
            public string VillName { get; set; }
        }
        /// <summary>
        /// The lower-case member names differ from the other types' casing; with default serializer
        /// settings they appear in JSON exactly as written, so renaming one changes the key clients
        /// see. The id is 64-bit, leaving room beyond the int range, and date, time and day are
        /// separate strings rather than one timestamp.
        /// </summary>
        public class MessageList
        {
            public Int64 id { get; set; }
            public string date { get; set; }
            public string time { get; set; }
            public string day { get; set; }
            public string message { get; set; }
        }
        /// <summary>
        /// TotalFee and BalFee are strings, so any sum or comparison needs parsing first, and an
        /// empty or non-numeric value must be handled by the caller. GroupItemClicked is the only
        /// integer and reads 0 when not set. The members from student_tc onward each hold one
        /// separate string per document or photo.
        /// </summary>
        public class A_StudentFee
        {
            public string GroupCode { get; set; }
            public string StudentId { get; set; }
            public string StudentName { get; set; }
            public string FatherName { get; set; }
            public string MotherName { get; set; }
            public string Mobile { get; set; }
            public string Village { get; set; }
            public string RollNo { get; set; }
            public string ClassName { get; set; }
            public string SectionName { get; set; }
            public string TotalFee { get; set; }
            public string BalFee { get; set; }
            public string StudentImage { get; set; }
            public string ScholarNo { get; set; }
            public int GroupItemClicked { get; set; }
            public string DateOfAdmission { get; set; }
            public string DOB { get; set; }
            public string Mobile_2 { get; set; }
            public string Photo2 { get; set; }
            public string AdharNo { get; set; }
            public string DeActivate { get; set; }
            public string PenNo { get; set; }
            public string Gender { get; set; }
            public string BloodGroup { get; set; }
            public string height { get; set; }
            public string weight { get; set; }
            public string Address { get; set; }
            public string SchoolId { get; set; }
            public string student_tc { get; set; }
            public string student_admission_form { get; set; }
            public string student_board_registration_form { get; set; }
            public string student_result { get; set; }
            public string student_birth_certificate { get; set; }
            public string student_aadhar_front { get; set; }
            public string student_aadhar_back { get; set; }
            public string father_photo { get; set; }
            public string father_aadhar_front { get; set; }
            public string father_aadhar_back { get; set; }
            public string mother_photo { get; set; }
            public string mother_aadhar_front { get; set; }
            public string mother_aadhar_back { get; set; }
            public string guardian_photo { get; set; }
            public string guardian_aadhar_front { get; set; }
            public string guardian_aadhar_back { get; set; }
            public string UserId { get; set; }
            public string app_version { get; set; }
        }
        /// <summary>
        /// FileLength and Status are strings rather than numbers, so a size or status code must be
        /// converted by whoever reads them.
        /// </summary>
        public class UploadedFile
        {
            public string FilePath { get; set; }
            public string FileLength { get; set; }
            public string FileName { get; set; }
            public string Status { get; set; }
            public string Ext { get; set; }
        }
        /// <summary>
        /// Class is a legal member name here because C# keywords are case-sensitive and only
        /// lower-case class is reserved.
        /// </summary>
        public class A_GetAllUploadVideo_Pdf_Audio
        {
            public string H_W_ID { get; set; }
            public string SchoolId { get; set; }
            public string Class { get; set; }
            public string Title { get; set; }
            public string SubjectId { get; set; }
            public string SubjectCode { get; set; }
            public string SubjectName { get; set; }
            public string LinkUrl { get; set; }
            public string Ext { get; set; }
            public string FileUrl { get; set; }
        }
        /// <summary>
        /// StartTime, EndTime and HWDate are strings, so deciding whether a stream is current needs
        /// parsing; plain string comparison orders them correctly only when every value shares one
        /// fixed, zero-padded format.
        /// </summary>
        public class A_GetStudentWiseLiveStream
        {
            public string Live_ID { get; set; }
            public string SchoolId { get; set; }
            public string ClassID { get; set; }
            public string Section { get; set; }
            public string Subject { get; set; }
            public string HWDate { get; set; }
            public string StaffID { get; set; }
            public string StartTime { get; set; }
            public string EndTime { get; set; }
            public string Hyperlink { get; set; }
            public string Text { get; set; }
            public string Status { get; set; }
        }
        public class A_Term
        {
            public string TermID { get; set; }
            public string TermText { get; set; }
        }
        /// <summary>
        /// Groups many mark rows under one SchoolId. The list has no initializer, so it is null
        /// until assigned or read from a payload that contains it, and any loop over it must check
        /// for null first.
        /// </summary>
        public class A_MarksUpdateSubjectWise
        {
            public string SchoolId { get; set; }
            public List<A_SubjectWiseStudentList> SubjectWiseStudentList { get; set; }
        }
        /// <summary>
        /// Marks and maxima are ints, so a missing value becomes 0 and cannot be told apart from a
        /// real zero by the number alone. Each maximum pairs with one obtained mark: Max_Obt with
        /// Obt, Max_Pra with Pra, Max_Act with Act, Max_Orl with Orl. Nothing here keeps a mark
        /// within its maximum; for example, Obt 85 with Max_Obt 80 is held as is.
        /// </summary>
        public class A_SubjectWiseStudentList
        {
            public string ClassId { get; set; }
            public string TermId { get; set; }
            public string Section { get; set; }
            public string SubjectId { get; set; }
            public string SubjectName { get; set; }
            public string FatherName { get; set; }
            public int Max_Obt { get; set; }
            public int Max_Pra { get; set; }
            public int Max_Act { get; set; }
            public int Max_Orl { get; set; }
            public string MAUTOID { get; set; }
            public string StudentId { get; set; }
            public string StudentName { get; set; }
            public string ScholarNo { get; set; }
            public string RollNo { get; set; }
            public int Obt { get; set; }
            public int Pra { get; set; }
            public int Act { get; set; }
            public int Orl { get; set; }
            public string Status { get; set; }
            public string StatusObt { get; set; }
            public string StatusPra { get; set; }
            public string StatusAct { get; set; }
            public string StatusOral { get; set; }
            public string ClassName { get; set; }
            public string SectionName { get; set; }
        }
        public class A_Notification
        {
            public string SchoolId { get; set; }
            public string ClassId { get; set; }
            public string ClassName { get; set; }
            public string SchoolName { get; set; }
            public string StudentId { get; set; }
            public string SectionId { get; set; }
            public string StudentName { get; set; }
            public string Mobile { get; set; }
            public string RollNo { get; set; }
            public string RegNo { get; set; }

        }
        /// <summary>
        /// Member names are upper case, so with default serializer settings the JSON keys are upper
        /// case too, unlike most other types here; a client sending mixed-case keys still binds,
        /// because Json.NET matches names case-insensitively when reading.
        /// </summary>
        public class A_SignUp
          {
          public string STUDENT_NAME { get; set; }
          public string FATHER_NAME { get; set; }
          public string SCHOOL_NAME { get; set; }
          public string SCHOOL_ADDRESS { get; set; }
          public string CLASS { get; set; }
          public string DOB { get; set; }
          public string ADDRESS { get; set; }
          public string MOBILE_USERID { get; set; }
          public string PASSWORD { get; set; }
          public string PHOTO { get; set; }
          }
        /// <summary>
        /// Uses public fields, not properties. Json.NET reads and writes them by default, but data
        /// binding or other code that reflects over properties only will not see them.
        /// </summary>
        public class A_StudentPhoto
        {
            public string SchoolId;
            public string StudentId;
            public string StudentImage;
        }
        /// <summary>
        /// Coordinates are strings, so they must be parsed before any distance or map calculation,
        /// and a null or empty value must be handled there.
        /// </summary>
        public class A_SchoolLocationData
        {
            public string SchoolId { get; set; }
            public string latitude { get; set; }
            public string longitude { get; set; }
        }
        /// <summary>
        /// Holds three groups of public string fields: assignment details, checking details and,
        /// after the blank line, the Submitted_ members. Every field is a string, so an unset one
        /// is null rather than empty.
        /// </summary>
        public class HomeWorkAssignment
        {
            public string DID;
            public string HWID;
            public string SHWID;
            public string Base64;
            public string SchoolId;
            public string StudentId;
            public string StudentName;
            public string ClassCode;
            public string ClassName;
            public string SectionCode;
            public string SectionName;
            public string SubjectCode;
            public string SubjectName;
            public string Assignment_Date;
            public string Diary_Date;
            public string Object_Type;
            public string Object_Path;
            public string Title;
            public string Hyperlink_Url;
            public string Remark;
            public string Publish_Status;
            public string Publish_Status_Title;
            public string Checked_Status;
            public string Checked_Remark;
            public string UserId;
            public string UserName;
            public string Checked_Date;
            public string Created_By;
            public string Created_Date;
            public string Active_Status;
            public string app_version;
            public string request_header;

            /// <summary>
            /// This group is kept apart from Object_Type, Object_Path, Title and Remark above, so
            /// one record can carry both sets at once without either overwriting the other.
            /// </summary>
            public string Submitted_Object_Type;
            public string Submitted_Object_Path;
            public string Submitted_Title;
            public string Submitted_Remark;
            public string Submitted_Date;
            public string Submitted_Status;
            public string Status_Text;

        }
        /// <summary>
        /// Shares many member names with A_StudentFee but uses fields and leaves out the fee, class
        /// and document members, so the two types are not interchangeable; converting between them
        /// means copying each shared member by hand.
        /// </summary>
        public class Students
        {
            public string StudentId;
            public string SchoolId;
            public string StudentName;
            public string FatherName;
            public string MotherName;
            public string Mobile;
            public string Mobile_2;
            public string AdharNo;
            public string Address;
            public string RollNo;
            public string PenNo;
            public string ScholarNo;
            public string DOB;
            public string DateOfAdmission;
            public string UserId;
            public string app_version;
            public string Gender;
            public string BloodGroup;
            public string height;
            public string weight;
        }
        #endregion
    }
}
