/*
 * Runs the shared kiosk jobs on the SQLite repository, each test on a kiosk.db in Dir built from
 * the build output's update.sql. It adds checks that only apply to the local file: the existence
 * check, the update-script splitter, and the delivery-mark queries with their minute window.
 */
using Business.Core;
using Business.Repository;
using Xunit;

namespace Business.Tests;

/// <summary>
/// Jobs 1 to 14 on the kiosk's local SQLite file, made from sql/sqlite/update.sql; job 2 here alone, and
/// job 15's delivery marks on that file.
/// </summary>
public class SqliteJobs : KioskJobs
{
    protected override string Separator => ";\n";

    public SqliteJobs()
    {
        AppSettingLocal.ConnectionString = "Data Source=" + Path.Combine(Dir, "kiosk.db");
        Repo = new KioskRepositorySqlite();
        // The script is passed here as text, unlike UpdateScriptRun, which reads update.sql from
        // the current directory.
        Repo.CreateDatabase(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "sqlite", "update.sql")));
    }

    [Fact]
    public void Job02_DatabaseIsCreatedAndChecked()
    {
        Assert.True((bool)Repo.DatabaseExit());
        Assert.Empty((List<Business.Models.ReaderDevice>)Repo.GetReaders());
        // ReadWrite mode does not create a missing file, so under the absent yok folder the open
        // fails and DatabaseExit must report false rather than throw.
        AppSettingLocal.ConnectionString = "Data Source=" + Path.Combine(Dir, "yok", "kiosk.db") + ";Mode=ReadWrite";
        Assert.False(new KioskRepositorySqlite().DatabaseExit());
    }

    [Fact]
    public void Job03_UpdateScriptKeepsCommentedStatementsTriggersAndQuotedSemicolons()
    {
        // The comment line, the semicolons inside the trigger body and the one inside the quoted
        // string all have to survive the split into statements.
        File.WriteAllText(Path.Combine(Dir, "update.sql"), """
            -- Tablolar
            CREATE TABLE T1 (Ad TEXT);
            CREATE TABLE T2 (Ad TEXT);
            CREATE TRIGGER T1Ek AFTER INSERT ON T1 BEGIN INSERT INTO T2 VALUES (new.Ad); END;
            INSERT INTO T1 VALUES ('a;b');
            """);
        Directory.SetCurrentDirectory(Dir);
        Repo.UpdateScriptRun();
        // Reading T2 checks both at once: the row reached T2 only if the trigger was made whole,
        // and its value is a;b only if the string was not cut.
        Assert.Equal("a;b", Repo.QueryFirstOrDefault<string>("select Ad from T2"));
    }

    [Fact]
    public async Task Job15_DeliveryMarksOnTheLocalFile()
    {
        Seed();
        var temp = Guid.NewGuid();
        await Repo.AddStudentAnnouncementV2(1, "Giriş", true, "Kart", "", "", temp.ToString());
        // The marks are called on the repository itself here, not through KioskManager.
        var repository = (KioskRepositorySqlite)Repo;
        Assert.Equal(temp, Assert.Single(repository.NoAnnouncementResponseListByUsername("ekran1", 10)).GuidId);
        repository.AnnouncementIsForverded(1, temp);
        Assert.NotNull(Assert.Single(repository.NoAnnouncementResponseListByUsername("ekran1", 10)).ForverdedDate);
        repository.AnnouncementIsSuccess(1, temp);
        Assert.Empty(repository.NoAnnouncementResponseListByUsername("ekran1", 10));
        // ProcessDate is local time; an hour-old row is out of the last 10 minutes in any time zone.
        Repo.RunExecute("update StudentMovementResponses set AnnouncementDate = null, ProcessDate = @hourAgo", new { hourAgo = DateTime.Now.AddHours(-1) });
        // With AnnouncementDate cleared, the row counts as undelivered again, so only the minute
        // window decides: 60 minutes old is outside 10 and inside 70.
        Assert.Empty(repository.NoAnnouncementResponseListByUsername("ekran1", 10));
        Assert.Single(repository.NoAnnouncementResponseListByUsername("ekran1", 70));
    }
}
