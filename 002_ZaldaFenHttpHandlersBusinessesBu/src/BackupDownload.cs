/*
 * Serves a finished backup to a user with full access on FileID. The Task id picks a
 * Task<BackupResult> from the shared static BackupTasks dictionary, and its result gives the file
 * path and download name. The file is streamed as an attachment and then deleted. An unknown id or
 * a missing file sends the user to the Backup page for the same FileID.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
	[ProtoContract]
	public sealed class BackupDownload : BusinessHandler
	{
	    public static Dictionary<System.Guid, Task<BackupResult>> BackupTasks = new Dictionary<System.Guid, Task<BackupResult>>();

		[ProtoMember(1)]
		public System.Guid Task;

		public sealed class BackupResult
		{
			public string ContentDisposition;
			public string BackupPath;
		}

		public override async Task Post()
		{
			// Without full access the method returns having written nothing.
			if (!GetCurrentUserPermissions(FileID).FullAccess)
			{
				return;
			}

		    Task<BackupResult> taskResult;
		    // The lock covers only the lookup, and reading Result below blocks until the backup
		    // task finishes.
		    lock (BackupTasks)
		    if(!BackupTasks.TryGetValue(Task, out taskResult))
		    {
				Response.Redirect(new Backup { FileID = FileID }.ToUrl());
				return;
            }
		    
		    if (!System.IO.File.Exists(taskResult.Result.BackupPath))
		    {
				Response.Redirect(new Backup { FileID = FileID }.ToUrl());
				return;
		    }

            try
            {
                using (var fs = System.IO.File.OpenRead(taskResult.Result.BackupPath))
                {
                    Response.ContentType = "application/octet-stream";
                    Response.Headers["Content-Disposition"] = "attachment; filename*=UTF-8''" + System.Uri.EscapeDataString(taskResult.Result.ContentDisposition);
                    Response.ContentLength = fs.Length;

                    var stopwatch = Features.Get<Stopwatch>();
                    // The request stopwatch is paused during the copy and restarted even if the
                    // copy throws.
                    stopwatch.Stop();
                    try
                    {
                        await fs.CopyToAsync(Response.Body);
                    }
                    finally
                    {
                        stopwatch.Start();
                    }
                }
            }
            finally
            {
                // The file is deleted even when streaming fails, so a repeat request redirects to
                // Backup.
                System.IO.File.Delete(taskResult.Result.BackupPath);
            }
        }
	}
}
