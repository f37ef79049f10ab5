/*
 * Serves school-app REST calls over WCF web endpoints. They read and write students' subject
 * marks, list the students of a class, text forgotten passwords by SMS, set a shared auto-update
 * value, and manage sign-up profiles of direct mobile users. Every database step assigns the
 * shared IUD.Query text and then calls FetchToDataBase, Insert or Update, so each query must be
 * set just before the call that runs it. The marks read returns a MAUTOID per row, which the marks
 * post later uses to choose between inserting and updating. Several calls first turn a
 * ten-character SchoolId into a college code through the Employee table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Data;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        #region MarksUpdateSubjectWise Get Data

        /// <summary>
        /// Builds one SELECT per numeric term id in TermId, joins them with UNION, and wraps the
        /// result so one ORDER BY applies to it. Each row is then mapped to an
        /// A_SubjectWiseStudentList entry. The result is always a one-element array. When TermId is
        /// "0" or holds no usable term id, the database isn't queried, and that element carries an
        /// empty list and no SchoolId. Rows with no MARKS2 record come back with MAUTOID "0", which
        /// PostSubjectWiseMarks treats as a new record.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetSubjectWiseMarks/SchoolId={SchoolId},ClassID={ClassID},Section={Section},TermId={TermId},SubjectId={SubjectId},OrderBy={OrderBy}")]
        public A_MarksUpdateSubjectWise[] GetSubjectWiseMarks(string SchoolId, string ClassID, string Section, string TermId, string SubjectId,string OrderBy)
        {
            DataTable dt = new DataTable();
            List<A_MarksUpdateSubjectWise> Arr = new List<A_MarksUpdateSubjectWise>();
          
            // A ten-character SchoolId is looked up as an employee user name and replaced with
            // that employee's college code. If no employee matches, the value is used unchanged as
            // the college id below.
            if (SchoolId.Length == 10)
            {
                IUD.Query = "SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = '" + SqlText(SchoolId) + "')";
                
                DataTable dtSch = IUD.FetchToDataBase();
                if (dtSch.Rows.Count > 0)
                {
                    SchoolId = dtSch.Rows[0]["Clg_Code"].ToString();
                }
            }

            string SQLstr = "";

            // "0" means no term was chosen, which leaves SQLstr empty so the query is skipped
            // further down.
            if (TermId != "0")
            {
                string[] TermIdStr = TermId.Split(',');

                for (int i = 0; i < TermIdStr.Length; i++)
                {
                    // The term id is spliced into column names, so only all-digit entries are
                    // used. For "1, 2" the pieces are "1" and " 2", and " 2" fails the digit check
                    // because of its space and is skipped. For "1,2" the first SELECT reads
                    // OBTANMARKS1, Marks1 and so on, and the second reads OBTANMARKS2, Marks2.
                    if (TermIdStr[i].Trim() != "" && TermIdStr[i].All(char.IsDigit))
                    {
                        // Each term adds its own SELECT with its own filters. UNION drops
                        // identical rows, but rows of different terms differ in the termId column,
                        // so all of them are kept.
                        if (SQLstr != "") SQLstr += " UNION ";

                        // MARKS2 is left-joined so students without saved marks still appear. For
                        // them the obtained marks read 0, Absent and the four status columns read
                        // '1', and MAUTOID reads 0. Only students with DeActivate 'P' in the
                        // resolved college are included.
                        SQLstr += "SELECT Student.StudentId, Student.ScholarNo, ISNULL(Student.Roll_No, 0) AS Roll_No, Student.Student_name,Student.Fathers_Name as Father_name,  ISNULL(MARKS2.OBTANMARKS" + TermIdStr[i] + ", 0) AS OBTANMARKS, ISNULL(MARKS2.OBTORAL" + TermIdStr[i] + ", 0) AS OBTORAL,  ISNULL(MARKS2.OBTAINPRACTICAL" + TermIdStr[i] + ", 0) AS OBTAINPRACTICAL, ISNULL(MARKS2.OBTAINACTIVITY" + TermIdStr[i] + ", 0) AS OBTAINACTIVITY,  ISNULL(MARKS2.Absent" + TermIdStr[i] + ", '1') AS Absent, ISNULL(MARKS2.MAUTOID, 0) AS MAUTOID, MasterSubject.SubCode,   MasterSubject.SubName,  SubjectInfo.Marks" + TermIdStr[i] + " as marks,SubjectInfo.PracticalMarks" + TermIdStr[i] + " as pmarks,isnull(SubjectInfo.ActivityMarks" + TermIdStr[i] + ", 0) as Acmarks,  isnull(SubjectInfo.Oralmarks" + TermIdStr[i] + ", 0) as Oralmarks,SubjectInfo.SubjectName,MasterSubject.Rank, Student.MCSID,Student.Section," + TermIdStr[i] + " as termId, MCS.CLASS_NAME as ClassName,SEC.SectionName, ISNULL(MARKS2.TOBTAB" + TermIdStr[i] + ", '1') AS StatusObt,  ISNULL(MARKS2.TPRTAB" + TermIdStr[i] + ", '1') AS StatusPra,  ISNULL(MARKS2.TACTAB" + TermIdStr[i] + ", '1') AS StatusAct,  ISNULL(MARKS2.TORLAB" + TermIdStr[i] + ", '1') AS StatusOral  FROM Student(NOLOCK) INNER JOIN Master_Class_Stream(NOLOCK) MCS ON MCS.Class_Stre_Code = Student.MCSID INNER JOIN sectionmaster(NOLOCK) SEC ON Student.Section=SEC.SectionID INNER JOIN SubjectInfo(NOLOCK) ON Student.MCSID = SubjectInfo.MCSID AND Student.ClgId = SubjectInfo.ClgId  INNER JOIN MasterSubject(NOLOCK) ON SubjectInfo.Sub_Code = MasterSubject.SubCode  LEFT OUTER JOIN MARKS2(NOLOCK) ON SubjectInfo.Sub_Code = MARKS2.SUBCODE AND Student.StudentId = MARKS2.StudentId AND SubjectInfo.MCSID = MARKS2.MCSID AND SubjectInfo.ClgId = MARKS2.CLGID  WHERE Student.DeActivate = 'P' and Student.ClgId = '" + SqlText(SchoolId) + "'";

                        // For SubjectId, ClassID and Section, "0" means no filter. Otherwise the
                        // comma list becomes a quoted IN list with blank entries dropped, so
                        // "5,,7" gives in('5','7').
                        if (SubjectId != "0")
                        {
                            string[] SubjectIdStr = SubjectId.Split(',');
                            string Sub = "";
                            for (int r = 0; r < SubjectIdStr.Length; r++)
                            {
                                if (SubjectIdStr[r].Trim() != "") Sub += (Sub == "" ? "" : ",") + "'" + SqlText(SubjectIdStr[r].Trim()) + "'";
                            }
                            SQLstr += " AND SubjectInfo.Sub_Code in(" + Sub + ")";
                        }

                        if (ClassID != "0")
                        {
                            string[] ClassIDStr = ClassID.Split(',');
                            string CID = "";
                            for (int r = 0; r < ClassIDStr.Length; r++)
                            {
                                if (ClassIDStr[r].Trim() != "") CID += (CID == "" ? "" : ",") + "'" + SqlText(ClassIDStr[r].Trim()) + "'";
                            }
                            SQLstr += " AND Student.MCSID in(" + CID + ")";
                        }

                        if (Section != "0")
                        {
                            string[] SectionStr = Section.Split(',');
                            string Sec = "";
                            for (int r = 0; r < SectionStr.Length; r++)
                            {
                                if (SectionStr[r].Trim() != "") Sec += (Sec == "" ? "" : ",") + "'" + SqlText(SectionStr[r].Trim()) + "'";
                            }
                            SQLstr += " AND Student.Section in(" + Sec + ")";
                        }
                    }
                }
            }

            // Recorded before wrapping, because after wrapping SQLstr is never empty.
            bool anyTerm = SQLstr != "";
            // Wrapping the UNION in a derived table lets a single ORDER BY sort the rows of all
            // terms together.
            SQLstr = "select x.* from (" + SQLstr + ") x ";
            
            if (OrderBy == "Name")
            {
                SQLstr += " ORDER BY x.Student_name";
            }
            else if(OrderBy == "RollNo")
            {
                // Roll numbers are sorted as integers, so 10 comes after 9; NULL roll numbers were
                // already turned into 0 by ISNULL. Any OrderBy other than "Name" or "RollNo" sorts
                // by scholar number.
                SQLstr += " ORDER BY Cast(x.Roll_No As int)";
            }
            else
            {
                SQLstr += " ORDER BY x.ScholarNo";
            }
            
            IUD.Query = SQLstr;

            // With no term selected, a new empty DataTable stands in so the loop below adds
            // nothing.
            DataTable dtStu = anyTerm ? IUD.FetchToDataBase() : new DataTable();

            A_MarksUpdateSubjectWise MarksUpdate = new A_MarksUpdateSubjectWise();
            MarksUpdate.SubjectWiseStudentList = new List<A_SubjectWiseStudentList>();
      
            // SchoolId is set only when at least one row came back.
            if (dtStu.Rows.Count > 0)
            {
                MarksUpdate.SchoolId = SchoolId;
            }

            // One entry is added per result row, so a student appears once for each selected term
            // and subject that matched.
            for (int i = 0; i < dtStu.Rows.Count; i++)
            {
                A_SubjectWiseStudentList SubjectWiseStudent = new A_SubjectWiseStudentList();
                SubjectWiseStudent.ClassId = dtStu.Rows[i]["MCSID"].ToString();
                SubjectWiseStudent.Section = dtStu.Rows[i]["Section"].ToString();
                // termId comes from the literal term number written into each SELECT, which tells
                // the client which term a row belongs to.
                SubjectWiseStudent.TermId = dtStu.Rows[i]["termId"].ToString();

                SubjectWiseStudent.SubjectId = dtStu.Rows[i]["SubCode"].ToString();
                SubjectWiseStudent.SubjectName = dtStu.Rows[i]["SubjectName"].ToString();
                // A NULL maximum becomes an empty string through ToString and is read as 0. Any
                // other non-integer text makes int.Parse throw and ends the request.
                SubjectWiseStudent.Max_Obt = int.Parse(dtStu.Rows[i]["marks"].ToString() == "" ? "0" : dtStu.Rows[i]["marks"].ToString());
                SubjectWiseStudent.Max_Pra = int.Parse(dtStu.Rows[i]["pmarks"].ToString() == "" ? "0" : dtStu.Rows[i]["pmarks"].ToString());
                SubjectWiseStudent.Max_Act = int.Parse(dtStu.Rows[i]["Acmarks"].ToString() == "" ? "0" : dtStu.Rows[i]["Acmarks"].ToString());
                SubjectWiseStudent.Max_Orl = int.Parse(dtStu.Rows[i]["Oralmarks"].ToString() == "" ? "0" : dtStu.Rows[i]["Oralmarks"].ToString());
                // Kept as text; "0" here marks a row with no MARKS2 record, which the post
                // endpoint relies on.
                SubjectWiseStudent.MAUTOID = dtStu.Rows[i]["MAUTOID"].ToString();

                SubjectWiseStudent.StudentId = dtStu.Rows[i]["StudentId"].ToString();
                SubjectWiseStudent.ScholarNo = dtStu.Rows[i]["ScholarNo"].ToString();
                SubjectWiseStudent.StudentName = dtStu.Rows[i]["Student_name"].ToString();
                SubjectWiseStudent.FatherName = dtStu.Rows[i]["Father_name"].ToString();
                SubjectWiseStudent.RollNo = dtStu.Rows[i]["Roll_No"].ToString();
                SubjectWiseStudent.Obt = int.Parse(dtStu.Rows[i]["OBTANMARKS"].ToString() == "" ? "0" : dtStu.Rows[i]["OBTANMARKS"].ToString());
                SubjectWiseStudent.Pra = int.Parse(dtStu.Rows[i]["OBTAINPRACTICAL"].ToString() == "" ? "0" : dtStu.Rows[i]["OBTAINPRACTICAL"].ToString());
                SubjectWiseStudent.Act = int.Parse(dtStu.Rows[i]["OBTAINACTIVITY"].ToString() == "" ? "0" : dtStu.Rows[i]["OBTAINACTIVITY"].ToString());
                SubjectWiseStudent.Orl = int.Parse(dtStu.Rows[i]["OBTORAL"].ToString() == "" ? "0" : dtStu.Rows[i]["OBTORAL"].ToString());
                // Status carries the Absent column, which is '1' when no MARKS2 row exists; the
                // four per-part status columns default the same way.
                SubjectWiseStudent.Status = dtStu.Rows[i]["Absent"].ToString();

                SubjectWiseStudent.StatusObt = dtStu.Rows[i]["StatusObt"].ToString();
                SubjectWiseStudent.StatusAct = dtStu.Rows[i]["StatusAct"].ToString();
                SubjectWiseStudent.StatusOral = dtStu.Rows[i]["StatusOral"].ToString();
                SubjectWiseStudent.StatusPra = dtStu.Rows[i]["StatusPra"].ToString();

                SubjectWiseStudent.ClassName = dtStu.Rows[i]["ClassName"].ToString();
                SubjectWiseStudent.SectionName = dtStu.Rows[i]["SectionName"].ToString();
                

                MarksUpdate.SubjectWiseStudentList.Add(SubjectWiseStudent);
            }

            // The single wrapper is added even when no rows came back.
            Arr.Add(MarksUpdate);
            return Arr.ToArray();
        }

        #endregion MarksUpdateSubjectWise Get Data


        #region POST SubjectWiseMarks

        /// <summary>
        /// For each posted student row, computes a grade code from the four maximum and four
        /// obtained marks. It then inserts a new marks record when MAUTOID is "0", or updates the
        /// record with that MAUTOID otherwise. The two IUD calls take their arguments in different
        /// orders: the insert passes StudentId where the update passes MAUTOID, and ClassId comes
        /// first only in the update. The response reports success once the loop ends; the return
        /// values of result_Insert and result_Update are not checked.
        /// </summary>
        [WebInvoke(Method = "POST",
       BodyStyle = WebMessageBodyStyle.Bare,
       ResponseFormat = WebMessageFormat.Json,
       RequestFormat = WebMessageFormat.Json,
       UriTemplate = "PostSubjectWiseMarks")]
        public Success PostSubjectWiseMarks(A_MarksUpdateSubjectWise Stu_MarksUpdate)
        {
            MessageProperties prop = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty httpReq = prop[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty; 
            //To get Headers
            int HeaderCount = httpReq.Headers.Count;
            //To Get Data Size
            int DataSize = Convert.ToInt32(httpReq.Headers["Content-Length"]);
            Success objsucces = new Success();
            for (int i = 0; i < Stu_MarksUpdate.SubjectWiseStudentList.Count; i++)
            {
                // Grade returns a leading digit followed by the grade text, for example "0A1".
                // Substring(1) passes "A1" and Substring(0, 1) passes "0". Every code it returns
                // has at least two characters, so both substrings are valid.
                string grade = Grade(Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Obt.ToString(), Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Pra.ToString(), Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Act.ToString(), Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Orl.ToString(), Stu_MarksUpdate.SubjectWiseStudentList[i].Obt.ToString(), Stu_MarksUpdate.SubjectWiseStudentList[i].Pra.ToString(), Stu_MarksUpdate.SubjectWiseStudentList[i].Act.ToString(), Stu_MarksUpdate.SubjectWiseStudentList[i].Orl.ToString());
                // MAUTOID "0" comes from rows that GetSubjectWiseMarks found without a MARKS2
                // record. DateTime.Now.ToString("MMM") passes the current month's abbreviated
                // name, which follows the server's current culture.
                if (Stu_MarksUpdate.SubjectWiseStudentList[i].MAUTOID == "0")
                    IUD.result_Insert(Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Orl.ToString(), 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Orl.ToString(), 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].ClassId,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Act.ToString(), 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Act.ToString(), 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].ScholarNo, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].RollNo, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].SubjectId, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].SubjectName,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Obt.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Obt.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Pra.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Pra.ToString(),    
                        grade.Substring(1), grade.Substring(0, 1), 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].TermId,
                        DateTime.Now.ToString("MMM"), 
                        Stu_MarksUpdate.SchoolId, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StudentId,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Status,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StatusObt,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StatusPra,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StatusAct,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StatusOral);

                else
                    IUD.result_Update(Stu_MarksUpdate.SubjectWiseStudentList[i].ClassId,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Orl.ToString(), 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Orl.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Act.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Act.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].ScholarNo, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].RollNo, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].SubjectId, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].SubjectName, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Obt.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Obt.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Max_Pra.ToString(),
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Pra.ToString(),
                        grade.Substring(1), grade.Substring(0, 1), 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].TermId, 
                        DateTime.Now.ToString("MMM"),
                        Stu_MarksUpdate.SchoolId,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].MAUTOID, 
                        Stu_MarksUpdate.SubjectWiseStudentList[i].Status,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StatusObt,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StatusPra,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StatusAct,
                        Stu_MarksUpdate.SubjectWiseStudentList[i].StatusOral);
            }

            objsucces.Status = "Success";
            objsucces.Message = "Update Marks Successfully";

            return objsucces;
        }

        /// <summary>
        /// Adds the four maximum marks and the four obtained marks, turns the totals into a
        /// whole-number percentage and maps it to a code made of a leading digit and a grade. The
        /// percentage is computed in integer arithmetic before it becomes a double, so 65 out of
        /// 200 gives 32 rather than 32.5. The thresholds are strict: exactly 90 gives "0A2", not
        /// "0A1". The leading digit is 0 for percentages of 33 and above and 1 below, so 65 of 200
        /// gives "1D" while 66 of 200 gives 33 and "0D".
        /// </summary>
        protected string Grade(string Max_Obt, string Max_Pra, string Max_Act, string Max_Orl, string Obt_Obt, string Obt_Pra, string Obt_Act, string Obt_Orl)
        {
            // Returned when the arithmetic fails. Text that Convert.ToInt32 can't read throws
            // FormatException, and a total maximum of 0 throws DivideByZeroException in the
            // integer division; both are caught below.
            string grade = "1E2";

            try
            {
                int max = Convert.ToInt32(Max_Obt) + Convert.ToInt32(Max_Pra) + Convert.ToInt32(Max_Act) + Convert.ToInt32(Max_Orl);
                int obt = Convert.ToInt32(Obt_Obt) + Convert.ToInt32(Obt_Pra) + Convert.ToInt32(Obt_Act) + Convert.ToInt32(Obt_Orl);

                double percentage = (obt * 100) / max;

                //*****For Grade*****
                if (percentage > 90)
                {
                    grade = "0A1";
                }
                else if (percentage > 80)
                {
                    grade = "0A2";
                }
                else if (percentage > 70)
                {
                    grade = "0B1";
                }
                else if (percentage > 60)
                {
                    grade = "0B2";
                }
                else if (percentage > 50)
                {
                    grade = "0C1";
                }
                else if (percentage > 40)
                {
                    grade = "0C2";
                }
                else if (percentage > 30)
                {
                    // Only 31 and 32 reach the "1D" branch, since 33 to 40 give "0D" here and
                    // values above 40 were handled earlier.
                    if (percentage >= 33)
                        grade = "0D";
                    else
                        grade = "1D";
                }
                else if (percentage > 20)
                {
                    // 21 to 30 give "1E1", and 20 or less, including negative totals, give "1E2".
                    grade = "1E1";
                }
                else
                {
                    grade = "1E2";
                }

            }
            catch { }
            finally
            {

            }

            return grade;
        }
        #endregion POST SubjectWiseMarks

        #region Notification

        /// <summary>
        /// Lists the students of a college, optionally narrowed to one class (MCSID) and one
        /// section, ordered by roll number with NULL roll numbers treated as 0. SchoolId is matched
        /// against either the college code or the college id, after the same ten-character
        /// user-name lookup used for marks. Each row becomes an A_Notification carrying student,
        /// class, section, school and contact fields.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetStudentsList/SchoolId={SchoolId},ClassID={ClassID},Section={Section}")]
        public A_Notification[] GetStudentsList(string SchoolId, string ClassID, string Section)
        {
            DataTable dt = new DataTable();


            if (SchoolId.Length == 10)
            {
                IUD.Query = "SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = '" + SqlText(SchoolId) + "')";

                DataTable dtSch = IUD.FetchToDataBase();
                if (dtSch.Rows.Count > 0)
                {
                    SchoolId = dtSch.Rows[0]["Clg_Code"].ToString();
                }
            }

            List<A_Notification> ArrStudents = new List<A_Notification>();
            // The base query uses nested join syntax: Student joins tbl_college first, and the
            // trailing ON attaches that pair to Master_Class_Stream. It holds no lowercase
            // "where", which the checks below rely on.
            string SQLstr = "SELECT Student.Contact_No,Student.StudentId, 'False' AS IsPresent, Student.Student_name,  Student.ScholarNo, Student.DateOfAdmission, Student.Roll_No, Student.DOB, Student.MCSID, Student.Section, MasterClass.Class_Name AS ClassName, tbl_college.Clg_Name FROM  MasterClass INNER JOIN Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code INNER JOIN  MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code INNER JOIN Student INNER JOIN tbl_college ON Student.ClgId = tbl_college.ClgId ON Master_Class_Stream.Class_Stre_Code = Student.MCSID ";
            if (ClassID.ToString() != "0")
            {
                // The Contains check is case-sensitive and looks for the lowercase word. The first
                // filter added therefore opens the WHERE clause, and later ones join it with
                // "and".
                if (SQLstr.Contains("where"))
                {
                    SQLstr += " and Student.MCSID ='" + SqlText(ClassID) + "'  ";
                }
                else
                {
                    SQLstr += "where Student.MCSID ='" + SqlText(ClassID) + "' ";
                }
            }
            if (Section.ToString() != "0")
            {
                if (SQLstr.Contains("where"))
                {
                    SQLstr += " and Student.Section ='" + SqlText(Section) + "'  ";
                }
                else
                {
                    SQLstr += "where Student.Section ='" + SqlText(Section) + "' ";
                }
            }

            // The college condition is always appended; with no class or section filter it becomes
            // the whole WHERE clause. Both comparisons sit in one pair of parentheses, so the OR
            // does not mix with the earlier ANDs.
            SQLstr += (SQLstr.Contains("where") ? " AND" : " where") + " ((tbl_college.Clg_Code = '" + SqlText(SchoolId) + "') OR (tbl_college.ClgId = '" + SqlText(SchoolId) + "')) ORDER BY CAST(ISNULL(Student.Roll_No, 0) AS int)";
         
            IUD.Query = SQLstr;

            DataTable dtStuLIst = IUD.FetchToDataBase();
            for (int i = 0; i < dtStuLIst.Rows.Count; i++)
            {
                A_Notification Stu = new A_Notification();
                // Every entry gets the resolved SchoolId rather than the raw request value.
                Stu.SchoolId = SchoolId;

                if (dtStuLIst.Rows.Count > 0)
                {
                    Stu.ClassName = dtStuLIst.Rows[i]["ClassName"].ToString().Trim();
                    Stu.SchoolName = dtStuLIst.Rows[i]["Clg_Name"].ToString().Trim(); //SchoolName
                }

                Stu.ClassId = dtStuLIst.Rows[i]["MCSID"].ToString().Trim();//CourseId
                Stu.SectionId = dtStuLIst.Rows[i]["Section"].ToString().Trim();
                Stu.StudentId = dtStuLIst.Rows[i]["StudentId"].ToString().Trim();
                Stu.StudentName = dtStuLIst.Rows[i]["Student_name"].ToString().Trim();
                Stu.Mobile = dtStuLIst.Rows[i]["Contact_No"].ToString().Trim();
                Stu.RollNo = dtStuLIst.Rows[i]["Roll_No"].ToString().Trim();
                Stu.RegNo = dtStuLIst.Rows[i]["ScholarNo"].ToString().Trim();

                ArrStudents.Add(Stu);
            }
            return ArrStudents.ToArray();

        }
        #endregion

        #region Password Forget
        /// <summary>
        /// Looks up the passwords for a mobile number, first among active rows of tblLogin and,
        /// when none match, in MobileDirectUser. It texts them to that number if the matched
        /// college has SMS code 103 enabled. A log row with the password masked is written to
        /// SmsSend. Only an Insert result of 1 sets the success status; otherwise a run without
        /// errors returns an object with its fields unset. Any exception is reported as "Faild"
        /// with the exception message.
        /// </summary>
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json,
        UriTemplate = "ForgetPassword/Mob={Mob}")]
        public Sucessfully ForgetPassword(string Mob)
        {
            string ch = "";
            Sucessfully objsucces = new Sucessfully();
            try
            {

                IUD.Query = "SELECT Password,ClgId From tblLogin Where UserName='" + SqlText(Mob) + "' And Active='A'";
                DataTable dt = IUD.FetchToDataBase();

                if (dt.Rows.Count == 0)
                {
                    IUD.Query = "SELECT MOBILE_USERID, PASSWORD, CLGID FROM  MobileDirectUser WHERE (MOBILE_USERID = '" + SqlText(Mob) + "')";
                    // Column lookups by name in a DataTable fall back to a case-insensitive match,
                    // so the "Password" and "ClgId" reads below also find this query's PASSWORD
                    // and CLGID columns.
                    dt = IUD.FetchToDataBase();
                }

                string pass = "";

                // Collects distinct passwords joined by ", ", so rows with "a", "b", "a" give "a,
                // b". The first row's password is taken as is, and later rows are added only if
                // they are not already in the split list.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (!pass.Split(new[] { ", " }, StringSplitOptions.None).Contains(dt.Rows[i]["Password"].ToString()))
                    {
                        if (i == 0)
                            pass = dt.Rows[0]["Password"].ToString();
                        else
                            pass = pass + ", " + dt.Rows[i]["Password"].ToString();
                    }
                }



                try
                {
                    if (dt.Rows.Count > 0)
                    {
                        string MobileMessage = "";
                        // Only the SMS text carries the real password list. LogMessage is the same
                        // text with the password masked, and that is the version stored in
                        // SmsSend.
                        MobileMessage = "प्रिय अभिभावक आपका मोबाइल " + Mob + " तथा पासवर्ड " + pass + " है |";
                        string LogMessage = "प्रिय अभिभावक आपका मोबाइल " + Mob + " तथा पासवर्ड ******** है |";
                        // The college of the first matched row decides whether sending is enabled.
                        IUD.Query = "SELECT SMSCODE, Status FROM SMSSendActive WHERE (SMSCODE = 103) AND (ClgID = '" + SqlText(dt.Rows[0]["ClgId"].ToString()) + "')";
                        DataTable dtActive = IUD.FetchToDataBase();
                        if (dtActive.Rows.Count > 0)
                        {
                            // Status is compared after ToUpper, so "True" and "true" both enable
                            // sending.
                            if (dtActive.Rows[0]["Status"].ToString().ToUpper() == "TRUE")
                            {
                                SMS sn = new SMS(Mob, MobileMessage, dt.Rows[0]["ClgId"].ToString());
                                // The N prefix marks the logged message as a Unicode literal, so
                                // its non-Latin text is stored intact.
                                IUD.Query = "INSERT INTO SmsSend (Type, MobileNo, Message, Status, clgid) VALUES ('ForgetPassword','" + SqlText(Mob) + "',N'" + SqlText(LogMessage) + "','Send','" + SqlText(dt.Rows[0]["ClgId"].ToString()) + "')";
                                ch = IUD.Insert().ToString();
                            }
                        }
                    }
                }

                catch { throw; }
                finally
                {

                }
                // ch stays "" unless the SmsSend insert ran. A missing user, a disabled SMS
                // setting or a failed insert therefore all skip this branch.
                if (ch == "1")
                {
                    objsucces.Status = "Sucess";
                    objsucces.Message = "Password Is Send Your Register Mobile No. Please Check SMS Inbox!";
                    objsucces.Id = "";
                }

            }
            catch (Exception ex)
            {
                objsucces.Status = "Faild";
                objsucces.Message = ex.Message;
                objsucces.Id = "";
            }
            finally
            {

            }

            return objsucces;

        }
        #endregion 

        #region MobileUpdate Message

        /// <summary>
        /// Writes the given value into AutoUpdate with no WHERE clause, so every row of
        /// MobAutoUpdate receives it. The response reports success when Update returns a nonzero
        /// count.
        /// </summary>
        [WebInvoke(Method = "GET",
       ResponseFormat = WebMessageFormat.Json,
       BodyStyle = WebMessageBodyStyle.Bare,
       UriTemplate = "MobileAutoUpdate/AutoUpdate={AutoUpdate}")]
        public Sucessfully MobileAutoUpdate(string AutoUpdate)
        {

            IUD.Query = "UPDATE MobAutoUpdate SET AutoUpdate = '" + SqlText(AutoUpdate) + "'";
            int Ch = IUD.Update();

            Sucessfully objsucces = new Sucessfully();

            if (Ch != 0)
            {
                objsucces.Status = "Sucess";
                objsucces.Message = "AutoUpdate Successfully Update!";
                objsucces.Id = "";
            }
            else
            {
                objsucces.Status = "Faild";
                objsucces.Message = "Not Update";
                objsucces.Id = "";
            }

            return objsucces;

        }
        #endregion MobileUpdateMessage

        #region SignUp User

        /// <summary>
        /// Returns the first MobileDirectUser row for the given user id, with fields trimmed and
        /// the password replaced by asterisks. When no row matches, an A_SignUp with no fields set
        /// is returned.
        /// </summary>
        [WebInvoke(Method = "GET",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "SignUpUserDetails/USERID={USERID}")]
        public A_SignUp SignUpUserDetails(string USERID)
        {
            IUD.Query = "SELECT STUDENT_NAME, FATHER_NAME, SCHOOL_NAME, SCHOOL_ADDRESS, CLASS, DOB, ADDRESS, MOBILE_USERID, PASSWORD, CLGID, PHOTO FROM  MobileDirectUser WHERE (MOBILE_USERID = '" + SqlText(USERID) + "')";

            DataTable dtSignUpLIst = IUD.FetchToDataBase();

            A_SignUp SignUp = new A_SignUp();

            if (dtSignUpLIst.Rows.Count > 0)
            {
               
                SignUp.STUDENT_NAME = dtSignUpLIst.Rows[0]["STUDENT_NAME"].ToString().Trim();
                SignUp.FATHER_NAME = dtSignUpLIst.Rows[0]["FATHER_NAME"].ToString().Trim();
                SignUp.SCHOOL_NAME = dtSignUpLIst.Rows[0]["SCHOOL_NAME"].ToString().Trim();
                SignUp.SCHOOL_ADDRESS = dtSignUpLIst.Rows[0]["SCHOOL_ADDRESS"].ToString().Trim();
                SignUp.CLASS = dtSignUpLIst.Rows[0]["CLASS"].ToString().Trim();
                SignUp.DOB = dtSignUpLIst.Rows[0]["DOB"].ToString().Trim();
                SignUp.ADDRESS = dtSignUpLIst.Rows[0]["ADDRESS"].ToString().Trim();
                SignUp.MOBILE_USERID = dtSignUpLIst.Rows[0]["MOBILE_USERID"].ToString().Trim();
                SignUp.PASSWORD = "********";
      
                SignUp.PHOTO = dtSignUpLIst.Rows[0]["PHOTO"].ToString().Trim();
            }

            return SignUp;
        }


        /// <summary>
        /// Registers a direct mobile user only if no MobileDirectUser row already has that
        /// MOBILE_USERID; an existing id yields "Faild" with an "already exist" message. Success is
        /// set only when Insert returns nonzero. An exception leaves Ch at 0, so the response then
        /// carries no status at all.
        /// </summary>
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json,
        UriTemplate = "PostSignUpUser")]
        public Success PostSignUpUser(A_SignUp SignUp)
        {
            MessageProperties prop = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty httpReq = prop[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty; 
            //To get Headers 
            int HeaderCount = httpReq.Headers.Count;
            //To Get Data Size
            int DataSize = Convert.ToInt32(httpReq.Headers["Content-Length"]);
           
            Success objsucces = new Success();

            int Ch = 0;

            try
            {
                IUD.Query = "SELECT STUDENT_NAME, FATHER_NAME, SCHOOL_NAME, SCHOOL_ADDRESS, CLASS, DOB, ADDRESS, MOBILE_USERID, PASSWORD, CLGID, PHOTO FROM  MobileDirectUser WHERE (MOBILE_USERID = '" + SqlText(SignUp.MOBILE_USERID) + "')";

                DataTable dt = IUD.FetchToDataBase();

                // Ch is set only on this path. The other branch fills the failure fields itself
                // and keeps Ch at 0, so the success block below doesn't overwrite them.
                if (dt.Rows.Count == 0)
                {
                    IUD.Query = "INSERT INTO MobileDirectUser (STUDENT_NAME, FATHER_NAME, SCHOOL_NAME, SCHOOL_ADDRESS, CLASS, DOB, ADDRESS, MOBILE_USERID, PASSWORD, PHOTO) VALUES ('" + SqlText(SignUp.STUDENT_NAME) + "','" + SqlText(SignUp.FATHER_NAME) + "','" + SqlText(SignUp.SCHOOL_NAME) + "','" + SqlText(SignUp.SCHOOL_ADDRESS) + "','" + SqlText(SignUp.CLASS) + "','" + SqlText(SignUp.DOB) + "','" + SqlText(SignUp.ADDRESS) + "','" + SqlText(SignUp.MOBILE_USERID) + "','" + SqlText(SignUp.PASSWORD) + "','" + SqlText(SignUp.PHOTO) + "')";
                    Ch = IUD.Insert();
                }
                else
                {
                    objsucces.Status = "Faild";
                    objsucces.Message = "User Id Is Already Exist!";
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {

            }

            if (Ch != 0)
            {
                objsucces.Status = "Success";
                objsucces.Message = "Registration Successfully";
            }

            return objsucces;

        }

        /// <summary>
        /// Saves a profile by MOBILE_USERID. It inserts a new row when the id is unknown, refuses
        /// with "Invalid Uname And Password" when the stored password differs, and otherwise
        /// updates the profile fields. The password comparison ignores case, so "Abc" matches a
        /// stored "abc". Success is reported for a nonzero insert or update count; an exception
        /// leaves Ch at 0 and no status set.
        /// </summary>
        [WebInvoke(Method = "POST",
        BodyStyle = WebMessageBodyStyle.Bare,
        ResponseFormat = WebMessageFormat.Json,
        RequestFormat = WebMessageFormat.Json,
        UriTemplate = "PostUserEditProfile")]
        public Success PostUserEditProfile(A_SignUp SignUp)
        {
            MessageProperties prop = OperationContext.Current.IncomingMessageProperties;
            HttpRequestMessageProperty httpReq = prop[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
            //To get Headers
            int HeaderCount = httpReq.Headers.Count;
            //To Get Data Size
            int DataSize = Convert.ToInt32(httpReq.Headers["Content-Length"]);

            Success objsucces = new Success();

            int Ch = 0;

            try
            {
                IUD.Query = "SELECT STUDENT_NAME, FATHER_NAME, SCHOOL_NAME, SCHOOL_ADDRESS, CLASS, DOB, ADDRESS, MOBILE_USERID, PASSWORD, CLGID, PHOTO FROM  MobileDirectUser WHERE (MOBILE_USERID = '" + SqlText(SignUp.MOBILE_USERID) + "')";

                DataTable dt = IUD.FetchToDataBase();

                if (dt.Rows.Count == 0)
                {
                    IUD.Query = "INSERT INTO MobileDirectUser (STUDENT_NAME, FATHER_NAME, SCHOOL_NAME, SCHOOL_ADDRESS, CLASS, DOB, ADDRESS, MOBILE_USERID, PASSWORD, PHOTO) VALUES ('" + SqlText(SignUp.STUDENT_NAME) + "','" + SqlText(SignUp.FATHER_NAME) + "','" + SqlText(SignUp.SCHOOL_NAME) + "','" + SqlText(SignUp.SCHOOL_ADDRESS) + "','" + SqlText(SignUp.CLASS) + "','" + SqlText(SignUp.DOB) + "','" + SqlText(SignUp.ADDRESS) + "','" + SqlText(SignUp.MOBILE_USERID) + "','" + SqlText(SignUp.PASSWORD) + "','" + SqlText(SignUp.PHOTO) + "')";
                    // An unknown id is registered here with the posted password, so this call also
                    // signs up new users.
                    Ch = IUD.Insert();
                }
                else if (!string.Equals(dt.Rows[0]["PASSWORD"].ToString(), SignUp.PASSWORD, StringComparison.OrdinalIgnoreCase))
                {
                    objsucces.Status = "Faild";
                    objsucces.Message = "Invalid Uname And Password";
                }
                else
                {
                    // The update leaves PASSWORD and MOBILE_USERID unchanged, so this call cannot
                    // change a password.
                    IUD.Query = "UPDATE MobileDirectUser SET  STUDENT_NAME ='" + SqlText(SignUp.STUDENT_NAME) + "', FATHER_NAME ='" + SqlText(SignUp.FATHER_NAME) + "', SCHOOL_NAME ='" + SqlText(SignUp.SCHOOL_NAME) + "', SCHOOL_ADDRESS ='" + SqlText(SignUp.SCHOOL_ADDRESS) + "', CLASS ='" + SqlText(SignUp.CLASS) + "', DOB ='" + SqlText(SignUp.DOB) + "', ADDRESS ='" + SqlText(SignUp.ADDRESS) + "', PHOTO ='" + SqlText(SignUp.PHOTO) + "' Where  MOBILE_USERID = '" + SqlText(SignUp.MOBILE_USERID) + "'";
                    Ch = IUD.Update();
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {

            }

            if (Ch != 0)
            {
                objsucces.Status = "Success";
                objsucces.Message = "Profile Update Successfully";
            }

            return objsucces;

        }

        #endregion
    }
}
