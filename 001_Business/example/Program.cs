// A kiosk program's part, in short: make the tables, sync a few rows as from the server, then
// hand a card read to the repository and print what comes back.
// Usage: Example sqlite <file> <card no> | Example sqlserver <connection string> <card no>
using Business.Core;
using Business.Models;
using Business.Models.Dto;
using Business.Repository;
using Newtonsoft.Json;

if (args.Length != 3 || (args[0] != "sqlite" && args[0] != "sqlserver"))
{
    Console.WriteLine("Kullanım: Example sqlite <dosya> <kart no> | Example sqlserver <bağlantı cümlesi> <kart no>");
    return 1;
}
AppSettingLocal.ConnectionString = args[0] == "sqlite" ? "Data Source=" + args[1] : args[1];
AppSettingLocal.SchoolCode = "OKUL1";
AppSettingLocal.ProductVersion = "1.0";
DapperConfig.Configure();
string script = Path.Combine(AppContext.BaseDirectory, "sql", args[0], "update.sql");

var students = new List<SyncStudentDto> { new() {
    StudentParentId = 1, StudentId = 101, ClassroomId = 3, ClassroomName = "3-A", StudentNameSurname = "Ali Yılmaz",
    ParentId = 7, ParentNameSurname = "Ayşe Yılmaz", ParentType = "Anne", ParentIsActive = true, IsParent = true, CardNumber = "1001" } };
var clients = new List<Client> { new() { Id = 1, ClientType = "Sınıf", ClassroomIds = "3", UserName = "ekran1", DisplayName = "3-A ekranı" } };
var personnels = new List<Personnel> { new() { Id = 1, Name = "Veli", Surname = "Kaya", AccessNumber = "2001", IsActive = true } };

ResultDtoV2 result;
if (args[0] == "sqlite")
{
    var repository = new KioskRepositorySqlite();
    repository.CreateDatabase(File.ReadAllText(script));
    repository.SyncAnnouncmentLocal(students);
    repository.SyncClientLocal(clients);
    repository.SyncPersonnelLocal(personnels);
    result = await repository.FindCardNumberManager(args[2], "Kart");
}
else
{
    var repository = new KioskRepositoryDapper();
    Directory.SetCurrentDirectory(Path.GetDirectoryName(script)!);
    repository.UpdateScriptRun();
    repository.SyncAnnouncmentLocal(students);
    repository.SyncClientLocal(clients);
    repository.SyncPersonnelLocal(personnels);
    result = await repository.FindCardNumberManager(args[2], "Kart");
}
Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
return 0;
