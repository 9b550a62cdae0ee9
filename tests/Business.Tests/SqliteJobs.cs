using Business.Core;
using Business.Repository;
using Xunit;

namespace Business.Tests;

/// <summary>
/// Jobs 1 to 14 on the kiosk's local SQLite file, made from sql/sqlite/update.sql; job 2 here alone.
/// </summary>
public class SqliteJobs : KioskJobs
{
    protected override string Separator => ";\n";

    public SqliteJobs()
    {
        AppSettingLocal.ConnectionString = "Data Source=" + Path.Combine(Dir, "kiosk.db");
        Repo = new KioskRepositorySqlite();
        Repo.CreateDatabase(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "sql", "sqlite", "update.sql")));
    }

    [Fact]
    public void Job02_DatabaseIsCreatedAndChecked()
    {
        Assert.True((bool)Repo.DatabaseExit());
        Assert.Empty((List<Business.Models.ReaderDevice>)Repo.GetReaders());
        AppSettingLocal.ConnectionString = "Data Source=" + Path.Combine(Dir, "yok", "kiosk.db") + ";Mode=ReadWrite";
        Assert.False(new KioskRepositorySqlite().DatabaseExit());
    }
}
