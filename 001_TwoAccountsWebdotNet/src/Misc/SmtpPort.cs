namespace TwoAccountsWebdotNet.Misc;

/// <summary>The SMTP ports the administrator chooses from; the value is the port number.</summary>
public enum SmtpPort { Smtp = 25, Smtps = 465, Submission = 587, Alternative = 2525 }
