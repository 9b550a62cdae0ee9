/*
 * Shared xUnit cases for the kiosk's local repository. The derived class supplies the repository
 * and the statement separator, and every case reaches the repository only through the dynamic Repo
 * field, so a renamed or retyped repository method fails with a RuntimeBinderException when a case
 * runs, not at compile time. xUnit builds a new instance for each case, so the constructor resets
 * the process-wide school code, product version and Dapper setup every time, and Dispose puts back
 * the working directory that Job03 moves. Seed, Student and Display build the student, displays,
 * kiosk and personnel that the card and announcement cases read back, and Count reads row counts
 * through the same repository.
 */
using Business.Core;
using Business.Models;
using Business.Models.Dto;
using Xunit;

// UpdateScriptRun reads update.sql from the working directory and the repositories read the
// process-wide AppSettingLocal, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Business.Tests;

/// <summary>
/// Jobs 1 to 14, written once; each derived class runs them on its own repository.
/// </summary>
public abstract class KioskJobs : IDisposable
{
    /// <summary>
    /// Created for every instance, so each case has its own folder; Job03 writes its update.sql
    /// here and makes this folder the working directory.
    /// </summary>
    protected readonly string Dir = Directory.CreateTempSubdirectory("kiosk").FullName;
    /// <summary>
    /// Read before any case can move the working directory, so Dispose can return to it; a case
    /// that left the process in Dir would make the next UpdateScriptRun read Dir's update.sql.
    /// </summary>
    private readonly string startDirectory = Directory.GetCurrentDirectory();
    /// <summary>
    /// Starts as null, so the derived class must set it before a case runs; because it is dynamic,
    /// the casts in the cases, such as (bool) or (ICollection&lt;...&gt;), turn each run-time
    /// result back into a static type.
    /// </summary>
    protected dynamic Repo = null!;

    /// <summary>What UpdateScriptRun splits statements on.</summary>
    protected abstract string Separator { get; }

    /// <summary>
    /// Runs before every case; Job10 relies on the school code OKUL1 coming back in the
    /// announcement that the repository builds.
    /// </summary>
    protected KioskJobs()
    {
        AppSettingLocal.SchoolCode = "OKUL1";
        AppSettingLocal.ProductVersion = "1.0";
        DapperConfig.Configure();
    }

    public virtual void Dispose() => Directory.SetCurrentDirectory(startDirectory);

    /// <summary>
    /// StudentId is 100 more than studentParentId and Password is P followed by the card, so
    /// Student(1, "CARD-ALI") has StudentId 101 and password PCARD-ALI, the values that Job08 and
    /// the announcement-class rule use.
    /// </summary>
    protected static SyncStudentDto Student(int studentParentId, string card, int classroomId = 3, bool announcementClass = false) => new()
    {
        StudentParentId = studentParentId, StudentId = 100 + studentParentId, ClassroomId = classroomId, ClassroomName = "3-A",
        StudentNameSurname = "Ali Yılmaz", ParentId = 7, ParentNameSurname = "Ayşe Yılmaz", ParentType = "Anne",
        ParentIsActive = true, IsParent = true, CardNumber = card, Password = "P" + card, AnnouncementClass = announcementClass,
    };

    /// <summary>
    /// UserName is ekran followed by the Id; the announcement cases compare these names, ekran1 or
    /// ekran2, with the displays a student is announced on.
    /// </summary>
    protected static Client Display(int id, string classroomIds) =>
        new() { Id = id, ClientType = "Sınıf", ClassroomIds = classroomIds, UserName = "ekran" + id, DisplayName = "Ekran " + id };

