/*
 * Renders a backup form and handles its posts. The page's script posts the chosen name and options
 * with a key it generates, and reposts with the same key every 500 ms while the answer is empty.
 * InnerPost keeps one task per key in BackupDownload.BackupTasks, so repeated posts find the
 * backup already started. Once it finishes, the answer is a BackupDownload URL that the Download
 * button posts to, or a GDriveBackup URL for the Google Drive button. A failed backup is answered
 * with status 400 and the exception text.
 */
using System.Net;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The backup of a business: a copy of its file, made while it is in use, without the history, the
/// e-mails or the attachments that the user leaves out (GDriveBackup.BackupAsync). The page's script
/// posts the choices under a key of its own until the copy is made, and is answered with where to get
/// it: BackupDownload here, GDriveBackupUpload from GDriveBackup (the Google Drive button).
/// </summary>
[ProtoContract]
[Attributes.SettingsItemScreenshot("fa-database", nameof(Backup))]
sealed class Backup : BusinessTemplate
{
    internal override string GetTitle() => Strings.Backup;

    protected override void InnerGet2()
    {
        using (Element("form", ("id", "backup")))
        {
            // The suggested name is the business name followed by a space and the current local
            // date in year-month-day form.
            using (Div())
                InputText("Name", null, ApplicationData.Get(FileID).Single<Model.BusinessDetails>().Name + DateTime.Now.ToString(" yyyy-MM-dd"));
            // Each box starts checked and posts "true". An unchecked box is not sent at all, which
            // InnerPost reads as false.
            foreach (var part in new[] { "History", "Emails", "Attachments" })
                using (Div())
                    Write($"<label><input type=\"checkbox\" name=\"{part}\" value=\"true\" checked> {WebUtility.HtmlEncode(Strings.GetPropertyValue(part))}</label>");
        }
        // Both buttons run the same polling function and differ only in the URL posted to and the
        // follow-up given the returned link: download posts a form to it, upload posts to it and
        // shows the reply in the result div.
        using (Button(type: "button", @class: "btn btn-primary", onclick: $"backup('{ToUrl()}', download)"))
            Write(Strings.Download);
        using (Button(type: "button", @class: "btn btn-default", onclick: $"backup('{new GDriveBackup { FileID = FileID }.ToUrl()}', upload)"))
            Write("Google Drive");
        using (Div(id: "result")) { }
        // The key is created on the first call and passed on to every retry, so all polls of one
        // click hit the same server task.
        using (Script())
            Write("""
                function backup(url, then, key) {
                    var data = new FormData(document.getElementById('backup'));
                    data.append('Key', key = key || crypto.randomUUID());
                    fetch(url, { method: 'POST', body: data }).then(function (r) { return r.text().then(function (t) {
                        if (!r.ok) alert(t); else if (t) then(t); else setTimeout(function () { backup(url, then, key); }, 500);
                    }); });
                }
                function download(url) { var form = document.createElement('form'); form.method = 'POST'; form.action = url; document.body.appendChild(form); form.submit(); }
                function upload(url) { fetch(url, { method: 'POST' }).then(function (r) { return r.text(); }).then(function (t) { document.getElementById('result').innerHTML = t; }); }
                """);
    }

    protected override async Task InnerPost()
    {
        var form = await Request.ReadFormAsync();
        // Any missing or unparsable option becomes false through the TryParse && value pattern.
        var data = new GDriveBackup.FormData
        {
            Key = Guid.TryParse(form["Key"], out var key) ? key : default,
            Name = form["Name"],
            Attachments = bool.TryParse(form["Attachments"], out var attachments) && attachments,
            Emails = bool.TryParse(form["Emails"], out var emails) && emails,
            History = bool.TryParse(form["History"], out var history) && history,
        };
        Task<BackupDownload.BackupResult> task;
        // The lookup and the add happen under one lock, so two posts with the same key cannot both
        // start a backup. If the backup fails, reading x.Result inside the continuation throws, so
        // the stored task faults as well.
        lock (BackupDownload.BackupTasks)
            if (!BackupDownload.BackupTasks.TryGetValue(data.Key, out task))
                BackupDownload.BackupTasks.Add(data.Key, task = GDriveBackup.BackupAsync(FileID, data).ContinueWith(x => new BackupDownload.BackupResult { ContentDisposition = x.Result.ContentDisposition, BackupPath = x.Result.BackupPath }));
        // There are three outcomes. Success writes the download URL. A fault writes 400 and the
        // error. A task still running writes nothing, and that empty body makes the script poll
        // again.
        if (task.IsCompletedSuccessfully)
            Write(new BackupDownload { FileID = FileID, Task = data.Key }.ToUrl());
        else if (task.IsCompleted)
        {
            Response.StatusCode = (int)HttpStatusCode.BadRequest;
            Write(task.Exception.ToString());
        }
    }
}
