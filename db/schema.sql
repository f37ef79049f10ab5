-- The product's database schema, for the SQL Server stand-in (stubs/SqlServer) that loads it at start.
-- Plainest working form: every table, column and stored procedure the code uses, no indexes, no
-- foreign keys, no seed data but the one settings row of MobAutoUpdate. Batches are separated by GO
-- lines. Ids the code never writes but reads back are IDENTITY; master tables keep plain ids so data
-- can be inserted with known ids.

-- Schools, staff, logins
CREATE TABLE tbl_college (ClgId int PRIMARY KEY, Clg_Code varchar(20), Clg_Name nvarchar(200), Clg_Address nvarchar(500),
 shortname nvarchar(100), Clg_Pass varchar(50), clg_mobile varchar(20), clg_email varchar(100), Clg_Logo varchar(500),
 Module_FeeDeposit bit, Module_Assignment bit, Module_Attendance bit, Module_Result bit, Module_LiveClass bit,
 Module_UploadPhoto bit, Module_Diary bit, Module_AdmissionForm bit, Module_EditProfile bit, Module_Documents bit,
 max_attendance_distance int)
CREATE TABLE tbl_college_location (ClgId int, latitude varchar(50), longitude varchar(50))
CREATE TABLE Department (DepartmentID int, DepartmentName varchar(100), ClgId int)
CREATE TABLE Employee (StaffID int, ClgId int, StaffName nvarchar(100), FatherName nvarchar(100), MobileNo varchar(20),
 DateOfJoining date, Department int, UserName varchar(50), Password varchar(50))
CREATE TABLE tblLogin (UserName varchar(50), Password varchar(50), ClgId int, Active varchar(1), FcmKey varchar(500))
CREATE TABLE MobileDirectUser (STUDENT_NAME nvarchar(100), FATHER_NAME nvarchar(100), SCHOOL_NAME nvarchar(200),
 SCHOOL_ADDRESS nvarchar(500), CLASS varchar(50), DOB varchar(20), ADDRESS nvarchar(500), MOBILE_USERID varchar(20),
 PASSWORD varchar(50), CLGID int, PHOTO varchar(max))
CREATE TABLE MobAutoUpdate (AutoUpdate varchar(10))
INSERT INTO MobAutoUpdate (AutoUpdate) VALUES ('0')
CREATE TABLE Initialization (initial varchar(50), val varchar(50), RecTimeStamp datetime)
CREATE TABLE MOBILE_APP_CLASS_SECTION_PERMISSION (ClgId int, LoginId int, LoginRole varchar(20), MCSID varchar(50), SectionID int)
CREATE TABLE tbl_form_master (Formid int)
CREATE TABLE tbl_button_master (formid int, btnid int)
CREATE TABLE tbl_user_form (UserId varchar(50), formid int)
CREATE TABLE tbl_user_formBtn (UserId varchar(50), formid int, btn_id int)

-- Classes, sections, subjects, villages
CREATE TABLE MasterClass (Class_Code int, Class_Name varchar(50))
CREATE TABLE MasterStream (Stre_Code int, Stre_Name varchar(50))
CREATE TABLE Master_Class_Stream (Class_Stre_Code varchar(50), Class_Code int, Stre_Code int, CLASS_NAME varchar(100))
CREATE TABLE College_WiseClassStream_Mobile (Collid int, Class_Stre_Code varchar(50), Section_Code int)
CREATE TABLE Section (SectionID int, SectionName varchar(50), MCSID varchar(50), ClgId int)
CREATE TABLE sectionmaster (SectionID int, SectionName varchar(50), MCSID varchar(50), ClgId int)
CREATE TABLE MasterSubject (SubCode varchar(20), SubName varchar(100), Rank int)
CREATE TABLE SubjectInfo (SubjectId int, Sub_Code varchar(20), SubjectName varchar(100), MCSID varchar(50), ClgId int,
 Marks1 int, PracticalMarks1 int, ActivityMarks1 int, Oralmarks1 int, Marks2 int, PracticalMarks2 int, ActivityMarks2 int, Oralmarks2 int,
 Marks3 int, PracticalMarks3 int, ActivityMarks3 int, Oralmarks3 int, Marks4 int, PracticalMarks4 int, ActivityMarks4 int, Oralmarks4 int,
 Marks5 int, PracticalMarks5 int, ActivityMarks5 int, Oralmarks5 int, Marks6 int, PracticalMarks6 int, ActivityMarks6 int, Oralmarks6 int,
 Marks7 int, PracticalMarks7 int, ActivityMarks7 int, Oralmarks7 int, Marks8 int, PracticalMarks8 int, ActivityMarks8 int, Oralmarks8 int)
CREATE TABLE MyVillage (VillAutoID int, VillName nvarchar(100))
CREATE TABLE Vill_Clg_Wise (VillAutoID int, ClgId int)
CREATE TABLE Hostel (HostelID int, HostelName nvarchar(100))
CREATE TABLE Hostelers (HostelID int, StudentId int, ClgId int)

-- Students
CREATE TABLE Student (StudentId int PRIMARY KEY, ClgId int, MCSID varchar(50), Section int, ScholarNo varchar(50),
 Admission_No varchar(50), Roll_No varchar(20), Student_name nvarchar(100), Fathers_Name nvarchar(100), Mother_Name nvarchar(100),
 DOB date, DateOfAdmission date, Contact_No varchar(20), Mobile varchar(20), AdharNo varchar(20), Address nvarchar(500),
 Address2 nvarchar(500), VillAutoID int, Gender varchar(10), BloodGroup varchar(10), height varchar(10), weight varchar(10),
 Photo varbinary(max), Photo_url varchar(500), DeActivate varchar(1) DEFAULT 'P', LogBy varchar(50),
 openingbalance decimal(18,2), OB_Remark nvarchar(500))
CREATE TABLE StudentGroupMaster (GroupCode varchar(20), stuid int, MCSID varchar(50))
CREATE TABLE StudentDocuments (StudentId int, SchoolId int, student_tc varchar(300), student_admission_form varchar(300),
 student_board_registration_form varchar(300), student_result varchar(300), student_birth_certificate varchar(300),
 student_aadhar_front varchar(300), student_aadhar_back varchar(300), father_photo varchar(300), father_aadhar_front varchar(300),
 father_aadhar_back varchar(300), mother_photo varchar(300), mother_aadhar_front varchar(300), mother_aadhar_back varchar(300),
 guardian_photo varchar(300), guardian_aadhar_front varchar(300), guardian_aadhar_back varchar(300))

-- Attendance
CREATE TABLE Attendance (AttendanceID int IDENTITY(1,1) PRIMARY KEY, Class varchar(50), Session varchar(20), Date date,
 AttendanceDate datetime, StudentId int, Time varchar(20), Status varchar(5), ClgId int, LogBy varchar(50), LogType varchar(20),
 type varchar(20))
CREATE TABLE EmpAttandance (Staffid int, Deptid int, AtDate datetime, Session varchar(50), Ondate datetime, Status varchar(5),
 ClgId int, LogBy varchar(50), Logtype varchar(20), type varchar(20), photo_url varchar(500), latitude varchar(50),
 longitude varchar(50), distance varchar(50))

-- Homework, uploads, live classes (BaseImage holds base64 until the image is written to disk, then 'True')
CREATE TABLE MobileByHomeWork (ClgId int, HWByPass bit, VHWByPass bit)
CREATE TABLE HomeWork_Class_DateWise (H_W_ID int IDENTITY(1,1) PRIMARY KEY, SchoolId varchar(20), ClassID varchar(50), Section int,
 Subject int, Type varchar(50), Text nvarchar(max), LinkUrl varchar(1000), BaseImage varchar(max), HWDate date,
 RectimeStam datetime DEFAULT GETDATE(), USER_ID varchar(50), PASSWORD varchar(50), VERSION varchar(50), PHONE_NO varchar(20),
 User_Agent varchar(500), Visible bit, HFleg int DEFAULT 0, Remark nvarchar(200))
CREATE TABLE HomeWorkSbmitStudentsWise (StuRet_H_W_ID int IDENTITY(1,1) PRIMARY KEY, H_W_ID int, StudentId int, SchoolId varchar(20),
 ClassID varchar(50), Section int, Subject int, Text nvarchar(max), BaseImage varchar(max), USER_ID varchar(50), PASSWORD varchar(50),
 VERSION varchar(50), PHONE_NO varchar(20), User_Agent varchar(500), HWDate datetime DEFAULT GETDATE(),
 RectimeStam datetime DEFAULT GETDATE(), HFleg int DEFAULT 0, Tech_Text nvarchar(max), Tech_BaseImage varchar(max), Tech_HWDate datetime)
