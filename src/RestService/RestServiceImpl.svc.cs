/*
 * Three POST endpoints take a homework payload as JSON and store it. Two of them insert teacher
 * homework into HomeWork_Class_DateWise, turning one request into one row per target section or
 * class-section pair. The third records a student's answer against an existing homework or video
 * id. Each endpoint copies client headers into the stored row. After a successful insert, each
 * runs a sweep that writes pending Base64 images to .jpg files and moves rows out of the pending
 * state, then replies with the highest id in the table and a Status of "Success" or "Faild".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel.Channels;
using System.Net;
using System.IO;

namespace RestService
{
	public partial class RestServiceImpl : IRestServiceImpl
	{
		/// <summary>
		/// Picks one of four target shapes from Section and ClassID: every section of one class, a
		/// "::" list of sections in one class, a "::" list of classes, or a single class and
		/// section.
		/// </summary>
		[WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "SENDASSIGNMENTDATA")]
		public Sucessfully SENDASSIGNMENTDATA(PictureData imageData)
		{

			// The WebHeaderCollection indexer returns null for a header that is absent, so a
			// missing header is stored as null rather than raising an error.
			IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
			WebHeaderCollection headerCollection = request.Headers;


			// A SchoolId of exactly 10 characters is treated as an employee user name and replaced
			// by that employee's college code; if no employee matches, the value is kept as sent.
			if (imageData.SchoolId.Length == 10)
			{
				DataTable dt = FetchWithParameters("SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = @UserName)", QueryParameter("@UserName", imageData.SchoolId));
				if (dt.Rows.Count > 0)
				{
					imageData.SchoolId = dt.Rows[0]["Clg_Code"].ToString();
				}
			}


			// Visible becomes 1 only when the school's first HWByPass value reads "true" in any
			// letter case; if the school has no row, Visible stays 0.
			int Visible = 0;
			DataTable dtHWByPass = FetchWithParameters("SELECT MobileByHomeWork.HWByPass, tbl_college.Clg_Code FROM MobileByHomeWork INNER JOIN " +
				 " tbl_college ON MobileByHomeWork.ClgId = tbl_college.ClgId WHERE  (tbl_college.Clg_Code = @SchoolId)", QueryParameter("@SchoolId", imageData.SchoolId));
			if (dtHWByPass.Rows.Count > 0)
			{
				if (dtHWByPass.Rows[0]["HWByPass"].ToString().ToUpper() == "TRUE")
				{
					Visible = 1;
				}
				else {
					Visible = 0;
				}
			}


			// These start as empty strings, so if the date parse below throws, none of the header
			// reads after it run and every header field is stored as "".
			string Version = "";
			string UserId = "";
			string PhoneNo = "";
			string Password = "";
			string UserAgent = "";

			try
			{
				// Reformats a dd/MM/yyyy date to yyyy-MM-dd. If the date does not match that
				// format, HWDate keeps the text that was sent.
				imageData.HWDate = DateTime.ParseExact(imageData.HWDate, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
				Version = headerCollection["VERSION"];
				UserId = headerCollection["USER_ID"];
				PhoneNo = headerCollection["PHONE_NO"];
				Password = headerCollection["PASSWORD"];
				UserAgent = headerCollection["User-Agent"];

			}
			catch (Exception ex)
			{

			}

			finally
			{

			}
			var properties = OperationContext.Current.IncomingMessageProperties;
			var property = properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
			int headerCount = property.Headers.Count;
			int totalLength = Convert.ToInt32(property.Headers["Content-Length"]);
			// The reply object is filled on each path below; any field a path does not set is left
			// as constructed.
			Sucessfully a = new Sucessfully();

			try
			{
				

				DataTable dt = new DataTable();
				int i = 0;



				// Section "0" means every section of the class. The query returns the distinct
				// sections that have students in this class at this school, and one row is
				// inserted per section. If there are none, i stays 0 and the reply is "Faild".
				if (imageData.Section.ToString() == "0" && !imageData.Section.Contains("::") && !imageData.ClassID.Contains("::"))
				{
					DataTable dtSectionWise = FetchWithParameters("SELECT DISTINCT Section.SectionName, Section.SectionID FROM tbl_college INNER JOIN Student ON tbl_college.ClgId = Student.ClgId INNER JOIN " +
										" Section ON Student.MCSID = Section.MCSID AND Student.Section = Section.SectionID WHERE (tbl_college.Clg_Code = @SchoolId) AND (Student.MCSID = @ClassID)", QueryParameter("@SchoolId", imageData.SchoolId), QueryParameter("@ClassID", imageData.ClassID));
					int j = 0;
					while (j < dtSectionWise.Rows.Count)
					{
						i = InsertHomeworkSection(imageData, imageData.ClassID, dtSectionWise.Rows[j]["SectionID"].ToString(), imageData.Subject, Visible, UserId, Password, Version, PhoneNo, UserAgent);

						j = j + 1;
					}

				}
				else if (imageData.Section.Contains("::") && !imageData.ClassID.Contains("::"))
				{
					// For example, Section "3::4" becomes "3:4" and then {"3","4"}, giving one row
					// per section under the same ClassID. A single ':' would also split.
					string[] SectionList = imageData.Section.Replace("::", ":").Split(':');
					for (int RS = 0; RS < SectionList.Length; RS++)
					{
						i = InsertHomeworkSection(imageData, imageData.ClassID, SectionList[RS], imageData.Subject, Visible, UserId, Password, Version, PhoneNo, UserAgent);

					}

				}
				else if (imageData.ClassID.Contains("::"))
				{
					// For example, ClassID "7::8" gives {"7","8"}, and the loop below rewrites
					// imageData.ClassID as "'7','8'".
					string[] ClassList = imageData.ClassID.Replace("::", ",").Split(',');
					for (int RS = 0; RS < ClassList.Length; RS++)
					{
						if (RS == 0)
							imageData.ClassID = "'" + ClassList[RS] + "'";
						else
							imageData.ClassID = imageData.ClassID + ",'" + ClassList[RS] + "'";
					}
					// Section "1::2" is rewritten as "1,2". A plain "0" stays "0", so the check
					// below leaves out the section filter and every section matches.
					string[] SectionList = imageData.Section.Replace("::", ",").Split(',');
					for (int RS = 0; RS < SectionList.Length; RS++)
					{
						if (RS == 0)
							imageData.Section = SectionList[RS];
						else
							imageData.Section = imageData.Section + "," + SectionList[RS];
					}

					// One parameter list carries @SchoolId and @Subject. The same list is also
					// passed to both InListParameters calls, and the whole list goes to
					// FetchWithParameters, so the IN lists and the fixed parameters reach the
					// query together.
					List<SqlParameter> classParameters = new List<SqlParameter> { QueryParameter("@SchoolId", imageData.SchoolId), QueryParameter("@Subject", imageData.Subject) };
					// Finds each distinct class, section and subject-id combination that has
					// students at the school for the given subject code and the listed classes.
					IUD.Query =
				@"SELECT DISTINCT Student.MCSID, Section.SectionID, SubjectInfo.SubjectId, SubjectInfo.Sub_Code FROM MasterClass INNER JOIN
                         Master_Class_Stream ON MasterClass.Class_Code = Master_Class_Stream.Class_Code INNER JOIN
                         MasterStream ON Master_Class_Stream.Stre_Code = MasterStream.Stre_Code INNER JOIN
                         tbl_college INNER JOIN
                         Student ON tbl_college.ClgId = Student.ClgId INNER JOIN
                         Section ON Student.MCSID = Section.MCSID AND Student.Section = Section.SectionID ON Master_Class_Stream.Class_Stre_Code = Student.MCSID INNER JOIN
                         SubjectInfo ON Student.MCSID = SubjectInfo.MCSID AND Student.ClgId = SubjectInfo.ClgId
                         WHERE  (tbl_college.Clg_Code = @SchoolId) AND (Student.MCSID IN (" + InListParameters("@ClassID", ClassList.ToList(), classParameters) + ")) AND (SubjectInfo.Sub_Code = @Subject)";
					if (imageData.Section != "0")
					{
						IUD.Query = IUD.Query + " AND (Section.SectionID IN (" + InListParameters("@Section", SectionList.ToList(), classParameters) + ")) ";
					}

					DataTable dtMCSID = FetchWithParameters(IUD.Query, classParameters.ToArray());

					// Each row is stored with the SubjectId found by the query, not the subject
					// code sent by the client.
					for (int RS = 0; RS < dtMCSID.Rows.Count; RS++)
					{
						i = InsertHomeworkSection(imageData, dtMCSID.Rows[RS]["MCSID"].ToString(), dtMCSID.Rows[RS]["SectionID"].ToString(), dtMCSID.Rows[RS]["SubjectId"].ToString(), Visible, UserId, Password, Version, PhoneNo, UserAgent);

					}
				}
				else
				{
					// With no "::" anywhere and a Section other than "0", exactly one row is
					// inserted.
					i = InsertHomeworkSection(imageData, imageData.ClassID, imageData.Section, imageData.Subject, Visible, UserId, Password, Version, PhoneNo, UserAgent);
				}

				// i holds only the result of the last insert. A later check requires it to be
				// exactly 1 before "Success" is set.
				if (i != 0)
				{

					// The sweep covers every pending row in the table, not only the rows this
					// request inserted.
					SaveHomeworkImages();

					// Reads the highest H_W_ID in the table and returns it as the new row's id.
					String sql = "SELECT TOP (1) H_W_ID, SchoolId, ClassID, Subject, Type, Text, BaseImage, HWDate, RectimeStam FROM HomeWork_Class_DateWise ORDER BY H_W_ID DESC";
					SqlDataAdapter da = new SqlDataAdapter(sql, con);
					con.Open();
					da.Fill(dt);
					con.Close();
					// TOP (1) limits the result to one row, so this loop runs at most once and
					// reads row 0.
					for (int j = 0; j < dt.Rows.Count; j++)
					{
						if (i == 1)
						{
							a.Status = "Success";
							a.Message = "Update Successfully";
							a.Id = dt.Rows[0]["H_W_ID"].ToString();
						}

					}
				}
				else {
					a.Status = "Faild";
					a.Message = "";
					a.Id = "";
				}
				
			}
			catch (Exception e)
			{
				a.Status = "Faild";
				a.Message = e.Message;
				a.Id = "";
			}

			finally
			{

			}
			return a;
		}


		/// <summary>
		/// One homework row of imageData for one class, section and subject.
		/// </summary>
		private int InsertHomeworkSection(PictureData imageData, string ClassID, string Section, string Subject, int Visible, string UserId, string Password, string Version, string PhoneNo, string UserAgent)
		{
			// Inserts one row and returns ExecuteWithParameters' result, which callers compare
			// with 0 and 1. Single quotes in Text are stored as "@123". HWDate is stored in
			// whatever form the caller left it.
			return ExecuteWithParameters("INSERT INTO HomeWork_Class_DateWise (SchoolId, ClassID, Section, Subject, Type, Text, LinkUrl, BaseImage, HWDate, USER_ID, PASSWORD, VERSION, PHONE_NO, User_Agent, Visible) " +
				"VALUES (@SchoolId, @ClassID, @Section, @Subject, @Type, @Text, @LinkUrl, @BaseImage, @HWDate, @USER_ID, @PASSWORD, @VERSION, @PHONE_NO, @User_Agent, @Visible)",
				QueryParameter("@SchoolId", imageData.SchoolId), QueryParameter("@ClassID", ClassID), QueryParameter("@Section", Section),
				QueryParameter("@Subject", Subject), QueryParameter("@Type", imageData.Type), QueryParameter("@Text", imageData.Text.Replace("'", "@123")),
				QueryParameter("@LinkUrl", imageData.Hyperlink), QueryParameter("@BaseImage", imageData.Base64), QueryParameter("@HWDate", imageData.HWDate),
				QueryParameter("@USER_ID", UserId), QueryParameter("@PASSWORD", Password), QueryParameter("@VERSION", Version),
				QueryParameter("@PHONE_NO", PhoneNo), QueryParameter("@User_Agent", UserAgent), QueryParameter("@Visible", Visible));
		}

		/// <summary>
		/// Works like SENDASSIGNMENTDATA, with two differences. HWDate is stored as sent, and only
		/// the "0" and "::" section shapes insert rows. A single section or a multi-class ClassID
		/// leaves i at 0, so the reply is "Faild".
		/// </summary>
		[WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "SENDASSIGNMENTDATABYFORMDATA")]
		public Sucessfully SENDASSIGNMENTDATABYFORMDATA(PictureData imageData)
		{

			IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
			WebHeaderCollection headerCollection = request.Headers;


			// This is the same employee-name-to-college-code substitution as in the first
			// endpoint.
			if (imageData.SchoolId.Length == 10)
			{
				DataTable dt = FetchWithParameters("SELECT tbl_college.Clg_Code FROM Employee INNER JOIN tbl_college ON Employee.ClgId = tbl_college.ClgId WHERE (Employee.UserName = @UserName)", QueryParameter("@UserName", imageData.SchoolId));
				if (dt.Rows.Count > 0)
				{
					imageData.SchoolId = dt.Rows[0]["Clg_Code"].ToString();
				}
			}


			int Visible = 0;
			DataTable dtHWByPass = FetchWithParameters("SELECT MobileByHomeWork.HWByPass, tbl_college.Clg_Code FROM MobileByHomeWork INNER JOIN " +
				 " tbl_college ON MobileByHomeWork.ClgId = tbl_college.ClgId WHERE  (tbl_college.Clg_Code = @SchoolId)", QueryParameter("@SchoolId", imageData.SchoolId));
			if (dtHWByPass.Rows.Count > 0)
			{
				if (dtHWByPass.Rows[0]["HWByPass"].ToString().ToUpper() == "TRUE")
				{
					Visible = 1;
				}
				else
				{
					Visible = 0;
				}
			}


			string Version = "";
			string UserId = "";
			string PhoneNo = "";
			string Password = "";
			string UserAgent = "";
			// This try holds only the header reads, so a missing header never stops the insert.
			try
			{
				Version = headerCollection["VERSION"];
				UserId = headerCollection["USER_ID"];
				PhoneNo = headerCollection["PHONE_NO"];
				Password = headerCollection["PASSWORD"];
				UserAgent = headerCollection["User-Agent"];

			}
			catch (Exception ex)
			{

			}
			finally
			{
				
			}
			var properties = OperationContext.Current.IncomingMessageProperties;
			var property = properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
			int headerCount = property.Headers.Count;
			int totalLength = Convert.ToInt32(property.Headers["Content-Length"]);
			Sucessfully a = new Sucessfully();

			try
			{

				

				DataTable dt = new DataTable();
				int i = 0;

				// Unlike the first endpoint, this branch does not check ClassID for "::", so the
				// whole ClassID text goes to the @ClassID filter.
				if (imageData.Section.ToString() == "0")
				{
					DataTable dtSectionWise = FetchWithParameters("SELECT DISTINCT Section.SectionName, Section.SectionID FROM tbl_college INNER JOIN Student ON tbl_college.ClgId = Student.ClgId INNER JOIN " +
										" Section ON Student.MCSID = Section.MCSID AND Student.Section = Section.SectionID WHERE (tbl_college.Clg_Code = @SchoolId) AND (Student.MCSID = @ClassID)", QueryParameter("@SchoolId", imageData.SchoolId), QueryParameter("@ClassID", imageData.ClassID));
					int j = 0;
					while (j < dtSectionWise.Rows.Count)
					{
						i = InsertHomeworkSection(imageData, imageData.ClassID, dtSectionWise.Rows[j]["SectionID"].ToString(), imageData.Subject, Visible, UserId, Password, Version, PhoneNo, UserAgent);
						j = j + 1;
					}

				}
				else if (imageData.Section.Contains("::") && !imageData.ClassID.Contains("::"))
				{
					// For example, "3::4" gives {"3","4"}, with one insert per section.
					string[] SectionList = imageData.Section.Replace("::", ":").Split(':');
					int j = 0;
					while (j < SectionList.Length)
					{
						i = InsertHomeworkSection(imageData, imageData.ClassID, SectionList[j], imageData.Subject, Visible, UserId, Password, Version, PhoneNo, UserAgent);
						j = j + 1;
					}

				}


				// The outcome rule is the same as in the first endpoint: "Success" is set only
				// when the last insert returned 1 and the id query returns a row.
				if (i != 0)
				{

					SaveHomeworkImages();

					String sql = "SELECT TOP (1) H_W_ID, SchoolId, ClassID, Subject, Type, Text, BaseImage, HWDate, RectimeStam FROM HomeWork_Class_DateWise ORDER BY H_W_ID DESC";
					SqlDataAdapter da = new SqlDataAdapter(sql, con);
					con.Open();
					da.Fill(dt);
					con.Close();
					for (int j = 0; j < dt.Rows.Count; j++)
					{
						if (i == 1)
						{
							a.Status = "Success";
							a.Message = "Update Successfully";
							a.Id = dt.Rows[0]["H_W_ID"].ToString();
						}

					}
				}
				else
				{
					a.Status = "Faild";
					a.Message = "";
					a.Id = "";
				}
				
			}
			catch (Exception e)
			{
				a.Status = "Faild";
				a.Message = e.Message;
				a.Id = "";
			}

			finally
			{

			}
			return a;

		}

		/// <summary>
		/// Works through rows with HFleg 0, newest first. It converts BaseImage from the URL-safe
		/// alphabet ('-' to '+', '_' to '/'), writes it to a file named after H_W_ID, then stores
		/// "True" in place of the image and sets HFleg to 2. A row with no image gets HFleg 1.
		/// </summary>
		protected void SaveHomeworkImages()
		{
			String B64 = "";

			IUD.Query = @"SELECT H_W_ID FROM HomeWork_Class_DateWise Where (HFleg = 0) Order By H_W_ID DESC";
			DataTable dtPending = IUD.FetchToDataBase();
			// Each row has its own try, so one bad image does not stop the sweep. A row that fails
			// keeps HFleg 0 and is picked up again by the next sweep.
			for (int i = 0; i < dtPending.Rows.Count; i++)
			{
				try
				{
					IUD.Query = @"SELECT BaseImage, H_W_ID FROM HomeWork_Class_DateWise Where (H_W_ID=" + dtPending.Rows[i]["H_W_ID"].ToString() + ") ";
					DataTable dtImage = IUD.FetchToDataBase();

					// If the row no longer exists, Rows[0] throws and the row is skipped by the
					// catch.
					B64 = dtImage.Rows[0]["BaseImage"].ToString().Replace('-', '+').Replace('_', '/');

					// A BaseImage already replaced by the "True" marker is not decoded a second
					// time.
					if (!String.IsNullOrEmpty(B64) && dtImage.Rows.Count>0 && dtImage.Rows[0]["BaseImage"].ToString() != "True")
	                {
					
						if (!String.IsNullOrEmpty(B64))
						{
							byte[] bytes = Convert.FromBase64String(B64);
							// The file name is the row id plus ".jpg", and WriteAllBytes replaces
							// any file already at that path.
							string filePath = @"C:\WebSites\SchoolHubPortal\Homework/" + dtPending.Rows[i]["H_W_ID"].ToString() + ".jpg";
							File.WriteAllBytes(filePath, bytes);
						}
						// After this update the Base64 text is gone from the table; the image
						// exists only as the file written above.
						IUD.Query = @"UPDATE HomeWork_Class_DateWise SET BaseImage = 'True', HFleg = '2' WHERE (H_W_ID = " + dtPending.Rows[i]["H_W_ID"].ToString() + ")";
						IUD.Update();
					
					}
					else
					{
						// HFleg 1 marks a row that had nothing to write, which takes it out of
						// later sweeps.
						IUD.Query = @"UPDATE HomeWork_Class_DateWise SET HFleg = '1' WHERE (H_W_ID = " + dtPending.Rows[i]["H_W_ID"].ToString() + ")";
						IUD.Update();
					}

				}
				catch (Exception ex) { }
				finally { }
			}
		}
		
		

		/// <summary>
		/// Stores one student answer. The request needs non-empty Text or a Base64 image. An H_W_ID
		/// containing 'V' selects the video-submission table; any other id selects the
		/// homework-submission table.
		/// </summary>
		[WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, UriTemplate = "SENDASSIGNMENTDATABYSTUDENT")]
		public Sucessfully SENDASSIGNMENTDATABYSTUDENT(PictureData imageData)
		{
			
			IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
			WebHeaderCollection headerCollection = request.Headers;

			String Version = "";
			String UserId = "";
			String PhoneNo = "";
			String Password = "";
			String UserAgent = "";


			try
			{
				Version = headerCollection["VERSION"];
				UserId = headerCollection["USER_ID"];
				PhoneNo = headerCollection["PHONE_NO"];
				Password = headerCollection["PASSWORD"];
				UserAgent = headerCollection["User-Agent"];


			}
			catch(Exception e)
			{ 
			}
			finally
			{
				
			}

			var properties = OperationContext.Current.IncomingMessageProperties;
			var property = properties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
			int headerCount = property.Headers.Count;
			int totalLength = Convert.ToInt32(property.Headers["Content-Length"]);
			Sucessfully a = new Sucessfully();
			
			try
			{
				// Replacing quotes never changes whether Text is empty, so this tests for
				// non-empty Text or a non-empty Base64. A null Text throws and gives a "Faild"
				// reply.
				if (imageData.Text.Replace("'", "@123") != string.Empty || !String.IsNullOrEmpty(imageData.Base64))
				{
					
					
					DataTable dt = new DataTable();
					int i = 0;

					// For example, "V15" inserts into UploadVideoByAppSubmitByStudents with
					// @H_W_ID "15", while "15" goes to HomeWorkSbmitStudentsWise. In both batches
					// the UPDATE then overwrites SchoolId, ClassID, Section and Subject with the
					// parent row's values, replacing whatever the client sent.
					if (imageData.H_W_ID.Contains("V"))
						IUD.Query = "INSERT INTO UploadVideoByAppSubmitByStudents (VH_W_ID,StudentId,SchoolId, ClassID,Section, Subject, Text, BaseImage,USER_ID,PASSWORD,VERSION,PHONE_NO,User_Agent) VALUES " +
								 "(@H_W_ID, @StudentId, @SchoolId, @ClassID, @Section, @Subject, @Text, @BaseImage, @USER_ID, @PASSWORD, @VERSION, @PHONE_NO, @User_Agent);  " +
								 @"UPDATE UploadVideoByAppSubmitByStudents SET SchoolId = UploadVideoByApp.SchoolId, ClassID = UploadVideoByApp.ClassID, Section = UploadVideoByApp.Section, Subject = UploadVideoByApp.Subject FROM UploadVideoByApp INNER JOIN UploadVideoByAppSubmitByStudents ON UploadVideoByApp.VH_W_ID = UploadVideoByAppSubmitByStudents.VH_W_ID
								WHERE (UploadVideoByAppSubmitByStudents.VH_W_ID = @H_W_ID); ";
					else
						IUD.Query = "INSERT INTO HomeWorkSbmitStudentsWise (H_W_ID,StudentId,SchoolId, ClassID,Section, Subject, Text, BaseImage,USER_ID,PASSWORD,VERSION,PHONE_NO,User_Agent) VALUES " +
								 "(@H_W_ID, @StudentId, @SchoolId, @ClassID, @Section, @Subject, @Text, @BaseImage, @USER_ID, @PASSWORD, @VERSION, @PHONE_NO, @User_Agent); " +
								 @"UPDATE HomeWorkSbmitStudentsWise SET SchoolId = HomeWork_Class_DateWise.SchoolId, ClassID = HomeWork_Class_DateWise.ClassID, Section = HomeWork_Class_DateWise.Section, Subject = HomeWork_Class_DateWise.Subject FROM HomeWork_Class_DateWise INNER JOIN HomeWorkSbmitStudentsWise ON HomeWork_Class_DateWise.H_W_ID = HomeWorkSbmitStudentsWise.H_W_ID
								where HomeWorkSbmitStudentsWise.H_W_ID = @H_W_ID; ";

					
					
						// Every 'V' is removed from the id, not only a leading one. Here success
						// is tested as i greater than 0.
						i = ExecuteWithParameters(IUD.Query, QueryParameter("@H_W_ID", imageData.H_W_ID.Replace("V", "")), QueryParameter("@StudentId", imageData.StudentId),
							QueryParameter("@SchoolId", imageData.SchoolId), QueryParameter("@ClassID", imageData.ClassID), QueryParameter("@Section", imageData.Section),
							QueryParameter("@Subject", imageData.Subject), QueryParameter("@Text", imageData.Text.Replace("'", "@123")), QueryParameter("@BaseImage", imageData.Base64),
							QueryParameter("@USER_ID", UserId), QueryParameter("@PASSWORD", Password), QueryParameter("@VERSION", Version),
							QueryParameter("@PHONE_NO", PhoneNo), QueryParameter("@User_Agent", UserAgent));

					if (i > 0)
					{

						// The sweep reads only HomeWorkSbmitStudentsWise, so video submissions
						// keep their image in the table.
						SaveStudentHomeworkImages();

						String sql = "SELECT TOP (1) StuRet_H_W_ID,H_W_ID, SchoolId, ClassID, Subject,  Text, BaseImage, HWDate, RectimeStam FROM HomeWorkSbmitStudentsWise ORDER BY StuRet_H_W_ID DESC";
						// For video submissions the id comes from the video table, with VH_W_ID
						// aliased as H_W_ID. The reply Id is StuRet_H_W_ID in both cases.
						if (imageData.H_W_ID.Contains("V"))
							sql = "SELECT TOP (1) StuRet_H_W_ID,VH_W_ID As H_W_ID, SchoolId, ClassID, Subject,  Text, BaseImage, HWDate, RectimeStam FROM UploadVideoByAppSubmitByStudents ORDER BY StuRet_H_W_ID DESC";
						SqlDataAdapter da = new SqlDataAdapter(sql, con);
						con.Open();
						da.Fill(dt);
						con.Close();
						for (int j = 0; j < dt.Rows.Count; j++)
						{
							
							if (i > 0)
							{
								a.Status = "Success";
								a.Message = "Update Successfully";
								a.Id = dt.Rows[0]["StuRet_H_W_ID"].ToString();
							}

						}
					}
					else
					{
						a.Status = "Faild";
						a.Message = "";
						a.Id = "";
					}
				}
				else
				{
					a.Status = "Faild";
					a.Message = "";
					a.Id = "";
				}
			}
			catch (Exception e)
			{
				a.Status = "Faild";
				a.Message = e.Message;
				a.Id = "";
			}

			finally
			{

			}

			return a;
			
		}


		/// <summary>
		/// For each pending submission, writes the student image to &lt;id&gt;.jpg and the
		/// Tech_BaseImage column to &lt;id&gt;_R.jpg in one folder. It replaces each written column
		/// with "True" and sets HFleg to 1 or 2, which takes the row out of the HFleg 0 query.
		/// </summary>
		protected void SaveStudentHomeworkImages()
		{
			String B64 = null;
			String TB64 = null;
			// HFleg is set once before the loop, and each image that is written sets it again. Its
			// value is therefore always 1 or 2 when the update runs.
			int HFleg = 1;

			IUD.Query = @"SELECT StuRet_H_W_ID FROM HomeWorkSbmitStudentsWise Where (HFleg = 0) Order By StuRet_H_W_ID DESC";
			DataTable dtPending = IUD.FetchToDataBase();
			for (int i = 0; i < dtPending.Rows.Count; i++)
			{
				try{

					IUD.Query = @"SELECT BaseImage,Tech_BaseImage, StuRet_H_W_ID FROM HomeWorkSbmitStudentsWise Where (StuRet_H_W_ID=" + dtPending.Rows[i]["StuRet_H_W_ID"].ToString() + ") ";
					DataTable dtImage = IUD.FetchToDataBase();

					// A database null or empty column turns into "", so that image is skipped and
					// "" is written back to it.
					B64 = dtImage.Rows[0]["BaseImage"].ToString().Replace('-', '+').Replace('_', '/');
					TB64 = dtImage.Rows[0]["Tech_BaseImage"].ToString().Replace('-', '+').Replace('_', '/');
					if (!String.IsNullOrEmpty(B64))
					{
						byte[] bytes = Convert.FromBase64String(B64);
						string filePath = @"C:\WebSites\SchoolHubPortal\HomeworkCheckStudents/" + dtPending.Rows[i]["StuRet_H_W_ID"].ToString() + ".jpg";
						File.WriteAllBytes(filePath, bytes);
						B64 = "True";
						HFleg = 1;
					}
					// The teacher image is handled last, so a row that has it ends with HFleg 2.
					if (!String.IsNullOrEmpty(TB64))
					{
						byte[] bytes = Convert.FromBase64String(TB64);
						string filePath = @"C:\WebSites\SchoolHubPortal\HomeworkCheckStudents/" + dtPending.Rows[i]["StuRet_H_W_ID"].ToString() + "_R.jpg";
						File.WriteAllBytes(filePath, bytes);
						TB64 = "True";
						HFleg = 2;
					}
					// Writes "True" into each column whose image was saved and leaves the other
					// column with its converted text. A row whose decode or write throws skips
					// this update and stays pending for the next sweep.
					IUD.Query = @"UPDATE HomeWorkSbmitStudentsWise SET BaseImage = '" + B64 + "', Tech_BaseImage='"+ TB64 + "', HFleg=" + HFleg.ToString() + " WHERE (StuRet_H_W_ID = " + dtPending.Rows[i]["StuRet_H_W_ID"].ToString() + ")";
					IUD.Update();

				}
				catch (Exception ex) { }
				finally { }



			}
		}



	}
}