    /// <summary>A student with card CARD-ALI, displays 1 ("1,3") and 2 ("13"), personnel with card CARD-P.</summary>
    protected void Seed(SyncStudentDto? student = null)
    {
        // Each sync must report true. The third client, a Kiosk with Id 3, is the one Job14 finds
        // by its type, and personnel Id 4 is the one Job08 and Job09 expect for CARD-P.
        Assert.True((bool)Repo.SyncAnnouncmentLocal(new List<SyncStudentDto> { student ?? Student(1, "CARD-ALI") }));
        Assert.True((bool)Repo.SyncClientLocal(new List<Client> { Display(1, "1,3"), Display(2, "13"), new() { Id = 3, ClientType = "Kiosk", ClassroomIds = "3" } }));
        Assert.True((bool)Repo.SyncPersonnelLocal(new List<Personnel> { new() { Id = 4, Name = "Veli", Surname = "Kaya", AccessNumber = "CARD-P", IsActive = true } }));
    }

    /// <summary>Rows in the table; throws where the table is missing.</summary>
    protected int Count(string table) => Repo.QueryFirstOrDefault<int>("select count(*) from " + table);

    [Fact]
    public void Job01_ValuesRoundTripThroughTheModels()
    {
        // The TimeSpan fields, 08:00 and 16:30, and the end date with its noon time must come back
        // equal after a write and a read by ClassroomId 3.
        var interval = new ClassroomAnnouncementTimeInterval { Id = 8, DayName = "Monday", StartTime = new TimeSpan(8, 0, 0), EndTime = new TimeSpan(16, 30, 0), ClassroomId = 3, EndDate = new DateTime(2027, 6, 30, 12, 0, 0), GroupName = "Tümü" };
        Assert.True((bool)Repo.SyncAnnouncementTimeIntervalLocal(new List<ClassroomAnnouncementTimeInterval> { interval }));
        ClassroomAnnouncementTimeInterval back = Assert.Single((ICollection<ClassroomAnnouncementTimeInterval>)Repo.ClassroomAnnouncementTimeIntervalList(3));
        Assert.Equal((interval.Id, interval.StartTime, interval.EndTime, interval.EndDate), (back.Id, back.StartTime, back.EndTime, back.EndDate));
    }

    [Fact]
    public void Job03_UpdateScriptSkipsABadStatementAndNeedsTheFile()
    {
        // The middle statement is malformed; T1 before it and T2 after it are both valid.
        File.WriteAllText(Path.Combine(Dir, "update.sql"), string.Join(Separator, "CREATE TABLE T1 (Id INT)", "CREATE TABLE (", "CREATE TABLE T2 (Id INT)"));
        Directory.SetCurrentDirectory(Dir);
        Repo.UpdateScriptRun();
        // Count throws for a missing table, so a sum of 0 shows that both T1 and T2 were created,
        // empty, and that the bad statement between them did not stop the run.
        Assert.Equal(0, Count("T1") + Count("T2"));
        File.Delete(Path.Combine(Dir, "update.sql"));
        // With update.sql gone, UpdateScriptRun is expected to throw FileNotFoundException. The
        // braces make a statement lambda, which fits only the Action form of Assert.Throws.
        Assert.Throws<FileNotFoundException>(() => { Repo.UpdateScriptRun(); });
    }

    [Fact]
    public void Job04_StudentSyncReplacesTheTable()
    {
        Assert.True((bool)Repo.SyncAnnouncmentLocal(new List<SyncStudentDto> { Student(1, "A"), Student(2, "B") }));
        // The second sync holds only student 3, and the single row left afterwards shows that the
        // table is replaced, not added to.
        Assert.True((bool)Repo.SyncAnnouncmentLocal(new List<SyncStudentDto> { Student(3, "C") }));
        AnnouncemetStudentData row = Assert.Single((IEnumerable<AnnouncemetStudentData>)Repo.GetAnnouncemetDatas());
        Assert.Equal(("C", 3, "Ali Yılmaz"), (row.CardNumber, row.StudentParentId, row.StudentNameSurname));
        // An empty list is expected to give false.
        Assert.False((bool)Repo.SyncAnnouncmentLocal(new List<SyncStudentDto>()));
    }

