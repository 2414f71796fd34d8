/*
 * On each GET, emits a script that stores the browser's timezone offset in a cookie, reads that
 * cookie back into TimezoneOffset when it parses as an integer, then hands off to InnerGet3.
 */
using Microsoft.AspNetCore.Http;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract class BusinessTemplateWithTimezone : BusinessTemplate
{
    public int TimezoneOffset;
    protected sealed override void InnerGet2()
    {
        using (Script(false))
            Write(
                $"document.cookie = 'timezoneOffset='+new Date().getTimezoneOffset();");

        // The cookie comes from this request, so the script above only affects later requests; on
        // a first visit TimezoneOffset stays 0.
        if (Request.Cookies.ContainsKey("timezoneOffset") &&
            int.TryParse(Request.Cookies["timezoneOffset"].ToString(), out var timezoneOffset))
            TimezoneOffset = timezoneOffset;

        InnerGet3();
    }

    protected virtual void InnerGet3()
    {
    }
}
