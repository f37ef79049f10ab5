/*
 * Serves JSON REST endpoints for student photos, teacher self-attendance, school coordinates, and
 * homework assignment and diary records. Uploaded images arrive as base64 text. They are decoded,
 * re-encoded as JPEG with System.Drawing into a folder under the web root, and their root-relative
 * path is stored through the data layer: IUD for the first three endpoints, and a new _Database
 * per call for the rest. Write endpoints report the outcome in a Status/Message object instead of
 * throwing. Read endpoints copy DataTable rows column by column into HomeWorkAssignment arrays and
 * let exceptions propagate. SqlValue and FileNamePart prepare values before they are concatenated
 * into SQL text or file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Data;
using System.Globalization;
using Newtonsoft.Json;
using System.Linq.Expressions;


namespace RestService
{
    public partial class RestServiceImpl : IRestServiceImpl
    {
        #region" Teacher "

        #region" Diary "

        /// <summary>
        /// Decodes StudentImage, writes it to /StudentPhoto/{StudentId}.jpg, then stores both the
        /// raw bytes and that path with IUD.UpdateStudentPhoto. A zero return with no exception
        /// leaves Status and Message as the Success object's defaults, because neither the catch
        /// block nor the success branch runs.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,UriTemplate = "PostStudentPhoto")]
        public Success PostStudentPhoto(A_StudentPhoto Photo)
        {
            var sucessmsg = new Success();
            int isSuccess = 0;
            try
            {
                if (true)
                {
                    byte[] b = new byte[Photo.StudentImage.Length];
                    // Invalid base64 throws FormatException here. The catch below turns it into
                    // Status "Failed" with the exception text, and nothing has touched the disk
                    // yet.
                    b = Convert.FromBase64String(Photo.StudentImage);
                    // The name depends only on StudentId, so each upload replaces that student's
                    // previous photo. FileNamePart throws for an id such as "12/3". A null id
                    // passes through and produces "/StudentPhoto/.jpg".
                    string image_url = "/StudentPhoto/" + FileNamePart(Photo.StudentId) + ".jpg";
                    // Prefixing "~" makes the path application-relative, so MapPath resolves it to
                    // a physical file under the site root, e.g. "~/StudentPhoto/42.jpg".
                    string fileName = System.Web.Hosting.HostingEnvironment.MapPath("~" + image_url);
                    System.Drawing.Image newImg = null;
                    using (var ms = new MemoryStream(b))
                    {
                        // FromStream throws ArgumentException if the bytes are not a decodable
                        // image. Because the delete is inside this block, a bad upload fails
                        // before the existing photo is removed. Any decodable format, such as PNG,
                        // is re-encoded and saved as JPEG.
                        using (newImg = System.Drawing.Image.FromStream(ms))
                        {
                            // The old file is deleted first so Save writes a fresh file at the
                            // same fixed name.
                            if (File.Exists(fileName))
                            {
                                File.Delete(fileName);
                            }
                            newImg.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                    // The database call happens only after the file is saved, so if it throws, the
                    // new image stays on disk while the row is unchanged. It stores the uploaded
                    // bytes, not the re-encoded JPEG.
                    isSuccess = IUD.UpdateStudentPhoto(Photo.StudentId, b, image_url);
                }
            }
            catch (Exception ex)
            {
                sucessmsg.Status = "Failed";
                sucessmsg.Message = ex.Message;
            }
            finally
            {

            }
            // Any nonzero return overrides the outcome. An exception leaves isSuccess at 0, so the
            // "Failed" set in the catch block survives.
            if (isSuccess != 0)
            {
                sucessmsg.Status = "Success";
                sucessmsg.Message = "Student Photo Uploaded Successfully";
            }

            return sucessmsg;

        }

        /// <summary>
        /// Marks the calling teacher present for the server's current day. It refuses a second mark
        /// on that day, saves the selfie under a timestamped name, looks up the teacher's
        /// department, and inserts or updates the attendance row.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "PostTeacherAttendanceSelf")]
        public Success PostTeacherAttendanceSelf(A_AttendanceData Attendance)
        {
            var sucessmsg = new Success();
            string isSuccess = "0";
            try
            {
                if (true)
                {
                    // Both sides are cast to date, so the time of day stored in AtDate is ignored.
                    // "Today" is the server's local clock formatted as yyyy-MM-dd, not the
                    // client-sent AttendanceDate.
                    IUD.Query = "SELECT Attendance.Status  FROM EmpAttandance as Attendance " +
                                "WHERE Attendance.StaffId = '" + SqlValue(Attendance.TeacherId) + "' and clgid='" + SqlValue(Attendance.SchoolId) + "' and Cast(Attendance.AtDate as date)= cast('" + DateTime.Now.ToString("yyyy-MM-dd") + "' as date)";
                    DataTable dr = IUD.FetchToDataBase();
                    if(dr.Rows.Count > 0)
                    {
                        sucessmsg.Status = "Failed";
                        sucessmsg.Message = "Todays Attendacne Already Marked";
                        // This early return skips the isSuccess check at the end, so the caller
                        // receives "Failed" and no photo is written.
                        return sucessmsg;

                    }
                    // photo_url carries the base64 image on input. It is replaced with the saved
                    // path further down.
                    byte[] b = new byte[Attendance.photo_url.Length];
                    b = Convert.FromBase64String(Attendance.photo_url);
                    // A second-resolution timestamp keeps each day's photo distinct. TeacherId
                    // "T7" yields "/TeacherAttendancePhoto/T7_" followed by 14 digits and ".jpg".
                    // Two requests in the same second map to the same file, which the delete below
                    // clears before saving.
                    string image_url = "/TeacherAttendancePhoto/" + FileNamePart(Attendance.TeacherId) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss")+ ".jpg";
                    string fileName = System.Web.Hosting.HostingEnvironment.MapPath("~" + image_url);
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    System.Drawing.Image newImg = null;
                    using (var ms = new MemoryStream(b))
                    {
                        using (newImg = System.Drawing.Image.FromStream(ms))
                        {
                            newImg.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                    // From here on photo_url holds the root-relative path. This is the value
                    // handed to the insert or update call.
                    Attendance.photo_url = image_url;
                    IUD.Query = "select top 1 Department from Employee where StaffID='" + SqlValue(Attendance.TeacherId) + "' and ClgId='" + SqlValue(Attendance.SchoolId) + "'";
                    DataTable dr2 = IUD.FetchToDataBase();
                    // Rows[0] throws if no Employee row matches the teacher and school. The catch
                    // reports "Failed", but the photo saved above stays on disk.
                    Attendance.DepartmentId = dr2.Rows[0]["Department"].ToString();
                    // Null coordinates and distance become empty strings so the data layer always
                    // receives non-null text.
                    Attendance.latitude  = (Attendance.latitude  == null) ? "" : Attendance.latitude;
                    Attendance.longitude = (Attendance.longitude == null) ? "" : Attendance.longitude;
                    Attendance.distance  = (Attendance.distance== null) ? "" : Attendance.distance;
                    // The same today check runs again, and its row count selects between update
                    // and insert.
                    IUD.Query = "SELECT Attendance.Status  FROM EmpAttandance as Attendance " +
                               "WHERE Attendance.StaffId = '" + SqlValue(Attendance.TeacherId) + "' and clgid='" + SqlValue(Attendance.SchoolId) + "' and Cast(Attendance.AtDate as date)= cast('" + DateTime.Now.ToString("yyyy-MM-dd") + "' as date)";
                    DataTable dr3 = IUD.FetchToDataBase();
                    if (dr3.Rows.Count > 0)
                    {
                        // Server date and client AttendanceDate are both passed. TeacherId is
                        // passed twice, followed by the literals "TEACHER", "P" and "P", exactly
                        // as the update call expects them.
                        isSuccess = IUD.teacher_attandance_Update(Attendance.photo_url, Attendance.DepartmentId, DateTime.Now.Date.ToString("yyyy-MM-dd"), Attendance.AttendanceDate, Attendance.TeacherId,
                        Attendance.SchoolId, Attendance.TeacherId, "TEACHER", "P", "P",Attendance.latitude, Attendance.longitude, Attendance.distance);
                    }
                    else
                    {
                        // Same argument list as the update call. Only the data-layer method
                        // differs.
                        isSuccess = IUD.teacher_attandance_Insert(Attendance.photo_url, Attendance.DepartmentId, DateTime.Now.Date.ToString("yyyy-MM-dd"), Attendance.AttendanceDate, Attendance.TeacherId,
                    Attendance.SchoolId, Attendance.TeacherId, "TEACHER", "P", "P", Attendance.latitude, Attendance.longitude, Attendance.distance);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                sucessmsg.Status = "Failed";
                sucessmsg.Message = ex.Message;
            }
            finally
            {
            }
            // Only the exact string "1" counts as success. Any other value without an exception
            // leaves Status unset.
            if (isSuccess == "1")
            {
                sucessmsg.Status = "Success";
                sucessmsg.Message = "Attendacne Marked Successfully";
            }

            return sucessmsg;
        }


        /// <summary>
        /// Records a latitude/longitude pair for a school unless the same pair is already stored.
        /// An existing pair also reports success, so repeating the call is harmless.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "PostSchoolLocation")]
        public Success PostSchoolLocation(A_SchoolLocationData data)
        {
            var sucessmsg = new Success();
            string isSuccess = "0";
            try
            {
                if (true)
                {
                    // Null coordinates are normalised to "" before both the lookup and the insert,
                    // so a missing value is stored and matched as an empty string.
                    data.latitude = (data.latitude == null) ? "" : data.latitude;
                    data.longitude = (data.longitude == null) ? "" : data.longitude;
                    // The match is textual, so "12.50" and "12.5" count as different locations and
                    // both get stored.
                    IUD.Query = "SELECT COUNT(1) FROM tbl_college_location WHERE CLGID='" + SqlValue(data.SchoolId) + "' AND LATITUDE='" + SqlValue(data.latitude) + "' AND LONGITUDE='" + SqlValue(data.longitude) + "'";
                    DataTable dr = IUD.FetchToDataBase();
                    // COUNT(1) always returns exactly one row, so reading Rows[0][0] cannot fail
                    // for a missing row.
                    if (Convert.ToInt32(dr.Rows[0][0]) <= 0)
                    {
                        isSuccess = IUD.school_location_Insert(data.SchoolId, data.latitude, data.longitude);
                    }
                    else
                        isSuccess = "1";
                }
            }
            catch (Exception ex)
            {
                sucessmsg.Status = "Failed";
                sucessmsg.Message = ex.Message;
            }
            finally
            {
            }
            if (isSuccess == "1")
            {
                sucessmsg.Status = "Success";
                sucessmsg.Message = "Location updated successfully";
            }

            return sucessmsg;
        }

        #endregion


        /// <summary>
        /// Creates one homework row for every non-blank class, distinct non-blank section and day
        /// in an inclusive date range. All rows share one optional image and one HWID. The outcome
        /// and Id come from the last data-layer call.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "CreateUpdateAssignmentData")]
        public Sucessfully CreateUpdateAssignmentData(HomeWorkAssignment data)
        {
            _Database database = new _Database();
            Sucessfully suc = new Sucessfully();
            IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;

            // The full header collection is later serialised into request_header and stored with
            // every row.
            System.Net.WebHeaderCollection headerCollection = request.Headers;

            try
            {

                string filePath = "";
                // Without an image, filePath stays "" and that empty string is stored as
                // Object_Path.
                if (data.Base64 != null)
                {
                    byte[] b = new byte[data.Base64.Length];
                    b = Convert.FromBase64String(data.Base64);
                    // Only the first class and first section go into the name. ClassCode "5,6",
                    // SectionCode "A,B", SubjectCode "MATH" and SchoolId "S1" give
                    // "/HomeWorkPhoto/S1_5_A_MATH_" plus a 14-digit timestamp. Every generated row
                    // points to that one file.
                    filePath = "/HomeWorkPhoto/" + FileNamePart(data.SchoolId) + "_" + FileNamePart(data.ClassCode.Split(',')[0]) + "_" + FileNamePart(data.SectionCode.Split(',')[0]) +"_"+ FileNamePart(data.SubjectCode) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
                    string fileName = System.Web.Hosting.HostingEnvironment.MapPath("~" + filePath);
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    System.Drawing.Image newImg = null;
                    using (var ms = new MemoryStream(b))
                    {
                        using (newImg = System.Drawing.Image.FromStream(ms))
                        {
                            newImg.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                }

                // Assignment_Date must be two dd/MM/yyyy values joined by '|'. A missing '|' makes
                // [1] throw IndexOutOfRangeException, and single-digit days or months fail
                // ParseExact. Both are caught and reported as "Faild".
                DateTime start_date = DateTime.ParseExact(data.Assignment_Date.Split('|')[0], "dd/MM/yyyy", CultureInfo.InvariantCulture);
                DateTime end_date = DateTime.ParseExact(data.Assignment_Date.Split('|')[1], "dd/MM/yyyy", CultureInfo.InvariantCulture);
                data.Object_Path = filePath;
                // New assignments always start with Publish_Status "0". Publishing is a separate
                // call to PublishAssignmentData.
                data.Publish_Status = "0";
                data.request_header = headerCollection.ToString();

                string result = "";


                // Bulk Assignment

                string[] classArr = data.ClassCode.Split(',');
                // Sections are de-duplicated but classes are not. "A,A" inserts once per class,
                // while "5,5" inserts each date twice for class 5.
                string[] sectionArr = data.SectionCode.Split(',').Distinct().ToArray();

                for (int c = 0; c < classArr.Length; c++)
                {
                    // Blank entries, such as the empty trailing item from "5,6,", are skipped
                    // instead of producing a row with an empty class code.
                    if(classArr[c].Trim() == "")
                    {
                        continue;
                    }

                    for (int s = 0; s < sectionArr.Length; s++)
                    {
                        if (sectionArr[s].Trim() == "")
                        {
                            continue;
                        }

                        // Both ends are inclusive, so an end date two days after the start gives
                        // three rows per class-section pair. If end precedes start, the loop never
                        // runs, result stays "", and Convert.ToInt32 below throws FormatException,
                        // which is reported as "Faild".
                        for (var date = start_date; date <= end_date; date = date.AddDays(1))
                        {

                            // result is overwritten on each iteration, so only the final call's
                            // return value reaches the check below.
                            result = database.createHomeWorkAssignments(data.HWID, data.SchoolId, classArr[c], sectionArr[s], data.SubjectCode, date.ToString("yyyy-MM-dd"), data.Object_Type, data.Object_Path,
                                                        data.Title, data.Hyperlink_Url, data.Remark, data.Publish_Status, data.UserId, data.request_header, data.app_version);

                        }
                    }
                }

                

                // With classes "5,6", section "A" and three days, six calls run and Id is the
                // sixth one's return value. A non-numeric return throws and lands in the catch.
                if (Convert.ToInt32(result) > 0)
                {
                    suc.Status = "Success";
                    suc.Message = "Update Successfully";
                    suc.Id = result;
                }
                else
                {
                    // These endpoints report "Faild", while the Success-returning endpoints above
                    // report "Failed". Clients matching on Status must handle each spelling.
                    suc.Status = "Faild";
                    suc.Message = "Error during assignment creation";
                    suc.Id = "0";
                }

            }
            catch (Exception ex)
            {
                suc.Status = "Faild";
                suc.Message = ex.Message;
                suc.Id = "";
            }
            finally
            {
            }
            return suc;
        }

        /// <summary>
        /// Lists assignments for the given school, class, section, subject, date and user. The
        /// arguments go unchanged to getAssignmentDataForSchool, and each row becomes a
        /// HomeWorkAssignment.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GetAssignmentDataForSchool/SchoolId={SchoolId},ClassID={ClassID},Section={Section},SubjectId={SubjectId},AssignmentDate={AssignmentDate},UserId={UserId}")]
        public HomeWorkAssignment[] GetAssignmentDataForSchool(string SchoolId, string ClassID, string Section, string SubjectId, string AssignmentDate, string UserId)
        {
            _Database database = new _Database();
            DataTable dtAssignment = new DataTable();

            List<HomeWorkAssignment> list = new List<HomeWorkAssignment>();
            try
            {
                
                dtAssignment = database.getAssignmentDataForSchool(SchoolId, ClassID, Section, SubjectId, AssignmentDate, UserId);
                for (int i = 0; i < dtAssignment.Rows.Count; i++)
                {

                    HomeWorkAssignment obj = new HomeWorkAssignment();
                    // DBNull columns become "" through ToString. A column missing from the result
                    // throws ArgumentException, which the rethrow below passes to the caller.
                    obj.HWID = dtAssignment.Rows[i]["HWID"].ToString();
                    obj.SchoolId = dtAssignment.Rows[i]["SchoolId"].ToString();
                    obj.ClassCode = dtAssignment.Rows[i]["ClassCode"].ToString();
                    obj.ClassName = dtAssignment.Rows[i]["ClassName"].ToString();
                    obj.SectionCode = dtAssignment.Rows[i]["SectionCode"].ToString();
                    obj.SectionName = dtAssignment.Rows[i]["SectionName"].ToString();
                    obj.SubjectCode = dtAssignment.Rows[i]["SubjectCode"].ToString();
                    obj.SubjectName = dtAssignment.Rows[i]["SubjectName"].ToString();
                    // Assignment_Date is reformatted as dd-MMM-yyyy, with the month abbreviation
                    // taken from the thread's current culture. A DBNull date throws
                    // InvalidCastException.
                    obj.Assignment_Date = Convert.ToDateTime(dtAssignment.Rows[i]["Assignment_Date"]).ToString("dd-MMM-yyyy");
                    obj.Object_Type = dtAssignment.Rows[i]["Object_Type"].ToString();
                    obj.Object_Path = dtAssignment.Rows[i]["Object_Path"].ToString();
                    obj.Title = dtAssignment.Rows[i]["Title"].ToString();
                    obj.Hyperlink_Url = dtAssignment.Rows[i]["Hyperlink_Url"].ToString();
                    obj.Remark = dtAssignment.Rows[i]["Remark"].ToString();
                    obj.Publish_Status = dtAssignment.Rows[i]["Publish_Status"].ToString();
                    // The title is "PUBLISHED" only for a status of exactly "1". Every other
                    // value, including "", shows "-".
                    obj.Publish_Status_Title = ((dtAssignment.Rows[i]["Publish_Status"].ToString() == "1") ? "PUBLISHED" : "-");
                    obj.Active_Status = dtAssignment.Rows[i]["Active_Status"].ToString();
                    list.Add(obj);
                }


            }
            catch (Exception e)
            {
                // A bare rethrow keeps the stack trace. Unlike the POST endpoints, errors here are
                // not wrapped in a status object.
                throw;
            }
            finally
            {
            }
            return list.ToArray();

        }



        /// <summary>
        /// Sets the publish state of the assignment identified by HWID and SchoolId. The client's
        /// Publish_Status is passed as-is, whereas creation forces it to "0". The boolean result is
        /// mapped to "Success" or "Faild".
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "PublishAssignmentData")]
        public Sucessfully PublishAssignmentData(HomeWorkAssignment data)
        {
            _Database database = new _Database();
            Sucessfully suc = new Sucessfully();
            IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;

            System.Net.WebHeaderCollection headerCollection = request.Headers;

            try
            {
                
                data.request_header = headerCollection.ToString();

                bool result = database.publishHomeWorkAssignments(data.HWID, data.SchoolId, data.Publish_Status, data.UserId, data.request_header, data.app_version);



                if (result)
                {
                    suc.Status = "Success";
                    suc.Message = "Update Successfully";
                    suc.Id = "";
                }
                else
                {
                    suc.Status = "Faild";
                    suc.Message = "Error during assignment creation";
                    suc.Id = "0";
                }

            }
            catch (Exception ex)
            {
                suc.Status = "Faild";
                suc.Message = ex.Message;
                suc.Id = "";
            }
            finally
            {
            }
            return suc;
        }





        /// <summary>
        /// Lists one student's assignments together with that student's submission and checking
        /// fields. It uses the same row mapping as the school listing plus the student-specific
        /// columns.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GetAssignmentDataForStudent/SchoolId={SchoolId},StudentId={StudentId},AssignmentDate={AssignmentDate},UserId={UserId}")]
        public HomeWorkAssignment[] GetAssignmentDataForStudent(string SchoolId, string StudentId, string AssignmentDate, string UserId)
        {
            _Database database = new _Database();
            DataTable dtAssignment = new DataTable();

            List<HomeWorkAssignment> list = new List<HomeWorkAssignment>();
            try
            {

                dtAssignment = database.getAssignmentDataForStudent(SchoolId, StudentId, AssignmentDate, UserId);
                for (int i = 0; i < dtAssignment.Rows.Count; i++)
                {

                    HomeWorkAssignment obj = new HomeWorkAssignment();
                    obj.SHWID = dtAssignment.Rows[i]["SHWID"].ToString();
                    obj.HWID = dtAssignment.Rows[i]["HWID"].ToString();
                    obj.SchoolId = dtAssignment.Rows[i]["SchoolId"].ToString();
                    obj.ClassCode = dtAssignment.Rows[i]["ClassCode"].ToString();
                    obj.ClassName = dtAssignment.Rows[i]["ClassName"].ToString();
                    obj.SectionCode = dtAssignment.Rows[i]["SectionCode"].ToString();
                    obj.SectionName = dtAssignment.Rows[i]["SectionName"].ToString();
                    obj.SubjectCode = dtAssignment.Rows[i]["SubjectCode"].ToString();
                    obj.SubjectName = dtAssignment.Rows[i]["SubjectName"].ToString();
                    obj.Assignment_Date = Convert.ToDateTime(dtAssignment.Rows[i]["Assignment_Date"]).ToString("dd-MMM-yyyy");
                    obj.Object_Type = dtAssignment.Rows[i]["Object_Type"].ToString();
                    obj.Object_Path = dtAssignment.Rows[i]["Object_Path"].ToString();
                    obj.Title = dtAssignment.Rows[i]["Title"].ToString();
                    obj.Hyperlink_Url = dtAssignment.Rows[i]["Hyperlink_Url"].ToString();
                    obj.Remark = dtAssignment.Rows[i]["Remark"].ToString();
                    obj.Publish_Status = dtAssignment.Rows[i]["Publish_Status"].ToString();
                    obj.Publish_Status_Title = ((dtAssignment.Rows[i]["Publish_Status"].ToString() == "1") ? "PUBLISHED" : "-");
                    obj.Active_Status = dtAssignment.Rows[i]["Active_Status"].ToString();
                    // Checked_Date and Submitted_Date are passed through with ToString and are not
                    // reformatted like Assignment_Date. Their text depends on the column type and
                    // the server culture.
                    obj.StudentId = dtAssignment.Rows[i]["StudentId"].ToString();
                    obj.StudentName = dtAssignment.Rows[i]["StudentName"].ToString();
                    obj.Checked_Date = dtAssignment.Rows[i]["Checked_Date"].ToString();
                    obj.Checked_Status = dtAssignment.Rows[i]["Checked_Status"].ToString();
                    obj.Checked_Remark = dtAssignment.Rows[i]["Checked_Remark"].ToString();

                    obj.Submitted_Object_Type = dtAssignment.Rows[i]["Submitted_Object_Type"].ToString();
                    obj.Submitted_Object_Path = dtAssignment.Rows[i]["Submitted_Object_Path"].ToString();
                    obj.Submitted_Title = dtAssignment.Rows[i]["Submitted_Title"].ToString();
                    obj.Submitted_Remark = dtAssignment.Rows[i]["Submitted_Remark"].ToString();
                    obj.Submitted_Date = dtAssignment.Rows[i]["Submitted_Date"].ToString();
                    obj.Submitted_Status = dtAssignment.Rows[i]["Submitted_Status"].ToString();
                    obj.Status_Text = dtAssignment.Rows[i]["Status_Text"].ToString();

                    list.Add(obj);
                }


            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
            }
            return list.ToArray();

        }

        /// <summary>
        /// Stores a student's submission for HWID. It saves the uploaded image, then calls
        /// submitHomeWorkAssignmentsByStudent with the saved path. An image is required: a null
        /// Base64 throws NullReferenceException on .Length, and the catch reports it as "Faild".
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "SubmitAssignmentDataByStudent")]
        public Sucessfully SubmitAssignmentDataByStudent(HomeWorkAssignment data)
        {
            _Database database = new _Database();
            Sucessfully suc = new Sucessfully();
            IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;

            System.Net.WebHeaderCollection headerCollection = request.Headers;

            try
            {
                byte[] b = new byte[data.Base64.Length];
                b = Convert.FromBase64String(data.Base64);
                // School "S1", student "ST9" and HWID "44" give "/HomeWorkPhoto/S1_ST9_44_" plus a
                // 14-digit timestamp. This shares the folder with teacher assignment images, which
                // are named by class, section and subject instead.
                var filePath = "/HomeWorkPhoto/" + FileNamePart(data.SchoolId) + "_" + FileNamePart(data.StudentId) + "_" + FileNamePart(data.HWID)  + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
                string fileName = System.Web.Hosting.HostingEnvironment.MapPath("~" + filePath);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                System.Drawing.Image newImg = null;
                using (var ms = new MemoryStream(b))
                {
                    using (newImg = System.Drawing.Image.FromStream(ms))
                    {
                        newImg.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                    }
                }
                
                data.Object_Path = filePath;
                data.Publish_Status = "0";
                data.request_header = headerCollection.ToString();

                // SHWID identifies the submission row and is passed with HWID and StudentId.
                // Hyperlink_Url is not passed.
                var result = database.submitHomeWorkAssignmentsByStudent(data.SHWID, data.HWID, data.StudentId, data.Object_Type, data.Object_Path,data.Title, data.Remark, data.request_header, data.app_version);

                

                if (result)
                {
                    suc.Status = "Success";
                    suc.Message = "Update Successfully";
                    // Id is "0" on both branches here, because the submit call returns only a
                    // boolean.
                    suc.Id = "0";
                }
                else
                {
                    suc.Status = "Faild";
                    suc.Message = "Error during assignment creation";
                    suc.Id = "0";
                }

            }
            catch (Exception ex)
            {
                suc.Status = "Faild";
                suc.Message = ex.Message;
                suc.Id = "";
            }
            finally
            {
            }
            return suc;
        }


        /// <summary>
        /// Lists the submissions recorded for one HWID within a school. Rows are mapped the same
        /// way as the per-student listing, so each row carries one student's submitted and checked
        /// fields.
        /// </summary>
        [WebInvoke(Method = "GET", ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "GetAssignmentDataSubmittedByStudent/SchoolId={SchoolId},HWID={HWID},UserId={UserId}")]
        public HomeWorkAssignment[] GetAssignmentDataSubmittedByStudent(string SchoolId, string HWID, string UserId)
        {
            _Database database = new _Database();
            DataTable dtAssignment = new DataTable();

            List<HomeWorkAssignment> list = new List<HomeWorkAssignment>();
            try
            {

                dtAssignment = database.getAssignmentDataSubmittedByStudent(SchoolId, HWID, UserId);
                for (int i = 0; i < dtAssignment.Rows.Count; i++)
                {

                    HomeWorkAssignment obj = new HomeWorkAssignment();
                    obj.SHWID = dtAssignment.Rows[i]["SHWID"].ToString();
                    obj.HWID = dtAssignment.Rows[i]["HWID"].ToString();
                    obj.SchoolId = dtAssignment.Rows[i]["SchoolId"].ToString();
                    obj.ClassCode = dtAssignment.Rows[i]["ClassCode"].ToString();
                    obj.ClassName = dtAssignment.Rows[i]["ClassName"].ToString();
                    obj.SectionCode = dtAssignment.Rows[i]["SectionCode"].ToString();
                    obj.SectionName = dtAssignment.Rows[i]["SectionName"].ToString();
                    obj.SubjectCode = dtAssignment.Rows[i]["SubjectCode"].ToString();
                    obj.SubjectName = dtAssignment.Rows[i]["SubjectName"].ToString();
                    // Same date handling as the other listings: dd-MMM-yyyy in the current
                    // culture, and an InvalidCastException on DBNull.
                    obj.Assignment_Date = Convert.ToDateTime(dtAssignment.Rows[i]["Assignment_Date"]).ToString("dd-MMM-yyyy");
                    obj.Object_Type = dtAssignment.Rows[i]["Object_Type"].ToString();
                    obj.Object_Path = dtAssignment.Rows[i]["Object_Path"].ToString();
                    obj.Title = dtAssignment.Rows[i]["Title"].ToString();
                    obj.Hyperlink_Url = dtAssignment.Rows[i]["Hyperlink_Url"].ToString();
                    obj.Remark = dtAssignment.Rows[i]["Remark"].ToString();
                    obj.Publish_Status = dtAssignment.Rows[i]["Publish_Status"].ToString();
                    obj.Publish_Status_Title = ((dtAssignment.Rows[i]["Publish_Status"].ToString() == "1") ? "PUBLISHED" : "-");
                    obj.Active_Status = dtAssignment.Rows[i]["Active_Status"].ToString();
                    obj.StudentId = dtAssignment.Rows[i]["StudentId"].ToString();
                    obj.StudentName = dtAssignment.Rows[i]["StudentName"].ToString();
                    obj.Checked_Date = dtAssignment.Rows[i]["Checked_Date"].ToString();
                    obj.Checked_Status = dtAssignment.Rows[i]["Checked_Status"].ToString();
                    obj.Checked_Remark = dtAssignment.Rows[i]["Checked_Remark"].ToString();

                    obj.Submitted_Object_Type = dtAssignment.Rows[i]["Submitted_Object_Type"].ToString();
                    obj.Submitted_Object_Path = dtAssignment.Rows[i]["Submitted_Object_Path"].ToString();
                    obj.Submitted_Title = dtAssignment.Rows[i]["Submitted_Title"].ToString();
                    obj.Submitted_Remark = dtAssignment.Rows[i]["Submitted_Remark"].ToString();
                    obj.Submitted_Date = dtAssignment.Rows[i]["Submitted_Date"].ToString();
                    obj.Submitted_Status = dtAssignment.Rows[i]["Submitted_Status"].ToString();
                    obj.Status_Text = dtAssignment.Rows[i]["Status_Text"].ToString();

                    list.Add(obj);
                }


            }
            catch (Exception e)
            {
                throw;
            }
            finally
            {
            }
            return list.ToArray();

        }

        /// <summary>
        /// Records a teacher's review of one submission, identified by SHWID and HWID.
        /// Checked_Status and Checked_Remark are passed unchanged, and the boolean result becomes
        /// "Success" or "Faild".
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "CheckAssignmentData")]
        public Sucessfully CheckAssignmentData(HomeWorkAssignment data)
        {
            _Database database = new _Database();
            Sucessfully suc = new Sucessfully();
            IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;

            System.Net.WebHeaderCollection headerCollection = request.Headers;

            try
            {
                
                data.request_header = headerCollection.ToString();

                bool result = database.checkHomeWorkAssignments(data.SHWID, data.HWID, data.SchoolId, data.Checked_Status, data.Checked_Remark, data.UserId, data.request_header, data.app_version);
                
                if (result)
                {
                    suc.Status = "Success";
                    suc.Message = "Update Successfully";
                    suc.Id = "";
                }
                else
                {
                    suc.Status = "Faild";
                    suc.Message = "Error during assignment creation";
                    suc.Id = "0";
                }

            }
            catch (Exception ex)
            {
                suc.Status = "Faild";
                suc.Message = ex.Message;
                suc.Id = "";
            }
            finally
            {
            }
            return suc;
        }






        /// <summary>
        /// Creates or updates a single diary entry with an optional image. Unlike assignments,
        /// ClassCode and SectionCode are used whole without splitting, and Diary_Date is passed as
        /// received without parsing.
        /// </summary>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "CreateUpdateDiaryData")]
        public Sucessfully CreateUpdateDiaryData(HomeWorkAssignment data)
        {
            _Database database = new _Database();
            Sucessfully suc = new Sucessfully();
            IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;

            System.Net.WebHeaderCollection headerCollection = request.Headers;

            try
            {
                var filePath = "";
                if (data.Base64 != null)
                {
                    byte[] b = new byte[data.Base64.Length];
                    b = Convert.FromBase64String(data.Base64);
                    // A comma in ClassCode or SectionCode stays in the name, since a comma is a
                    // valid file-name character. Only characters rejected by FileNamePart abort
                    // the call.
                    filePath = "/DiaryPhoto/" + FileNamePart(data.SchoolId) + "_" + FileNamePart(data.ClassCode) + "_" + FileNamePart(data.SectionCode) + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg";
                    string fileName = System.Web.Hosting.HostingEnvironment.MapPath("~" + filePath);
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    System.Drawing.Image newImg = null;
                    using (var ms = new MemoryStream(b))
                    {
                        using (newImg = System.Drawing.Image.FromStream(ms))
                        {
                            newImg.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }
                }
                data.Object_Path = filePath;
                data.Publish_Status = "0";
                data.request_header = headerCollection.ToString();
                // DID comes straight from the request. The new entry always has Publish_Status
                // "0".
                var result = database.createDiary(data.DID, data.SchoolId, data.ClassCode, data.SectionCode, data.Diary_Date, data.Object_Type, data.Object_Path,
                        data.Title, data.Hyperlink_Url, data.Remark, data.Publish_Status,  data.UserId, data.request_header, data.app_version);

                // result must be numeric text. A value above zero becomes the returned Id, and a
                // non-numeric value throws FormatException, which is reported as "Faild".
                if (Convert.ToInt32(result) > 0)
                {
                    suc.Status = "Success";
                    suc.Message = "Update Successfully";
                    suc.Id = result;
                }
                else
                {
                    suc.Status = "Faild";
                    suc.Message = "Error during diary creation";
                    suc.Id = "0";
                }

            }
            catch (Exception ex)
            {
                suc.Status = "Faild";
                suc.Message = ex.Message;
                suc.Id = "";
            }
            finally
            {
            }
            return suc;
        }






        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. it's
        /// becomes it''s. Null becomes "". Nothing else is changed, so callers must still wrap the
        /// result in quotes themselves.
        /// </summary>
        private static string SqlValue(string value)
        {
            return (value == null) ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Throws ArgumentException when the value contains any character that
        /// Path.GetInvalidFileNameChars reports, e.g. "5/A". Otherwise it returns the value
        /// unchanged, including null, which then concatenates as an empty segment.
        /// </summary>
        private static string FileNamePart(string value)
        {
            if (value != null && value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Invalid character in file name: " + value);
            }
            return value;
        }

    }
}
