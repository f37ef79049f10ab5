using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Policy;
using System.ServiceModel.Syndication;
using System.Web.UI.WebControls;

/// <summary>
/// Writes fee receipts as ledger vouchers through a single stored procedure, inside a transaction
/// on the instance's connection.
/// </summary>
public class LedgerVoucher
{
    SqlConnection con;
    SqlDataAdapter da;
    DataSet ds = new DataSet();
    DataTable dt;
    string qry = "";
    SqlTransaction trans;
    int rowsAffected;

    public LedgerVoucher()
    {
        try
        {
            // Each instance has its own connection. A missing connection string is swallowed here.
            con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["conWellato"].ConnectionString.ToString());
        }
        catch { }
    }

    /// <summary>
    /// Returns the row count from ExecuteNonQuery as text, or "0" when the insert fails.
    /// </summary>
    public string VoucherInsertByStudentFee(int clgid,string scholarnum, int studentid, int feedepositmasterAutoid, int vouchnum, DateTime vouchDate, float vouchamt, int amttypid, string amttypnam, bool amtpaid, string bankid, string bankname, string bankcode, string branchid, string branchname, string cheqnum, string cheqDate, int cheqstatusid, string cheqstatus, string cheqrmrk,int enterbyusrid)
    {
        try
        {
            SqlCommand cmd;

            cmd = new SqlCommand("SP_E_LedgerTrans_InsUpdSelDel_ByClgIDSessionVoucherNum", con);

            cmd.CommandType = CommandType.StoredProcedure;

            // The empty id and the "Insert" action make the procedure add a new row rather than
            // update an existing one.
            cmd.Parameters.AddWithValue("@ledgertransid","");
            cmd.Parameters.AddWithValue("@typid","101");
            // The group and child ledger ids and names are fixed, so every voucher from this
            // method posts to the same fee heads.
            cmd.Parameters.AddWithValue("@grpid","AB9DEC70");
            cmd.Parameters.AddWithValue("@grpnam","Child Care Fees");
            cmd.Parameters.AddWithValue("@childid", "C05130D7");
            cmd.Parameters.AddWithValue("@childnam", "Grade School Fees");
            cmd.Parameters.AddWithValue("@clgid", clgid);
            cmd.Parameters.AddWithValue("@scholarno", scholarnum);
            cmd.Parameters.AddWithValue("@studentid",studentid);
            cmd.Parameters.AddWithValue("@feedepositmstid", feedepositmasterAutoid);
            // Staff and salary are zero because this entry belongs to a student, not to payroll.
            cmd.Parameters.AddWithValue("@staffid",0);
            cmd.Parameters.AddWithValue("@sallaryid",0);
            
            cmd.Parameters.AddWithValue("@vouchnum",vouchnum);
            cmd.Parameters.AddWithValue("@vouchnarr","Student Fee Receive");
            cmd.Parameters.AddWithValue("@vouchdat",vouchDate);
            cmd.Parameters.AddWithValue("@vouchamt",vouchamt);
            cmd.Parameters.AddWithValue("@amttypid",amttypid);
            cmd.Parameters.AddWithValue("@amttyp",amttypnam);
            cmd.Parameters.AddWithValue("@amtpaid",amtpaid);
            cmd.Parameters.AddWithValue("@paidnarr","");
            cmd.Parameters.AddWithValue("@bankid",bankid);
            cmd.Parameters.AddWithValue("@banknam",bankname);
            cmd.Parameters.AddWithValue("@bankcod",bankcode);
            cmd.Parameters.AddWithValue("@branchid",branchid);
            cmd.Parameters.AddWithValue("@branchnam",branchname);
            cmd.Parameters.AddWithValue("@cheqnum",cheqnum);
            cmd.Parameters.AddWithValue("@cheqdat",cheqDate);
            cmd.Parameters.AddWithValue("@cheqstsid",cheqstatusid);
            cmd.Parameters.AddWithValue("@cheqsts",cheqstatus);
            cmd.Parameters.AddWithValue("@cheqrmk",cheqrmrk);
            cmd.Parameters.AddWithValue("@Entrbyid",enterbyusrid);
            cmd.Parameters.AddWithValue("@Action","Insert");

            // Closes the connection first if an earlier call left it open, since Open throws on an
            // open connection.
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }

            con.Open();

            // The transaction covers this one call, so a failure leaves no partial voucher.
            trans = con.BeginTransaction();

            cmd.Transaction = trans;

            rowsAffected = cmd.ExecuteNonQuery();

            trans.Commit();

            con.Close();
        }
        catch (Exception ex)
        {
            // The exception is not rethrown, so callers learn of failure only through the returned
            // count, "0". Only a pending transaction is rolled back.
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            if (con != null)
                con.Close();
            rowsAffected = 0;
        }

        return rowsAffected.ToString();
    }
}
