/*
 * Upgrade step 360 changes no objects and returns null instead of a list of changed objects.
 */
using System;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade360(ReadOnlyDatabase objects, string fileid)
        {
            return null;
        }
    }
}
