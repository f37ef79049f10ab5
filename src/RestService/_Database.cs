/*
 * Runs SQL Server stored procedures for homework, diary, student profile and documents, fees,
 * attendance and notifications, with every argument passed in as a string. Each public method
 * builds a fresh SqlCommand of type StoredProcedure, adds typed parameters and hands it to one
 * private helper: GetDataTable or GetDataSet to read rows, ExecuteQry for writes, or
 * GetScalarValue for a single value as text. Every helper opens a new connection from the
 * connection string read in the constructor, runs the command, then closes and disposes. On an
 * exception a helper does the same cleanup and rethrows it. The connection and adapter fields are
 * replaced on every helper call, so an instance keeps no open connection between calls. JsonString
 * turns a returned DataTable into compact JSON.
 */
using System;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;


namespace RestService
{
    /// <summary>
    /// Public methods take strings even where the procedure parameter is Int, Date, TinyInt or
    /// Money. SqlClient converts each value to the declared SqlDbType when the command executes,
    /// not when the parameter is added. So text like "abc" for an Int parameter fails inside the
    /// helper, and the helper's catch block closes the connection before rethrowing.
    /// </summary>
    public class _Database
    {
        /// <summary>
        /// Each helper assigns a brand-new connection here before opening it, and its catch block
        /// closes whatever this field holds at that moment. ExecuteQry(SqlCommand) declares a local
        /// variable of the same name instead, so that helper leaves this field untouched.
        /// </summary>
        SqlConnection dbCon;
        /// <summary>
        /// Reassigned by most helpers on every call. GetDataTable and GetDataSet fill their results
        /// through the adapter stored here and dispose it in both the success and failure paths.
        /// </summary>
        SqlDataAdapter dbda;
        /// <summary>
        /// Set once in the constructor and read by every helper to build each new connection. It is
        /// never changed afterwards.
        /// </summary>
        String connectionString;

