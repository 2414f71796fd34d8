/*
 * Performs no conversion and returns null rather than a list of records.
 */
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        private static IEnumerable<Object> Upgrade142(ReadOnlyDatabase objects, string fileId)
        {
            return null;
        }
    }
}
