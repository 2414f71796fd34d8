/*
 * Shows the export result page: if Key's temp file still exists, it announces the download and
 * starts it through a hidden frame pointing at PurgeDownload, otherwise it returns to Purge for
 * the same FileID.
 */
using System;
using System.IO;
using System.Net;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

[ProtoContract]
sealed class PurgeSuccess : BusinessTemplate
{
    [ProtoMember(1)]
    public Guid Key;
    [ProtoMember(2)]
    public string Filename;

    internal override string GetTitle() => Strings.Export;
    protected override void InnerGet2()
    {
        if (File.Exists(Path.Combine(Path.GetTempPath(), Key + ApplicationData.Extension)))
        {
            // Filename is HTML-encoded because it goes straight into the page markup.
            Write("Downloading... <b>" + WebUtility.HtmlEncode(Filename) + "</b>");
            string path = new PurgeDownload()
            {
                Key = Key,
                Filename = Filename,
            }.ToUrl();
            // The zero-size frame fetches the attachment while this page stays shown.
            IFrame(path, null, null, "w-0 h-0");
        }
        else
        {
            // Reached when the file is missing, for example after a download has already deleted
            // it.
            Response.Redirect(new Purge()
            {
                FileID = FileID,
            }.ToUrl());
        }
    }
}
