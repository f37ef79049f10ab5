/*
 * Records a Parent-Teacher Association fee deposit sent from a mobile client and builds student
 * fee ledger tables. The endpoint works in a fixed order. It picks the next receipt number for the
 * college, inserts the deposit, and reads back the newest deposit joined to the student and
 * college. It then builds a message and either hands it to UpdateNotification and an SMS call, or
 * logs it as 'Spam'. BindImage and BindImage2 expand each fee head into one row per installment in
 * StudentRpt.studentfee, with received, adjusted and balance amounts, and sort the rows by fee
 * rank. Every query goes through the shared IUD object: the code sets Query, then calls
 * FetchToDataBase, Insert or Update, so each query string must be set immediately before its call.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;
using Newtonsoft.Json;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {

        /// <summary>
        /// Accepts a bare JSON body as A_StudentFeeMaster and always answers with a Sucessfully
        /// object. Status is "Success" or "Faild", and Message holds either a fixed text or the
        /// exception message.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "FeeDepositByMobPTA")]
        public Sucessfully FeeDepositByMobPTA(A_StudentFeeMaster FeeDepositMob)
        {
            // The HTTP request property comes from the current WCF operation context. These lines
            // run before the try block, so any exception here goes to the caller instead of being
            // returned in suc. Examples are a missing HTTP property or a Content-Length that
            // Convert.ToInt32 cannot parse.
            System.ServiceModel.Channels.MessageProperties prop = OperationContext.Current.IncomingMessageProperties;
            System.ServiceModel.Channels.HttpRequestMessageProperty httpRequest = prop[System.ServiceModel.Channels.HttpRequestMessageProperty.Name] as System.ServiceModel.Channels.HttpRequestMessageProperty;
            int count = httpRequest.Headers.Count;
            int contentLenth = Convert.ToInt32(httpRequest.Headers["Content-Length"]);
            Sucessfully suc = new Sucessfully();
            try
            {
                // Placeholder only; the receipt query below always overwrites it.
                string RecieptNo = "0";
                    // SqlNumber throws on null, empty or non-numeric input. A missing clgId,
                    // StudentId, DepAmt or deposit_by therefore ends in the outer catch with
                    // Status "Faild" and the parse error as Message, before anything is written.
                    string clgIdValue = SqlNumber(FeeDepositMob.clgId);
                    string studentIdValue = SqlNumber(FeeDepositMob.StudentId);
                    string depAmtValue = SqlNumber(FeeDepositMob.DepAmt);
                    string depositByValue = SqlNumber(FeeDepositMob.deposit_by);
                    // Receipt numbers are counted per college: the next number is the highest
                    // existing RecieptNo for this ClgID plus one. ISNULL makes the first receipt
                    // of a college 1. The read and the later INSERT are separate statements.
                    IUD.Query = "SELECT (Isnull(Max(RecieptNo),0)+1) AS ReciptNo FROM StudentPTAFeeDeposit WHERE  (ClgID = '" + clgIdValue + "')";
                    DataTable dtbl = IUD.FetchToDataBase();
                    try
                    {
                        // Pads the number to at least four digits. For example, 7 becomes "0007",
                        // while 12345 stays "12345".
                        RecieptNo = int.Parse(dtbl.Rows[0]["ReciptNo"].ToString()).ToString("0000");
                    }
                    catch (Exception)
                    {
                        // Used when the lookup returns no row, or when the value is not plain
                        // integer text (int.Parse rejects "5.00").
                        RecieptNo = "0001";
                    }


                    // Remark and deposit_by_roll are forced to text with + "", so null becomes an
                    // empty string. Their single quotes are doubled to stay inside the SQL
                    // literals. Remark is sent as an N'' Unicode literal, deposit_type is always
                    // 'CASH', and deposit_date is the database server's current time.
                    IUD.Query = @"INSERT INTO StudentPTAFeeDeposit(RecieptNo,clgId,StudentId,PTA_Fee,deposit_remark,deposit_type,deposit_date,deposit_by,deposit_by_roll)
                              VALUES(" + RecieptNo + "," + clgIdValue + "," + studentIdValue + "," + depAmtValue + ",N'" + (FeeDepositMob.Remark + "").Replace("'", "''") + "','CASH',GETDATE()," + depositByValue + ",'" + (FeeDepositMob.deposit_by_roll + "").Replace("'", "''") + "')";

                    // The deposit counts as stored only when Insert returns exactly 1. Any other
                    // value skips messaging and returns "Faild" with "Note Update".
                    int result = IUD.Insert();

                    if (result == 1)
                    {
                        DataTable Notitab = new DataTable();
                        // TOP 1 with ORDER BY PTA.id desc takes the student's deposit with the
                        // highest id, which is read as the one just inserted. The college data
                        // comes through the student's own ClgId, not through the clgId sent in the
                        // request.
                        IUD.Query = @"SELECT TOP 1 
                            tbl_college.ClgId as ClgId,
                            tbl_college.shortname as shortname,
                            tbl_college.clg_name as SchoolName,
                            tbl_college.clg_address as SchoolAddress,
                            tbl_college.clg_mobile as SchoolMobileNo,
                            tbl_college.clg_email as SchoolEmail,
                            PTA.StudentId as StudentId,
                            Student.Student_name as StudentName,
                            Student.Fathers_Name as FatherName,
                            Student.Roll_No as RollNo,
                            Student.Contact_No as Contact_No,                            
                            (Student.Address) as Address,
                            Student.MCSID,
                            PTA.RecieptNo as ReceiptNo,
                            PTA.deposit_date as ReceiptDate,
                            PTA.PTA_Fee as DepositAmount,
                            'Rs.'+cast(PTA.PTA_Fee as varchar(20))+'/- received from Mr. '+Student.Fathers_Name+', '+Student.Address+', in Parent-Teacher Association for school contribution/donation cash, thanks' as Remark
                            FROM StudentPTAFeeDeposit as PTA 
                            INNER JOIN Student ON PTA.StudentId = Student.StudentId 						 
                            INNER JOIN tbl_college(NOLOCK) ON Student.ClgId=tbl_college.ClgId
                            WHERE (Student.StudentId = " + studentIdValue + ") ORDER BY PTA.id desc";
                        DataTable dt = IUD.FetchToDataBase();
                        // With no joined row (for example, a StudentId with no Student record), no
                        // message is built or logged, but the response is still "Success".
                        if (dt.Rows.Count > 0)
                        {
                            string clgid = dt.Rows[0]["ClgId"].ToString().Trim();
                            string shortname = dt.Rows[0]["shortname"].ToString().Trim();
                            string StudentName = dt.Rows[0]["StudentName"].ToString().Trim();
                            string FatherName = dt.Rows[0]["FatherName"].ToString().Trim();
                            string mobile = dt.Rows[0]["Contact_No"].ToString().Trim();
                            string address = dt.Rows[0]["Address"].ToString().Trim();
                            string DepositAmount = dt.Rows[0]["DepositAmount"].ToString().Trim();
                            // Fixed at "0", so every message reports a pending amount of zero.
                            string TotalPending = "0";
                            string mcsid = dt.Rows[0]["MCSID"].ToString().Trim();
                            // The text carries the deposit amount, the pending amount, the student
                            // name, the address and the college short name, in that order.
                            string msg = "आपका धन्यवाद, आपके बच्चे की जमा धनराशी रु० " + DepositAmount + " शेष धनराशी रु० " + TotalPending + ", " + StudentName + ", ADD- " + address + ", . ESCHOOL Regard.-" + shortname;
                            // msg goes into the URL unescaped here. The SMS call below swaps in
                            // the escaped form, while the SmsSend log rows keep this raw URL.
                            string smsUrl = "http://amazesms.in/api/pushsms?user=demo_user&authkey=YOUR_AUTH_KEY&sender=SENDER&mobile=" + mobile + "&text=" + msg + "&entityid=YOUR_ENTITY_ID&templateid=YOUR_TEMPLATE_ID&rpt=1&type=1";
                            // Only a send_sms value of 1 tries delivery. Every other value,
                            // including 0, logs the message with status 'Spam' and sends nothing.
                            if (FeeDepositMob.send_sms == 1)
                            {
                                // Any exception in this branch is swallowed, whether from the
                                // switch lookup, UpdateNotification, the SMS call or the log
                                // insert. The deposit is already committed, so the caller still
                                // sees "Success".
                                try
                                {
                                    // A per-college switch row with SMSCODE '102' controls
                                    // delivery. With no row the branch does nothing, and only the
                                    // first row's Status is checked.
                                    IUD.Query = "SELECT SMSCODE, Status FROM SMSSendActive WHERE (SMSCODE = '102') And (clgid=" + clgid + ")";
                                    DataTable dtsend = IUD.FetchToDataBase();
                                    if (dtsend.Rows.Count > 0)
                                    {
                                        // ToUpper makes the check case-insensitive, so "True",
                                        // "true" and "TRUE" all enable sending.
                                        if (dtsend.Rows[0]["Status"].ToString().ToUpper() == "TRUE")
                                        {                                            
                                            if (!UpdateNotification(clgid, mcsid, FeeDepositMob.StudentId, mobile, msg)) //send sms if notification not saved
                                            {
                                                // The swap relies on the exact substring "&text=" +
                                                // msg + "&" in smsUrl. For example, a space in msg
                                                // becomes %20, and the Devanagari characters become
                                                // percent-encoded UTF-8 bytes.
                                                SMS objsms = new SMS(smsUrl.Replace("&text=" + msg + "&", "&text=" + Uri.EscapeDataString(msg) + "&"));
                                                // The log row stores the whole unescaped URL, not
                                                // just the message, with quotes doubled. Its Type is
                                                // 'AttendanceSendSMS' and its Status is 'Send'.
                                                IUD.Query = "INSERT INTO SmsSend (Type, MobileNo, Message, Status, clgid) VALUES ('AttendanceSendSMS','" + mobile + "',N'" + smsUrl.Replace("'", "''") + "','Send','" + clgid + "')";                                                
                                                IUD.Insert();
                                            }
                                        }
                                    }

                                }
                                catch (Exception) { }
                                finally { }
                            }
                            else
                            {
                                try
                                {
                                    // Logs the same URL with status 'Spam' so undelivered messages
                                    // are still recorded. A failure of this insert is ignored.
                                    IUD.Query = "INSERT INTO SmsSend (Type, MobileNo, Message, Status, clgid) VALUES ('AttendanceSendSMS','" + mobile + "',N'" + smsUrl.Replace("'", "''") + "','Spam','" + clgid + "')";
                                    IUD.Insert();
                                }
                                catch (Exception) { }
                                finally { }
                            }
                        }
                        // Success depends only on the deposit insert. It is reported whether or
                        // not a message was built, delivered or logged.
                        suc.Status = "Success";
                        suc.Message = "Update Successfully";
                        suc.Id = "";
                    }
                    else
                    {
                        // "Faild" and "Note Update" are the exact strings clients receive.
                        suc.Status = "Faild";
                        suc.Message = "Note Update";
                        suc.Id = "";
                    }
            }
            catch (Exception ex)
            {
                // Id is left at the value the Sucessfully constructor gives it, because only the
                // success and insert-failure paths assign it.
                suc.Status = "Faild";
                suc.Message = ex.Message;
            }
            finally { }
            return suc;
        }


        /// <summary>
        /// Replaced with a new StudentRpt on each BindImage call, so it holds the table from the
        /// most recent call only.
        /// </summary>
        StudentRpt ds;

        /// <summary>
        /// Builds the student's installment ledger for class fee_ClassID, sorts it by rank and
        /// passes it to CalculateAmount with the deposit and adjustment amounts. It returns 1 only
        /// when building and CalculateAmount both finish without an exception, and 0 otherwise.
        /// </summary>
        protected int BindImage(string fee_StudentId, string fee_ClassID, string fee_txtBal, string fee_txtDepAmt, string fee_txtAdjAmt, string Remark, string PaymentType)
        {
            int ret = 0;
            try
            {
                string StudentId = fee_StudentId;
                string CID = fee_ClassID;
                string ClgId = "";

                string strBal = fee_txtBal;
                string strDepAmt = fee_txtDepAmt;
                string strAdjAmt = fee_txtAdjAmt;
                ds = new StudentRpt();
                // Lets the finally block skip CalculateAmount when the ledger could not be built
                // completely.
                bool feeTableBuilt = true;
                try
                {


                    // FeeDetailsOrder maps each FeeCode and installment label to a FeeRank, which
                    // is used later to order the rows.
                    IUD.Query = "SELECT FeeDetailsOrder.* FROM FeeDetailsOrder ORDER BY FeeRank";
                    DataTable dtFeeOrder = IUD.FetchToDataBase();
                    // One row per fee head assigned to the student in this class, ordered by the
                    // numeric value of Rank. ISNULL turns a missing opening balance into 0, so the
                    // Fee_19 checks below always get a number.
                    IUD.Query = "SELECT Student.ScholarNo, Student.ClgId,Student.StudentId,FEE_STUDENT_MASTER.MCSID, CAST(isnull(Student.openingbalance,0) as int) as openbal, Student.Student_name, Student.Roll_No, Student.Fathers_Name, Student.Mother_Name,FEE_DETAILS_STUDENTS.FDID,FEE_STUDENT_MASTER.SWFID, FEE_STUDENT_MASTER.FEE_TOTAL, FEE_DETAILS_STUDENTS.Fee, FEE_DETAILS_STUDENTS.FTime, FEE_DETAILS_STUDENTS.FTotal, FEE_DETAILS_STUDENTS.FREC_AMT, FEE_DETAILS_STUDENTS.F_ADJ, FEE_DETAILS_STUDENTS.FBAL_AMT, Class_Wise_Fee_Structure.FeeCode, Class_Wise_Fee_Structure.FeeType, Class_Wise_Fee_Structure.Rank FROM FEE_DETAILS_STUDENTS INNER JOIN FEE_STUDENT_MASTER ON FEE_DETAILS_STUDENTS.SWFID = FEE_STUDENT_MASTER.SWFID INNER JOIN Student ON FEE_STUDENT_MASTER.StudentId = Student.StudentId INNER JOIN Class_Wise_Fee_Structure ON FEE_DETAILS_STUDENTS.FeeStrAutoId = Class_Wise_Fee_Structure.FeeStrAutoId  WHERE (FEE_STUDENT_MASTER.StudentId = " + SqlNumber(StudentId) + ") AND (FEE_STUDENT_MASTER.MCSID = '" + (CID + "").Replace("'", "''") + "')  ORDER BY CAST(Class_Wise_Fee_Structure.Rank AS int)";
                    DataTable dt = IUD.FetchToDataBase();

                    // The outer loop walks the fee heads. The inner loop turns a head with FTime
                    // installments into FTime separate ledger rows, and a head with FTime 0
                    // produces no row.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Both values reset for each fee head. The month shift and the running
                        // balance therefore never carry over from one head to the next.
                        int iAdd = 0;
                        double iBTotal = 0;

                        for (int k = 0; k < Convert.ToInt32(dt.Rows[i]["FTime"].ToString()); k++)
                        {
                            // April is the base month of the session. AddMonths(k) gives Apr, May,
                            // Jun for k = 0, 1, 2. Only the month name is used, so the year 1900
                            // does not matter.
                            DateTime SessionStart = Convert.ToDateTime("01-Apr-1900");
                            DataRow dr = ds.studentfee.NewRow();


                            dr["StudentId"] = StudentId;
                            // Overwritten on every row, so CalculateAmount receives the ClgId of
                            // the last row processed.
                            ClgId = dt.Rows[i]["ClgId"].ToString();
                            dr["ClassName"] = dt.Rows[i]["MCSID"].ToString();
                            dr["SWFID"] = dt.Rows[i]["SWFID"].ToString();
                            dr["FDID"] = dt.Rows[i]["FDID"].ToString();
                            dr["ScholarNo"] = dt.Rows[i]["ScholarNo"].ToString();
                            dr["Student_name"] = dt.Rows[i]["Student_name"].ToString();
                            dr["Roll_No"] = dt.Rows[i]["Roll_No"].ToString();
                            dr["FeeCode"] = dt.Rows[i]["FeeCode"].ToString();



                            // Heads paid once keep their plain FeeType. Multi-installment heads
                            // get a month or sequence suffix, which must match the labels used in
                            // Fee_DepositDetails and FeeDetailsOrder.
                            if (Convert.ToInt32(dt.Rows[i]["FTime"].ToString()) > 1)
                            {
                                // Fee_18 labels follow the student's active bus enrolment in this
                                // class, counting from its StartingDate. Without an active
                                // enrolment they fall back to the April-based months.
                                if (dt.Rows[i]["FeeCode"].ToString() == "Fee_18")
                                {
                                    IUD.Query = "SELECT BusHolders.MCSID, BusHolders.SourceLocation, BusHolders.StartingDate, Transportation.BusCharges FROM BusHolders INNER JOIN Transportation ON BusHolders.ClgId = Transportation.ClgId AND BusHolders.SourceLocation = Transportation.RouteID WHERE  (BusHolders.StudentId = " + dt.Rows[i]["StudentId"].ToString() + ") AND (BusHolders.MCSID = '" + (fee_ClassID + "").Replace("'", "''") + "') AND (BusHolders.Status = 1)";
                                    DataTable dtb = IUD.FetchToDataBase();
                                    if (dtb.Rows.Count > 0)
                                    {
                                        DateTime FeeMonth = Convert.ToDateTime(dtb.Rows[0]["StartingDate"].ToString());
                                        FeeMonth = FeeMonth.AddMonths(k);
                                        // Once an installment falls in June, iAdd stays 1 for the
                                        // rest of the head, so June is skipped. For a start of 1
                                        // Apr: k=0 is Apr, k=1 is May, k=2 lands in Jun and
                                        // becomes Jul, and k=3 becomes Aug.
                                        if (FeeMonth.Month == 6) iAdd = 1;
                                        dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + Convert.ToDateTime(dtb.Rows[0]["StartingDate"].ToString()).AddMonths(k + iAdd).ToString("MMM");
                                    }
                                    else dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + SessionStart.AddMonths(k).ToString("MMM");
                                }
                                else if (dt.Rows[i]["FeeCode"].ToString() == "Fee_03")
                                {
                                    dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + SessionStart.AddMonths(k).ToString("MMM");
                                }
                                else
                                {

                                    // Other multi-installment heads are numbered from 1, for
                                    // example FeeType-1 and FeeType-2.
                                    dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + (k + 1).ToString();
                                }
                            }
                            else
                            {
                                dr["FeeType"] = dt.Rows[i]["FeeType"].ToString();
                            }

                            dr["Fee"] = dt.Rows[i]["Fee"].ToString();
                            // Fee_19 keeps the head's fee and the student's opening balance in
                            // step. A zero balance is filled from a positive fee. Otherwise the
                            // stored balance overrides the fee, and the detail and master totals
                            // are rewritten to match.
                            if (dt.Rows[i]["FeeCode"].ToString() == "Fee_19")
                            {
                                if (Convert.ToDouble(dt.Rows[i]["openbal"].ToString()) == 0)
                                {
                                    if (Convert.ToDouble(dr["Fee"].ToString()) > 0)
                                    {
                                        IUD.Query = "UPDATE Student SET openingbalance ='" + dr["Fee"].ToString() + "' WHERE (StudentId = " + SqlNumber(StudentId) + ")";
                                        IUD.Update();
                                    }
                                }
                                else
                                {
                                    dr["Fee"] = dt.Rows[i]["openbal"].ToString();

                                    // Finds the student's Fee_19 detail row across all classes.
                                    // Only the first row returned is updated.
                                    IUD.Query = "SELECT FEE_DETAILS_STUDENTS.* FROM FEE_DETAILS_STUDENTS INNER JOIN Class_Wise_Fee_Structure ON FEE_DETAILS_STUDENTS.FeeStrAutoId = Class_Wise_Fee_Structure.FeeStrAutoId WHERE (FEE_DETAILS_STUDENTS.StudentId = " + SqlNumber(StudentId) + ") AND (Class_Wise_Fee_Structure.FeeCode = 'Fee_19')";
                                    DataTable dtob = IUD.FetchToDataBase();
                                    if (dtob.Rows.Count > 0)
                                    {
                                        // The second statement recalculates FEE_TOTAL as the sum
                                        // of FTotal over every detail row of the same SWFID, so
                                        // the master total includes the new opening balance.
                                        IUD.Query = @"UPDATE FEE_DETAILS_STUDENTS SET Fee =" + dt.Rows[i]["openbal"].ToString() + ", FTotal =" + dt.Rows[i]["openbal"].ToString() + ", FBAL_AMT = (FTotal - FREC_AMT -F_ADJ) WHERE (StudentId = " + SqlNumber(StudentId) + ") AND (FDID = " + dtob.Rows[0]["FDID"].ToString() + ");"
                                            + @" UPDATE FEE_STUDENT_MASTER SET FEE_STUDENT_MASTER.FEE_TOTAL = (SELECT SUM(CAST(FEE_DETAILS_STUDENTS.FTotal AS int)) AS Total FROM FEE_DETAILS_STUDENTS WHERE (FEE_DETAILS_STUDENTS.SWFID = " + dtob.Rows[0]["SWFID"].ToString() + "))  WHERE (FEE_STUDENT_MASTER.SWFID = " + dtob.Rows[0]["SWFID"].ToString() + "); ";
                                        IUD.Update();

                                    }
                                }
                            }

                            // Sums what has already been received and adjusted for this
                            // installment, matched on FDID, SWFID and the exact FeeType label
                            // built above, for example "Bus-May". ISNULL returns 0 when nothing
                            // has been paid.
                            IUD.Query = @"Select Isnull(Sum(convert(numeric(10,3), RecivedAmt)),0) AS Ramt,Isnull(Sum(convert(numeric(10,2), AdjAmt)),0) AS Aamt From Fee_DepositDetails  Where (FDID = " + dt.Rows[i]["FDID"].ToString() + ") AND(SWFID = " + dt.Rows[i]["SWFID"].ToString() + ") And FeeType='" + dr["FeeType"].ToString() + "'";
                            DataTable dtDeposit = IUD.FetchToDataBase();
                            if (dtDeposit.Rows.Count > 0)
                            {
                                // ToString("0") rounds to whole units, so a received amount of
                                // 249.6 is stored as "250".
                                dr["Rec"] = Convert.ToDouble(dtDeposit.Rows[0]["Ramt"].ToString()).ToString("0");
                                dr["Adj"] = Convert.ToDouble(dtDeposit.Rows[0]["Aamt"].ToString()).ToString("0");

                            }
                            else
                            {
                                dr["Rec"] = "0";
                                dr["Adj"] = "0";

                            }

                            // Balance is fee minus received plus adjusted. For example, 500 - (300
                            // + 50) = 150.
                            dr["Bal"] = Convert.ToDouble(dr["Fee"].ToString()) - (Convert.ToDouble(dr["Rec"].ToString()) + Convert.ToDouble(dr["Adj"].ToString()));
                            // A positive balance marks the installment as open (Status 1) and adds
                            // to the head's running BTotal. A zero or negative balance gives
                            // Status 0 and repeats the current total unchanged.
                            if (Convert.ToDouble(dr["Bal"].ToString()) > 0)
                            {
                                dr["Status"] = "1";
                                iBTotal = iBTotal + Convert.ToDouble(dr["Bal"].ToString());
                                dr["BTotal"] = iBTotal.ToString("0");
                            }
                            else
                            {
                                dr["Status"] = "0";
                                dr["BTotal"] = iBTotal.ToString("0");
                            }
                            // A linear search in which the first matching FeeCode and FeeType
                            // wins. A row with no match gets no Rank value.
                            for (int j = 0; j < dtFeeOrder.Rows.Count; j++)
                            {
                                if (dr["FeeCode"].ToString() == dtFeeOrder.Rows[j]["FeeCode"].ToString() && dr["FeeType"].ToString() == dtFeeOrder.Rows[j]["FeeType"].ToString())
                                {
                                    dr["Rank"] = dtFeeOrder.Rows[j]["FeeRank"].ToString();
                                    break;
                                }
                            }
                            ds.studentfee.Rows.Add(dr);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure discards the ledger, and ret stays 0. Opening-balance updates
                    // already written to the database stay in place.
                    feeTableBuilt = false;
                }
                finally
                {
                    if (feeTableBuilt)
                    {
                        // The Rank order decides the order in which CalculateAmount sees the
                        // installments.
                        DataView dv = new DataView(ds.studentfee);
                        dv.Sort = "Rank";
                        DataTable dtNew = dv.ToTable("studentfee");

                        // A throw here leaves the finally block, goes to the outer catch and
                        // leaves ret at 0.
                        CalculateAmount(dtNew, fee_txtDepAmt, fee_txtAdjAmt, ClgId, Remark, PaymentType);

                        ret = 1;
                    }
                }
            }
            catch (Exception) { }
            finally { }
            return ret;
        }
        /// <summary>
        /// Builds the same installment ledger for one student and class and returns it sorted by
        /// Rank, with an OB_Remark column. It differs from BindImage in four ways: there is no
        /// running BTotal, Rec and Adj are not rounded, the bus-month rule is different, and errors
        /// return the rows built so far instead of nothing.
        /// </summary>
        protected DataTable BindImage2(string studentid, string MCSID)
        {
            DataTable retval = new DataTable();
            StudentRpt ds2 = new StudentRpt();
            // The column is added to this local StudentRpt before any row is created, so every new
            // row has OB_Remark.
            ds2.studentfee.Columns.Add("OB_Remark");
            try
            {
                IUD.Query = "SELECT FeeDetailsOrder.* FROM FeeDetailsOrder ORDER BY FeeRank";
                DataTable dtFeeOrder = IUD.FetchToDataBase();

                IUD.Query = "SELECT Student.ScholarNo,Student.StudentId, CAST(Student.openingbalance as int) as openbal, Student.Student_name, Student.Roll_No, Student.Fathers_Name, Student.Mother_Name,FEE_DETAILS_STUDENTS.FDID,FEE_STUDENT_MASTER.SWFID, FEE_STUDENT_MASTER.FEE_TOTAL, FEE_DETAILS_STUDENTS.Fee, FEE_DETAILS_STUDENTS.FTime, FEE_DETAILS_STUDENTS.FTotal, FEE_DETAILS_STUDENTS.FREC_AMT, FEE_DETAILS_STUDENTS.F_ADJ, FEE_DETAILS_STUDENTS.FBAL_AMT, Class_Wise_Fee_Structure.FeeCode, Class_Wise_Fee_Structure.FeeType, Class_Wise_Fee_Structure.Rank,Student.OB_Remark FROM FEE_DETAILS_STUDENTS INNER JOIN FEE_STUDENT_MASTER ON FEE_DETAILS_STUDENTS.SWFID = FEE_STUDENT_MASTER.SWFID INNER JOIN Student ON FEE_STUDENT_MASTER.StudentId = Student.StudentId INNER JOIN Class_Wise_Fee_Structure ON FEE_DETAILS_STUDENTS.FeeStrAutoId = Class_Wise_Fee_Structure.FeeStrAutoId  WHERE (FEE_STUDENT_MASTER.StudentId = " + SqlNumber(studentid.ToString()) + ") AND (FEE_STUDENT_MASTER.MCSID = '" + MCSID.Replace("'", "''") + "')  ORDER BY CAST(Class_Wise_Fee_Structure.Rank AS int)";
                DataTable dt = IUD.FetchToDataBase();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int k = 0; k < Convert.ToInt32(dt.Rows[i]["FTime"].ToString()); k++)
                    {
                        DateTime SessionStart = Convert.ToDateTime("01-Apr-1900");
                        DataRow dr = ds2.studentfee.NewRow();
                        dr["SWFID"] = dt.Rows[i]["SWFID"].ToString();
                        dr["FDID"] = dt.Rows[i]["FDID"].ToString();
                        dr["ScholarNo"] = dt.Rows[i]["ScholarNo"].ToString();
                        dr["Student_name"] = dt.Rows[i]["Student_name"].ToString();
                        dr["Roll_No"] = dt.Rows[i]["Roll_No"].ToString();
                        dr["FeeCode"] = dt.Rows[i]["FeeCode"].ToString();
                        dr["OB_Remark"] = "";

                        if (Convert.ToInt32(dt.Rows[i]["FTime"].ToString()) > 1)
                        {
                            if (dt.Rows[i]["FeeCode"].ToString() == "Fee_18")
                            {
                                IUD.Query = "SELECT BusHolders.MCSID, BusHolders.SourceLocation, BusHolders.StartingDate, Transportation.BusCharges FROM BusHolders INNER JOIN Transportation ON BusHolders.ClgId = Transportation.ClgId AND BusHolders.SourceLocation = Transportation.RouteID WHERE (BusHolders.StudentId = " + dt.Rows[i]["StudentId"].ToString() + ") AND (BusHolders.MCSID = '" + MCSID.Replace("'", "''") + "') AND (BusHolders.Status = 1)";
                                DataTable dtb = IUD.FetchToDataBase();
                                if (dtb.Rows.Count > 0)
                                {
                                    DateTime FeeMonth = Convert.ToDateTime(dtb.Rows[0]["StartingDate"].ToString());
                                    FeeMonth = FeeMonth.AddMonths(k);
                                    // Installments from June onward, or in a later calendar year,
                                    // are shifted one month forward. For a start of 1 Apr, the
                                    // labels run Apr, May, then Jul for k=2 and Aug for k=3. For a
                                    // start in November, every installment is shifted, so k=0 is
                                    // labelled Dec.
                                    if (FeeMonth.Month >= 6 || FeeMonth.Year != Convert.ToDateTime(dtb.Rows[0]["StartingDate"].ToString()).Year)
                                    {
                                        dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + Convert.ToDateTime(dtb.Rows[0]["StartingDate"].ToString()).AddMonths(k + 1).ToString("MMM");
                                    }
                                    else
                                    {
                                        dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + Convert.ToDateTime(dtb.Rows[0]["StartingDate"].ToString()).AddMonths(k).ToString("MMM");
                                    }
                                }
                                else dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + SessionStart.AddMonths(k).ToString("MMM");
                            }
                            else if (dt.Rows[i]["FeeCode"].ToString() == "Fee_03")
                            {
                                dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + SessionStart.AddMonths(k).ToString("MMM");
                            }
                            else
                            {
                                dr["FeeType"] = dt.Rows[i]["FeeType"].ToString() + "-" + (k + 1).ToString();
                            }
                        }
                        else
                        {
                            dr["FeeType"] = dt.Rows[i]["FeeType"].ToString();
                        }

                        dr["Fee"] = dt.Rows[i]["Fee"].ToString();
                        if (dt.Rows[i]["FeeCode"].ToString() == "Fee_19")
                        {
                            // Only Fee_19 rows carry the student's opening-balance remark. All
                            // others keep the empty value set above.
                            dr["OB_Remark"] = dt.Rows[i]["OB_Remark"].ToString();
                            if (Convert.ToDouble(dt.Rows[i]["openbal"].ToString()) == 0)
                            {
                                if (Convert.ToDouble(dr["Fee"].ToString()) > 0)
                                {
                                    IUD.Query = "UPDATE Student SET openingbalance ='" + dr["Fee"].ToString() + "' WHERE (StudentId = " + SqlNumber(studentid) + ")";
                                    IUD.Update();
                                }
                            }
                            else
                            {
                                dr["Fee"] = dt.Rows[i]["openbal"].ToString();

                                IUD.Query = "SELECT FEE_DETAILS_STUDENTS.* FROM FEE_DETAILS_STUDENTS INNER JOIN Class_Wise_Fee_Structure ON FEE_DETAILS_STUDENTS.FeeStrAutoId = Class_Wise_Fee_Structure.FeeStrAutoId WHERE (FEE_DETAILS_STUDENTS.StudentId = " + SqlNumber(studentid) + ") AND (Class_Wise_Fee_Structure.FeeCode = 'Fee_19')";
                                DataTable dtob = IUD.FetchToDataBase();
                                if (dtob.Rows.Count > 0)
                                {
                                    IUD.Query = @"UPDATE FEE_DETAILS_STUDENTS SET Fee =" + dt.Rows[i]["openbal"].ToString() + ", FTotal =" + dt.Rows[i]["openbal"].ToString() + ", FBAL_AMT = (FTotal - FREC_AMT -F_ADJ) WHERE (StudentId = " + SqlNumber(studentid) + ") AND (FDID = " + dtob.Rows[0]["FDID"].ToString() + ");"
                                        + @" UPDATE FEE_STUDENT_MASTER SET FEE_STUDENT_MASTER.FEE_TOTAL = (SELECT SUM(CAST(FEE_DETAILS_STUDENTS.FTotal AS int)) AS Total FROM FEE_DETAILS_STUDENTS WHERE (FEE_DETAILS_STUDENTS.SWFID = " + dtob.Rows[0]["SWFID"].ToString() + "))  WHERE (FEE_STUDENT_MASTER.SWFID = " + dtob.Rows[0]["SWFID"].ToString() + "); ";
                                    IUD.Update();

                                }
                            }
                        }

                        IUD.Query = @"Select Isnull(Sum(convert(numeric(10,3), RecivedAmt)),0) AS Ramt,Isnull(Sum(convert(numeric(10,2), AdjAmt)),0) AS Aamt From Fee_DepositDetails  Where (FDID = " + dt.Rows[i]["FDID"].ToString() + ") AND (SWFID = " + dt.Rows[i]["SWFID"].ToString() + ") And FeeType='" + dr["FeeType"].ToString() + "'";
                        DataTable dtDeposit = IUD.FetchToDataBase();
                        if (dtDeposit.Rows.Count > 0)
                        {
                            // The sums are kept as returned, for example "300.000" from the
                            // numeric(10,3) cast, with no rounding.
                            dr["Rec"] = dtDeposit.Rows[0]["Ramt"].ToString();
                            dr["Adj"] = dtDeposit.Rows[0]["Aamt"].ToString();

                        }
                        else
                        {
                            dr["Rec"] = "0";
                            dr["Adj"] = "0";
                        }

                        dr["Bal"] = Convert.ToDouble(dr["Fee"].ToString()) - (Convert.ToDouble(dr["Rec"].ToString()) + Convert.ToDouble(dr["Adj"].ToString()));
                        // Only the open flag is set. This ledger keeps no running total.
                        if (Convert.ToDouble(dr["Bal"].ToString()) > 0)
                            dr["Status"] = "1";
                        else
                            dr["Status"] = "0";

                        for (int j = 0; j < dtFeeOrder.Rows.Count; j++)
                        {
                            if (dr["FeeCode"].ToString() == dtFeeOrder.Rows[j]["FeeCode"].ToString() && dr["FeeType"].ToString() == dtFeeOrder.Rows[j]["FeeType"].ToString())
                            {
                                dr["Rank"] = dtFeeOrder.Rows[j]["FeeRank"].ToString();
                                break;
                            }
                        }

                        ds2.studentfee.Rows.Add(dr);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The finally block always runs. After an error it returns the rows added so far,
                // sorted, and if no rows were added it returns an empty table with the studentfee
                // columns.
                DataView dv2 = new DataView(ds2.studentfee);
                dv2.Sort = "Rank";
                retval = dv2.ToTable("studentfee");
            }
            return retval;
        }

        /// <summary>
        /// Turns a value into invariant-culture number text for SQL. The result contains only an
        /// optional sign, digits and a decimal point. " 12.50 " becomes "12.50" because decimal
        /// keeps its scale, and "-3" becomes "-3". Null or empty input, thousands separators,
        /// exponents and currency symbols all make decimal.Parse throw a FormatException.
        /// </summary>
        private static string SqlNumber(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            decimal number = decimal.Parse(text, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            return number.ToString(CultureInfo.InvariantCulture);
        }



    }
}
