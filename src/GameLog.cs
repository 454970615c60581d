/*
 * Records error and exception messages, plus explicit Log calls, into files under the persistent
 * data path, and on startup posts any exception file left from an earlier run to the "log/crash"
 * API. Start runs that upload, clears the execute log, flushes the messages buffered meanwhile and
 * only then subscribes to Unity's log events. Write buffers per path while isUploading is set;
 * otherwise it appends to the file, first writing a header line with user id and server prefix
 * that UploadException later reads back. The single instance is created lazily and kept across
 * scene loads.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using System.Text;

public class GameLog : MonoBehaviour
{
    static GameLog ptr;

    public static GameLog Instance
    {
        // Reuses an existing GameObject named GameLog or creates one, then adds the component only
        // if it is not already there.
        get
        {
            if (ptr == null)
            {
                string name = "GameLog";
                GameObject obj = GameObject.Find(name);
                if (obj == null)
                {
                    obj = new GameObject(name);
                }
                ptr = NGUITools.AddMissingComponent<GameLog>(obj);
            }
            return ptr;
        }

    }

    public string fileException;
    public string fileLog;
    public bool isUploading;
    Dictionary<string, List<string>> cache = new Dictionary<string, List<string>>();
    /// <summary>
    /// Decremented before the check in LogMessage, so a starting value of 5 writes four errors (at
    /// 4, 3, 2 and 1) and drops every later one.
    /// </summary>
    public int errorLimit = 5;

    void Awake()
    {
        // Messages logged before Start finishes are buffered under the final log path.
        this.fileLog = Application.persistentDataPath + "/execute.log";
        this.isUploading = true;
    }

    IEnumerator Start()
    {
        DontDestroyOnLoad(gameObject);
        // Keeps Write buffering while the old exception file is uploaded, so new entries do not
        // land in a file that may be deleted afterwards.
        this.isUploading = true;
        yield return StartCoroutine(this.UploadException());
        yield return StartCoroutine(this.UploadExecute());
        this.isUploading = false;

        foreach (var pair in this.cache)
        {
            foreach (var msg in pair.Value)
            {
                this.Write(pair.Key, msg);
            }
        }

        // Subscribing only after the flush keeps the order: buffered messages reach the files
        // before any new ones.
        Application.logMessageReceived += LogMessage;
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= LogMessage;
    }

    IEnumerator UploadException()
    {
        this.fileException = Application.persistentDataPath + "/exception.log";
        FileInfo info = new FileInfo(this.fileException);
        // With no file nothing is sent, and the wait loop below exits at once.
        bool wait = info.Exists;
        bool uploaded = false;

        long create_time = 0;
        string platform = "android";

        if (info.Exists)
        {
            create_time = (long)((info.CreationTimeUtc.Subtract(Utility.date1970).TotalSeconds));

            var user_id = string.Empty;
            var prefix = string.Empty;
            var msg = string.Empty;

            using (StreamReader sr = info.OpenText())
            {
                try
                {
                    // The first line is the header that Write creates; the rest of the file is the
                    // message body.
                    string s = sr.ReadLine();
                    string str2 = ThreadSave.GetValue(s, null, null);
                    var t = SimpleJSON.JSONNode.Parse(str2);
                    user_id = t["user_id"];
                    prefix = t["prefix"];
                    msg = sr.ReadToEnd();
                }
                catch { }
            }

            Hashtable param = new Hashtable();
            {
                var json = SimpleJSON.JSONNode.Parse("{}");
                json["user_id"] = new JSONData(user_id ?? string.Empty);
                json["prefix"] = new JSONData(prefix ?? string.Empty);
                json["create_time"] = new JSONData(create_time);
                json["error_msg"] = new JSONData(msg ?? string.Empty);
                json["platform"] = new JSONData(platform);

                param["log"] = json.ToString();

                // The first callback lets the file be deleted after the wait; the second only ends
                // the wait, so the file stays for the next start.
                APIRequest.APICall("log/crash", NetworkHandler.HTTP_METHOD_POST, param, (data) =>
                {
                    wait = false;
                    uploaded = true;
                }, () =>
                {
                    wait = false;
                    uploaded = false;
                }, 60f, false, false, false, null);
            }
        }

        while (wait)
            yield return null;

        if (uploaded)
            File.Delete(this.fileException);
    }

    IEnumerator UploadExecute()
    {
        this.fileLog = Application.persistentDataPath + "/execute.log";

        // The execute log is cleared on each start, so it only holds entries from the current run.
        File.Delete(this.fileLog);

        yield return null;
    }

    public void LogMessage(string condition, string stackTrace, LogType type)
    {
        if (!Application.isPlaying)
            return;

        StringBuilder log = new StringBuilder();

        // Only errors and exceptions are written; Log and Assert, and types with no case here such
        // as warnings, are ignored.
        switch (type)
        {
            case LogType.Assert:
            case LogType.Log:
                break;
            case LogType.Error:
            case LogType.Exception:
                if (--this.errorLimit > 0)
                {
                    log.AppendFormat("[{2:HH:mm:ss}][{0}] {1}", type, condition, GameTime.Instance.ServerTime);
                    log.AppendLine(stackTrace);
                    Write(fileException, log.ToString());
                }

                break;
        }
    }

    void Write(string path, string msg)
    {
        // Buffered messages are grouped by target path and replayed by Start in per-path order.
        if (this.isUploading)
        {
            if (!this.cache.ContainsKey(path))
                this.cache[path] = new List<string>();

            this.cache[path].Add(msg);
        }
        else
        {
            if(string.IsNullOrEmpty(msg))
                return;

            if (File.Exists(path) == false)
            {
                var user_id = string.Empty;
                var prefix = string.Empty;

                PlayerData info = MainGameController.RunningGame.playerInfo;

                if (info != null)
                {
                    user_id = info.UserID;
                    prefix = info.ServerPrefix;
                }

                // Without both values no file is created, so the message below is dropped until
                // player data is available.
                if (!string.IsNullOrEmpty(user_id) && !string.IsNullOrEmpty(prefix))
                {
                    var t = SimpleJSON.JSONNode.Parse("{}");
                    t["user_id"] = user_id;
                    t["prefix"] = prefix;

                    var str2 = ThreadSave.SetValue(t.ToString()) + Environment.NewLine;
                    File.WriteAllText(path, str2);
                }
            }

            if (File.Exists(path))
            {
                File.AppendAllText(path, msg);
            }
        }
    }

    internal static void Log(string msg, params object[] @params)
    {
        // Formatting is skipped without arguments, so a message containing braces is written as it
        // is.
        if (@params != null && @params.Length > 0)
            msg = string.Format(msg, @params);

        Instance.Write(Instance.fileLog, msg + Environment.NewLine);
    }
}
