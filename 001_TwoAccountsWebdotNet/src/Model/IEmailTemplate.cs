namespace TwoAccountsWebdotNet.Model;

/// <summary>The subject and body of the e-mail a document is sent with (DotLiquid templates).</summary>
public interface IEmailTemplate
{
    string GetSubject();
    string GetBody();

    /// <summary>The names the subject and body print, such as title in {{ title }}.</summary>
    string[] GetMergeFields() => System.Text.RegularExpressions.Regex.Matches(GetSubject() + " " + GetBody(), @"{{\s*([\w.]+)").Select(x => x.Groups[1].Value).Distinct().ToArray();
}