    [Fact]
    public async Task Job05_ServerListsReplaceTheirTablesKeepingIds()
    {
        // Each table is synced twice, with Id 5 and then Id 6. The check max(Id) + count(*) - 1
        // gives 6 only for a single row with Id 6: keeping both rows would give 6 + 2 - 1 = 7, and
        // one row renumbered to 1 would give 1 + 1 - 1 = 1.
        for (int id = 5; id <= 6; id++)
        {
            // SyncClassroomLocal is the one sync here that is awaited; the others return their
            // bool directly.
            Assert.True(await Repo.SyncClassroomLocal(new List<Classroom> { new() { Id = id, Name = "Sınıf " + id } }));
            Assert.True((bool)Repo.SyncAppSettingLocal(new List<AppSetting> { new() { Id = id, SetKey = "k", SetValue = "v", IsActive = true } }));
            Assert.True((bool)Repo.SyncAnnouncementTimeIntervalLocal(new List<ClassroomAnnouncementTimeInterval> { new() { Id = id, DayName = "TümHafta", ClassroomId = 3, GroupName = "Tümü" } }));
            Assert.True((bool)Repo.SyncClientLocal(new List<Client> { Display(id, "3") }));
            Assert.True((bool)Repo.SyncPersonnelLocal(new List<Personnel> { new() { Id = id, Name = "Veli", AccessNumber = "P" + id } }));
            Assert.True((bool)Repo.SyncStudentAnnouncementClassLocal(new List<StudentAnnouncementClass> { new() { Id = id, StudentId = 101, ClassroomId = 3, CardNumber = "C" } }));
        }
        // Only the second list stands, with its server Id 6.
        foreach (var table in new[] { "Classrooms", "AppSettings", "ClassroomAnnouncementTimeIntervals", "Clients", "Personnels", "StudentAnnouncementClasses" })
            Assert.Equal(6, Repo.QueryFirstOrDefault<int>("select max(Id) + count(*) - 1 from " + table));
    }

    [Fact]
    public async Task Job06_SyncReportIsStoredUpdatedAndFound()
    {
        // Insert and update both name the report Senkron. GetSyncReport then holding a single
        // report shows that the update changed the row instead of adding one.
        Assert.True((bool)Repo.InsertSyncReportTime(new AppReport { ReportName = "Senkron", ReportValue = "1" }));
        var time = new DateTime(2026, 12, 1, 10, 30, 0);
        Assert.True((bool)Repo.UpdateSyncReportTime(new AppReport { ReportName = "Senkron", ReportValue = "2", UpdateTime = time }));
        AppReport found = Repo.FindSyncReport("Senkron");
        Assert.Equal(("2", time), (found.ReportValue, found.UpdateTime));
        Assert.Single((List<AppReport>)await Repo.GetSyncReport());
    }

    [Fact]
    public void Job07_ReadersComeBackAsReaderDevices()
    {
        var guid = Guid.NewGuid();
        // Written straight through RunExecute with the model as the parameters. TetikCihazId is
        // left unset, so it is expected back as null, and the Guid must survive the round trip.
        Repo.RunExecute("insert into ReaderDevices (ClientId, CihazTanimi, BaglantiPort, Baudrate, Aktif, TetikCihazId, GuidId) values (@ClientId, @CihazTanimi, @BaglantiPort, @Baudrate, @Aktif, @TetikCihazId, @GuidId)",
            new ReaderDevice { ClientId = 3, CihazTanimi = "Giriş kapısı", BaglantiPort = "COM3", Baudrate = 9600, Aktif = true, GuidId = guid });
        ReaderDevice reader = Assert.Single((List<ReaderDevice>)Repo.GetReaders());
        Assert.Equal((3, "Giriş kapısı", 9600, true, (int?)null, (Guid?)guid), (reader.ClientId, reader.CihazTanimi, reader.Baudrate, reader.Aktif, reader.TetikCihazId, reader.GuidId));
    }

