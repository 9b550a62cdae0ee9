/*
 * Keeps a local SQLite copy of kiosk reference data and records card or password reads against it.
 * Reference tables such as AnnouncemetDatas, Classrooms, AppSettings, Clients, Personnels and the
 * time-window tables are refreshed by the Sync*Local methods. Each of these deletes every row,
 * bulk-inserts the server list and retries the insert once on failure. A read is resolved to a
 * student row or a personnel row; for a student, AddStudentAnnouncement checks the classroom's
 * allowed time windows, stores a StudentMovement, adds one StudentMovementResponse per matching
 * classroom client and returns the announcement payload. Movement and response rows carry a
 * Transferred flag: the NotSenkron queries read it, the SendedUpdate methods set it, and the
 * announcement status updates clear it so StudentMovementResponsesNotSenkron returns the row
 * again.
 */
using Dapper;
using Microsoft.Win32;
using Microsoft.Data.SqlClient;
using Business.Models.Dto;
using Business.Models;
using Business.Core;
using Newtonsoft.Json;
using Serilog;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;

namespace Business.Repository;
/// <summary>
/// Holds no state of its own; each method builds its SQL text and hands it, with a parameter object
/// where needed, to the query and execute helpers inherited from BaseRepositorySqlite.
/// </summary>
public class KioskRepositorySqlite : BaseRepositorySqlite
{
    /// <summary>
    /// Returns every configured reader device row, materialized with ToList.
    /// </summary>
    public List<ReaderDevice> GetReaders()
    {
        string sql = "select * from ReaderDevices";
        return RunQuery<ReaderDevice>(sql).ToList();
    }

    /// <summary>
    /// The body has no await, so the query runs on the caller's thread before the returned task
    /// completes; the catch only rethrows, so failures reach the caller unchanged.
    /// </summary>
    public async Task<List<AppReport>> GetSyncReport()
    {
        try
        {
            string sql = "select * from AppReports";
            return RunQuery<AppReport>(sql).ToList();
        }
        catch (Exception ex)
        {
            throw;
        }
    }
    /// <summary>
    /// Returns the whole local student/parent table that the card and password lookups below
    /// search.
    /// </summary>
    public IEnumerable<AnnouncemetStudentData> GetAnnouncemetDatas()
    {
        string sql = "select * from AnnouncemetDatas";
        return RunQuery<AnnouncemetStudentData>(sql).ToList();
    }