        /// <summary>
        /// Reads the connection string a single time, so later edits to the configuration only take
        /// effect for instances created after the change.
        /// </summary>
        public _Database()
        {
            try
            {
                // A missing "conWellato" entry makes the indexer return null, and the
                // NullReferenceException is rethrown from the constructor. Nothing in this class
                // works without this value.
                connectionString = ConfigurationManager.ConnectionStrings["conWellato"].ConnectionString.ToString();
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        //API_Methods Start

        //HomeWork

        public string createHomeWorkAssignments(string HWID, string SchoolId, string ClassCode, string SectionCode, string SubjectCode, string Assignment_Date, string Object_Type, string Object_Path, string Title, string Hyperlink_Url, string Remark, string Publish_Status, string UserId, string request_header, string app_version)
        {
            // The command is built without a connection. GetScalarValue attaches a freshly opened
            // one just before executing it.
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_create_HomeWork_Assignments";
            dbCom.CommandType = CommandType.StoredProcedure;
            // HWID travels as Int. An empty string cannot convert, so a caller creating a new
            // record must still pass a number the procedure recognises.
            dbCom.Parameters.Add("@HWID", SqlDbType.Int).Value = HWID;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@ClassCode", SqlDbType.VarChar).Value = ClassCode;
            dbCom.Parameters.Add("@SectionCode", SqlDbType.VarChar).Value = SectionCode;
            dbCom.Parameters.Add("@SubjectCode", SqlDbType.VarChar).Value = SubjectCode;
            // The date arrives as text and is converted to a Date value by SqlClient. Text that
            // does not parse as a date throws when the command runs.
            dbCom.Parameters.Add("@Assignment_Date", SqlDbType.Date).Value = Assignment_Date;
            dbCom.Parameters.Add("@Object_Type", SqlDbType.VarChar).Value = Object_Type;
            dbCom.Parameters.Add("@Object_Path", SqlDbType.VarChar).Value = Object_Path;
            dbCom.Parameters.Add("@Title", SqlDbType.VarChar).Value = Title;
            dbCom.Parameters.Add("@Hyperlink_Url", SqlDbType.VarChar).Value = Hyperlink_Url;
            dbCom.Parameters.Add("@Remark", SqlDbType.NVarChar).Value = Remark;
            // TinyInt holds only 0 through 255, so a Publish_Status of "300" or "-1" fails the
            // conversion and the whole call throws.
            dbCom.Parameters.Add("@Publish_Status", SqlDbType.TinyInt).Value = Publish_Status;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            dbCom.Parameters.Add("@request_header", SqlDbType.VarChar).Value = request_header;
            dbCom.Parameters.Add("@app_version", SqlDbType.VarChar).Value = app_version;
            // Returns the first column of the first row the procedure selects, as text. If the
            // procedure selects no rows the helper throws. If that cell is NULL the result is an
            // empty string.
            return GetScalarValue(dbCom);
        }
        /// <summary>
        /// Changes only the publish status of an existing homework record, identified by HWID and
        /// SchoolId. The acting user and client details go along with it.
        /// </summary>
        public bool publishHomeWorkAssignments(string HWID, string SchoolId, string Publish_Status, string UserId, string request_header, string app_version)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_publish_HomeWork_Assignments";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@HWID", SqlDbType.Int).Value = HWID;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@Publish_Status", SqlDbType.TinyInt).Value = Publish_Status;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            dbCom.Parameters.Add("@request_header", SqlDbType.VarChar).Value = request_header;
            dbCom.Parameters.Add("@app_version", SqlDbType.VarChar).Value = app_version;
            // The result is true whenever the procedure runs without error. The number of affected
            // rows is not checked, so updating a nonexistent HWID still yields true.
            return ExecuteQry(dbCom);
        }
        /// <summary>
        /// Here Assignment_Date is sent as VarChar, so the procedure receives the caller's text
        /// unchanged rather than a converted date. Its own logic decides how to read it, unlike the
        /// Date-typed parameter used by createHomeWorkAssignments.
        /// </summary>
        public DataTable getAssignmentDataForSchool(string SchoolId, string ClassCode, string SectionCode, string SubjectCode, string Assignment_Date, string UserId)
        {
            // The returned table's columns come entirely from the procedure's result set, with no
            // mapping in this class.
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_get_HomeWork_Assignments_for_school";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@ClassCode", SqlDbType.VarChar).Value = ClassCode;
            dbCom.Parameters.Add("@SectionCode", SqlDbType.VarChar).Value = SectionCode;
            dbCom.Parameters.Add("@SubjectCode", SqlDbType.VarChar).Value = SubjectCode;
            dbCom.Parameters.Add("@Assignment_Date", SqlDbType.VarChar).Value = Assignment_Date;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            return GetDataTable(dbCom);
        }
        /// <summary>
        /// StudentId is VarChar in this lookup, while submitHomeWorkAssignmentsByStudent sends it
        /// as Int. A non-numeric id can therefore reach this procedure but not the submit one.
        /// </summary>
        public DataTable getAssignmentDataForStudent(string SchoolId, string StudentId, string Assignment_Date, string UserId)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_get_HomeWork_Assignments_for_student";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@StudentId", SqlDbType.VarChar).Value = StudentId;
            // Unlike the school-side lookup, this date is typed as Date and must convert, or the
            // call throws before any rows are read.
            dbCom.Parameters.Add("@Assignment_Date", SqlDbType.Date).Value = Assignment_Date;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            return GetDataTable(dbCom);
        }
        /// <summary>
        /// Records a student's submission against the homework identified by HWID. SHWID identifies
        /// the submission itself.
        /// </summary>
        public bool submitHomeWorkAssignmentsByStudent(string SHWID, string HWID, string StudentId, string Object_Type, string Object_Path, string Title, string Remark, string request_header, string app_version)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_submit_HomeWork_Assignments_by_Students";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@SHWID", SqlDbType.Int).Value = SHWID;
            dbCom.Parameters.Add("@HWID", SqlDbType.Int).Value = HWID;
            // StudentId as Int here means the string must be numeric, for example "1024". A value
            // such as "S1024" fails conversion.
            dbCom.Parameters.Add("@StudentId", SqlDbType.Int).Value = StudentId;
            dbCom.Parameters.Add("@Object_Type", SqlDbType.VarChar).Value = Object_Type;
            dbCom.Parameters.Add("@Object_Path", SqlDbType.VarChar).Value = Object_Path;
            dbCom.Parameters.Add("@Title", SqlDbType.VarChar).Value = Title;
            dbCom.Parameters.Add("@Remark", SqlDbType.NVarChar).Value = Remark;
            dbCom.Parameters.Add("@request_header", SqlDbType.VarChar).Value = request_header;
            dbCom.Parameters.Add("@app_version", SqlDbType.VarChar).Value = app_version;
            return ExecuteQry(dbCom);
        }
        /// <summary>
        /// HWID is VarChar in this read, but Int in the create, publish, submit and check methods.
        /// </summary>
        public DataTable getAssignmentDataSubmittedByStudent(string SchoolId, string HWID, string UserId)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_get_HomeWork_Assignments_submitted_by_student";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            // Sent as text, so the procedure decides how to match it against its key column.
            dbCom.Parameters.Add("@HWID", SqlDbType.VarChar).Value = HWID;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            return GetDataTable(dbCom);
        }
        /// <summary>
        /// Records the checker's status and remark for one submission, keyed by SHWID and HWID. The
        /// outcome is reported through ExecuteQry's true-or-throw result.
        /// </summary>
        public bool checkHomeWorkAssignments(string SHWID, string HWID, string SchoolId, string Checked_Status, string Checked_Remark, string UserId, string request_header, string app_version)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_check_HomeWork_Assignments_submitted_by_Students";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@SHWID", SqlDbType.Int).Value = SHWID;
            dbCom.Parameters.Add("@HWID", SqlDbType.Int).Value = HWID;
            // Checked_Status is an Int here, whereas Publish_Status elsewhere is TinyInt. Values
            // above 255 are accepted by this parameter.
            dbCom.Parameters.Add("@Checked_Status", SqlDbType.Int).Value = Checked_Status;
            dbCom.Parameters.Add("@Checked_Remark", SqlDbType.VarChar).Value = Checked_Remark;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            dbCom.Parameters.Add("@request_header", SqlDbType.VarChar).Value = request_header;
            dbCom.Parameters.Add("@app_version", SqlDbType.VarChar).Value = app_version;
            return ExecuteQry(dbCom);
        }

        //Update Student Profile
        public bool updateStudentProfile(string StudentId, string SchoolId, string name, string father_name, string mother_name, string mobile_no1, string mobile_no2, string aadhar_no, string address, string UserId, string request_header, string app_version, string RollNo, string PenNo, string ScholarNo, string DOB, string DateOfAdmission, string Gender, string BloodGroup, string height, string weight)
        {
            // The parameters are added in a different order from the method's argument list. With
            // CommandType.StoredProcedure, SqlClient binds them by name, so the order of the Add
            // calls does not matter, but every name must match the procedure's parameters exactly.
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_update_student_profile_info";
            dbCom.CommandType = CommandType.StoredProcedure;
            // StudentId, SchoolId and UserId all go as VarChar in this method, unlike the Int
            // typing used by the homework and diary methods.
            dbCom.Parameters.Add("@StudentId", SqlDbType.VarChar).Value = StudentId;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.VarChar).Value = SchoolId;
            dbCom.Parameters.Add("@name", SqlDbType.NVarChar).Value = name;
            dbCom.Parameters.Add("@father_name", SqlDbType.NVarChar).Value = father_name;
            dbCom.Parameters.Add("@mother_name", SqlDbType.NVarChar).Value = mother_name;
            dbCom.Parameters.Add("@mobile_no1", SqlDbType.VarChar).Value = mobile_no1;
            dbCom.Parameters.Add("@mobile_no2", SqlDbType.VarChar).Value = mobile_no2;
            dbCom.Parameters.Add("@aadhar_no", SqlDbType.VarChar).Value = aadhar_no;
            dbCom.Parameters.Add("@address", SqlDbType.NVarChar).Value = address;
            dbCom.Parameters.Add("@RollNo", SqlDbType.NVarChar).Value = RollNo;
            dbCom.Parameters.Add("@PenNo", SqlDbType.NVarChar).Value = PenNo;
            dbCom.Parameters.Add("@ScholarNo", SqlDbType.NVarChar).Value = ScholarNo;
            // DOB and DateOfAdmission go as NVarChar text with no date conversion on this side.
            // Any string reaches the procedure unchanged.
            dbCom.Parameters.Add("@DOB", SqlDbType.NVarChar).Value = DOB;
            dbCom.Parameters.Add("@DateOfAdmission", SqlDbType.NVarChar).Value = DateOfAdmission;
            dbCom.Parameters.Add("@Gender", SqlDbType.VarChar).Value = Gender;
            // Weight, height and blood group are plain text too, so no numeric range is enforced
            // before the procedure runs.
            dbCom.Parameters.Add("@weight", SqlDbType.VarChar).Value = weight;
            dbCom.Parameters.Add("@height", SqlDbType.VarChar).Value = height;
            dbCom.Parameters.Add("@BloodGroup", SqlDbType.VarChar).Value = BloodGroup;
            dbCom.Parameters.Add("@UserId", SqlDbType.VarChar).Value = UserId;
            dbCom.Parameters.Add("@request_header", SqlDbType.VarChar).Value = request_header;
            dbCom.Parameters.Add("@app_version", SqlDbType.VarChar).Value = app_version;
            return ExecuteQry(dbCom);
        }

        //Diary
        public string createDiary(string DID, string SchoolId, string ClassCode, string SectionCode, string Diary_Date, string Object_Type, string Object_Path, string Title, string Hyperlink_Url, string Remark, string Publish_Status, string UserId, string request_header, string app_version)
        {
            // Same flow as createHomeWorkAssignments but without a subject: it builds the command
            // and returns the procedure's first selected cell as text through GetScalarValue.
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_create_diary";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@DID", SqlDbType.Int).Value = DID;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@ClassCode", SqlDbType.VarChar).Value = ClassCode;
            dbCom.Parameters.Add("@SectionCode", SqlDbType.VarChar).Value = SectionCode;
            // Diary_Date must convert to a Date, or the call throws when the command executes.
            dbCom.Parameters.Add("@Diary_Date", SqlDbType.Date).Value = Diary_Date;
            dbCom.Parameters.Add("@Object_Type", SqlDbType.VarChar).Value = Object_Type;
            dbCom.Parameters.Add("@Object_Path", SqlDbType.VarChar).Value = Object_Path;
            dbCom.Parameters.Add("@Title", SqlDbType.VarChar).Value = Title;
            dbCom.Parameters.Add("@Hyperlink_Url", SqlDbType.VarChar).Value = Hyperlink_Url;
            dbCom.Parameters.Add("@Remark", SqlDbType.NVarChar).Value = Remark;
            dbCom.Parameters.Add("@Publish_Status", SqlDbType.TinyInt).Value = Publish_Status;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            dbCom.Parameters.Add("@request_header", SqlDbType.VarChar).Value = request_header;
            dbCom.Parameters.Add("@app_version", SqlDbType.VarChar).Value = app_version;
            // GetScalarValue throws if the procedure selects no row, and returns an empty string
            // for a NULL cell.
            return GetScalarValue(dbCom);
        }
        /// <summary>
        /// Updates only the publish status of an existing diary entry. It returns true on any
        /// error-free run, whether or not a row changed.
        /// </summary>
        public bool publishDiary(string DID, string SchoolId, string Publish_Status, string UserId, string request_header, string app_version)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_publish_diary";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@DID", SqlDbType.Int).Value = DID;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@Publish_Status", SqlDbType.TinyInt).Value = Publish_Status;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            dbCom.Parameters.Add("@request_header", SqlDbType.VarChar).Value = request_header;
            dbCom.Parameters.Add("@app_version", SqlDbType.VarChar).Value = app_version;
            return ExecuteQry(dbCom);
        }
        /// <summary>
        /// Unlike getAssignmentDataForSchool, the date here is typed as Date, so text that is not a
        /// valid date throws instead of reaching the procedure.
        /// </summary>
        public DataTable getDiaryDataForSchool(string SchoolId, string ClassCode, string SectionCode, string Diary_Date, string UserId)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_get_diary_for_school";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@ClassCode", SqlDbType.VarChar).Value = ClassCode;
            dbCom.Parameters.Add("@SectionCode", SqlDbType.VarChar).Value = SectionCode;
            dbCom.Parameters.Add("@Diary_Date", SqlDbType.Date).Value = Diary_Date;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            return GetDataTable(dbCom);
        }
        /// <summary>
        /// Student-side diary read. StudentId goes as VarChar, and the date must convert to Date.
        /// </summary>
        public DataTable getDiaryDataForStudent(string SchoolId, string StudentId, string Diary_Date, string UserId)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_get_diary_for_student";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@StudentId", SqlDbType.VarChar).Value = StudentId;
            dbCom.Parameters.Add("@Diary_Date", SqlDbType.Date).Value = Diary_Date;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            return GetDataTable(dbCom);
        }

        //Student Admission     
        public bool UpdateStudentDocuments(string SchoolId, string StudentId, string student_tc, string student_result, string student_birth_certificate, string student_aadhar_front, string student_aadhar_back,
                                    string father_photo, string father_aadhar_front, string father_aadhar_back, string mother_photo, string mother_aadhar_front, string mother_aadhar_back,
                                    string guardian_photo, string guardian_aadhar_front, string guardian_aadhar_back, string UserId, string request_header, string app_version, string student_admission_form, string student_board_registration_form)
        {
            // Sends every document field as VarChar text, one parameter per document slot. All
            // slots are sent on each call, so the procedure receives the full set at once.
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_update_student_documents";
            dbCom.CommandType = CommandType.StoredProcedure;
            // SchoolId and StudentId are Int here, while UserId in the same call is VarChar.
            dbCom.Parameters.Add("@SchoolId", SqlDbType.Int).Value = SchoolId;
            dbCom.Parameters.Add("@StudentId", SqlDbType.Int).Value = StudentId;
            // A document argument left as null gives its parameter a null Value. SqlClient then
            // omits that parameter, so the procedure falls back to its declared default, or fails
            // if it has none. Passing an empty string instead sends an actual empty value.
            dbCom.Parameters.Add("@student_tc", SqlDbType.VarChar).Value = student_tc;
            // These two arguments come last in the method signature but are added here among the
            // student documents. Name binding makes the position irrelevant.
            dbCom.Parameters.Add("@student_admission_form", SqlDbType.VarChar).Value = student_admission_form;
            dbCom.Parameters.Add("@student_board_registration_form", SqlDbType.VarChar).Value = student_board_registration_form;
            dbCom.Parameters.Add("@student_result", SqlDbType.VarChar).Value = student_result;
            dbCom.Parameters.Add("@student_birth_certificate", SqlDbType.VarChar).Value = student_birth_certificate;
            dbCom.Parameters.Add("@student_aadhar_front", SqlDbType.VarChar).Value = student_aadhar_front;
            dbCom.Parameters.Add("@student_aadhar_back", SqlDbType.VarChar).Value = student_aadhar_back;
            dbCom.Parameters.Add("@father_photo", SqlDbType.VarChar).Value = father_photo;
            dbCom.Parameters.Add("@father_aadhar_front", SqlDbType.VarChar).Value = father_aadhar_front;
            dbCom.Parameters.Add("@father_aadhar_back", SqlDbType.VarChar).Value = father_aadhar_back;
            dbCom.Parameters.Add("@mother_photo", SqlDbType.VarChar).Value = mother_photo;
            dbCom.Parameters.Add("@mother_aadhar_front", SqlDbType.VarChar).Value = mother_aadhar_front;
            dbCom.Parameters.Add("@mother_aadhar_back", SqlDbType.VarChar).Value = mother_aadhar_back;
            dbCom.Parameters.Add("@guardian_photo", SqlDbType.VarChar).Value = guardian_photo;
            dbCom.Parameters.Add("@guardian_aadhar_front", SqlDbType.VarChar).Value = guardian_aadhar_front;
            dbCom.Parameters.Add("@guardian_aadhar_back", SqlDbType.VarChar).Value = guardian_aadhar_back;
            dbCom.Parameters.Add("@UserId", SqlDbType.VarChar).Value = UserId;
            dbCom.Parameters.Add("@request_header", SqlDbType.VarChar).Value = request_header;
            dbCom.Parameters.Add("@app_version", SqlDbType.VarChar).Value = app_version;
            return ExecuteQry(dbCom);
        }

        //Accounts
        public bool updateFeeDepositReceipt(string StudentId, string SchoolId, string Discount, string ReceiveAmt, string Remark, string PaymentMode, string Status, string UserId)
        {
            // Records one fee receipt for a student. It returns true on any error-free run, like
            // the other ExecuteQry callers.
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_update_student_fee_deposit";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@StudentId", SqlDbType.VarChar).Value = StudentId;
            // The SchoolId argument is sent under the procedure parameter name @ClgId. Renaming
            // either side breaks the binding.
            dbCom.Parameters.Add("@ClgId", SqlDbType.Int).Value = SchoolId;
            // Discount and ReceiveAmt are Money, so text such as "150.50" converts to a decimal
            // amount. Text with letters or a thousands separator that does not parse throws.
            dbCom.Parameters.Add("@Discount", SqlDbType.Money).Value = Discount;
            dbCom.Parameters.Add("@ReceiveAmt", SqlDbType.Money).Value = ReceiveAmt;
            dbCom.Parameters.Add("@Remark", SqlDbType.NVarChar).Value = Remark;
            dbCom.Parameters.Add("@PaymentMode", SqlDbType.VarChar).Value = PaymentMode;
            // Status is an Int, and PaymentMode is sent as free text.
            dbCom.Parameters.Add("@Status", SqlDbType.Int).Value = Status;
            dbCom.Parameters.Add("@UserId", SqlDbType.VarChar).Value = UserId;
            return ExecuteQry(dbCom);
        }
        /// <summary>
        /// Returns only the first result set the procedure selects, because DataTable fill keeps a
        /// single table.
        /// </summary>
        public DataTable getFeeDepositDetails(string StudentId)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "SP_GET_STUDENT_FEE_DEPOSIT";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@StudentId", SqlDbType.VarChar).Value = StudentId;
            return GetDataTable(dbCom);
        }
        /// <summary>
        /// Uses GetDataSet, so every result set the procedure returns is kept. The adapter names
        /// them Table, Table1, Table2 and so on, in the order the procedure selects them.
        /// </summary>
        public DataSet getFeeDepositDetailsForReceipt(string StudentId)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "SP_GET_STUDENT_FEE_DEPOSIT_DETAILS_FOR_RECEIPT";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@StudentId", SqlDbType.VarChar).Value = StudentId;
            return GetDataSet(dbCom);
        }
        /// <summary>
        /// Same multi-table shape as the single-student receipt, but filtered by school and group
        /// code instead of a student.
        /// </summary>
        public DataSet getFeeDepositDetailsForReceiptGroup(string SchoolId, string GroupCode)
        {
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "SP_GET_STUDENT_FEE_DEPOSIT_DETAILS_FOR_RECEIPT_GROUP";
            dbCom.CommandType = CommandType.StoredProcedure;
            // SchoolId is VarChar here, unlike most other methods, so the procedure receives it as
            // text.
            dbCom.Parameters.Add("@SchoolId", SqlDbType.VarChar).Value = SchoolId;
            dbCom.Parameters.Add("@GroupCode", SqlDbType.VarChar).Value = GroupCode;
            return GetDataSet(dbCom);
        }

        //Attendance Register Student
        public DataTable getAttendanceRegisterStudent(string SchoolId, string ClassCode, string SectionCode, string Attendance_Date, string UserId)
        {
            // Reads the class register for one section and day.
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_get_attendance_register_student";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@SchoolId", SqlDbType.VarChar).Value = SchoolId;
            dbCom.Parameters.Add("@ClassCode", SqlDbType.VarChar).Value = ClassCode;
            dbCom.Parameters.Add("@SectionCode", SqlDbType.VarChar).Value = SectionCode;
            // The argument named Attendance_Date is sent as @AttendanceDate, and as VarChar. Its
            // text reaches the procedure unconverted.
            dbCom.Parameters.Add("@AttendanceDate", SqlDbType.VarChar).Value = Attendance_Date;
            dbCom.Parameters.Add("@UserId", SqlDbType.Int).Value = UserId;
            return GetDataTable(dbCom);
        }

        //Notification
        public DataTable updateNotifications(string ClgId, string MCSID, string StudentId, string Contact_No, string message)
        {
            // Although named as an update, it goes through GetDataTable. Whatever rows the
            // procedure selects after its work are returned, and if it selects none the result is
            // an empty table.
            SqlCommand dbCom = new SqlCommand();
            dbCom.CommandText = "sp_update_student_notification";
            dbCom.CommandType = CommandType.StoredProcedure;
            dbCom.Parameters.Add("@ClgId", SqlDbType.Int).Value = ClgId;
            dbCom.Parameters.Add("@MCSID", SqlDbType.VarChar).Value = MCSID;
            // StudentId must be numeric here because the parameter is Int.
            dbCom.Parameters.Add("@StudentId", SqlDbType.Int).Value = StudentId;
            dbCom.Parameters.Add("@Contact_No", SqlDbType.VarChar).Value = Contact_No;
            dbCom.Parameters.Add("@message", SqlDbType.NVarChar).Value = message;
            return GetDataTable(dbCom);
        }

        //API_Methods End

        //common methods start,,,

        public string JsonString(DataTable dt)
        {
            // Newtonsoft.Json writes a DataTable as a JSON array with one object per row, keyed by
            // column name. An empty table gives "[]". Formatting.None leaves out all whitespace.
            try
            {
                string str = string.Empty;
                str = JsonConvert.SerializeObject(dt, Formatting.None);
                return str;
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
        }

        /// <summary>
        /// Runs a raw SQL text query rather than a stored procedure, and returns its first result
        /// set.
        /// </summary>
        private DataTable GetDataTable(string Qry)
        {
            try
            {
                // This adapter is replaced before use, but it means the catch block always has a
                // non-null adapter to dispose if opening the connection fails.
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                // The connection is opened explicitly. Fill then leaves it open, and the lines
                // after Fill close it.
                dbCon.Open();
                DataTable dt = new DataTable();
                dbda = new SqlDataAdapter(Qry, dbCon);
                // Fill creates the table's columns from the result schema and adds one DataRow per
                // returned row. A query with no rows yields a table with columns but no rows.
                dbda.Fill(dt);

                dbda.Dispose();
                dbCon.Close();
                dbCon.Dispose();
                return dt;
            }
            catch (Exception Ex)
            {
                // Close on a connection that never opened does not throw, so this cleanup also
                // works when Open itself failed.
                dbda.Dispose();
                dbCon.Close();
                dbCon.Dispose();
                throw Ex;
            }
        }
        /// <summary>
        /// Used by every public method that returns a DataTable. The command supplied becomes the
        /// adapter's SelectCommand after the new connection is attached to it.
        /// </summary>
        private DataTable GetDataTable(SqlCommand dbCom)
        {
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();
                DataTable dt = new DataTable();
                // The command must get its connection before the adapter is built around it. The
                // public methods create their commands without one.
                dbCom.Connection = dbCon;
                dbda = new SqlDataAdapter(dbCom);
                dbda.Fill(dt);
                dbda.Dispose();
                dbCon.Close();
                dbCon.Dispose();
                return dt;
            }
            catch (Exception Ex)
            {
                dbda.Dispose();
                dbCon.Close();
                dbCon.Dispose();
                throw Ex;
            }
        }
        /// <summary>
        /// Same sequence as GetDataTable(SqlCommand), but filling a DataSet keeps every result set
        /// the procedure selects, not just the first.
        /// </summary>
        private DataSet GetDataSet(SqlCommand dbCom)
        {
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();
                DataSet ds = new DataSet();
                dbCom.Connection = dbCon;
                dbda = new SqlDataAdapter(dbCom);
                dbda.Fill(ds);
                dbda.Dispose();
                dbCon.Close();
                dbCon.Dispose();
                return ds;
            }
            catch (Exception Ex)
            {
                dbda.Dispose();
                dbCon.Close();
                dbCon.Dispose();
                throw Ex;
            }
        }

        /// <summary>
        /// Runs raw SQL text with ExecuteNonQuery. Like the other ExecuteQry, it either returns
        /// true or throws, and never returns false.
        /// </summary>
        private bool ExecuteQry(string Qry)
        {
            SqlCommand dbCom = new SqlCommand();
            try
            {
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();
                dbCom.Connection = dbCon;
                dbCom.CommandText = Qry;
                // The affected-row count from ExecuteNonQuery is discarded.
                dbCom.ExecuteNonQuery();

                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                return true;
            }
            catch (Exception Ex)
            {
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                throw Ex;
            }
        }
        /// <summary>
        /// Used by every public write method. It attaches a new connection to the supplied command,
        /// executes it, and disposes the command afterwards, so the caller must not reuse that
        /// command.
        /// </summary>
        private bool ExecuteQry(SqlCommand dbCom)
        {
            // A local connection with the field's name. The instance created here is replaced
            // before Open, and the catch block closes the local variable, not the field.
            SqlConnection dbCon = new SqlConnection();
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();
                dbCom.Connection = dbCon;
                // The row count is ignored: success means only that no exception was raised.
                dbCom.ExecuteNonQuery();

                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                return true;
            }
            catch (Exception Ex)
            {
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                throw Ex;
            }
        }
        /// <summary>
        /// Returns the first column of the first row of a raw SQL query as an int. For example, a
        /// count query returning 12 gives 12.
        /// </summary>
        private int RecordCount(string Qry)
        {
            SqlCommand dbCom = new SqlCommand();
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();
                int Count = 0;
                dbCom.Connection = dbCon;
                dbCom.CommandText = Qry;
                // Convert.ToInt32 turns a null result (no rows) into 0, but throws
                // InvalidCastException for a NULL cell. A decimal 2.5 rounds to the even value 2,
                // and anything beyond the int range throws OverflowException.
                Count = Convert.ToInt32(dbCom.ExecuteScalar());

                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                return Count;
            }
            catch (Exception Ex)
            {
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();

                throw Ex;
            }
        }
        /// <summary>
        /// Same conversion rules as RecordCount(string), but the caller's command is executed and
        /// disposed after use.
        /// </summary>
        private int RecordCount(SqlCommand dbCom)
        {
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();
                int Count = 0;
                dbCom.Connection = dbCon;
                Count = Convert.ToInt32(dbCom.ExecuteScalar());

                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();

                return Count;
            }
            catch (Exception Ex)
            {
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();

                throw Ex;
            }
        }
        /// <summary>
        /// Returns the first cell of a raw SQL query as text. For example, a cell holding the
        /// number 7 gives "7".
        /// </summary>
        private String GetScalarValue(string Qry)
        {
            SqlCommand dbCom = new SqlCommand();
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();

                dbCom.Connection = dbCon;
                dbCom.CommandText = Qry;
                // ExecuteScalar returns null when the query yields no rows, so ToString throws
                // NullReferenceException. A NULL cell comes back as DBNull, whose ToString gives
                // an empty string.
                string scalarValue = dbCom.ExecuteScalar().ToString();
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();

                return scalarValue;
            }
            catch (Exception Ex)
            {
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();

                throw Ex;
            }
        }
        /// <summary>
        /// Backs createHomeWorkAssignments and createDiary. It attaches a new connection to the
        /// command, reads the first cell of the first row, and disposes the command.
        /// </summary>
        private String GetScalarValue(SqlCommand dbCom)
        {
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();

                dbCom.Connection = dbCon;
                // The same null and DBNull outcomes as the raw-text overload apply: no rows
                // throws, and a NULL cell gives "".
                string scalarValue = dbCom.ExecuteScalar().ToString();
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                return scalarValue;
            }
            catch (Exception Ex)
            {
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                throw Ex;
            }
        }


        /// <summary>
        /// Reads the current time from the database server's clock with GETDATE, not from this
        /// machine's clock.
        /// </summary>
        private String GetCurrentDate()
        {
            SqlCommand dbCom = new SqlCommand();
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();

                dbCom.Connection = dbCon;
                dbCom.CommandText = "SELECT GETDATE()";
                // The month abbreviation from MMM follows the current thread culture, and HH is
                // the 24-hour clock.
                string currDate = Convert.ToDateTime(dbCom.ExecuteScalar()).ToString("dd-MMM-yyyy HH:mm:ss");
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                // The formatted value is returned wrapped in single quotes, so the result is
                // already a SQL string literal rather than a bare date.
                return "'" + currDate + "'";
            }
            catch (Exception Ex)
            {
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                throw Ex;
            }
        }

        /// <summary>
        /// Also uses the database server's clock. It returns only the hour and minute.
        /// </summary>
        private String GetCurrentTime()
        {
            SqlCommand dbCom = new SqlCommand();
            try
            {
                dbda = new SqlDataAdapter();
                dbCon = new SqlConnection();
                dbCon.ConnectionString = connectionString;
                dbCon.Open();

                dbCom.Connection = dbCon;
                dbCom.CommandText = "SELECT GETDATE()";
                // HHmm gives four digits on a 24-hour clock with no separator. For example, five
                // past two in the afternoon becomes "1405", and five past midnight becomes "0005".
                string currTime = Convert.ToDateTime(dbCom.ExecuteScalar()).ToString("HHmm");
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                return currTime;
            }
            catch (Exception Ex)
            {
                dbCon.Close();
                dbCon.Dispose();
                dbCom.Dispose();
                throw Ex;
            }
        }

        // common methods end.....
    }
}
