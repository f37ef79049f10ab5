/*
 * Serves the homework-checking endpoints: staff list submitted homework, open one submission with
 * its images, save a check text and optional reply image, and read back the reply or the
 * assignment itself. Submissions come from two tables, one for ordinary homework and one for video
 * assignments, and list rows from the video table get a 'V' prefix on their id so the detail and
 * assignment lookups can pick the table. Images are stored as files named by id, '{id}.jpg' for
 * the student's work and '{id}_R.jpg' for the reply, and returned as Base64 with a public URL, or
 * as a placeholder image when none is found. StudentHomeworkChecked sets HFleg to 2 and
 * Tech_BaseImage to "True" when it saves a reply image, and the readers load '_R.jpg' only when
 * both markers are present. Queries run through the shared IUD helper with SqlText around inputs,
 * except GetASSIGNMENTDATA, which uses a parameterized command on con.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Data.SqlClient;
using System.Data;
using System.IO;

using System.Xml.Serialization;
using Newtonsoft.Json;
namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        /// <summary>
        /// Joins fileName onto folder and returns the full path, but only if the file lands
        /// directly in that folder. Both paths are normalized with GetFullPath, so ".." segments
        /// are resolved before the check. The parent directory is then compared, ignoring case,
        /// against the trimmed base. For example, "12_R.jpg" resolves to base\12_R.jpg and passes.
        /// "..\12.jpg" resolves to the folder above and throws. "sub\12.jpg" has a subfolder as its
        /// parent and also throws ArgumentException.
        /// </summary>
        private static string ResolveFileInFolder(string folder, string fileName)
        {
            // Trailing separators are trimmed here and from parentDir, so a folder given with or
            // without a final slash compares equal.
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
            string parentDir = Path.GetDirectoryName(fullPath);
            if (parentDir == null || !string.Equals(parentDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid homework id.");
            }
            return fullPath;
        }

        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "StudentCheckHomework")]
        public C_Student_HomeWork[] StudentCheckHomework(C_CheckASSIGNMENTDATA[] Chk_Hw)
        {
            var httpRequestProp = (HttpRequestMessageProperty)OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name];
            int HeaderCount = httpRequestProp.Headers.Count;
            int PostValueLength = Convert.ToInt32(httpRequestProp.Headers["Content-Length"]);

            List<C_Student_HomeWork> ICHW = new List<C_Student_HomeWork>();
            // StaffId keeps the caller's original value because SchoolId may be overwritten just
            // below. The video branch later uses StaffId to filter by uploader. Only the first
            // array element is read, so an empty array throws here.
            string StaffId = Chk_Hw[0].SchoolId;

            // A 10-character SchoolId is treated as an employee user name. It is swapped for that
            // employee's college code. If no employee matches, the value is left as it was.
            if (Chk_Hw[0].SchoolId.Length == 10)
            {
                IUD.Query = "SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = '" + SqlText(Chk_Hw[0].SchoolId) + "')";
                DataTable dtQc = IUD.FetchToDataBase();
                if (dtQc.Rows.Count > 0) { Chk_Hw[0].SchoolId = dtQc.Rows[0]["Clg_Code"].ToString(); }
            }
            try
            {
                // The first half of a UNION over ordinary homework submissions. Status is 'False'
                // only when no teacher text exists and HFleg is '1', otherwise 'True'. Both halves
                // must keep the same column list and order for the UNION to work. The school
                // filter matches either ClgId or Clg_Code, so callers may send either.
                IUD.Query = "SELECT HomeWorkSbmitStudentsWise.H_W_ID, HomeWorkSbmitStudentsWise.SchoolId, HomeWorkSbmitStudentsWise.ClassID, HomeWorkSbmitStudentsWise.Subject, HomeWorkSbmitStudentsWise.Section, " +
                 "\r\n                         HomeWorkSbmitStudentsWise.HWDate, HomeWorkSbmitStudentsWise.RectimeStam, tbl_college.ClgId, SubjectInfo.Sub_Code, SubjectInfo.SubjectName, HomeWorkSbmitStudentsWise.StudentId, " +
                 "\r\n                         Student.Student_name, Student.Roll_No, Student.Fathers_Name, Student.ScholarNo, Cast(HomeWorkSbmitStudentsWise.StuRet_H_W_ID As Varchar) As StuRet_H_W_ID, CASE WHEN (HomeWorkSbmitStudentsWise.Tech_Text IS NULL) AND " +
                 "\r\n                         (HomeWorkSbmitStudentsWise.HFleg = '1') THEN 'False' ELSE 'True' END AS Status, HomeWork_Class_DateWise.USER_ID" +
                 "\r\n                         FROM HomeWorkSbmitStudentsWise INNER JOIN" +
                 "\r\n                         tbl_college ON HomeWorkSbmitStudentsWise.SchoolId = tbl_college.Clg_Code INNER JOIN" +
                 "\r\n                         SubjectInfo ON HomeWorkSbmitStudentsWise.Subject = SubjectInfo.SubjectId AND HomeWorkSbmitStudentsWise.ClassID = SubjectInfo.MCSID AND tbl_college.ClgId = SubjectInfo.ClgId INNER JOIN" +
                 "\r\n                         Student ON HomeWorkSbmitStudentsWise.StudentId = Student.StudentId INNER JOIN" +
                 "\r\n                         HomeWork_Class_DateWise ON HomeWorkSbmitStudentsWise.H_W_ID = HomeWork_Class_DateWise.H_W_ID " +
                 "Where ((tbl_college.ClgId='" + SqlText(Chk_Hw[0].SchoolId) + "') OR (tbl_college.Clg_Code='" + SqlText(Chk_Hw[0].SchoolId) + "')) ";

                // Each optional filter is skipped when its value is empty or "0", so "0" means all
                // sections, classes or subjects.
                if (!string.IsNullOrEmpty(Chk_Hw[0].Section) && Chk_Hw[0].Section != "0")
                {
                    IUD.Query += "And HomeWorkSbmitStudentsWise.Section='" + SqlText(Chk_Hw[0].Section) + "' ";
                }

                if (!string.IsNullOrEmpty(Chk_Hw[0].ClassID) && Chk_Hw[0].ClassID != "0")
                {
                    IUD.Query += "And HomeWorkSbmitStudentsWise.ClassID='" + SqlText(Chk_Hw[0].ClassID) + "' ";
                }
                if (!string.IsNullOrEmpty(Chk_Hw[0].Subject) && Chk_Hw[0].Subject != "0")
                {
                    IUD.Query += "And HomeWorkSbmitStudentsWise.Subject='" + SqlText(Chk_Hw[0].Subject) + "' ";
                }

                // HCheck "FALSE" keeps only unchecked rows, the same condition that yields Status
                // 'False'. "TRUE" keeps checked rows. Any other value adds no filter. A null
                // HCheck throws on ToUpper.
                if (Chk_Hw[0].HCheck.ToUpper() == "FALSE")
                {
                    IUD.Query += "AND (HomeWorkSbmitStudentsWise.HFleg = '1') AND (HomeWorkSbmitStudentsWise.Tech_Text IS NULL) ";
                }
                else if (Chk_Hw[0].HCheck.ToUpper() == "TRUE")
                {
                    IUD.Query += "AND ((HomeWorkSbmitStudentsWise.HFleg = '2') OR (HomeWorkSbmitStudentsWise.Tech_Text IS NOT NULL)) ";
                }

                // The range is applied only when both dates are given. Any "मई" in the text is
                // replaced by "May" before Convert.ToDateTime parses it. The dates are then
                // written back as dd-MMM-yyyy literals for SQL Server. An unparsable date throws
                // and is rethrown to the caller.
                if (!string.IsNullOrEmpty(Chk_Hw[0].FDate) && !string.IsNullOrEmpty(Chk_Hw[0].TDate))
                {
                    IUD.Query += "And (CAST(HomeWorkSbmitStudentsWise.HWDate AS date) BETWEEN '" + Convert.ToDateTime(Chk_Hw[0].FDate.Replace("मई", "May")).ToString("dd-MMM-yyyy") + "' AND '" + Convert.ToDateTime(Chk_Hw[0].TDate.Replace("मई", "May")).ToString("dd-MMM-yyyy") + "') ";
                }

                // The second half of the UNION, over video-assignment submissions. Its
                // StuRet_H_W_ID gets a 'V' prefix, which StudentCheckHomeworkDetails uses to route
                // to this table. UNION also drops duplicate rows across both halves.
                IUD.Query += " Union SELECT UploadVideoByAppSubmitByStudents.VH_W_ID As H_W_ID, UploadVideoByAppSubmitByStudents.SchoolId, UploadVideoByAppSubmitByStudents.ClassID, UploadVideoByAppSubmitByStudents.Subject, UploadVideoByAppSubmitByStudents.Section, " +
                "\r\n                         UploadVideoByAppSubmitByStudents.HWDate, UploadVideoByAppSubmitByStudents.RectimeStam, tbl_college.ClgId, SubjectInfo.Sub_Code, SubjectInfo.SubjectName, UploadVideoByAppSubmitByStudents.StudentId, " +
                "\r\n                         Student.Student_name, Student.Roll_No, Student.Fathers_Name, Student.ScholarNo, 'V' + Cast(UploadVideoByAppSubmitByStudents.StuRet_H_W_ID As Varchar) As StuRet_H_W_ID, CASE WHEN (UploadVideoByAppSubmitByStudents.Tech_Text IS NULL) AND " +
                "\r\n                         (UploadVideoByAppSubmitByStudents.HFleg = '1') THEN 'False' ELSE 'True' END AS Status, UploadVideoByApp.USER_ID" +
                "\r\n                         FROM UploadVideoByAppSubmitByStudents INNER JOIN" +
                "\r\n                         tbl_college ON UploadVideoByAppSubmitByStudents.SchoolId = tbl_college.Clg_Code INNER JOIN" +
                "\r\n                         SubjectInfo ON UploadVideoByAppSubmitByStudents.Subject = SubjectInfo.SubjectId AND UploadVideoByAppSubmitByStudents.ClassID = SubjectInfo.MCSID AND tbl_college.ClgId = SubjectInfo.ClgId INNER JOIN" +
                "\r\n                         Student ON UploadVideoByAppSubmitByStudents.StudentId = Student.StudentId INNER JOIN" +
                "\r\n                         UploadVideoByApp ON UploadVideoByAppSubmitByStudents.VH_W_ID = UploadVideoByApp.VH_W_ID " +
                "Where ((tbl_college.ClgId='" + SqlText(Chk_Hw[0].SchoolId) + "') OR (tbl_college.Clg_Code='" + SqlText(Chk_Hw[0].SchoolId) + "')) ";

                if (!string.IsNullOrEmpty(Chk_Hw[0].Section) && Chk_Hw[0].Section != "0")
                {
                    IUD.Query += "And UploadVideoByAppSubmitByStudents.Section='" + SqlText(Chk_Hw[0].Section) + "' ";
                }

                if (!string.IsNullOrEmpty(Chk_Hw[0].ClassID) && Chk_Hw[0].ClassID != "0")
                {
                    IUD.Query += "And UploadVideoByAppSubmitByStudents.ClassID='" + SqlText(Chk_Hw[0].ClassID) + "' ";
                }
                if (!string.IsNullOrEmpty(Chk_Hw[0].Subject) && Chk_Hw[0].Subject != "0")
                {
                    IUD.Query += "And UploadVideoByAppSubmitByStudents.Subject='" + SqlText(Chk_Hw[0].Subject) + "' ";
                }

                if (Chk_Hw[0].HCheck.ToUpper() == "FALSE")
                {
                    IUD.Query += "AND (UploadVideoByAppSubmitByStudents.HFleg = '1') AND (UploadVideoByAppSubmitByStudents.Tech_Text IS NULL) ";
                }
                else if (Chk_Hw[0].HCheck.ToUpper() == "TRUE")
                {
                    IUD.Query += "AND ((UploadVideoByAppSubmitByStudents.HFleg = '2') OR (UploadVideoByAppSubmitByStudents.Tech_Text IS NOT NULL)) ";
                }

                if (!string.IsNullOrEmpty(Chk_Hw[0].FDate) && !string.IsNullOrEmpty(Chk_Hw[0].TDate))
                {
                    IUD.Query += "And (CAST(UploadVideoByAppSubmitByStudents.HWDate AS date) BETWEEN '" + Convert.ToDateTime(Chk_Hw[0].FDate.Replace("मई", "May")).ToString("dd-MMM-yyyy") + "' AND '" + Convert.ToDateTime(Chk_Hw[0].TDate.Replace("मई", "May")).ToString("dd-MMM-yyyy") + "') ";
                }
                // This uploader filter is appended only to the video SELECT. StaffId is the raw
                // caller value from before the college-code lookup.
                if (StaffId.Length == 10)
                {
                    IUD.Query += "And (UploadVideoByApp.USER_ID ='" + SqlText(StaffId) + "') ";
                }

                DataTable Dt = IUD.FetchToDataBase();

                for (int I = 0; I < Dt.Rows.Count; I++)
                {
                    C_Student_HomeWork ICHW1 = new C_Student_HomeWork();
                    ICHW1.Stu_HW_Id = Dt.Rows[I]["StuRet_H_W_ID"].ToString();
                    ICHW1.ScholarNo = Dt.Rows[I]["ScholarNo"].ToString();
                    ICHW1.Roll_No = Dt.Rows[I]["Roll_No"].ToString();
                    ICHW1.Student_Name = Dt.Rows[I]["Student_Name"].ToString();
                    ICHW1.Fathers_Name = Dt.Rows[I]["Fathers_Name"].ToString();
                    
                    // The SQL Status text is mapped to a bool. Only "FALSE", in any case, gives
                    // false.
                    if (Dt.Rows[I]["Status"].ToString().ToUpper() == "FALSE")
                    {
                        ICHW1.IS_CHECKED = false;
                    }
                    else { ICHW1.IS_CHECKED = true; }


                    // If HWDate fails to parse, HWDate keeps its default value and the row is
                    // still added.
                    try { ICHW1.HWDate = Convert.ToDateTime(Dt.Rows[I]["HWDate"].ToString()).ToString("dd-MMM-yyyy").Trim(); } catch(Exception ex) { }
                    ICHW1.SubjectName = Dt.Rows[I]["SubjectName"].ToString();

                    ICHW.Add(ICHW1);
                }
            }
            catch (Exception Exc)
            {
                throw;
            }
            finally
            {
            }

            return ICHW.ToArray();

        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "StudentCheckHomeworkDetails/Stu_HW_Id={Stu_HW_Id}")]
        public P_StuHomeWork StudentCheckHomeworkDetails(string Stu_HW_Id)
        {
            P_StuHomeWork PStu_HW = new P_StuHomeWork();
            // Any id containing "V" is read from the video submissions table, with every "V"
            // stripped before the lookup. Other ids go to the homework table.
            if (Stu_HW_Id.Contains("V"))
                IUD.Query = "SELECT StuRet_H_W_ID, Text, BaseImage, HWDate, Tech_Text, Tech_BaseImage, Tech_HWDate,HFleg From UploadVideoByAppSubmitByStudents Where (StuRet_H_W_ID='" + SqlText(Stu_HW_Id.Replace("V", "")) + "')";
            else
                IUD.Query = "SELECT StuRet_H_W_ID, Text, BaseImage, HWDate, Tech_Text, Tech_BaseImage, Tech_HWDate,HFleg From HomeWorkSbmitStudentsWise Where (StuRet_H_W_ID='" + SqlText(Stu_HW_Id) + "')";
            DataTable Dt = IUD.FetchToDataBase();

            // Each row overwrites the same object, so the last row wins. No rows returns an empty
            // P_StuHomeWork.
            for (int I = 0; I < Dt.Rows.Count; I++)
            {
                PStu_HW.Stu_HW_Id = Dt.Rows[I]["StuRet_H_W_ID"].ToString().Trim();
                PStu_HW.Check_Text = Dt.Rows[I]["Text"].ToString().Trim();
                PStu_HW.Tech_Text = Dt.Rows[I]["Tech_Text"].ToString().Trim();
                try
                {
                    PStu_HW.Check_Date = Convert.ToDateTime(Dt.Rows[I]["HWDate"].ToString()).ToString("dd-MMM-yyyy").Trim();
                }
                catch(Exception ex) { }
                finally
                {
                    // Placed in finally so the teacher date is attempted even when the student
                    // date fails to parse. Each parse failure leaves its field unset.
                    try
                    {
                        PStu_HW.Tech_Date = Convert.ToDateTime(Dt.Rows[I]["Tech_HWDate"].ToString()).ToString("dd-MMM-yyyy").Trim();
                    }
                    catch(Exception ex) { }
                }

                // The student's image is read from '{id}.jpg' using the database id, which has no
                // 'V' prefix. A missing file or an empty BaseImage column both fall back to the
                // placeholder image and URL.
                if (!string.IsNullOrEmpty(Dt.Rows[I]["BaseImage"].ToString()))
                {
                    try
                    {
                        String path = @"C:\WebSites\SchoolHubPortal\HomeworkCheckStudents/" + Dt.Rows[I]["StuRet_H_W_ID"].ToString() + ".jpg";
                        byte[] Img = File.ReadAllBytes(path);
                        PStu_HW.Check_Url = "http://portal.schoolhub.example/HomeworkCheckStudents/" + Dt.Rows[I]["StuRet_H_W_ID"].ToString() + ".jpg";
                        PStu_HW.Check_BaseImage = Convert.ToBase64String(Img);
                        PStu_HW.Check_BaseImage = PStu_HW.Check_BaseImage.Replace('+', '-').Replace('/', '_').Replace('-', '+').Replace('_', '/');
                    }
                    catch(Exception ex)
                    {
                        string NoImgPath = @"C:\WebSites\SchoolHubApi\img/NoDoc.png";
                        PStu_HW.Check_Url = "http://portal.schoolhub.example/HomeworkCheckStudents/NoDoc.png";
                        byte[] NoImg = File.ReadAllBytes(NoImgPath);
                        PStu_HW.Check_BaseImage = Convert.ToBase64String(NoImg);
                    }
                }
                else
                {
                    string NoImgPath = @"C:\WebSites\SchoolHubApi\img/NoDoc.png";
                    PStu_HW.Check_Url = "http://portal.schoolhub.example/HomeworkCheckStudents/NoDoc.png";
                    byte[] NoImg = File.ReadAllBytes(NoImgPath);
                    PStu_HW.Check_BaseImage = Convert.ToBase64String(NoImg);
                }

                // The reply image is loaded only when the row carries both markers written by
                // StudentHomeworkChecked: a non-empty Tech_BaseImage and HFleg "2". Otherwise the
                // placeholder is returned.
                if (!string.IsNullOrEmpty(Dt.Rows[I]["Tech_BaseImage"].ToString()) && Dt.Rows[I]["HFleg"].ToString() == "2")
                {
                    try
                    {
                        String path = @"C:\WebSites\SchoolHubPortal\HomeworkCheckStudents/" + Dt.Rows[I]["StuRet_H_W_ID"].ToString() + "_R.jpg";
                        byte[] Img = File.ReadAllBytes(path);
                        PStu_HW.Tech_Url = "http://portal.schoolhub.example/HomeworkCheckStudents/" + Dt.Rows[I]["StuRet_H_W_ID"].ToString() + "_R.jpg";
                        PStu_HW.Tech_BaseImage = Convert.ToBase64String(Img);
                        PStu_HW.Tech_BaseImage = PStu_HW.Tech_BaseImage.Replace('+', '-').Replace('/', '_').Replace('-', '+').Replace('_', '/');
                    }
                    catch (Exception ex)
                    {
                        string NoImgPath = @"C:\WebSites\SchoolHubApi\img/NoDoc.png";
                        PStu_HW.Tech_Url = "http://portal.schoolhub.example/HomeworkCheckStudents/NoDoc.png";
                        byte[] NoImg = File.ReadAllBytes(NoImgPath);
                        PStu_HW.Tech_BaseImage = Convert.ToBase64String(NoImg);
                    }
                }
                else
                {
                    string NoImgPath = @"C:\WebSites\SchoolHubApi\img/NoDoc.png";
                    PStu_HW.Tech_Url = "http://portal.schoolhub.example/HomeworkCheckStudents/NoDoc.png";
                    byte[] NoImg = File.ReadAllBytes(NoImgPath);
                    PStu_HW.Tech_BaseImage = Convert.ToBase64String(NoImg);
                }

            }

            return PStu_HW;
        }

        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "StudentHomeworkChecked")]
        public Success StudentHomeworkChecked(P_StuHomeWork PStu_HW)
        {
            var httpRequestProp = (HttpRequestMessageProperty)OperationContext.Current.IncomingMessageProperties[HttpRequestMessageProperty.Name];
            int HeaderCount = httpRequestProp.Headers.Count;
            int PostValueLength = Convert.ToInt32(httpRequestProp.Headers["Content-Length"]);

            Success S = new Success();
            try
            {
                // FLeg stays 1 for a text-only check. It becomes 2 when a reply image is saved,
                // and that is the value the readers test before loading '_R.jpg'.
                int FLeg = 1;
                int n;

                if (!string.IsNullOrEmpty(PStu_HW.Check_BaseImage))
                {
                    // Accepts URL-safe Base64 by mapping '-' and '_' back to '+' and '/' before
                    // decoding. Invalid Base64 throws and is reported as "Faild" with the
                    // exception message.
                    byte[] imageBytes = Convert.FromBase64String(PStu_HW.Check_BaseImage.Replace('-', '+').Replace('_', '/'));
                    // The reply file name is built from the caller's id and passes through
                    // ResolveFileInFolder. An id that would leave the folder throws before
                    // anything is written.
                    FLeg = 2; string path = ResolveFileInFolder(@"C:\WebSites\SchoolHubPortal\HomeworkCheckStudents/", PStu_HW.Stu_HW_Id + "_R.jpg");
                    File.WriteAllBytes(path, imageBytes);
                    // After the file is written, the column stores the marker "True" rather than
                    // the image bytes. The readers treat any non-empty value together with HFleg 2
                    // as "reply image exists".
                    PStu_HW.Check_BaseImage = "True";
                }

                // Only the ordinary homework table is updated. Tech_HWDate is the server's current
                // date, and Tech_Text is sent as a Unicode literal.
                IUD.Query = "UPDATE HomeWorkSbmitStudentsWise SET HFleg=" + FLeg.ToString() + ", Tech_Text =N'" + SqlText(PStu_HW.Check_Text) + "', Tech_BaseImage ='" + SqlText(PStu_HW.Check_BaseImage) + "', Tech_HWDate ='" + DateTime.Now.ToString("dd-MMM-yyyy") + "' WHERE (StuRet_H_W_ID = '" + SqlText(PStu_HW.Stu_HW_Id) + "') ";

                n = IUD.Update();
                // Zero affected rows means no submission has that id. It is reported as "Faild"
                // with an empty message.
                if (n > 0)
                {
                    S.Status = "Success"; S.Message = "Homework Checked Successfully";
                }
                else
                {
                    S.Status = "Faild"; S.Message = "";
                }

            }
            catch (Exception Exc)
            {
                S.Status = "Faild";
                S.Message = Exc.Message;
            }
            finally
            {
            }

            return S;
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "HOMEWORK_RESPONSE/Stu_HW_Id={Stu_HW_Id}")]
        public P_StuHomeWork HOMEWORK_RESPONSE(string Stu_HW_Id)
        {
            P_StuHomeWork PStu_HW = new P_StuHomeWork();
            // Reads only the ordinary homework table. The teacher's text and date are returned in
            // the Check_ fields of the result.
            IUD.Query = "SELECT StuRet_H_W_ID, Tech_Text, Tech_BaseImage, Tech_HWDate,HFleg From HomeWorkSbmitStudentsWise Where (StuRet_H_W_ID='" + SqlText(Stu_HW_Id) + "')";
            DataTable Dt = IUD.FetchToDataBase();

            // As in the details endpoint, the last row wins. No rows gives an empty object.
            for (int I = 0; I < Dt.Rows.Count; I++)
            {
                PStu_HW.Stu_HW_Id = Dt.Rows[I]["StuRet_H_W_ID"].ToString().Trim();
                PStu_HW.Check_Text = Dt.Rows[I]["Tech_Text"].ToString().Trim();
                try
                {
                    PStu_HW.Check_Date = Convert.ToDateTime(Dt.Rows[I]["Tech_HWDate"].ToString()).ToString("dd-MMM-yyyy").Trim();
                }
                catch (Exception ex) { }
                finally
                {
                }

                // There is no try here, so a missing '_R.jpg' throws out of the method. The image
                // is returned as URL-safe Base64, the form StudentHomeworkChecked accepts. The
                // placeholder branch leaves Check_Url unset.
                if (!string.IsNullOrEmpty(Dt.Rows[I]["Tech_BaseImage"].ToString()) && Dt.Rows[I]["HFleg"].ToString() == "2")
                {
                    string path = @"C:\WebSites\SchoolHubPortal\HomeworkCheckStudents/" + Dt.Rows[I]["StuRet_H_W_ID"].ToString() + "_R.jpg";
                    byte[] Img = File.ReadAllBytes(path);
                    PStu_HW.Check_BaseImage = Convert.ToBase64String(Img).Replace('+', '-').Replace('/', '_');
                    PStu_HW.Check_Url = "http://portal.schoolhub.example/HomeworkCheckStudents/" + Dt.Rows[I]["StuRet_H_W_ID"].ToString() + "_R.jpg";

                }
                else
                {
                    string NoImgPath = @"C:\WebSites\SchoolHubApi\img/NoDoc.png";
                    byte[] NoImg = File.ReadAllBytes(NoImgPath);
                    PStu_HW.Check_BaseImage = Convert.ToBase64String(NoImg);
                }

            }

            return PStu_HW;
        }

        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GetASSIGNMENTDATA/H_W_ID={H_W_ID}")]
        public A_SENDASSIGNMENTDATA GetASSIGNMENTDATA(string H_W_ID)
        {
            DataTable Dt = new DataTable();
            A_SENDASSIGNMENTDATA Assignment = new A_SENDASSIGNMENTDATA();

            String Query = "";
            string IdValue = H_W_ID;
            // The id prefix selects the source. "V" is checked first, so an id containing both
            // letters goes to the video table. Replace strips every occurrence of the letter, so
            // "V15" looks up 15. Each branch aliases its columns to the same names so the loop
            // below can read any of them.
            if (H_W_ID.Contains("V"))
            {
                Query = "SELECT 'V' + CAST(VH_W_ID AS varchar) AS H_W_ID, SchoolId, ClassID, Section, Subject, VHWDate AS HWDate, NULL AS BaseImage, UPPER(REPLACE(FileEXT, '.', '')) AS Type, Title AS Text, FileName AS Url, Hyperlink As LinkUrl FROM  UploadVideoByApp WHERE (VH_W_ID = @Id)";
                IdValue = H_W_ID.Replace("V", "");
            }
            else if (H_W_ID.Contains("L"))
            {
                Query = "SELECT 'L' + CAST(Live_ID AS varchar) AS H_W_ID, SchoolId, ClassID, Section, Subject, Live_Class_Date AS HWDate, NULL AS BaseImage, 'Live Class' AS Type, Title AS Text, '' AS Url, Stram_Url As LinkUrl FROM  OnlineLiveStream WHERE (Live_ID = @Id)";
                IdValue = H_W_ID.Replace("L", "");
            }
            else
            {
                // The join to Student produces one row per student in the class. TOP (1) reduces
                // that to a single assignment row.
                Query = "SELECT  TOP (1) HomeWork_Class_DateWise.H_W_ID, HomeWork_Class_DateWise.SchoolId, HomeWork_Class_DateWise.ClassID, HomeWork_Class_DateWise.Subject, HomeWork_Class_DateWise.Section, HomeWork_Class_DateWise.Type, HomeWork_Class_DateWise.Text, HomeWork_Class_DateWise.LinkUrl, HomeWork_Class_DateWise.BaseImage, HomeWork_Class_DateWise.HWDate, HomeWork_Class_DateWise.RectimeStam, Student.StudentId, tbl_college.ClgId FROM HomeWork_Class_DateWise INNER JOIN Student ON HomeWork_Class_DateWise.ClassID = Student.MCSID INNER JOIN tbl_college ON HomeWork_Class_DateWise.SchoolId = tbl_college.Clg_Code Where (HomeWork_Class_DateWise.H_W_ID=@Id) ORDER BY HomeWork_Class_DateWise.H_W_ID DESC";
            }
            // The id is bound as @Id rather than concatenated into the text. con is opened and
            // closed by hand around Fill.
            SqlDataAdapter SqlAdpt = new SqlDataAdapter(Query, con);
            SqlAdpt.SelectCommand.Parameters.AddWithValue("@Id", IdValue);
            con.Open();
            SqlAdpt.Fill(Dt);
            con.Close();
            for (int I = 0; I < Dt.Rows.Count; I++)
            {
                Assignment.H_W_ID = Dt.Rows[I]["H_W_ID"].ToString().Trim();
                Assignment.SchoolId = Dt.Rows[I]["SchoolId"].ToString().Trim();
                Assignment.ClassID = Dt.Rows[I]["ClassID"].ToString().Trim();
                Assignment.Section = Dt.Rows[I]["Section"].ToString().Trim();

                Assignment.Subject = Dt.Rows[I]["Subject"].ToString().Trim();
                Assignment.Hyperlink = Dt.Rows[I]["LinkUrl"].ToString().Trim();
                Assignment.Type = Dt.Rows[I]["Type"].ToString().Trim();
                // Any "@123" stored in the text is turned back into an apostrophe before
                // returning.
                Assignment.Text = Dt.Rows[I]["Text"].ToString().Trim().Replace("@123", "'");
                // This parse has no try, so an unparsable date throws out of the method.
                Assignment.HWDate = Convert.ToDateTime(Dt.Rows[I]["HWDate"].ToString()).ToString("dd-MMM-yyyy");

                // The video and live queries select NULL as BaseImage, so only ordinary homework
                // can enter this branch. The other cases fall through to the prefix checks below.
                if (!string.IsNullOrEmpty(Dt.Rows[I]["BaseImage"].ToString()) && !H_W_ID.Contains("V"))
                {
                    try
                    {
                        string path = @"C:\WebSites\SchoolHubPortal\Homework/" + Dt.Rows[I]["H_W_ID"].ToString() + ".jpg";
                        byte[] Img = File.ReadAllBytes(path);
                        Assignment.Url = "http://portal.schoolhub.example/Homework/" + Dt.Rows[I]["H_W_ID"].ToString() + ".jpg";
                        Assignment.BaseImage = Convert.ToBase64String(Img);
                        // Converts to URL-safe Base64 by replacing '+' with '-' and '/' with '_'.
                        Assignment.BaseImage = Assignment.BaseImage.Replace('+', '-').Replace('/', '_');
                    }
                    catch
                    {
                        string NoImgPath = @"C:\WebSites\SchoolHubApi\img/NoDoc.png";
                        byte[] NoImg = File.ReadAllBytes(NoImgPath);
                        Assignment.Url = "http://portal.schoolhub.example/Homework/NoDoc.png";
                        Assignment.BaseImage = Convert.ToBase64String(NoImg);
                    }
                }
                else if (H_W_ID.Contains("V"))
                {
                    // A video assignment returns only a URL built from its stored FileName.
                    // BaseImage is left unset.
                    Assignment.Url = "http://portal.schoolhub.example/UploadVideoByApp/" + Dt.Rows[I]["Url"].ToString().Trim();
                }
                else if (H_W_ID.Contains("L"))
                {
                    // A live class always returns a fixed image and URL, whatever the row
                    // contains.
                    string LiveClassPath = @"C:\WebSites\SchoolHubApi\img/LiveClass.png";
                    byte[] LiveClassImg = File.ReadAllBytes(LiveClassPath);
                    Assignment.Url = "http://portal.schoolhub.example/Homework/LiveClass.png";
                    Assignment.BaseImage = Convert.ToBase64String(LiveClassImg);
                }
                else
                {
                    // Reached by ordinary homework with no stored image. The placeholder image and
                    // its URL are returned.
                    string NoImgPath = @"C:\WebSites\SchoolHubApi\img/NoDoc.png";
                    byte[] NoImg = File.ReadAllBytes(NoImgPath);
                    Assignment.Url = "http://portal.schoolhub.example/Homework/NoDoc.png";
                    Assignment.BaseImage = Convert.ToBase64String(NoImg);
                }
            }
            return Assignment;

        }


    }
}