    /// <summary>
    /// Replaces the local AnnouncemetDatas table with the server list: all rows are deleted first,
    /// then inserted, and a failed insert is tried once more. The delete is not repeated or undone
    /// here, so rows removed by it stay removed even when both inserts fail. Any exception,
    /// including one from the delete, is logged and reported as false.
    /// </summary>
    public bool SyncAnnouncmentLocal(List<SyncStudentDto> serverStudents)
    {
        try
        {
            bool result = false;
            AnnouncementDataDeleteAll();
            result = BulkInsertStudentAsync(serverStudents);
            // BulkInsertStudentAsync catches its own exceptions and returns false, so this second
            // call is the only retry; it runs after any UpdateScriptRun call made by the first
            // attempt.
            if (result == false)
            {
                result = BulkInsertStudentAsync(serverStudents);
            }
            return result;
        }
        catch (Exception ex)
        {
            Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }

    }
    /// <summary>
    /// Inserts every DTO in the list with one parameterized statement, so the SyncStudentDto
    /// property names must match the @ names. Success means the execute helper reported more than
    /// zero affected rows; a count of zero reads as failure and leads the caller to retry.
    /// </summary>
    public bool BulkInsertStudentAsync(List<SyncStudentDto> data)
    {
        try
        {
            string sql = "insert into AnnouncemetDatas" +
                " (StudentId, ClassroomId, ClassroomName, StudentImageUrl, StudentSoundUrl, AnnouncementClass, StudentNameSurname, ParentId, ParentNameSurname, ParentMobilePhone, ParentImageUrl, ParentIsActive, ParentType, SendSms, IsParent, CardNumber, Password, StudentParentId) " +
                " values ( @StudentId, @ClassroomId, @ClassroomName, @StudentImageUrl, @StudentSoundUrl, @AnnouncementClass, @StudentNameSurname, @ParentId, @ParentNameSurname, @ParentMobilePhone, @ParentImageUrl, @ParentIsActive, @ParentType, @SendSms, @IsParent, @CardNumber, @Password, @StudentParentId)";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            // A missing-column error, matched on either the Turkish or the English message text,
            // triggers UpdateScriptRun before the failure is logged, so the caller's second insert
            // runs after that call. Any other error is only logged.
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    /// <summary>
    /// Deletes every row with no filter; SyncAnnouncmentLocal runs it right before the bulk insert.
    /// </summary>
    public void AnnouncementDataDeleteAll()
    {
        string sql = "delete from AnnouncemetDatas";
        RunExecute(sql,null);
    }

    /// <summary>
    /// Adds a new AppReports row without checking whether ReportName already exists, so two calls
    /// for one name store two rows. Returns true once the statement runs and false on any
    /// exception, which is swallowed without logging.
    /// </summary>
    public bool InsertSyncReportTime(AppReport item)
    {
        try
        {
            string sql = "insert into AppReports " +
                " (ReportName, ReportValue, UpdateTime) " +
                " values (@ReportName, @ReportValue, @UpdateTime)";
            RunExecute(sql,item);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Rewrites value and time on every row whose ReportName matches. True is returned even when no
    /// row matched, so it does not prove a report existed; FindSyncReport tells the caller whether
    /// one does.
    /// </summary>
    public bool UpdateSyncReportTime(AppReport report)
    {
        try
        {
            string sql = @"UPDATE AppReports
                   SET ReportValue = @ReportValue, UpdateTime = @UpdateTime
                   WHERE ReportName = @ReportName";
            RunExecute(sql,report);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public AppReport FindSyncReport(string reportName)
    {
        string sql = "select * from AppReports where ReportName = @reportName";
        return QueryFirstOrDefault<AppReport>(sql, new { reportName });
    }
    /// <summary>
    /// Same delete, insert and single-retry sequence as SyncAnnouncmentLocal, for the Classrooms
    /// table; both insert attempts are awaited in order.
    /// </summary>
    public async Task<bool> SyncClassroomLocal(List<Classroom> data)
    {
        try
        {
            bool result = false;
            AnnouncementDataClassroomAll();
            result = await BulkInsertClassroomAsync(data);
            if (result == false)
            {
                result = await BulkInsertClassroomAsync(data);
            }

            return result;
        }
        catch (Exception ex)
        {
            Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Clears the Classrooms table, not announcement data, despite the method name;
    /// SyncClassroomLocal calls it before inserting.
    /// </summary>
    public void AnnouncementDataClassroomAll()
    {
        string sql = "delete from Classrooms";
        RunExecute(sql,null);
    }
    /// <summary>
    /// Inserts Id and Name for each Classroom, keeping the server ids. There is no await inside, so
    /// the insert is finished before the task is returned.
    /// </summary>
    public async Task<bool> BulkInsertClassroomAsync(List<Classroom> data)
    {
        try
        {
            string sql = "insert into Classrooms (Id, Name) values (@Id, @Name)";
            return RunExecute(sql,data)>0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Refreshes AppSettings with the delete, insert and single-retry sequence; the delete helper
    /// rethrows, so its failure lands in this catch and returns false without any insert.
    /// </summary>
    public bool SyncAppSettingLocal(List<AppSetting> data)
    {
        try
        {
            bool result = false;
            AppSettingDataClassroomAll();
            result = BulkInsertAppSettingAsync(data);
            if (result == false)
            {
                result = BulkInsertAppSettingAsync(data);
            }

            return result;
        }
        catch (Exception ex)
        {
            Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    /// <summary>
    /// Keeps the server Id for each setting, so ids in the local table match the incoming list.
    /// </summary>
    public bool BulkInsertAppSettingAsync(List<AppSetting> data)
    {
        try
        {
            string sql = "INSERT INTO AppSettings (Id, SetKey, SetValue, IsActive) VALUES (@Id, @SetKey, @SetValue, @IsActive)";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Clears the AppSettings table; the catch only rethrows, so callers see the original
    /// exception.
    /// </summary>
    public void AppSettingDataClassroomAll()
    {
        try
        {
            string sql = "delete from AppSettings";
            RunExecute(sql,null);
        }
        catch (Exception ex)
        {
            throw;
        }
    }
    /// <summary>
    /// Refreshes the per-classroom time windows that AddStudentAnnouncement reads. A refresh that
    /// leaves no rows for a classroom means no time restriction for it, because that check starts
    /// from true and only an existing window can set it false.
    /// </summary>
    public bool SyncAnnouncementTimeIntervalLocal(List<ClassroomAnnouncementTimeInterval> data)
    {
        try
        {
            bool result = false;
            ClassroomAnnouncementTimeIntervalDeleteAll();
            result = BulkInsertAnnouncementTimeIntervalAsync(data);
            if (result == false)
            {
                result = BulkInsertAnnouncementTimeIntervalAsync(data);
            }

            return result;
        }
        catch (Exception ex)
        {
            Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    /// <summary>
    /// Removes every time window; runs right before the bulk insert of the new list.
    /// </summary>
    public void ClassroomAnnouncementTimeIntervalDeleteAll()
    {
        string sql = "delete from ClassroomAnnouncementTimeIntervals";
        RunExecute(sql,null);
    }
    /// <summary>
    /// DayName must hold either the literal "TümHafta" or an English weekday name as produced by
    /// DayOfWeek.ToString(), because AddStudentAnnouncement compares it by exact string equality.
    /// </summary>
    public bool BulkInsertAnnouncementTimeIntervalAsync(List<ClassroomAnnouncementTimeInterval> data)
    {
        try
        {
            string sql = "INSERT INTO ClassroomAnnouncementTimeIntervals (Id, DayName, StartTime, EndTime, ClassroomId, EndDate, IsActive, GroupName) VALUES (@Id, @DayName, @StartTime, @EndTime, @ClassroomId, @EndDate, @IsActive, @GroupName)";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Refreshes the Clients table; AddStudentAnnouncement picks its announcement targets from
    /// these rows, so a failed refresh leaves no target clients.
    /// </summary>
    public bool SyncClientLocal(List<Client> data)
    {
        try
        {
            bool result = false;
            ClientDeleteAll();
            result = BulkInsertClientAsync(data);
            if (result == false)
            {
                result = BulkInsertClientAsync(data);
            }

            return result;
        }
        catch (Exception ex)
        {
            Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    /// <summary>
    /// ClassroomIds is stored as given; AddStudentAnnouncement later splits it on commas and
    /// compares each piece as text with the classroom id, so "3,12" matches classroom 12 while "3,
    /// 12" with a space does not.
    /// </summary>
    public bool BulkInsertClientAsync(List<Client> data)
    {
        try
        {
            string sql = "INSERT INTO Clients (Id, ClientType, ClassroomIds, LocationDescription, DisplayName, SettingJson, UserName, Password, IsMapped, IsPasswordRequired, IsBanned) " +
                    "VALUES (@Id, @ClientType, @ClassroomIds, @LocationDescription, @DisplayName, @SettingJson, @UserName, @Password, @IsMapped, @IsPasswordRequired, @IsBanned)";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }


    /// <summary>
    /// Removes every client row; SyncClientLocal calls it before inserting.
    /// </summary>
    public void ClientDeleteAll()
    {
        string sql = "delete from Clients";
        RunExecute(sql,null);
    }

    /// <summary>
    /// Refreshes Personnels; FindPersonnelByCardNo searches these rows by AccessNumber when no
    /// student matches a read.
    /// </summary>
    public bool SyncPersonnelLocal(List<Personnel> data)
    {
        try
        {
            bool result = false;
            PersonnelDeleteAll();
            result = BulkInsertPersonnelAsync(data);
            if (result == false)
            {
                result = BulkInsertPersonnelAsync(data);
            }

            return result;
        }
        catch (Exception ex)
        {
            Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    /// <summary>
    /// Inserts each personnel with its server Id; AccessNumber is the value later matched against
    /// card and password reads.
    /// </summary>
    public bool BulkInsertPersonnelAsync(List<Personnel> data)
    {
        try
        {
            string sql = "INSERT INTO Personnels (Id, Name, Surname, MobilePhone, ImageUrl, IsActive, AccessNumber) " +
              "VALUES (@Id, @Name, @Surname, @MobilePhone, @ImageUrl, @IsActive, @AccessNumber)";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    /// <summary>
    /// Removes every personnel row ahead of the bulk insert.
    /// </summary>
    public void PersonnelDeleteAll()
    {
        string sql = "delete from Personnels";
        RunExecute(sql,null);
    }

    /// <summary>
    /// Refreshes StudentAnnouncementClasses with the same delete, insert and single-retry sequence
    /// as the other Sync methods.
    /// </summary>
    public bool SyncStudentAnnouncementClassLocal(List<StudentAnnouncementClass> data)
    {
        try
        {
            bool result = false;
            StudentAnnouncementClassDeleteAll();
            result = BulkInsertStudentAnnouncementClassAsync(data);
            if (result == false)
            {
                result = BulkInsertStudentAnnouncementClassAsync(data);
            }

            return result;
        }
        catch (Exception ex)
        {
            Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    /// <summary>
    /// Column list mirrors the student/parent DTO fields plus an Id; each list item becomes one
    /// row.
    /// </summary>
    public bool BulkInsertStudentAnnouncementClassAsync(List<StudentAnnouncementClass> data)
    {
        try
        {
            string sql = "INSERT INTO StudentAnnouncementClasses (Id, StudentId, ClassroomId, ClassroomName, StudentImageUrl, StudentSoundUrl, AnnouncementClass, StudentNameSurname, ParentId, ParentNameSurname, ParentMobilePhone, ParentImageUrl, ParentIsActive, ParentType, SendSms, IsParent, CardNumber, Password) " +
                "VALUES (@Id, @StudentId, @ClassroomId, @ClassroomName, @StudentImageUrl, @StudentSoundUrl, @AnnouncementClass, @StudentNameSurname, @ParentId, @ParentNameSurname, @ParentMobilePhone, @ParentImageUrl, @ParentIsActive, @ParentType, @SendSms, @IsParent, @CardNumber, @Password)";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    /// <summary>
    /// Removes every row of StudentAnnouncementClasses before the bulk insert.
    /// </summary>
    public void StudentAnnouncementClassDeleteAll()
    {
        string sql = "delete from StudentAnnouncementClasses";
        RunExecute(sql,null);
    }

    /// <summary>
    /// Returns movements not yet marked as sent; StudentMovementsSendedUpdate sets Transferred to 1
    /// for the ids the caller has handled.
    /// </summary>
    public async Task<IEnumerable<StudentMovement>> StudentMovementsNotSenkron()
    {
        string sql = "select * from StudentMovements where Transferred = 0";
        return RunQuery<StudentMovement>(sql).ToList();
    }
    public async Task<bool> StudentMovementsSendedUpdate(List<int> ids)
    {
        try
        {
            // Relies on Dapper expanding the list parameter into the IN list. True only means no
            // exception was raised, not that any row changed.
            string sql = "update StudentMovements set Transferred = 1 where Id in @ids";
            RunExecute(sql, new { ids });
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns responses waiting to be sent. AnnouncementIsForverded and AnnouncementIsSuccess set
    /// Transferred back to 0, so a response already sent comes back here after each status change.
    /// </summary>
    public async Task<IEnumerable<StudentMovementResponse>> StudentMovementResponsesNotSenkron()
    {
        string sql = "select * from StudentMovementResponses where Transferred = 0";
        return RunQuery<StudentMovementResponse>(sql).ToList();
    }
    /// <summary>
    /// Marks the listed response ids as sent; returns false only when the update throws.
    /// </summary>
    public async Task<bool> StudentMovementResponsesSendedUpdate(List<int> ids)
    {
        try
        {
            string sql = "update StudentMovementResponses set Transferred = 1 where Id in @ids";
            RunExecute(sql, new { ids });
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
    /// <summary>
    /// Resolves a read value to a payload without writing anything. "Kart" matches CardNumber and
    /// "Şifre" matches Password in AnnouncemetDatas; any other read type skips the student lookup.
    /// When no student is found the same value is tried as a personnel AccessNumber, and on a hit
    /// DataType switches to personnel. If nothing matches, Payload stays null and DataType is
    /// whatever the student branch set, or the ReadedData default.
    /// </summary>
    public async Task<ReadedData> FindCardNumberManagerV2(string cardNo, string readType)
    {
        ReadedData readedData = new ReadedData();
        if (readType == "Kart")
        {
            readedData.DataType = ReadedData.DataTypeStudent;
            readedData.Payload = await FindCardNoAsync(cardNo);
        }
        else if (readType == "Şifre")
        {
            readedData.DataType = ReadedData.DataTypeStudent;
            readedData.Payload = await FindPasswordAsync(cardNo);
        }



        if (readedData.Payload == null)
        {
            var personnel = await FindPersonnelByCardNo(cardNo);
            if (personnel != null)
            {
                readedData.Payload = personnel;
                readedData.DataType = ReadedData.DataTypePersonnel;
                return readedData;
            }
        }
        return readedData;
    }
    /// <summary>
    /// Resolves a read like FindCardNumberManagerV2 but also records it: a student match goes
    /// through AddStudentAnnouncement as an entry ("Giriş") with the student selected, and a
    /// personnel match is written to StaffMovements. The placeholder object below is replaced only
    /// for "Kart" and "Şifre", so for any other read type it stays non-null and the student branch
    /// runs with the placeholder's StudentParentId.
    /// </summary>
    public async Task<ResultDtoV2> FindCardNumberManager(string cardNo, string readType)
    {
        ResultDtoV2 result = new ResultDtoV2();
        AnnouncemetStudentData? announcemetData = new AnnouncemetStudentData();
        if (readType == "Kart")
        {
            announcemetData = await FindCardNoAsync(cardNo);
        }
        else if (readType == "Şifre")
        {
            announcemetData = await FindPasswordAsync(cardNo);
        }
        if (announcemetData != null)
        {
            result = await AddStudentAnnouncement(
                          studentParentMatchId: announcemetData.StudentParentId,
                          movementType: "Giriş",
                          isSelected: true,
                          type: readType,
                          cardNo: cardNo);
        }
        else
        {
            // Reached when the lookup returned null, so the same read value is tried against
            // personnel access numbers.
            var personnel = await FindPersonnelByCardNo(cardNo);
            if (personnel != null)
            {
                StaffMovementAddPersonnel(personnel);
                result.Payload = personnel;
                result.Success = true;
                return result;
            }
            // Reached only when neither a student nor a personnel row matched; Success keeps the
            // ResultDtoV2 default.
            result.Message = $"{cardNo} - Kart numarası bulunamadı";
        }

        return result;
    }

    /// <summary>
    /// Records a personnel entry stamped with local time. The stored card number is the personnel's
    /// AccessNumber, which equals the read value because that is how the row was found.
    /// </summary>
    public void StaffMovementAddPersonnel(Personnel anyPersonnel)
    {
        string sql = " INSERT INTO StaffMovements " +
               " ( PersonnelId, MovementType, MovementTime, CardNumber )" +
               " VALUES " +
               " ( @PersonnelId, @MovementType, @MovementTime, @CardNumber )";

        RunExecute(sql,
            new
            {
                PersonnelId = anyPersonnel.Id,
                MovementType = "Giriş",
                MovementTime = DateTime.Now,
                CardNumber = anyPersonnel.AccessNumber,
            });

    }
    /// <summary>
    /// Personnel match on AccessNumber; both card and password reads pass their value here, so an
    /// AccessNumber can match either kind of read.
    /// </summary>
    public async Task<Personnel?> FindPersonnelByCardNo(string cardNo)
    {
        var sql = $@"SELECT * FROM Personnels WHERE AccessNumber = @AccessNumber";

        return await QueryFirstOrDefaultAsync<Personnel>(sql, new { AccessNumber = cardNo });

    }

    /// <summary>
    /// Password lookup for the "Şifre" read type; the first matching row is returned when several
    /// rows share the value.
    /// </summary>
    public async Task<AnnouncemetStudentData> FindPasswordAsync(string cardNo)
    {
        string sql = "select * from AnnouncemetDatas where Password = @cardNo";
        return await QueryFirstOrDefaultAsync<AnnouncemetStudentData>(sql, new { cardNo });
    }

    /// <summary>
    /// Card lookup for the "Kart" read type; returns only the first matching row, or null when none
    /// matches.
    /// </summary>
    public async Task<AnnouncemetStudentData?> FindCardNoAsync(string cardNo)
    {
        string sql = "select * from AnnouncemetDatas where CardNumber = @cardNo";
        return await QueryFirstOrDefaultAsync<AnnouncemetStudentData>(sql, new { cardNo });
    }

    /// <summary>
    /// Records a student movement and builds the announcement for classroom clients. It loads the
    /// student-parent row and stamps the movement details. A selected student then has the
    /// classroom's time windows checked, the movement stored, one response row added per client
    /// whose ClassroomIds contains the classroom, and a StudentAnnouncementDto returned. An
    /// unselected student is stored without responses. Every exception becomes the result message
    /// with Success not set.
    /// </summary>
    public async Task<ResultDtoV2> AddStudentAnnouncement(int studentParentMatchId, string movementType, bool isSelected, string type = "Kart", string cardNo = "", string UUID = "", string tempImageId = "")
    {
        ResultDtoV2 resultDto = new ResultDtoV2();
        try
        {

            // The ClassroomId in the returned row may already be replaced by a time-based
            // announcement classroom; see StudentParentMatchByIdAsync.
            var data = await StudentParentMatchByIdAsync(studentParentMatchId);
            if (data != null)
            {
                Log.ForContext("AppInfo", true).Information(UUID + $" - Alan kişi data: {JsonConvert.SerializeObject(data)}" + " - announcementServices.AddStudentAnnouncement ", "api/Anons/AddStudentAnnouncement", UUID);

                // These assignments overwrite what the lookup returned, including its
                // CURRENT_TIMESTAMP CreateDate, so the stored movement carries local time. The
                // fresh GuidId links the movement to its response rows and to later status and
                // webcam updates.
                data.MovementType = movementType;
                data.MovementSelect = isSelected;
                data.ReaderType = type;
                data.AccessNumber = cardNo;
                data.CreateDate = DateTime.Now;
                data.GuidId = Guid.NewGuid();

                // Starts true, so a classroom with no time windows has no restriction. The loop
                // stops with true at the first window that covers the current day and time; each
                // window that does not cover it sets false and the refusal message, so the outcome
                // is true exactly when some window matches. Example: with windows Monday
                // 08:00-09:00 and TümHafta 15:00-16:00, on Monday at 15:30 the first sets false,
                // then the second matches and breaks with true.
                var anonsSaatiAktif = true;
                if (data.MovementSelect == true)
                {
                    var classroomTimeIntervals = ClassroomAnnouncementTimeIntervalList(data.ClassroomId);

                    if (classroomTimeIntervals != null && classroomTimeIntervals.Count > 0)
                    {
                        foreach (var item in classroomTimeIntervals)
                        {
                            // "TümHafta" windows apply on every weekday; both bounds are inclusive
                            // against the current time of day.
                            if (item.DayName == "TümHafta")
                            {
                                if (item.StartTime <= DateTime.Now.TimeOfDay)
                                {
                                    if (item.EndTime >= DateTime.Now.TimeOfDay)
                                    {
                                        anonsSaatiAktif = true;
                                        break;
                                    }

                                }
                                anonsSaatiAktif = false;
                                resultDto.Message = $"*{data.StudentFullName}, anons saati dışında işlem yapılamaz !";
                            }
                            else
                            {
                                // Other windows apply only when DayName equals
                                // DayOfWeek.ToString(), the English day name such as "Monday".
                                if (item.DayName == DateTime.Now.DayOfWeek.ToString())
                                {
                                    if (item.StartTime <= DateTime.Now.TimeOfDay)
                                    {
                                        if (item.EndTime >= DateTime.Now.TimeOfDay)
                                        {
                                            anonsSaatiAktif = true;
                                            break;
                                        }

                                    }

                                }
                                anonsSaatiAktif = false;
                                resultDto.Message = $"*{data.StudentFullName}, anons saati dışında işlem yapılamaz !";
                            }
                        }
                    }


                    if (anonsSaatiAktif == false)
                    {
                        // A refused read returns before anything is written, so no movement row
                        // exists for it.
                        return resultDto;
                    }

                    // The insert returns the stored row, so data now carries the database Id that
                    // each response row references as StudentMovementId.
                    data = StudentMovementAdd(data);//updatelenmiş dataya almak için tekrar atadım

                    // Only clients of type "Sınıf" can receive announcements.
                    var clients = FindByClientType("Sınıf");
                    if (clients != null && clients.Any())
                    {
                        List<StudentMovementResponse> studentMovementResponses = new List<StudentMovementResponse>();
                        // A client qualifies when one comma-separated entry of its ClassroomIds
                        // equals the classroom id as text. Example: ClassroomId 12 matches
                        // "3,12,7" but not "3,120".
                        var anonsGonderilecekClientlar = clients.Where(t => t.ClassroomIds.Split(',').Where(r => r == data.ClassroomId.ToString()).Any()).ToList();
                        if (anonsGonderilecekClientlar.Any())
                        {

                            // Each loop pass builds a new response for one client; after the loop
                            // this variable holds the last one, whose ProcessDate is copied into
                            // the payload below.
                            StudentMovementResponse studentMovementResponse = new StudentMovementResponse();
                            foreach (var anonsGonderilecekClient in anonsGonderilecekClientlar)
                            {
                                studentMovementResponse = new StudentMovementResponse
                                {
                                    StudentMovementId = data.Id,
                                    ClientId = anonsGonderilecekClient.Id,
                                    GuidId = data.GuidId
                                };
                                studentMovementResponses.Add(studentMovementResponse);
                            }

                            if (studentMovementResponses.Count > 0)
                            {

                                // The responses are written before the payload is built, so a
                                // failed insert returns early with the movement row already stored
                                // and no announcement payload.
                                if (!AddBulkStudentMovementResponse(studentMovementResponses))
                                {
                                    resultDto.Message = "StudentMovementResponse eklenirken hata oluştu";
                                    return resultDto;
                                }
                                // The payload carries the stored movement fields, the user names
                                // of every matching client and the local SchoolCode.
                                // AnnouncementDate and ForverdedDate start null here; the matching
                                // response columns are set later by AnnouncementIsSuccess and
                                // AnnouncementIsForverded.
                                StudentAnnouncementDto anonsData = new StudentAnnouncementDto
                                {
                                    StudentMovement = new ReceivedAnnouncementClient
                                    {
                                        AnnouncementDate = null,
                                        ClassroomId = data.ClassroomId,
                                        ClassroomName = data.ClassroomName,
                                        MovementType = data.MovementType,
                                        StudentId = data.StudentId,
                                        ForverdedDate = null,
                                        Id = data.Id,
                                        ParentFullName = data.ParentFullName,
                                        ParentId = data.ParentId,
                                        ParentImageUrl = data.ParentImageUrl,
                                        ParentType = data.ParentType,
                                        ProcessDate = studentMovementResponse.ProcessDate,
                                        StudentFullName = data.StudentFullName,
                                        StudentImageUrl = data.StudentImageUrl,
                                        StudentSoundUrl = data.StudentSoundUrl,
                                        GuidId = data.GuidId,
                                    },
                                    ClientUserName = anonsGonderilecekClientlar.Select(t => t.UserName).ToList(),
                                    SchoolCode = AppSettingLocal.SchoolCode
                                };
                                resultDto.Success = true;
                                resultDto.Payload = anonsData;
                                resultDto.Message = "işlem başarılı";
                            }
                        }
                        else
                        {
                            // The movement is stored, but no classroom client lists this
                            // classroom, so no responses are created.
                            resultDto.Success = false;
                            resultDto.Message = $"{data.StudentFullName}, öğrenci sınıfı ile eşleşen derslik tanımlaması yok";
                        }
                    }
                    else
                    {
                        // Reached when no client of type "Sınıf" exists; the movement row written
                        // above remains.
                        resultDto.Success = false;
                        resultDto.Message = $"{data.StudentFullName},Sisteme tanımlı derslik yok !";
                    }

                }
                else
                {
                    // Unselected students are stored as a movement only; a null return means the
                    // insert failed and was logged.
                    if (StudentMovementAdd(data) == null)
                    {
                        resultDto.Message = "StudentMovement eklenirken hata oluştu";
                        return resultDto;
                    }
                    resultDto.Success = true;
                    resultDto.Message = "Kayıt başarılı, ancak öğrenci seçili olmadığı için anons işlemi kaydı yapılamadı !";
                }
            }
            else
            {
                resultDto.Message = "Öğrenci hareket için gelen Id datası boş";
            }
        }
        catch (System.Exception ex)
        {
            resultDto.Message = ex.Message;
        }
        return resultDto;
    }

    /// <summary>
    /// Async variant of AddStudentAnnouncement with the same checks, messages and write order. The
    /// time-window, movement insert, client lookup and response insert calls use the async helpers.
    /// GuidId comes from tempImageId when that is given, so the caller can fix the id ahead of
    /// time. The unselected branch still uses the synchronous StudentMovementAdd.
    /// </summary>
    public async Task<ResultDtoV2> AddStudentAnnouncementV2(int studentParentMatchId, string movementType, bool isSelected, string type = "Kart", string cardNo = "", string UUID = "", string tempImageId = "")
    {
        ResultDtoV2 resultDto = new ResultDtoV2();
        try
        {

            var data = await StudentParentMatchByIdAsync(studentParentMatchId);
            if (data != null)
            {
                Log.ForContext("AppInfo", true).Information(UUID + $" - Alan kişi data: {JsonConvert.SerializeObject(data)}" + " - announcementServices.AddStudentAnnouncement ", "api/Anons/AddStudentAnnouncement", UUID);

                data.MovementType = movementType;
                data.MovementSelect = isSelected;
                data.ReaderType = type;
                data.AccessNumber = cardNo;
                data.CreateDate = DateTime.Now;
                // Guid.Parse throws FormatException on text that is not a GUID; the outer catch
                // turns that into the result message before anything is written.
                data.GuidId = string.IsNullOrWhiteSpace(tempImageId) ? Guid.NewGuid() : Guid.Parse(tempImageId);

                var anonsSaatiAktif = true;
                if (data.MovementSelect == true)
                {
                    var classroomTimeIntervals = await ClassroomAnnouncementTimeIntervalListAsync(data.ClassroomId);

                    if (classroomTimeIntervals != null && classroomTimeIntervals.Count > 0)
                    {
                        foreach (var item in classroomTimeIntervals)
                        {
                            if (item.DayName == "TümHafta")
                            {
                                if (item.StartTime <= DateTime.Now.TimeOfDay)
                                {
                                    if (item.EndTime >= DateTime.Now.TimeOfDay)
                                    {
                                        anonsSaatiAktif = true;
                                        break;
                                    }

                                }
                                anonsSaatiAktif = false;
                                resultDto.Message = $"*{data.StudentFullName}, anons saati dışında işlem yapılamaz !";
                            }
                            else
                            {
                                if (item.DayName == DateTime.Now.DayOfWeek.ToString())
                                {
                                    if (item.StartTime <= DateTime.Now.TimeOfDay)
                                    {
                                        if (item.EndTime >= DateTime.Now.TimeOfDay)
                                        {
                                            anonsSaatiAktif = true;
                                            break;
                                        }

                                    }

                                }
                                anonsSaatiAktif = false;
                                resultDto.Message = $"*{data.StudentFullName}, anons saati dışında işlem yapılamaz !";
                            }
                        }
                    }


                    if (anonsSaatiAktif == false)
                    {
                        return resultDto;
                    }

                    // As in the synchronous version, the returned row supplies the Id that each
                    // response row references.
                    data = await StudentMovementAddAsync(data);//updatelenmiş dataya almak için tekrar atadım

                    var clients = await FindByClientTypeAsync("Sınıf");
                    if (clients != null && clients.Any())
                    {
                        List<StudentMovementResponse> studentMovementResponses = new List<StudentMovementResponse>();
                        // Same comma-split, text-equality match on ClassroomIds as the synchronous
                        // version.
                        var anonsGonderilecekClientlar = clients.Where(t => t.ClassroomIds.Split(',').Where(r => r == data.ClassroomId.ToString()).Any()).ToList();
                        if (anonsGonderilecekClientlar.Any())
                        {

                            StudentMovementResponse? studentMovementResponse = new StudentMovementResponse();
                            foreach (var anonsGonderilecekClient in anonsGonderilecekClientlar)
                            {
                                studentMovementResponse = new StudentMovementResponse
                                {
                                    StudentMovementId = data.Id,
                                    ClientId = anonsGonderilecekClient.Id,
                                    GuidId = data.GuidId
                                };
                                studentMovementResponses.Add(studentMovementResponse);
                            }

                            if (studentMovementResponses.Count > 0)
                            {

                                // Responses are stored before the payload is built; a failure
                                // returns early with the movement already stored.
                                if (!await AddBulkStudentMovementResponseAsync(studentMovementResponses))
                                {
                                    resultDto.Message = "StudentMovementResponse eklenirken hata oluştu";
                                    return resultDto;
                                }

                                StudentAnnouncementDto anonsData = new StudentAnnouncementDto
                                {
                                    StudentMovement = new ReceivedAnnouncementClient
                                    {
                                        AnnouncementDate = null,
                                        ClassroomId = data.ClassroomId,
                                        ClassroomName = data.ClassroomName,
                                        MovementType = data.MovementType,
                                        StudentId = data.StudentId,
                                        ForverdedDate = null,
                                        Id = data.Id,
                                        ParentFullName = data.ParentFullName,
                                        ParentId = data.ParentId,
                                        ParentImageUrl = data.ParentImageUrl,
                                        ParentType = data.ParentType,
                                        ProcessDate = studentMovementResponse.ProcessDate,
                                        StudentFullName = data.StudentFullName,
                                        StudentImageUrl = data.StudentImageUrl,
                                        StudentSoundUrl = data.StudentSoundUrl,
                                        GuidId = data.GuidId,
                                    },
                                    ClientUserName = anonsGonderilecekClientlar.Select(t => t.UserName).ToList(),
                                    SchoolCode = AppSettingLocal.SchoolCode
                                };
                                resultDto.Success = true;
                                resultDto.Payload = anonsData;
                                resultDto.Message = "işlem başarılı";
                            }
                        }
                        else
                        {
                            resultDto.Success = false;
                            resultDto.Message = $"*{data.StudentFullName}, öğrenci sınıfı ile eşleşen derslik tanımlaması yok";
                        }
                    }
                    else
                    {
                        resultDto.Success = false;
                        resultDto.Message = $"*{data.StudentFullName},Sisteme tanımlı derslik yok !";
                    }

                }
                else
                {
                    // Unselected students are stored without responses, through the synchronous
                    // insert.
                    if (StudentMovementAdd(data) == null)
                    {
                        resultDto.Message = "StudentMovement eklenirken hata oluştu";
                        return resultDto;
                    }
                    resultDto.Success = true;
                    resultDto.Message = "Kayıt başarılı, ancak öğrenci seçili olmadığı için anons işlemi kaydı yapılamadı !";
                }
            }
            else
            {
                resultDto.Message = "Öğrenci hareket için gelen Id datası boş";
            }
        }
        catch (System.Exception ex)
        {
            resultDto.Message = ex.Message;
        }
        return resultDto;
    }

    /// <summary>
    /// Inserts one response row per list item. The execute count is not checked, so true means only
    /// that no exception occurred. ProcessDate, AnnouncementDate and ForverdedDate are not in the
    /// column list, so their values are left to the table.
    /// </summary>
    public bool AddBulkStudentMovementResponse(List<StudentMovementResponse> studentMovementResponses)
    {
        try
        {
            string sql = $@" INSERT INTO StudentMovementResponses (ClientId,StudentMovementId,GuidId) " +
                $" VALUES (@ClientId,@StudentMovementId,@GuidId) ";

            RunExecute(sql, studentMovementResponses);
            return true;
        }
        catch (Exception ex)
        {
            // Same missing-column handling as the bulk sync inserts: UpdateScriptRun is called,
            // the error logged and false returned, which makes the announcement caller stop with
            // an error message.
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Async counterpart of AddBulkStudentMovementResponse with the same column list and error
    /// handling.
    /// </summary>
    public async Task<bool> AddBulkStudentMovementResponseAsync(List<StudentMovementResponse> studentMovementResponses)
    {
        try
        {
            string sql = $@" INSERT INTO StudentMovementResponses (ClientId,StudentMovementId,GuidId) " +
                $" VALUES (@ClientId,@StudentMovementId,@GuidId) ";

            await RunExecuteAsync(sql, studentMovementResponses);
            return true;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name"))
            {
                UpdateScriptRun();
            }
            Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Returns every client of the given type; "Sınıf" is the type used for announcement targets.
    /// </summary>
    public IEnumerable<Client> FindByClientType(string clientType)
    {
        string sql = "select * from Clients where ClientType = @clientType";
        return RunQuery<Client>(sql, new { clientType });
    }

    public async Task<IEnumerable<Client>> FindByClientTypeAsync(string clientType)
    {
        string sql = "select * from Clients where ClientType = @clientType";
        return await RunQueryAsync<Client>(sql, new { clientType });
    }

    /// <summary>
    /// Inserts the movement and, in the same command, reads the new row back by
    /// last_insert_rowid(), so the result carries the generated Id and any column defaults.
    /// Transferred and WebcamImageUrl come from the passed object. Returns null after logging when
    /// the insert or the read fails.
    /// </summary>
    public StudentMovement? StudentMovementAdd(StudentMovement? data)
    {
        try
        {
            string sql = @" INSERT INTO StudentMovements ( StudentId, ParentId, ParentType, ClassroomId, StudentImageUrl, StudentSoundUrl, 
                 ParentImageUrl, CreateDate, MovementType, MovementSelect, ParentFullName, StudentFullName, ClassroomName, ReaderType, AccessNumber, GuidId, WebcamImageUrl, Transferred) 
                 VALUES (@StudentId, @ParentId, @ParentType, @ClassroomId, @StudentImageUrl, @StudentSoundUrl, 
                  @ParentImageUrl, @CreateDate, @MovementType, @MovementSelect, @ParentFullName, @StudentFullName, 
                  @ClassroomName, @ReaderType, @AccessNumber, @GuidId, @WebcamImageUrl, @Transferred); 
                 SELECT * FROM StudentMovements WHERE Id = last_insert_rowid(); ";

            return QueryFirstOrDefault<StudentMovement>(sql, data);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "StudentMovement eklenirken hata oluştu");
            return null;
        }
    }
    /// <summary>
    /// Async counterpart of StudentMovementAdd with the same insert, read-back and null-on-failure
    /// behavior.
    /// </summary>
    public async Task<StudentMovement?> StudentMovementAddAsync(StudentMovement? data)
    {
        try
        {
            string sql = @" INSERT INTO StudentMovements ( StudentId, ParentId, ParentType, ClassroomId, StudentImageUrl, StudentSoundUrl, 
                 ParentImageUrl, CreateDate, MovementType, MovementSelect, ParentFullName, StudentFullName, ClassroomName, ReaderType, AccessNumber, GuidId, WebcamImageUrl, Transferred) 
                 VALUES (@StudentId, @ParentId, @ParentType, @ClassroomId, @StudentImageUrl, @StudentSoundUrl, 
                  @ParentImageUrl, @CreateDate, @MovementType, @MovementSelect, @ParentFullName, @StudentFullName, 
                  @ClassroomName, @ReaderType, @AccessNumber, @GuidId, @WebcamImageUrl, @Transferred); 
                 SELECT * FROM StudentMovements WHERE Id = last_insert_rowid(); ";

            return await QueryFirstOrDefaultAsync<StudentMovement>(sql, data);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "StudentMovement eklenirken hata oluştu");
            return null;
        }
    }

    /// <summary>
    /// Returns every time window for one classroom regardless of day; day and time filtering
    /// happens in AddStudentAnnouncement.
    /// </summary>
    public ICollection<ClassroomAnnouncementTimeInterval> ClassroomAnnouncementTimeIntervalList(int classroomId)
    {
        string sql = "SELECT * FROM ClassroomAnnouncementTimeIntervals WHERE ClassroomId = @ClassroomId";
        return RunQuery<ClassroomAnnouncementTimeInterval>(sql, new { ClassroomId = classroomId }).ToList();

    }
    /// <summary>
    /// Async counterpart of ClassroomAnnouncementTimeIntervalList, materialized into a list after
    /// the await.
    /// </summary>
    public async Task<ICollection<ClassroomAnnouncementTimeInterval>> ClassroomAnnouncementTimeIntervalListAsync(int classroomId)
    {
        string sql = "SELECT * FROM ClassroomAnnouncementTimeIntervals WHERE ClassroomId = @ClassroomId";
        return (await RunQueryAsync<ClassroomAnnouncementTimeInterval>(sql, new { ClassroomId = classroomId })).ToList();
    }

    /// <summary>
    /// Loads the student-parent row as a StudentMovement. When AnnouncementClass is 1 the query
    /// returns the classroom id negated, which marks it for the time-based lookup in
    /// GetAnnouncmentClass; a stored id of 0 also passes the &lt; 1 test. Example: ClassroomId 7
    /// with AnnouncementClass 1 comes back as -7.
    /// </summary>
    public async Task<StudentMovement?> StudentParentMatchByIdAsync(int studentParentId)
    {
        // CURRENT_TIMESTAMP is SQLite's UTC time; the callers shown overwrite CreateDate with
        // local time.
        string sql = " SELECT ad.ParentId, ad.StudentId, (ad.ParentNameSurname) AS ParentFullName, " +
                " (ad.StudentNameSurname) AS StudentFullName, " +
                " CASE  WHEN ad.AnnouncementClass = 1 THEN (ad.ClassroomId* -1) ELSE ad.ClassroomId END AS ClassroomId,  ad.ClassroomName, ad.ParentType, " +
                " CURRENT_TIMESTAMP AS CreateDate, ad.ParentImageUrl, ad.StudentImageUrl, ad.StudentSoundUrl,ad.studentParentId " +
                " FROM AnnouncemetDatas ad where ad.studentParentId = @studentParentId; ";


        var data = await QueryFirstOrDefaultAsync<StudentMovement>(sql, new { studentParentId = studentParentId });

        if (data != null)
        {
            if (data.ClassroomId < 1)
            {
                // Example: -7 becomes the classroom whose StudentAnnouncementClass window covers
                // the current time, say 12, or 7 again when no window does.
                int announcmentClass = await GetAnnouncmentClass(data.StudentId, data.ClassroomId);
                data.ClassroomId = announcmentClass;
            }

        }
        return data;

    }
    //anons sınıfını  saate baka bulur
    private async Task<int> GetAnnouncmentClass(int studentId, int classroomId)
    {
        // Şu anki saat
        TimeSpan now = DateTime.Now.TimeOfDay;

        // SQL sorgusu
        string sql = @" SELECT ClassroomId FROM StudentAnnouncementClass WHERE StudentId = @StudentId AND StartTime <= @Now AND EndTime >= @Now";

        // Sorgu çalıştırma
        int classroomAnnouncmentId = await QueryFirstOrDefaultAsync<int>(sql, new { StudentId = studentId, Now = now });

        // A positive hit wins; otherwise negating restores the original id, so -7 gives 7 and 0
        // stays 0. A default int read gives 0 when no row matches, which falls into the second
        // case.
        return classroomAnnouncmentId > 0 ? classroomAnnouncmentId : classroomId * -1;
    }

    /// <summary>
    /// Lists one client's responses in a date range, limited to one half of the day: before 12:45
    /// only responses whose ProcessDate time is earlier than 12:45, from 12:45 on only those at or
    /// after it. Example: at 10:00 a 09:30 response is listed and a 13:00 one is not; at 14:00 it
    /// is the other way round.
    /// </summary>
    public ICollection<ReceivedAnnouncementClient> AnnouncementList(int clientId, DateTime startDate, DateTime endDate)
    {
        TimeSpan referenceTime = new TimeSpan(12, 45, 0);
        TimeSpan now = DateTime.Now.TimeOfDay;

        // The comparison operator is chosen in C# and spliced into the SQL text; every value still
        // goes in as a parameter.
        string sql = " SELECT sm.Id, sm.ParentId, sm.StudentId, " +
            " sm.ParentFullName, sm.StudentFullName, sm.ClassroomId, sm.ClassroomName, sm.ParentType, sm.ParentImageUrl, sm.StudentImageUrl, sm.StudentSoundUrl, " +
            " smr.AnnouncementDate, smr.ForverdedDate, smr.ProcessDate " +
            " FROM StudentMovementResponses smr" +
            " INNER JOIN StudentMovements sm ON smr.StudentMovementId = sm.Id " +
            " WHERE smr.ClientId = @ClientId AND smr.ProcessDate >= @StartDate AND smr.ProcessDate <= @EndDate " +
            " AND time(smr.ProcessDate) " + (now < referenceTime ? "< " : ">= ") + "@ReferenceTime";

        return RunQuery<ReceivedAnnouncementClient>(sql, new { ClientId = clientId, StartDate = startDate, EndDate = endDate, ReferenceTime = referenceTime }).ToList();
    }
    /// <summary>
    /// Same filter as FindByClientType("Sınıf"), materialized into a list.
    /// </summary>
    public IEnumerable<Client> GetClientList()
    {
        string sql = "select * from Clients where ClientType ='Sınıf' ";
        return RunQuery<Client>(sql).ToList();

    }


    /// <summary>
    /// Looks up a movement by its GuidId text; returns the first match or the default.
    /// </summary>
    public StudentMovement? FindStudentMovements(string guidId)
    {
        string sql = "select * from StudentMovements where GuidId = @guidId";
        return QueryFirstOrDefault<StudentMovement>(sql, new { guidId });
    }

    /// <summary>
    /// Attaches a webcam image URL to every movement with that GuidId; nothing changes when the id
    /// is unknown.
    /// </summary>
    public void UpdateStudentMovementWebcamUrl(Guid guidId, string webcamImageUrl)
    {
        string sql = "update StudentMovements set WebcamImageUrl = @webcamImageUrl where GuidId = @guidId";
        RunExecute(sql, new { guidId, webcamImageUrl });
    }

    /// <summary>
    /// Stamps ForverdedDate with local time on one client's response for this movement and clears
    /// Transferred, so StudentMovementResponsesNotSenkron returns the row again.
    /// </summary>
    internal void AnnouncementIsForverded(int clientId, Guid guidId)
    {
        string sql = "update StudentMovementResponses set ForverdedDate = @ForverdedDate , Transferred=0 where GuidId = @GuidId and ClientId = @ClientId";
        RunExecute(sql, new { ForverdedDate = DateTime.Now, GuidId = guidId, ClientId = clientId });
    }

    /// <summary>
    /// Same as AnnouncementIsForverded but stamps AnnouncementDate.
    /// </summary>
    internal void AnnouncementIsSuccess(int clientId, Guid guidId)
    {
        string sql = "update StudentMovementResponses set AnnouncementDate = @AnnouncementDate, Transferred=0 where GuidId = @GuidId and ClientId = @ClientId";
        RunExecute(sql, new { AnnouncementDate = DateTime.Now, GuidId = guidId, ClientId = clientId });
    }

    /// <summary>
    /// Returns a client's responses from the last lastMinute minutes that still lack an
    /// announcement or a forward stamp; a row leaves this list only once both dates are set.
    /// Example: lastMinute 5 builds the modifier '-5 minutes', counted back from SQLite's local
    /// time. If no client has the user name, the subquery yields NULL and no rows match.
    /// </summary>
    internal IEnumerable<ReceivedAnnouncement> NoAnnouncementResponseListByUsername(string username, int lastMinute)
    {
        // The join here uses GuidId, which ties each response to the movement that shares its
        // GuidId.
        string sql = @" SELECT smr.Id, sm.StudentId, sm.ParentId, sm.ParentType, sm.ClassroomId, sm.StudentImageUrl, sm.StudentSoundUrl, 
                        sm.ParentImageUrl, sm.MovementType, sm.ParentFullName, sm.StudentFullName, sm.ClassroomName, smr.ProcessDate, 
                        smr.ForverdedDate, smr.AnnouncementDate, smr.GuidId FROM StudentMovementResponses smr 
                        INNER JOIN StudentMovements sm ON smr.GuidId = sm.GuidId 
                        WHERE smr.ClientId = (SELECT Id FROM Clients WHERE UserName = @Username) 
                        AND smr.ProcessDate >= datetime('now', 'localtime', '-' || @LastMinute || ' minutes') 
                        AND (smr.AnnouncementDate IS NULL OR smr.ForverdedDate IS NULL) ";

        return RunQuery<ReceivedAnnouncement>(sql, new { Username = username, LastMinute = lastMinute });
    }

    /// <summary>
    /// Hides the base member with new and forwards the call to the base implementation unchanged.
    /// </summary>
    public new bool DatabaseExit()
    {
        return base.DatabaseExit();
    }
    /// <summary>
    /// Runs the given script text as a single command with no parameters; failures are rethrown to
    /// the caller.
    /// </summary>
    public void CreateDatabase(string scriptContent)
    {
        try
        {
            RunExecute(scriptContent,null);
        }
        catch (Exception )
        {
            throw;
        }
    }


}