CREATE TABLE UploadVideoByApp (VH_W_ID int IDENTITY(1,1) PRIMARY KEY, SchoolId varchar(20), ClassID varchar(50), Section int,
 Subject int, VHWDate date, Title nvarchar(500), Hyperlink varchar(1000), FileName varchar(300), FileEXT varchar(20),
 VERSION varchar(50), USER_ID varchar(50), PHONE_NO varchar(20), PASSWORD varchar(50), User_Agent varchar(500), Visibility bit)
CREATE TABLE UploadVideoByAppSubmitByStudents (StuRet_H_W_ID int IDENTITY(1,1) PRIMARY KEY, VH_W_ID int, StudentId int,
 SchoolId varchar(20), ClassID varchar(50), Section int, Subject int, Text nvarchar(max), BaseImage varchar(max), USER_ID varchar(50),
 PASSWORD varchar(50), VERSION varchar(50), PHONE_NO varchar(20), User_Agent varchar(500), HWDate datetime DEFAULT GETDATE(),
 RectimeStam datetime DEFAULT GETDATE(), HFleg int DEFAULT 0, Tech_Text nvarchar(max), Tech_BaseImage varchar(max), Tech_HWDate datetime)
CREATE TABLE OnlineLiveStream (Live_ID int IDENTITY(1,1) PRIMARY KEY, SchoolId varchar(20), ClassID varchar(50), Section int,
 Subject int, Live_Class_Date date, Title nvarchar(500), Stram_Url varchar(1000), StaffID int, StartTime varchar(50),
 EndTime varchar(50), VERSION varchar(50), USER_ID varchar(50), PHONE_NO varchar(20), PASSWORD varchar(50), User_Agent varchar(500),
 Status varchar(20))

-- Assignments and diary (written by the sp_* procedures below)
CREATE TABLE HomeWork_Assignments (HWID int IDENTITY(1,1) PRIMARY KEY, SchoolId int, ClassCode varchar(50), SectionCode varchar(50),
 SubjectCode varchar(50), Assignment_Date date, Object_Type varchar(50), Object_Path varchar(500), Title varchar(500),
 Hyperlink_Url varchar(1000), Remark nvarchar(max), Publish_Status tinyint DEFAULT 0, Active_Status tinyint DEFAULT 1,
 Created_By int, Created_Date datetime DEFAULT GETDATE(), Updated_By int, Updated_Date datetime)
CREATE TABLE HomeWork_Assignments_Submitted (SHWID int IDENTITY(1,1) PRIMARY KEY, HWID int, StudentId int, Object_Type varchar(50),
 Object_Path varchar(500), Title varchar(500), Remark nvarchar(max), Submitted_Date datetime DEFAULT GETDATE(),
 Submitted_Status tinyint DEFAULT 1, Checked_Status int DEFAULT 0, Checked_Remark varchar(1000), Checked_Date datetime, Checked_By int)
CREATE TABLE Diary (DID int IDENTITY(1,1) PRIMARY KEY, SchoolId int, ClassCode varchar(50), SectionCode varchar(50), Diary_Date date,
 Object_Type varchar(50), Object_Path varchar(500), Title varchar(500), Hyperlink_Url varchar(1000), Remark nvarchar(max),
 Publish_Status tinyint DEFAULT 0, Active_Status tinyint DEFAULT 1, Created_By int, Created_Date datetime DEFAULT GETDATE(),
 Updated_By int, Updated_Date datetime)

-- Online exams: one exam per school, class, subject and term, its questions numbered 1, 2, ... in
-- the order StudentTestQuestions lists them (the QuestionId an answer names), and each student's
-- answers (FinalSave closes the exam for the student)
CREATE TABLE OnlineExam (ExamId int IDENTITY(1,1) PRIMARY KEY, ClgId int, MCSID varchar(50), SubjectId int, Term varchar(20),
 ExamDate date, StartTime varchar(20), EndTime varchar(20), TotalMarks int)
CREATE TABLE OnlineExamQuestion (QuestionId int, ClgId int, SubjectId int, Term varchar(20),
 Question nvarchar(max), OptA nvarchar(500), OptB nvarchar(500), OptC nvarchar(500), OptD nvarchar(500), Marks int)
CREATE TABLE OnlineExamAnswer (StudentId int, ClgId int, SubjectId int, Term varchar(20), QuestionId int, Answer varchar(10),
 FinalSave bit, EntryDate datetime)

-- Marks (one column set per term 1..8, the TermId the code pastes into column names)
CREATE TABLE MARKS2 (MAUTOID int IDENTITY(1,1) PRIMARY KEY, StudentId int, CLGID int, MCSID varchar(50), SCHOLARNO varchar(50),
 ROLLNO varchar(20), SUBCODE varchar(20), SUBNAME varchar(100), RMONTH varchar(10),
 MAXORAL1 int, OBTORAL1 int, ACTIVITYMARKS1 int, OBTAINACTIVITY1 int, MAXMARKS1 int, OBTANMARKS1 int, PRACICALMARKS1 int, OBTAINPRACTICAL1 int,
 GRADE1 varchar(10), RESULT1 varchar(10), RTYPE1 varchar(10), Absent1 varchar(10), TOBTAB1 varchar(10), TORLAB1 varchar(10), TPRTAB1 varchar(10), TACTAB1 varchar(10),
 MAXORAL2 int, OBTORAL2 int, ACTIVITYMARKS2 int, OBTAINACTIVITY2 int, MAXMARKS2 int, OBTANMARKS2 int, PRACICALMARKS2 int, OBTAINPRACTICAL2 int,
 GRADE2 varchar(10), RESULT2 varchar(10), RTYPE2 varchar(10), Absent2 varchar(10), TOBTAB2 varchar(10), TORLAB2 varchar(10), TPRTAB2 varchar(10), TACTAB2 varchar(10),
 MAXORAL3 int, OBTORAL3 int, ACTIVITYMARKS3 int, OBTAINACTIVITY3 int, MAXMARKS3 int, OBTANMARKS3 int, PRACICALMARKS3 int, OBTAINPRACTICAL3 int,
 GRADE3 varchar(10), RESULT3 varchar(10), RTYPE3 varchar(10), Absent3 varchar(10), TOBTAB3 varchar(10), TORLAB3 varchar(10), TPRTAB3 varchar(10), TACTAB3 varchar(10),
 MAXORAL4 int, OBTORAL4 int, ACTIVITYMARKS4 int, OBTAINACTIVITY4 int, MAXMARKS4 int, OBTANMARKS4 int, PRACICALMARKS4 int, OBTAINPRACTICAL4 int,
 GRADE4 varchar(10), RESULT4 varchar(10), RTYPE4 varchar(10), Absent4 varchar(10), TOBTAB4 varchar(10), TORLAB4 varchar(10), TPRTAB4 varchar(10), TACTAB4 varchar(10),
 MAXORAL5 int, OBTORAL5 int, ACTIVITYMARKS5 int, OBTAINACTIVITY5 int, MAXMARKS5 int, OBTANMARKS5 int, PRACICALMARKS5 int, OBTAINPRACTICAL5 int,
 GRADE5 varchar(10), RESULT5 varchar(10), RTYPE5 varchar(10), Absent5 varchar(10), TOBTAB5 varchar(10), TORLAB5 varchar(10), TPRTAB5 varchar(10), TACTAB5 varchar(10),
 MAXORAL6 int, OBTORAL6 int, ACTIVITYMARKS6 int, OBTAINACTIVITY6 int, MAXMARKS6 int, OBTANMARKS6 int, PRACICALMARKS6 int, OBTAINPRACTICAL6 int,
 GRADE6 varchar(10), RESULT6 varchar(10), RTYPE6 varchar(10), Absent6 varchar(10), TOBTAB6 varchar(10), TORLAB6 varchar(10), TPRTAB6 varchar(10), TACTAB6 varchar(10),
 MAXORAL7 int, OBTORAL7 int, ACTIVITYMARKS7 int, OBTAINACTIVITY7 int, MAXMARKS7 int, OBTANMARKS7 int, PRACICALMARKS7 int, OBTAINPRACTICAL7 int,
 GRADE7 varchar(10), RESULT7 varchar(10), RTYPE7 varchar(10), Absent7 varchar(10), TOBTAB7 varchar(10), TORLAB7 varchar(10), TPRTAB7 varchar(10), TACTAB7 varchar(10),
 MAXORAL8 int, OBTORAL8 int, ACTIVITYMARKS8 int, OBTAINACTIVITY8 int, MAXMARKS8 int, OBTANMARKS8 int, PRACICALMARKS8 int, OBTAINPRACTICAL8 int,
 GRADE8 varchar(10), RESULT8 varchar(10), RTYPE8 varchar(10), Absent8 varchar(10), TOBTAB8 varchar(10), TORLAB8 varchar(10), TPRTAB8 varchar(10), TACTAB8 varchar(10))

