/*
 * Runs the shared kiosk jobs on the SQL Server repository against a TDS server started in this
 * process, plus a schema repair rule and the manager's announcement and delivery-mark calls. Each
 * test gets its own server on a file in Dir, set up in a fixed order: start the server, point the
 * connection string at its port, make the repository, then run the update script from the build
 * output. Dispose takes these down in reverse.
 */
using Business.Core;
using Business.Manager;
using Business.Models;
using Business.Repository;
using Microsoft.Data.SqlClient;
using SqlServerStandIn;
using Xunit;

namespace Business.Tests;

/// <summary>
/// Jobs 3 to 14 on KioskRepositoryDapper, and job 15 through KioskManager, against the SQL Server
/// stand-in on a free loopback port, its tables made by UpdateScriptRun from sql/sqlserver/update.sql.
/// </summary>
public class SqlServerJobs : KioskJobs
{
    private readonly TdsServer server;

    /// <summary>
    /// GO on its own line is SQL Server's batch separator, in place of the SQLite scripts'
    /// semicolon.
    /// </summary>
    protected override string Separator => "\nGO\n";

    public SqlServerJobs()
    {
        // Port 0 lets the server take a free port, so the connection string reads Port only after
        // Start.
        server = new TdsServer(0, Path.Combine(Dir, "sqlserver.db"));
        server.Start();
        AppSettingLocal.ConnectionString = $"Server=127.0.0.1,{server.Port};Database=kiosk;User Id=sa;Password=x;Encrypt=False";
        Repo = new KioskRepositoryDapper();
        // UpdateScriptRun reads update.sql from the current directory, so the directory must point
        // at the copied sql/sqlserver folder first.
        Directory.SetCurrentDirectory(Path.Combine(AppContext.BaseDirectory, "sql", "sqlserver"));
        Repo.UpdateScriptRun();
    }

    public override void Dispose()
    {
        // Pooled connections are dropped before the server stops, so no later test draws a pooled
        // connection to a closed port.
        SqlConnection.ClearAllPools();
        server.Dispose();
        base.Dispose();
    }

    [Fact]
    public void Rule_MissingColumnRunsTheUpdateScript()
    {
        Repo.RunExecute("ALTER TABLE Personnels DROP COLUMN AccessNumber");
        Repo.RunExecute("DROP TABLE StaffMovements");
        // With AccessNumber gone the sync returns false. Count then finds StaffMovements again,
        // and empty, which shows the update script rebuilt the dropped table.
        Assert.False((bool)Repo.SyncPersonnelLocal(new List<Personnel> { new() { Id = 4, Name = "Veli", AccessNumber = "CARD-P" } }));
        Assert.Equal(0, Count("StaffMovements"));
    }

    [Fact]
    public async Task Job11_ManagerListsTheDisplaysAnnouncements()
    {
        Seed();
        await Repo.AddStudentAnnouncement(1, "Giriş", true);
        // A window from an hour before now to an hour after holds the announcement just added.
        var list = new KioskManager().AnnouncementList(1, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1));
        Assert.Equal("Ali Yılmaz", Assert.Single(list).StudentFullName);
    }

    [Fact]
    public async Task Job15_DeliveryMarksSetTheDatesAndRequeue()
    {
        Seed();
        var temp = Guid.NewGuid();
        await Repo.AddStudentAnnouncementV2(1, "Giriş", true, "Kart", "", "", temp.ToString());
        var manager = new KioskManager();
        StudentMovementResponse response = Assert.Single((IEnumerable<StudentMovementResponse>)await Repo.StudentMovementResponsesNotSenkron());
        // Once marked as sent, the response leaves the unsynced list and only comes back because
        // the forward mark below requeues it.
        await Repo.StudentMovementResponsesSendedUpdate(new List<int> { response.Id });

        Assert.Equal(temp, Assert.Single(manager.NoAnnouncementResponseListByUsername("ekran1", 10)).GuidId);
        // Another display user's list stays empty.
        Assert.Empty(manager.NoAnnouncementResponseListByUsername("ekran2", 10));
        manager.AnnouncementIsForverded(1, temp);
        response = Assert.Single((IEnumerable<StudentMovementResponse>)await Repo.StudentMovementResponsesNotSenkron());
        Assert.NotNull(response.ForverdedDate);
        // Forwarded but not yet announced, the row stays in ekran1's list; only the success mark
        // takes it out and sets AnnouncementDate.
        Assert.Single(manager.NoAnnouncementResponseListByUsername("ekran1", 10));
        manager.AnnouncementIsSuccess(1, temp);
        Assert.Empty(manager.NoAnnouncementResponseListByUsername("ekran1", 10));
        Assert.NotNull(Assert.Single((IEnumerable<StudentMovementResponse>)await Repo.StudentMovementResponsesNotSenkron()).AnnouncementDate);
    }
}
