/*
 * Makes a trimmed copy of a business's SQLite database and uploads it to Google Drive over two
 * requests. GDriveBackup.InnerPost starts BackupAsync at most once per client-supplied Key and
 * keeps the task in the static BackupTasks dictionary. Once that task has succeeded, it replies
 * with a GDriveBackupUpload URL that carries the Key. GDriveBackupUpload.Post finds the task by
 * that Key and waits for the copy. It then signs in with a service-account certificate, uploads
 * the file and deletes it. All access to BackupTasks happens under a lock on the dictionary
 * itself.
 */
using ProtoBuf;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using static TwoAccountsWebdotNet.ApplicationData;
using TwoAccountsWebdotNet;
using Microsoft.AspNetCore.Http;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    [ProtoContract]
    internal sealed class GDriveBackup: BusinessTemplate
    {
        public sealed class FormData
        {
            public Guid Key;
            public string Name;
            public bool Attachments;
            public bool Emails;
            public bool History;
        }

        protected override async Task InnerPost()
        {
            var formData = await Request.ReadFormAsync();
            // bool.TryParse accepts only "true" or "false" in any letter case, so a missing field
            // or a value such as "on" counts as false. An unparsable Key becomes Guid.Empty, so
            // all such requests share one task entry.
            var rawData = new GDriveBackup.FormData
            {
                Key = Guid.TryParse(formData["Key"], out var key) ? key : default(Guid),
                Name = formData["Name"],
                Attachments = bool.TryParse(formData["Attachments"], out var attachments) && attachments,
                Emails = bool.TryParse(formData["Emails"], out var emails) && emails,
                History = bool.TryParse(formData["History"], out var history) && history
            };

            var originalFileName = Uri.UnescapeDataString(Request.Headers["X-File-Name"].ToString());
            Console.WriteLine(originalFileName);

            var businessFileId = FileID;
            Task<GDriveBackupUpload.BackupResult> task;
            // Checking and adding under one lock means concurrent posts with the same Key start
            // only one backup. Every later post reuses the stored task, whatever form values it
            // sends.
            lock (GDriveBackupUpload.BackupTasks)
            {
                if (!GDriveBackupUpload.BackupTasks.ContainsKey(rawData.Key))
                    GDriveBackupUpload.BackupTasks.Add(rawData.Key, BackupAsync(businessFileId, rawData));

                task = GDriveBackupUpload.BackupTasks[rawData.Key];
            }
            // While the task is still running, nothing is written, so the caller gets an empty 200
            // response and must post again to learn the outcome.
            if (task.IsCompletedSuccessfully)
                Write(new GDriveBackupUpload { FileID = FileID, Task = rawData.Key }.ToUrl());
            else if (task.IsCompleted)
            {
                // A finished task that did not succeed gives 400 with the exception text as the
                // body.
                Response.StatusCode = (int)HttpStatusCode.BadRequest;
                Write(task.Exception.ToString());
            }
        }

        internal static async Task<GDriveBackupUpload.BackupResult> BackupAsync(string business, FormData formData)
        {
            // The method yields here before doing any file work, so the call made inside the
            // caller's lock returns quickly.
            await Task.Delay(10);

            // The extension only affects the suggested download name. Both the source and temp
            // paths always use ".LanlaToWebdotNet".
            var extension = ".LanlaToWebdotNet";
            if (Whitelabel.IsEnabled)
            {
                extension = ".bak";
            }

            var tmpDir = Path.Combine(ApplicationData.BaseDirectory, "Temp");
            Directory.CreateDirectory(tmpDir);

            var srcPath = Path.Combine(ApplicationData.BaseDirectory, business + ".LanlaToWebdotNet");
            var dstPath = Path.Combine(tmpDir, Guid.NewGuid() + ".LanlaToWebdotNet");

            // SQLite's backup API copies the live database into a temp file with a fresh GUID
            // name, so the source is never changed by the trimming below.
            using (var conn = new SQLiteConnection(srcPath))
                conn.Backup(dstPath);

            // Trimming runs only if at least one option is off. For example, History=true,
            // Emails=false, Attachments=true drops just the Email and EmailAttachment tables.
            if (!formData.History || !formData.Attachments || !formData.Emails)
            {
                using (var conn = new SQLiteConnection(dstPath))
                {
                    conn.BeginTransaction();

                    if (!formData.History) conn.DropTable<Change>();

                    if (!formData.Emails)
                    {
                        conn.DropTable<Email>();
                        conn.DropTable<TwoAccountsWebdotNet.Model.Obsolete.Obsolete69.EmailAttachment>();
                    }

                    if (!formData.Attachments)
                    {
                        conn.DropTable<Blob>();

                        var attachmentType = new Guid("c4ef6523-9aad-4b73-9b85-568fd5fd72f4");
                        // Besides dropping Blob, it removes Object rows whose ContentType equals
                        // this fixed GUID, deleting them one key at a time.
                        var attachments = conn.Table<ApplicationData.Object>().Where(x => x.ContentType == attachmentType).ToArray();
                        foreach (var attachment in attachments) conn.Delete<ApplicationData.Object>(attachment.Key);
                    }

                    conn.Commit();
                    // VACUUM runs after Commit because SQLite cannot vacuum inside a transaction.
                    // It shrinks the file by reclaiming the pages of the dropped tables.
                    conn.Execute("VACUUM");
                }
            }

            // Name "Shop" with whitelabel enabled gives ContentDisposition "Shop.bak"; without it,
            // "Shop.LanlaToWebdotNet".
            return new GDriveBackupUpload.BackupResult
            {
                ContentDisposition = formData.Name + extension,
                BackupPath = dstPath
            };
        }
    }

    [ProtoContract]
    public sealed class GDriveBackupUpload : BusinessHandler
    {
        public sealed class BackupResult
        {
            public string ContentDisposition;
            public string BackupPath;
        }
        /// <summary>
        /// Static and shared by all requests; each entry is keyed by the Key from the backup form.
        /// </summary>
        public static Dictionary<Guid, Task<BackupResult>> BackupTasks = new Dictionary<Guid, Task<BackupResult>>();


        /// <summary>
        /// Carries the backup Key inside the URL that GDriveBackup writes.
        /// </summary>
        [ProtoMember(1)]
        public Guid Task;

        public override async Task Post()
        {
            // check if user is loggedin and have access rights
            if (!GetCurrentUserPermissions(FileID).FullAccess)
                return;

            System.Threading.Tasks.Task<BackupResult> task;
            bool found;
            lock (BackupTasks)
                found = BackupTasks.TryGetValue(Task, out task);
            if (!found)
            {
                Response.Redirect(new Backup { FileID = FileID }.ToUrl());
                return;
            }

            // Result blocks until the backup finishes. Once a previous post has uploaded and
            // deleted the file, a repeat post lands here and redirects.
            if (!System.IO.File.Exists(task.Result.BackupPath))
            {
                Response.Redirect(new Backup { FileID = FileID }.ToUrl());
                return;
            }

            // getting google drive information
            var googleDriveInfo = ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.GoogleDriveIntegration>();
            // The p12 certificate is read from the app's base directory; only its password comes
            // from the stored integration settings.
            var serviceAccountCredentialFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".credentials", "credentials.p12");

            string[] _Scopes = { Google.Apis.Drive.v3.DriveService.Scope.DriveFile };
            var serviceAccountEmail = googleDriveInfo.ServiceAccountEmail;
            var privateKeyPassword = googleDriveInfo.P12Password;
            var driveFolderId = googleDriveInfo.FolderId;

            var certificateFilePath = serviceAccountCredentialFilePath;

            // All three settings must be non-blank before any upload is tried.
            if (string.IsNullOrWhiteSpace(serviceAccountEmail) || string.IsNullOrWhiteSpace(privateKeyPassword) || string.IsNullOrWhiteSpace(driveFolderId))
            {
                Write("<div class='alert alert-danger' role='alert' style='margin-left: 18px;'>" +
                    "<strong>Error :</strong> Please fill up all available fields. " +
                    "</div>");
                return;
            }

            var filePath = task.Result.BackupPath;

            // do actual Upload to google drive
            X509Certificate2 certificate = null;

            try
            {
                // The Exportable flag lets the credential library use the certificate's private
                // key for signing. If loading fails, the temp copy is deleted and the error is
                // shown.
                certificate = new X509Certificate2(certificateFilePath, privateKeyPassword, X509KeyStorageFlags.Exportable);
            }
            catch (Exception ex)
            {
                var errorMessage = $"<div class='alert alert-danger' role='alert' style='margin-left: 18px;'>" +
                    $"<strong>Error :</strong> {ex} <hr> Please ensure all information is correct and contact. " +
                    "</div>";
                Write(errorMessage);
                File.Delete(task.Result.BackupPath);
                return;
            }


            try
            {
                // Create the Service Credentials
                var credential = new Google.Apis.Auth.OAuth2.ServiceAccountCredential(
                new Google.Apis.Auth.OAuth2.ServiceAccountCredential.Initializer(serviceAccountEmail, googleDriveInfo.TokenServerUrl ?? Google.Apis.Auth.OAuth2.GoogleAuthConsts.OidcTokenUrl)
                {
                    Scopes = _Scopes
                }.FromCertificate(certificate));

                // Create the Drive service
                var service = new Google.Apis.Drive.v3.DriveService(new Google.Apis.Services.BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = "LanlaTo web Google Drive Api",
                    BaseUri = googleDriveInfo.DriveBaseUri,
                });

                // Upload file Metadata
                var fileMetaData = new Google.Apis.Drive.v3.Data.File()
                {
                    Name = FileID + DateTime.Now.ToString("_yyyy_MM_dd_h:mm:ss_tt_") + Path.GetFileName(filePath),
                    MimeType = "",
                    Description = "LanlaTo web Database Backup",
                    Parents = new List<string>() { driveFolderId }
                };

                Google.Apis.Drive.v3.FilesResource.CreateMediaUpload request;

                // Create a new file on Google Drive
                using (var stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open))
                {
                    request = service.Files.Create(fileMetaData, stream, "");
                    // Only id and name are requested back, which are the two fields the success
                    // message shows.
                    request.Fields = "id, name";
                    // Upload runs synchronously inside the using block, so the file stream stays
                    // open until the upload is done.
                    request.Upload();
                }

                Google.Apis.Drive.v3.Data.File responseModel = request.ResponseBody;

                string resultTableRow = "";
                // If Drive returns no response body, an empty string is written instead of the
                // success panel.
                if (responseModel != null)
                {
                    resultTableRow = $"<div class='alert alert-success' role='alert' style='margin-left: 18px;overflow: overlay;'>Successfully uploaded to Google Drive. <hr> " +
                    $"<div><strong>File ID :</strong> {responseModel.Id} <br>" +
                    $"<strong>File Name :</strong> {responseModel.Name} <br>" +
                    $"<strong>File Url :</strong> https://drive.google.com/file/d/{responseModel.Id}/view </div> <hr></div>";
                }

                // The request's Stopwatch feature is paused around the write, so output time is
                // left out of its elapsed time.
                Features.Get<System.Diagnostics.Stopwatch>().Stop();
                Write(resultTableRow);
                Features.Get<System.Diagnostics.Stopwatch>().Start();
                File.Delete(task.Result.BackupPath);
            }
            catch (Exception ex)
            {
                var errorMessage = $"<div class='alert alert-danger' role='alert' style='margin-left: 18px;'>" +
                    $"<strong>Error :</strong> {ex} <hr> Please ensure all information is correct and contact." +
                    "</div>";
                Write(errorMessage);
                File.Delete(task.Result.BackupPath);
            }
            finally
            {
                // Runs on every path after the certificate load succeeds, so the certificate is
                // released whether the upload succeeds or fails.
                certificate?.Dispose();
            }
        }
    }
}