-- Fees. FEE_DETAILS_STUDENTS holds one row per fee head of a student: FTotal = Fee * FTime,
-- FBAL_AMT = FTotal - (FREC_AMT + F_ADJ).
CREATE TABLE Class_Wise_Fee_Structure (FeeStrAutoId int, FeeCode varchar(20), FeeType varchar(100), Rank int)
CREATE TABLE FeeDetailsOrder (FeeCode varchar(20), FeeType varchar(100), FeeRank int)
CREATE TABLE FEE_STUDENT_MASTER (SWFID int, StudentId int, MCSID varchar(50), FEE_TOTAL decimal(18,2))
CREATE TABLE FEE_DETAILS_STUDENTS (FDID int, SWFID int, StudentId int, FeeStrAutoId int, Fee decimal(18,2), FTime int,
 FTotal decimal(18,2), FREC_AMT decimal(18,2) DEFAULT 0, F_ADJ decimal(18,2) DEFAULT 0, FBAL_AMT decimal(18,2))
CREATE TABLE FEE_DepositMaster (AutoID int IDENTITY(1,1) PRIMARY KEY, RECIPTNO int, STUDENTID int, SWFID int, FEEAMOUNT decimal(18,2),
 PAYAMOUNT decimal(18,2), AMTINWORD varchar(500), DATE date, RECTIMESTAMP datetime, CLGID int, BALAMOUNT decimal(18,2),
 Remark nvarchar(500), Adjment decimal(18,2), PaymentType varchar(50))
CREATE TABLE Fee_DepositDetails (RECIPTNO int, FDID int, SWFID int, RECIVEDAMT decimal(18,2), ADJAMT decimal(18,2),
 BALAMT decimal(18,2), CLGID int, FeeType varchar(100))
CREATE TABLE NEW_FeeDepositReceipts (FDRID int IDENTITY(1,1) PRIMARY KEY, ReceiptNo int, ClgId int, StudentId int, Date datetime,
 ReceiveAmt decimal(18,2), Discount decimal(18,2), PaymentMode varchar(50), Remark nvarchar(500), Status int, UserId varchar(50))
CREATE TABLE StudentPTAFeeDeposit (id int IDENTITY(1,1) PRIMARY KEY, RecieptNo int, clgId int, StudentId int, PTA_Fee decimal(18,2),
 deposit_remark nvarchar(500), deposit_type varchar(20), deposit_date datetime, deposit_by int, deposit_by_roll varchar(50))
CREATE TABLE BusHolders (StudentId int, ClgId int, MCSID varchar(50), SourceLocation int, StartingDate date, Status int)
CREATE TABLE Transportation (ClgId int, RouteID int, BusCharges decimal(18,2))
CREATE TABLE E_LedgerTrans (LedgerTransID int IDENTITY(1,1) PRIMARY KEY, TypID varchar(10), GrpID varchar(20), GrpNam varchar(100),
 ChildID varchar(20), ChildNam varchar(100), ClgID int, ScholarNo varchar(50), StudentID int, FeeDepositMstID int, StaffID int,
 SallaryID int, VouchNum int, VouchNarr varchar(500), VouchDat datetime, VouchAmt decimal(18,2), AmtTypID int, AmtTyp varchar(50),
 AmtPaid bit, PaidNarr varchar(500), BankID varchar(20), BankNam varchar(100), BankCod varchar(20), BranchID varchar(20),
 BranchNam varchar(100), CheqNum varchar(50), CheqDat varchar(20), CheqStsID int, CheqSts varchar(50), CheqRmk varchar(500),
 EntrByID int, EntrDate datetime DEFAULT GETDATE())

-- Messages
CREATE TABLE SMSSendActive (SMSCODE int, Status bit, ClgID int)
CREATE TABLE SmsSend (Type varchar(50), MobileNo varchar(20), Message nvarchar(max), Status varchar(20), clgid int)
CREATE TABLE Notifications (id int IDENTITY(1,1) PRIMARY KEY, ClgId int, MCSID varchar(50), StudentId int, Contact_No varchar(20),
 message nvarchar(max))
CREATE TABLE Notification_Sent (notification_id int, StudentId int, sent_date datetime DEFAULT GETDATE())
CREATE TABLE Alerts (AutoId int IDENTITY(1,1) PRIMARY KEY, Id varchar(50), CreatedOn datetime DEFAULT GETDATE(), AssignedTo varchar(50),
 ReadStatus bit DEFAULT 0, Actionable bit DEFAULT 0, Action varchar(100), ActionId varchar(50), Deleted bit DEFAULT 0,
 Title nvarchar(200), Description nvarchar(max))
GO

-- Assignments. A create with @HWID 0 or NULL inserts, otherwise it updates that assignment of the
-- school; it returns the id as its first column (0 for an unknown id). An empty @Object_Path keeps
-- the stored one. @Assignment_Date of the school list is 'dd/MM/yyyy|dd/MM/yyyy' (a range),
-- 'dd/MM/yyyy' or 'yyyy-MM-dd' (one day), or ''/'0' (all days). '0' or '' in a class, section or
-- subject filter means all.
CREATE PROCEDURE sp_create_HomeWork_Assignments @HWID int = NULL, @SchoolId int = NULL, @ClassCode varchar(50) = NULL,
 @SectionCode varchar(50) = NULL, @SubjectCode varchar(50) = NULL, @Assignment_Date date = NULL, @Object_Type varchar(50) = NULL,
 @Object_Path varchar(500) = NULL, @Title varchar(500) = NULL, @Hyperlink_Url varchar(1000) = NULL, @Remark nvarchar(max) = NULL,
 @Publish_Status tinyint = 0, @UserId int = NULL, @request_header varchar(max) = NULL, @app_version varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 IF ISNULL(@HWID, 0) = 0
 BEGIN
  INSERT INTO HomeWork_Assignments (SchoolId, ClassCode, SectionCode, SubjectCode, Assignment_Date, Object_Type, Object_Path, Title,
   Hyperlink_Url, Remark, Publish_Status, Created_By)
  VALUES (@SchoolId, @ClassCode, @SectionCode, @SubjectCode, @Assignment_Date, @Object_Type, @Object_Path, @Title, @Hyperlink_Url,
   @Remark, ISNULL(@Publish_Status, 0), @UserId)
  SET @HWID = SCOPE_IDENTITY()
 END
 ELSE IF EXISTS (SELECT 1 FROM HomeWork_Assignments WHERE HWID = @HWID AND SchoolId = @SchoolId)
  UPDATE HomeWork_Assignments SET ClassCode = @ClassCode, SectionCode = @SectionCode, SubjectCode = @SubjectCode,
   Assignment_Date = @Assignment_Date, Object_Type = @Object_Type,
   Object_Path = CASE WHEN ISNULL(@Object_Path, '') = '' THEN Object_Path ELSE @Object_Path END, Title = @Title,
   Hyperlink_Url = @Hyperlink_Url, Remark = @Remark, Publish_Status = ISNULL(@Publish_Status, 0), Updated_By = @UserId,
   Updated_Date = GETDATE()
  WHERE HWID = @HWID AND SchoolId = @SchoolId
 ELSE
  SET @HWID = 0
 SELECT @HWID AS HWID
END
GO

CREATE PROCEDURE sp_publish_HomeWork_Assignments @HWID int = NULL, @SchoolId int = NULL, @Publish_Status tinyint = 1,
 @UserId int = NULL, @request_header varchar(max) = NULL, @app_version varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 UPDATE HomeWork_Assignments SET Publish_Status = ISNULL(@Publish_Status, 1), Updated_By = @UserId, Updated_Date = GETDATE()
 WHERE HWID = @HWID AND SchoolId = @SchoolId
END
GO

CREATE PROCEDURE sp_get_HomeWork_Assignments_for_school @SchoolId int = NULL, @ClassCode varchar(50) = NULL,
 @SectionCode varchar(50) = NULL, @SubjectCode varchar(50) = NULL, @Assignment_Date varchar(50) = NULL, @UserId int = NULL
