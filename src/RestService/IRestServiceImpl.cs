/*
 * Declares the WCF service contract through which the request and response types qualified by
 * RestServiceImpl are exchanged. Every member carries [OperationContract], so WCF exposes each one
 * as an operation of any endpoint bound to this interface. Requests arrive either as scalar string
 * parameters or as one composite object, and replies return one object or an array of them. The
 * interface holds no state and imposes no call order itself.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Web;
using System.ServiceModel.Web;
namespace RestService
{
    /// <summary>
    /// No Name or Namespace is set, so WCF's defaults apply: the contract takes the interface name
    /// and the operations take their method names. Renaming a method or parameter therefore changes
    /// what clients must send.
    /// </summary>
    [ServiceContract]
    public interface IRestServiceImpl
    {
        /// <summary>
        /// No operation sets a Name, and a WCF contract rejects overloads, so every method name
        /// here must stay unique.
        /// </summary>
        [OperationContract]
        RestServiceImpl.R_ShowSubject[] StudentSubjectShow(RestServiceImpl.I_StudentSubject StudentSubject);
        [OperationContract]
        RestServiceImpl.ShowQuestions[] StudentTestQuestions(RestServiceImpl.DisplayQuestions Exam);
        [OperationContract]
        RestServiceImpl.Success QuestionAnsSaved(RestServiceImpl.P_QuestionAnsSaved PQuestAns);
        /// <summary>
        /// LOGIN and SchoolLogin have identical signatures, so clients can tell them apart only by
        /// operation name. Both return an array even when one account matches.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_LOGIN[] LOGIN(string UserName, string Pass);
        /// <summary>
        /// Unlike LOGIN, this returns a single A_LOGIN2 object built from a composite request.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_LOGIN2 PostLogin(RestServiceImpl.CPostLogin CPL);
        /// <summary>
        /// ChangePasswordU and ChangePasswordSchoolU both take the same ChangePassword type and
        /// return a single A_LOGIN.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_LOGIN  ChangePasswordU(RestServiceImpl.ChangePassword CP);

        
        [OperationContract]
        RestServiceImpl.A_LOGIN[] SchoolLogin(string UserName, string Pass);
        [OperationContract]
        RestServiceImpl.A_LOGIN ChangePasswordSchoolU(RestServiceImpl.ChangePassword CP);

        /// <summary>
        /// Year and Month arrive as strings like every other filter here, so any parsing or range
        /// checks are left to the implementing class.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_STUDENTATTENDANCE[] STUDENTATTENDANCE(string SchoolId, string Year, string Month, string StudentId);
        [OperationContract]
        RestServiceImpl.A_GETALLSTUDENTS[] GETALLSTUDENTS(string Mob);
        [OperationContract]
        RestServiceImpl.A_GETALLSTUDENTS[] GETALLSTUDENTS_SchoolWise(string Mob, string ClgId);
        [OperationContract]
        RestServiceImpl.A_STUDENTINFO[] STUDENTINFO(string ClgId, string StudentId);
        [OperationContract]
        RestServiceImpl.A_AllSchool[] GETALLSchool();
        [OperationContract]
        RestServiceImpl.A_AllClass[] GETALLClasses();
        [OperationContract]
        RestServiceImpl.A_AllClass[] GETALLClassesSChoolWise(string ClgId, string LoginId, string LoginRole);
        /// <summary>
        /// The SchoolId, LoginId, LoginRole trio recurs across the lookup operations below and is
        /// passed as separate strings each time.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_Class_Section[] School_Class_Section(string SchoolId,string LoginId,string LoginRole, string ClassID);
        [OperationContract]
        RestServiceImpl.A_GetAllSubjectClass[] GetAllSubjectClass(string SchoolId,string ClassID);
        [OperationContract]
        RestServiceImpl.A_AllTeacher[] GETALLTeacher(string ClgId);
        /// <summary>
        /// The three SENDASSIGNMENT operations share the PictureData input and return Sucessfully,
        /// a type distinct from Success. Clients must expect whichever type each operation
        /// declares.
        /// </summary>
        [OperationContract]
        RestServiceImpl.Sucessfully SENDASSIGNMENTDATA(RestServiceImpl.PictureData imageData);
        [OperationContract]
        RestServiceImpl.Sucessfully SENDASSIGNMENTDATABYFORMDATA(RestServiceImpl.PictureData imageData);
        
        [OperationContract]
        RestServiceImpl.Sucessfully SENDASSIGNMENTDATABYSTUDENT(RestServiceImpl.PictureData imageData);
        [OperationContract]
        RestServiceImpl.A_SENDASSIGNMENTDATA GetASSIGNMENTDATA(string H_W_ID);
        /// <summary>
        /// This takes an array of requests in one call and returns an array of results.
        /// </summary>
        [OperationContract]
        RestServiceImpl.C_Student_HomeWork[] StudentCheckHomework(RestServiceImpl.C_CheckASSIGNMENTDATA[] Chk_Hw);
        [OperationContract]
        RestServiceImpl.P_StuHomeWork StudentCheckHomeworkDetails(string Stu_HW_Id);
        /// <summary>
        /// This accepts the same P_StuHomeWork type that StudentCheckHomeworkDetails and
        /// HOMEWORK_RESPONSE return, so a fetched record can be edited and posted back.
        /// </summary>
        [OperationContract]
        RestServiceImpl.Success StudentHomeworkChecked(RestServiceImpl.P_StuHomeWork PStu_HW);
        
        [OperationContract]
        RestServiceImpl.P_StuHomeWork HOMEWORK_RESPONSE(string Stu_HW_Id);
        [OperationContract]
        RestServiceImpl.A_SENDASSIGNMENTDATAALLSUBJECT[] GetASSIGNMENTDATA_AllSubject(string SchoolId, string StudentId, string Date);
        
        /// <summary>
        /// GetAttendance returns a single A_Attendance, and PostAttendance accepts that same type,
        /// allowing a fetch, edit and post round trip. The teacher operations below repeat this
        /// pairing.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_Attendance GetAttendance(string SchoolId, string LoginId, string LoginRole, string ClassID, string Section, string AttendanceDate, string Type, string OrderBy);
        [OperationContract]
        RestServiceImpl.Sucessfully PostAttendance(RestServiceImpl.A_Attendance Attendance);
        [OperationContract]
        RestServiceImpl.Success Post_Stu_ATTENDANCE(RestServiceImpl.CPostATTENDANCE S_Att);


        [OperationContract]
        RestServiceImpl.A_AllDepartment[] GETALLDepartmentSchoolWise(string SchoolId);
        [OperationContract]
        RestServiceImpl.A_Attendance GetTeacherAttendanceSelf(string SchoolId, string LoginId, string AttendanceDateFrom, string AttendanceDateTo);
        [OperationContract]
        RestServiceImpl.A_Attendance GetTeacherAttendance(string SchoolId, string LoginId, string LoginRole, string DepartmentID, string AttendanceDate, string OrderBy);
        [OperationContract]
        RestServiceImpl.Sucessfully PostTeacherAttendance(RestServiceImpl.A_Attendance Attendance);
        /// <summary>
        /// This returns an array of the Success type rather than a single Success.
        /// </summary>
        [OperationContract]
        RestServiceImpl.Success[] StudentNsoStatus(string StudentId);

        // Fees Module
        [OperationContract]
        RestServiceImpl.A_StudentFeeMaster GetFeeDetails(string StudentId);
        /// <summary>
        /// Each PTA operation mirrors the signature of its non-PTA counterpart, so both sides of a
        /// pair accept and return the same types.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_StudentFeeMaster GetFeeDetailsPTA(string StudentId);
        [OperationContract]
        RestServiceImpl.A_StudentFeeDepositDetail GetFeeDepositDetailsForReceipt(string StudentId);
        [OperationContract]
        RestServiceImpl.A_StudentFeeDepositDetail GetPtaFeeDepositDetailsForReceipt(string StudentId);
        /// <summary>
        /// This is the only receipt lookup that returns an array. It is keyed by school and group
        /// code rather than by one student.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_StudentFeeDepositDetail[] GetFeeDepositDetailsForReceiptGroup(string SchoolId, string GroupCode);
        [OperationContract]
        RestServiceImpl.Sucessfully PostUpdateFcmKey(RestServiceImpl.UpdateFcmKey UFCM);
        [OperationContract]
        RestServiceImpl.Sucessfully MobileAutoUpdate(String AutoUpdate);
        [OperationContract]
        RestServiceImpl.A_Alerts[] Alerts(string UserID);
        [OperationContract]
        RestServiceImpl.Sucessfully PostAlerts(RestServiceImpl.A_Alerts UAlerts);
        [OperationContract]
        RestServiceImpl.A_Village[] Village(string SchoolId);
        [OperationContract]
        RestServiceImpl.MessageList[] GetMessageList(string SchoolId, string Mobile);
        [OperationContract]
        RestServiceImpl.A_StudentFee[] GetStudentList(string SchoolId, string Mobile);
        /// <summary>
        /// StudentFeeDeposit and StudentFeeDepositPTA take eleven positional string filters in the
        /// same order, so adding or reordering one changes the message every client sends.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_StudentFee[] StudentFeeDeposit(string SchoolId,string LoginId, string LoginRole, string ClassID,string Section, string Mobile, string VillId, string ScholarNo, string GroupCode,string IsPhotoUpload, string order_by);
        /// <summary>
        /// The input is the same A_StudentFeeMaster type that GetFeeDetails returns.
        /// </summary>
        [OperationContract]
        RestServiceImpl.Sucessfully FeeDepositByMob(RestServiceImpl.A_StudentFeeMaster FeeDepositMob);
        [OperationContract]
        RestServiceImpl.A_StudentFee[] StudentFeeDepositPTA(string SchoolId, string LoginId, string LoginRole, string ClassID, string Section, string Mobile, string VillId, string ScholarNo, string GroupCode, string IsPhotoUpload, string order_by);
        [OperationContract]
        RestServiceImpl.Sucessfully FeeDepositByMobPTA(RestServiceImpl.A_StudentFeeMaster FeeDepositMob);

        /// <summary>
        /// In WCF, a Stream parameter must be the only body parameter, so the operation receives
        /// the raw request body and reads it itself. PostVideoUpload follows the same rule but
        /// reports its result as a bare bool.
        /// </summary>
        [OperationContract]
        RestServiceImpl.UploadedFile Upload(Stream Uploading);
        [OperationContract]
        bool PostVideoUpload(Stream stream);
        [OperationContract]
        RestServiceImpl.A_GetAllUploadVideo_Pdf_Audio[] GetAllUploadVideo_Pdf_Audio(string SchoolId, string ClassID, string Subject, string FDate, string ToDate);
        [OperationContract]
        RestServiceImpl.Success PostLiveStream(RestServiceImpl.A_GetStudentWiseLiveStream StudentWiseLiveStream);
        [OperationContract]
        RestServiceImpl.A_GetStudentWiseLiveStream[] GetStudentWiseLiveStream(string SchoolId, string StudentId, string Date);
        
        [OperationContract]
        RestServiceImpl.A_Term[] GetAllTerm();
        /// <summary>
        /// GetStudentsList returns A_Notification[], while GetStudentList above returns
        /// A_StudentFee[]. The two names differ by one letter and are easy to confuse.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_Notification[] GetStudentsList(string SchoolId, string ClassID, string Section);
        [OperationContract]
        RestServiceImpl.Sucessfully ForgetPassword(string Mob);
        [OperationContract]
        RestServiceImpl.A_MarksUpdateSubjectWise[] GetSubjectWiseMarks(string SchoolId, string ClassID, string Section, string TermId, string SubjectId, string OrderBy);
        [OperationContract]
        RestServiceImpl.Success PostSubjectWiseMarks(RestServiceImpl.A_MarksUpdateSubjectWise Stu_MarksUpdate);
        /// <summary>
        /// SignUpUserDetails returns the same A_SignUp type that PostSignUpUser and
        /// PostUserEditProfile accept.
        /// </summary>
        [OperationContract]
        RestServiceImpl.A_SignUp SignUpUserDetails(string USERID);
        [OperationContract]
        RestServiceImpl.Success PostSignUpUser(RestServiceImpl.A_SignUp SignUp);
        [OperationContract]
        RestServiceImpl.Success PostUserEditProfile(RestServiceImpl.A_SignUp SignUp);
        [OperationContract]
        RestServiceImpl.Success PostStudentPhoto(RestServiceImpl.A_StudentPhoto Photo);
        [OperationContract]
        RestServiceImpl.Success PostTeacherAttendanceSelf(RestServiceImpl.A_AttendanceData Attendance);
        [OperationContract]
        RestServiceImpl.Success PostSchoolLocation(RestServiceImpl.A_SchoolLocationData data);
        /// <summary>
        /// HomeWorkAssignment serves as the input to create, publish, submit and check calls and as
        /// the element type of every Get result. A change to that type affects all of these
        /// operations at once.
        /// </summary>
        [OperationContract]
        RestServiceImpl.Sucessfully CreateUpdateAssignmentData(RestServiceImpl.HomeWorkAssignment data);
        [OperationContract]
        RestServiceImpl.HomeWorkAssignment[] GetAssignmentDataForSchool(string SchoolId, string ClassID, string Section, string SubjectId, string AssignmentDate, string UserId);
        [OperationContract]
        RestServiceImpl.Sucessfully PublishAssignmentData(RestServiceImpl.HomeWorkAssignment data);
        [OperationContract]
        RestServiceImpl.HomeWorkAssignment[] GetAssignmentDataForStudent(string SchoolId, string StudentId, string AssignmentDate, string UserId);
        [OperationContract]
        RestServiceImpl.Sucessfully SubmitAssignmentDataByStudent(RestServiceImpl.HomeWorkAssignment data);
        [OperationContract]
        RestServiceImpl.HomeWorkAssignment[] GetAssignmentDataSubmittedByStudent(string SchoolId, string HWID, string UserId);
        [OperationContract]
        RestServiceImpl.Sucessfully CheckAssignmentData(RestServiceImpl.HomeWorkAssignment data);
        [OperationContract]
        RestServiceImpl.Sucessfully UpdateStudentProfile(RestServiceImpl.Students data);
        /// <summary>
        /// The diary operations reuse HomeWorkAssignment instead of a type of their own.
        /// </summary>
        [OperationContract]
        RestServiceImpl.Sucessfully CreateUpdateDiaryData(RestServiceImpl.HomeWorkAssignment data);
        [OperationContract]
        RestServiceImpl.HomeWorkAssignment[] GetDiaryDataForSchool(string SchoolId, string ClassID, string Section, string DiaryDate, string UserId);
        [OperationContract]
        RestServiceImpl.Sucessfully PublishDiaryData(RestServiceImpl.HomeWorkAssignment data);
        [OperationContract]
        RestServiceImpl.HomeWorkAssignment[] GetDiaryDataForStudent(string SchoolId, string StudentId, string DiaryDate, string UserId);
        /// <summary>
        /// Documents are posted inside an A_StudentFee object, the same type the fee lists return.
        /// </summary>
        [OperationContract]
        RestServiceImpl.Success PostStudentDocuments(RestServiceImpl.A_StudentFee documents);
        /// <summary>
        /// This returns a plain string, so clients receive the value as-is with no wrapper object.
        /// </summary>
        [OperationContract]
        string GetAttendanceRegisterStudent(string SchoolId, string ClassID, string Section, string AttendanceDate, string UserId);

    }
}
