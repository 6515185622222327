// Stands in for the game's server: the data transfer calls json_record and json_read of ServerAPI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using LitJson;

public class Program {
	private class Record {
		public Dictionary<string, string> fields;
		public string password;
		public bool used;
	}

	private static Dictionary<string, Record> records = new Dictionary<string, Record>();
	private static Random random = new Random();

	public static void Main(string[] args) {
		int port = 8080;
		if(args.Length > 0) {
			port = int.Parse(args[0]);
		}
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
		while(true) {
			HttpListenerContext context = listener.GetContext();
			Dictionary<string, string> fields = new Dictionary<string, string>();
			string rawUrl = context.Request.RawUrl;
			if(rawUrl.IndexOf('?') >= 0) {
				readFields(rawUrl.Substring(rawUrl.IndexOf('?') + 1), fields);
			}
			if(context.Request.HasEntityBody) {
				StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
				readFields(reader.ReadToEnd(), fields);
			}
			string path = context.Request.Url.AbsolutePath;
			JsonData answer = null;
			if(path == "/senhime/tool/json_record") {
				answer = jsonRecord(fields);
			}
			else if(path == "/senhime/tool/json_read") {
				answer = jsonRead(fields);
			}
			if(answer == null) {
				Console.WriteLine(context.Request.HttpMethod + " " + path + " -> 404");
				context.Response.StatusCode = 404;
				context.Response.Close();
				continue;
			}
			Console.WriteLine(context.Request.HttpMethod + " " + path + " -> " + (string)answer["result_code"]);
			byte[] body = Encoding.UTF8.GetBytes(answer.ToJson());
			context.Response.ContentType = "application/json; charset=utf-8";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	// Query string or form body: key=value pairs joined by '&', '+' for a space.
	private static void readFields(string text, Dictionary<string, string> fields) {
		foreach(string pair in text.Split('&')) {
			if(pair == string.Empty) continue;
			int eq = pair.IndexOf('=');
			string key = eq < 0 ? pair : pair.Substring(0, eq);
			string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
			fields[Uri.UnescapeDataString(key.Replace('+', ' '))] = Uri.UnescapeDataString(value.Replace('+', ' '));
		}
	}

	private static string field(Dictionary<string, string> fields, string key) {
		string value;
		if(fields.TryGetValue(key, out value)) {
			return value;
		}
		return "0";
	}

	private static string newString(string letters, int length) {
		StringBuilder text = new StringBuilder();
		for(int i = 0; i < length; i++) {
			text.Append(letters[random.Next(letters.Length)]);
		}
		return text.ToString();
	}

	// Keeps the record under a new code and password and answers them.
	private static JsonData jsonRecord(Dictionary<string, string> fields) {
		string code = newString("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 8);
		while(records.ContainsKey(code)) {
			code = newString("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 8);
		}
		Record record = new Record();
		record.fields = fields;
		record.password = newString("0123456789", 6);
		records[code] = record;

		JsonData answer = new JsonData();
		answer["result_code"] = "200";
		answer["usrId"] = fields.ContainsKey("usrId") ? fields["usrId"] : string.Empty;
		answer["relation_code"] = code;
		answer["password"] = record.password;
		return answer;
	}

	// Answers the kept record once; a used code is "201", a wrong code or password a message.
	private static JsonData jsonRead(Dictionary<string, string> fields) {
		JsonData answer = new JsonData();
		Record record;
		if(!fields.ContainsKey("relation_code") || !records.TryGetValue(fields["relation_code"], out record)
		   || !fields.ContainsKey("password") || fields["password"] != record.password) {
			answer["result_code"] = "202";
			answer["message"] = "引継ぎコードまたは\nパスワードが違います。";
			return answer;
		}
		if(record.used) {
			answer["result_code"] = "201";
			return answer;
		}
		record.used = true;
		Dictionary<string, string> kept = record.fields;

		answer["result_code"] = "200";
		JsonData user = new JsonData();
		// The record carries no nickname, so none is answered.
		user["nickname"] = string.Empty;
		string[] userKeys = { "rank", "rp", "gold", "ap", "gem", "new_stage", "side_stage", "lap" };
		foreach(string key in userKeys) {
			user[key] = field(kept, key);
		}
		answer["user_data"] = user;

		// Units 1 to 10; a unit the record lacks is answered as not owned (skill_level "0").
		JsonData chara = new JsonData();
		for(int i = 1; i <= 10; i++) {
			JsonData unit = new JsonData();
			unit["exp"] = field(kept, "exp" + i);
			unit["skill_level"] = field(kept, "skilllv" + i);
			chara[i.ToString()] = unit;
		}
		answer["chara_data"] = chara;

		// Every mission row: the record holds "<name>_c_flg" for the cleared ones and the kill
		// count of each enemy group as "enemy<group>_num".
		JsonData mission = new JsonData();
		int[] story = { 1, 5, 10 };
		foreach(int n in story) {
			mission["STORY_" + n] = missionRow(field(kept, "story" + n + "_c_flg"), "0");
		}
		int[] star = { 10, 30, 50, 100, 150 };
		foreach(int n in star) {
			mission["STAR_" + n] = missionRow(field(kept, "star" + n + "_c_flg"), "0");
		}
		for(int group = 1; group <= 5; group++) {
			for(int n = 1; n <= 5; n++) {
				mission["ENEMY_" + group + "_" + n] = missionRow(field(kept, "enemy" + group + n + "_c_flg"), field(kept, "enemy" + group + "_num"));
			}
		}
		answer["mission_data"] = mission;

		// Stage ratings stay at the top level as they came: "cl<stage>".
		foreach(KeyValuePair<string, string> p in kept) {
			if(p.Key.StartsWith("cl")) {
				answer[p.Key] = p.Value;
			}
		}
		return answer;
	}

	private static JsonData missionRow(string clearFlg, string value) {
		JsonData row = new JsonData();
		row["clear_flg"] = clearFlg;
		row["value"] = value;
		return row;
	}
}
