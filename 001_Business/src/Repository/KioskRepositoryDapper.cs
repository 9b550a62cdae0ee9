/*
 * Keeps a local SQL Server copy of reference data and records card and password reads for a kiosk.
 * The Sync*Local methods replace whole tables by deleting every row and bulk inserting the
 * incoming list, most of them under IDENTITY_INSERT so that local ids equal the incoming ones. A
 * read is looked up first in AnnouncemetDatas by card number or password and then in Personnels. A
 * student match goes through AddStudentAnnouncement, which checks the classroom's time windows,
 * stores a StudentMovements row and then one StudentMovementResponses row per matching classroom
 * client; responses carry the new movement's Id and GuidId, so that order is required. Stamping a
 * response as announced or forwarded resets Transferred to 0, and the *NotSenkron and
 * *SendedUpdate pairs read unsent rows and then mark them sent.
 */
using Business.Core;
using Business.Models;
using Business.Models.Dto;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Transactions;

namespace Business.Repository;

/// <summary>
/// Every query and command goes through the inherited RunQuery, RunExecute, QueryFirstOrDefault and
/// their async forms, together with UpdateScriptRun and AppSettingLocal from the base. The class
/// declares no fields, so all state shared between its methods lives in the database tables.
/// </summary>
public class KioskRepositoryDapper : BaseRepository
{

    #region Reader
    /// <summary>
    /// Returns every ReaderDevices row, copied into a list with ToList before the method returns.
    /// </summary>
    public List<ReaderDevice> GetReaders()
    {
        string sql = "select * from ReaderDevices";
        return RunQuery<ReaderDevice>(sql).ToList();
    }
    #endregion

