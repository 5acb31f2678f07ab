// Local stand-in for the OpenAI Assistants service: answers create-thread-and-run, get-run and
// list-messages, replying with invoice JSON computed from the user's text by plain line rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Server
{
    static readonly Dictionary<string, JArray> threads = new();
    static readonly Dictionary<string, JObject> runs = new();
    static int next;

    static readonly Dictionary<string, string[]> fields = new()
    {
        ["Rechnungssteller"] = "Firmenname Kontaktperson Strasse Hausnummer Postleitzahl Ort Telefon Email Steuernummer Umsatzsteuernummer Betriebsnummer".Split(' '),
        ["Rechnungsempfaenger"] = "Firmenname Kontaktperson Strasse Hausnummer Postleitzahl Ort Telefon Email Kundennummer Steuernummer Umsatzsteuernummer".Split(' '),
        ["Rechnungsinformationen"] = "Rechnungsnummer Rechnungsdatum Leistungsdatum GesamtBetragNetto GesamtBetragUmsatzsteuerOhne GesamtBetragUmsatzsteuerGemindert GesamtBetragUmsatzsteuerStandard GesamtBetragBrutto".Split(' '),
        ["Rechnungspositionen"] = "Artikelnummer Positionstext Anzahl Einzelpreis Gesamtpreis".Split(' '),
    };

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]));
        Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/ (Enter stops)");
        if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                Handle(context);
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static void Handle(HttpListenerContext context)
    {
        var req = context.Request;
        var segments = req.Url.AbsolutePath.TrimEnd('/').Split('/');
        int n = segments.Length, code = 200;
        JToken reply;
        try
        {
            // Headers are never checked here, so a request without an Authorization key succeeds;
            // the real OpenAI API answers such a request with 401.
            lock (threads)
                if (req.HttpMethod == "POST" && n >= 2 && segments[n - 2] == "threads" && segments[n - 1] == "runs")
                    reply = CreateThreadAndRun(JObject.Parse(new StreamReader(req.InputStream).ReadToEnd()));
                else if (req.HttpMethod == "GET" && n >= 4 && segments[n - 4] == "threads" && segments[n - 2] == "runs" && runs.ContainsKey(segments[n - 1]))
                    reply = runs[segments[n - 1]];
                else if (req.HttpMethod == "GET" && n >= 3 && segments[n - 3] == "threads" && segments[n - 1] == "messages" && threads.ContainsKey(segments[n - 2]))
                    reply = ListMessages(threads[segments[n - 2]], req.QueryString["order"]);
                else
                    (code, reply) = (404, Error("No route for " + req.HttpMethod + " " + req.Url.AbsolutePath));
        }
        catch (Exception e)
        {
            (code, reply) = (500, Error(e.Message));
        }
        var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
        context.Response.StatusCode = code;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static JObject Error(string message) => new() { ["error"] = new JObject { ["message"] = message, ["type"] = "invalid_request_error" } };

    static JObject CreateThreadAndRun(JObject body)
    {
        var n = ++next;
        string threadId = "thread_" + n, runId = "run_" + n, assistant = (string)body["assistant_id"];
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var messages = new JArray();
        var text = new StringBuilder();
        foreach (var m in body["thread"]?["messages"] ?? new JArray())
        {
            var content = m["content"];
            var t = content.Type == JTokenType.String ? (string)content
                : string.Join("\n", content.Where(p => (string)p["type"] == "text").Select(p => (string)p["text"]));
            text.AppendLine(t);
            messages.Add(Message("msg_" + n + "_" + messages.Count, threadId, "user", t, now, null, null));
        }
        var answer = ToInvoiceJson(text.ToString());
        messages.Add(Message("msg_" + n + "_" + messages.Count, threadId, "assistant", answer, now, assistant, runId));
        threads[threadId] = messages;
        // The run is stored already completed, with the assistant reply in the thread. The real
        // service returns a queued run that must be polled until it completes.
        return runs[runId] = new JObject
        {
            ["id"] = runId, ["object"] = "thread.run", ["created_at"] = now, ["assistant_id"] = assistant,
            ["thread_id"] = threadId, ["status"] = "completed", ["started_at"] = now, ["expires_at"] = null,
            ["cancelled_at"] = null, ["failed_at"] = null, ["completed_at"] = now, ["required_action"] = null,
            ["last_error"] = null, ["incomplete_details"] = null, ["model"] = "gpt-4o", ["instructions"] = "",
            ["tools"] = new JArray(), ["metadata"] = new JObject(), ["temperature"] = 1.0, ["top_p"] = 1.0,
            ["usage"] = null, ["max_prompt_tokens"] = null, ["max_completion_tokens"] = null,
            ["truncation_strategy"] = new JObject { ["type"] = "auto", ["last_messages"] = null },
            ["response_format"] = "auto", ["tool_choice"] = "auto", ["parallel_tool_calls"] = true,
        };
    }

    static JObject Message(string id, string threadId, string role, string text, long now, string assistant, string runId) => new()
    {
        ["id"] = id, ["object"] = "thread.message", ["created_at"] = now, ["thread_id"] = threadId,
        ["status"] = "completed", ["incomplete_details"] = null, ["completed_at"] = now, ["incomplete_at"] = null,
        ["role"] = role, ["assistant_id"] = assistant, ["run_id"] = runId, ["attachments"] = new JArray(),
        ["metadata"] = new JObject(),
        ["content"] = new JArray(new JObject { ["type"] = "text", ["text"] = new JObject { ["value"] = text, ["annotations"] = new JArray() } }),
    };

    static JObject ListMessages(JArray messages, string order)
    {
        var list = messages.ToList();
        // Only order is read. limit, after and before are ignored, and has_more is always false,
        // while the real API returns 20 messages by default and pages the rest.
        if (order != "asc") list.Reverse();
        var data = new JArray(list);
        return new JObject
        {
            ["object"] = "list", ["data"] = data, ["first_id"] = data.First?["id"], ["last_id"] = data.Last?["id"], ["has_more"] = false,
        };
    }

    /// <summary>
    /// The answer comes from fixed line rules, not a model. A section name on its own line opens a
    /// section, and label: value lines fill known fields. IBAN and BIC lines build bank entries,
    /// and five-part semicolon lines become positions, so equal input always gives equal JSON.
    /// </summary>
    public static string ToInvoiceJson(string text)
    {
        var invoice = new JObject();
        foreach (var f in fields.Take(3))
            invoice[f.Key] = new JObject(f.Value.Select(name => new JProperty(name, null)));
        var banks = new JArray();
        var positions = new JArray();
        invoice["Rechnungssteller"]["Bankverbindungen"] = banks;
        invoice["Rechnungspositionen"] = positions;
        string section = null;
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            var head = line.TrimEnd(':').Trim().ToLowerInvariant().Replace("ä", "ae");
            var found = fields.Keys.FirstOrDefault(k => k.ToLowerInvariant() == head);
            if (found != null) { section = found; continue; }
            if (section == "Rechnungspositionen")
            {
                var parts = line.Split(';');
                if (parts.Length == 5)
                    positions.Add(new JObject(fields[section].Select((name, i) => new JProperty(name, parts[i].Trim()))));
                continue;
            }
            int colon = line.IndexOf(':');
            if (section == null || colon < 0) continue;
            string label = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
            if (section == "Rechnungssteller" && label.Equals("IBAN", StringComparison.OrdinalIgnoreCase))
                banks.Add(new JObject { ["IBAN"] = value, ["BIC"] = null });
            else if (section == "Rechnungssteller" && label.Equals("BIC", StringComparison.OrdinalIgnoreCase) && banks.Count > 0)
                banks.Last["BIC"] = value;
            else if (fields[section].FirstOrDefault(f => f.Equals(label, StringComparison.OrdinalIgnoreCase)) is string name)
                invoice[section][name] = value;
        }
        return invoice.ToString();
    }
}
