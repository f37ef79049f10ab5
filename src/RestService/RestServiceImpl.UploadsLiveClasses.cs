/*
 * Serves the school portal's web endpoints for class content and live classes, and holds the data
 * helpers they share. One endpoint merges homework rows and app-uploaded media into one list for a
 * school, a date range and optional class, subject and staff filters. Two other endpoints record
 * live-stream sessions for sections and list them per student or per school. Image saving, a fixed
 * term list and a school-code lookup sit beside them. Every query goes through the shared
 * IUD.Query string and the connection con, mostly by way of FetchTable and ExecuteWithParameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;

namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        /// <summary>
        /// Returns homework items first and uploaded media second, each group in its own query
        /// order. A SchoolId of exactly ten characters is treated as an employee user name. It is
        /// swapped for that employee's school code, while the original value is kept as StaffId so
        /// that results can be limited to that user's uploads. ClassID or Subject given as "0"
        /// means no filter on that column.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetAllUploadVideo_Pdf_Audio/SchoolId={SchoolId},ClassID={ClassID},Subject={Subject},FDate={FDate},ToDate={ToDate}")]
        public A_GetAllUploadVideo_Pdf_Audio[] GetAllUploadVideo_Pdf_Audio(string SchoolId, string ClassID, string Subject, string FDate, string ToDate)
        {
            // StaffId must be captured before SchoolId is overwritten below, because the staff
            // filter needs the user name and the other filters need the school code.
            string StaffId = SchoolId;
            if (SchoolId.Length == 10)
            {
                IUD.Query = "SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = @UserName)";

                DataTable dtSchool = FetchTable(IUD.Query, new Dictionary<string, object> { { "@UserName", SchoolId } });
                // If no employee matches, SchoolId keeps the ten-character value, and the queries
                // then match on it as a school code or ClgId.
                if (dtSchool.Rows.Count > 0)
                {
                    SchoolId = dtSchool.Rows[0]["Clg_Code"].ToString();
                }
            }

            DataTable dataTable = new DataTable();
            List<A_GetAllUploadVideo_Pdf_Audio> objGetAllUploadVideo_Pdf_Audio = new List<A_GetAllUploadVideo_Pdf_Audio>();

            // The right outer join keeps homework with no student submission. Status is then
            // 'Incomplete'. A linked submission counts as 'Submitted' while it has HFleg '1' and
            // no teacher text, and as 'Checked' otherwise. The school filter accepts either the
            // school code or the numeric ClgId.
            string strSql = @"SELECT DISTINCT 
                         HomeWork_Class_DateWise.H_W_ID, HomeWork_Class_DateWise.SchoolId, HomeWork_Class_DateWise.ClassID, HomeWork_Class_DateWise.Subject, HomeWork_Class_DateWise.Section, 
                         HomeWork_Class_DateWise.Type, HomeWork_Class_DateWise.Text, HomeWork_Class_DateWise.LinkUrl, HomeWork_Class_DateWise.BaseImage, HomeWork_Class_DateWise.HWDate, 
                         HomeWork_Class_DateWise.RectimeStam, tbl_college.ClgId, SubjectInfo.Sub_Code, SubjectInfo.SubjectName, HomeWorkSbmitStudentsWise.StuRet_H_W_ID, 
                         CASE WHEN Isnull(HomeWorkSbmitStudentsWise.StuRet_H_W_ID, 0) > 0 THEN CASE WHEN (HomeWorkSbmitStudentsWise.Tech_Text IS NULL) AND (HomeWorkSbmitStudentsWise.HFleg = '1') 
                         THEN 'Submitted' ELSE 'Checked' END ELSE 'Incomplete' END AS Status, MasterClass.Class_Name, Section.SectionName
FROM            HomeWorkSbmitStudentsWise INNER JOIN
                         Section ON HomeWorkSbmitStudentsWise.Section = Section.SectionID AND HomeWorkSbmitStudentsWise.ClassID = Section.MCSID RIGHT OUTER JOIN
                         HomeWork_Class_DateWise INNER JOIN
                         tbl_college ON HomeWork_Class_DateWise.SchoolId = tbl_college.Clg_Code INNER JOIN
                         SubjectInfo ON HomeWork_Class_DateWise.Subject = SubjectInfo.SubjectId AND HomeWork_Class_DateWise.ClassID = SubjectInfo.MCSID AND tbl_college.ClgId = SubjectInfo.ClgId INNER JOIN
                         MasterClass INNER JOIN
                         Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code ON HomeWork_Class_DateWise.ClassID = Master_Class_Stream.Class_Stre_Code ON 
                         Section.ClgId = tbl_college.ClgId AND HomeWorkSbmitStudentsWise.H_W_ID = HomeWork_Class_DateWise.H_W_ID
 Where (HomeWork_Class_DateWise.SchoolId=@SchoolId OR tbl_college.ClgId=@SchoolId) AND (HomeWork_Class_DateWise.HWDate Between @FDate And @ToDate) AND (HomeWork_Class_DateWise.Visible = 1) ";
            // Only optional clauses are appended here. ORDER BY must come last, so it is added
            // after every filter.
            if (StaffId.Length == 10)
            {
                strSql = strSql + "  AND (HomeWork_Class_DateWise.USER_ID=@StaffId) ";

            }
            if (ClassID != "0")
            {
                strSql = strSql + "  AND (HomeWork_Class_DateWise.ClassID=@ClassID) ";
            }
            if (Subject != "0")
            {
                strSql = strSql + "  AND (HomeWork_Class_DateWise.Subject=@Subject) ";
            }

            strSql = strSql + " ORDER BY SubjectInfo.SubjectName,HomeWork_Class_DateWise.H_W_ID " ;
            SqlDataAdapter da = new SqlDataAdapter(strSql, con);
            // All six parameters are always added, even when the clause that uses them was not
            // appended; an unused parameter is harmless. FDate and ToDate are passed as the raw
            // strings from the URL.
            da.SelectCommand.Parameters.AddWithValue("@SchoolId", SchoolId ?? "");
            da.SelectCommand.Parameters.AddWithValue("@FDate", FDate ?? "");
            da.SelectCommand.Parameters.AddWithValue("@ToDate", ToDate ?? "");
            da.SelectCommand.Parameters.AddWithValue("@StaffId", StaffId ?? "");
            da.SelectCommand.Parameters.AddWithValue("@ClassID", ClassID ?? "");
            da.SelectCommand.Parameters.AddWithValue("@Subject", Subject ?? "");
            // This query opens and closes con itself instead of using FetchTable, and Fill runs
            // between the Open and the Close.
            con.Open();
            da.Fill(dataTable);
            con.Close();


            // OldSubject and PartNo carry state across rows. Rows come sorted by subject name, so
            // equal subject-and-section labels sit next to each other and can be numbered as
            // parts.
            string OldSubject = "";
            int PartNo = 1;
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                A_GetAllUploadVideo_Pdf_Audio objA_GetAllUploadVideo_Pdf_Audio = new A_GetAllUploadVideo_Pdf_Audio();

                objA_GetAllUploadVideo_Pdf_Audio.H_W_ID = dataTable.Rows[i]["H_W_ID"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.SchoolId = dataTable.Rows[i]["SchoolId"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.Class = dataTable.Rows[i]["Class_Name"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.SubjectId = dataTable.Rows[i]["Subject"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.SubjectCode = dataTable.Rows[i]["Sub_Code"].ToString().Trim();

                // Homework rows are always reported with extension JPG, because their file link,
                // when set, points at a .jpg named after H_W_ID.
                objA_GetAllUploadVideo_Pdf_Audio.Ext = "JPG";
                objA_GetAllUploadVideo_Pdf_Audio.Title = dataTable.Rows[i]["Text"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.LinkUrl = dataTable.Rows[i]["LinkUrl"].ToString().Trim();
                // FileUrl is set only when BaseImage has content; otherwise it stays at the
                // object's default.
                if (!string.IsNullOrEmpty(dataTable.Rows[i]["BaseImage"].ToString()))
                {
                    try
                    {
                        objA_GetAllUploadVideo_Pdf_Audio.FileUrl = "http://login.school-portal.example/Homework/" + dataTable.Rows[i]["H_W_ID"].ToString() + ".jpg";
                    }
                    catch
                    {
                        objA_GetAllUploadVideo_Pdf_Audio.FileUrl = "http://login.school-portal.example/Homework/NoDoc.png";
                    }
                }

                if (i == 0)
                    objA_GetAllUploadVideo_Pdf_Audio.SubjectName = dataTable.Rows[i]["SubjectName"].ToString().Trim() + ", Sec-"+ dataTable.Rows[i]["SectionName"].ToString().Trim();
                else
                {
                    // Worked trace for three rows labelled "Math, Sec-A": row 0 gets "Math,
                    // Sec-A". Row 1 matches, and since PartNo is 1 it renames row 0 to "Math
                    // PART-1, Sec-A", then takes PART-2, and PartNo becomes 2. Row 2 matches and
                    // takes PART-3.
                    if (OldSubject == dataTable.Rows[i]["SubjectName"].ToString().Trim() + ", Sec-" + dataTable.Rows[i]["SectionName"].ToString().Trim())
                    {
                        if (PartNo == 1)
                        {
                            // Indexing the list with i - 1 works because exactly one item is added
                            // for every row, so list positions match row positions.
                            objGetAllUploadVideo_Pdf_Audio[i - 1].SubjectName = dataTable.Rows[i]["SubjectName"].ToString().Trim() + " PART-" + PartNo.ToString()+ ", Sec-" + dataTable.Rows[i]["SectionName"].ToString().Trim();
                        }
                        objA_GetAllUploadVideo_Pdf_Audio.SubjectName = dataTable.Rows[i]["SubjectName"].ToString().Trim() + "  PART-" + (PartNo + 1).ToString()+ ", Sec-" + dataTable.Rows[i]["SectionName"].ToString().Trim();
                        PartNo = PartNo + 1;
                    }
                    else
                    {
                        // A new subject or section restarts numbering, so its first repeat again
                        // relabels the row before it as PART-1.
                        PartNo = 1;
                        objA_GetAllUploadVideo_Pdf_Audio.SubjectName = dataTable.Rows[i]["SubjectName"].ToString().Trim() + ", Sec-" + dataTable.Rows[i]["SectionName"].ToString().Trim();

                    }
                }
                OldSubject = dataTable.Rows[i]["SubjectName"].ToString().Trim() + ", Sec-" + dataTable.Rows[i]["SectionName"].ToString().Trim();
                objGetAllUploadVideo_Pdf_Audio.Add(objA_GetAllUploadVideo_Pdf_Audio);


            }

            // Media IDs get a 'V' prefix, which sets them apart from numeric homework IDs in the
            // combined array. Unlike the homework query, this one matches only on the school code
            // and not on ClgId.
            IUD.Query = @"SELECT   'V' + CAST(UploadVideoByApp.VH_W_ID AS varchar) AS H_W_ID, UploadVideoByApp.SchoolId, UploadVideoByApp.ClassID, UploadVideoByApp.Section, UploadVideoByApp.Subject, SubjectInfo.Sub_Code, 
                         UploadVideoByApp.VHWDate, UploadVideoByApp.FileName, UploadVideoByApp.FileEXT, UploadVideoByApp.Hyperlink, UploadVideoByApp.Title, SubjectInfo.SubjectName, MasterClass.Class_Name, 
                         Master_Class_Stream.Class_Stre_Code
FROM            MasterClass INNER JOIN
                         Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code INNER JOIN
                         UploadVideoByApp INNER JOIN
                         SubjectInfo ON UploadVideoByApp.Subject = SubjectInfo.SubjectId AND UploadVideoByApp.ClassID = SubjectInfo.MCSID INNER JOIN
                         tbl_college ON UploadVideoByApp.SchoolId = tbl_college.Clg_Code AND SubjectInfo.ClgId = tbl_college.ClgId ON Master_Class_Stream.Class_Stre_Code = UploadVideoByApp.ClassID WHERE " +
                         " (UploadVideoByApp.SchoolId = @SchoolId) And (UploadVideoByApp.Visibility = 'True') And (UploadVideoByApp.VHWDate Between @FDate And @ToDate) ";
            // Here the dates are parsed and re-formatted as day, abbreviated month name and
            // four-digit year before binding. An unparsable FDate or ToDate throws at this point.
            Dictionary<string, object> videoValues = new Dictionary<string, object>
            {
                { "@SchoolId", SchoolId },
                { "@FDate", Convert.ToDateTime(FDate).ToString("dd-MMM-yyyy") },
                { "@ToDate", Convert.ToDateTime(ToDate).ToString("dd-MMM-yyyy") },
                { "@ClassID", ClassID },
                { "@Subject", Subject },
                { "@StaffId", StaffId }
            };



            if (StaffId.Length == 10)
            {

                IUD.Query = IUD.Query + "  AND (UploadVideoByApp.USER_ID=@StaffId) ";

            }

            if (ClassID != "0")
            {
            IUD.Query = IUD.Query + "   AND (UploadVideoByApp.ClassID = @ClassID) ";
            }
            if (Subject != "0")
            {
            IUD.Query = IUD.Query + "  AND (UploadVideoByApp.Subject=@Subject) ";
            }

            // There is no secondary sort key, so the order of media within one subject is whatever
            // the database returns.
            IUD.Query = IUD.Query + "  ORDER BY SubjectInfo.SubjectName ";

            DataTable dataTable2 = FetchTable(IUD.Query, videoValues);


            for (int i = 0; i < dataTable2.Rows.Count; i++)
            {
                A_GetAllUploadVideo_Pdf_Audio objA_GetAllUploadVideo_Pdf_Audio = new A_GetAllUploadVideo_Pdf_Audio();

                objA_GetAllUploadVideo_Pdf_Audio.H_W_ID = dataTable2.Rows[i]["H_W_ID"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.SchoolId = dataTable2.Rows[i]["SchoolId"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.Title = dataTable2.Rows[i]["Title"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.Class = dataTable2.Rows[i]["Class_Name"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.SubjectId = dataTable2.Rows[i]["Subject"].ToString().Trim();
                objA_GetAllUploadVideo_Pdf_Audio.SubjectCode = dataTable2.Rows[i]["Sub_Code"].ToString().Trim();

                // FileEXT has its dots removed and is upper-cased, so ".mp4" becomes "MP4". Ext
                // stores that value and the subject label shows it in brackets, for example
                // "Science (MP4)".
                objA_GetAllUploadVideo_Pdf_Audio.SubjectName = dataTable2.Rows[i]["SubjectName"].ToString().Trim() + " (" + dataTable2.Rows[i]["FileEXT"].ToString().Replace(".", "").ToUpper() + ")";
                objA_GetAllUploadVideo_Pdf_Audio.Ext = dataTable2.Rows[i]["FileEXT"].ToString().Replace(".", "").ToUpper();
                objA_GetAllUploadVideo_Pdf_Audio.LinkUrl = dataTable2.Rows[i]["Hyperlink"].ToString().Trim();
                // Rows with no stored file name get the portal's NoDoc.png placeholder, so every
                // media item has a FileUrl.
                if (!string.IsNullOrEmpty(dataTable2.Rows[i]["FileName"].ToString()))
                {
                    objA_GetAllUploadVideo_Pdf_Audio.FileUrl = "http://login.school-portal.example/UploadVideoByApp/" + dataTable2.Rows[i]["FileName"].ToString().Trim();
                }
                else
                {
                    objA_GetAllUploadVideo_Pdf_Audio.FileUrl = "http://login.school-portal.example/Homework/NoDoc.png";
                }
                objGetAllUploadVideo_Pdf_Audio.Add(objA_GetAllUploadVideo_Pdf_Audio);


            }

            return objGetAllUploadVideo_Pdf_Audio.ToArray();
        }

        /// <summary>
        /// Inserts one or more OnlineLiveStream rows for a posted live class, and returns a Success
        /// object rather than throwing. The branch depends on how ClassID and Section are written.
        /// A Section of "0" expands to every section that has students in the class. "::" in
        /// Section alone splits into one row per section. "::" in ClassID expands across classes
        /// through a database lookup. Any other input inserts a single row. Request headers are
        /// stored alongside every row.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "PostLiveStream",
        BodyStyle = WebMessageBodyStyle.Bare,
        ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
        public Success PostLiveStream(A_GetStudentWiseLiveStream StudentWiseLiveStream)
        {
            Success success = new Success();

            var incomingRequest = WebOperationContext.Current.IncomingRequest;
            WebHeaderCollection headerCollection = incomingRequest.Headers;

            string VERSION = "";
            string USER_ID = "";
            string PHONE_NO = "";
            string PASSWORD = "";
            string User_Agent = "";
            try
            {

                // Absent headers come back as null. They are bound as empty strings, because the
                // helpers replace null values with "".
                VERSION = headerCollection["VERSION"];
                USER_ID = headerCollection["USER_ID"];
                PHONE_NO = headerCollection["PHONE_NO"];
                PASSWORD = headerCollection["PASSWORD"];
                User_Agent = headerCollection["User-Agent"];

                MessageProperties messageProperties = OperationContext.Current.IncomingMessageProperties;
                HttpRequestMessageProperty httpRequestMessage = messageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;

                var headerCount = httpRequestMessage.Headers.Count;
                var length = Convert.ToInt32(httpRequestMessage.Headers["Content-Length"]);

                // Uses the same ten-character user-name rule as the listing endpoint. Only
                // Clg_Code is used from the result, although StaffID is selected too.
                if (StudentWiseLiveStream.SchoolId.Length == 10)
                {
                    IUD.Query = "SELECT Employee.StaffID, tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = @UserName)";

                    DataTable dtSchool = FetchTable(IUD.Query, new Dictionary<string, object> { { "@UserName", StudentWiseLiveStream.SchoolId } });
                    if (dtSchool.Rows.Count > 0)
                    {
                        StudentWiseLiveStream.SchoolId = dtSchool.Rows[0]["Clg_Code"].ToString();
                    }
                }
                try
                {
                    // This dictionary is shared by every insert below. The per-row keys are set
                    // through the indexer, which adds the key the first time and overwrites it
                    // afterwards, so repeating this inside loops never raises a duplicate-key
                    // error.
                    Dictionary<string, object> streamValues = new Dictionary<string, object>
                    {
                        { "@SchoolId", StudentWiseLiveStream.SchoolId },
                        { "@Title", StudentWiseLiveStream.Text },
                        { "@StreamUrl", StudentWiseLiveStream.Hyperlink },
                        { "@StaffID", StudentWiseLiveStream.StaffID },
                        { "@StartTime", StudentWiseLiveStream.StartTime },
                        { "@EndTime", StudentWiseLiveStream.EndTime },
                        { "@VERSION", VERSION },
                        { "@USER_ID", USER_ID },
                        { "@PHONE_NO", PHONE_NO },
                        { "@PASSWORD", PASSWORD },
                        { "@User_Agent", User_Agent }
                    };
                    // A null Section or ClassID throws here and is reported through the inner
                    // catch as a failure.
                    if (StudentWiseLiveStream.Section.ToString() == "0" && !(StudentWiseLiveStream.Section.Contains(@"::")) && !(StudentWiseLiveStream.ClassID.Contains(@"::")))
                    {

                        // Finds the distinct sections that actually contain students of this class
                        // and school, so a class with no enrolled students gets no rows.
                        IUD.Query = "SELECT DISTINCT Section.SectionName, Section.SectionID FROM tbl_college INNER JOIN Student ON tbl_college.ClgId = Student.ClgId INNER JOIN " +
                             " Section ON Student.MCSID = Section.MCSID AND Student.Section = Section.SectionID WHERE (tbl_college.Clg_Code = @SchoolId) AND (Student.MCSID = @ClassID)";
                        DataTable dt = FetchTable(IUD.Query, new Dictionary<string, object> { { "@SchoolId", StudentWiseLiveStream.SchoolId }, { "@ClassID", StudentWiseLiveStream.ClassID } });

                        for (int i = 0; i < dt.Rows.Count; i++)
                        {

                            IUD.Query = "INSERT INTO OnlineLiveStream (SchoolId, ClassID, Section, Subject, Live_Class_Date, Title, Stram_Url, StaffID, StartTime, EndTime,VERSION,USER_ID,PHONE_NO,PASSWORD,User_Agent) VALUES " +
                                "(@SchoolId, @ClassID, @Section, @Subject, @LiveDate, @Title, @StreamUrl, @StaffID, @StartTime, @EndTime, @VERSION, @USER_ID, @PHONE_NO, @PASSWORD, @User_Agent)";
                            streamValues["@ClassID"] = StudentWiseLiveStream.ClassID;
                            streamValues["@Section"] = dt.Rows[i]["SectionID"].ToString();
                            streamValues["@Subject"] = StudentWiseLiveStream.Subject;
                            streamValues["@LiveDate"] = Convert.ToDateTime(StudentWiseLiveStream.HWDate).ToString("dd-MMM-yyyy");
                            ExecuteWithParameters(IUD.Query, streamValues);

                        }
                    }
                    else if (StudentWiseLiveStream.Section.Contains(@"::")  && !(StudentWiseLiveStream.ClassID.Contains(@"::")))
                    {
                        // "A::B" becomes "A:B" and then splits into ["A", "B"], giving one insert
                        // per section. Empty pieces are kept, so a trailing "::" yields an insert
                        // with an empty Section.
                        string[] strSection = StudentWiseLiveStream.Section.Replace("::", ":").Split(':');
                        for (int i = 0; i < strSection.Length ; i++)
                        {
                            IUD.Query = "INSERT INTO OnlineLiveStream (SchoolId, ClassID, Section, Subject, Live_Class_Date, Title, Stram_Url, StaffID, StartTime, EndTime,VERSION,USER_ID,PHONE_NO,PASSWORD,User_Agent) VALUES " +
                             "(@SchoolId, @ClassID, @Section, @Subject, @LiveDate, @Title, @StreamUrl, @StaffID, @StartTime, @EndTime, @VERSION, @USER_ID, @PHONE_NO, @PASSWORD, @User_Agent)";
                            streamValues["@ClassID"] = StudentWiseLiveStream.ClassID;
                            streamValues["@Section"] = strSection[i];
                            streamValues["@Subject"] = StudentWiseLiveStream.Subject;
                            streamValues["@LiveDate"] = Convert.ToDateTime(StudentWiseLiveStream.HWDate).ToString("dd-MMM-yyyy");
                            ExecuteWithParameters(IUD.Query, streamValues);
                        }

                        
                    }
                    else if (StudentWiseLiveStream.ClassID.Contains(@"::"))
                    {
                        // A separate dictionary is used here because the IN lists need numbered
                        // parameters that the insert does not use.
                        Dictionary<string, object> filterValues = new Dictionary<string, object>
                        {
                            { "@SchoolId", StudentWiseLiveStream.SchoolId },
                            { "@Subject", StudentWiseLiveStream.Subject }
                        };
                        List<string> classParameters = new List<string>();
                        // "5::7" becomes "5,7", giving @ClassID0 = "5" and @ClassID1 = "7". The
                        // placeholders, not the values, are joined into the SQL text, so the
                        // values stay bound as parameters.
                        string[] strClass = StudentWiseLiveStream.ClassID.Replace("::", ",").Split(',');
                        for (int i = 0; i < strClass.Length; i++)
                        {
                            classParameters.Add("@ClassID" + i);
                            filterValues.Add("@ClassID" + i, strClass[i]);
                            if (i == 0)
                                StudentWiseLiveStream.ClassID = "'" + strClass[i] + "'";
                            else
                                StudentWiseLiveStream.ClassID = StudentWiseLiveStream.ClassID + ",'" + strClass[i] + "'";

                        }
                        List<string> sectionParameters = new List<string>();
                        // After this loop Section holds the pieces joined by commas. A single "0"
                        // stays "0", which skips the section filter below and covers every section
                        // of the listed classes.
                        string[] strSection = StudentWiseLiveStream.Section.Replace("::", ",").Split(',');
                        for (int i = 0; i < strSection.Length; i++)
                        {
                            sectionParameters.Add("@Section" + i);
                            filterValues.Add("@Section" + i, strSection[i]);
                            if (i == 0)
                                StudentWiseLiveStream.Section = strSection[i];
                            else
                                StudentWiseLiveStream.Section = StudentWiseLiveStream.Section + "," + strSection[i];

                        }

                        // Here Subject is compared with Sub_Code. Each matching class and section
                        // row then supplies its own MCSID, SectionID and SubjectId for the insert,
                        // so the stored Subject is an ID even though the request sent a code.
                        IUD.Query = @"SELECT DISTINCT Student.MCSID, Section.SectionID, SubjectInfo.SubjectId, SubjectInfo.Sub_Code FROM MasterClass INNER JOIN
                         Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code INNER JOIN
                         MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code INNER JOIN
                         tbl_college INNER JOIN
                         Student ON tbl_college.ClgId = Student.ClgId INNER JOIN
                         Section ON Student.MCSID = Section.MCSID AND Student.Section = Section.SectionID ON Master_Class_Stream.Class_Stre_Code = Student.MCSID INNER JOIN
                         SubjectInfo ON Student.MCSID = SubjectInfo.MCSID AND Student.ClgId = SubjectInfo.ClgId
                         WHERE  (tbl_college.Clg_Code = @SchoolId) AND (Student.MCSID IN (" + string.Join(",", classParameters) + ")) AND (SubjectInfo.Sub_Code = @Subject)";
                        if (StudentWiseLiveStream.Section != "0")
                        {
                            IUD.Query = IUD.Query + " AND (Section.SectionID IN (" + string.Join(",", sectionParameters) + ")) ";
                        }


                        DataTable dt = FetchTable(IUD.Query, filterValues);
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {

                            IUD.Query = "INSERT INTO OnlineLiveStream (SchoolId, ClassID, Section, Subject, Live_Class_Date, Title, Stram_Url, StaffID, StartTime, EndTime,VERSION,USER_ID,PHONE_NO,PASSWORD,User_Agent) VALUES " +
                                          "(@SchoolId, @ClassID, @Section, @Subject, @LiveDate, @Title, @StreamUrl, @StaffID, @StartTime, @EndTime, @VERSION, @USER_ID, @PHONE_NO, @PASSWORD, @User_Agent)";
                            streamValues["@ClassID"] = dt.Rows[i]["MCSID"].ToString();
                            streamValues["@Section"] = dt.Rows[i]["SectionID"].ToString();
                            streamValues["@Subject"] = dt.Rows[i]["SubjectId"].ToString();
                            streamValues["@LiveDate"] = Convert.ToDateTime(StudentWiseLiveStream.HWDate).ToString("dd-MMM-yyyy");
                            ExecuteWithParameters(IUD.Query, streamValues);
                        }
                    }
                    else
                    {
                        // The fallback takes the request's ClassID, Section and Subject as given
                        // and inserts exactly one row.
                        IUD.Query = "INSERT INTO OnlineLiveStream (SchoolId, ClassID, Section, Subject, Live_Class_Date, Title, Stram_Url, StaffID, StartTime, EndTime,VERSION,USER_ID,PHONE_NO,PASSWORD,User_Agent) VALUES " +
                            "(@SchoolId, @ClassID, @Section, @Subject, @LiveDate, @Title, @StreamUrl, @StaffID, @StartTime, @EndTime, @VERSION, @USER_ID, @PHONE_NO, @PASSWORD, @User_Agent)";
                        streamValues["@ClassID"] = StudentWiseLiveStream.ClassID;
                        streamValues["@Section"] = StudentWiseLiveStream.Section;
                        streamValues["@Subject"] = StudentWiseLiveStream.Subject;
                        streamValues["@LiveDate"] = Convert.ToDateTime(StudentWiseLiveStream.HWDate).ToString("dd-MMM-yyyy");
                        ExecuteWithParameters(IUD.Query, streamValues);
                    }
                  



                    // Success is reported only after every insert in the chosen branch has run
                    // without throwing.
                    success.Status = "Success";
                    success.Message = "Update Marks Successfully";
                    return success;
                }
                catch (Exception ex)
                {
                    // The inner catch covers failures in the inserts, the lookups and date parsing
                    // after the school lookup. The outer catch handles failures in header reading
                    // and the school lookup.
                    success.Status = "Faild";
                    success.Message = ex.Message;
                    return success;
                }
                finally
                {

                }
            }
            catch (Exception ex)
            {
                success.Status = "Faild";
                success.Message = ex.Message;
                return success;
            }
            finally
            {

            }

        }

        /// <summary>
        /// Lists live-class sessions on one date for a school. They are limited to one student
        /// unless StudentId is "0". Because each row joins a Student, the all-students form returns
        /// a session once for every enrolled student in that class and section. Display names
        /// replace IDs in ClassID, Section, Subject and StaffID, and Status is computed from the
        /// current server time.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json,
       BodyStyle = WebMessageBodyStyle.Bare,
       UriTemplate = "GetStudentWiseLiveStream/SchoolId={SchoolId},StudentId={StudentId},Date={Date}")]
        public A_GetStudentWiseLiveStream[] GetStudentWiseLiveStream(string SchoolId,string StudentId, string Date)
        {
            DataTable dataTable = new DataTable();
            // Same rule as the other endpoints: a ten-character SchoolId is resolved to the
            // employee's school code when a match exists.
            if (SchoolId.Length == 10)
            {
                IUD.Query = "SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = @UserName)";
                
                DataTable dtSchool = FetchTable(IUD.Query, new Dictionary<string, object> { { "@UserName", SchoolId } });
                if (dtSchool.Rows.Count > 0)
                {
                    SchoolId = dtSchool.Rows[0]["Clg_Code"].ToString();
                }
            }
            List<A_GetStudentWiseLiveStream> objGetStudentWiseLiveStream = new List<A_GetStudentWiseLiveStream>();

            IUD.Query = @"SELECT DISTINCT 
                         OnlineLiveStream.Live_ID, OnlineLiveStream.SchoolId, OnlineLiveStream.ClassID, OnlineLiveStream.Subject, OnlineLiveStream.Section, OnlineLiveStream.Title, OnlineLiveStream.Stram_Url, 
                         OnlineLiveStream.Live_Class_Date, OnlineLiveStream.StaffID, Student.StudentId, tbl_college.ClgId, SubjectInfo.Sub_Code, SubjectInfo.SubjectName, MasterClass.Class_Name, Section.SectionName, 
                         Student.Student_name, Employee.StaffName, OnlineLiveStream.StartTime, OnlineLiveStream.EndTime, OnlineLiveStream.Status
FROM            Student INNER JOIN
                         OnlineLiveStream INNER JOIN
                         tbl_college ON OnlineLiveStream.SchoolId = tbl_college.Clg_Code INNER JOIN
                         SubjectInfo ON OnlineLiveStream.Subject = SubjectInfo.SubjectId AND OnlineLiveStream.ClassID = SubjectInfo.MCSID AND tbl_college.ClgId = SubjectInfo.ClgId INNER JOIN
                         MasterClass INNER JOIN
                         Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code ON SubjectInfo.MCSID = Master_Class_Stream.Class_Stre_Code ON Student.ClgId = tbl_college.ClgId AND 
                         Student.MCSID = OnlineLiveStream.ClassID AND Student.Section = OnlineLiveStream.Section INNER JOIN
                         Section ON Student.Section = Section.SectionID AND Student.MCSID = Section.MCSID AND Student.ClgId = Section.ClgId INNER JOIN
                         Employee ON OnlineLiveStream.StaffID = Employee.StaffID ";
            // The two WHERE variants differ only in the student filter; @StudentId is bound in
            // both cases but referenced only in the first.
            if (StudentId != "0")
            {
                IUD.Query = IUD.Query + " WHERE (Student.StudentId = @StudentId) AND (OnlineLiveStream.Live_Class_Date = @LiveDate) AND (tbl_college.Clg_Code=@SchoolId OR tbl_college.ClgId=@SchoolId) ORDER BY SubjectInfo.SubjectName";
            }
            else
            {
                IUD.Query = IUD.Query + " WHERE (OnlineLiveStream.Live_Class_Date = @LiveDate) AND (tbl_college.Clg_Code=@SchoolId OR tbl_college.ClgId=@SchoolId) ORDER BY SubjectInfo.SubjectName";
            }
           

            // Date is parsed and re-formatted as day, abbreviated month and year to match
            // Live_Class_Date. An unparsable Date throws out of this method.
            DataTable dataTable2 = FetchTable(IUD.Query, new Dictionary<string, object>
            {
                { "@StudentId", StudentId },
                { "@LiveDate", Convert.ToDateTime(Date).ToString("dd-MMM-yyyy") },
                { "@SchoolId", SchoolId }
            });


            for (int i = 0; i < dataTable2.Rows.Count; i++)
            {
                A_GetStudentWiseLiveStream objA_GetStudentWiseLiveStream = new A_GetStudentWiseLiveStream();

                objA_GetStudentWiseLiveStream.Live_ID = dataTable2.Rows[i]["Live_ID"].ToString().Trim();
                // SchoolId echoes the resolved school code rather than a column from the row.
                objA_GetStudentWiseLiveStream.SchoolId = SchoolId;
                objA_GetStudentWiseLiveStream.ClassID = dataTable2.Rows[i]["Class_Name"].ToString().Trim();
                objA_GetStudentWiseLiveStream.Section = dataTable2.Rows[i]["SectionName"].ToString().Trim();
                objA_GetStudentWiseLiveStream.Subject = dataTable2.Rows[i]["SubjectName"].ToString().Trim();
                objA_GetStudentWiseLiveStream.HWDate = dataTable2.Rows[i]["Live_Class_Date"].ToString().Trim();
                objA_GetStudentWiseLiveStream.StaffID = dataTable2.Rows[i]["StaffName"].ToString().Trim();
                objA_GetStudentWiseLiveStream.Text = dataTable2.Rows[i]["Title"].ToString().Trim();
                objA_GetStudentWiseLiveStream.Hyperlink = dataTable2.Rows[i]["Stram_Url"].ToString().Trim();
                objA_GetStudentWiseLiveStream.StartTime = dataTable2.Rows[i]["StartTime"].ToString().Trim();
                objA_GetStudentWiseLiveStream.EndTime = dataTable2.Rows[i]["EndTime"].ToString().Trim();
                try
                {
                    // The stored times must parse as DateTime; if either fails, the catch leaves
                    // Status unset for that item and the item is still added.
                    DateTime startTime = Convert.ToDateTime(dataTable2.Rows[i]["StartTime"].ToString());
                    DateTime endTime = Convert.ToDateTime(dataTable2.Rows[i]["EndTime"].ToString());                   
                    DateTime compareTime = DateTime.Now;

                    // The comparisons are strict, so a time between start and end is "Current",
                    // before start is "Upcoming" and after end is "Over". When the current time
                    // equals the start or the end exactly, the last branch applies.
                    if ((compareTime > startTime) && (compareTime < endTime))
                        objA_GetStudentWiseLiveStream.Status = "Current";
                    else if (compareTime < startTime)
                        objA_GetStudentWiseLiveStream.Status = "Upcoming";
                    else if (compareTime > endTime)
                        objA_GetStudentWiseLiveStream.Status = "Over";
                    else
                        objA_GetStudentWiseLiveStream.Status = "Upcomming";
                }
                catch (Exception)
                {
                    
                }
                finally
                {
                }
                objGetStudentWiseLiveStream.Add(objA_GetStudentWiseLiveStream);

            }
            return objGetStudentWiseLiveStream.ToArray();
        }
        /// <summary>
        /// Decodes the bytes as an image and writes it to the given path as JPEG at quality 40. It
        /// returns true on success, and false when any step throws, including undecodable bytes or
        /// an unwritable path.
        /// </summary>
        public static bool SaveImageFile(byte[] ImageFileContent, string ImagePathWithImageName)
        {
            try
            {
                Image image1;
                Bitmap bm;
                using (var ms = new MemoryStream(ImageFileContent))
                {
                    // The image is copied into a new Bitmap inside the using block. GDI+ needs the
                    // source stream for as long as an image loaded from it is alive, and the copy
                    // does not depend on the stream after it is disposed.
                    image1 = Image.FromStream(ms);
                    bm = new Bitmap(image1);
                }
                // If no codec matches JPEG, GetEncoder returns null and Save then throws, which
                // ends in the false return.
                ImageCodecInfo myImageCodecInfo = GetEncoder(ImageFormat.Jpeg);
                System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, 40L);
                myEncoderParameters.Param[0] = myEncoderParameter;
                bm.Save(ImagePathWithImageName, myImageCodecInfo, myEncoderParameters);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Scans the codec list from GetImageDecoders and returns the first codec whose FormatID
        /// equals the format's Guid, or null if none matches.
        /// </summary>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a fixed list of eight assessment periods with IDs "1" to "8": four terms, then
        /// two class tests and two unit tests. No database query is made.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Bare,
        UriTemplate = "GetAllTerm")]
        public A_Term[] GetAllTerm()
        {
            DataTable dataTable = new DataTable();
            List<A_Term> objTermList = new List<A_Term>();
           // One variable is reused for every entry, but each entry is a new instance, so the list
           // items do not share state.
           A_Term objA_Term = new A_Term();
            objA_Term.TermID = "1";
            objA_Term.TermText = "I Term";
            objTermList.Add(objA_Term);

             objA_Term = new A_Term();
            objA_Term.TermID = "2";
            objA_Term.TermText = "II Term";
            objTermList.Add(objA_Term);

             objA_Term = new A_Term();
            objA_Term.TermID = "3";
            objA_Term.TermText = "III Term";
            objTermList.Add(objA_Term);

            objA_Term = new A_Term();
            objA_Term.TermID = "4";
            objA_Term.TermText = "IV Term";
            objTermList.Add(objA_Term);

             objA_Term = new A_Term();
            objA_Term.TermID = "5";
            objA_Term.TermText = "Class Test Ist";
            objTermList.Add(objA_Term);

             objA_Term = new A_Term();
            objA_Term.TermID = "6";
            objA_Term.TermText = "Class Test IInd";
            objTermList.Add(objA_Term);

             objA_Term = new A_Term();
            objA_Term.TermID = "7";
            objA_Term.TermText = "Unit Test Ist";
            objTermList.Add(objA_Term);

             objA_Term = new A_Term();
            objA_Term.TermID = "8";
            objA_Term.TermText = "Unit Test IInd";
            objTermList.Add(objA_Term);


            return objTermList.ToArray();
        }
        /// <summary>
        /// Maps a school code to its numeric ClgId, returning 0 when no school matches. int.Parse
        /// throws if the stored ClgId is not integer text.
        /// </summary>
        protected int GetSchoolID(string SchoolCode)
        {
            int SchoolID = 0;
            IUD.Query = "SELECT Clg_Code, ClgId FROM tbl_college WHERE (Clg_Code = @SchoolCode)";
            DataTable dataTable = FetchTable(IUD.Query, new Dictionary<string, object> { { "@SchoolCode", SchoolCode } });
            if (dataTable.Rows.Count > 0)
            {
                SchoolID = int.Parse(dataTable.Rows[0]["ClgId"].ToString());
            }
            return SchoolID;
        }

        /// <summary>
        /// Runs a SELECT with every dictionary entry bound as a parameter, and null values are
        /// bound as empty strings. Fill opens con if it is closed and restores its state
        /// afterwards, so callers need not open it. Extra entries that the query never references
        /// are allowed.
        /// </summary>
        private DataTable FetchTable(string query, Dictionary<string, object> values)
        {
            DataTable table = new DataTable();
            using (SqlDataAdapter adapter = new SqlDataAdapter(query, con))
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    adapter.SelectCommand.Parameters.AddWithValue(value.Key, value.Value ?? "");
                }
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// Runs a non-query statement with the same null-to-empty binding as FetchTable. The
        /// connection is opened only if it was not already open, and the finally block closes it
        /// only in that case, so a connection the caller had opened stays open even when the
        /// command throws.
        /// </summary>
        private void ExecuteWithParameters(string query, Dictionary<string, object> values)
        {
            using (SqlCommand command = new SqlCommand(query, con))
            {
                foreach (KeyValuePair<string, object> value in values)
                {
                    command.Parameters.AddWithValue(value.Key, value.Value ?? "");
                }
                bool opened = con.State != ConnectionState.Open;
                if (opened)
                    con.Open();
                try
                {
                    command.ExecuteNonQuery();
                }
                finally
                {
                    if (opened)
                        con.Close();
                }
            }
        }
        

    }
}