AS
BEGIN
 SET NOCOUNT ON
 DECLARE @From date, @To date, @p int
 SET @Assignment_Date = LTRIM(RTRIM(ISNULL(@Assignment_Date, '')))
 SET @p = CHARINDEX('|', @Assignment_Date)
 IF @p > 0
 BEGIN
  SET @From = CONVERT(date, SUBSTRING(@Assignment_Date, 1, @p - 1), 103)
  SET @To = CONVERT(date, SUBSTRING(@Assignment_Date, @p + 1, 20), 103)
 END
 ELSE IF CHARINDEX('/', @Assignment_Date) > 0
 BEGIN
  SET @From = CONVERT(date, @Assignment_Date, 103)
  SET @To = @From
 END
 ELSE IF @Assignment_Date <> '' AND @Assignment_Date <> '0'
 BEGIN
  SET @From = CAST(@Assignment_Date AS date)
  SET @To = @From
 END
 SELECT A.HWID, A.SchoolId, A.ClassCode, C.Class_Name + '-' + S.Stre_Name AS ClassName, A.SectionCode, X.SectionName,
  A.SubjectCode, J.SubjectName, A.Assignment_Date, A.Object_Type, A.Object_Path, A.Title, A.Hyperlink_Url, A.Remark,
  A.Publish_Status, A.Active_Status
 FROM HomeWork_Assignments A
 LEFT JOIN Master_Class_Stream M ON M.Class_Stre_Code = A.ClassCode
 LEFT JOIN MasterClass C ON C.Class_Code = M.Class_Code
 LEFT JOIN MasterStream S ON S.Stre_Code = M.Stre_Code
 LEFT JOIN Section X ON CAST(X.SectionID AS varchar(20)) = A.SectionCode AND X.MCSID = A.ClassCode
 LEFT JOIN SubjectInfo J ON J.Sub_Code = A.SubjectCode AND J.MCSID = A.ClassCode AND J.ClgId = A.SchoolId
 WHERE A.SchoolId = @SchoolId AND A.Active_Status = 1
  AND (ISNULL(@ClassCode, '') IN ('', '0') OR A.ClassCode = @ClassCode)
  AND (ISNULL(@SectionCode, '') IN ('', '0') OR A.SectionCode = @SectionCode)
  AND (ISNULL(@SubjectCode, '') IN ('', '0') OR A.SubjectCode = @SubjectCode)
  AND (@From IS NULL OR A.Assignment_Date BETWEEN @From AND @To)
 ORDER BY A.Assignment_Date DESC, A.HWID DESC
END
GO

-- The published assignments of the student's class and section on that day, with the student's
-- submission if any. Status_Text: Incomplete (nothing submitted), Submitted, Checked.
CREATE PROCEDURE sp_get_HomeWork_Assignments_for_student @SchoolId int = NULL, @StudentId varchar(20) = NULL,
 @Assignment_Date date = NULL, @UserId int = NULL
AS
BEGIN
 SET NOCOUNT ON
 SELECT ISNULL(H.SHWID, 0) AS SHWID, A.HWID, A.SchoolId, A.ClassCode, C.Class_Name + '-' + S.Stre_Name AS ClassName,
  A.SectionCode, X.SectionName, A.SubjectCode, J.SubjectName, A.Assignment_Date, A.Object_Type, A.Object_Path, A.Title,
  A.Hyperlink_Url, A.Remark, A.Publish_Status, A.Active_Status, T.StudentId, T.Student_name AS StudentName, H.Checked_Date,
  H.Checked_Status, H.Checked_Remark, H.Object_Type AS Submitted_Object_Type, H.Object_Path AS Submitted_Object_Path,
  H.Title AS Submitted_Title, H.Remark AS Submitted_Remark, H.Submitted_Date, H.Submitted_Status,
  CASE WHEN H.SHWID IS NULL THEN 'Incomplete' WHEN ISNULL(H.Checked_Status, 0) > 0 THEN 'Checked' ELSE 'Submitted' END AS Status_Text
 FROM Student T
 INNER JOIN HomeWork_Assignments A ON A.SchoolId = T.ClgId AND A.ClassCode = T.MCSID AND A.SectionCode = CAST(T.Section AS varchar(20))
 LEFT JOIN HomeWork_Assignments_Submitted H ON H.HWID = A.HWID AND H.StudentId = T.StudentId
 LEFT JOIN Master_Class_Stream M ON M.Class_Stre_Code = A.ClassCode
 LEFT JOIN MasterClass C ON C.Class_Code = M.Class_Code
 LEFT JOIN MasterStream S ON S.Stre_Code = M.Stre_Code
 LEFT JOIN Section X ON X.SectionID = T.Section AND X.MCSID = T.MCSID
 LEFT JOIN SubjectInfo J ON J.Sub_Code = A.SubjectCode AND J.MCSID = A.ClassCode AND J.ClgId = A.SchoolId
 WHERE T.StudentId = @StudentId AND T.ClgId = @SchoolId AND A.Publish_Status = 1 AND A.Active_Status = 1
  AND (@Assignment_Date IS NULL OR A.Assignment_Date = @Assignment_Date)
 ORDER BY J.SubjectName, A.HWID
END
GO

-- One submission per student and assignment: a submit with @SHWID 0 or NULL updates the student's
-- earlier submission of that assignment, if there is one, and inserts otherwise.
CREATE PROCEDURE sp_submit_HomeWork_Assignments_by_Students @SHWID int = NULL, @HWID int = NULL, @StudentId int = NULL,
 @Object_Type varchar(50) = NULL, @Object_Path varchar(500) = NULL, @Title varchar(500) = NULL, @Remark nvarchar(max) = NULL,
 @request_header varchar(max) = NULL, @app_version varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 IF ISNULL(@SHWID, 0) = 0
  SELECT @SHWID = SHWID FROM HomeWork_Assignments_Submitted WHERE HWID = @HWID AND StudentId = @StudentId
 IF ISNULL(@SHWID, 0) = 0
  INSERT INTO HomeWork_Assignments_Submitted (HWID, StudentId, Object_Type, Object_Path, Title, Remark)
  VALUES (@HWID, @StudentId, @Object_Type, @Object_Path, @Title, @Remark)
 ELSE
  UPDATE HomeWork_Assignments_Submitted SET Object_Type = @Object_Type, Object_Path = @Object_Path, Title = @Title,
   Remark = @Remark, Submitted_Date = GETDATE(), Submitted_Status = 1
  WHERE SHWID = @SHWID
END
GO

-- The submissions of one assignment (@HWID '0' or '': of every assignment of the school).
CREATE PROCEDURE sp_get_HomeWork_Assignments_submitted_by_student @SchoolId int = NULL, @HWID varchar(20) = NULL, @UserId int = NULL
AS
BEGIN
 SET NOCOUNT ON
 SELECT H.SHWID, A.HWID, A.SchoolId, A.ClassCode, C.Class_Name + '-' + S.Stre_Name AS ClassName, A.SectionCode, X.SectionName,
  A.SubjectCode, J.SubjectName, A.Assignment_Date, A.Object_Type, A.Object_Path, A.Title, A.Hyperlink_Url, A.Remark,
  A.Publish_Status, A.Active_Status, H.StudentId, T.Student_name AS StudentName, H.Checked_Date, H.Checked_Status,
  H.Checked_Remark, H.Object_Type AS Submitted_Object_Type, H.Object_Path AS Submitted_Object_Path, H.Title AS Submitted_Title,
  H.Remark AS Submitted_Remark, H.Submitted_Date, H.Submitted_Status,
  CASE WHEN ISNULL(H.Checked_Status, 0) > 0 THEN 'Checked' ELSE 'Submitted' END AS Status_Text
 FROM HomeWork_Assignments_Submitted H
 INNER JOIN HomeWork_Assignments A ON A.HWID = H.HWID
 LEFT JOIN Student T ON T.StudentId = H.StudentId
 LEFT JOIN Master_Class_Stream M ON M.Class_Stre_Code = A.ClassCode
 LEFT JOIN MasterClass C ON C.Class_Code = M.Class_Code
 LEFT JOIN MasterStream S ON S.Stre_Code = M.Stre_Code
 LEFT JOIN Section X ON CAST(X.SectionID AS varchar(20)) = A.SectionCode AND X.MCSID = A.ClassCode
 LEFT JOIN SubjectInfo J ON J.Sub_Code = A.SubjectCode AND J.MCSID = A.ClassCode AND J.ClgId = A.SchoolId
 WHERE A.SchoolId = @SchoolId AND (ISNULL(@HWID, '') IN ('', '0') OR CAST(A.HWID AS varchar(20)) = @HWID)
 ORDER BY T.Student_name, H.SHWID
