namespace TwoAccountsWebdotNet.Globalization
{
    /// <summary>The program's texts, one static property a text.</summary>
    public static partial class Strings
    {
        /// <summary>The text of the property of that name; the name in words when there is none.</summary>
        public static string GetPropertyValue(string name) =>
            typeof(Strings).GetProperty(name)?.GetValue(null) as string ?? System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])|_", " ").Trim();

        /// <summary>The number of businesses this trial build holds.</summary>
        public static string UniCodeChar => "1";

        public static string Back => "Back";
        public static string Folder => "Folder";
        public static string Folders => "Folders";
        public static string Name => "Name";
        public static string Upgrade_necessary => "Upgrade necessary";
        public static string User => "User";
        public static string Users => "Users";
        public static string Are_you_sure => "Are you sure?";
        public static string Delete => "Delete";
        public static string Cancel => "Cancel";
        public static string Username => "Username";
        public static string Email => "Email";
        public static string Password => "Password";
        public static string SmtpServerInfoText => "SMTP server for the forgotten-password mail";
        public static string EmailAddress => "Email address";
        public static string Hostname => "Hostname";
        public static string Port => "Port";
        public static string Update => "Update";
        public static string Where_you_are_logged_in => "Where you are logged in";
        public static string DeviceLoggedIn => "Device";
        public static string Date => "Date";
        public static string Logout => "Log out";
        public static string ThisComputer => "This computer";
        public static string ForgetPassword => "Forgot password";
        public static string Impersonate => "Impersonate";
        public static string XXX_Dr => "{0} Dr";
        public static string XXX_Cr => "{0} Cr";
        public static string Empty => "Empty";
        public static string Copy_to_clipboard => "Copy to clipboard";
        public static string Copied => "Copied";
        public static string View => "View";
        public static string Edit => "Edit";
        public static string Undo => "Undo";
        public static string Search => "Search";
        public static string AdvancedSearch => "Advanced search";
        public static string DuplicateEntries => "Duplicate entries";
        public static string Page_XXX_of_XXX => "Page {0} of {1}";
    }
}