    [Fact]
    public async Task Job08_ReadIsIdentifiedStudentFirstThenPersonnel()
    {
        // CARD-ALI as a card and PCARD-ALI as a password both find student 1. CARD-P finds
        // personnel 4 because it matches no student, and an unknown value gives a null payload.
        Seed();
        ReadedData card = await Repo.FindCardNumberManagerV2("CARD-ALI", "Kart");
        ReadedData password = await Repo.FindCardNumberManagerV2("PCARD-ALI", "Şifre");
        ReadedData staff = await Repo.FindCardNumberManagerV2("CARD-P", "Kart");
        ReadedData unknown = await Repo.FindCardNumberManagerV2("YOK", "Kart");
        Assert.Equal((ReadedData.DataTypeStudent, 1), (card.DataType, ((AnnouncemetStudentData)card.Payload).StudentParentId));
        Assert.Equal((ReadedData.DataTypeStudent, 1), (password.DataType, ((AnnouncemetStudentData)password.Payload).StudentParentId));
        Assert.Equal((ReadedData.DataTypePersonnel, 4), (staff.DataType, ((Personnel)staff.Payload).Id));
        Assert.Null(unknown.Payload);
    }

    [Fact]
    public async Task Job09_ReadIsAnnouncedOrLoggedAsStaffOrNotFound()
    {
        Seed();
        ResultDtoV2 student = await Repo.FindCardNumberManager("CARD-ALI", "Kart");
        ResultDtoV2 staff = await Repo.FindCardNumberManager("CARD-P", "Kart");
        ResultDtoV2 unknown = await Repo.FindCardNumberManager("YOK", "Kart");
        Assert.True(student.Success, student.Message);
        Assert.Equal("Ali Yılmaz", ((StudentAnnouncementDto)student.Payload!).StudentMovement.StudentFullName);
        Assert.True(staff.Success);
        Assert.Equal(4, ((Personnel)staff.Payload!).Id);
        // Only the staff read is expected to write to StaffMovements, one row.
        Assert.Equal(1, Count("StaffMovements"));
        // An unknown card fails, with the card value placed in front of the message.
        Assert.Equal((false, "YOK - Kart numarası bulunamadı"), (unknown.Success, unknown.Message));
    }

    [Fact]
    public async Task Job10_StudentIsAnnouncedToTheDisplaysOfItsClassroom()
    {
        Seed();
        var temp = Guid.NewGuid();
        // Both announcement methods must give the same result; only the V2 call passes the read
        // type, the card and the Guid temp as text.
        foreach (ResultDtoV2 result in new[] { await Repo.AddStudentAnnouncement(1, "Giriş", true), await Repo.AddStudentAnnouncementV2(1, "Çıkış", true, "Kart", "CARD-ALI", "", temp.ToString()) })
        {
            Assert.True(result.Success, result.Message);
            var dto = (StudentAnnouncementDto)result.Payload!;
            // "3" is in display 1's "1,3" but not in display 2's "13".
            Assert.Equal(new[] { "ekran1" }, dto.ClientUserName);
            Assert.Equal(("OKUL1", 3, "Ali Yılmaz", "Ayşe Yılmaz"), (dto.SchoolCode, dto.StudentMovement.ClassroomId, dto.StudentMovement.StudentFullName, dto.StudentMovement.ParentFullName));
        }
        // The movement from the V2 call is the last unsynced one and carries temp.
        Assert.Equal(temp, ((IEnumerable<StudentMovement>)await Repo.StudentMovementsNotSenkron()).Last().GuidId);
        var responses = ((IEnumerable<StudentMovementResponse>)await Repo.StudentMovementResponsesNotSenkron()).ToList();
        // Each call gives one response, each for display 1 only, and the second response, from the
        // V2 call, carries temp.
        Assert.Equal(new[] { 1, 1 }, responses.Select(r => r.ClientId));
        Assert.Equal(temp, responses[1].GuidId);
    }

