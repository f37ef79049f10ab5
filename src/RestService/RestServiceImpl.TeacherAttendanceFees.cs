/*
 * Serves WCF REST endpoints backed by SQL Server: a staff member's own attendance over a date
 * range, a one-day attendance roster for a school, saving a posted roster row by row, toggling a
 * student's NSO flag, and a student's fee summary with receipt history. Most queries are built as
 * SQL text, assigned to IUD.Query and then run with FetchToDataBase or Update, so IUD.Query must
 * be set right before each call. Ids used as numbers in SQL go through ToSqlNumber, and compact
 * yyyyMMdd URL dates are reformatted before use. Result rows are copied one by one into response
 * objects that the framework serializes to JSON.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel.Web;
using System.Web;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        /// <summary>
        /// GET endpoint that returns every attendance record of one staff member in one school
        /// between two yyyyMMdd dates, newest first; a value in any other shape makes ParseExact
        /// throw a FormatException, which is not caught here.
        /// </summary>
        [WebInvoke(Method = "GET",
            ResponseFormat = WebMessageFormat.Json,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "GetTeacherAttendanceSelf/SchoolId={SchoolId},LoginId={LoginId},AttendanceDateFrom={AttendanceDateFrom},AttendanceDateTo={AttendanceDateTo}")]
        public A_Attendance GetTeacherAttendanceSelf(string SchoolId, string LoginId, string AttendanceDateFrom, string AttendanceDateTo)
        {
            DataTable dtAttendance = new DataTable();
            // The lower bound gets the start of its day and the upper bound gets the end of its
            // day, so both whole days fall inside the range.
            AttendanceDateFrom = DateTime.ParseExact(AttendanceDateFrom, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd 00:00:00");
            AttendanceDateTo = DateTime.ParseExact(AttendanceDateTo, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd 23:59:59");
            A_Attendance objAttendance = new A_Attendance();
            // The ISNULL fallbacks give photo_url, latitude, longitude and distance a text value,
            // so the copy loop never reads DBNull for them. Type is always the literal 'P' here. A
            // SchoolId or LoginId that ToSqlNumber cannot parse becomes NULL, and an equality test
            // against NULL matches no row, so the response comes back with an empty list.
            string Query = @"SELECT employee.MobileNo,employee.StaffID, Attendance.Status AS IsPresent,'P' AS Type, employee.StaffName,  
                            employee.FatherName, employee.DateOfJoining, 
                            employee.Department, Department.DepartmentName, 
                            Attendance.AtDate ,Attendance.Ondate,
                            ISNULL(Attendance.photo_url, '/StudentPhoto/no-image.png') as photo_url,
                            ISNULL(Attendance.latitude,'') latitude,
                            ISNULL(Attendance.longitude,'') longitude,
                            ISNULL(Attendance.distance,'') distance,
                            tbl_college.Clg_Name 
                            FROM employee(NOLOCK) 
                            INNER JOIN EmpAttandance(NOLOCK) as Attendance ON Attendance.Staffid = employee.StaffID 
                            INNER JOIN tbl_college(NOLOCK) ON employee.ClgId = tbl_college.ClgId 
                            INNER JOIN department(NOLOCK) ON employee.Department=Department.DepartmentID
                            where tbl_college.ClgId = " + ToSqlNumber(SchoolId) + " and employee.StaffID="+ ToSqlNumber(LoginId) + " AND Cast(Attendance.AtDate as date) between '" + AttendanceDateFrom + "' and '" + AttendanceDateTo + "' ORDER BY Attendance.AtDate DESC";


            // IUD carries the SQL text into FetchToDataBase, so it must be assigned immediately
            // before the fetch.
            IUD.Query = Query;
            DataTable dtTeacherattendance = IUD.FetchToDataBase();


            objAttendance.SchoolId = SchoolId;
            // Department and school names are taken from the first row only. With no rows they
            // keep their defaults, while SchoolId is still echoed back.
            if (dtTeacherattendance.Rows.Count > 0)
            {
                objAttendance.DepartmentId = dtTeacherattendance.Rows[0]["Department"].ToString().Trim();
                objAttendance.DepartmentName = dtTeacherattendance.Rows[0]["DepartmentName"].ToString().Trim();
                objAttendance.SchoolName = dtTeacherattendance.Rows[0]["Clg_Name"].ToString().Trim();
            }
            objAttendance.AttendanceById = "";
            objAttendance.AttendaceByName = "";
            // This response covers a range of days, not one day, so the header date is a fixed
            // sentinel.
            objAttendance.AttendanceDate = "1900-01-01 00:00:00";
            objAttendance.AttendanceData = new List<A_AttendanceData>();
            for (int i = 0; i < dtTeacherattendance.Rows.Count; i++)
            {
                A_AttendanceData Data = new A_AttendanceData();
                Data.DepartmentId = dtTeacherattendance.Rows[i]["Department"].ToString().Trim();
                Data.DepartmentName = dtTeacherattendance.Rows[i]["DepartmentName"].ToString().Trim();
                Data.TeacherId = dtTeacherattendance.Rows[i]["StaffID"].ToString().Trim();
                Data.TeacherName = dtTeacherattendance.Rows[i]["StaffName"].ToString().Trim();
                Data.FatherName = dtTeacherattendance.Rows[i]["FatherName"].ToString().Trim();
                Data.Mobile = dtTeacherattendance.Rows[i]["MobileNo"].ToString().Trim();
                // DataTable column lookup falls back to a case-insensitive match, so "OnDate"
                // finds the Ondate column. The time is shown on a 12-hour clock with an AM/PM
                // marker.
                Data.AttendanceDate = Convert.ToDateTime(dtTeacherattendance.Rows[i]["OnDate"]).ToString("dd-MMM-yyyy hh:mm tt").Trim();

                // The raw status is upper-cased first, so both "P" and "p" count as present and
                // every other status counts as absent.
                if (dtTeacherattendance.Rows[i]["IsPresent"].ToString().ToUpper() == "P")
                    Data.IsPresent = true;
                else
                    Data.IsPresent = false;

                Data.Type = dtTeacherattendance.Rows[i]["Type"].ToString().Trim();
                Data.photo_url = dtTeacherattendance.Rows[i]["photo_url"].ToString().Trim();
                Data.latitude = dtTeacherattendance.Rows[i]["latitude"].ToString().Trim();
                Data.longitude = dtTeacherattendance.Rows[i]["longitude"].ToString().Trim();
                Data.distance = dtTeacherattendance.Rows[i]["distance"].ToString().Trim();
                objAttendance.AttendanceData.Add(Data);
            }
            return objAttendance;
        }

        /// <summary>
        /// GET endpoint that lists every staff member of a school, optionally limited to some
        /// departments, and overlays that day's attendance records. Staff with no record for the
        /// day keep the query's defaults: IsPresent 'True' and Type 'AB'.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetTeacherAttendance/SchoolId={SchoolId},LoginId={LoginId},LoginRole={LoginRole},DepartmentID={DepartmentID},AttendanceDate={AttendanceDate},OrderBy={OrderBy}")]
        public A_Attendance GetTeacherAttendance(string SchoolId, string LoginId, string LoginRole, string DepartmentID, string AttendanceDate, string OrderBy)
        {
            DataTable dtAttendance = new DataTable();
            // A DepartmentID of "0" means all departments. Any other value is split on commas,
            // blank parts are dropped, and each trimmed part is passed through SqlText and quoted.
            // For example, "3, 7,," yields two quoted items. A value made only of commas ends up
            // empty, so no department filter is applied.
            if (DepartmentID != "0")
            {
                string[] words = DepartmentID.Split(',');
                DepartmentID = "";

                for (int i = 0; i < words.Length; i++)
                {
                    if (words[i].Trim() != "")
                        DepartmentID += (DepartmentID == "" ? "" : ",") + "'" + SqlText(words[i].Trim()) + "'";
                }
            }

            // The date is changed to yyyy-MM-dd here and converted back with Convert.ToDateTime in
            // the later query and in the header date.
            AttendanceDate = DateTime.ParseExact(AttendanceDate, "yyyyMMdd", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
            A_Attendance objAttendance = new A_Attendance();
            // Roster query: one row per employee. The fixed IsPresent, Type and empty location
            // columns give the overlay loop writable columns for every staff member.
            string Query = @"SELECT employee.MobileNo,employee.StaffID, 'True' AS IsPresent,'AB' AS Type, employee.StaffName,  
                            employee.FatherName, employee.DateOfJoining, 
                            employee.Department, Department.DepartmentName, 
                            tbl_college.Clg_Name,'' latitude,'' longitude,'' distance
                            FROM employee 
                            INNER JOIN tbl_college ON employee.ClgId = tbl_college.ClgId 
                            INNER JOIN department ON employee.Department=Department.DepartmentID
                            where tbl_college.ClgId = " + ToSqlNumber(SchoolId);
            // The IN filter is added only when the rebuilt list is neither empty nor "0". The same
            // list is reused in the attendance query below.
            if (DepartmentID != "" && DepartmentID != "0")
            {
                if (Query.Contains("where"))
                {
                    Query += " and employee.Department in(" + DepartmentID + ")";
                }
                else
                {
                    Query += "where employee.Department in(" + DepartmentID + ")";
                }
            }
            // Only the exact value "Name" sorts by staff name. Any other OrderBy leaves the rows
            // in database order.
            if (OrderBy == "Name")
            {
                Query += " ORDER BY employee.StaffName";
            }
            IUD.Query = Query;
            DataTable dtTeacherattendance = IUD.FetchToDataBase();
            if (dtTeacherattendance.Rows.Count > 0)
            {
                try
                {
                    // Fetches the day's attendance records for the same school and the same
                    // department filter. The date is written as dd-MMM-yyyy, and the school must
                    // match either ClgId or Clg_Code as text.
                    IUD.Query = @"SELECT Attendance.Staffid,Attendance.Status as IsPresent, tbl_college.Clg_Code,Attendance.AtDate ,
                                Attendance.Ondate,
                                ISNULL(Attendance.latitude,'') latitude,
                                ISNULL(Attendance.longitude,'') longitude,
                                ISNULL(Attendance.distance,'') distance
                                FROM EmpAttandance as Attendance 
                                INNER JOIN tbl_college ON Attendance.ClgId = tbl_college.ClgId 
                                INNER JOIN employee ON Attendance.Staffid = employee.StaffID 
                                WHERE tbl_college.ClgId = "+ ToSqlNumber(SchoolId) + " AND Cast(Attendance.AtDate as date)='" + Convert.ToDateTime(AttendanceDate).ToString("dd-MMM-yyyy") + "' and  ((tbl_college.ClgId = N'" + SqlText(SchoolId) + "') OR (tbl_college.Clg_Code = N'" + SqlText(SchoolId) + "'))" + (DepartmentID != "" && DepartmentID != "0" ? " And employee.Department in(" + DepartmentID + ")" : "");


                    DataTable dtEmployeeAttendanceCheck = IUD.FetchToDataBase();
                    if (dtEmployeeAttendanceCheck.Rows.Count > 0)
                    {
                        // For each roster row, the first record with the same Staffid decides the
                        // outcome, and break stops the search. A present record appends the
                        // check-in time to the name, for example "Name (hh:mm AM)", and copies the
                        // location fields. Any other status sets IsPresent to "False" and puts
                        // that status into Type. Later records for the same staff on that day are
                        // ignored. The cost grows as roster rows times records.
                        for (int i = 0; i < dtTeacherattendance.Rows.Count; i++)
                        {
                            for (int j = 0; j < dtEmployeeAttendanceCheck.Rows.Count; j++)
                            {
                                if (dtTeacherattendance.Rows[i]["Staffid"].ToString() == dtEmployeeAttendanceCheck.Rows[j]["Staffid"].ToString() &&
                                    dtEmployeeAttendanceCheck.Rows[j]["IsPresent"].ToString().Trim().ToUpper() == "P")
                                {
                                    dtTeacherattendance.Rows[i]["StaffName"] = dtTeacherattendance.Rows[i]["StaffName"].ToString() + " (" + Convert.ToDateTime(dtEmployeeAttendanceCheck.Rows[j]["OnDate"].ToString()).ToString("hh:mm tt") + ")";
                                    dtTeacherattendance.Rows[i]["IsPresent"] = "True";
                                    dtTeacherattendance.Rows[i]["Type"] = dtEmployeeAttendanceCheck.Rows[j]["IsPresent"].ToString().Trim().ToUpper();
                                    dtTeacherattendance.Rows[i]["latitude"] = dtEmployeeAttendanceCheck.Rows[j]["latitude"].ToString().Trim();
                                    dtTeacherattendance.Rows[i]["longitude"] = dtEmployeeAttendanceCheck.Rows[j]["longitude"].ToString().Trim();
                                    dtTeacherattendance.Rows[i]["distance"] = dtEmployeeAttendanceCheck.Rows[j]["distance"].ToString().Trim();
                                    break;
                                }
                                else if (dtTeacherattendance.Rows[i]["Staffid"].ToString() == dtEmployeeAttendanceCheck.Rows[j]["Staffid"].ToString() &&
                                    dtEmployeeAttendanceCheck.Rows[j]["IsPresent"].ToString().Trim().ToUpper() != "P")
                                {
                                    dtTeacherattendance.Rows[i]["IsPresent"] = "False";
                                    dtTeacherattendance.Rows[i]["Type"] = dtEmployeeAttendanceCheck.Rows[j]["IsPresent"].ToString().Trim().ToUpper();
                                    break;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // The exception is rethrown with its stack intact, so a failed overlay query
                    // reaches the caller and is not turned into a response object.
                    throw;
                }
                finally
                {

                }
            }

            objAttendance.SchoolId = SchoolId;
            if (dtTeacherattendance.Rows.Count > 0)
            {
                objAttendance.DepartmentId = dtTeacherattendance.Rows[0]["Department"].ToString().Trim();
                objAttendance.DepartmentName = dtTeacherattendance.Rows[0]["DepartmentName"].ToString().Trim();
                objAttendance.SchoolName = dtTeacherattendance.Rows[0]["Clg_Name"].ToString().Trim();
            }
            objAttendance.AttendanceById = "";
            objAttendance.AttendaceByName = "";
            try
            {
                // AttendanceDate is already yyyy-MM-dd here, so the formatted value always shows a
                // midnight time. The sentinel is used only if the conversion throws.
                objAttendance.AttendanceDate = Convert.ToDateTime(AttendanceDate).ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception ex)
            {
                objAttendance.AttendanceDate = "1900-01-01 00:00:00";
            }
            finally
            {

            }
            objAttendance.AttendanceData = new List<A_AttendanceData>();
            for (int i = 0; i < dtTeacherattendance.Rows.Count; i++)
            {
                A_AttendanceData Data = new A_AttendanceData();
                Data.DepartmentId = dtTeacherattendance.Rows[i]["Department"].ToString().Trim();
                Data.DepartmentName = dtTeacherattendance.Rows[i]["DepartmentName"].ToString().Trim();
                Data.TeacherId = dtTeacherattendance.Rows[i]["StaffID"].ToString().Trim();
                Data.TeacherName = dtTeacherattendance.Rows[i]["StaffName"].ToString().Trim();
                Data.FatherName = dtTeacherattendance.Rows[i]["FatherName"].ToString().Trim();
                Data.Mobile = dtTeacherattendance.Rows[i]["MobileNo"].ToString().Trim();
                // In this method IsPresent holds the text "True" or "False", set by the roster
                // query or the overlay. That is why it is compared with "TRUE" instead of "P".
                if (dtTeacherattendance.Rows[i]["IsPresent"].ToString().ToUpper() == "TRUE")
                    Data.IsPresent = true;
                else
                    Data.IsPresent = false;
                Data.Type = dtTeacherattendance.Rows[i]["Type"].ToString().Trim();
                Data.latitude = dtTeacherattendance.Rows[i]["latitude"].ToString().Trim();
                Data.longitude = dtTeacherattendance.Rows[i]["longitude"].ToString().Trim();
                Data.distance = dtTeacherattendance.Rows[i]["distance"].ToString().Trim();
                objAttendance.AttendanceData.Add(Data);
            }
            return objAttendance;
        }


        /// <summary>
        /// POST endpoint that saves a posted roster. For each row it updates the existing record
        /// for that staff member, day and school code, or inserts one, and it reports a single
        /// overall status.
        /// </summary>
        [WebInvoke(Method = "POST",
            BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Json,
            RequestFormat = WebMessageFormat.Json,
            UriTemplate = "PostTeacherAttendance")]
        public Sucessfully PostTeacherAttendance(A_Attendance Attendance)
        {
            string result = "";
            bool saved = true;
            // These request-property reads run before the try block, so an error here escapes
            // instead of producing a Faild response.
            var properties = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty requestProperty = properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            int HeaderCount = requestProperty.Headers.Count;
            int Length = Convert.ToInt32(requestProperty.Headers["Content-Length"]);


            Sucessfully objSucessfully = new Sucessfully();
            try
            {
                
                    // When the posted SchoolId matches a ClgId, it is replaced by that college's
                    // Clg_Code and SchoolName by its shortname, and later queries and saves use
                    // the code. With no match, dtColleg.Rows[0] throws inside each row's try
                    // block, so every row is marked failed.
                    IUD.Query = "SELECT ClgId,Clg_Code,shortname From tbl_college Where ClgId='" + SqlText(Attendance.SchoolId) + "'";
                    DataTable dtColleg = IUD.FetchToDataBase();
                    if (dtColleg.Rows.Count > 0)
                    {
                        Attendance.SchoolId = dtColleg.Rows[0]["Clg_Code"].ToString();
                        Attendance.SchoolName = dtColleg.Rows[0]["shortname"].ToString();
                    }
                    // The posted date must be dd/MM/yyyy HH:mm:ss. Only the day is kept, and a
                    // mismatch throws to the outer catch.
                    Attendance.AttendanceDate = DateTime.ParseExact(Attendance.AttendanceDate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                    for (int i = 0; i < Attendance.AttendanceData.Count; i++)
                    {
                        // Each row has its own try block, so one failing row sets Faild with its
                        // message while the rows after it are still saved. The message kept is the
                        // last error seen.
                        try
                        {
                            // Status is "P" when IsPresent is true and otherwise the row's Type.
                            // Type is also passed separately to the update and insert calls.
                            string Status = "";
                            Status = Attendance.AttendanceData[i].Type;
                            if (Attendance.AttendanceData[i].IsPresent.ToString().ToUpper() == "TRUE")
                            {
                                Status = "P";
                            }
                            else
                            {
                                Status = Attendance.AttendanceData[i].Type;
                            }


                            // The existence check filters on staff, calendar day and school code,
                            // and its result chooses between update and insert for this row.
                            IUD.Query = "SELECT Attendance.Status,tbl_college.ClgId, tbl_college.Clg_Code FROM EmpAttandance as Attendance INNER JOIN tbl_college ON Attendance.ClgId = tbl_college.ClgId where Attendance.StaffId = '" + SqlText(Attendance.AttendanceData[i].TeacherId) + "' and Cast(Attendance.AtDate as date)= '" + Convert.ToDateTime(Attendance.AttendanceDate).ToString("dd-MMM-yyyy") + "' and(tbl_college.Clg_Code = N'" + SqlText(Attendance.SchoolId) + "') ";
                            DataTable dtEmpAttendance = IUD.FetchToDataBase();
                            if (dtEmpAttendance.Rows.Count > 0)
                            {
                                // Besides the posted attendance day, the update also receives
                                // today's server date as a yyyy-MM-dd string.
                                result = IUD.teacher_attandance_Update(Attendance.AttendanceData[i].DepartmentId, DateTime.Now.Date.ToString("yyyy-MM-dd"), Attendance.AttendanceDate, Attendance.AttendanceData[i].TeacherId, dtColleg.Rows[0]["ClgId"].ToString(), Attendance.SchoolId, "SCHOOL", Attendance.AttendanceData[i].Type, Status);
                            }
                            else
                            {
                                result = IUD.teacher_attandance_Insert(Attendance.AttendanceData[i].DepartmentId, DateTime.Now.Date.ToString("yyyy-MM-dd"), Attendance.AttendanceDate, Attendance.AttendanceData[i].TeacherId, dtColleg.Rows[0]["ClgId"].ToString(), Attendance.SchoolId, "SCHOOL", Attendance.AttendanceData[i].Type, Status);
                                // Only inserts feed saved. An update's outcome shows up only
                                // through result.
                                saved = saved && result == "1";
                            }
                        }
                        catch (Exception ex) { saved = false; objSucessfully.Status = "Faild"; objSucessfully.Message = ex.Message; }
                        finally { }
                    }
                    // Success needs both the last row's result to be "1" and no insert failure
                    // along the way. For example, if the first of three rows fails to insert,
                    // saved becomes false and success is never reported, even when the later rows
                    // return "1". With an empty AttendanceData list, result stays "" and the
                    // status fields are left unset.
                    if (result == "1" && saved)
                    {
                        objSucessfully.Status = "Sucess";
                        objSucessfully.Message = "Update Sucessfully!";
                        objSucessfully.Id = "";
                    }
                    
                
            }
            catch (Exception ex)
            {
                // Failures outside the row loop, such as a bad date format or a null
                // AttendanceData list, end up here.
                objSucessfully.Status = "Faild";
                objSucessfully.Message = ex.Message;
                objSucessfully.Id = "";
            }
            return objSucessfully;
        }

        /// <summary>
        /// GET endpoint that flips a student's DeActivate flag. 'A' becomes 'P', and any other
        /// value, 'P' included, becomes 'A'. A StudentId that is not a number becomes NULL and
        /// matches no row.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "StudentNsoStatus/StudentId={StudentId}")]
        public Success[] StudentNsoStatus(string StudentId)
        {
            Success objSuccess = new Success();

            try
            {

                IUD.Query = "UPDATE student SET DeActivate=(CASE WHEN DeActivate='A' THEN 'P' ELSE 'A' END) WHERE StudentId=" + ToSqlNumber(StudentId);
                IUD.Update();
                objSuccess.Status = "Success";
                objSuccess.Message = "NSO status Updated Successfully";
            }
            catch (Exception Ex)
            {
                objSuccess.Status = "FAILED";
                objSuccess.Message = Ex.Message;
            }
            // The single status object is wrapped in a one-element array to match the Success[]
            // return type.
            List<Success> ListSuccess = new List<Success>();
            ListSuccess.Add(objSuccess);
            return ListSuccess.ToArray();
        }

        /// <summary>
        /// GET endpoint that returns one student's class details, a per-head fee breakdown with a
        /// grand total, and the student's receipts, newest first.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetFeeDetails/StudentId={StudentId}")]
        public A_StudentFeeMaster GetFeeDetails(string StudentId)
        {
            _Database DB = new _Database();
            DataTable dt = new DataTable();
            A_StudentFeeMaster ObjFee = new A_StudentFeeMaster();
            // FEE_TOTAL is selected as the constant 0 and replaced below by the sum of the fee
            // heads.
            string Query = @"SELECT Student.ClgId,Student.Student_name, Student.Roll_No, Student.Fathers_Name, 0 as FEE_TOTAL, Student.MCSID,                          
                         Student.StudentId, 
                         MasterClass.Class_Name + '-' + MasterStream.Stre_Name AS ClassName
                         FROM Student INNER JOIN
                         Master_Class_Stream ON Student.MCSID = Master_Class_Stream.Class_Stre_Code INNER JOIN
                         MasterClass ON Master_Class_Stream.Class_Code = MasterClass.Class_Code INNER JOIN
                         MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code
                         WHERE (Student.StudentId = " + ToSqlNumber(StudentId) + ")";

            IUD.Query = Query;
            DataTable dtStudent = IUD.FetchToDataBase();
            // When no student matches, the object is returned with only its defaults, and
            // FeeDetails and FeeDepositHistory are never created.
            if (dtStudent.Rows.Count > 0)
            {
                ObjFee.StudentId = dtStudent.Rows[0]["StudentId"].ToString().Trim();
                ObjFee.StudentName = dtStudent.Rows[0]["Student_name"].ToString().Trim();
                ObjFee.FatherName = dtStudent.Rows[0]["Fathers_Name"].ToString().Trim();
                ObjFee.ClassId = dtStudent.Rows[0]["MCSID"].ToString().Trim();
                ObjFee.ClassName = dtStudent.Rows[0]["ClassName"].ToString().Trim();
                ObjFee.RollNo = dtStudent.Rows[0]["Roll_No"].ToString().Trim();
                ObjFee.FEE_TOTAL = dtStudent.Rows[0]["FEE_TOTAL"].ToString().Trim();
                ObjFee.DepAmt = "0";
                ObjFee.DisAmt = "0";
                ObjFee.FeeDetails = new List<A_FeeDetails>();
                ObjFee.FeeDepositHistory = new List<A_FeeDepositHistory>();
                DataTable dtfee = DB.getFeeDepositDetails(StudentId);
                // Fee_Total adds up the FEES column of every head and is then formatted with two
                // decimals. For example, heads of 1200 and 350.5 give "1550.50".
                double Fee_Total = 0;
                if (dtfee.Rows.Count > 0)
                {
                    for (int i = 0; i < dtfee.Rows.Count; i++)
                    {
                        Fee_Total += Convert.ToDouble(dtfee.Rows[i]["FEES"]);

                        A_FeeDetails FeeDetails = new A_FeeDetails();
                        FeeDetails.FeeCode = dtfee.Rows[i]["FEE CODE"].ToString().Trim();
                        FeeDetails.FeeType = dtfee.Rows[i]["FEE HEAD"].ToString().Trim();
                        // Fee and FeeTotal both hold the same per-head FEES value, converted
                        // through double, so it is printed without trailing zeros.
                        FeeDetails.Fee = Convert.ToDouble(dtfee.Rows[i]["FEES"]).ToString().Trim();
                        FeeDetails.FeeTime = "";
                        FeeDetails.FeeTotal = Convert.ToDouble(dtfee.Rows[i]["FEES"]).ToString().Trim();
                        FeeDetails.Recived = Convert.ToDouble(dtfee.Rows[i]["AMOUNT RECEIVED"]).ToString().Trim();
                        FeeDetails.Adjest = Convert.ToDouble(dtfee.Rows[i]["DISCOUNT"]).ToString().Trim();
                        FeeDetails.Balance = Convert.ToDouble(dtfee.Rows[i]["BALANCE"]).ToString().Trim();
                        ObjFee.FeeDetails.Add(FeeDetails);
                    }
                    ObjFee.FEE_TOTAL = Fee_Total.ToString("0.00");
                }
                else
                {
                    // With no fee heads the total is "0", not "0.00".
                    ObjFee.FEE_TOTAL = "0";
                }

                // ClgId comes straight from the student row fetched above, so receipts are limited
                // to the student's own college.
                Query = @"select ReceiptNo as ReciptNo, ReceiveAmt as PayAmount, Discount as Adjment, date, PaymentMode as PaymentType from NEW_FeeDepositReceipts(NOLOCK) 
                            where StudentId = " + ToSqlNumber(StudentId) + " and ClgId = " + dtStudent.Rows[0]["ClgId"].ToString().Trim() + " ORDER by ReceiptNo DESC";
                IUD.Query = Query;
                DataTable dtFeeDepositHistory = IUD.FetchToDataBase();
                if (dtFeeDepositHistory.Rows.Count > 0)
                {
                    for (int f = 0; f < dtFeeDepositHistory.Rows.Count; f++)
                    {
                        A_FeeDepositHistory FeeDepositHistory = new A_FeeDepositHistory();
                        FeeDepositHistory.ReciptNo = dtFeeDepositHistory.Rows[f]["ReciptNo"].ToString().Trim();
                        // Receipt dates are sent as dd-MM-yyyy. PayAmount goes through double,
                        // while Adjment is copied as raw text.
                        FeeDepositHistory.date = Convert.ToDateTime(dtFeeDepositHistory.Rows[f]["date"]).ToString("dd-MM-yyyy");
                        FeeDepositHistory.PayAmount = Convert.ToDouble(dtFeeDepositHistory.Rows[f]["PayAmount"]).ToString().Trim();
                        FeeDepositHistory.PaymentType = dtFeeDepositHistory.Rows[f]["PaymentType"].ToString().Trim();
                        FeeDepositHistory.Adjment = dtFeeDepositHistory.Rows[f]["Adjment"].ToString().Trim();
                        ObjFee.FeeDepositHistory.Add(FeeDepositHistory);
                    }
                }
            }
            return ObjFee;
        }
        /// <summary>
        /// Turns text into a canonical integer literal for SQL, or the word NULL. Leading and
        /// trailing spaces and a sign are accepted, so " 042 " becomes "42" and "-5" stays "-5".
        /// Null, empty text, "12a" or a value beyond the long range all give "NULL", which makes an
        /// equality filter match no row.
        /// </summary>
        private static string ToSqlNumber(string value)
        {
            long number;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            return "NULL";
        }
    }
}
