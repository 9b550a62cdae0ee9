/*
 * Provides the same Dapper helpers as the SQL Server repository, but over SqliteConnection. Each
 * helper opens and disposes its own connection built from the string captured in the constructor.
 * UpdateScriptRun splits update.sql on ';' and rejoins the pieces that SQLite does not yet treat
 * as a complete statement. It then strips leading comments and runs the resulting commands in
 * order on one connection. DatabaseExit only probes whether a connection can be opened.
 */
using System.Data;
using Dapper;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using Utilities;
using Newtonsoft.Json;

namespace Business.Repository
{
    public class BaseRepositorySqlite
    {
        private string ConnectionString;
        
        public BaseRepositorySqlite()
        {
            ConnectionString = Core.AppSettingLocal.ConnectionString;
        }

        /// <summary>
        /// Update.sql dosyasını SQLite uyumlu şekilde ayırarak sırasıyla çalıştırır.
        /// SQLite için komutları ';' ile ayırır.
        /// </summary>
        public void UpdateScriptRun()
        {
            // Resolved against the current working directory, so the file found depends on where
            // the process was started.
            string filePath = Path.Combine(Directory.GetCurrentDirectory(), "update.sql");

            try
            {
                // Dosya var mı kontrol et
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException("update.sql dosyası bulunamadı: " + filePath);
                }

                // Dosyayı oku ve komutlara göre böl
                string script = File.ReadAllText(filePath);

                // SQLite için komutları ';' ile ayır; tetikleyici gövdesindeki, metindeki ya da yorumdaki
                // ';' komutu bitirmez (sqlite3_complete), parça sonrakiyle birleştirilir
                string[] commands = script
                    .Split(';')
                    .Aggregate(new List<string>(), (parts, part) =>
                    {
                        // sqlite3_complete returns 0 while the text is still unfinished, such as
                        // inside a quoted string or a trigger's BEGIN...END. For 'CREATE TRIGGER g
                        // AFTER INSERT ON a BEGIN UPDATE b SET x=1; END;' the split gives 'CREATE
                        // ... SET x=1', ' END' and ''. The first piece plus ';' is incomplete, so
                        // ' END' is appended after a restored ';'. Then '... END;' is complete, so
                        // '' starts a new piece, which the filter later drops.
                        if (parts.Count > 0 && raw.sqlite3_complete(parts[^1] + ";") == 0)
                            parts[^1] += ";" + part;
                        else
                            parts.Add(part);
                        return parts;
                    })
                    // Komuttan önceki yorum satırları atılır, yalnız yorumdan oluşan parça boş kalır
                    .Select(cmd => Regex.Replace(cmd, @"^(\s*(--[^\n]*|/\*.*?\*/))*", "", RegexOptions.Singleline).Trim())
                    .Where(cmd => !string.IsNullOrWhiteSpace(cmd) && !cmd.StartsWith("--") && !cmd.StartsWith("/*"))
                    .ToArray();

                // SQLite bağlantısı
                using (IDbConnection db = new SqliteConnection(Core.AppSettingLocal.ConnectionString))
                {
                    // Her komutu sırayla çalıştır
                    foreach (string command in commands)
                    {
                        // As in the SQL Server version, a failing command is logged and printed
                        // and the loop continues, so later commands still run.
                        try
                        {
                            db.Execute(command);
                            ULog.Information("Başarılı SQL Komutu Çalıştırıldı: " + command);
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = $"Hata Oluştu:\r\nSQL: {command}\r\nHata: {ex.Message}\r\n-----------------";
                            ULog.Error($"SQL komutu çalışma hatası: " + command);
                            Console.WriteLine(errorMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ExecuteUpdateScript hata oluştu: " + ex.Message);
                ULog.Error("ExecuteUpdateScript hatası: " + ex.Message + " - " + JsonConvert.SerializeObject(ex));
                throw;
            }
        }

        // Sync Query
        public IEnumerable<T> RunQuery<T>(string query, object param = null)
        {
            // Buffered ToList reads all rows before the connection is disposed.
            using (var connection = new SqliteConnection(ConnectionString))
                if (param != null)
                    return connection.Query<T>(query, param, buffered: true).ToList();
                else
                    return connection.Query<T>(query, null, buffered: true).ToList();
        }

        public async Task<IEnumerable<T>> RunQueryAsync<T>(string query, object param = null)
        {
            // Awaiting inside the using keeps the connection open until the query has completed.
            using (var connection = new SqliteConnection(ConnectionString)) 
                if(param != null)
                    return await connection.QueryAsync<T>(query, param);
                else
                    return await connection.QueryAsync<T>(query, null);
        }
        
        // Sync Execute
        public int RunExecute(string query, object param = null)
        {
            using (var connection = new SqliteConnection(ConnectionString))
                if (param == null)
                    return connection.Execute(query, null);
                else
                    return connection.Execute(query, param);
        }

        // Async Execute
        public async Task<int> RunExecuteAsync(string query, object param = null)
        {
            using (var connection = new SqliteConnection(ConnectionString))
                if (param == null)
                    return await connection.ExecuteAsync(query, null);
                else
                    return await connection.ExecuteAsync(query, param);
        }

        public T QueryFirstOrDefault<T>(string query, object param = null)
        {
            // Returns default(T) when the query yields no row, and maps only the first row
            // otherwise.
            using (var connection = new SqliteConnection(ConnectionString))
                if (param != null)
                    return connection.QueryFirstOrDefault<T>(query,param: param);
                else
                    return connection.QueryFirstOrDefault<T>(query);
        }

        public async Task<T> QueryFirstOrDefaultAsync<T>(string query, object param = null)
        {
            using (var connection = new SqliteConnection(ConnectionString))
                if (param != null)
                    return await connection.QueryFirstOrDefaultAsync<T>(query, param: param);
                else
                    return await connection.QueryFirstOrDefaultAsync<T>(query);
        }

        /// <summary>
        /// Veritabanı bağlantısını kontrol eder
        /// </summary>
        public bool DatabaseExit()
        {
            try
            {
                // Opening is the whole probe: true means Open succeeded. Any exception is logged
                // with only its message and reported as false, so callers never see the exception
                // itself.
                using (var connection = new SqliteConnection(ConnectionString))
                {
                    connection.Open();
                    return true;
                }
            }
            catch (Exception ex)
            {
                ULog.Error("Veritabanı bağlantısı hatası: " + ex.Message);
                return false;
            }
        }
    }
}
