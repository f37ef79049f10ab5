/*
 * Serves WCF REST endpoints from a partial service class, mostly reading school records from SQL
 * Server and reshaping each result row into response objects that WCF serializes as JSON. The GET
 * methods cover a student's PTA fee total and deposit history, receipt data for one student or a
 * group, villages for a school, the latest notifications for a parent's mobile number, and the
 * students listed under that number. The two POST methods update a user's FcmKey and flip an
 * alert's read flag. Nearly every method writes the shared IUD.Query and then calls
 * FetchToDataBase or Update, so each query must be set immediately before the call that runs it.
 * When no row matches, the GET methods return an unfilled object or an empty array rather than an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.ServiceModel.Activation;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.Web;
using static RestService.RestServiceImpl;
using System.Data;
using System.Net.Mail;
using Newtonsoft.Json;
namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
{
        #region Parent Only Class

        /// <summary>
        /// Returns one student's PTA contribution total and the list of PTA deposits. The first
        /// query sums StudentPTAFeeDeposit.PTA_Fee per student through a LEFT JOIN, so a student
        /// with deposits of 500 and 300 gets FEE_TOTAL 800. A student with no deposits still gets
        /// one row, with FEE_TOTAL 0, because ISNULL turns the single NULL joined value into 0
        /// before SUM. Only the first result row is read.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetFeeDetailsPTA/StudentId={StudentId}")]
        public A_StudentFeeMaster GetFeeDetailsPTA(string StudentId)
        {
            DataTable dt = new DataTable();
            A_StudentFeeMaster FD = new A_StudentFeeMaster();
            // ISNULL gives GroupCode '0' when the student has no StudentGroupMaster row. BalFee is
            // a constant 0 in this query. The INNER JOINs to class, stream and section drop any
            // student who lacks one of those rows, and an empty DataTable then leaves FD unfilled.
            string sql = "SELECT ISNULL(StudentGroupMaster.GroupCode,'0') GroupCode,Student.StudentId,Student.ScholarNo, Student.Student_name, Student.Fathers_Name, Student.Contact_No, Student.Roll_No, \r\n                          SUM(ISNULL(StudentPTAFeeDeposit.PTA_Fee,0)) AS FEE_TOTAL, 0 AS BalFee,\r\n                          cast(Student.Photo as Varbinary(MAX)) as StudentImage,MyVillage.VillName as Village,\r\n                          Student.MCSID,\r\n                          MasterClass.Class_Name + '-' + MasterStream.Stre_Name as ClassName,Section.SectionName as SectionName\r\n                          FROM   Student \r\n                          LEFT OUTER JOIN StudentGroupMaster ON Student.StudentId=StudentGroupMaster.stuid AND Student.MCSID=StudentGroupMaster.MCSID\r\n                          INNER JOIN tbl_college ON Student.ClgId = tbl_college.ClgId \r\n                          LEFT OUTER JOIN MyVillage ON Student.VillAutoID= MyVillage.VillAutoID\r\n                          INNER JOIN Master_Class_Stream(NOLOCK) ON Student.MCSID = Master_Class_Stream.Class_Stre_Code \r\n                          INNER JOIN MasterClass(NOLOCK) ON Master_Class_Stream.Class_Code = MasterClass.Class_Code \r\n                          INNER JOIN Section(NOLOCK) ON Student.Section=Section.SectionID\r\n                          INNER JOIN MasterStream(NOLOCK) ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code\r\n                          LEFT OUTER JOIN StudentPTAFeeDeposit(NOLOCK) ON Student.ClgId = StudentPTAFeeDeposit.ClgId AND StudentPTAFeeDeposit.StudentId=Student.StudentId                          \r\n                          WHERE (Student.StudentId = '" + SqlText(StudentId) + "')";

            // SQL Server requires every non-aggregated SELECT expression to appear in GROUP BY, so
            // the class-name concatenation and the Photo cast are repeated here verbatim. A column
            // added to the SELECT above must also be added here, or the query fails.
            sql += @" GROUP BY StudentGroupMaster.GroupCode,Student.MCSID,Student.StudentId,Student.ScholarNo, Student.Student_name, Student.Fathers_Name, Student.Contact_No, Student.Roll_No,MyVillage.VillName,(MasterClass.Class_Name + '-' + MasterStream.Stre_Name),Section.SectionName,cast(Student.Photo as Varbinary(MAX)) ORDER BY Student.Student_name";

            // IUD carries one Query at a time, so it has to be assigned just before
            // FetchToDataBase. The history query below overwrites it.
            IUD.Query = sql;
            DataTable dt1 = IUD.FetchToDataBase();
            // With no matching student, FD goes back exactly as its constructor left it, with no
            // history list created.
            if (dt1.Rows.Count > 0)
            {
                FD.StudentId = dt1.Rows[0]["StudentId"].ToString().Trim();
                FD.StudentName = dt1.Rows[0]["Student_name"].ToString().Trim();
                FD.FatherName = dt1.Rows[0]["Fathers_Name"].ToString().Trim();
                FD.ClassId = dt1.Rows[0]["MCSID"].ToString().Trim();
                FD.ClassName = dt1.Rows[0]["ClassName"].ToString().Trim();
                FD.RollNo = dt1.Rows[0]["Roll_No"].ToString().Trim();
                FD.FEE_TOTAL = (dt1.Rows[0]["FEE_TOTAL"].ToString().Trim());
                // The PTA response always reports zero deposit and discount amounts and an empty
                // FeeDetails list. Only FEE_TOTAL and the history carry figures.
                FD.DepAmt = "0";
                FD.DisAmt = "0";
                FD.FeeDetails = new List<A_FeeDetails>();

                FD.FeeDepositHistory = new List<A_FeeDepositHistory>();
                // Lists this student's PTA deposits newest first by id. Unlike the total above,
                // the filter here is on studentid alone, not on the college.
                IUD.Query = @"select id,RecieptNo,clgId,StudentId,PTA_Fee,deposit_remark,deposit_type,deposit_date,deposit_by,deposit_by_roll
                              from StudentPTAFeeDeposit(NOLOCK) 
                              where studentid = '" + SqlText(StudentId) + "' ORDER by id DESC";
                DataTable dt3 = IUD.FetchToDataBase();

                if (dt3.Rows.Count > 0)
                {
                    for (int k = 0; k < dt3.Rows.Count; k++)
                    {
                        A_FeeDepositHistory DR = new A_FeeDepositHistory();
                        DR.ReciptNo = dt3.Rows[k]["RecieptNo"].ToString().Trim();
                        // Here the date is formatted dd-MM-yyyy, with a numeric month, while the
                        // receipt methods below use dd-MMM-yyyy. A NULL deposit_date cannot be
                        // converted from DBNull and would throw.
                        DR.date = Convert.ToDateTime(dt3.Rows[k]["deposit_date"]).ToString("dd-MM-yyyy");
                        DR.PayAmount = dt3.Rows[k]["PTA_Fee"].ToString().Trim();
                        DR.PaymentType = dt3.Rows[k]["deposit_type"].ToString().Trim();
                        // The adjustment is fixed at "0" for every PTA history entry.
                        DR.Adjment = "0";
                        FD.FeeDepositHistory.Add(DR);
                    }
                }
            }

            return FD;
        }

        /// <summary>
        /// Builds the printable receipt for a student's latest fee deposit from the DataSet
        /// returned by _Database.getFeeDepositDetailsForReceipt. Tables[0] supplies the header in
        /// its first row, and Tables[1] supplies one line per fee head. The code expects both
        /// tables to exist, and it reads the line items only when the header table has a row.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetFeeDepositDetailsForReceipt/StudentId={StudentId}")]
        public A_StudentFeeDepositDetail GetFeeDepositDetailsForReceipt(string StudentId)
        {
            DataTable dt = new DataTable();
            A_StudentFeeDepositDetail FDD = new A_StudentFeeDepositDetail();
            _Database DB = new _Database();
            // The student id goes to the database helper unchanged, and the DataSet it returns
            // decides which deposit appears on the receipt.
            DataSet ds = DB.getFeeDepositDetailsForReceipt(StudentId);

            DataTable dt1 = ds.Tables[0];
            if (dt1.Rows.Count > 0)
            {             
                FDD.StudentId = dt1.Rows[0]["StudentId"].ToString().Trim();
                FDD.SchoolName = dt1.Rows[0]["SchoolName"].ToString().Trim();
                FDD.SchoolAddress = dt1.Rows[0]["SchoolAddress"].ToString().Trim();
                FDD.SchoolMobileNo = dt1.Rows[0]["SchoolMobileNo"].ToString().Trim();
                FDD.SchoolEmail = dt1.Rows[0]["SchoolEmail"].ToString().Trim();
                FDD.ReceiptNo = dt1.Rows[0]["ReceiptNo"].ToString().Trim();
                // dd-MMM-yyyy writes the month as its abbreviated name in the current culture, so
                // the text depends on the server's culture settings.
                FDD.ReceiptDate = Convert.ToDateTime(dt1.Rows[0]["ReceiptDate"]).ToString("dd-MMM-yyyy");
                FDD.StudentId = dt1.Rows[0]["StudentId"].ToString().Trim();
                FDD.StudentName = dt1.Rows[0]["StudentName"].ToString().Trim();
                FDD.FatherName = dt1.Rows[0]["FatherName"].ToString().Trim();
                FDD.RollNo = dt1.Rows[0]["RollNo"].ToString().Trim();
                FDD.ClassName = dt1.Rows[0]["ClassName"].ToString().Trim();
                FDD.SectionName = dt1.Rows[0]["SectionName"].ToString().Trim();
                // AmountInWords, the totals and the balance come ready-made from the database.
                // This method copies them as trimmed strings and does no arithmetic.
                FDD.AmountInWords = dt1.Rows[0]["AmountInWords"].ToString().Trim();
                FDD.TotalFee = dt1.Rows[0]["TotalFee"].ToString().Trim();
                FDD.FeeAmount = dt1.Rows[0]["FeeAmount"].ToString().Trim();
                FDD.DepositAmount = dt1.Rows[0]["DepositAmount"].ToString().Trim();
                FDD.DiscountAmount = dt1.Rows[0]["DiscountAmount"].ToString().Trim();
                FDD.BalanceAmount = dt1.Rows[0]["BalanceAmount"].ToString().Trim();
                FDD.PaymentType = dt1.Rows[0]["PaymentType"].ToString().Trim();                                              
                FDD.Remark = dt1.Rows[0]["Remark"].ToString().Trim();    
                FDD.feeSlipDetails = new List<A_FeeDepositDetail>();
                DataTable dtFeeDetail = ds.Tables[1];
                // Each fee-head row becomes one slip line in table order.
                for (int k = 0; k < dtFeeDetail.Rows.Count; k++)
                    {
                        A_FeeDepositDetail FED = new A_FeeDepositDetail();
                        // Sno is 1-based and matches the row position: k = 0 gives "1", k = 1
                        // gives "2".
                        FED.Sno =(k+1).ToString();
                        FED.FeeType = dtFeeDetail.Rows[k]["FeeType"].ToString().Trim();
                        FED.RecAmount = dtFeeDetail.Rows[k]["RecAmount"].ToString().Trim();
                        FED.AdjAmount = dtFeeDetail.Rows[k]["AdjAmount"].ToString().Trim();
                        FED.BalAmount = dtFeeDetail.Rows[k]["BalAmount"].ToString().Trim();
                        FDD.feeSlipDetails.Add(FED);
                    }                
            }

            return FDD;
        }
        /// <summary>
        /// Builds the PTA contribution receipt for the student's most recent PTA deposit. TOP 1
        /// combined with ORDER BY PTA.id desc picks the highest id, so the receipt always shows the
        /// latest deposit. The SQL builds both the remark text and the address.
        /// </summary>
        [WebInvoke(Method = "GET",
      ResponseFormat = WebMessageFormat.Json,
      BodyStyle = WebMessageBodyStyle.Bare,
     UriTemplate = "GetPtaFeeDepositDetailsForReceipt/StudentId={StudentId}")]
        public A_StudentFeeDepositDetail GetPtaFeeDepositDetailsForReceipt(string StudentId)
        {
            DataTable dt = new DataTable();
            A_StudentFeeDepositDetail FDD = new A_StudentFeeDepositDetail();


            // Under SQL Server's default CONCAT_NULL_YIELDS_NULL setting, '+' on a NULL operand
            // yields NULL. A missing Address2 therefore empties Address, and a missing father's
            // name or address empties Remark, which ToString then turns into "".
            string sql = @"SELECT TOP 1 
                            tbl_college.clg_name as SchoolName,
                            tbl_college.clg_address as SchoolAddress,
                            tbl_college.clg_mobile as SchoolMobileNo,
                            tbl_college.clg_email as SchoolEmail,
                            PTA.StudentId as StudentId,
                            Student.Student_name as StudentName,
                            Student.Fathers_Name as FatherName,
                            Student.Roll_No as RollNo,
                            (Student.Address+' '+Student.Address2) as Address,
                            PTA.RecieptNo as ReceiptNo,
                            PTA.deposit_date as ReceiptDate,
                            PTA.PTA_Fee as DepositAmount,
                            'Rs.'+cast(PTA.PTA_Fee as varchar(20))+'/- received from Mr. '+Student.Fathers_Name+', '+Student.Address+', in Parent-Teacher Association for school contribution/donation cash, thanks' as Remark
                            FROM StudentPTAFeeDeposit as PTA 
                            INNER JOIN Student ON PTA.StudentId = Student.StudentId 						 
                            INNER JOIN tbl_college(NOLOCK) ON Student.ClgId=tbl_college.ClgId
                            WHERE (Student.StudentId= '" + SqlText(StudentId) + "') ORDER BY PTA.id desc";


            IUD.Query = sql;
            DataTable dt1 = IUD.FetchToDataBase();
            // With no PTA deposit for the student, FDD comes back unfilled. ClassName, SectionName
            // and the fee totals are never set on this path, even when a row exists.
            if (dt1.Rows.Count > 0)
            {
                FDD.StudentId = dt1.Rows[0]["StudentId"].ToString().Trim();
                FDD.SchoolName = dt1.Rows[0]["SchoolName"].ToString().Trim();
                FDD.SchoolAddress = dt1.Rows[0]["SchoolAddress"].ToString().Trim();
                FDD.SchoolMobileNo = dt1.Rows[0]["SchoolMobileNo"].ToString().Trim();
                FDD.SchoolEmail = dt1.Rows[0]["SchoolEmail"].ToString().Trim();
                FDD.ReceiptNo = dt1.Rows[0]["ReceiptNo"].ToString().Trim();
                FDD.ReceiptDate = Convert.ToDateTime(dt1.Rows[0]["ReceiptDate"]).ToString("dd-MMM-yyyy");
                FDD.StudentId = dt1.Rows[0]["StudentId"].ToString().Trim();
                FDD.StudentName = dt1.Rows[0]["StudentName"].ToString().Trim();
                FDD.FatherName = dt1.Rows[0]["FatherName"].ToString().Trim();
                FDD.RollNo = dt1.Rows[0]["RollNo"].ToString().Trim();                
                // DepositAmount is the single latest PTA_Fee, copied as text, for example "500.00"
                // if the column is a decimal with two places.
                FDD.DepositAmount = dt1.Rows[0]["DepositAmount"].ToString().Trim();                              
                FDD.Remark = dt1.Rows[0]["Remark"].ToString().Trim();
                FDD.Address = dt1.Rows[0]["Address"].ToString().Trim();
                // A PTA receipt has no per-fee-head lines, so the list is left empty so that
                // clients still get a collection.
                FDD.feeSlipDetails = new List<A_FeeDepositDetail>();
            }

            return FDD;
        }

        /// <summary>
        /// Returns one receipt per row across every table that
        /// _Database.getFeeDepositDetailsForReceiptGroup returns for the school and group code.
        /// Tables are read in order and their rows are appended in sequence. Two tables of 2 and 3
        /// rows give an array of 5 receipts, and an empty DataSet gives an empty array.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetFeeDepositDetailsForReceiptGroup/SchoolId={SchoolId},GroupCode={GroupCode}")]
        public A_StudentFeeDepositDetail[] GetFeeDepositDetailsForReceiptGroup(string SchoolId, string GroupCode)
        {
            DataTable dt = new DataTable();
            List<A_StudentFeeDepositDetail> FD = new List<A_StudentFeeDepositDetail>();
            _Database DB = new _Database();
            DataSet ds = DB.getFeeDepositDetailsForReceiptGroup(SchoolId, GroupCode);
                      
            // The loop assumes every table in the DataSet has the same receipt columns. A table
            // missing any of them would throw on the first indexer lookup.
            foreach (DataTable dtGroup in ds.Tables)
            {
                for (int j = 0; j < dtGroup.Rows.Count; j++)
                {
                    A_StudentFeeDepositDetail FDD = new A_StudentFeeDepositDetail();
                    FDD.StudentId = dtGroup.Rows[j]["StudentId"].ToString().Trim();                   
                    FDD.SchoolName = dtGroup.Rows[j]["SchoolName"].ToString().Trim();
                    FDD.SchoolAddress = dtGroup.Rows[j]["SchoolAddress"].ToString().Trim();
                    FDD.SchoolMobileNo = dtGroup.Rows[j]["SchoolMobileNo"].ToString().Trim();
                    FDD.SchoolEmail = dtGroup.Rows[j]["SchoolEmail"].ToString().Trim();
                    FDD.ReceiptNo = dtGroup.Rows[j]["ReceiptNo"].ToString().Trim();
                    FDD.ReceiptDate = Convert.ToDateTime(dtGroup.Rows[j]["ReceiptDate"]).ToString("dd-MMM-yyyy");
                    FDD.StudentId = dtGroup.Rows[j]["StudentId"].ToString().Trim();
                    FDD.StudentName = dtGroup.Rows[j]["StudentName"].ToString().Trim();
                    FDD.FatherName = dtGroup.Rows[j]["FatherName"].ToString().Trim();
                    FDD.RollNo = dtGroup.Rows[j]["RollNo"].ToString().Trim();
                    FDD.ClassName = dtGroup.Rows[j]["ClassName"].ToString().Trim();
                    FDD.SectionName = dtGroup.Rows[j]["SectionName"].ToString().Trim();
                    FDD.AmountInWords = dtGroup.Rows[j]["AmountInWords"].ToString().Trim();
                    FDD.TotalFee = dtGroup.Rows[j]["TotalFee"].ToString().Trim();
                    FDD.FeeAmount = dtGroup.Rows[j]["FeeAmount"].ToString().Trim();
                    FDD.DepositAmount = dtGroup.Rows[j]["DepositAmount"].ToString().Trim();
                    FDD.DiscountAmount = dtGroup.Rows[j]["DiscountAmount"].ToString().Trim();
                    FDD.BalanceAmount = dtGroup.Rows[j]["BalanceAmount"].ToString().Trim();
                    FDD.PaymentType = dtGroup.Rows[j]["PaymentType"].ToString().Trim();                    
                    FDD.Remark = dtGroup.Rows[j]["Remark"].ToString().Trim();

                    // Group receipts carry no fee-head lines, only the header amounts from each
                    // row.
                    FDD.feeSlipDetails = new List<A_FeeDepositDetail>();
                                               
                    FD.Add(FDD);
                }
            }

            // The list is converted to an array because the method returns
            // A_StudentFeeDepositDetail[].
            return FD.ToArray();
        }
        /// <summary>
        /// Stores a push-notification key for a login. The method first checks that the UserName
        /// exists in tblLogin and then updates FcmKey on that user's rows.
        /// </summary>
        [WebInvoke(Method = "POST",
       BodyStyle = WebMessageBodyStyle.Bare,
       ResponseFormat = WebMessageFormat.Json,
       RequestFormat = WebMessageFormat.Json,
       UriTemplate = "PostUpdateFcmKey")]

        public Sucessfully PostUpdateFcmKey(UpdateFcmKey UFCM)
        {
            MessageProperties messageProperties = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty requestProperty = messageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

            // These values are read from the incoming HTTP request and are not used later in the
            // method.
            int Count = requestProperty.Headers.Count;
            int lngth = Convert.ToInt32(requestProperty.Headers["Content-Length"]);
            Sucessfully S = new Sucessfully();


            try
            {
                IUD.Query = "select * from tblLogin Where UserName='" + SqlText(UFCM.UserName) + "'";
                DataTable dtLoginName = IUD.FetchToDataBase();
                // For an unknown user name only Message is set, so Status and Id keep the values
                // from the Sucessfully constructor.
                if (dtLoginName.Rows.Count > 0)
                {
                    IUD.Query = "Update tblLogin Set FcmKey='" + SqlText(UFCM.Fcm_Key) + "' Where UserName='" + SqlText(UFCM.UserName) + "'";
                    int result = IUD.Update();
                    // Success requires exactly one updated row. If two tblLogin rows share the
                    // user name, Update returns 2 and the reply is "Faild" even though both rows
                    // were changed.
                    if (result == 1)
                    {
                        S.Status = "Success";
                        S.Message = "Update Successfully";
                        S.Id = "";
                    }
                    else                    {
                        S.Status = "Faild";
                        S.Message = "Note Update";
                        S.Id = "";
                    }
                }
                else
                {
                    S.Message = "Invalid Uname";
                }

            }
            catch (Exception ex)
            {
                // A database or conversion error is not rethrown. Its message goes back to the
                // caller in the response body with status "Faild".
                S.Status = "Faild";
                S.Message = ex.Message;
            }
            finally
            {
            }

            return S;
        }
        


        /// <summary>
        /// Lists the alerts assigned to a user, ordered by AutoId. This method passes its filter as
        /// a SqlParameter and opens the shared con connection directly instead of using IUD.
        /// </summary>
        [WebInvoke(Method = "GET",
 ResponseFormat = WebMessageFormat.Json,
 BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "Alerts/UserID={UserID}")]
public A_Alerts[] Alerts(string UserID)
{
    DataTable dt = new DataTable();

    List<A_Alerts> AlertList = new List<A_Alerts>();
    string sql = "SELECT * FROM Alerts Where AssignedTo = @UserID Order By AutoId";

    SqlDataAdapter da = new SqlDataAdapter(sql, con);
    // A null UserID is sent as an empty string, so the query matches rows whose AssignedTo is ''
    // and otherwise returns an empty array.
    da.SelectCommand.Parameters.AddWithValue("@UserID", UserID ?? "");
    // Open is outside the try, so a failed Open throws without reaching Close. Once the connection
    // is open, the finally block closes it even if Fill throws.
    con.Open();
    try
    {
        da.Fill(dt);
    }
    finally
    {
        con.Close();
    }

    for (int i = 0; i < dt.Rows.Count; i++)
    {
        A_Alerts A = new A_Alerts();
        A.Id = dt.Rows[i]["Id"].ToString().Trim();
        // CreatedOn is turned into text and then parsed back under the current culture before
        // being formatted as dd-MMM-yyyy.
        A.CreatedOn = Convert.ToDateTime(dt.Rows[i]["CreatedOn"].ToString().Trim()).ToString("dd-MMM-yyyy");
        A.AssignedTo = dt.Rows[i]["AssignedTo"].ToString().Trim();
        // A bit column's text is "True" or "False", which Convert.ToBoolean accepts. A NULL gives
        // "" and throws FormatException.
        A.ReadStatus = Convert.ToBoolean(dt.Rows[i]["ReadStatus"].ToString().Trim());
        A.Actionable = Convert.ToBoolean(dt.Rows[i]["Actionable"].ToString().Trim());
        A.Action = dt.Rows[i]["Action"].ToString().Trim();
        A.ActionId = dt.Rows[i]["ActionId"].ToString().Trim();
        // Deleted is passed through as text rather than converted to a boolean like ReadStatus and
        // Actionable.
        A.Deleted = dt.Rows[i]["Deleted"].ToString().Trim();
        A.Title = dt.Rows[i]["Title"].ToString().Trim();
        A.Description = dt.Rows[i]["Description"].ToString().Trim();

        AlertList.Add(A);

    }

    return AlertList.ToArray();
}



 
/// <summary>
/// Toggles an alert's read flag. Only UAlerts.Id from the posted body is used.
/// </summary>
[WebInvoke(Method = "POST",
BodyStyle = WebMessageBodyStyle.Bare,
ResponseFormat = WebMessageFormat.Json,
RequestFormat = WebMessageFormat.Json,
UriTemplate = "PostAlerts")]

public Sucessfully PostAlerts(A_Alerts UAlerts)
{
    MessageProperties messageProperties = OperationContext.Current.IncomingMessageProperties;
    HttpRequestMessageProperty requestProperty = messageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

    int Count = requestProperty.Headers.Count;
    int lngth = Convert.ToInt32(requestProperty.Headers["Content-Length"]);
    Sucessfully S = new Sucessfully();


    try
    {                  
                // ~ is SQL Server's bitwise NOT, so on a bit column 0 becomes 1 and 1 becomes 0.
                // Posting the same alert twice restores its original state, and a caller cannot
                // use this to set a flag to a specific value.
                IUD.Query = "Update Alerts Set ReadStatus=~ReadStatus Where Id='" + SqlText(UAlerts.Id) + "'";
                int result = IUD.Update();
                // Exactly one changed row counts as success. An unknown Id changes 0 rows and
                // returns "Faild" with "Note Update".
                if (result == 1)
                {
                    S.Status = "Success";
                    S.Message = "Update Successfully";
                    S.Id = "";
                }
                else
                {
                    S.Status = "Faild";
                    S.Message = "Note Update";
                    S.Id = "";
                }
          
    }
    catch (Exception ex)
    {
        // As in PostUpdateFcmKey, exceptions are caught and their message is returned with status
        // "Faild".
        S.Status = "Faild";
        S.Message = ex.Message;
    }
    finally
    {
    }

    return S;
}



        /// <summary>
        /// Lists the villages linked to a school through Vill_Clg_Wise, ordered by name. SchoolId
        /// is normally a college Clg_Code, but a value exactly 10 characters long is first treated
        /// as an employee UserName and swapped for that employee's college code.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "GETVillage/SchoolId={SchoolId}")]
        public A_Village[] Village(string SchoolId)
        {
            // For example, a 10-character id such as "9876543210" triggers the Employee lookup. If
            // no employee matches, the original value is kept and used as a Clg_Code below. A null
            // SchoolId throws on Length.
            if (SchoolId.Length == 10)
            {
                IUD.Query = "SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = '" + SqlText(SchoolId) + "')";
                DataTable VA = IUD.FetchToDataBase();
                if (VA.Rows.Count > 0)
                {
                    SchoolId = VA.Rows[0]["Clg_Code"].ToString();
                }
            }

            List<A_Village> A = new List<A_Village>();
            // This filter is on tbl_college.Clg_Code, while the other methods here filter on
            // ClgId. The two identifiers are not interchangeable in the query.
            IUD.Query = "SELECT  m.VillAutoID, m.VillName FROM MyVillage AS m INNER JOIN Vill_Clg_Wise AS v ON m.VillAutoID = v.VillAutoID INNER JOIN tbl_college ON v.ClgId = tbl_college.ClgId WHERE (tbl_college.Clg_Code = '" + SqlText(SchoolId) + "') ORDER BY m.VillName";
            DataTable VA1 = IUD.FetchToDataBase();
            for (int i = 0; i < VA1.Rows.Count; i++)
            {
                A_Village V = new A_Village();
                V.VillID = VA1.Rows[i]["VillAutoID"].ToString().Trim();
                V.VillName = VA1.Rows[i]["VillName"].ToString().Trim();
                A.Add(V);
            }

            return A.ToArray();
        }


        /// <summary>
        /// Returns up to 100 of the latest notifications sent to students of a school whose
        /// Contact_No equals the given mobile. SchoolId is compared to Notifications.ClgId.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetMessageList/SchoolId={SchoolId},Mobile={Mobile}")]
        public MessageList[] GetMessageList(string SchoolId, string Mobile)
        {
            List<MessageList> R = new List<MessageList>();
            // The Student join uses the StudentId from Notification_Sent. One notification sent to
            // two siblings who share the mobile number therefore gives two rows with the same id.
            IUD.Query = @"select Top 100 N.id,N.ClgId, N.MCSID,N.StudentId,N.Contact_No,N.message,NS.sent_date from 
                            Notifications(NOLOCK) N 
                            inner join Notification_Sent(NOLOCK) NS ON NS.notification_id=N.id
                            inner join tbl_college(NOLOCK) C ON C.ClgId=N.ClgId
                            inner join Student(NOLOCK) S ON S.ClgId=N.ClgId AND S.StudentId=NS.StudentId
                            where N.ClgId='" + SqlText(SchoolId) + "' and S.Contact_No='" + SqlText(Mobile) + "'";

            // The ORDER BY has to be appended after the WHERE clause. Together with TOP 100, it
            // keeps the 100 most recent sends rather than an arbitrary 100.
            IUD.Query = IUD.Query + " ORDER BY NS.sent_date desc";
            DataTable dt1 = IUD.FetchToDataBase();
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                MessageList R1 = new MessageList();
                R1.id = Convert.ToInt64(dt1.Rows[i]["id"].ToString().Trim());
                // The date, time and day all come from sent_date. For a send at 14:05 on a Monday,
                // the time is "02:05 PM" in a culture using those AM/PM markers, and the day is
                // "Monday" in English cultures.
                R1.date = Convert.ToDateTime(dt1.Rows[i]["sent_date"]).ToString("dd-MMM-yyyy").Trim();
                R1.time = Convert.ToDateTime(dt1.Rows[i]["sent_date"]).ToString("hh:mm tt").Trim();
                R1.day = Convert.ToDateTime(dt1.Rows[i]["sent_date"]).ToString("dddd").Trim();
                R1.message = dt1.Rows[i]["message"].ToString().Trim();
                R.Add(R1);
            }

            return R.ToArray();
        }

        /// <summary>
        /// Returns every student of a college (matched by ClgId) whose Contact_No equals the given
        /// mobile, with fee totals and profile fields, ordered by name. Fee figures are summed over
        /// the student's FEE_DETAILS_STUDENTS rows.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
    UriTemplate = "GetStudentList/SchoolId={SchoolId},Mobile={Mobile}")]
        public A_StudentFee[] GetStudentList(string SchoolId, string Mobile)
        {
            List<A_StudentFee> FS = new List<A_StudentFee>();
            // FTotal and FBAL_AMT are cast to float before summing, so rows of 1000 and 500 give
            // TotalFee 1500. A student with no fee rows still appears through the LEFT JOIN, but
            // the SUMs are NULL and map to "". Photo_url falls back to the no-image path when it
            // is NULL.
            IUD.Query = @"SELECT ISNULL(StudentGroupMaster.GroupCode,'0') GroupCode,Student.StudentId,Student.ScholarNo, Student.Student_name, Student.Fathers_Name,Student.Mother_Name,Student.Contact_No, Student.Roll_No, SUM(CAST(FEE_DETAILS_STUDENTS.FTotal AS float)) AS TotalFee, 
                          SUM(CAST(FEE_DETAILS_STUDENTS.FBAL_AMT AS float)) AS BalFee,ISNULL(Student.Photo_url, '/StudentPhoto/no-image.png') as StudentImage,MyVillage.VillName as Village,
                          MasterClass.Class_Name + '-' + MasterStream.Stre_Name as ClassName,Section.SectionName as SectionName,
                          Student.DateOfAdmission,Student.DOB,Student.Mobile,Student.AdharNo,
                          Student.Admission_No,Student.DeActivate,Student.Gender,Student.BloodGroup,Student.height,Student.weight,
                          Student.Address
                          FROM   Student 
                          LEFT OUTER JOIN StudentGroupMaster ON Student.StudentId=StudentGroupMaster.stuid AND Student.MCSID=StudentGroupMaster.MCSID
                          INNER JOIN tbl_college ON Student.ClgId = tbl_college.ClgId 
                          LEFT JOIN FEE_DETAILS_STUDENTS ON Student.StudentId = FEE_DETAILS_STUDENTS.StudentId
                          LEFT OUTER JOIN MyVillage ON Student.VillAutoID= MyVillage.VillAutoID
                          INNER JOIN Master_Class_Stream(NOLOCK) ON Student.MCSID = Master_Class_Stream.Class_Stre_Code 
                          INNER JOIN MasterClass(NOLOCK) ON Master_Class_Stream.Class_Code = MasterClass.Class_Code 
                          INNER JOIN Sectionmaster(NOLOCK) as Section ON Student.Section=Section.SectionID
                          INNER JOIN MasterStream(NOLOCK) ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code                          
                          WHERE tbl_college.ClgId = '" + SqlText(SchoolId) + "' AND(Student.Contact_No = '" + SqlText(Mobile) + "') ";

            // The GROUP BY mirrors every non-aggregated SELECT expression, including the ISNULL
            // photo expression. Any column added to the SELECT must be added here as well.
            IUD.Query = IUD.Query + " GROUP BY StudentGroupMaster.GroupCode,ISNULL(Student.Photo_url, '/StudentPhoto/no-image.png'),Student.StudentId,Student.ScholarNo, Student.Student_name, Student.Fathers_Name,Student.Mother_Name, Student.Contact_No, Student.Roll_No,MyVillage.VillName,(MasterClass.Class_Name + '-' + MasterStream.Stre_Name),Section.SectionName,Student.DateOfAdmission,Student.DOB,Student.Mobile,Student.AdharNo,Student.Admission_No,Student.DeActivate,Student.Gender,Student.BloodGroup,Student.height,Student.weight,Student.Address ORDER BY Student.Student_name";
            DataTable dt1 = IUD.FetchToDataBase();
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                A_StudentFee FS1 = new A_StudentFee();
                FS1.GroupCode = dt1.Rows[i]["GroupCode"].ToString().Trim();
                FS1.StudentId = dt1.Rows[i]["StudentId"].ToString().Trim();
                FS1.StudentName = dt1.Rows[i]["Student_name"].ToString().Trim();
                FS1.FatherName = dt1.Rows[i]["Fathers_Name"].ToString().Trim();
                FS1.MotherName = dt1.Rows[i]["Mother_Name"].ToString().Trim();
                FS1.Mobile = dt1.Rows[i]["Contact_No"].ToString().Trim();
                FS1.RollNo = dt1.Rows[i]["Roll_No"].ToString().Trim();
                FS1.TotalFee = dt1.Rows[i]["TotalFee"].ToString().Trim();
                FS1.BalFee = dt1.Rows[i]["BalFee"].ToString().Trim();
                FS1.Village = dt1.Rows[i]["Village"].ToString().Trim();
                FS1.ClassName = dt1.Rows[i]["ClassName"].ToString().Trim();
                FS1.SectionName = dt1.Rows[i]["SectionName"].ToString().Trim();
                FS1.ScholarNo = dt1.Rows[i]["ScholarNo"].ToString().Trim();
                // StudentImage is the stored path or the default image path, not image bytes.
                FS1.StudentImage = dt1.Rows[i]["StudentImage"].ToString().Trim();
                FS1.Mobile_2 = dt1.Rows[i]["Mobile"].ToString().Trim();
                FS1.Photo2 = "";
                // NULL dates give an empty string instead of throwing. Set dates are formatted
                // dd-MMM-yyyy.
                FS1.DOB = dt1.Rows[i]["DOB"] == DBNull.Value ? "" : Convert.ToDateTime(dt1.Rows[i]["DOB"]).ToString("dd-MMM-yyyy").Trim();
                FS1.AdharNo = dt1.Rows[i]["AdharNo"].ToString().Trim();
                // PenNo is filled from Admission_No, and Mobile_2 above comes from Student.Mobile,
                // not Contact_No.
                FS1.PenNo = dt1.Rows[i]["Admission_No"].ToString().Trim();
                FS1.DateOfAdmission = dt1.Rows[i]["DateOfAdmission"] == DBNull.Value ? "" : Convert.ToDateTime(dt1.Rows[i]["DateOfAdmission"]).ToString("dd-MMM-yyyy").Trim();
                FS1.DeActivate =  dt1.Rows[i]["DeActivate"].ToString().Trim();
                // A NULL column arrives as DBNull, whose ToString is "", so these fields end up ""
                // whichever branch runs.
                FS1.Gender = dt1.Rows[i]["Gender"] == null ? "" : dt1.Rows[i]["Gender"].ToString().Trim();
                FS1.BloodGroup = dt1.Rows[i]["BloodGroup"] == null ? "" : dt1.Rows[i]["BloodGroup"].ToString().Trim();
                FS1.height = dt1.Rows[i]["height"] == null ? "" : dt1.Rows[i]["height"].ToString().Trim();
                FS1.weight = dt1.Rows[i]["weight"] == null ? "" : dt1.Rows[i]["weight"].ToString().Trim();
                FS1.Address = dt1.Rows[i]["Address"].ToString().Trim();
                FS.Add(FS1);
            }

            // An unmatched mobile or school id gives an empty array.
            return FS.ToArray();
        }

        #endregion


    }
}
