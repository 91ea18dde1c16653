// Stand-in for the app's web server (PHP pages over SQL Server), on SQLite: POST, form fields in,
// JSON out ({"status":200,"data":…} or {"status":<code>,"message":"…"}). The SQL that the app sends
// is run as it comes, with T-SQL's "Top n" turned into LIMIT n and N'…' into '…'; its own SQL takes
// values as parameters. SMS goes to a stand-in that prints it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Server
{
    public class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string connection;

        /// <summary>Serves at prefix (e.g. http://127.0.0.1:8012/) with the SQLite file databaseFile.</summary>
        public WebServer(string prefix, string databaseFile)
        {
            connection = new SqliteConnectionStringBuilder { DataSource = databaseFile }.ToString();
            using (var db = Open())
                Execute(db, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();

        SqliteConnection Open()
        {
            var db = new SqliteConnection(connection);
            db.Open();
            return db;
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                object answer;
                try
                {
                    using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                    answer = Answer(context.Request.Url.AbsolutePath.Trim('/'), Form(reader.ReadToEnd()));
                }
                catch (SqliteException e)
                {
                    Console.WriteLine("server: " + e.Message);
                    answer = Message(500, "خطا در پایگاه داده");
                }
                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        static Dictionary<string, string> Form(string body) =>
            body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");

        static object Message(int status, string message) => new { status, message };
        static object Data(object data) => new { status = 200, data };

        object Answer(string page, Dictionary<string, string> form)
        {
            string Field(string name) => form.TryGetValue(name, out var v) ? v.Trim() : "";
            using var db = Open();
            switch (page)
            {
                case "Confirm.php": return Confirm(db, Field("Phone"), Field("Verify"), Field("token"), Field("Key"), Field("Data"), Field("AndroidId"));
                case "Select.php":
                case "SelectChild.php":
                    if (Field("update").Length > 0) Execute(db, Translate(form["update"]));
                    var select = Field("select").Length > 0 ? form["select"] : "*";
                    var where = Field("where").Length > 0 ? " WHERE " + form["where"] : "";
                    return Data(Query(db, Translate("SELECT " + select + " FROM " + Field("model") + where)));
                case "SendSms.php":
                    var user = Query(db, "SELECT * FROM UserTbl WHERE Phone = $p", ("$p", Field("phone"))).FirstOrDefault();
                    if (user == null) return Message(404, "کاربری با این شماره پیدا نشد!");
                    Execute(db, "UPDATE UserTbl SET Pass = $t WHERE Id = $id", ("$t", Field("token")), ("$id", user["Id"]));
                    Sms(Field("phone"), Field("token"));
                    return new { status = 200 };
                case "SendRequest.php":
                    Execute(db, "INSERT INTO RequestTbl (Phone) VALUES ($p)", ("$p", Field("phone")));
                    return new { status = 200, message = "درخواست شما ثبت شد" };
                default:
                    return Message(404, "صفحه پیدا نشد");
            }
        }

        object Confirm(SqliteConnection db, string phone, string verify, string token, string key, string data, string androidId)
        {
            if (phone.Length == 0) return Message(400, "شماره همراه را وارد کنید!");
            Dictionary<string, object> User() => Query(db, "SELECT * FROM UserTbl WHERE Phone = $p", ("$p", phone)).FirstOrDefault();
            var user = User();
            if (token.Length > 0)
            {
                if (user == null)
                {
                    Execute(db, "INSERT INTO UserTbl (Phone, Pass) VALUES ($p, $t)", ("$p", phone), ("$t", token));
                    user = User();
                    Execute(db, "INSERT INTO TreeTbl (CreatorId) VALUES ($u)", ("$u", user["Id"]));
                    var tree = Scalar(db, "SELECT last_insert_rowid()");
                    Execute(db, "INSERT INTO NodeTbl (TreeId, Name, isMain) VALUES ($t, 'جد بزرگ', 1)", ("$t", tree));
                    Execute(db, "INSERT INTO NodeTbl (TreeId, ParentId, Name, Phone, X, Y, Roll) VALUES ($t, last_insert_rowid(), 'اسم تو', $p, 0, -2, 2)", ("$t", tree), ("$p", phone));
                }
                Execute(db, "UPDATE UserTbl SET Pass = $t WHERE Id = $id", ("$t", token), ("$id", user["Id"]));
                Sms(phone, token);
            }
            else if (user == null) return Message(404, "کاربری با این شماره پیدا نشد!");
            else if (!verify.Equals(user["Pass"])) return Message(401, "کد وارد شده درست نیست!");
            Execute(db, "UPDATE UserTbl SET Key = $k, Data = $d, AndroidId = $a WHERE Id = $id", ("$k", key), ("$d", data), ("$a", androidId), ("$id", user["Id"]));
            Execute(db, "UPDATE NodeTbl SET Key = $k WHERE Phone = $p", ("$k", key), ("$p", phone));
            user = User();
            var trees = Query(db, "SELECT T.*, (SELECT Family FROM NodeTbl WHERE TreeId = T.Id AND isMain = 1 AND NodeActive = 1) AS MainFamily FROM TreeTbl T " +
                "WHERE T.Active = 1 AND (T.CreatorId = $u OR T.Id IN (SELECT TreeId FROM NodeTbl WHERE Phone = $p AND NodeActive = 1)) ORDER BY T.Id", ("$u", user["Id"]), ("$p", phone));
            return Data(new { user, trees });
        }

        static void Sms(string phone, string code) => Console.WriteLine("SMS to " + phone + ": " + code);

        /// <summary>T-SQL to SQLite: N'…' to '…', and "Top n" to LIMIT n at the end.</summary>
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            var top = Regex.Match(sql, @"\bTop\s+(\d+)\b", RegexOptions.IgnoreCase);
            return top.Success ? sql.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value : sql;
        }

        static SqliteCommand Command(SqliteConnection db, string sql, (string, object)[] values)
        {
            var command = db.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in values) command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        static void Execute(SqliteConnection db, string sql, params (string, object)[] values) => Command(db, sql, values).ExecuteNonQuery();
        static object Scalar(SqliteConnection db, string sql) => Command(db, sql, new (string, object)[0]).ExecuteScalar();

        static List<Dictionary<string, object>> Query(SqliteConnection db, string sql, params (string, object)[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using var reader = Command(db, sql, values).ExecuteReader();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>();
                for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(row);
            }
            return rows;
        }
    }
}