    /// <summary>
    /// The cases are: a whole-day window on TümHafta announces; the same day name with its start
    /// after its end refuses; a whole-day window on tomorrow refuses; and no window at all
    /// announces.
    /// </summary>
    [Theory]
    [InlineData("TümHafta", "00:00:00", "23:59:59", true)]
    [InlineData("TümHafta", "23:59:59", "00:00:00", false)]
    [InlineData("AnotherDay", "00:00:00", "23:59:59", false)]
    [InlineData(null, null, null, true)]
    public async Task Rule_AnnouncementHours(string? dayName, string? start, string? end, bool announced)
    {
        Seed();
        if (dayName != null)
        {
            // AnotherDay becomes tomorrow's day name, so the window never covers the current day.
            dayName = dayName == "AnotherDay" ? DateTime.Now.AddDays(1).DayOfWeek.ToString() : dayName;
            Repo.SyncAnnouncementTimeIntervalLocal(new List<ClassroomAnnouncementTimeInterval> { new() { Id = 1, DayName = dayName, StartTime = TimeSpan.Parse(start!), EndTime = TimeSpan.Parse(end!), ClassroomId = 3, GroupName = "Tümü" } });
        }
        ResultDtoV2 result = await Repo.AddStudentAnnouncement(1, "Giriş", true);
        Assert.Equal(announced, result.Success);
        Assert.Equal(announced ? "işlem başarılı" : "*Ali Yılmaz, anons saati dışında işlem yapılamaz !", result.Message);
        // When the student is announced, one movement and one response are stored: 1 + 1 - 1 = 1.
        // When refused, nothing is stored: 0 + 0 - 0 = 0.
        Assert.Equal(announced ? 1 : 0, Count("StudentMovements") + Count("StudentMovementResponses") - (announced ? 1 : 0));
    }

    [Fact]
    public async Task Rule_UnselectedMovementIsOnlyRecordedAndUnknownMatchIsRefused()
    {
        Seed();
        // With the third argument false, the movement is stored but no display response is.
        ResultDtoV2 unselected = await Repo.AddStudentAnnouncement(1, "Çıkış", false);
        Assert.True(unselected.Success);
        Assert.Equal((1, 0), (Count("StudentMovements"), Count("StudentMovementResponses")));
        // StudentParentId 99 matches no seeded student.
        ResultDtoV2 unknown = await Repo.AddStudentAnnouncementV2(99, "Giriş", true);
        Assert.Equal((false, "Öğrenci hareket için gelen Id datası boş"), (unknown.Success, unknown.Message));
    }

    [Fact]
    public async Task Rule_FlaggedAnnouncementClassTakesTheClassroomOfTheCurrentWindow()
    {
        // The student sits in classroom 13 and carries the announcement-class flag.
        Seed(Student(1, "CARD-ALI", classroomId: 13, announcementClass: true));
        // With no window the student's own classroom is kept: display 2 ("13").
        ResultDtoV2 own = await Repo.AddStudentAnnouncement(1, "Giriş", true);
        Assert.Equal(new[] { "ekran2" }, ((StudentAnnouncementDto)own.Payload!).ClientUserName);
        // A whole-day window moves student 101 to classroom 1, so display 1 ("1,3") takes the
        // announcement instead of display 2.
        Repo.RunExecute("insert into StudentAnnouncementClass (StudentId, ClassroomId, StartTime, EndTime) values (@StudentId, @ClassroomId, @StartTime, @EndTime)",
            new { StudentId = 101, ClassroomId = 1, StartTime = TimeSpan.Zero, EndTime = new TimeSpan(23, 59, 59) });
        ResultDtoV2 window = await Repo.AddStudentAnnouncementV2(1, "Giriş", true);
        Assert.Equal(new[] { "ekran1" }, ((StudentAnnouncementDto)window.Payload!).ClientUserName);
    }