END
GO

CREATE PROCEDURE sp_check_HomeWork_Assignments_submitted_by_Students @SHWID int = NULL, @HWID int = NULL, @Checked_Status int = 1,
 @Checked_Remark varchar(1000) = NULL, @UserId int = NULL, @request_header varchar(max) = NULL, @app_version varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 UPDATE HomeWork_Assignments_Submitted SET Checked_Status = ISNULL(@Checked_Status, 1), Checked_Remark = @Checked_Remark,
  Checked_Date = GETDATE(), Checked_By = @UserId
 WHERE SHWID = @SHWID AND HWID = @HWID
END
GO

-- Diary: the same rules as the assignments, one day per entry.
CREATE PROCEDURE sp_create_diary @DID int = NULL, @SchoolId int = NULL, @ClassCode varchar(50) = NULL, @SectionCode varchar(50) = NULL,
 @Diary_Date date = NULL, @Object_Type varchar(50) = NULL, @Object_Path varchar(500) = NULL, @Title varchar(500) = NULL,
 @Hyperlink_Url varchar(1000) = NULL, @Remark nvarchar(max) = NULL, @Publish_Status tinyint = 0, @UserId int = NULL,
 @request_header varchar(max) = NULL, @app_version varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 IF ISNULL(@DID, 0) = 0
 BEGIN
  INSERT INTO Diary (SchoolId, ClassCode, SectionCode, Diary_Date, Object_Type, Object_Path, Title, Hyperlink_Url, Remark,
   Publish_Status, Created_By)
  VALUES (@SchoolId, @ClassCode, @SectionCode, @Diary_Date, @Object_Type, @Object_Path, @Title, @Hyperlink_Url, @Remark,
   ISNULL(@Publish_Status, 0), @UserId)
  SET @DID = SCOPE_IDENTITY()
 END
 ELSE IF EXISTS (SELECT 1 FROM Diary WHERE DID = @DID AND SchoolId = @SchoolId)
  UPDATE Diary SET ClassCode = @ClassCode, SectionCode = @SectionCode, Diary_Date = @Diary_Date, Object_Type = @Object_Type,
   Object_Path = CASE WHEN ISNULL(@Object_Path, '') = '' THEN Object_Path ELSE @Object_Path END, Title = @Title,
   Hyperlink_Url = @Hyperlink_Url, Remark = @Remark, Publish_Status = ISNULL(@Publish_Status, 0), Updated_By = @UserId,
   Updated_Date = GETDATE()
  WHERE DID = @DID AND SchoolId = @SchoolId
 ELSE
  SET @DID = 0
 SELECT @DID AS DID
END
GO

CREATE PROCEDURE sp_publish_diary @DID int = NULL, @SchoolId int = NULL, @Publish_Status tinyint = 1, @UserId int = NULL,
 @request_header varchar(max) = NULL, @app_version varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 UPDATE Diary SET Publish_Status = ISNULL(@Publish_Status, 1), Updated_By = @UserId, Updated_Date = GETDATE()
 WHERE DID = @DID AND SchoolId = @SchoolId
END
GO

CREATE PROCEDURE sp_get_diary_for_school @SchoolId int = NULL, @ClassCode varchar(50) = NULL, @SectionCode varchar(50) = NULL,
 @Diary_Date date = NULL, @UserId int = NULL
AS
BEGIN
 SET NOCOUNT ON
 SELECT D.DID, D.SchoolId, D.ClassCode, C.Class_Name + '-' + S.Stre_Name AS ClassName, D.SectionCode, X.SectionName, D.Diary_Date,
  D.Object_Type, D.Object_Path, D.Title, D.Hyperlink_Url, D.Remark, D.Publish_Status, D.Active_Status
 FROM Diary D
 LEFT JOIN Master_Class_Stream M ON M.Class_Stre_Code = D.ClassCode
 LEFT JOIN MasterClass C ON C.Class_Code = M.Class_Code
 LEFT JOIN MasterStream S ON S.Stre_Code = M.Stre_Code
 LEFT JOIN Section X ON CAST(X.SectionID AS varchar(20)) = D.SectionCode AND X.MCSID = D.ClassCode
 WHERE D.SchoolId = @SchoolId AND D.Active_Status = 1
  AND (ISNULL(@ClassCode, '') IN ('', '0') OR D.ClassCode = @ClassCode)
  AND (ISNULL(@SectionCode, '') IN ('', '0') OR D.SectionCode = @SectionCode)
  AND (@Diary_Date IS NULL OR D.Diary_Date = @Diary_Date)
 ORDER BY D.Diary_Date DESC, D.DID DESC
END
GO

CREATE PROCEDURE sp_get_diary_for_student @SchoolId int = NULL, @StudentId varchar(20) = NULL, @Diary_Date date = NULL, @UserId int = NULL
AS
BEGIN
 SET NOCOUNT ON
 SELECT D.DID, D.SchoolId, D.ClassCode, C.Class_Name + '-' + S.Stre_Name AS ClassName, D.SectionCode, X.SectionName, D.Diary_Date,
  D.Object_Type, D.Object_Path, D.Title, D.Hyperlink_Url, D.Remark, D.Publish_Status, D.Active_Status, T.StudentId,
  T.Student_name AS StudentName
 FROM Student T
 INNER JOIN Diary D ON D.SchoolId = T.ClgId AND D.ClassCode = T.MCSID AND D.SectionCode = CAST(T.Section AS varchar(20))
 LEFT JOIN Master_Class_Stream M ON M.Class_Stre_Code = D.ClassCode
 LEFT JOIN MasterClass C ON C.Class_Code = M.Class_Code
 LEFT JOIN MasterStream S ON S.Stre_Code = M.Stre_Code
 LEFT JOIN Section X ON X.SectionID = T.Section AND X.MCSID = T.MCSID
 WHERE T.StudentId = @StudentId AND T.ClgId = @SchoolId AND D.Publish_Status = 1 AND D.Active_Status = 1
  AND (@Diary_Date IS NULL OR D.Diary_Date = @Diary_Date)
 ORDER BY D.DID
END
GO

-- Student profile and documents. Dates come as text: 'dd/MM/yyyy' or any form CAST reads
-- ('05-Mar-2010', '2010-03-05'); an empty date keeps the stored one. An empty document path keeps
-- the stored document (the caller sends '' for every document not uploaded this time).
CREATE PROCEDURE sp_update_student_profile_info @StudentId varchar(20) = NULL, @SchoolId varchar(20) = NULL, @name nvarchar(100) = NULL,
 @father_name nvarchar(100) = NULL, @mother_name nvarchar(100) = NULL, @mobile_no1 varchar(20) = NULL, @mobile_no2 varchar(20) = NULL,
 @aadhar_no varchar(20) = NULL, @address nvarchar(500) = NULL, @RollNo nvarchar(20) = NULL, @PenNo nvarchar(50) = NULL,
 @ScholarNo nvarchar(50) = NULL, @DOB nvarchar(30) = NULL, @DateOfAdmission nvarchar(30) = NULL, @Gender varchar(10) = NULL,
 @weight varchar(10) = NULL, @height varchar(10) = NULL, @BloodGroup varchar(10) = NULL, @UserId varchar(50) = NULL,
 @request_header varchar(max) = NULL, @app_version varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 UPDATE Student SET Student_name = @name, Fathers_Name = @father_name, Mother_Name = @mother_name, Contact_No = @mobile_no1,
  Mobile = @mobile_no2, AdharNo = @aadhar_no, Address = @address, Roll_No = @RollNo, Admission_No = @PenNo, ScholarNo = @ScholarNo,
  DOB = CASE WHEN ISNULL(@DOB, '') = '' THEN DOB WHEN CHARINDEX('/', @DOB) > 0 THEN CONVERT(date, @DOB, 103) ELSE CAST(@DOB AS date) END,
  DateOfAdmission = CASE WHEN ISNULL(@DateOfAdmission, '') = '' THEN DateOfAdmission
   WHEN CHARINDEX('/', @DateOfAdmission) > 0 THEN CONVERT(date, @DateOfAdmission, 103) ELSE CAST(@DateOfAdmission AS date) END,
  Gender = @Gender, BloodGroup = @BloodGroup, height = @height, weight = @weight
 WHERE StudentId = @StudentId AND ClgId = @SchoolId
END
GO

