namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>What became of an e-mail of a business; SendEmail keeps only those the server accepted.</summary>
public enum EmailStatus { Sent }
