namespace TwoAccountsWebdotNet.Model;

/// <summary>The subject and body of the e-mail a document is sent with (DotLiquid templates).</summary>
public interface IEmailTemplate
{
    string GetSubject();
    string GetBody();
}
