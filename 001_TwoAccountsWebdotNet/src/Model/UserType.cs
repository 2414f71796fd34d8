namespace TwoAccountsWebdotNet.Model;

/// <summary>Admin: every business and the users; Restricted: what <see cref="User.Businesses"/> grants; Reader: only reads.</summary>
public enum UserType { Restricted, Reader, Admin }
