/*
 * Writes the value held in NewNo and the current local time into the Initialization row whose
 * initial matches the argument. It uses its own connection built from the application's
 * configuration.
 */
using System;
using System.Data.SqlClient;

public class Common
{
    SqlConnection con = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["OnlineCasinoMkConnectionString"].ToString());
    InsertUpdateDelete IUD = new InsertUpdateDelete();
    string _InitialValue = "";
    string _Purpose = "";
    string _NewNo = "";
    public string InitialValue
    {
        get { return _InitialValue; }
        set { _InitialValue = value; }
    }
    public string Purpose
    {
        get { return _Purpose; }
        set { _Purpose = value; }
    }
    public string NewNo
    {
        get { return _NewNo; }
        set { _NewNo = value; }
    }

    public void UpdateInitilation(string p_initialvalue)
    {
        SqlCommand cmd = new SqlCommand("update Initialization set val=@val,RecTimeStamp=@RecTimeStamp where initial=@initial", con);
        cmd.Parameters.AddWithValue("@Initial", p_initialvalue);
        cmd.Parameters.AddWithValue("@val", NewNo);
        cmd.Parameters.AddWithValue("@RecTimeStamp", System.DateTime.Now);
        con.Open();
        try
        {
            cmd.ExecuteNonQuery();
        }
        finally
        {
            con.Close();
        }
    }
}
