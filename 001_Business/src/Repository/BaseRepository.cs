/*
 * Wraps Dapper calls to SQL Server behind small query and execute helpers. Each helper opens its
 * own SqlConnection from the connection string captured in the constructor and disposes it before
 * returning, so calls share no connection state and can run in any order. UpdateScriptRun applies
 * update.sql from the working directory. It splits the script into batches on GO lines and runs
 * them one after another on a single connection.
 */
using System.Data;
using System.Text.RegularExpressions;
using Dapper;
using Microsoft.Data.SqlClient;
using Utilities;
using Newtonsoft.Json;

namespace Business.Repository
{
    public class BaseRepository
    {
        /// <summary>
        /// Read once in the constructor; every query and execute helper builds a fresh connection
        /// from it, so this string is the only state the class holds.
        /// </summary>
        private string ConnectionString;
        
        public BaseRepository()
        {
            ConnectionString = Core.AppSettingLocal.ConnectionString;
        }

        /// <summary>
        /// Update.sql dosyasını GO komutlarına göre ayırarak sırasıyla çalıştırır.
        /// USE/GO sorunlarını önlemek için komutları tek tek işler.
        /// </summary>
        public void UpdateScriptRun()
        {
            // The file is resolved against the process's current working directory, not the
            // assembly folder, so the result depends on where the process was started.
            string filePath = Path.Combine(Directory.GetCurrentDirectory(), "update.sql");

            // A missing file or a failure outside the per-batch loop is logged and rethrown. The
            // splitter below matches GO only when it stands alone on its line, with optional
            // blanks, so 'CREATE TABLE A\r\nGO\r\nINSERT ...' yields two batches while a line such
            // as 'GO 5' stays inside its batch.
            try
            {
                // Dosya var mı kontrol et
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException("update.sql dosyası bulunamadı: " + filePath);
                }

                // Dosyayı oku ve GO'lara göre böl
                string script = File.ReadAllText(filePath);

                // GO'lara göre komutları ayır (büyük/küçük harf duyarsız)
                string[] commands = Regex
                    .Split(script, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                    .Select(cmd => cmd.Trim())
                    .Where(cmd => !string.IsNullOrWhiteSpace(cmd))
                    .ToArray();

                // Bağlantı
                using (IDbConnection db = new SqlConnection(Core.AppSettingLocal.ConnectionString))
                {
                    // Her komutu sırayla çalıştır
                    foreach (string command in commands)
                    {
                        // Each batch has its own try, so a failing batch is logged and printed and
                        // the loop moves on; the method returns normally even if every batch
                        // failed. Dapper opens the closed connection on each Execute, so
                        // connection errors are also caught here.
                        try
                        {
                            db.Execute(command);
                            ULog.Information("Başarılı SQL Komutu Çalıştırıldı: "+command);
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = $"Hata Oluştu:\r\nSQL: {command}\r\nHata: {ex.Message}\r\n-----------------";
                            ULog.Error($"SQL komutu çalışma hatası: "+command);
                            Console.WriteLine(errorMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ExecuteUpdateScript hata oluştu: " + ex.Message);
                ULog.Error("ExecuteUpdateScript hatası: " + ex.Message+" - "+JsonConvert.SerializeObject(ex));
                // A bare throw keeps the original stack trace after the serialized exception has
                // been logged.
                throw;
            }
        }

        // Sync Query
        public IEnumerable<T> RunQuery<T>(string query, object param = null)
        {
            // ToList on a buffered query reads every row before the using block disposes the
            // connection, so callers can enumerate the result after this returns.
            using (var connection = new SqlConnection(ConnectionString))
                if (param != null)
                    return connection.Query<T>(query, param, buffered: true).ToList();
                else
                    return connection.Query<T>(query, null, buffered: true).ToList();
        }

        public async Task<IEnumerable<T>> RunQueryAsync<T>(string query, object param = null)
        {
            // The await sits inside the using, so the connection stays alive until QueryAsync
            // finishes; Dapper buffers async results by default, so the returned sequence is
            // complete.
            using (var connection = new SqlConnection(ConnectionString)) 
                if(param != null)
                    return await connection.QueryAsync<T>(query, param);
                else
                    return await connection.QueryAsync<T>(query, null);
        }

        // Sync Execute
        public int RunExecute(string query, object param = null)
        {
            // Returns Dapper's count of rows affected by the statement or statements in the query.
            using (var connection = new SqlConnection(ConnectionString))
                if (param == null)
                    return connection.Execute(query, null);
                else
                    return connection.Execute(query, param);
        }

        // Async Execute
        public async Task<int> RunExecuteAsync(string query, object param = null)
        {
            using (var connection = new SqlConnection(ConnectionString))
                if (param == null)
                    return await connection.ExecuteAsync(query, null);
                else
                    return await connection.ExecuteAsync(query, param);
        }

        public T QueryFirstOrDefault<T>(string query, object param = null)
        {
            // Yields default(T) when no row comes back, e.g. null for a class or 0 for int; when
            // there are several rows only the first is mapped.
            using (var connection = new SqlConnection(ConnectionString))
                if (param != null)
                    return connection.QueryFirstOrDefault<T>(query,param: param);
                else
                return connection.QueryFirstOrDefault<T>(query);
        }

        public async Task<T> QueryFirstOrDefaultAsync<T>(string query, object param = null)
        {
            using (var connection = new SqlConnection(ConnectionString))
                if (param != null)
                    return await connection.QueryFirstOrDefaultAsync<T>(query, param: param);
                else
                    return await connection.QueryFirstOrDefaultAsync<T>(query);
        }
    }
}