    [Fact]
    public async Task Job11_DisplayListsItsAnnouncementsInTheRange()
    {
        Seed();
        await Repo.AddStudentAnnouncement(1, "Giriş", true);
        // A two-hour range around the current time holds the announcement for display 1. Display 2
        // gets none, and a range starting an hour ahead is empty.
        ICollection<ReceivedAnnouncementClient> list = Repo.AnnouncementList(1, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
        Assert.Equal("Ali Yılmaz", Assert.Single(list).StudentFullName);
        Assert.Empty((ICollection<ReceivedAnnouncementClient>)Repo.AnnouncementList(2, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1)));
        Assert.Empty((ICollection<ReceivedAnnouncementClient>)Repo.AnnouncementList(1, DateTime.Now.AddHours(1), DateTime.Now.AddHours(2)));
        // Moved to the other half of the day (split at 12:45), it leaves the list of the whole day.
        var otherHalf = DateTime.Today.Add(DateTime.Now.TimeOfDay < new TimeSpan(12, 45, 0) ? new TimeSpan(13, 0, 0) : new TimeSpan(12, 0, 0));
        Assert.Single((ICollection<ReceivedAnnouncementClient>)Repo.AnnouncementList(1, DateTime.Today, DateTime.Today.AddDays(1)));
        // For example, at 09:10 the response moves to 13:00, and at 15:00 it moves to 12:00, so it
        // always lands on the far side of 12:45 from the current time.
        Repo.RunExecute("update StudentMovementResponses set ProcessDate = @otherHalf", new { otherHalf });
        Assert.Empty((ICollection<ReceivedAnnouncementClient>)Repo.AnnouncementList(1, DateTime.Today, DateTime.Today.AddDays(1)));
    }

    [Fact]
    public async Task Job12_MarkedRowsLeaveTheUploadQueue()
    {
        Seed();
        await Repo.AddStudentAnnouncement(1, "Giriş", true);
        var movement = Assert.Single((IEnumerable<StudentMovement>)await Repo.StudentMovementsNotSenkron());
        var response = Assert.Single((IEnumerable<StudentMovementResponse>)await Repo.StudentMovementResponsesNotSenkron());
        // Marking the movement and the response by Id is expected to succeed and to take both out
        // of their not-synced lists.
        Assert.True(await Repo.StudentMovementsSendedUpdate(new List<int> { movement.Id }));
        Assert.True(await Repo.StudentMovementResponsesSendedUpdate(new List<int> { response.Id }));
        Assert.Empty((IEnumerable<StudentMovement>)await Repo.StudentMovementsNotSenkron());
        Assert.Empty((IEnumerable<StudentMovementResponse>)await Repo.StudentMovementResponsesNotSenkron());
    }

    [Fact]
    public async Task Job13_MovementIsFoundByGuidAndGetsTheWebcamUrl()
    {
        Seed();
        var temp = Guid.NewGuid();
        await Repo.AddStudentAnnouncementV2(1, "Giriş", true, "Kart", "CARD-ALI", "", temp.ToString());
        // The webcam URL is set by the movement's Guid, and FindStudentMovements takes the same
        // Guid as text; AccessNumber must be the card that was passed to the V2 call.
        Repo.UpdateStudentMovementWebcamUrl(temp, "http://kamera/1.jpg");
        StudentMovement movement = Repo.FindStudentMovements(temp.ToString());
        Assert.Equal((temp, "http://kamera/1.jpg", "CARD-ALI"), (movement.GuidId, movement.WebcamImageUrl, movement.AccessNumber));
    }

    [Fact]
    public async Task Job14_ClientsOfATypeComeBack()
    {
        Seed();
        // The two Sınıf displays come back in Id order; the kiosk, Id 3, comes back only by its
        // own type, through the async method.
        Assert.Equal(new[] { 1, 2 }, ((IEnumerable<Client>)Repo.FindByClientType("Sınıf")).Select(c => c.Id));
        Assert.Equal(new[] { 3 }, ((IEnumerable<Client>)await Repo.FindByClientTypeAsync("Kiosk")).Select(c => c.Id));
        // GetClientList is expected to give only the two displays' lists, without the kiosk's "3".
        Assert.Equal(new[] { "1,3", "13" }, ((IEnumerable<Client>)Repo.GetClientList()).Select(c => c.ClassroomIds));
    }
}
