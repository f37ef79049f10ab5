/*
 * Wraps one SQL Server connection for school data: marks, user form and button rights, student and
 * staff attendance, student photos and college locations. The generic helpers run whatever SQL
 * text is held in Query, while the named methods build parameterized commands. Every method works
 * on the same con field, opening and closing it again, so calls on one instance must not overlap.
 * Most write methods run a single command inside a transaction kept in the trans field. They
 * report the affected row count as a string, or "0" after any exception.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

public class InsertUpdateDelete
{
    /// <summary>
    /// Created once per instance and shared by every method. The transactional methods close it
    /// first if it is already open, because calling Open on an open connection throws.
    /// </summary>
    SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conEduindia"].ConnectionString.ToString());
    /// <summary>
    /// Assigned only by result_Update, which replaces it with a new command on each call.
    /// </summary>
    SqlCommand cmd1;
    /// <summary>
    /// SQL text run by FetchToDataBase, Insert, Update and Delete. result_Insert and givrole also
    /// overwrite it, so set it again right before each call to one of those four helpers.
    /// </summary>
    private string _Query = "";
    DataSet ds = new DataSet();
    SqlDataAdapter da;
    DataTable dt;
    /// <summary>
    /// Shared result of the transactional methods. Each sets it from ExecuteNonQuery on success or
    /// to 0 in its catch block, then returns it as text.
    /// </summary>
    int rowsAffected;
    /// <summary>
    /// Holds the most recent transaction begun on con and keeps it after Commit or Rollback. At
    /// that point its Connection property is null, which the catch blocks test.
    /// </summary>
    SqlTransaction trans;
    public string Query
    {
        get { return _Query; }
        set { _Query = value; }
    }

    public InsertUpdateDelete()
    {

    }

    /// <summary>
    /// Runs Query as a select and returns every row in a new table. SqlDataAdapter.Fill opens con
    /// itself when it is closed and closes it again afterwards. Any exception reaches the caller
    /// unhandled.
    /// </summary>
    public DataTable FetchToDataBase()
    {
        SqlDataAdapter da = new SqlDataAdapter(Query, con);
        DataTable dt = new DataTable();
        da.Fill(dt);
        return dt;
    }

    /// <summary>
    /// Runs Query and returns 1 when it completes or 0 on any exception. The row count is not
    /// checked, so a statement that affects no rows still yields 1.
    /// </summary>
    public int Insert()
    {
        int InsertResult;
        try
        {
            SqlCommand cmd = new SqlCommand(Query, con);
            con.Open();
            cmd.ExecuteNonQuery();
            con.Close();
            InsertResult = 1;
        }
        catch (Exception ex)
        {
            con.Close();
            InsertResult = 0;
        }
        return InsertResult;
    }

    /// <summary>
    /// Same contract as Insert: 1 when Query runs without an exception, 0 otherwise. Closing con
    /// first lets Open succeed even if the connection was left open earlier.
    /// </summary>
    public int Update()
    {
        int UpdateResult;
        try
        {
            SqlCommand cmd = new SqlCommand(Query, con);
            con.Close();
            con.Open();
            cmd.ExecuteNonQuery();
            con.Close();
            UpdateResult = 1;
        }
        catch (Exception ex)
        {
            con.Close();
            UpdateResult = 0;
        }
        return UpdateResult;
    }

    /// <summary>
    /// Writes the image bytes and the path to the Student row with the matching StudentId. Returns
    /// 1 whenever no exception is raised, even if no row matched, and 0 otherwise.
    /// </summary>
    public int UpdateStudentPhoto(string studenId, byte[] imageBytes, string path)
    {
        int UpdateResult;
        try
        {
            // The using block disposes con when it ends, and con is the same connection field
            // every other method of this instance uses.
            using (con)
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand("UPDATE Student SET Photo=@Image,Photo_url=@Path where StudentId=@StudentId", con))
                {
                    cmd.Parameters.AddWithValue("@Image", imageBytes);
                    cmd.Parameters.AddWithValue("@Path", path);
                    cmd.Parameters.AddWithValue("@StudentId", studenId);
                    cmd.ExecuteNonQuery();
                }
            }
            con.Close();
            UpdateResult = 1;
        }
        catch (Exception ex)
        {
            con.Close();
            UpdateResult = 0;
        }
        return UpdateResult;
    }

    /// <summary>
    /// Runs Query with no exception handling. A failure propagates to the caller before Close runs,
    /// and no row count is returned.
    /// </summary>
    public void Delete()
    {
        SqlCommand cmd = new SqlCommand(Query, con);
        con.Open();
        cmd.ExecuteNonQuery();
        con.Close();
    }

    /// <summary>
    /// Upserts one subject's marks for a student into MARKS2, in the column set chosen by RTYPE.
    /// RTYPE is appended to every per-result column and parameter name, so RTYPE "2" writes
    /// MAXMARKS2, OBTANMARKS2, GRADE2 and so on, while RMONTH and the identifying columns are
    /// shared. Returns the update or insert row count as text, or "0" after any failure, including
    /// a rejected RTYPE.
    /// </summary>
    public string result_Insert(string MAXORAL, string OBTORAL, string CLASSID, string ACTIVITYMARKS, string OBTAINACTIVITY, string SCHOLARNO, string ROLLNO, string SUBCODE, string SUBNAME, string MAXMARKS, string OBTANMARKS, string PRACICALMARKS, string OBTAINPRACTICAL, string GRADE, string RESULT, string RTYPE, string RMONTH, string CLGID, string StuId, string Absent, string StatusObt, string StatusPra, string StatusAct, string StatusOral)
    {
        try
        {
            // An open connection is closed first so that Open cannot throw for a connection left
            // open by an earlier call.
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            trans = con.BeginTransaction();
            // RTYPE is concatenated into column and parameter names, so it must contain only
            // letters, digits and underscores. The check runs after BeginTransaction, so the
            // thrown exception lands in the catch, which rolls back and returns "0".
            if (!IsIdentifierPart(RTYPE))
            {
                throw new ArgumentException("Invalid result type.", "RTYPE");
            }
            // Looks for an existing row with the same student, subject, college and class. RTRIM
            // on the column and Trim on the value let a padded stored code match the trimmed
            // argument.
            da = new SqlDataAdapter("SELECT * FROM MARKS2(NOLOCK) Where StudentId= @StuId AND RTRIM(SUBCODE)=@SUBCODE and CLGID=@CLGID AND MCSID=@CLASSID ", con);
            da.SelectCommand.Parameters.AddWithValue("@StuId", StuId.Trim());
            da.SelectCommand.Parameters.AddWithValue("@SUBCODE", SUBCODE.Trim());
            da.SelectCommand.Parameters.AddWithValue("@CLGID", CLGID.Trim());
            da.SelectCommand.Parameters.AddWithValue("@CLASSID", CLASSID);
            SqlCommand cmd;
            DataTable dt = new DataTable();
            // The select must be enlisted in the pending transaction, because SqlClient refuses to
            // run a command on a connection with an open local transaction unless the command's
            // Transaction is set.
            da.SelectCommand.Transaction = trans;
            da.Fill(dt);
            // When a row already exists for this student, trimmed subject, college and class, it is
            // updated; otherwise a new row is inserted.
            if (dt.Rows.Count > 0)
            {
                // The update rewrites only the RTYPE-suffixed columns plus RMONTH, matched on the
                // same four keys as the lookup. SCHOLARNO, ROLLNO and SUBNAME keep their stored
                // values, since their parameters are sent but not referenced here.
                Query = "Update  MARKS2 SET MAXORAL" + RTYPE + "=@MAXORAL" + RTYPE + ",OBTORAL" + RTYPE + "=@OBTORAL" + RTYPE + ", ACTIVITYMARKS" + RTYPE + "=@ACTIVITYMARKS" + RTYPE + ",OBTAINACTIVITY" + RTYPE + "=@OBTAINACTIVITY" + RTYPE + ", MAXMARKS" + RTYPE + "=@MAXMARKS" + RTYPE + ",OBTANMARKS" + RTYPE + "=@OBTANMARKS" + RTYPE + ",PRACICALMARKS" + RTYPE + "=@PRACICALMARKS" + RTYPE + ",OBTAINPRACTICAL" + RTYPE + "=@OBTAINPRACTICAL" + RTYPE + ",GRADE" + RTYPE + "=@GRADE" + RTYPE + ",RESULT" + RTYPE + "=@RESULT" + RTYPE + ",RMONTH=@RMONTH,RTYPE" + RTYPE + "=@RTYPE" + RTYPE + ", Absent" + RTYPE + "=@Absent" + RTYPE + ",TOBTAB" + RTYPE + "=@TOBTAB" + RTYPE + ",TORLAB" + RTYPE + "=@TORLAB" + RTYPE + ",TPRTAB" + RTYPE + "=@TPRTAB" + RTYPE + ",TACTAB" + RTYPE + "=@TACTAB" + RTYPE + " Where  StudentId= @StuId AND RTRIM(SUBCODE)=@SUBCODE and CLGID=@CLGID AND MCSID=@CLASSID ";
            }
            else
            {
                // The insert sets the RTYPE-suffixed columns together with the student, roll,
                // subject, month, class and college columns. Other result sets' columns are not
                // named in this statement.
                Query = "INSERT INTO MARKS2  (MAXORAL" + RTYPE + ",OBTORAL" + RTYPE + ",ACTIVITYMARKS" + RTYPE + ",OBTAINACTIVITY" + RTYPE + ",SCHOLARNO, ROLLNO, SUBCODE, SUBNAME, MAXMARKS" + RTYPE + ", OBTANMARKS" + RTYPE + ",PRACICALMARKS" + RTYPE + ",OBTAINPRACTICAL" + RTYPE + ", GRADE" + RTYPE + ", RESULT" + RTYPE + ", RTYPE" + RTYPE + ",Absent" + RTYPE + ",TOBTAB" + RTYPE + ",TORLAB" + RTYPE + ",TPRTAB" + RTYPE + ",TACTAB" + RTYPE + ", RMONTH,MCSID,CLGID,StudentId)VALUES (@MAXORAL" + RTYPE + ",@OBTORAL" + RTYPE + ",@ACTIVITYMARKS" + RTYPE + ",@OBTAINACTIVITY" + RTYPE + ",@SCHOLARNO,@ROLLNO,@SUBCODE,@SUBNAME,@MAXMARKS" + RTYPE + ",@OBTANMARKS" + RTYPE + ",@PRACICALMARKS" + RTYPE + ",@OBTAINPRACTICAL" + RTYPE + ",@GRADE" + RTYPE + ",@RESULT" + RTYPE + ",@RTYPE" + RTYPE + ",@Absent" + RTYPE + ",@TOBTAB" + RTYPE + ",@TORLAB" + RTYPE + ",@TPRTAB" + RTYPE + ",@TACTAB" + RTYPE + ",@RMONTH,@CLASSID,@CLGID,@StuId)";
            }
            cmd = new SqlCommand(Query, con);
            cmd.Parameters.AddWithValue("@CLASSID", CLASSID);
            // A blank mark string is sent as "0", so ACTIVITYMARKS "" becomes "0" while "15" stays
            // "15". The same rule covers each max and obtained mark below, but not grade, result,
            // absence or status values.
            cmd.Parameters.AddWithValue("@ACTIVITYMARKS" + RTYPE, (ACTIVITYMARKS == "" ? "0" : ACTIVITYMARKS));
            cmd.Parameters.AddWithValue("@OBTAINACTIVITY" + RTYPE, (OBTAINACTIVITY == "" ? "0" : OBTAINACTIVITY));
            cmd.Parameters.AddWithValue("@MAXORAL" + RTYPE, (MAXORAL == "" ? "0" : MAXORAL));
            cmd.Parameters.AddWithValue("@OBTORAL" + RTYPE, (OBTORAL == "" ? "0" : OBTORAL));
            cmd.Parameters.AddWithValue("@SCHOLARNO", SCHOLARNO);
            cmd.Parameters.AddWithValue("@ROLLNO", ROLLNO);
            // SUBCODE is trimmed here as in the lookup, so the update's WHERE clause and a newly
            // inserted row both use the trimmed code.
            cmd.Parameters.AddWithValue("@SUBCODE", SUBCODE.Trim());
            cmd.Parameters.AddWithValue("@SUBNAME", SUBNAME);
            cmd.Parameters.AddWithValue("@MAXMARKS" + RTYPE, (MAXMARKS == "" ? "0" : MAXMARKS));
            cmd.Parameters.AddWithValue("@OBTANMARKS" + RTYPE, (OBTANMARKS == "" ? "0" : OBTANMARKS));
            cmd.Parameters.AddWithValue("@PRACICALMARKS" + RTYPE, (PRACICALMARKS == "" ? "0" : PRACICALMARKS));
            cmd.Parameters.AddWithValue("@OBTAINPRACTICAL" + RTYPE, (OBTAINPRACTICAL == "" ? "0" : OBTAINPRACTICAL));
            cmd.Parameters.AddWithValue("@RESULT" + RTYPE, RESULT);
            cmd.Parameters.AddWithValue("@RTYPE" + RTYPE, RTYPE);
            cmd.Parameters.AddWithValue("@GRADE" + RTYPE, GRADE);
            cmd.Parameters.AddWithValue("@Absent" + RTYPE, Absent);
            cmd.Parameters.AddWithValue("@TOBTAB" + RTYPE, StatusObt);
            cmd.Parameters.AddWithValue("@TORLAB" + RTYPE, StatusOral);
            cmd.Parameters.AddWithValue("@TPRTAB" + RTYPE, StatusPra);
            cmd.Parameters.AddWithValue("@TACTAB" + RTYPE, StatusAct);
            cmd.Parameters.AddWithValue("@RMONTH", RMONTH);
            cmd.Parameters.AddWithValue("@StuId", StuId);
            cmd.Parameters.AddWithValue("@CLGID", CLGID);
            // The write joins the same transaction as the lookup, so the existence check and the
            // write commit together.
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            // Only a transaction that is still pending is rolled back: one that failed before
            // BeginTransaction leaves trans null or holding an earlier, completed transaction.
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        // Returns the shared field, which this call has just set either to the command's count or
        // to 0.
        return rowsAffected.ToString();
    }

    /// <summary>
    /// Updates one subject's RTYPE-suffixed mark columns in MARKS2 without checking that the row
    /// exists, so a missing row yields "0" rather than an insert. Unlike result_Insert, the row is
    /// matched on MAUTOID, using the value passed as StuId. A blank CLASSID is sent as "0", so it
    /// is then compared with MCSID 0.
    /// </summary>
    public string result_Update(string CLASSID, string MAXORAL, string OBTORAL, string ACTIVITYMARKS, string OBTAINACTIVITY, string SCHOLARNO, string ROLLNO, string SUBCODE, string SUBNAME, string MAXMARKS, string OBTANMARKS, string PRACICALMARKS, string OBTAINPRACTICAL, string GRADE, string RESULT, string RTYPE, string RMONTH, string CLGID, string StuId, string Absent, string StatusObt, string StatusPra, string StatusAct, string StatusOral)
    {
        try
        {
            // The command text is built before RTYPE is checked, but it only executes after the
            // check passes.
            cmd1 = new SqlCommand("Update  MARKS2 SET MAXORAL" + RTYPE + "=@MAXORAL" + RTYPE + ",OBTORAL" + RTYPE + "=@OBTORAL" + RTYPE + ", ACTIVITYMARKS" + RTYPE + "=@ACTIVITYMARKS" + RTYPE + ",OBTAINACTIVITY" + RTYPE + "=@OBTAINACTIVITY" + RTYPE + ",MAXMARKS" + RTYPE + "=@MAXMARKS" + RTYPE + ",OBTANMARKS" + RTYPE + "=@OBTANMARKS" + RTYPE + ",PRACICALMARKS" + RTYPE + "=@PRACICALMARKS" + RTYPE + ",OBTAINPRACTICAL" + RTYPE + "=@OBTAINPRACTICAL" + RTYPE + ",GRADE" + RTYPE + "=@GRADE" + RTYPE + ",RESULT" + RTYPE + "=@RESULT" + RTYPE + ",RMONTH=@RMONTH,RTYPE" + RTYPE + "=@RTYPE" + RTYPE + ", Absent" + RTYPE + "=@Absent" + RTYPE + ",TOBTAB" + RTYPE + "=@TOBTAB" + RTYPE + ",TORLAB" + RTYPE + "=@TORLAB" + RTYPE + ",TPRTAB" + RTYPE + "=@TPRTAB" + RTYPE + ",TACTAB" + RTYPE + "=@TACTAB" + RTYPE + " Where MAUTOID=@StuId AND RTRIM(SUBCODE)=@SUBCODE and CLGID=@CLGID AND MCSID=@CLASSID ", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            trans = con.BeginTransaction();
            // Same rule as in result_Insert. Because the check follows BeginTransaction, a
            // rejected RTYPE is rolled back in the catch and reported as "0".
            if (!IsIdentifierPart(RTYPE))
            {
                throw new ArgumentException("Invalid result type.", "RTYPE");
            }
            cmd1.Parameters.AddWithValue("@CLASSID", (CLASSID == "" ? "0" : CLASSID));
            cmd1.Parameters.AddWithValue("@ACTIVITYMARKS" + RTYPE, (ACTIVITYMARKS == "" ? "0" : ACTIVITYMARKS));
            cmd1.Parameters.AddWithValue("@OBTAINACTIVITY" + RTYPE, (OBTAINACTIVITY == "" ? "0" : OBTAINACTIVITY));
            cmd1.Parameters.AddWithValue("@MAXORAL" + RTYPE, (MAXORAL == "" ? "0" : MAXORAL));
            cmd1.Parameters.AddWithValue("@OBTORAL" + RTYPE, (OBTORAL == "" ? "0" : OBTORAL));
            // SCHOLARNO, ROLLNO and SUBNAME are bound but not referenced by this update, so they
            // change nothing.
            cmd1.Parameters.AddWithValue("@SCHOLARNO", SCHOLARNO);
            cmd1.Parameters.AddWithValue("@ROLLNO", ROLLNO);
            cmd1.Parameters.AddWithValue("@SUBCODE", SUBCODE.Trim());
            cmd1.Parameters.AddWithValue("@SUBNAME", SUBNAME);
            cmd1.Parameters.AddWithValue("@MAXMARKS" + RTYPE, (MAXMARKS == "" ? "0" : MAXMARKS));
            cmd1.Parameters.AddWithValue("@OBTANMARKS" + RTYPE, (OBTANMARKS == "" ? "0" : OBTANMARKS));
            cmd1.Parameters.AddWithValue("@PRACICALMARKS" + RTYPE, (PRACICALMARKS == "" ? "0" : PRACICALMARKS));
            cmd1.Parameters.AddWithValue("@OBTAINPRACTICAL" + RTYPE, (OBTAINPRACTICAL == "" ? "0" : OBTAINPRACTICAL));
            cmd1.Parameters.AddWithValue("@GRADE" + RTYPE, GRADE);
            cmd1.Parameters.AddWithValue("@RESULT" + RTYPE, RESULT);
            cmd1.Parameters.AddWithValue("@RTYPE" + RTYPE, RTYPE);
            cmd1.Parameters.AddWithValue("@Absent" + RTYPE, Absent);
            cmd1.Parameters.AddWithValue("@TOBTAB" + RTYPE, StatusObt);
            cmd1.Parameters.AddWithValue("@TORLAB" + RTYPE, StatusOral);
            cmd1.Parameters.AddWithValue("@TPRTAB" + RTYPE, StatusPra);
            cmd1.Parameters.AddWithValue("@TACTAB" + RTYPE, StatusAct);
            cmd1.Parameters.AddWithValue("@RMONTH", RMONTH);
            cmd1.Parameters.AddWithValue("@StuId", StuId);
            cmd1.Parameters.AddWithValue("@CLGID", CLGID);
            cmd1.Transaction = trans;
            rowsAffected = cmd1.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }

    /// <summary>
    /// Accepts a string made only of Unicode letters, digits and underscores: "2" and "T_1" pass,
    /// while "2;" and "2 " fail. Null and the empty string both pass, and appended to the SQL text
    /// they add nothing, so the unsuffixed columns such as MAXMARKS are addressed.
    /// </summary>
    private static bool IsIdentifierPart(string value)
    {
        if (value == null)
        {
            return true;
        }
        foreach (char c in value)
        {
            if (!char.IsLetterOrDigit(c) && c != '_')
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Grants user id every form listed in tbl_form_master. For each form whose tbl_user_form row
    /// is inserted, it also grants every button of that form from tbl_button_master. Each form has
    /// its own try block, so a failed insert skips only that form's buttons, discards the error and
    /// moves on to the next form.
    /// </summary>
    public void givrole(string id)
    {
        // Fill opens con for this read and closes it again, so the loop starts with a closed
        // connection.
        SqlDataAdapter da = new SqlDataAdapter("select * from tbl_form_master", con);
        DataTable dt = new DataTable();
        da.Fill(dt);
        if (dt.Rows.Count > 0)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                try
                {
                    // An exception in the previous iteration skips its Close and leaves con open.
                    // Closing it here lets the Open below succeed.
                    if (con.State.ToString() == ConnectionState.Open.ToString())
                    {
                        con.Close();
                    }
                    Query = "INSERT INTO tbl_user_form(UserId, formid)VALUES (@UserId,@formid) ";
                    SqlCommand cmd = new SqlCommand(Query, con);
                    // A null id is sent as the empty string in both the form and the button
                    // inserts.
                    cmd.Parameters.AddWithValue("@UserId", id ?? "");
                    cmd.Parameters.AddWithValue("@formid", dt.Rows[i]["Formid"].ToString());
                    con.Open();
                    int a = cmd.ExecuteNonQuery();
                    // Buttons are added only when the form row was written. A count of 0 skips
                    // them.
                    if (a != 0)
                    {
                        SqlDataAdapter da1 = new SqlDataAdapter("select * from tbl_button_master where formid=@formid", con);
                        da1.SelectCommand.Parameters.AddWithValue("@formid", dt.Rows[i]["Formid"].ToString());
                        DataTable dt1 = new DataTable();
                        // Fill finds con already open and leaves it open, so the button inserts
                        // that follow reuse it until the Close below.
                        da1.Fill(dt1);
                        if (dt1.Rows.Count > 0)
                        {
                            for (int j = 0; j < dt1.Rows.Count; j++)
                            {
                                Query = "INSERT INTO tbl_user_formBtn(UserId, formid,btn_id)VALUES (@UserId,@formid,@btn_id) ";
                                SqlCommand cmd1 = new SqlCommand(Query, con);
                                cmd1.Parameters.AddWithValue("@UserId", id ?? "");
                                cmd1.Parameters.AddWithValue("@formid", dt.Rows[i]["Formid"].ToString());
                                cmd1.Parameters.AddWithValue("@btn_id", dt1.Rows[j]["btnid"].ToString());
                                cmd1.ExecuteNonQuery();
                            }
                        }
                    }
                    con.Close();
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
    /// <summary>
    /// Inserts one student attendance row in its own transaction and returns the affected count as
    /// text, or "0" on any exception. Every value, including the dates and time, is passed as a
    /// string, so SQL Server converts each one to its column type.
    /// </summary>
    public string attandance_Insert(string Class, string time, string Date, string AttendanceDate, string StudentId, string ClgId, string LogBy, string LogType, string type, string Status)
    {
        try
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO Attendance(Class,  Date,  AttendanceDate, StudentId, Time, ClgId, LogBy, LogType, type,Status)" +
            "values(@Class, @Date, @AttendanceDate, @StudentId, @Time, @ClgId, @LogBy, @LogType, @type,@Status)", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            trans = con.BeginTransaction();
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@Class", Class);
            cmd.Parameters.AddWithValue("@Time", time);
            cmd.Parameters.AddWithValue("@AttendanceDate", AttendanceDate);
            cmd.Parameters.AddWithValue("@StudentId", StudentId);
            cmd.Parameters.AddWithValue("@Date", Date);
            cmd.Parameters.AddWithValue("@ClgId", ClgId);
            cmd.Parameters.AddWithValue("@LogBy", LogBy);
            cmd.Parameters.AddWithValue("@LogType", LogType);
            cmd.Parameters.AddWithValue("@type", type);
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }
    /// <summary>
    /// Inserts one staff attendance row into EmpAttandance in its own transaction. It returns the
    /// affected count as text or "0" on failure, and derives the Session column from the connected
    /// database name.
    /// </summary>
    public string teacher_attandance_Insert(string Department, string Date, string AttendanceDate, string TeacherId, string ClgId, string LogBy, string LogType, string type, string Status)
    {
        try
        {
            // Ondate is always the server time from GETDATE(), while AtDate is the caller's
            // AttendanceDate, as the update sets it.
            SqlCommand cmd = new SqlCommand("INSERT INTO EmpAttandance(Staffid,Deptid,AtDate,Session,Ondate,Status,ClgId,LogBy,Logtype,type)" +
            "values(@TeacherId,@Department, @Date,@Session, GETDATE(), @Status, @ClgId, @LogBy, @LogType, @type)", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            // Session is the name of the database con is using, with "EduindiaDB" removed, so a
            // database named EduindiaDB25 gives "25". It is read after Open, so it reflects the
            // database actually in use.
            string session = con.Database.Replace("EduindiaDB", "");
            trans = con.BeginTransaction();
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@Department", Department);
            cmd.Parameters.AddWithValue("@Session", session);
            cmd.Parameters.AddWithValue("@TeacherId", TeacherId);
            cmd.Parameters.AddWithValue("@Date", AttendanceDate);
            cmd.Parameters.AddWithValue("@ClgId", ClgId);
            cmd.Parameters.AddWithValue("@LogBy", LogBy);
            cmd.Parameters.AddWithValue("@LogType", LogType);
            cmd.Parameters.AddWithValue("@type", type);
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }
    public string teacher_attandance_Insert(string photo_url, string Department, string Date, string AttendanceDate, string TeacherId, string ClgId, string LogBy, string LogType, string type, string Status, string latitude, string longitude, string distance)
    {
        try
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO EmpAttandance(photo_url,Staffid,Deptid,AtDate,Session,Ondate,Status,ClgId,LogBy,Logtype,type,latitude,longitude,distance)" +
            "values(@photo_url,@TeacherId,@Department, @Date,@Session, GETDATE(), @Status, @ClgId, @LogBy, @LogType, @type,@latitude,@longitude,@distance)", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            string session = con.Database.Replace("EduindiaDB", "");
            trans = con.BeginTransaction();
            cmd.Parameters.AddWithValue("@photo_url", photo_url);
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@Department", Department);
            cmd.Parameters.AddWithValue("@Session", session);
            cmd.Parameters.AddWithValue("@TeacherId", TeacherId);
            cmd.Parameters.AddWithValue("@Date", Date);
            cmd.Parameters.AddWithValue("@ClgId", ClgId);
            cmd.Parameters.AddWithValue("@LogBy", LogBy);
            cmd.Parameters.AddWithValue("@LogType", LogType);
            cmd.Parameters.AddWithValue("@type", type);
            cmd.Parameters.AddWithValue("@latitude", latitude);
            cmd.Parameters.AddWithValue("@longitude", longitude);
            cmd.Parameters.AddWithValue("@distance", distance);
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }
    /// <summary>
    /// Sets Status and AttendanceDate on a student's attendance rows for the class, college and
    /// type that fall on the calendar day of AttendanceDate. Returns the number of rows changed as
    /// text, which is "0" both on failure and when no row matches.
    /// </summary>
    public string attandance_Update(string Class, string Date, string AttendanceDate, string StudentId, string time, string ClgId, string LogBy, string LogType, string type, string Status)
    {
        try
        {
            // The day filter is written into the SQL text. AttendanceDate is parsed with the
            // current culture and formatted as dd-MMM-yyyy with that culture's abbreviated month
            // name. The parse runs inside the try, so an unparseable date is caught and reported
            // as "0".
            SqlCommand cmd = new SqlCommand("update Attendance set Status=@Status, AttendanceDate = @AttendanceDate where  Class=@Class  and Cast(AttendanceDate as date)='" + Convert.ToDateTime(AttendanceDate).ToString("dd-MMM-yyyy") + "' and StudentId=@StudentId  and ClgId= @ClgId and  type=@types", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            trans = con.BeginTransaction();
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@AttendanceDate", AttendanceDate);
            cmd.Parameters.AddWithValue("@Class", Class);
            // @Date, @LogBy and @LogType are bound but not referenced by this statement.
            cmd.Parameters.AddWithValue("@Date", Date);
            cmd.Parameters.AddWithValue("@StudentId", StudentId);
            cmd.Parameters.AddWithValue("@ClgId", ClgId);
            cmd.Parameters.AddWithValue("@LogBy", LogBy);
            cmd.Parameters.AddWithValue("@LogType", LogType);
            cmd.Parameters.AddWithValue("@types", type);
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }
    public string teacher_attandance_Update(string Department, string Date, string AttendanceDate, string TeacherId, string ClgId, string LogBy, string LogType, string type, string Status)
    {
        try
        {
            // The day literal comes from AttendanceDate, parsed and formatted with the current
            // culture. That same value also becomes the new AtDate.
            SqlCommand cmd = new SqlCommand("update EmpAttandance set OnDate=GETDATE(),Status=@Status,type=@types,AtDate = @AttendanceDate where Status!=@Status and Deptid=@Department  and Cast(AtDate as date)='" + Convert.ToDateTime(AttendanceDate).ToString("dd-MMM-yyyy") + "' and StaffId=@TeacherId  and ClgId= @ClgId", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            trans = con.BeginTransaction();
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@AttendanceDate", AttendanceDate);
            cmd.Parameters.AddWithValue("@Department", Department);
            cmd.Parameters.AddWithValue("@Date", Date);
            cmd.Parameters.AddWithValue("@TeacherId", TeacherId);
            cmd.Parameters.AddWithValue("@ClgId", ClgId);
            cmd.Parameters.AddWithValue("@LogBy", LogBy);
            cmd.Parameters.AddWithValue("@LogType", LogType);
            cmd.Parameters.AddWithValue("@types", type);
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }

    public string teacher_attandance_Update(string photo_url, string Department, string Date, string AttendanceDate, string TeacherId, string ClgId, string LogBy, string LogType, string type, string Status, string latitude, string longitude, string distance)
    {
        try
        {
            SqlCommand cmd = new SqlCommand("update EmpAttandance set photo_url=@photo_url, OnDate=GETDATE(),Status=@Status,type=@types,AtDate = @Date,latitude=@latitude,longitude=@longitude,distance=@distance where Deptid=@Department  and Cast(AtDate as date)='" + Convert.ToDateTime(Date).ToString("dd-MMM-yyyy") + "' and StaffId=@TeacherId  and ClgId= @ClgId", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            trans = con.BeginTransaction();
            cmd.Parameters.AddWithValue("@photo_url", photo_url);
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@Department", Department);
            cmd.Parameters.AddWithValue("@Date", Date);
            cmd.Parameters.AddWithValue("@TeacherId", TeacherId);
            cmd.Parameters.AddWithValue("@ClgId", ClgId);
            cmd.Parameters.AddWithValue("@LogBy", LogBy);
            cmd.Parameters.AddWithValue("@LogType", LogType);
            cmd.Parameters.AddWithValue("@types", type);
            cmd.Parameters.AddWithValue("@latitude", latitude);
            cmd.Parameters.AddWithValue("@longitude", longitude);
            cmd.Parameters.AddWithValue("@distance", distance);
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }
    /// <summary>
    /// Deletes a student's attendance rows for the class, college and type whose AttendanceDate
    /// falls on the same day as the given date, and returns the count as text or "0". The Course
    /// argument is bound to the Class column.
    /// </summary>
    public string attandance_Delete(string Course, string AttendanceDate, string StudentId, string ClgId, string type)
    {
        try
        {
            // Style 103 reads a string as day/month/year, so "07/08/" followed by a year means the
            // seventh day of the eighth month. The column side is converted to a date so that any
            // time of day on that date matches.
            SqlCommand cmd = new SqlCommand("delete from Attendance  where  Class=@Class and convert(date,AttendanceDate,103)=convert(Date, @AttendanceDate,103)and StudentId=@StudentId  and ClgId= @ClgId and  type=@types", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            trans = con.BeginTransaction();
            cmd.Parameters.AddWithValue("@Class", Course);
            cmd.Parameters.AddWithValue("@AttendanceDate", AttendanceDate);
            cmd.Parameters.AddWithValue("@StudentId", StudentId);
            cmd.Parameters.AddWithValue("@ClgId", ClgId);
            cmd.Parameters.AddWithValue("@types", type);
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }
    /// <summary>
    /// Adds one coordinate row for a college to tbl_college_location and returns the count as text
    /// or "0". No existing row for that ClgId is looked up first.
    /// </summary>
    public string school_location_Insert(string ClgId,  string latitude, string longitude)
    {
        try
        {
            SqlCommand cmd = new SqlCommand("INSERT INTO tbl_college_location(ClgId,latitude,longitude)" +
            "values( @ClgId,@latitude,@longitude)", con);
            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
            con.Open();
            trans = con.BeginTransaction();
         
            cmd.Parameters.AddWithValue("@ClgId", ClgId);
            cmd.Parameters.AddWithValue("@latitude", latitude);
            cmd.Parameters.AddWithValue("@longitude", longitude);
            cmd.Transaction = trans;
            rowsAffected = cmd.ExecuteNonQuery();
            trans.Commit();
            con.Close();
        }
        catch (Exception ex)
        {
            if (trans != null && trans.Connection != null)
                trans.Rollback();
            con.Close();
            rowsAffected = 0;
        }
        finally
        {
        }

        return rowsAffected.ToString();
    }
}
