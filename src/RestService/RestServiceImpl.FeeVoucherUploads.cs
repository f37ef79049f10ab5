/*
 * Posts a student's fee deposit and serves two upload endpoints. CalculateAmount spreads a cash
 * amount and an adjustment over the rows of a fee DataTable, writes the receipt master and detail
 * rows, updates the student's fee totals, posts a ledger voucher and may queue an SMS. It draws on
 * the helpers below for the next voucher number, the deposit AutoID, the amount in words and SQL
 * quoting. Upload saves a raw request body to disk, and PostVideoUpload stores the posted file and
 * adds one UploadVideoByApp row for each class or section it targets. Most queries go through the
 * shared IUD object, so each IUD.Query assignment must come right before the FetchToDataBase or
 * Insert call that runs it.
 */
using System;
using System.Linq;
using System.ServiceModel.Web;
using System.IO;
using System.Data;

using System.Data.SqlClient;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        /// <summary>
        /// dtfee is changed in place: its BTotal, DepAdj and DepFee columns are filled, and its
        /// StudentId, SWFID, FDID, FeeType and ScholarNo columns are read. An empty table does
        /// nothing and writes no receipt. Errors during allocation are swallowed, but errors during
        /// the database posting are rethrown to the caller.
        /// </summary>
        protected void CalculateAmount(DataTable dtfee, string DepAmt, string DepAdjAmt, string ClgId, string Remark, string PaymentType)
        {
            // TotalAmt first sums the outstanding balances. It is later reused as the cap on cash
            // allocation.
            double TotalAmt = 0.0, BTotal = 0.0;

            if (dtfee.Rows.Count > 0)
            {
                string TotalBal, AmtInWord;
                for (int i = 0; i < dtfee.Rows.Count; i++)
                {
                    // Only rows whose Status is "1" take part in any step. Every other row is
                    // skipped in each loop below.
                    if (dtfee.Rows[i]["Status"].ToString() == "1")
                    {
                        try
                        {
                            if (Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()) > 0)
                            {
                                // BTotal is a running total of the rounded positive balances,
                                // stored on each row. For example, Bal 100.4 then 250.6 gives
                                // BTotal 100 and then 351.
                                BTotal = BTotal + Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()).ToString("0"));
                                dtfee.Rows[i]["BTotal"] = "" + BTotal.ToString("0");
                            }
                            // Balances are added here unrounded, and zero or negative balances are
                            // included. If a row's Bal does not convert, that row is skipped
                            // without any error.
                            TotalAmt = TotalAmt + Convert.ToDouble("" + dtfee.Rows[i]["Bal"].ToString());
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // TotalBal is the rounded total outstanding. It later becomes FEEAMOUNT and is the
                // base for the remaining balance.
                TotalBal = TotalAmt.ToString("0");
                AmtInWord = "";



                try
                {
                    // ChkAmt holds the adjustment still to spread. TotalAmt now caps the cash,
                    // ChkAmt2 holds the cash still to spread, and ChkVal counts the cash already
                    // placed. If either amount fails to convert, control goes to the catch, which
                    // zeroes every DepFee.
                    double ChkVal = 0, ChkAmt = Convert.ToDouble(DepAdjAmt); TotalAmt = Convert.ToDouble(DepAmt);
                    double ChkAmt2 = Convert.ToDouble(DepAmt);

                        // The words cover cash plus adjustment, rounded. For example, 600 + 100
                        // gives "SEVEN HUNDRED" followed by the rupees suffix.
                        AmtInWord = ConvertNumbertoWords(Convert.ToInt64((Convert.ToDouble(DepAmt) + Convert.ToDouble(DepAdjAmt)).ToString("0"))) + " RUPEES ONLY/-";
                    for (int i = 0; i < dtfee.Rows.Count; i++)
                    {
                        if (dtfee.Rows[i]["Status"].ToString() == "1")
                        {
                            try
                            {

                                // The adjustment is spread first, greedily, in row order. Each row
                                // takes either its whole balance or whatever adjustment is left.
                                if (ChkAmt > 0)
                                {
                                    if (Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()) <= ChkAmt)
                                    {
                                        dtfee.Rows[i]["DepAdj"] = dtfee.Rows[i]["Bal"].ToString();
                                        // The rounded balance is subtracted, so a fractional
                                        // balance can leave up to half a unit more or less for
                                        // later rows.
                                        ChkAmt = ChkAmt - Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()).ToString("0"));
                                    }
                                    else
                                    {
                                        dtfee.Rows[i]["DepAdj"] = ChkAmt.ToString();
                                        // Once the adjustment is used up, later rows keep whatever
                                        // DepAdj value they already had in the table.
                                        ChkAmt = ChkAmt - ChkAmt;
                                    }
                                }

                                   // Cash goes only to rows whose rounded balance minus DepAdj is
                                   // still positive. For example, with balances 500, 300 and 400,
                                   // adjustment 100, cash 600, and DepAdj starting at 0: row 1
                                   // gets DepAdj 100 and DepFee 400, row 2 gets DepFee 200, and
                                   // row 3 gets DepFee 0.
                                   if (ChkAmt2 > 0 && Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()).ToString("0")) - Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["DepAdj"].ToString()).ToString("0")) > 0)
                                {

                                    // The whole remaining balance is paid only if the running cash
                                    // total stays within the deposited amount.
                                    if ((ChkVal + ((Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()).ToString("0"))) - Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["DepAdj"].ToString()).ToString("0")))) <= TotalAmt)
                                    {
                                        ChkVal = ChkVal + ((Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()).ToString("0"))) - Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["DepAdj"].ToString()).ToString("0")));
                                        // ChkAmt2 is reduced by the unrounded difference, while
                                        // ChkVal and DepFee use rounded values.
                                        ChkAmt2 = ChkAmt2 - (Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()) - Convert.ToDouble(dtfee.Rows[i]["DepAdj"].ToString()));
                                        dtfee.Rows[i]["DepFee"] = "" + ((Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["Bal"].ToString()).ToString("0"))) - Convert.ToDouble("" + Convert.ToDouble(dtfee.Rows[i]["DepAdj"].ToString()).ToString("0")));
                                    }
                                    else
                                    {
                                        // The row that would go past the cap takes all the cash
                                        // still left, rounded. Rows after it get 0.
                                        if (ChkAmt2 > 0)
                                        {
                                            ChkVal = ChkVal + ChkAmt2;
                                            dtfee.Rows[i]["DepFee"] = "" + ChkAmt2.ToString("0");
                                            ChkAmt2 = ChkAmt2 - ChkAmt2;
                                        }
                                        else
                                        {
                                            dtfee.Rows[i]["DepFee"] = "0";
                                        }
                                    }

                                }

                                else
                                {
                                    dtfee.Rows[i]["DepFee"] = "0";
                                }

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // This runs when DepAmt or DepAdjAmt does not convert. It sets DepFee to "0"
                    // on every row, including rows whose Status is not "1", and leaves DepAdj as
                    // it was.
                    for (int i = 0; i < dtfee.Rows.Count; i++)
                    {
                        dtfee.Rows[i]["DepFee"] = "0";
                    }
                }

                finally
                {
                    // The finally means the receipt steps below run even after the allocation
                    // failed.
                    string DA = "0", DAdj = "0", TAmt = "0", RecNo = "0000";
                    try
                    {
                        DA = DepAmt;
                        DAdj = DepAdjAmt;
                        // TAmt is the balance left after this payment, used only in the SMS text.
                        // For example, TotalBal 1200, cash 600 and adjustment 100 give 500.
                        TAmt = (Convert.ToDouble(TotalBal) - Convert.ToDouble(DepAmt) - Convert.ToDouble(DepAdjAmt)).ToString("0");
                    }
                    catch (Exception)
                    {
                        TAmt = "0";
                    }
                    finally
                    {
                        try
                        {
                            // The next receipt number is counted separately for each college: the
                            // highest existing number plus one, or 1 when none exist.
                            IUD.Query = "SELECT (Isnull(Max(ReciptNo),0)+1) AS ReciptNo FROM FEE_DepositMaster WHERE  (ClgID = '" + SqlText(ClgId) + "')";
                            DataTable dt2 = IUD.FetchToDataBase();
                            try
                            {
                                // The number is padded to four digits, so 7 becomes "0007".
                                // Numbers of 10000 or more keep all their digits.
                                RecNo = int.Parse(dt2.Rows[0]["ReciptNo"].ToString()).ToString("0000");
                            }
                            catch (Exception)
                            {
                                // If the lookup result does not parse, "0001" is used.
                                RecNo = "0001";
                            }
                            finally
                            {
                            }

                            Int32 returnvalue = 0;
                            String returnvalue_receipt = "";

                            // Nothing is recorded when cash plus adjustment is zero or less. A
                            // conversion error here is rethrown by the outer catch.
                            if ((Convert.ToDouble(DepAmt) + Convert.ToDouble(DepAdjAmt)) > 0)
                            {
                                try
                                {
                                    double tot1 = 0, tot2 = 0, tots3 = 0;

                                    DataTable dtchk;

                                    for (int ir = 0; ir < dtfee.Rows.Count; ir++)
                                    {
                                        try
                                        {
                                            if (dtfee.Rows[ir]["Status"].ToString() == "1")
                                            {
                                                tot1 = tot1 + Convert.ToDouble(dtfee.Rows[ir]["DepFee"].ToString());
                                                tot2 = tot2 + Convert.ToDouble(dtfee.Rows[ir]["DepAdj"].ToString());
                                                tots3 = tots3 + Convert.ToDouble(dtfee.Rows[ir]["Bal"].ToString());
                                            }
                                        }
                                        catch
                                        {

                                        }
                                        finally
                                        {
                                        }
                                    }

                                    // Posting goes ahead only if the first row's StudentId has a
                                    // FEE_STUDENT_MASTER row. The SWFID written below still comes
                                    // from dtfee, not from this lookup.
                                    IUD.Query = "SELECT SWFID FROM FEE_STUDENT_MASTER WHERE STUDENTID=" + dtfee.Rows[0]["StudentId"].ToString();
                                    dtchk = IUD.FetchToDataBase();

                                    if (dtchk.Rows.Count > 0)
                                    {
                                        double BAmt = 0.0;
                                        // This is the same remaining balance as TAmt but left
                                        // unrounded. The Replace removes a "Balance Fee = " prefix
                                        // if one is present.
                                        BAmt = Convert.ToDouble(TotalBal.Replace("Balance Fee = ", "").Trim()) - Convert.ToDouble(DepAmt.Trim()) - Convert.ToDouble(DepAdjAmt.Trim());
                                        // The master row stores TotalBal as FEEAMOUNT, the cash as
                                        // PAYAMOUNT and the adjustment as Adjment. DATE is written
                                        // as day-month-year text, and RECTIMESTAMP uses the server
                                        // clock.
                                        IUD.Query = "INSERT INTO FEE_DEPOSITMASTER (RECIPTNO,STUDENTID,SWFID,FEEAMOUNT,PAYAMOUNT,AMTINWORD,DATE,RECTIMESTAMP ,CLGID,BALAMOUNT,Remark,Adjment,PaymentType) " +
                                                                        "  VALUES('" + RecNo + "'," + dtfee.Rows[0]["StudentId"].ToString() + "," + dtfee.Rows[0]["SWFID"].ToString() + "," + TotalBal.Replace("Balance Fee = ", "").Trim() +
                                                                        "," + DA + ",'" + AmtInWord + "','" + DateTime.Now.ToString("dd-MMM-yyyy") + "',GETDATE(),'" + SqlText(ClgId) + "'," + BAmt.ToString() + ",'" + SqlText(Remark) + "','" + SqlText(DAdj) + "','" + SqlText(PaymentType) + "')";
                                        IUD.Insert();

                                        // The new master row is read back by receipt number and
                                        // college before any detail rows are written.
                                        DataTable dtdeposit = FetchWithParameters("SELECT SWFID FROM FEE_DEPOSITMASTER WHERE RECIPTNO=" + RecNo + " And ClgID = @ClgId", QueryParameter("@ClgId", ClgId));


                                        if (dtdeposit.Rows.Count <= 0)
                                        {
                                            // If the read-back finds no row, the same filter is
                                            // deleted and no detail rows are written.
                                            ExecuteWithParameters("DELETE FROM FEE_DEPOSITMASTER WHERE RECIPTNO=" + RecNo + " And ClgID = @ClgId", QueryParameter("@ClgId", ClgId));
                                        }
                                        else
                                        {

                                            for (int ii = 0; ii < dtfee.Rows.Count; ii++)
                                            {
                                                // Detail rows are written only for rows that got
                                                // cash or adjustment in this payment.
                                                if (dtfee.Rows[ii]["Status"].ToString() == "1" && (Convert.ToDouble(dtfee.Rows[ii]["DepFee"].ToString()) + Convert.ToDouble(dtfee.Rows[ii]["DepAdj"].ToString())) > 0)
                                                {
                                                    // The statements in this batch run in order. The
                                                    // detail insert comes first. FTotal is then
                                                    // recomputed and the received and adjusted amounts
                                                    // are added. FBAL_AMT is recomputed next and must
                                                    // come after that update, because it reads the new
                                                    // values. Last, the student's FEE_TOTAL is refreshed
                                                    // as the sum of FTotal.
                                                    IUD.Query = "INSERT INTO FEE_DEPOSITDETAILS (RECIPTNO,FDID,SWFID,RECIVEDAMT,ADJAMT,BALAMT,CLGID,FeeType)" +
                                                               "VALUES('" + RecNo + "'," + dtfee.Rows[ii]["FDID"].ToString() + "," +
                                                               dtfee.Rows[ii]["SWFID"].ToString() + "," +
                                                           "" + dtfee.Rows[ii]["DepFee"].ToString() + "," + dtfee.Rows[ii]["DepAdj"].ToString() + ",'" + (Convert.ToDouble(dtfee.Rows[ii]["Bal"].ToString()) - (Convert.ToDouble(dtfee.Rows[ii]["DepFee"].ToString()) + Convert.ToDouble(dtfee.Rows[ii]["DepAdj"].ToString()))) + "',@ClgId,'" + dtfee.Rows[ii]["FeeType"].ToString() + "');" +
                                                           "  UPDATE FEE_DETAILS_STUDENTS SET FTotal=(Fee * FTime), FREC_AMT=FREC_AMT+" + dtfee.Rows[ii]["DepFee"].ToString() + ",F_ADJ=F_ADJ+" + dtfee.Rows[ii]["DepAdj"].ToString() + " WHERE FDID=" + dtfee.Rows[ii]["FDID"].ToString() + " AND SWFID=" + dtfee.Rows[ii]["SWFID"].ToString() + ";" +
                                                           "  UPDATE FEE_DETAILS_STUDENTS SET FBAL_AMT=FTOTAL-(FREC_AMT+F_ADJ) WHERE FDID=" + dtfee.Rows[ii]["FDID"].ToString() + " AND SWFID=" + dtfee.Rows[ii]["SWFID"].ToString() + ";" +
                                                           "  UPDATE FEE_STUDENT_MASTER SET FEE_STUDENT_MASTER.FEE_TOTAL = (SELECT SUM(CAST(FEE_DETAILS_STUDENTS.FTotal AS int)) AS Total FROM FEE_DETAILS_STUDENTS WHERE (FEE_DETAILS_STUDENTS.SWFID = " + dtfee.Rows[ii]["SWFID"].ToString() + ")) WHERE (FEE_STUDENT_MASTER.SWFID = " + dtfee.Rows[ii]["SWFID"].ToString() + "); ";
                                                    // @ClgId is the one bound parameter in the batch. It
                                                    // fills the CLGID value of the detail row.
                                                    ExecuteWithParameters(IUD.Query, QueryParameter("@ClgId", ClgId));
                                                }
                                            }


                                        }

                                        //////////////////////////   Start FEE transaction insert in Ledger

                                        LedgerVoucher ledgerVoucher = new LedgerVoucher();
                                        // The ledger step runs whichever detail branch was taken.
                                        // Get_DepositMaster_AutoID throws when no AutoID row comes
                                        // back, and that error is rethrown out of CalculateAmount.
                                        string feeAutSrNo = Get_DepositMaster_AutoID(RecNo, ClgId);
                                        string vouNum = Get_MaxVoucher_Number(ClgId);
                                        int Clgid = Convert.ToInt32(ClgId);
                                        int sudent = Convert.ToInt32(dtfee.Rows[0]["StudentId"].ToString());
                                        // The voucher amount is the cash DA converted to float.
                                        // The adjustment is not passed, and the remaining
                                        // arguments are fixed values.
                                        String isInsert = ledgerVoucher.VoucherInsertByStudentFee(Clgid, dtfee.Rows[0]["ScholarNo"].ToString(), sudent, Convert.ToInt32(feeAutSrNo), Convert.ToInt32(vouNum), DateTime.Now, Convert.ToSingle(DA), 1, "cash", true, "0", "", "", "", "", "", "", 0, "", "", 0);
                                        /////////////////////    End FEE transaction insert in Ledger

                                        //--------------------Smg Send On Payment--------------
                                        if (isInsert.ToString() == "1")
                                        {
                                            // The SMS step runs only when the ledger insert
                                            // returns "1". This query gathers the student, father,
                                            // village, class and college details for the text.
                                            IUD.Query = "SELECT MasterClass.Class_Name, " +
                                                                           "Student.Student_name, Student.Contact_No, Student.Fathers_Name, " +
                                                                           "MyVillage.VillName  ," +
                                                                           "tbl_college.Clg_Name+' '+tbl_college.Clg_Address As CName, Student.StudentId FROM         MasterClass INNER JOIN " +
                                                                           "Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code INNER JOIN " +
                                                                           "MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code INNER JOIN " +
                                                                           "Student ON Master_Class_Stream.Class_Stre_Code = Student.MCSID INNER JOIN " +
                                                                           "MyVillage ON Student.VillAutoID = MyVillage.VillAutoID INNER JOIN " +
                                                                           "tbl_college ON Student.ClgId = tbl_college.ClgId " +
                                                                           "WHERE (Student.StudentId = " + dtfee.Rows[0]["StudentId"].ToString() + ")";
                                            DataTable dtr = IUD.FetchToDataBase();
                                            if (dtr.Rows.Count > 0)
                                            {
                                                // A message is built only when the stored contact
                                                // number has exactly 10 characters.
                                                if (dtr.Rows[0]["Contact_No"].ToString() != String.Empty && dtr.Rows[0]["Contact_No"].ToString().Length == 10)
                                                {
                                                    string msg = "";
                                                    // The text states the cash, the adjustment only when
                                                    // it is above zero, and the remaining TAmt, followed
                                                    // by the student and father names, village, class,
                                                    // and college name with address.
                                                    msg = "आपका धन्यवाद, \r\n आपके बच्चे की जमा धनराशी रु० " + DA + " " + (Convert.ToDouble(DAdj) > 0 ? "छूट धनराशी रु० " + DAdj + " " : "") + "शेष धनराशी रु० " + TAmt + " " + dtr.Rows[0]["Student_name"].ToString() + " S/O " + dtr.Rows[0]["Fathers_Name"].ToString() + ", ADD- " + dtr.Rows[0]["VillName"].ToString() + " " + dtr.Rows[0]["Class_Name"].ToString() + "\r\nRegard. " + dtr.Rows[0]["CName"].ToString();

                                                    try
                                                    {
                                                        // Sending is switched on by an SMSSendActive row
                                                        // with code 104 whose Status reads TRUE in any
                                                        // letter case.
                                                        IUD.Query = "SELECT SMSCODE, Status FROM SMSSendActive WHERE (SMSCODE = '104')";

                                                        DataTable dtchecksms = IUD.FetchToDataBase();
                                                        if (dtchecksms.Rows.Count > 0)
                                                        {
                                                            if (dtchecksms.Rows[0]["Status"].ToString().ToUpper() == "TRUE")
                                                            {
                                                                // The N prefix keeps the non-Latin message as
                                                                // Unicode. The row is queued with Status 'Send', and
                                                                // then an SMS object is built with the same number
                                                                // and text. Any error in this block is swallowed, so
                                                                // it cannot undo the receipt.
                                                                IUD.Query = "INSERT INTO SmsSend (Type, MobileNo, Message, Status, clgid) VALUES ('StudenSendSMS','" + SqlText(dtr.Rows[0]["Contact_No"].ToString()) + "',N'" + SqlText(msg) + "','Send','" + SqlText(ClgId) + "')";
                                                                IUD.Insert();
                                                                SMS obj = new SMS(dtr.Rows[0]["Contact_No"].ToString(), msg, ClgId);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                    }
                                                    finally
                                                    {
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    returnvalue = 0;
                                    // Errors in the posting block are rethrown to the caller after
                                    // the rows already written.
                                    throw;
                                }
                                finally
                                {

                                }
                            }
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls a stored procedure with the college id as an int and returns the MaxVouchNum
        /// column of its first row as text.
        /// </summary>
        private String Get_MaxVoucher_Number(string clgid)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("SP_E_LedgerTrans_MaxVouchNum_ByClgIDSession", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@clgid", Convert.ToInt32(clgid));
                    SqlDataAdapter adp = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    adp.Fill(dt);
                    String maxnum = dt.Rows[0]["MaxVouchNum"].ToString();
                    // A NULL result turns into an empty string when converted to text, and that
                    // empty string is mapped to "1".
                    if (maxnum.ToString() == "")
                    {
                        return "1";
                    }
                    else
                    {
                        return maxnum;
                    }
                }
            }
            catch (Exception)
            {
                // Any error gives "1": a bad clgid, an empty result or a database failure.
                return "1";
            }
        }

        /// <summary>
        /// Looks up the AutoID of the deposit master row for a receipt number and college, using
        /// the "SelectAutoID" action of the stored procedure.
        /// </summary>
        private String Get_DepositMaster_AutoID(string DepAutRecNo, string clgid)
        {
            using (SqlCommand cmd = new SqlCommand("SP_Fee_DepositMaster_GetAutoIDByClgIDSessionReciptNo", con))
            {

                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Action", "SelectAutoID");
                string DARecNo = DepAutRecNo;
                cmd.Parameters.AddWithValue("@clgid", Convert.ToInt32(clgid));
                cmd.Parameters.AddWithValue("@reciptno", DepAutRecNo);

                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                adp.Fill(dt);

                // There is no error handling here, so an empty result throws
                // IndexOutOfRangeException to the caller.
                return dt.Rows[0]["AutoID"].ToString();
            }
        }

        /// <summary>
        /// Spells a whole number in capitals using lakh, thousand and hundred groups, each group
        /// spelled by a recursive call. For example, 123456 gives "ONE LAKES TWENTY THREE THOUSAND
        /// FOUR HUNDRED AND FIFTY SIX".
        /// </summary>
        public String ConvertNumbertoWords(long number)
        {
            if (number == 0)
                return "ZERO";

            // A negative input gets a lower-case "minus " prefix. long.MinValue makes Math.Abs
            // throw OverflowException.
            if (number < 0)
                return "minus " + ConvertNumbertoWords(Math.Abs(number));

            string words = "";
            if ((number / 100000) > 0)
            {
                // There is no higher group, so a lakh count of 100 or more is itself spelled with
                // HUNDRED and THOUSAND.
                words = words + ConvertNumbertoWords(number / 100000) + " LAKES ";
                number %= 100000;
            }
            if ((number / 1000) > 0)
            {
                words = words + ConvertNumbertoWords(number / 1000) + " THOUSAND ";
                number %= 1000;
            }
            if ((number / 100) > 0)
            {
                words = words + ConvertNumbertoWords(number / 100) + " HUNDRED ";
                number %= 100;
            }
            if (number > 0)
            {
                // "AND" is added only when a higher group came before. So 56 gives "FIFTY SIX",
                // and 156 gives "ONE HUNDRED AND FIFTY SIX".
                if (words != "")
                    words += "AND ";

                var unitsMap = new[] {"ZERO", "ONE", "TWO", "THREE", "FOUR", "FIVE", "SIX", "SEVEN", "EIGHT", "NINE", "TEN",
                "ELEVEN", "TWELVE", "THIRTEEN", "FOURTEEN", "FIFTEEN", "SIXTEEN", "SEVENTEEN", "EIGHTEEN", "NINETEEN"};

                var tensMap = new[] { "ZERO", "TEN", "TWENTY", "THIRTY", "FORTY", "FIFTY", "SIXTY", "SEVENTY", "EIGHTY", "NINETY" };

                // Numbers below 20 come straight from unitsMap. Index 0 of either map is never
                // used here, because number is above zero.
                if (number < 20)
                    words += unitsMap[number];
                else
                {
                    words += tensMap[number / 10];
                    if ((number % 10) > 0)
                        words += " " + unitsMap[number % 10];
                }
            }
            // When the last group is zero, a trailing space is left, so 1000 gives "ONE THOUSAND
            // ".
            return words;
        }

        /// <summary>
        /// Doubles each single quote so the value stays one literal inside the quotes the callers
        /// place around it. For example, it's becomes it''s. Null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Checks that the text parses as an invariant-culture float and throws FormatException if
        /// it does not. The original text is returned unchanged, so "1e3" goes into the SQL as
        /// "1e3". Callers use it where a number sits unquoted in the SQL.
        /// </summary>
        private static string SqlNumber(string value)
        {
            double number;
            if (!double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                throw new FormatException("Invalid numeric value.");
            return value;
        }

        /// <summary>
        /// Takes the raw request body as a stream, because the body style is Bare, and returns the
        /// stored path and byte count as JSON.
        /// </summary>
        [WebInvoke(Method = "POST",
                UriTemplate = "Upload/",
                BodyStyle = WebMessageBodyStyle.Bare,
                ResponseFormat = WebMessageFormat.Json)]
        public UploadedFile Upload(Stream Uploading)
        {
            UploadedFile uploadedFile = new UploadedFile();
            // The body is first copied to a temp file with a GUID name.
            uploadedFile.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            int length = 0;
            // The stream is read in chunks of up to 650000 bytes until Read returns 0. length
            // counts the bytes written.
            var buffer = new byte[650000];
            using (FileStream writer = new FileStream(uploadedFile.FilePath, FileMode.Create))
            {
                int readCount;
                while ((readCount = Uploading.Read(buffer, 0, buffer.Length)) != 0)
                {
                    writer.Write(buffer, 0, readCount);
                    length += readCount;
                }
            }

            uploadedFile.FileLength = length.ToString();

            // The final name joins a timestamp to the second, a new GUID and the Ext of the new
            // UploadedFile, so two uploads in the same second still get different names.
            string path = @"C:/FinalFile/WellaToService/UploadFile/img_" + DateTime.Now.ToString("ddMMMyyyyHHmmss") + "_" + Guid.NewGuid().ToString() + "." + uploadedFile.Ext;

            // An existing file is overwritten. FilePath is then replaced with the final location.
            File.Copy(uploadedFile.FilePath, path, true);

            uploadedFile.FilePath = path;
            uploadedFile.Status = "Success";
            return uploadedFile;
        }


        /// <summary>
        /// The file arrives as the request stream, and its details come from request headers. The
        /// method returns true once the metadata rows are inserted, and false on any error or a bad
        /// file name.
        /// </summary>
        [WebInvoke(Method = "POST",
          UriTemplate = "PostVideoUpload",
              BodyStyle = WebMessageBodyStyle.Wrapped,
            ResponseFormat = WebMessageFormat.Json,
             RequestFormat = WebMessageFormat.Json)]
        public bool PostVideoUpload(Stream stream)
        {
            var req = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest;

            String VERSION = "";
            String USER_ID = "";
            String PHONE_NO = "";
            String PASSWORD = "";
            String User_Agent = "";
            String SchoolId = "";
            String ClassID = "";
            String Section = "";
            String Subject = "";
            String VHWDate = "";
            String Title = "";
            String FileEXT = "";
            String Hyperlink = "";

            var headers = req.Headers;
            try
            {
                // A missing header reads as null. The Trim and Contains calls on Title, Hyperlink
                // and FEXT then throw, the catch swallows it, and fields not yet read stay "".
                VERSION = headers["VERSION"];
                USER_ID = headers["USER_ID"];
                PHONE_NO = headers["PHONE_NO"];
                PASSWORD = headers["PASSWORD"];
                User_Agent = headers["User-Agent"];
                SchoolId = headers["SchoolId"];
                ClassID = headers["ClassID"];
                Section = headers["Section"];
                Subject = headers["Subject"];
                VHWDate = headers["VHWDate"];
                // Each run of two spaces is removed entirely, so "a  b" becomes "ab". Newlines are
                // also removed.
                Title = headers["Title"].Trim().Replace("  ", "").Replace("\n\r", "").Replace("\n", "");
                Hyperlink = headers["Hyperlink"].Trim().Replace("  ", "").Replace("\n\r", "").Replace("\n", "");

                // The extension is given a leading dot when it lacks one, so "mp4" becomes ".mp4".
                if (headers["FEXT"].Contains("."))
                    FileEXT = headers["FEXT"];
                else
                    FileEXT = "." + headers["FEXT"];

               
                // A 10-character SchoolId is taken as an employee user name and replaced by that
                // college's code when a match is found.
                if (SchoolId.Length == 10)
                {
                    IUD.Query = "SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = '" + SqlText(SchoolId) + "')";
                    DataTable dtclgcode = IUD.FetchToDataBase();
                    if (dtclgcode.Rows.Count > 0)
                    {
                        SchoolId = dtclgcode.Rows[0]["Clg_Code"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
            }


            try
            {
                string guid = Guid.NewGuid().ToString();
                string uploadFileName = SchoolId + "_" + guid + FileEXT;
                // The name must be a bare file name with no path separators or invalid characters.
                // Otherwise the method returns false before anything is stored.
                if (uploadFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Path.GetFileName(uploadFileName) != uploadFileName)
                {
                    return false;
                }
                if (FileEXT != "")
                {
                    // The stream is handed to MultipartParser only when an extension was supplied.
                    MultipartParser p = new MultipartParser(stream, uploadFileName);
                }

                string pathpermanent = @"C:\Solnora Com\eduindialogin\UploadVideoByApp/";
                if (!Directory.Exists(pathpermanent))
                {
                    Directory.CreateDirectory(pathpermanent);
                }

                string FileName = "";
                string FileExtension = FileEXT;
                string PathOriginalFileName = pathpermanent + SchoolId + "_" + guid + FileExtension;
                FileName = SchoolId + "_" + guid + FileExtension;

                string Visibility = "False"; //   Visibility False for Bypass
                // Visibility becomes "True" when the college has a VHWByPass row set to True.
                IUD.Query = "SELECT VHWByPass FROM MobileByHomeWork WHERE (ClgId = " + GetSchoolID(SchoolId).ToString() + ") And (VHWByPass ='True')";
                DataTable dtbypass = IUD.FetchToDataBase();
                if (dtbypass.Rows.Count > 0)
                    Visibility = "True";
                // A Section of "0" with a single class means every section. One row is inserted
                // for each distinct section that has students in that class.
                if (Section.ToString() == "0" && !Section.Contains("::") && !ClassID.Contains("::"))
                {
                    IUD.Query = "SELECT DISTINCT Section.SectionName, Section.SectionID FROM  tbl_college INNER JOIN Student ON tbl_college.ClgId = Student.ClgId INNER JOIN  Section ON Student.MCSID = Section.MCSID AND Student.Section = Section.SectionID WHERE (tbl_college.Clg_Code = '" + SqlText(SchoolId) + "') AND (Student.MCSID = '" + SqlText(ClassID) + "')";
                    DataTable dtFor = IUD.FetchToDataBase();

                    for (int i = 0; i < dtFor.Rows.Count; i++)
                    {
                        IUD.Query = "INSERT INTO UploadVideoByApp " +
                                            "(SchoolId, ClassID, Section, Subject, VHWDate, Title," +
                                            "Hyperlink, FileName, FileEXT, VERSION, USER_ID, PHONE_NO, PASSWORD, User_Agent,Visibility) " +
                                            "VALUES ('" + SqlText(SchoolId) + "','" + SqlText(ClassID) + "'," + dtFor.Rows[i]["SectionID"].ToString() + ",'" + SqlText(Subject) + "','" +
                                            Convert.ToDateTime(VHWDate).ToString("dd-MMM-yyyy") + "','" + SqlText(Title) + "','" + SqlText(Hyperlink) + "','" + SqlText(FileName) + "','" + SqlText(FileEXT) + "','" + SqlText(VERSION) + "'," +
                                            "'" + SqlText(USER_ID) + "','" + SqlText(PHONE_NO) + "','" + SqlText(PASSWORD) + "','" + SqlText(User_Agent) + "','" + Visibility + "')";
                        IUD.Insert();
                    }
                }
                else if (Section.Contains("::") && !ClassID.Contains("::")) /// Added for Delevert to All Selected Section on 22-May-2017, Second Point
                {
                    // A list of several sections adds one row per section. For example, "3::5::7"
                    // becomes "3:5:7" and then 3, 5 and 7. Each entry must pass SqlNumber.
                    String[] Arr = Section.Replace("::", ":").Split(':');

                    for (int i = 0; i < Arr.Length; i++)
                    {
                        IUD.Query = "INSERT INTO UploadVideoByApp " +
                                           "(SchoolId, ClassID, Section, Subject, VHWDate, Title," +
                                           "Hyperlink, FileName, FileEXT, VERSION, USER_ID, PHONE_NO, PASSWORD, User_Agent,Visibility) " +
                                           "VALUES ('" + SqlText(SchoolId) + "','" + SqlText(ClassID) + "'," + SqlNumber(Arr[i]) + ",'" + SqlText(Subject) + "','" +
                                           Convert.ToDateTime(VHWDate).ToString("dd-MMM-yyyy") + "','" + SqlText(Title) + "','" + SqlText(Hyperlink) + "','" + SqlText(FileName) + "','" + SqlText(FileEXT) + "','" + SqlText(VERSION) + "'," +
                                           "'" + SqlText(USER_ID) + "','" + SqlText(PHONE_NO) + "','" + SqlText(PASSWORD) + "','" + SqlText(User_Agent) + "','" + Visibility + "')";
                        IUD.Insert();
                    }
                }
                else if (ClassID.Contains("::")) /// Added for Delevert to All Selected Section on 29-May-2017, Second Point   ClassID Multiple
                {
                    // Several classes are joined into a quoted IN list, so "12::15" becomes
                    // '12','15'.
                    String[] Arrclass = ClassID.Replace("::", ",").Split(',');
                    for (int s = 0; s < Arrclass.Length; s++)
                    {
                        if (s == 0)
                            ClassID = "'" + SqlText(Arrclass[s]) + "'";
                        else
                            ClassID = ClassID + ",'" + SqlText(Arrclass[s]) + "'";
                    }
                    // Sections are joined into a numeric IN list, each checked by SqlNumber.
                    String[] ArrSection = Section.Replace("::", ",").Split(',');
                    for (int s = 0; s < ArrSection.Length; s++)
                    {
                        if (s == 0)
                            Section = SqlNumber(ArrSection[s]);
                        else
                            Section = Section + "," + SqlNumber(ArrSection[s]);
                    }


                    IUD.Query = "SELECT DISTINCT Student.MCSID, Section.SectionID, SubjectInfo.SubjectId, SubjectInfo.Sub_Code " +
                                "FROM         MasterClass INNER JOIN " +
                                 "Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code INNER JOIN " +
                                 "MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code INNER JOIN " +
                                 "tbl_college INNER JOIN " +
                                 "Student ON tbl_college.ClgId = Student.ClgId INNER JOIN " +
                                 "Section ON Student.MCSID = Section.MCSID AND Student.Section = Section.SectionID ON Master_Class_Stream.Class_Stre_Code = Student.MCSID INNER JOIN " +
                                 "SubjectInfo ON Student.MCSID = SubjectInfo.MCSID AND Student.ClgId = SubjectInfo.ClgId " +
                                 "WHERE  (tbl_college.Clg_Code = '" + SqlText(SchoolId) + "') AND (Student.MCSID IN (" + ClassID + ")) AND (SubjectInfo.Sub_Code = '" + SqlText(Subject) + "')";

                    // A Section of "0" leaves out the section filter, so every matching section of
                    // the listed classes is included.
                    if (Section.ToString() != "0")
                    {
                        IUD.Query = IUD.Query + " AND (Section.SectionID IN (" + Section + ")) ";
                    }

                    DataTable dtForsec = IUD.FetchToDataBase();
                    for (int i = 0; i < dtForsec.Rows.Count; i++)
                    {
                        // In this branch the Subject column stores the matched SubjectId rather
                        // than the subject code sent in the header.
                        IUD.Query = "INSERT INTO UploadVideoByApp " +
                                            "(SchoolId, ClassID, Section, Subject, VHWDate, Title," +
                                            "Hyperlink, FileName, FileEXT, VERSION, USER_ID, PHONE_NO, PASSWORD, User_Agent,Visibility) " +
                                            "VALUES ('" + SqlText(SchoolId) + "','" + dtForsec.Rows[i]["MCSID"].ToString() + "'," + dtForsec.Rows[i]["SectionID"].ToString() + ",'" + dtForsec.Rows[i]["SubjectId"].ToString() + "','" +
                                            Convert.ToDateTime(VHWDate).ToString("dd-MMM-yyyy") + "','" + SqlText(Title) + "','" + SqlText(Hyperlink) + "','" + SqlText(FileName) + "','" + SqlText(FileEXT) + "','" + SqlText(VERSION) + "'," +
                                            "'" + SqlText(USER_ID) + "','" + SqlText(PHONE_NO) + "','" + SqlText(PASSWORD) + "','" + SqlText(User_Agent) + "','" + Visibility + "')";
                        IUD.Insert();
                    }
                }
                else
                {
                    // With a single class and a single section, one row is inserted. Section must
                    // pass SqlNumber.
                    IUD.Query = "INSERT INTO UploadVideoByApp " +
                                            "(SchoolId, ClassID, Section, Subject, VHWDate, Title," +
                                            "Hyperlink, FileName, FileEXT, VERSION, USER_ID, PHONE_NO, PASSWORD, User_Agent,Visibility) " +
                                            "VALUES ('" + SqlText(SchoolId) + "','" + SqlText(ClassID) + "'," + SqlNumber(Section) + ",'" + SqlText(Subject) + "','" +
                                            Convert.ToDateTime(VHWDate).ToString("dd-MMM-yyyy") + "','" + SqlText(Title) + "','" + SqlText(Hyperlink) + "','" + SqlText(FileName) + "','" + SqlText(FileEXT) + "','" + SqlText(VERSION) + "'," +
                                            "'" + SqlText(USER_ID) + "','" + SqlText(PHONE_NO) + "','" + SqlText(PASSWORD) + "','" + SqlText(User_Agent) + "','" + Visibility + "')";
                    IUD.Insert();

                }
                // VHWDate must convert to a date in every branch, or the catch returns false. Rows
                // inserted before such a failure are not removed here.
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
            }
        }
    }

}
