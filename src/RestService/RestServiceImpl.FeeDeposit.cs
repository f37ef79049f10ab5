/*
 * Serves three HTTP endpoints for student fees. Two GET operations turn URI template segments into
 * a filtered SQL query run through IUD and map each row to A_StudentFee. The first recomputes each
 * student's total and balance with _Database.getFeeDepositDetails, while the PTA variant takes its
 * total from a grouped SUM. The POST operation records a deposit through
 * _Database.updateFeeDepositReceipt, reads the newest receipt back, recomputes the balance, and
 * either sends and logs an SMS or only logs it. Every statement is assembled in IUD.Query before
 * FetchToDataBase or Insert runs it, so assembly and execution must not be interleaved.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using System.Globalization;
using System.Data;
using Newtonsoft.Json.Linq;
namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        /// <summary>
        /// Turns a request value into an unquoted SQL integer literal so that numeric ids can be
        /// concatenated without quotes.
        /// </summary>
        private static string ToSqlNumber(object value)
        {
            long number;
            // The value is trimmed and parsed with integer style and invariant culture. " 42 "
            // gives "42" and "+7" gives "7", while "4.0", "" or null fail the parse.
            if (value != null && long.TryParse(value.ToString().Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number.ToString(CultureInfo.InvariantCulture);
            // A failed parse yields the bare literal NULL. In comparisons such as "ClgId = NULL",
            // standard SQL null comparison matches no row, so a non-numeric SchoolId or LoginId
            // returns an empty list.
            return "NULL";
        }

        #region Get Student Fee Details
        /// <summary>
        /// All segments arrive as strings. For ClassID, Section, VillId and Mobile, only the exact
        /// value "0" turns the filter off. GroupCode and ScholarNo are trimmed first, and either
        /// "0" or blank turns them off.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "StudentFeeDeposit/SchoolId={SchoolId},LoginId={LoginId},LoginRole={LoginRole}," +
        "ClassID={ClassID},Section={Section},Mobile={Mobile},VillId={VillId},ScholarNo={ScholarNo},GroupCode={GroupCode},IsPhotoUpload={IsPhotoUpload},order_by={order_by}")]
        public A_StudentFee[] StudentFeeDeposit(string SchoolId, string LoginId, string LoginRole, string ClassID, string Section, string Mobile, string VillId, string ScholarNo, string GroupCode, string IsPhotoUpload, string order_by)
        {
            // Kept for the per-student fee lookups inside the row loop below.
            _Database _db = new _Database();
            List<A_StudentFee> stuFeeList = new List<A_StudentFee>();
            // Selects students not marked 'D' at the given school. The inner join to the
            // permission table P limits them to class-stream and section pairs granted to this
            // LoginId and LoginRole. TotalFee and BalFee are constant 0 here and are replaced in
            // the loop. The left joins keep students who have no group, village or documents row.
            // NOLOCK reads without shared locks, so uncommitted rows can appear.
            IUD.Query = "SELECT DISTINCT ISNULL(StudentGroupMaster.GroupCode,'0') GroupCode,Student.StudentId,Student.ScholarNo, Student.Student_name, Student.Fathers_Name, Student.Contact_No, Student.Roll_No,0 as TotalFee,\r\n                          0 AS BalFee,ISNULL(Student.Photo_url,'/StudentPhoto/no-image.png') as StudentImage,MyVillage.VillName as Village,\r\n                          MasterClass.Class_Name + '-' + MasterStream.Stre_Name as ClassName,Section.SectionName as SectionName,\r\n                          Student.Mother_Name,Student.DOB,Student.AdharNo,Student.DateOfAdmission,Student.Admission_No,\r\n                          Student.DeActivate,Student.Gender,Student.BloodGroup,Student.height,Student.weight,Student.Address,\r\n                          Student.Mobile as Mobile_no_2,\r\n                          SD.student_tc,\r\n                            SD.student_admission_form,\r\n                            SD.student_board_registration_form,\r\n\t\t\t              SD.student_result,\r\n\t\t\t              SD.student_birth_certificate,\r\n\t\t\t              SD.student_aadhar_front,\r\n\t\t\t              SD.student_aadhar_back,\r\n\t\t\t              SD.father_photo,\r\n\t\t\t              SD.father_aadhar_front,\r\n\t\t\t              SD.father_aadhar_back,\r\n\t\t\t              SD.mother_photo,\r\n\t\t\t              SD.mother_aadhar_front,\r\n\t\t\t              SD.mother_aadhar_back,\r\n\t\t\t              SD.guardian_photo,\r\n\t\t\t              SD.guardian_aadhar_front,\r\n\t\t\t              SD.guardian_aadhar_back\r\n                          FROM   Student(NOLOCK)\r\n                          LEFT OUTER JOIN StudentGroupMaster(NOLOCK) ON Student.StudentId=StudentGroupMaster.stuid AND Student.MCSID=StudentGroupMaster.MCSID\r\n                          INNER JOIN tbl_college(NOLOCK) ON Student.ClgId = tbl_college.ClgId LEFT OUTER JOIN MyVillage(NOLOCK) ON Student.VillAutoID= MyVillage.VillAutoID\r\n                          INNER JOIN Master_Class_Stream(NOLOCK) ON Student.MCSID = Master_Class_Stream.Class_Stre_Code \r\n                          INNER JOIN MasterClass(NOLOCK) ON Master_Class_Stream.Class_Code = MasterClass.Class_Code \r\n                          INNER JOIN sectionmaster(NOLOCK) as Section ON Student.Section=Section.SectionID\r\n                          INNER JOIN MasterStream(NOLOCK) ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code\r\n                          INNER JOIN dbo.MOBILE_APP_CLASS_SECTION_PERMISSION(NOLOCK) as P ON Student.MCSID = P.MCSID AND Student.ClgId=P.ClgId AND Student.Section=P.SectionID\r\n                          LEFT OUTER JOIN StudentDocuments(NOLOCK) SD ON Student.StudentId=SD.StudentId and Student.ClgId=SD.SchoolId\r\n                          WHERE Student.DeActivate!='D' AND tbl_college.ClgId = " + ToSqlNumber(SchoolId) + " AND P.LoginId = " + ToSqlNumber(LoginId) + " AND P.LoginRole = '" + SqlText(LoginRole) + "' ";

            // The group filter uses the trimmed value, so " 0 " also disables it.
            if (GroupCode.Trim() != "0" && GroupCode.Trim() != "")
            {
                IUD.Query += " AND (StudentGroupMaster.GroupCode = '" + SqlText(GroupCode) + "') ";
            }

            // ClassID is a comma list of MCSID values, and each non-blank item is trimmed, passed
            // through SqlText and quoted.
            if (ClassID != "0")
            {
                string[] sClassId = ClassID.Split(',');
                ClassID = "";
                // For example, "12, ,15" becomes "'12','15'", giving "Student.MCSID
                // in('12','15')".
                for (int i = 0; i < sClassId.Length; i++)
                {
                    if (sClassId[i].Trim() != "")
                        ClassID += (ClassID == "" ? "" : ",") + "'" + SqlText(sClassId[i].Trim()) + "'";
                }
                IUD.Query += " AND (Student.MCSID in(" + ClassID + "))";
            }
            // Same list building as ClassID, applied to section ids.
            if (Section != "0")
            {
                string[] sSectionId = Section.Split(',');
                Section = "";
                for (int i = 0; i < sSectionId.Length; i++)
                {
                    if (sSectionId[i].Trim() != "")
                        Section += (Section == "" ? "" : ",") + "'" + SqlText(sSectionId[i].Trim()) + "'";
                }
                IUD.Query += " AND (Student.Section in(" + Section + "))";
            }
            // Village, mobile and scholar number filters are single equality tests, each added
            // only when its value is not "0".
            if (VillId != "0")
            {
                IUD.Query += " AND (Student.VillAutoID = '" + SqlText(VillId) + "') ";
            }
            if (Mobile != "0")
            {
                IUD.Query += " AND (Student.Contact_No = '" + SqlText(Mobile) + "') ";
            }
            if (ScholarNo.Trim() != "0" && ScholarNo.Trim() != "")
            {
                IUD.Query += " AND (Student.ScholarNo = '" + SqlText(ScholarNo) + "') ";
            }

            // "Name" and "RollNo" are matched case-sensitively, and any other value sorts by
            // ScholarNo.
            if (order_by == "Name")
            {
                IUD.Query += " ORDER BY Student.Student_name";
            }
            else if (order_by == "RollNo")
            {
                // The integer cast sorts roll number 10 after 9 rather than after 1. Every Roll_No
                // in the result must convert to int, or SQL Server raises a conversion error.
                IUD.Query += " ORDER BY cast(Student.Roll_No as int)";
            }
            else
            {
                IUD.Query += " ORDER BY Student.ScholarNo";
            }
            // Runs the query assembled above. The filters must all be appended before the ORDER BY
            // clause.
            DataTable dt = IUD.FetchToDataBase();
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                A_StudentFee stuFee = new A_StudentFee();
                stuFee.GroupCode = dt.Rows[i]["GroupCode"].ToString().Trim();
                stuFee.StudentId = dt.Rows[i]["StudentId"].ToString().Trim();
                stuFee.StudentName = dt.Rows[i]["Student_name"].ToString().Trim();
                stuFee.FatherName = dt.Rows[i]["Fathers_Name"].ToString().Trim();
                stuFee.Mobile = dt.Rows[i]["Contact_No"].ToString().Trim();
                stuFee.Mobile_2 = dt.Rows[i]["Mobile_no_2"].ToString().Trim();
                stuFee.RollNo = dt.Rows[i]["Roll_No"].ToString().Trim();

                // Issues one extra database call per student, so N listed students cost N+1 round
                // trips.
                DataTable dtFee = _db.getFeeDepositDetails(stuFee.StudentId);
                // Sums the FEES and BALANCE columns over every row returned for this student.
                double FEES = 0, BAL = 0;
                for (var j = 0; j < dtFee.Rows.Count; j++)
                {
                    // For example, rows with FEES 1200.5 and 300 give 1500.5 in total.
                    FEES += Convert.ToDouble(dtFee.Rows[j]["FEES"]);
                    BAL += Convert.ToDouble(dtFee.Rows[j]["BALANCE"]);
                }


                // The "0.00" format fixes two decimals, so 1500.5 becomes "1500.50", with the
                // decimal separator taken from the current culture.
                stuFee.TotalFee = FEES.ToString("0.00").Trim();
                stuFee.BalFee = BAL.ToString("0.00").Trim();

                stuFee.Village = dt.Rows[i]["Village"].ToString().Trim();
                stuFee.ClassName = dt.Rows[i]["ClassName"].ToString().Trim();
                stuFee.SectionName = dt.Rows[i]["SectionName"].ToString().Trim();
                stuFee.ScholarNo = dt.Rows[i]["ScholarNo"].ToString().Trim();
                stuFee.StudentImage = dt.Rows[i]["StudentImage"].ToString().Trim();
                stuFee.MotherName = dt.Rows[i]["Mother_Name"].ToString().Trim();
                // A database NULL gives an empty string. Otherwise the date is formatted as day,
                // abbreviated month name and four-digit year.
                stuFee.DOB = dt.Rows[i]["DOB"] == DBNull.Value ? "" : Convert.ToDateTime(dt.Rows[i]["DOB"]).ToString("dd-MMM-yyyy").Trim();
                stuFee.AdharNo = dt.Rows[i]["AdharNo"].ToString().Trim();
                // PenNo is filled from the Admission_No column.
                stuFee.PenNo = dt.Rows[i]["Admission_No"].ToString().Trim();
                stuFee.DateOfAdmission = dt.Rows[i]["DateOfAdmission"] == DBNull.Value ? "" : Convert.ToDateTime(dt.Rows[i]["DateOfAdmission"]).ToString("dd-MMM-yyyy").Trim();
                stuFee.GroupItemClicked = 0;
                // Tells the client whether the list was produced under a group filter: 1 when
                // GroupCode is neither "0" nor blank.
                if (GroupCode.Trim() != "0" && GroupCode.Trim() != "") stuFee.GroupItemClicked = 1;

                stuFee.DeActivate = dt.Rows[i]["DeActivate"].ToString().Trim();
                // A database NULL comes back as DBNull rather than null, and DBNull's ToString is
                // empty, so these fields hold "" for missing values either way.
                stuFee.Gender = dt.Rows[i]["Gender"] == null ? "" : dt.Rows[i]["Gender"].ToString().Trim();
                stuFee.BloodGroup = dt.Rows[i]["BloodGroup"] == null ? "" : dt.Rows[i]["BloodGroup"].ToString().Trim();
                stuFee.height = dt.Rows[i]["height"] == null ? "" : dt.Rows[i]["height"].ToString().Trim();
                stuFee.weight = dt.Rows[i]["weight"] == null ? "" : dt.Rows[i]["weight"].ToString().Trim();
                stuFee.Address = dt.Rows[i]["Address"].ToString().Trim();


                // Document columns come from the left join to StudentDocuments. A student without
                // a documents row gets "" for each of them through DBNull's empty ToString.
                stuFee.student_tc = dt.Rows[i]["student_tc"] == null ? "" : dt.Rows[i]["student_tc"].ToString().Trim();
                stuFee.student_admission_form = dt.Rows[i]["student_admission_form"] == null ? "" : dt.Rows[i]["student_admission_form"].ToString().Trim();
                stuFee.student_board_registration_form = dt.Rows[i]["student_board_registration_form"] == null ? "" : dt.Rows[i]["student_board_registration_form"].ToString().Trim();
                stuFee.student_result = dt.Rows[i]["student_result"] == null ? "" : dt.Rows[i]["student_result"].ToString().Trim();
                stuFee.student_birth_certificate = dt.Rows[i]["student_birth_certificate"] == null ? "" : dt.Rows[i]["student_birth_certificate"].ToString().Trim();
                stuFee.student_aadhar_front = dt.Rows[i]["student_aadhar_front"] == null ? "" : dt.Rows[i]["student_aadhar_front"].ToString().Trim();
                stuFee.student_aadhar_back = dt.Rows[i]["student_aadhar_back"] == null ? "" : dt.Rows[i]["student_aadhar_back"].ToString().Trim();
                stuFee.father_photo = dt.Rows[i]["father_photo"] == null ? "" : dt.Rows[i]["father_photo"].ToString().Trim();
                stuFee.father_aadhar_front = dt.Rows[i]["father_aadhar_front"] == null ? "" : dt.Rows[i]["father_aadhar_front"].ToString().Trim();
                stuFee.father_aadhar_back = dt.Rows[i]["father_aadhar_back"] == null ? "" : dt.Rows[i]["father_aadhar_back"].ToString().Trim();
                stuFee.mother_photo = dt.Rows[i]["mother_photo"] == null ? "" : dt.Rows[i]["mother_photo"].ToString().Trim();
                stuFee.mother_aadhar_front = dt.Rows[i]["mother_aadhar_front"] == null ? "" : dt.Rows[i]["mother_aadhar_front"].ToString().Trim();
                stuFee.mother_aadhar_back = dt.Rows[i]["mother_aadhar_back"] == null ? "" : dt.Rows[i]["mother_aadhar_back"].ToString().Trim();
                stuFee.guardian_photo = dt.Rows[i]["guardian_photo"] == null ? "" : dt.Rows[i]["guardian_photo"].ToString().Trim();
                stuFee.guardian_aadhar_front = dt.Rows[i]["guardian_aadhar_front"] == null ? "" : dt.Rows[i]["guardian_aadhar_front"].ToString().Trim();
                stuFee.guardian_aadhar_back = dt.Rows[i]["guardian_aadhar_back"] == null ? "" : dt.Rows[i]["guardian_aadhar_back"].ToString().Trim();

                stuFeeList.Add(stuFee);
            }

            // Returns an empty array when no student matches.
            return stuFeeList.ToArray();
        }
        #endregion

        #region Get Student Fee Details PTA
        /// <summary>
        /// The PTA variant takes the same URI segments and filters but differs in three ways. It
        /// does not exclude students marked 'D', it returns fewer columns, and TotalFee is the sum
        /// of the student's PTA_Fee deposits computed in SQL.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "StudentFeeDepositPTA/SchoolId={SchoolId},LoginId={LoginId},LoginRole={LoginRole}," +
        "ClassID={ClassID},Section={Section},Mobile={Mobile},VillId={VillId},ScholarNo={ScholarNo},GroupCode={GroupCode},IsPhotoUpload={IsPhotoUpload},order_by={order_by}")]
        public A_StudentFee[] StudentFeeDepositPTA(string SchoolId, string LoginId, string LoginRole, string ClassID, string Section, string Mobile, string VillId, string ScholarNo, string GroupCode, string IsPhotoUpload, string order_by)
        {
            List<A_StudentFee> stuFeeList = new List<A_StudentFee>();
            // The left join to StudentPTAFeeDeposit plus ISNULL(…,0) gives a student with no
            // deposit rows a total of 0 rather than dropping them. The SUM adds every matching
            // deposit row.
            IUD.Query = "SELECT ISNULL(StudentGroupMaster.GroupCode,'0') GroupCode,Student.StudentId,Student.ScholarNo, Student.Student_name, Student.Fathers_Name, Student.Contact_No, Student.Roll_No, \r\n                          SUM(ISNULL(StudentPTAFeeDeposit.PTA_Fee,0)) AS TotalFee, 0 AS BalFee,ISNULL(Student.Photo_url, '/StudentPhoto/no-image.png') as StudentImage,MyVillage.VillName as Village,\r\n                          MasterClass.Class_Name + '-' + MasterStream.Stre_Name as ClassName,Section.SectionName as SectionName,\r\n                            Student.DeActivate\r\n                          FROM   Student \r\n                          LEFT OUTER JOIN StudentGroupMaster ON Student.StudentId=StudentGroupMaster.stuid AND Student.MCSID=StudentGroupMaster.MCSID\r\n                          INNER JOIN tbl_college ON Student.ClgId = tbl_college.ClgId \r\n                          LEFT OUTER JOIN MyVillage ON Student.VillAutoID= MyVillage.VillAutoID\r\n                          INNER JOIN Master_Class_Stream(NOLOCK) ON Student.MCSID = Master_Class_Stream.Class_Stre_Code \r\n                          INNER JOIN MasterClass(NOLOCK) ON Master_Class_Stream.Class_Code = MasterClass.Class_Code \r\n                          INNER JOIN Section(NOLOCK) ON Student.Section=Section.SectionID\r\n                          INNER JOIN MasterStream(NOLOCK) ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code\r\n                          INNER JOIN dbo.MOBILE_APP_CLASS_SECTION_PERMISSION(NOLOCK) as P ON Student.MCSID = P.MCSID AND Student.ClgId=P.ClgId AND Student.Section=P.SectionID\r\n                          LEFT OUTER JOIN StudentPTAFeeDeposit(NOLOCK) ON Student.ClgId = StudentPTAFeeDeposit.ClgId AND StudentPTAFeeDeposit.StudentId=Student.StudentId\r\n                          WHERE tbl_college.ClgId = " + ToSqlNumber(SchoolId) + " AND P.LoginId = " + ToSqlNumber(LoginId) + " AND P.LoginRole = '" + SqlText(LoginRole) + "' ";

            if (GroupCode.Trim() != "0" && GroupCode.Trim() != "")
            {
                IUD.Query += " AND (StudentGroupMaster.GroupCode = '" + SqlText(GroupCode) + "') ";
            }

            // Same ClassID list building as in StudentFeeDeposit, for example "12, ,15" becomes
            // "'12','15'".
            if (ClassID != "0")
            {
                string[] sClassId = ClassID.Split(',');
                ClassID = "";
                for (int i = 0; i < sClassId.Length; i++)
                {
                    if (sClassId[i].Trim() != "")
                        ClassID += (ClassID == "" ? "" : ",") + "'" + SqlText(sClassId[i].Trim()) + "'";
                }
                IUD.Query += " AND (Student.MCSID in(" + ClassID + "))";
            }
            // Same section list building as above.
            if (Section != "0")
            {
                string[] sSectionId = Section.Split(',');
                Section = "";
                for (int i = 0; i < sSectionId.Length; i++)
                {
                    if (sSectionId[i].Trim() != "")
                        Section += (Section == "" ? "" : ",") + "'" + SqlText(sSectionId[i].Trim()) + "'";
                }
                IUD.Query += " AND (Student.Section in(" + Section + "))";
            }
            // The remaining equality filters must be appended before the GROUP BY, since they are
            // WHERE conditions.
            if (VillId != "0")
            {
                IUD.Query += " AND (Student.VillAutoID = '" + SqlText(VillId) + "') ";
            }
            if (Mobile != "0")
            {
                IUD.Query += " AND (Student.Contact_No = '" + SqlText(Mobile) + "') ";
            }
            if (ScholarNo.Trim() != "0" && ScholarNo.Trim() != "")
            {
                IUD.Query += " AND (Student.ScholarNo = '" + SqlText(ScholarNo) + "') ";
            }
            // GROUP BY has to list every non-aggregated SELECT expression, including the ISNULL
            // photo path and the concatenated class name. A column added to the SELECT must also
            // be added here, or the query fails.
            IUD.Query += " GROUP BY Student.DeActivate,StudentGroupMaster.GroupCode,ISNULL(Student.Photo_url,'/StudentPhoto/no-image.png'),Student.StudentId,Student.ScholarNo,";
            IUD.Query += " Student.Student_name, Student.Fathers_Name, Student.Contact_No, Student.Roll_No,MyVillage.VillName,(MasterClass.Class_Name + '-' + MasterStream.Stre_Name),Section.SectionName ";

            // ORDER BY follows GROUP BY, with the same three ordering choices as the first
            // endpoint.
            if (order_by == "Name")
            {
                IUD.Query += " ORDER BY Student.Student_name";
            }
            else if (order_by == "RollNo")
            {
                IUD.Query += " ORDER BY cast(Student.Roll_No as int)";
            }
            else
            {
                IUD.Query += " ORDER BY Student.ScholarNo";
            }
            // Each row is already one student with the summed PTA total.
            DataTable dt = IUD.FetchToDataBase();
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                A_StudentFee stuFee = new A_StudentFee();
                stuFee.GroupCode = dt.Rows[i]["GroupCode"].ToString().Trim();
                stuFee.StudentId = dt.Rows[i]["StudentId"].ToString().Trim();
                stuFee.StudentName = dt.Rows[i]["Student_name"].ToString().Trim();
                stuFee.FatherName = dt.Rows[i]["Fathers_Name"].ToString().Trim();
                stuFee.Mobile = dt.Rows[i]["Contact_No"].ToString().Trim();
                stuFee.RollNo = dt.Rows[i]["Roll_No"].ToString().Trim();
                // TotalFee is taken directly from the SQL sum, with no fixed decimal formatting
                // here.
                stuFee.TotalFee = dt.Rows[i]["TotalFee"].ToString().Trim();
                // BalFee is always "0", because the query selects a constant.
                stuFee.BalFee = dt.Rows[i]["BalFee"].ToString().Trim();
                stuFee.Village = dt.Rows[i]["Village"].ToString().Trim();
                stuFee.ClassName = dt.Rows[i]["ClassName"].ToString().Trim();
                stuFee.SectionName = dt.Rows[i]["SectionName"].ToString().Trim();
                stuFee.ScholarNo = dt.Rows[i]["ScholarNo"].ToString().Trim();
                stuFee.StudentImage = dt.Rows[i]["StudentImage"].ToString().Trim();
                stuFee.GroupItemClicked = 0;
                // Same group-filter flag as in StudentFeeDeposit.
                if (GroupCode.Trim() != "0" && GroupCode.Trim() != "") stuFee.GroupItemClicked = 1;

                stuFee.DeActivate = dt.Rows[i]["DeActivate"].ToString().Trim();
                stuFeeList.Add(stuFee);
            }

            return stuFeeList.ToArray();
        }
        #endregion

        #region Update FeeDeposit Enrty
        /// <summary>
        /// Accepts a JSON body describing one deposit and returns a status object. Clients read the
        /// Status string "Success" or "Faild" as spelled here.
        /// </summary>
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json,
        UriTemplate = "FeeDepositByMob")]
        public Sucessfully FeeDepositByMob(A_StudentFeeMaster FeeDepositMob)
        {
            // Reads the HTTP request property from the current WCF operation context. The "as"
            // cast gives null if the message carries no such property.
            MessageProperties properties = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty httpRequest = properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            int headerCount = httpRequest.Headers.Count;
            //This key give the content length
            int contentLength = Convert.ToInt32(httpRequest.Headers["Content-Length"]);

            // One response object is filled on each path: success, update refused, or exception.
            Sucessfully Sucessfully = new Sucessfully();
            _Database _db = new _Database();
            try
            {
                // The boolean result of the update call becomes 1 or 0. The school id is passed in
                // two argument positions, with the literal "1" between them.
                int updateStatus = (_db.updateFeeDepositReceipt(FeeDepositMob.StudentId, FeeDepositMob.clgId, FeeDepositMob.DisAmt, FeeDepositMob.DepAmt, FeeDepositMob.Remark, FeeDepositMob.PaymentType, "1", FeeDepositMob.clgId) == true ? 1 : 0);
                if (updateStatus == 1)
                {
                    DataTable dt = new DataTable();
                    // Fetches one row for the student, joined to their fee receipts. ORDER BY
                    // FDRID desc with TOP 1 picks the receipt with the highest FDRID, which is
                    // read as the one just recorded. The student id goes through ToSqlNumber.
                    // BalanceAmount is a constant 0 that is replaced below.
                    IUD.Query = @"SELECT TOP 1
                        tbl_college.ClgId as ClgId,
                        tbl_college.clg_name as SchoolName,
                        tbl_college.clg_address as SchoolAddress,
                        tbl_college.clg_mobile as SchoolMobileNo,
                        tbl_college.clg_email as SchoolEmail,
                        tbl_college.shortname as shortname,
                        Student.StudentId as StudentId,
                        Student.Student_name as StudentName,
                        Student.Fathers_Name as FatherName,
                        Student.Contact_No as Contact_No,
                        Student.Address as Address,
                        Student.Roll_No as RollNo,                                                
                        Student.MCSID,
                        NEW_FeeDepositReceipts.ReceiptNo as ReceiptNo,
                        NEW_FeeDepositReceipts.Date as ReceiptDate,                        
                        NEW_FeeDepositReceipts.ReceiveAmt as DepositAmount,
                        0 as BalanceAmount                        
                        FROM Student 						 
                        INNER JOIN Master_Class_Stream ON Student.MCSID = Master_Class_Stream.Class_Stre_Code 
                        INNER JOIN MasterClass ON Master_Class_Stream.Class_Code = MasterClass.Class_Code 
                        INNER JOIN Section ON Student.Section=Section.SectionID
                        INNER JOIN MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code
                        INNER JOIN tbl_college(NOLOCK) ON Student.ClgId=tbl_college.ClgId
                        INNER JOIN NEW_FeeDepositReceipts(NOLOCK) ON Student.StudentId=NEW_FeeDepositReceipts.StudentId
                        WHERE (Student.StudentId = " + ToSqlNumber(FeeDepositMob.StudentId) + ") ORDER BY NEW_FeeDepositReceipts.FDRID desc";

                    DataTable dtCom = IUD.FetchToDataBase();
                    // With no receipt row, no SMS is sent or logged, yet the response still
                    // reports success.
                    if (dtCom.Rows.Count > 0)
                    {

                        string ClgId = dtCom.Rows[0]["ClgId"].ToString().Trim();
                        string SchoolShortName = dtCom.Rows[0]["shortname"].ToString().Trim();

                        string ReceiptNo = dtCom.Rows[0]["ReceiptNo"].ToString().Trim();
                        // Formats the receipt date as day, abbreviated month name and year.
                        string ReceiptDate = Convert.ToDateTime(dtCom.Rows[0]["ReceiptDate"]).ToString("dd-MMM-yyyy");
                        string StuName = dtCom.Rows[0]["StudentName"].ToString().Trim();
                        string FatherName = dtCom.Rows[0]["FatherName"].ToString().Trim();
                        string Contact_No = dtCom.Rows[0]["Contact_No"].ToString().Trim();
                        string Address = dtCom.Rows[0]["Address"].ToString().Trim();
                        // Converting through double and back drops trailing zeros, so 500.00
                        // appears as "500" in the message.
                        string DepositAmount = Convert.ToDouble(dtCom.Rows[0]["DepositAmount"]).ToString().Trim();
                        string BalanceAmount = dtCom.Rows[0]["BalanceAmount"].ToString().Trim();
                        string mcsid = dtCom.Rows[0]["MCSID"].ToString().Trim();

                        // The balance is re-read after the update call returns and summed over all
                        // BALANCE rows. For example, rows of 250.5 and 0 give "250.5" through
                        // plain ToString, without the two-decimal format used in the list
                        // endpoint.
                        DataTable dtFee = _db.getFeeDepositDetails(FeeDepositMob.StudentId);
                        double BAL = 0;
                        for (var j = 0; j < dtFee.Rows.Count; j++)
                        {
                            BAL += Convert.ToDouble(dtFee.Rows[j]["BALANCE"]);
                        }

                        BalanceAmount = BAL.ToString();

                        // The message text carries the deposit amount, the recomputed balance, the
                        // student's name, the address and the school's short name.
                        string message = "आपका धन्यवाद, आपके बच्चे की जमा धनराशी रु० " + DepositAmount + " शेष धनराशी रु० " + BalanceAmount + ", " + StuName + ", ADD- " + Address + ", . ESCHOOL Regard.-" + SchoolShortName;
                        // The message is inserted unescaped here. Only the copy handed to SMS
                        // below is escaped.
                        string URLSms = "http://amazesms.in/api/pushsms?user=YOUR_SMS_USER&authkey=YOUR_AUTH_KEY&sender=YOUR_SENDER_ID&mobile=" + Contact_No + "&text=" + message + "&entityid=YOUR_ENTITY_ID&templateid=YOUR_TEMPLATE_ID&rpt=1&type=1";

                        // Only send_sms equal to 1 attempts delivery. Any other value takes the
                        // else branch, which only logs.
                        if (FeeDepositMob.send_sms == 1)
                        {
                            try
                            {

                                // ClgId comes from the receipt row rather than from the request. A
                                // row with SMSCODE '102' must exist for this school.
                                IUD.Query = "SELECT SMSCODE, Status FROM SMSSendActive WHERE (SMSCODE = '102') And (clgid=" + ClgId + ")";
                                DataTable dtSMSCode = IUD.FetchToDataBase();
                                if (dtSMSCode.Rows.Count > 0)
                                {
                                    // ToUpper makes the check accept "true", "True" or "TRUE".
                                    if (dtSMSCode.Rows[0]["Status"].ToString().ToUpper() == "TRUE")//Check sms is enable for this type student
                                    {
                                        // The SMS is built and logged only when UpdateNotification
                                        // returns false.
                                        if (UpdateNotification(ClgId, mcsid, FeeDepositMob.StudentId, Contact_No, message) == false)//Update Notification
                                        {
                                            SMS sms = new SMS(URLSms.Replace("&text=" + message + "&", "&text=" + Uri.EscapeDataString(message) + "&"));
                                            //Insert SMS Record
                                            IUD.Query = "INSERT INTO SmsSend (Type, MobileNo, Message, Status, clgid) VALUES ('AttendanceSendSMS','" + SqlText(Contact_No) + "',N'" + SqlText(URLSms) + "','Send','" + ClgId + "')";
                                            // The log row stores the unescaped URL as Message,
                                            // with status 'Send'.
                                            IUD.Insert();
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            { }

                        }
                        else
                        {
                            // Without send_sms, the same URL is logged with status 'Spam' and
                            // nothing is passed to SMS.
                            try
                            {
                                // Any exception in either logging branch is swallowed, so the
                                // response stays "Success".
                                IUD.Query = "INSERT INTO SmsSend (Type, MobileNo, Message, Status, clgid) VALUES ('AttendanceSendSMS','" + SqlText(Contact_No) + "',N'" + SqlText(URLSms) + "','Spam','" + ClgId + "')";
                                IUD.Insert();

                            }
                            catch (System.Exception ex)
                            { }

                        }
                    }
                    // Success is reported once the update returned true, whether or not a receipt
                    // was found or an SMS went out.
                    Sucessfully.Status = "Success";
                    Sucessfully.Message = "Update Successfully";
                    Sucessfully.Id = "";
                }
                else
                {
                    // Reached when updateFeeDepositReceipt returned false.
                    Sucessfully.Status = "Faild";
                    Sucessfully.Message = "Not Update";
                    Sucessfully.Id = "";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the update or the receipt read ends here, and the exception
                // text is returned to the client as Message.
                Sucessfully.Status = "Faild";
                Sucessfully.Id = "";
                Sucessfully.Message = ex.Message;
            }
            finally
            { }
            // Exactly one of the three outcomes has been written into the response by this point.
            return Sucessfully;
        }
        #endregion
    }

}
