namespace TwoAccountsWebdotNet.Model.Enums;

/// <summary>How a custom field is entered and shown; Date and DatePicker values are stored as yyyy-M-d text.</summary>
public enum CustomFieldStyle { Text, Date, DatePicker, Number }