CREATE PROCEDURE sp_update_student_documents @SchoolId int = NULL, @StudentId int = NULL, @student_tc varchar(300) = NULL,
 @student_admission_form varchar(300) = NULL, @student_board_registration_form varchar(300) = NULL, @student_result varchar(300) = NULL,
 @student_birth_certificate varchar(300) = NULL, @student_aadhar_front varchar(300) = NULL, @student_aadhar_back varchar(300) = NULL,
 @father_photo varchar(300) = NULL, @father_aadhar_front varchar(300) = NULL, @father_aadhar_back varchar(300) = NULL,
 @mother_photo varchar(300) = NULL, @mother_aadhar_front varchar(300) = NULL, @mother_aadhar_back varchar(300) = NULL,
 @guardian_photo varchar(300) = NULL, @guardian_aadhar_front varchar(300) = NULL, @guardian_aadhar_back varchar(300) = NULL,
 @UserId varchar(50) = NULL, @request_header varchar(max) = NULL, @app_version varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 IF NOT EXISTS (SELECT 1 FROM StudentDocuments WHERE StudentId = @StudentId AND SchoolId = @SchoolId)
  INSERT INTO StudentDocuments (StudentId, SchoolId) VALUES (@StudentId, @SchoolId)
 UPDATE StudentDocuments SET
  student_tc = CASE WHEN ISNULL(@student_tc, '') = '' THEN student_tc ELSE @student_tc END,
  student_admission_form = CASE WHEN ISNULL(@student_admission_form, '') = '' THEN student_admission_form ELSE @student_admission_form END,
  student_board_registration_form = CASE WHEN ISNULL(@student_board_registration_form, '') = '' THEN student_board_registration_form
   ELSE @student_board_registration_form END,
  student_result = CASE WHEN ISNULL(@student_result, '') = '' THEN student_result ELSE @student_result END,
  student_birth_certificate = CASE WHEN ISNULL(@student_birth_certificate, '') = '' THEN student_birth_certificate
   ELSE @student_birth_certificate END,
  student_aadhar_front = CASE WHEN ISNULL(@student_aadhar_front, '') = '' THEN student_aadhar_front ELSE @student_aadhar_front END,
  student_aadhar_back = CASE WHEN ISNULL(@student_aadhar_back, '') = '' THEN student_aadhar_back ELSE @student_aadhar_back END,
  father_photo = CASE WHEN ISNULL(@father_photo, '') = '' THEN father_photo ELSE @father_photo END,
  father_aadhar_front = CASE WHEN ISNULL(@father_aadhar_front, '') = '' THEN father_aadhar_front ELSE @father_aadhar_front END,
  father_aadhar_back = CASE WHEN ISNULL(@father_aadhar_back, '') = '' THEN father_aadhar_back ELSE @father_aadhar_back END,
  mother_photo = CASE WHEN ISNULL(@mother_photo, '') = '' THEN mother_photo ELSE @mother_photo END,
  mother_aadhar_front = CASE WHEN ISNULL(@mother_aadhar_front, '') = '' THEN mother_aadhar_front ELSE @mother_aadhar_front END,
  mother_aadhar_back = CASE WHEN ISNULL(@mother_aadhar_back, '') = '' THEN mother_aadhar_back ELSE @mother_aadhar_back END,
  guardian_photo = CASE WHEN ISNULL(@guardian_photo, '') = '' THEN guardian_photo ELSE @guardian_photo END,
  guardian_aadhar_front = CASE WHEN ISNULL(@guardian_aadhar_front, '') = '' THEN guardian_aadhar_front ELSE @guardian_aadhar_front END,
  guardian_aadhar_back = CASE WHEN ISNULL(@guardian_aadhar_back, '') = '' THEN guardian_aadhar_back ELSE @guardian_aadhar_back END
 WHERE StudentId = @StudentId AND SchoolId = @SchoolId
END
GO

-- A notification is kept (and success is 1) only for a parent whose mobile number has signed in to
-- the app (a tblLogin row with an FcmKey); otherwise success is 0 and the caller sends an SMS.
CREATE PROCEDURE sp_update_student_notification @ClgId int = NULL, @MCSID varchar(50) = NULL, @StudentId int = NULL,
 @Contact_No varchar(20) = NULL, @message nvarchar(max) = NULL
AS
BEGIN
 SET NOCOUNT ON
 DECLARE @id int
 IF NOT EXISTS (SELECT 1 FROM tblLogin WHERE UserName = @Contact_No AND ISNULL(FcmKey, '') <> '')
 BEGIN
  SELECT 0 AS success
  RETURN
 END
 INSERT INTO Notifications (ClgId, MCSID, StudentId, Contact_No, message) VALUES (@ClgId, @MCSID, @StudentId, @Contact_No, @message)
 SET @id = SCOPE_IDENTITY()
 INSERT INTO Notification_Sent (notification_id, StudentId) VALUES (@id, @StudentId)
 SELECT 1 AS success
END
GO

-- Attendance register of a class (and section, '0' for all) for the month holding @AttendanceDate
-- ('yyyyMMdd', 'yyyy-MM-dd' or 'dd/MM/yyyy'): one row per active student, D1..D31 the day's status,
-- then the month's P, A and L counts.
CREATE PROCEDURE sp_get_attendance_register_student @SchoolId varchar(20) = NULL, @ClassCode varchar(50) = NULL,
 @SectionCode varchar(50) = NULL, @AttendanceDate varchar(30) = NULL, @UserId int = NULL
AS
BEGIN
 SET NOCOUNT ON
 DECLARE @d date, @F date, @T date
 SET @d = CASE WHEN CHARINDEX('/', @AttendanceDate) > 0 THEN CONVERT(date, @AttendanceDate, 103) ELSE CAST(@AttendanceDate AS date) END
 SET @F = CONVERT(date, '01/' + SUBSTRING(CONVERT(varchar(10), @d, 103), 4, 7), 103)
 SET @T = DATEADD(month, 1, @F)
 SELECT T.StudentId, T.ScholarNo, T.Roll_No, T.Student_name, T.Fathers_Name, T.MCSID, T.Section,
  MAX(CASE A.d WHEN 1 THEN A.Status END) D1, MAX(CASE A.d WHEN 2 THEN A.Status END) D2, MAX(CASE A.d WHEN 3 THEN A.Status END) D3, MAX(CASE A.d WHEN 4 THEN A.Status END) D4,
  MAX(CASE A.d WHEN 5 THEN A.Status END) D5, MAX(CASE A.d WHEN 6 THEN A.Status END) D6, MAX(CASE A.d WHEN 7 THEN A.Status END) D7, MAX(CASE A.d WHEN 8 THEN A.Status END) D8,
  MAX(CASE A.d WHEN 9 THEN A.Status END) D9, MAX(CASE A.d WHEN 10 THEN A.Status END) D10, MAX(CASE A.d WHEN 11 THEN A.Status END) D11, MAX(CASE A.d WHEN 12 THEN A.Status END) D12,
  MAX(CASE A.d WHEN 13 THEN A.Status END) D13, MAX(CASE A.d WHEN 14 THEN A.Status END) D14, MAX(CASE A.d WHEN 15 THEN A.Status END) D15, MAX(CASE A.d WHEN 16 THEN A.Status END) D16,
  MAX(CASE A.d WHEN 17 THEN A.Status END) D17, MAX(CASE A.d WHEN 18 THEN A.Status END) D18, MAX(CASE A.d WHEN 19 THEN A.Status END) D19, MAX(CASE A.d WHEN 20 THEN A.Status END) D20,
  MAX(CASE A.d WHEN 21 THEN A.Status END) D21, MAX(CASE A.d WHEN 22 THEN A.Status END) D22, MAX(CASE A.d WHEN 23 THEN A.Status END) D23, MAX(CASE A.d WHEN 24 THEN A.Status END) D24,
  MAX(CASE A.d WHEN 25 THEN A.Status END) D25, MAX(CASE A.d WHEN 26 THEN A.Status END) D26, MAX(CASE A.d WHEN 27 THEN A.Status END) D27, MAX(CASE A.d WHEN 28 THEN A.Status END) D28,
  MAX(CASE A.d WHEN 29 THEN A.Status END) D29, MAX(CASE A.d WHEN 30 THEN A.Status END) D30, MAX(CASE A.d WHEN 31 THEN A.Status END) D31,
  SUM(CASE WHEN A.Status = 'P' THEN 1 ELSE 0 END) AS Present, SUM(CASE WHEN A.Status = 'A' THEN 1 ELSE 0 END) AS Absent,
  SUM(CASE WHEN A.Status = 'L' THEN 1 ELSE 0 END) AS Leave
 FROM Student T
 LEFT JOIN (SELECT StudentId, ClgId, Status, DATEDIFF(day, @F, AttendanceDate) + 1 AS d FROM Attendance
  WHERE AttendanceDate >= @F AND AttendanceDate < @T) A ON A.StudentId = T.StudentId AND A.ClgId = T.ClgId
 WHERE T.ClgId = @SchoolId AND T.MCSID = @ClassCode AND T.DeActivate = 'P'
  AND (ISNULL(@SectionCode, '') IN ('', '0') OR CAST(T.Section AS varchar(20)) = @SectionCode)
 GROUP BY T.StudentId, T.ScholarNo, T.Roll_No, T.Student_name, T.Fathers_Name, T.MCSID, T.Section
 ORDER BY CAST(ISNULL(T.Roll_No, '0') AS int), T.Student_name