    #region AnnouncementData
    /// <summary>
    /// Reads all AppReports rows with the synchronous RunQuery, so the returned Task is already
    /// complete. The catch rethrows the same exception, so a query error reaches the caller
    /// unchanged.
    /// </summary>
    public async Task<List<AppReport>> GetSyncReport()
    {
        try
        {
            string query = "select * from AppReports";
            return RunQuery<AppReport>(query).ToList();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns every AnnouncemetDatas row. The card, password and student-parent lookups further
    /// down read the same rows.
    /// </summary>
    public IEnumerable<AnnouncemetStudentData> GetAnnouncemetDatas()
    {
        string query = "select * from AnnouncemetDatas";
        return RunQuery<AnnouncemetStudentData>(query).ToList();
    }

    /// <summary>
    /// Replaces AnnouncemetDatas with serverStudents. It deletes everything, then inserts, and
    /// inserts once more if the first attempt returns false. An exception from the delete lands in
    /// the catch and yields false before any insert runs. The delete is not undone when both insert
    /// attempts fail.
    /// </summary>
    public bool SyncAnnouncmentLocal(List<SyncStudentDto> serverStudents)
    {
        try
        {
            bool succes = false;
            AnnouncementDataDeleteAll();
            succes = BulkInsertStudentAsync(serverStudents);
            // After an invalid-column error, BulkInsertStudentAsync has already called
            // UpdateScriptRun, so this second attempt runs after that call. Its result is returned
            // as is.
            if (!succes) { succes = BulkInsertStudentAsync(serverStudents); }
            return succes;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Passes the whole list as the parameter object, and each item supplies the @-named values
    /// from its properties of the same name. Success means RunExecute reported more than zero
    /// affected rows, so a count of zero also gives false. There is no IDENTITY_INSERT here.
    /// StudentParentId is the column that StudentParentMatchByIdAsync filters on later.
    /// </summary>
    public bool BulkInsertStudentAsync(List<SyncStudentDto> data)
    {
        try
        {
            string sql = "insert into AnnouncemetDatas (StudentId, ClassroomId, ClassroomName, StudentImageUrl, StudentSoundUrl, AnnouncementClass, StudentNameSurname, ParentId, ParentNameSurname, ParentMobilePhone, ParentImageUrl, ParentIsActive, ParentType, SendSms, IsParent, CardNumber, Password, StudentParentId) values ( @StudentId, @ClassroomId, @ClassroomName, @StudentImageUrl, @StudentSoundUrl, @AnnouncementClass, @StudentNameSurname, @ParentId, @ParentNameSurname, @ParentMobilePhone, @ParentImageUrl, @ParentIsActive, @ParentType, @SendSms, @IsParent, @CardNumber, @Password, @StudentParentId)";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            // Either of the two invalid-column-name texts triggers UpdateScriptRun before the
            // error is logged and false is returned. Any other exception is only logged.
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Unfiltered delete of every row. Its exceptions are not caught here, so they reach
    /// SyncAnnouncmentLocal's catch.
    /// </summary>
    public void AnnouncementDataDeleteAll()
    {
        string sql = "delete from AnnouncemetDatas";
        RunExecute(sql);
    }

    /// <summary>
    /// Inserts one report row and returns true. Any exception is swallowed and becomes false
    /// without being logged.
    /// </summary>
    public bool InsertSyncReportTime(AppReport item)
    {
        try
        {
            string sql = "insert into AppReports (ReportName, ReportValue, UpdateTime) values (@ReportName, @ReportValue, @UpdateTime)";
            RunExecute(sql, item);
            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Updates the row whose ReportName matches. A name with no row updates nothing and still
    /// returns true, so a null from FindSyncReport is the way to tell that InsertSyncReportTime is
    /// needed instead. Exceptions become false without logging.
    /// </summary>
    public bool UpdateSyncReportTime(AppReport report)
    {
        try
        {
            string sql = "UPDATE AppReports SET ReportValue = @ReportValue, UpdateTime = @UpdateTime WHERE ReportName = @ReportName";
            RunExecute(sql, report);
            return true;
        }
        catch (Exception ex)
        {

            return false;
        }
    }

    public AppReport FindSyncReport(string reportName)
    {

        string query = "select * from AppReports where ReportName = @reportName";
        AppReport result = QueryFirstOrDefault<AppReport>(query, new { reportName });
        return result;
    }
    #endregion


    #region Classroom


    /// <summary>
    /// The same delete-then-insert pattern for Classrooms, with a single retry.
    /// BulkInsertClassroomAsync contains no await, so the whole method completes synchronously.
    /// Classroom ids are referenced by clients' ClassroomIds strings and by StudentMovements rows.
    /// </summary>
    public async Task<bool> SyncClassroomLocal(List<Classroom> data)
    {
        try
        {
            bool succes = false;
            AnnouncementDataClassroomAll();
            succes = await BulkInsertClassroomAsync(data);
            if (!succes) { succes = await BulkInsertClassroomAsync(data); }
            return succes;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// Deletes every Classrooms row with no filter. SyncClassroomLocal calls it before inserting.
    /// </summary>
    public void AnnouncementDataClassroomAll()
    {
        string sql = "delete from Classrooms";
        RunExecute(sql);
    }

    public async Task<bool> BulkInsertClassroomAsync(List<Classroom> data)
    {
        try
        {
            // IDENTITY_INSERT ON lets the statement write explicit Id values into the identity
            // column, so local classroom ids equal the incoming ones. It is switched OFF in the
            // same batch because SQL Server allows it on only one table per session at a time.
            string sql = "SET IDENTITY_INSERT Classrooms ON insert into Classrooms (Id, Name) values (@Id, @Name) SET IDENTITY_INSERT Classrooms OFF";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    #endregion


    #region AppSetting

    /// <summary>
    /// Same delete-then-insert pattern for AppSettings. A failed delete fails the sync before any
    /// insert runs.
    /// </summary>
    public bool SyncAppSettingLocal(List<AppSetting> data)
    {
        try
        {
            bool succes = false;
            AppSettingDataClassroomAll();
            succes = BulkInsertAppSettingAsync(data);
            // A false from the first insert, including one returned after UpdateScriptRun ran,
            // triggers exactly one more attempt.
            if (!succes) { succes = BulkInsertAppSettingAsync(data); }
            return succes;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    public bool BulkInsertAppSettingAsync(List<AppSetting> data)
    {
        try
        {
            // Explicit Ids are kept through IDENTITY_INSERT. SetKey, SetValue and IsActive are
            // copied from each item unchanged.
            string sql = @"SET IDENTITY_INSERT AppSettings ON

                    INSERT INTO AppSettings (Id, SetKey, SetValue, IsActive) 
                                  VALUES (@Id, @SetKey, @SetValue, @IsActive)

                    SET IDENTITY_INSERT AppSettings OFF";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    public void AppSettingDataClassroomAll()
    {
        try
        {
            string sql = "delete from AppSettings";
            RunExecute(sql);
        }
        catch (Exception ex)
        {
            throw;
        }

    }


    #endregion


    #region ClassroomAnnouncementTimeInterval

    /// <summary>
    /// Replaces the per-classroom windows that AddStudentAnnouncement checks before announcing.
    /// Between the delete and a successful insert, that check finds no rows for any classroom, and
    /// an empty result lets every announcement through.
    /// </summary>
    public bool SyncAnnouncementTimeIntervalLocal(List<ClassroomAnnouncementTimeInterval> data)
    {
        try
        {
            bool succes = false;
            ClassroomAnnouncementTimeIntervalDeleteAll();
            succes = BulkInsertAnnouncementTimeIntervalAsync(data);
            if (!succes) { succes = BulkInsertAnnouncementTimeIntervalAsync(data); }
            return succes;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    public void ClassroomAnnouncementTimeIntervalDeleteAll()
    {
        string sql = "delete from ClassroomAnnouncementTimeIntervals";
        RunExecute(sql);
    }

    public bool BulkInsertAnnouncementTimeIntervalAsync(List<ClassroomAnnouncementTimeInterval> data)
    {
        try
        {
            // Ids are kept via IDENTITY_INSERT. DayName, StartTime and EndTime are stored as given
            // and are later compared with "TümHafta" or the English DayOfWeek name, and with the
            // current time of day.
            string sql = "SET IDENTITY_INSERT ClassroomAnnouncementTimeIntervals ON\r\n                    INSERT INTO ClassroomAnnouncementTimeIntervals (Id, DayName, StartTime, EndTime, ClassroomId, EndDate, IsActive, GroupName) \r\n                                  VALUES (@Id, @DayName, @StartTime, @EndTime, @ClassroomId, @EndDate, @IsActive, @GroupName)\r\n                    SET IDENTITY_INSERT ClassroomAnnouncementTimeIntervals OFF";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }
    #endregion

    #region Client
    /// <summary>
    /// Replaces the Clients table. AddStudentAnnouncement reads it to choose target clients, and
    /// StudentMovementResponses stores Client Ids, so keeping the incoming ids lets existing
    /// response rows keep pointing at the same clients.
    /// </summary>
    public bool SyncClientLocal(List<Client> data)
    {
        try
        {
            bool succes = false;
            ClientDeleteAll();
            succes = BulkInsertClientAsync(data);
            if (!succes) { succes = BulkInsertClientAsync(data); }
            return succes;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    public bool BulkInsertClientAsync(List<Client> data)
    {
        try
        {
            // ClassroomIds is stored as one comma-separated string. AddStudentAnnouncement splits
            // that string to match a movement's classroom.
            string sql = "SET IDENTITY_INSERT Clients ON\r\n                    INSERT INTO Clients (Id, ClientType, ClassroomIds, LocationDescription, DisplayName, SettingJson, UserName, Password, IsMapped, IsPasswordRequired, IsBanned) \r\n                                  VALUES (@Id, @ClientType, @ClassroomIds, @LocationDescription, @DisplayName, @SettingJson, @UserName, @Password, @IsMapped, @IsPasswordRequired, @IsBanned)\r\n                    SET IDENTITY_INSERT Clients OFF";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }


    public void ClientDeleteAll()
    {
        string sql = "delete from Clients";
        RunExecute(sql);
    }

    #endregion

    #region Personnel
    /// <summary>
    /// Replaces Personnels. FindPersonnelByCardNo matches reads against AccessNumber, so a read
    /// that arrives between the delete and the insert finds no personnel.
    /// </summary>
    public bool SyncPersonnelLocal(List<Personnel> data)
    {
        try
        {
            bool succes = false;
            PersonnelDeleteAll();
            succes = BulkInsertPersonnelAsync(data);
            if (!succes) { succes = BulkInsertPersonnelAsync(data); }
            return succes;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    public bool BulkInsertPersonnelAsync(List<Personnel> data)
    {
        try
        {
            // Personnel Ids are written explicitly, so the incoming ids are kept and
            // StaffMovements.PersonnelId values go on matching the same Ids after a resync.
            string sql = "SET IDENTITY_INSERT Personnels ON\r\n                    INSERT INTO Personnels (Id, Name, Surname, MobilePhone, ImageUrl,  IsActive, AccessNumber) \r\n                                  VALUES (@Id, @Name, @Surname, @MobilePhone, @ImageUrl, @IsActive,  @AccessNumber)\r\n                    SET IDENTITY_INSERT Personnels OFF";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    public void PersonnelDeleteAll()
    {
        string sql = "delete from Personnels";
        RunExecute(sql);
    }
    #endregion

    #region StudentAnnouncementClass

    /// <summary>
    /// Replaces StudentAnnouncementClasses with rows that carry explicit Id values. Each row has
    /// the student and parent columns of AnnouncemetDatas except StudentParentId.
    /// </summary>
    public bool SyncStudentAnnouncementClassLocal(List<StudentAnnouncementClass> data)
    {
        try
        {
            bool succes = false;
            StudentAnnouncementClassDeleteAll();
            succes = BulkInsertStudentAnnouncementClassAsync(data);
            if (!succes) { succes = BulkInsertStudentAnnouncementClassAsync(data); }
            return succes;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error("Error SyncStudent : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    public bool BulkInsertStudentAnnouncementClassAsync(List<StudentAnnouncementClass> data)
    {
        try
        {
            string sql = "SET IDENTITY_INSERT StudentAnnouncementClasses ON\r\n                    INSERT INTO StudentAnnouncementClasses (Id, StudentId, ClassroomId, ClassroomName, StudentImageUrl, StudentSoundUrl, AnnouncementClass, StudentNameSurname, ParentId, ParentNameSurname, ParentMobilePhone, ParentImageUrl, ParentIsActive, ParentType, SendSms, IsParent, CardNumber, Password) \r\n                                  VALUES (@Id, @StudentId, @ClassroomId, @ClassroomName, @StudentImageUrl, @StudentSoundUrl, @AnnouncementClass, @StudentNameSurname, @ParentId, @ParentNameSurname, @ParentMobilePhone, @ParentImageUrl, @ParentIsActive, @ParentType, @SendSms, @IsParent, @CardNumber, @Password)\r\n                    SET IDENTITY_INSERT StudentAnnouncementClasses OFF";
            return RunExecute(sql, data) > 0;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    public void StudentAnnouncementClassDeleteAll()
    {
        string sql = "delete from StudentAnnouncementClasses";
        RunExecute(sql);
    }
    #endregion


    #region StudentMovements Sync


    /// <summary>
    /// Returns movements with Transferred = 0. There is no await inside, so the Task is already
    /// complete when it is returned.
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
            string sql = "update StudentMovements set Transferred = 1 where Id in @ids";
            RunExecute(sql, new { ids });
            return true;
        }
        catch (Exception ex)
        {

            return false;
        }

    }


    /// <summary>
    /// Response rows with Transferred = 0. AnnouncementIsForverded and AnnouncementIsSuccess put
    /// rows back into this set by resetting Transferred to 0.
    /// </summary>
    public async Task<IEnumerable<StudentMovementResponse>> StudentMovementResponsesNotSenkron()
    {
        string sql = "select * from StudentMovementResponses where Transferred = 0";
        return RunQuery<StudentMovementResponse>(sql).ToList();
    }

    /// <summary>
    /// Marks the given response ids as sent, using the same list-expansion form. Exceptions become
    /// false without logging.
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


    #endregion


    #region CardNumber
    /// <summary>
    /// Resolves a read to a typed payload without writing anything. "Kart" looks the value up as
    /// CardNumber and "Şifre" as Password, both in AnnouncemetDatas. If neither produced a row,
    /// including when readType is any other string, the same value is tried as a personnel
    /// AccessNumber. A miss everywhere leaves Payload null, with DataType still set to the student
    /// type when readType was one of the two known values.
    /// </summary>
    public async Task<ReadedData> FindCardNumberManagerV2(string cardNo, string readType)
    {
        ReadedData result = new ReadedData();
        if (readType == "Kart")
        {
            result.DataType = ReadedData.DataTypeStudent;
            result.Payload = await FindCardNoAsync(cardNo);
        }
        else if (readType == "Şifre")
        {
            result.DataType = ReadedData.DataTypeStudent;
            result.Payload = await FindPasswordAsync(cardNo);
        }


        // The personnel fallback also runs after a password read, so a typed code that equals some
        // AccessNumber matches that person.
        if (result.Payload == null)
        {
            Personnel anyPersonnel = await FindPersonnelByCardNo(cardNo);

            if (anyPersonnel is not null)
            {
                result.Payload = anyPersonnel;
                result.DataType = ReadedData.DataTypePersonnel;
                return result;
            }
        }

        return result;
    }
    /// <summary>
    /// Unlike FindCardNumberManagerV2, this version writes rows. A student match goes through
    /// AddStudentAnnouncement with movement type "Giriş" and selection on. A personnel match gets a
    /// StaffMovements row and Success true. Exceptions from the lookups and from the staff insert
    /// are not caught here.
    /// </summary>
    public async Task<ResultDtoV2> FindCardNumberManager(string cardNo, string readType)
    {
        ResultDtoV2 result = new ResultDtoV2();
        AnnouncemetStudentData anyStudent = new AnnouncemetStudentData();
        if (readType == "Kart")
        {
            anyStudent = await FindCardNoAsync(cardNo);
        }
        else if (readType == "Şifre")
        {
            anyStudent = await FindPasswordAsync(cardNo);
        }

        if (anyStudent != null)
        {
            // StudentParentId is the key that StudentParentMatchByIdAsync filters on. readType and
            // cardNo become the movement's ReaderType and AccessNumber.
            result = await AddStudentAnnouncement(
                    anyStudent.StudentParentId,
                    "Giriş",
                    true,
                    readType,
                    cardNo
                    );

        }
        else
        {
            Personnel anyPersonnel = await FindPersonnelByCardNo(cardNo);

            if (anyPersonnel is not null)
            {
                // The staff row is written before Success is set. An exception from this insert
                // propagates to the caller, and no result is returned.
                StaffMovementAddPersonnel(anyPersonnel);
                result.Payload = anyPersonnel;
                result.Success = true;
                return result;
            }

            // Reached only when no student and no personnel matched. Success stays at its default
            // and Payload is left unset.
            result.Message = cardNo + " - Kart numarası bulunamadı";

        }

        return result;

    }

    /// <summary>
    /// Records one personnel event with MovementType "Giriş" and the local clock time. CardNumber
    /// is taken from the personnel's stored AccessNumber, which equals the value read, because
    /// FindPersonnelByCardNo matched on it.
    /// </summary>
    public void StaffMovementAddPersonnel(Personnel anyPersonnel)
    {
        string sql = @"
            INSERT INTO StaffMovements
            (
                PersonnelId,
                MovementType,
                MovementTime,
                CardNumber
            )
            VALUES
            (
                @PersonnelId,
                @MovementType,
                @MovementTime,
                @CardNumber
            )";
        var parameters = new
        {
            PersonnelId = anyPersonnel.Id,
            MovementType = "Giriş",
            MovementTime = DateTime.Now,
            CardNumber = anyPersonnel.AccessNumber
        };
        RunExecute(sql, parameters);


    }

    /// <summary>
    /// Exact match on AccessNumber, returning the first row or null. Both card managers use it as
    /// the fallback when no student row matched.
    /// </summary>
    public async Task<Personnel> FindPersonnelByCardNo(string cardNo)
    {
        string sql = "SELECT * FROM Personnels WHERE AccessNumber = @AccessNumber";
        var parameters = new { AccessNumber = cardNo };
        return await QueryFirstOrDefaultAsync<Personnel>(sql, parameters);
    }


    /// <summary>
    /// Looks the read value up in the Password column and returns the first matching row or null.
    /// The query has no ORDER BY, so duplicate passwords resolve to whichever row SQL Server
    /// returns first.
    /// </summary>
    public async Task<AnnouncemetStudentData> FindPasswordAsync(string cardNo)
    {
        string sql = "select * from AnnouncemetDatas where Password = @cardNo";
        AnnouncemetStudentData result = await QueryFirstOrDefaultAsync<AnnouncemetStudentData>(sql, new { cardNo });
        return result;
    }

    /// <summary>
    /// The same lookup against the CardNumber column, with the same first-row-or-null result.
    /// </summary>
    public async Task<AnnouncemetStudentData> FindCardNoAsync(string cardNo)
    {
        string sql = "select * from AnnouncemetDatas where CardNumber = @cardNo";
        AnnouncemetStudentData result = await QueryFirstOrDefaultAsync<AnnouncemetStudentData>(sql, new { cardNo });
        return result;
    }
    #endregion





    #region StudentMovement

    /// <summary>
    /// Turns a student-parent match into a stored movement and, when isSelected is true, an
    /// announcement for classroom clients. It loads the match, stamps the call's values on it,
    /// checks the classroom's windows, inserts the StudentMovements row, then inserts one response
    /// per matching client and builds the StudentAnnouncementDto payload. Success is true only when
    /// responses were written, or when isSelected is false and the movement was stored.
    /// </summary>
    public async Task<ResultDtoV2> AddStudentAnnouncement(int studentParentMatchId,
                                    string movementType, bool isSelected, string type = "Kart",
                                    string cardNo = "", string UUID = "", string tempImageId = "")
    {
        var resultDto = new ResultDtoV2();
        try
        {

            var data = await StudentParentMatchByIdAsync(studentParentMatchId);
            if (data != null)
            {
                // Logs the loaded match, serialized as JSON and prefixed with the UUID, before any
                // field is overwritten, so the log shows the values as they were read.
                Serilog.Log.ForContext("AppInfo", true).Information(UUID + " - Alan kişi data: " + Newtonsoft.Json.JsonConvert.SerializeObject(data) + " - announcementServices.AddStudentAnnouncement ", "api/Anons/AddStudentAnnouncement", UUID);
                data.MovementType = movementType;
                data.MovementSelect = isSelected;
                data.ReaderType = type;
                data.AccessNumber = cardNo;
                data.CreateDate = DateTime.Now;
                // A fresh GuidId is created for each call. The response rows copy it, and
                // AnnouncementIsSuccess, AnnouncementIsForverded and
                // UpdateStudentMovementWebcamUrl find rows by it.
                data.GuidId = Guid.NewGuid();

                if (data.MovementSelect == true)
                {

                    // With no rows for the classroom, the flag stays true. Otherwise every item
                    // that does not break sets it false, so it ends true only if some item's
                    // DayName is "TümHafta" or today's English DayOfWeek name and StartTime <= now
                    // <= EndTime. Example: windows Monday 08:00-09:00 and TümHafta 15:00-16:00, at
                    // Monday 15:30. The first item sets false, and the second breaks with true.
                    var results = ClassroomAnnouncementTimeIntervalList(data.ClassroomId);
                    bool anonsSaatiAktif = true;
                    if (results is not null && results.Any())
                    {
                        foreach (var item in results)
                        {
                            if (item.DayName == "TümHafta")
                            {

                                if (item.StartTime <= DateTime.Now.TimeOfDay)
                                    if (item.EndTime >= DateTime.Now.TimeOfDay)
                                    {
                                        anonsSaatiAktif = true;
                                        break;
                                    }
                                anonsSaatiAktif = false;
                                resultDto.Message = "*" + data.StudentFullName + ", anons saati dışında işlem yapılamaz !";

                            }
                            else if (item.DayName == DateTime.Now.DayOfWeek.ToString())
                            {
                                if (item.StartTime <= DateTime.Now.TimeOfDay)
                                    if (item.EndTime >= DateTime.Now.TimeOfDay)
                                    {
                                        anonsSaatiAktif = true;
                                        break;
                                    }
                                anonsSaatiAktif = false;
                                resultDto.Message = "*" + data.StudentFullName + ", anons saati dışında işlem yapılamaz !";
                            }

                            // Runs for an item of another day, and for an item whose day matched
                            // but whose times did not. In both cases the flag is false and the
                            // message is set, until a later matching item breaks with true.
                            anonsSaatiAktif = false;
                            resultDto.Message = "*" + data.StudentFullName + ", anons saati dışında işlem yapılamaz !";
                        }
                    }
                    // A blocked announcement returns before anything is written, with Success
                    // unset and a message naming the student.
                    if (!anonsSaatiAktif)
                        return resultDto;

                    // From here on, data is the database's copy of the row. Its Id is the value
                    // that every response row's StudentMovementId points to.
                    data = StudentMovementAdd(data);
                    // Only clients whose ClientType is exactly "Sınıf" can receive announcements.
                    var clients = FindByClientType("Sınıf");

                    if (clients is not null && clients.Any())
                    {
                        List<StudentMovementResponse> studentMovementResponses = new List<StudentMovementResponse>();
                        // ClassroomIds is split on commas, and each piece is compared as text with
                        // the classroom id, without trimming. Example: ClassroomId 12 matches
                        // "3,12" but not "3, 12" (piece " 12") and not "312". The movement row
                        // already exists at this point, so no match leaves a stored movement with
                        // no responses.
                        var anonsGonderilecekClientlar = clients.Where(t =>
                                             t.ClassroomIds.Split(',').Where(r => r == data.ClassroomId.ToString()).Any()).ToList();

                        if (anonsGonderilecekClientlar.Any())
                        {
                            // The variable ends holding the last response created in the loop. Its
                            // in-memory ProcessDate, not a value read back from the database, goes
                            // into the payload.
                            StudentMovementResponse studentMovementResponse = new StudentMovementResponse();
                            foreach (var item in anonsGonderilecekClientlar)
                            {
                                studentMovementResponse = new StudentMovementResponse
                                {
                                    StudentMovementId = data.Id,
                                    ClientId = item.Id,
                                    GuidId = data.GuidId
                                };
                                studentMovementResponses.Add(studentMovementResponse);
                            }
                            if (studentMovementResponses.Count > 0)
                            {
                                // A failed bulk insert returns with Success unset, but the
                                // StudentMovements row stays. AddBulkStudentMovementResponse
                                // returns false only when the insert throws.
                                if (!AddBulkStudentMovementResponse(studentMovementResponses))
                                {
                                    resultDto.Message = "StudentMovementResponse eklenirken hata oluştu";
                                    return resultDto;
                                }

                                // The payload carries the movement fields, the user names of every
                                // matched client and the school code from AppSettingLocal.
                                // AnnouncementDate and ForverdedDate start as null.
                                var studentAnnouncementDto = new StudentAnnouncementDto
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
                                        GuidId = data.GuidId
                                    },
                                    ClientUserName = anonsGonderilecekClientlar.Select(t => t.UserName).ToList(),
                                    SchoolCode = AppSettingLocal.SchoolCode
                                };

                                resultDto.Success = true;
                                resultDto.Payload = studentAnnouncementDto;
                                resultDto.Message = "işlem başarılı";
                            }
                        }
                        else
                        {
                            resultDto.Success = false;
                            resultDto.Message = data.StudentFullName + ", öğrenci sınıfı ile eşleşen derslik tanımlaması yok";
                        }
                    }
                    else
                    {
                        resultDto.Success = false;
                        resultDto.Message = data.StudentFullName + ",Sisteme tanımlı derslik yok !";
                    }
                }
                else
                {
                    // Unselected reads skip the window check and the client fan-out and store only
                    // the movement row. A null result from StudentMovementAdd is the failure
                    // signal.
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
        catch (Exception ex)
        {
            // Any exception ends the call with its message and Success unset. Rows written before
            // the exception remain.
            resultDto.Message = ex.Message;
        }

        return resultDto;
    }

    /// <summary>
    /// The same flow as AddStudentAnnouncement, using the async query helpers. One addition: a
    /// non-blank tempImageId becomes the GuidId.
    /// </summary>
    public async Task<ResultDtoV2> AddStudentAnnouncementV2(int studentParentMatchId,
                                    string movementType, bool isSelected, string type = "Kart",
                                    string cardNo = "", string UUID = "", string tempImageId = "")
    {
        var resultDto = new ResultDtoV2();
        try
        {

            var data = await StudentParentMatchByIdAsync(studentParentMatchId);
            if (data != null)
            {
                Serilog.Log.ForContext("AppInfo", true).Information(UUID + " - Alan kişi data: " + Newtonsoft.Json.JsonConvert.SerializeObject(data) + " - announcementServices.AddStudentAnnouncement ", "api/Anons/AddStudentAnnouncement", UUID);
                data.MovementType = movementType;
                data.MovementSelect = isSelected;
                data.ReaderType = type;
                data.AccessNumber = cardNo;
                data.CreateDate = DateTime.Now;
                // A non-blank tempImageId must parse as a Guid. Otherwise Guid.Parse throws
                // FormatException, which the outer catch turns into the message before anything is
                // written. Because the id is reused, FindStudentMovements and
                // UpdateStudentMovementWebcamUrl can find the row by that same value.
                data.GuidId = !string.IsNullOrWhiteSpace(tempImageId) ? Guid.Parse(tempImageId) : Guid.NewGuid();

                bool anonsSaatiAktif = true;

                if (data.MovementSelect == true)
                {

                    // The same window rule as AddStudentAnnouncement. The read is allowed when
                    // there are no rows, or when some row for "TümHafta" or today's DayOfWeek name
                    // spans the current time of day.
                    var results = await ClassroomAnnouncementTimeIntervalListAsync(data.ClassroomId);

                    if (results is not null && results.Any())
                    {
                        foreach (var item in results)
                        {
                            if (item.DayName == "TümHafta")
                            {
                                if (item.StartTime <= DateTime.Now.TimeOfDay)
                                    if (item.EndTime >= DateTime.Now.TimeOfDay)
                                    {
                                        anonsSaatiAktif = true;
                                        break;
                                    }
                                anonsSaatiAktif = false;
                                resultDto.Message = "*" + data.StudentFullName + ", anons saati dışında işlem yapılamaz !";

                            }
                            else if (item.DayName == DateTime.Now.DayOfWeek.ToString())
                            {
                                if (item.StartTime <= DateTime.Now.TimeOfDay)
                                    if (item.EndTime >= DateTime.Now.TimeOfDay)
                                    {
                                        anonsSaatiAktif = true;
                                        break;
                                    }
                                anonsSaatiAktif = false;
                                resultDto.Message = "*" + data.StudentFullName + ", anons saati dışında işlem yapılamaz !";
                            }

                            anonsSaatiAktif = false;
                            resultDto.Message = "*" + data.StudentFullName + ", anons saati dışında işlem yapılamaz !";
                        }
                    }
                    if (!anonsSaatiAktif)
                        return resultDto;

                    // Inserted through the async variant. The returned row supplies the Id for the
                    // responses below.
                    data = await StudentMovementAddAsync(data);
                    var clients = await FindByClientTypeAsync("Sınıf");

                    if (clients is not null && clients.Any())
                    {
                        List<StudentMovementResponse> studentMovementResponses = new List<StudentMovementResponse>();
                        var anonsGonderilecekClientlar = clients.Where(t =>
                                             t.ClassroomIds.Split(',').Where(r => r == data.ClassroomId.ToString()).Any()).ToList();

                        if (anonsGonderilecekClientlar.Any())
                        {
                            StudentMovementResponse studentMovementResponse = new StudentMovementResponse();
                            foreach (var item in anonsGonderilecekClientlar)
                            {
                                studentMovementResponse = new StudentMovementResponse
                                {
                                    StudentMovementId = data.Id,
                                    ClientId = item.Id,
                                    GuidId = data.GuidId
                                };
                                studentMovementResponses.Add(studentMovementResponse);
                            }
                            if (studentMovementResponses.Count > 0)
                            {
                                // The awaited insert, which, like the sync version, reports false
                                // only on an exception.
                                if (!await AddBulkStudentMovementResponseAsync(studentMovementResponses))
                                {
                                    resultDto.Message = "StudentMovementResponse eklenirken hata oluştu";
                                    return resultDto;
                                }

                                var studentAnnouncementDto = new StudentAnnouncementDto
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
                                        GuidId = data.GuidId
                                    },
                                    ClientUserName = anonsGonderilecekClientlar.Select(t => t.UserName).ToList(),
                                    SchoolCode = AppSettingLocal.SchoolCode
                                };

                                resultDto.Success = true;
                                resultDto.Payload = studentAnnouncementDto;
                                resultDto.Message = "işlem başarılı";
                            }
                        }
                        else
                        {
                            resultDto.Success = false;
                            resultDto.Message = data.StudentFullName + ", öğrenci sınıfı ile eşleşen derslik tanımlaması yok";
                        }
                    }
                    else
                    {
                        resultDto.Success = false;
                        resultDto.Message = data.StudentFullName + ",Sisteme tanımlı derslik yok !";
                    }
                }
                else
                {
                    // As in AddStudentAnnouncement, an unselected read stores only the movement,
                    // carrying the GuidId chosen above.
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
        catch (Exception ex)
        {
            resultDto.Message = ex.Message;
        }

        return resultDto;
    }
    /// <summary>
    /// Inserts every response in the list, with the list as the parameter object. The return value
    /// ignores the affected row count and is true whenever no exception is thrown. On an
    /// invalid-column error UpdateScriptRun runs, but nothing here retries the insert.
    /// </summary>
    public bool AddBulkStudentMovementResponse(List<StudentMovementResponse> studentMovementResponses)
    {
        try
        {
            string sql = @"
                        INSERT INTO StudentMovementResponses (ClientId, StudentMovementId, GuidId)
                        VALUES (@ClientId, @StudentMovementId, @GuidId) ";
            RunExecute(sql, studentMovementResponses);
            return true;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    /// <summary>
    /// The async twin of AddBulkStudentMovementResponse, with the same SQL and the same error
    /// handling.
    /// </summary>
    public async Task<bool> AddBulkStudentMovementResponseAsync(List<StudentMovementResponse> studentMovementResponses)
    {
        try
        {
            string sql = @"
                        INSERT INTO StudentMovementResponses (ClientId, StudentMovementId, GuidId)
                        VALUES (@ClientId, @StudentMovementId, @GuidId) ";
            await RunExecuteAsync(sql, studentMovementResponses);
            return true;
        }
        catch (Exception ex)
        {
            if (ex.Message.Contains("Geçersiz sütun adı") || ex.Message.Contains("Invalid column name")) { UpdateScriptRun(); }
            Serilog.Log.Error("Error BulkInsertStudentAsync : {Message}\r\n{ex}", ex.Message, ex);
            return false;
        }
    }

    #endregion

    #region Client
    /// <summary>
    /// Filters Clients by the exact ClientType text and returns RunQuery's result without ToList.
    /// </summary>
    public IEnumerable<Client> FindByClientType(string clientType)
    {
        string query = "select * from Clients where ClientType = @clientType";
        IEnumerable<Client> result = RunQuery<Client>(query, new { clientType });
        return result;
    }

    public async Task<IEnumerable<Client>> FindByClientTypeAsync(string clientType)
    {
        string query = "select * from Clients where ClientType = @clientType";
        IEnumerable<Client> result = await RunQueryAsync<Client>(query, new { clientType });
        return result;
    }

    #endregion


    #region StudentMovement


    /// <summary>
    /// Inserts a movement using every listed column of data. This includes WebcamImageUrl and
    /// Transferred, which AddStudentAnnouncement does not set, so they take whatever values the
    /// object already holds.
    /// </summary>
    public StudentMovement StudentMovementAdd(StudentMovement data)
    {

        try
        {
            // OUTPUT INSERTED.* returns the stored row including its new identity Id. On error the
            // method returns null, and the caller reports a failure: the announcing path fails on
            // data.Id with the exception message, the unselected path with its own message.
            string sql = @"
            INSERT INTO StudentMovements 
                ( StudentId, ParentId, ParentType, ClassroomId, 
                StudentImageUrl, StudentSoundUrl, ParentImageUrl, CreateDate, 
                MovementType, MovementSelect, ParentFullName, StudentFullName, 
                ClassroomName, ReaderType, AccessNumber, GuidId, WebcamImageUrl, Transferred)
            OUTPUT INSERTED.*
            VALUES 
                (@StudentId, @ParentId, @ParentType, @ClassroomId,
                @StudentImageUrl, @StudentSoundUrl, @ParentImageUrl, @CreateDate,
                @MovementType, @MovementSelect, @ParentFullName, @StudentFullName,
                @ClassroomName, @ReaderType, @AccessNumber, @GuidId, @WebcamImageUrl, @Transferred)
                ";

            // QueryFirstOrDefault is used rather than an execute call, so that the OUTPUT row is
            // read back as a StudentMovement.
            var result = QueryFirstOrDefault<StudentMovement>(sql, data);

            return result;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "StudentMovement eklenirken hata oluştu");
            return null;
        }
    }

    /// <summary>
    /// The async form of StudentMovementAdd, with the same SQL and logging and null returned on
    /// error.
    /// </summary>
    public async Task<StudentMovement> StudentMovementAddAsync(StudentMovement data)
    {

        try
        {
            string sql = @"
                    INSERT INTO StudentMovements 
                        ( StudentId, ParentId, ParentType, ClassroomId, 
                        StudentImageUrl, StudentSoundUrl, ParentImageUrl, CreateDate, 
                        MovementType, MovementSelect, ParentFullName, StudentFullName, 
                        ClassroomName, ReaderType, AccessNumber, GuidId, WebcamImageUrl, Transferred)
                    OUTPUT INSERTED.*
                    VALUES 
                        (@StudentId, @ParentId, @ParentType, @ClassroomId,
                        @StudentImageUrl, @StudentSoundUrl, @ParentImageUrl, @CreateDate,
                        @MovementType, @MovementSelect, @ParentFullName, @StudentFullName,
                        @ClassroomName, @ReaderType, @AccessNumber, @GuidId, @WebcamImageUrl, @Transferred)
                ";

            var result = await QueryFirstOrDefaultAsync<StudentMovement>(sql, data);

            return result;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "StudentMovement eklenirken hata oluştu");
            return null;
        }

    }

    /// <summary>
    /// Returns every interval row for the classroom, with no IsActive or EndDate condition, so all
    /// of them take part in the window check.
    /// </summary>
    public ICollection<ClassroomAnnouncementTimeInterval> ClassroomAnnouncementTimeIntervalList(int classroomId)
    {
        string sql = "SELECT * FROM ClassroomAnnouncementTimeIntervals WHERE ClassroomId = @ClassroomId";
        var parameters = new { ClassroomId = classroomId };
        return RunQuery<ClassroomAnnouncementTimeInterval>(sql, parameters).ToList();
    }

    public async Task<ICollection<ClassroomAnnouncementTimeInterval>> ClassroomAnnouncementTimeIntervalListAsync(int classroomId)
    {
        string sql = "SELECT * FROM ClassroomAnnouncementTimeIntervals WHERE ClassroomId = @ClassroomId";
        var parameters = new { ClassroomId = classroomId };
        return (await RunQueryAsync<ClassroomAnnouncementTimeInterval>(sql, parameters)).ToList();
    }


    #endregion


    #region AnnouncementData


    /// <summary>
    /// Builds an unsaved StudentMovement from the AnnouncemetDatas row with this studentParentId,
    /// renaming the name columns to ParentFullName and StudentFullName. When AnnouncementClass is
    /// 1, the SQL negates ClassroomId, and the step below resolves it. Example: a stored 5 becomes
    /// -5, then GetAnnouncmentClass returns the StudentAnnouncementClass classroom for now, or 5
    /// when none is current. No matching row gives null.
    /// </summary>
    public async Task<StudentMovement> StudentParentMatchByIdAsync(int studentParentId)
    {
        string sql = @"               
                    SELECT 
                     ad.ParentId,
                     ad.StudentId,
                       (ad.ParentNameSurname) AS ParentFullName,
                     (ad.StudentNameSurname) AS StudentFullName,
                     CASE 
                         WHEN ad.AnnouncementClass = 1 THEN (ad.ClassroomId * -1) 
                         ELSE ad.ClassroomId 
                     END AS ClassroomId,
                     ad.ClassroomName,
                     ad.ParentType,
                     GETDATE() AS CreateDate,
                     ad.ParentImageUrl,
                     ad.StudentImageUrl,
                     ad.StudentSoundUrl,
	                 ad.studentParentId
                            FROM AnnouncemetDatas  ad 
             where ad.studentParentId = @studentParentId;
            ";


        StudentMovement data = await QueryFirstOrDefaultAsync<StudentMovement>(sql, new { studentParentId });
        // The < 1 test catches the negated value and also a stored 0. In both cases ClassroomId is
        // replaced by GetAnnouncmentClass's result.
        if (data != null && data.ClassroomId < 1)
        {
            int annonsClass = await GetAnnouncmentClass(data.StudentId, data.ClassroomId);
            data.ClassroomId = annonsClass;
        }
        return data;
    }

    /// <summary>
    /// Finds the first StudentAnnouncementClass row for the student whose StartTime &lt;= now &lt;=
    /// EndTime, comparing with the local time of day. QueryFirstOrDefault&lt;int&gt; yields 0 when
    /// no row matches. A non-positive result falls back to classroomId * -1, which undoes the
    /// negation: -5 becomes 5.
    /// </summary>
    private async Task<int> GetAnnouncmentClass(int studentId, int classroomId)
    {
        TimeSpan currentTime = DateTime.Now.TimeOfDay;

        string strSql = $" SELECT ClassroomId FROM StudentAnnouncementClass WHERE StudentId = @StudentId AND StartTime <= @Now AND EndTime >= @Now";
        var parameters = new { StudentId = studentId, Now = currentTime };
        int result = await QueryFirstOrDefaultAsync<int>(strSql, parameters);
        return result > 0 ? result : classroomId * -1;
    }
    public ICollection<ReceivedAnnouncementClient> AnnouncementList(int clientId, DateTime startDate, DateTime endDate)
    {
        // 12:45 referans saatini tanımlayın
        TimeSpan referenceTime = new TimeSpan(12, 45, 0); // 12:45

        // Güncel zaman
        TimeSpan now = DateTime.Now.TimeOfDay;

        // Only the comparison operator is interpolated into the SQL text, chosen from two fixed
        // strings. The 12:45 value itself is passed as the @ReferenceTime parameter.
        string sql = $@"
                SELECT 
                    sm.Id,
                    sm.ParentId,
                    sm.StudentId,
                    sm.ParentFullName,
                    sm.StudentFullName,
                    sm.ClassroomId,
                    sm.ClassroomName,
                    sm.ParentType,
                    sm.ParentImageUrl,
                    sm.StudentImageUrl,
                    sm.StudentSoundUrl,
                    smr.AnnouncementDate,
                    smr.ForverdedDate,
                    smr.ProcessDate
                FROM StudentMovementResponses smr
                INNER JOIN StudentMovements sm ON smr.StudentMovementId = sm.Id
                WHERE smr.ClientId = @ClientId
                  AND smr.ProcessDate >= @StartDate
                  AND smr.ProcessDate <= @EndDate
                  AND CAST(smr.ProcessDate AS TIME) {(now < referenceTime ? "< " : ">= ")}@ReferenceTime";

        var parameters = new { ClientId = clientId, StartDate = startDate, EndDate = endDate, ReferenceTime = referenceTime };

        var results = RunQuery<ReceivedAnnouncementClient>(sql, parameters).ToList();
        return results;
    }

    /// <summary>
    /// The same filter as FindByClientType("Sınıf"), with the clients copied into a list.
    /// </summary>
    public IEnumerable<Client> GetClientList()
    {
        string sql = "select * from Clients where  ClientType ='Sınıf' ";
        var sonuc = RunQuery<Client>(sql).ToList();
        return sonuc;
    }

    /// <summary>
    /// Returns the first movement whose GuidId equals the given string, or null. The value is bound
    /// as a parameter.
    /// </summary>
    public StudentMovement FindStudentMovements(string guidId)
    {
        string query = "select * from StudentMovements where GuidId = @guidId";
        StudentMovement result = QueryFirstOrDefault<StudentMovement>(query, new { guidId });
        return result;
    }

    /// <summary>
    /// Sets the webcam URL on every movement with this GuidId. An unknown id changes nothing and
    /// raises no error.
    /// </summary>
    public void UpdateStudentMovementWebcamUrl(Guid guidId, string webcamImageUrl)
    {
        string sql = "update StudentMovements set WebcamImageUrl = @webcamImageUrl where GuidId = @guidId";

        RunExecute(sql, new { guidId, webcamImageUrl });
    }

    /// <summary>
    /// Stamps ForverdedDate with the local time on the responses that match both this GuidId and
    /// this ClientId. It also resets Transferred to 0, so StudentMovementResponsesNotSenkron
    /// returns them again and the change goes out on the next sync.
    /// </summary>
    internal void AnnouncementIsForverded(int clientId, Guid guidId)
    {
        string sql = "update StudentMovementResponses set ForverdedDate = @ForverdedDate , Transferred=0 where GuidId = @GuidId and ClientId = @ClientId";
        RunExecute(sql, new { ForverdedDate = DateTime.Now, GuidId = guidId, ClientId = clientId });
    }

    /// <summary>
    /// Like AnnouncementIsForverded, but stamps AnnouncementDate. It also resets Transferred, so
    /// the update is sent again.
    /// </summary>
    internal void AnnouncementIsSuccess(int clientId, Guid guidId)
    {

        string sql = "update StudentMovementResponses set AnnouncementDate = @AnnouncementDate, Transferred=0 where GuidId = @GuidId and ClientId = @ClientId";
        RunExecute(sql, new { AnnouncementDate = DateTime.Now, GuidId = guidId, ClientId = clientId });
    }

    /// <summary>
    /// Lists the client's responses from the last lastMinute minutes that still lack an
    /// announcement or a forward timestamp. Id is smr.Id, the response row's id, and movements are
    /// joined on GuidId. The client comes from a subquery on UserName: no match compares against
    /// NULL and returns no rows, while more than one match makes SQL Server raise an error.
    /// Example: lastMinute 15 keeps rows processed since GETDATE() minus 15 minutes.
    /// </summary>
    internal IEnumerable<ReceivedAnnouncement> NoAnnouncementResponseListByUsername(string username, int lastMinute)
    {
        string sql = @"
                    SELECT 
                        smr.Id,
                        sm.StudentId,
                        sm.ParentId,
                        sm.ParentType,
                        sm.ClassroomId,
                        sm.StudentImageUrl,
                        sm.StudentSoundUrl,
                        sm.ParentImageUrl,
                        sm.MovementType,
                        sm.ParentFullName,
                        sm.StudentFullName,
                        sm.ClassroomName,
                        smr.ProcessDate,
                        smr.ForverdedDate,
                        smr.AnnouncementDate,
                        smr.GuidId
                    FROM StudentMovementResponses smr
                    INNER JOIN StudentMovements sm ON smr.GuidId = sm.GuidId
                    WHERE smr.ClientId = (SELECT Id FROM Clients WHERE UserName = @Username)
                      AND smr.ProcessDate >= DATEADD(MINUTE, -@LastMinute, GETDATE())
                      AND (smr.AnnouncementDate IS NULL
                      OR smr.ForverdedDate IS NULL)";

        var parameters = new { Username = username, LastMinute = lastMinute };
        return RunQuery<ReceivedAnnouncement>(sql, parameters);
    }
    #endregion
}