END
GO

-- Fees: one row per fee head of the student, in fee rank order.
CREATE PROCEDURE SP_GET_STUDENT_FEE_DEPOSIT @StudentId varchar(20) = NULL
AS
BEGIN
 SET NOCOUNT ON
 SELECT C.FeeCode AS [FEE CODE], C.FeeType AS [FEE HEAD], ISNULL(D.FTotal, 0) AS FEES, ISNULL(D.FREC_AMT, 0) AS [AMOUNT RECEIVED],
  ISNULL(D.F_ADJ, 0) AS DISCOUNT, ISNULL(D.FTotal, 0) - ISNULL(D.FREC_AMT, 0) - ISNULL(D.F_ADJ, 0) AS BALANCE
 FROM FEE_DETAILS_STUDENTS D
 LEFT JOIN Class_Wise_Fee_Structure C ON C.FeeStrAutoId = D.FeeStrAutoId
 WHERE D.StudentId = @StudentId
 ORDER BY C.Rank, D.FDID
END
GO

-- A deposit from the app: receipt number = the school's last FEE_DepositMaster number + 1. The
-- discount, then the amount received, are spread over the fee heads with a balance in rank order
-- (as the code's CalculateAmount does), each head getting a Fee_DepositDetails row; the receipt goes
-- to FEE_DepositMaster (with the amount received + discount in words) and NEW_FeeDepositReceipts.
-- Nothing is written for an unknown student or a deposit of 0.
CREATE PROCEDURE sp_update_student_fee_deposit @StudentId varchar(20) = NULL, @ClgId int = NULL, @Discount money = 0,
 @ReceiveAmt money = 0, @Remark nvarchar(500) = NULL, @PaymentMode varchar(50) = NULL, @Status int = 1, @UserId varchar(50) = NULL
AS
BEGIN
 SET NOCOUNT ON
 DECLARE @Pay decimal(18,2), @Adj decimal(18,2), @Rec int, @SWFID int, @Bal decimal(18,2), @FDID int, @DSWFID int,
  @FBal decimal(18,2), @FeeType varchar(100), @p decimal(18,2), @a decimal(18,2), @more int,
  @n int, @g int, @d int, @i int, @w varchar(500)
 DECLARE @U varchar(200) = 'ONE       TWO       THREE     FOUR      FIVE      SIX       SEVEN     EIGHT     NINE      TEN       ELEVEN    TWELVE    THIRTEEN  FOURTEEN  FIFTEEN   SIXTEEN   SEVENTEEN EIGHTEEN  NINETEEN  '
 DECLARE @TN varchar(100) = 'TEN     TWENTY  THIRTY  FORTY   FIFTY   SIXTY   SEVENTY EIGHTY  NINETY  '
 SET @Pay = ISNULL(@ReceiveAmt, 0)
 SET @Adj = ISNULL(@Discount, 0)
 IF NOT EXISTS (SELECT 1 FROM Student WHERE StudentId = @StudentId)
  RETURN
 IF @Pay + @Adj <= 0
  RETURN
 SELECT @Rec = ISNULL(MAX(RECIPTNO), 0) + 1 FROM FEE_DepositMaster WHERE CLGID = @ClgId
 SELECT @Bal = ISNULL(SUM(ISNULL(FTotal, 0) - ISNULL(FREC_AMT, 0) - ISNULL(F_ADJ, 0)), 0) FROM FEE_DETAILS_STUDENTS WHERE StudentId = @StudentId
 SELECT TOP 1 @SWFID = SWFID FROM FEE_STUDENT_MASTER WHERE StudentId = @StudentId ORDER BY SWFID DESC
 -- amount in words, as RestServiceImpl.ConvertNumbertoWords writes it (up to 99,99,999)
 SET @n = CAST(@Pay + @Adj + 0.5 AS int)
 SET @w = ''
 SET @i = 1
 WHILE @i <= 4
 BEGIN
  SET @d = CASE @i WHEN 1 THEN 100000 WHEN 2 THEN 1000 WHEN 3 THEN 100 ELSE 1 END
  SET @g = CAST(@n / @d AS int)
  SET @n = @n - @g * @d
  IF @g > 0
  BEGIN
   IF @i = 4 AND @w <> ''
    SET @w = @w + 'AND '
   SET @w = @w + CASE WHEN @g < 20 THEN RTRIM(SUBSTRING(@U, @g * 10 - 9, 10))
    ELSE RTRIM(SUBSTRING(@TN, CAST(@g / 10 AS int) * 8 - 7, 8)) + CASE WHEN @g - CAST(@g / 10 AS int) * 10 > 0
     THEN ' ' + RTRIM(SUBSTRING(@U, (@g - CAST(@g / 10 AS int) * 10) * 10 - 9, 10)) ELSE '' END END
    + CASE @i WHEN 1 THEN ' LAKES ' WHEN 2 THEN ' THOUSAND ' WHEN 3 THEN ' HUNDRED ' ELSE '' END
  END
  SET @i = @i + 1
 END
 IF @w = ''
  SET @w = 'ZERO'
 INSERT INTO FEE_DepositMaster (RECIPTNO, STUDENTID, SWFID, FEEAMOUNT, PAYAMOUNT, AMTINWORD, DATE, RECTIMESTAMP, CLGID, BALAMOUNT,
  Remark, Adjment, PaymentType)
 VALUES (@Rec, @StudentId, @SWFID, @Bal, @Pay, @w + ' RUPEES ONLY/-', CAST(GETDATE() AS date), GETDATE(), @ClgId, @Bal - @Pay - @Adj,
  @Remark, @Adj, @PaymentMode)
 INSERT INTO NEW_FeeDepositReceipts (ReceiptNo, ClgId, StudentId, Date, ReceiveAmt, Discount, PaymentMode, Remark, Status, UserId)
 VALUES (@Rec, @ClgId, @StudentId, GETDATE(), @Pay, @Adj, @PaymentMode, @Remark, @Status, @UserId)
 SET @more = 1
 WHILE @more = 1 AND @Pay + @Adj > 0
 BEGIN
  SET @FDID = NULL
  SELECT TOP 1 @FDID = D.FDID, @DSWFID = D.SWFID, @FeeType = C.FeeType,
   @FBal = ISNULL(D.FTotal, 0) - ISNULL(D.FREC_AMT, 0) - ISNULL(D.F_ADJ, 0)
  FROM FEE_DETAILS_STUDENTS D
  LEFT JOIN Class_Wise_Fee_Structure C ON C.FeeStrAutoId = D.FeeStrAutoId
  WHERE D.StudentId = @StudentId AND ISNULL(D.FTotal, 0) - ISNULL(D.FREC_AMT, 0) - ISNULL(D.F_ADJ, 0) > 0
  ORDER BY C.Rank, D.FDID
  IF @FDID IS NULL
   SET @more = 0
  ELSE
  BEGIN
   SET @a = CASE WHEN @Adj >= @FBal THEN @FBal ELSE @Adj END
   SET @p = CASE WHEN @Pay >= @FBal - @a THEN @FBal - @a ELSE @Pay END
   UPDATE FEE_DETAILS_STUDENTS SET FREC_AMT = ISNULL(FREC_AMT, 0) + @p, F_ADJ = ISNULL(F_ADJ, 0) + @a,
    FBAL_AMT = ISNULL(FTotal, 0) - ISNULL(FREC_AMT, 0) - ISNULL(F_ADJ, 0) - @p - @a
   WHERE FDID = @FDID AND StudentId = @StudentId
   INSERT INTO Fee_DepositDetails (RECIPTNO, FDID, SWFID, RECIVEDAMT, ADJAMT, BALAMT, CLGID, FeeType)
   VALUES (@Rec, @FDID, @DSWFID, @p, @a, @FBal - @p - @a, @ClgId, @FeeType)
   SET @Pay = @Pay - @p
   SET @Adj = @Adj - @a
  END
 END
END
GO

-- Receipt of the student's latest deposit: the receipt, then its fee heads.
CREATE PROCEDURE SP_GET_STUDENT_FEE_DEPOSIT_DETAILS_FOR_RECEIPT @StudentId varchar(20) = NULL
AS
BEGIN
 SET NOCOUNT ON
 DECLARE @AutoID int, @Rec int, @Clg int
 SELECT TOP 1 @AutoID = AutoID, @Rec = RECIPTNO, @Clg = CLGID FROM FEE_DepositMaster WHERE STUDENTID = @StudentId ORDER BY AutoID DESC
 SELECT T.StudentId, G.Clg_Name AS SchoolName, G.Clg_Address AS SchoolAddress, G.clg_mobile AS SchoolMobileNo,
  G.clg_email AS SchoolEmail, F.RECIPTNO AS ReceiptNo, F.DATE AS ReceiptDate, T.Student_name AS StudentName,
  T.Fathers_Name AS FatherName, T.Roll_No AS RollNo, C.Class_Name + '-' + S.Stre_Name AS ClassName, X.SectionName,
  F.AMTINWORD AS AmountInWords, (SELECT SUM(FTotal) FROM FEE_DETAILS_STUDENTS WHERE StudentId = T.StudentId) AS TotalFee,
  F.FEEAMOUNT AS FeeAmount, F.PAYAMOUNT AS DepositAmount, F.Adjment AS DiscountAmount, F.BALAMOUNT AS BalanceAmount,
  F.PaymentType, F.Remark
 FROM FEE_DepositMaster F
 INNER JOIN Student T ON T.StudentId = F.STUDENTID
 LEFT JOIN tbl_college G ON G.ClgId = T.ClgId
 LEFT JOIN Master_Class_Stream M ON M.Class_Stre_Code = T.MCSID
 LEFT JOIN MasterClass C ON C.Class_Code = M.Class_Code
 LEFT JOIN MasterStream S ON S.Stre_Code = M.Stre_Code
 LEFT JOIN Section X ON X.SectionID = T.Section AND X.MCSID = T.MCSID
 WHERE F.AutoID = @AutoID
 SELECT FeeType, RECIVEDAMT AS RecAmount, ADJAMT AS AdjAmount, BALAMT AS BalAmount
 FROM Fee_DepositDetails WHERE RECIPTNO = @Rec AND CLGID = @Clg
END
GO

-- The latest receipt of every student of the school in the StudentGroupMaster group.
CREATE PROCEDURE SP_GET_STUDENT_FEE_DEPOSIT_DETAILS_FOR_RECEIPT_GROUP @SchoolId varchar(20) = NULL, @GroupCode varchar(20) = NULL
AS
BEGIN
 SET NOCOUNT ON
 SELECT T.StudentId, G.Clg_Name AS SchoolName, G.Clg_Address AS SchoolAddress, G.clg_mobile AS SchoolMobileNo,
  G.clg_email AS SchoolEmail, F.RECIPTNO AS ReceiptNo, F.DATE AS ReceiptDate, T.Student_name AS StudentName,
  T.Fathers_Name AS FatherName, T.Roll_No AS RollNo, C.Class_Name + '-' + S.Stre_Name AS ClassName, X.SectionName,
  F.AMTINWORD AS AmountInWords, (SELECT SUM(FTotal) FROM FEE_DETAILS_STUDENTS WHERE StudentId = T.StudentId) AS TotalFee,
  F.FEEAMOUNT AS FeeAmount, F.PAYAMOUNT AS DepositAmount, F.Adjment AS DiscountAmount, F.BALAMOUNT AS BalanceAmount,
  F.PaymentType, F.Remark
 FROM StudentGroupMaster R
 INNER JOIN Student T ON T.StudentId = R.stuid AND T.MCSID = R.MCSID
 INNER JOIN FEE_DepositMaster F ON F.STUDENTID = T.StudentId
 LEFT JOIN tbl_college G ON G.ClgId = T.ClgId
 LEFT JOIN Master_Class_Stream M ON M.Class_Stre_Code = T.MCSID
 LEFT JOIN MasterClass C ON C.Class_Code = M.Class_Code
 LEFT JOIN MasterStream S ON S.Stre_Code = M.Stre_Code
 LEFT JOIN Section X ON X.SectionID = T.Section AND X.MCSID = T.MCSID
 WHERE R.GroupCode = @GroupCode AND T.ClgId = @SchoolId
  AND F.AutoID = (SELECT MAX(AutoID) FROM FEE_DepositMaster WHERE STUDENTID = T.StudentId)
 ORDER BY T.Student_name
END
GO

CREATE PROCEDURE SP_Fee_DepositMaster_GetAutoIDByClgIDSessionReciptNo @Action nvarchar(50) = 'SelectAutoID', @clgid int = NULL,
 @reciptno nvarchar(20) = NULL
AS
BEGIN
 SET NOCOUNT ON
 SELECT AutoID FROM FEE_DepositMaster WHERE CLGID = @clgid AND RECIPTNO = CAST(@reciptno AS int)
END
GO

-- Ledger. MaxVouchNum is the school's next voucher number.
CREATE PROCEDURE SP_E_LedgerTrans_MaxVouchNum_ByClgIDSession @clgid int = NULL
AS
BEGIN
 SET NOCOUNT ON
 SELECT ISNULL(MAX(VouchNum), 0) + 1 AS MaxVouchNum FROM E_LedgerTrans WHERE ClgID = @clgid
END
GO

-- No SET NOCOUNT here: the caller (LedgerVoucher) takes the row count ExecuteNonQuery returns, and
-- counts an Insert as done only when it is 1.
CREATE PROCEDURE SP_E_LedgerTrans_InsUpdSelDel_ByClgIDSessionVoucherNum @ledgertransid nvarchar(20) = NULL, @typid nvarchar(10) = NULL,
 @grpid nvarchar(20) = NULL, @grpnam nvarchar(100) = NULL, @childid nvarchar(20) = NULL, @childnam nvarchar(100) = NULL,
 @clgid int = NULL, @scholarno nvarchar(50) = NULL, @studentid int = NULL, @feedepositmstid int = NULL, @staffid int = NULL,
 @sallaryid int = NULL, @vouchnum int = NULL, @vouchnarr nvarchar(500) = NULL, @vouchdat datetime = NULL, @vouchamt real = NULL,
 @amttypid int = NULL, @amttyp nvarchar(50) = NULL, @amtpaid bit = NULL, @paidnarr nvarchar(500) = NULL, @bankid nvarchar(20) = NULL,
 @banknam nvarchar(100) = NULL, @bankcod nvarchar(20) = NULL, @branchid nvarchar(20) = NULL, @branchnam nvarchar(100) = NULL,
 @cheqnum nvarchar(50) = NULL, @cheqdat nvarchar(20) = NULL, @cheqstsid int = NULL, @cheqsts nvarchar(50) = NULL,
 @cheqrmk nvarchar(500) = NULL, @Entrbyid int = NULL, @Action nvarchar(20) = NULL
AS
BEGIN
 IF @Action = 'Insert'
  INSERT INTO E_LedgerTrans (TypID, GrpID, GrpNam, ChildID, ChildNam, ClgID, ScholarNo, StudentID, FeeDepositMstID, StaffID,
   SallaryID, VouchNum, VouchNarr, VouchDat, VouchAmt, AmtTypID, AmtTyp, AmtPaid, PaidNarr, BankID, BankNam, BankCod, BranchID,
   BranchNam, CheqNum, CheqDat, CheqStsID, CheqSts, CheqRmk, EntrByID)
  VALUES (@typid, @grpid, @grpnam, @childid, @childnam, @clgid, @scholarno, @studentid, @feedepositmstid, @staffid, @sallaryid,
   @vouchnum, @vouchnarr, @vouchdat, @vouchamt, @amttypid, @amttyp, @amtpaid, @paidnarr, @bankid, @banknam, @bankcod, @branchid,
   @branchnam, @cheqnum, @cheqdat, @cheqstsid, @cheqsts, @cheqrmk, @Entrbyid)
 ELSE IF @Action = 'Delete'
  DELETE FROM E_LedgerTrans WHERE ClgID = @clgid AND VouchNum = @vouchnum
 ELSE
  SELECT * FROM E_LedgerTrans WHERE ClgID = @clgid AND VouchNum = @vouchnum
END
GO
