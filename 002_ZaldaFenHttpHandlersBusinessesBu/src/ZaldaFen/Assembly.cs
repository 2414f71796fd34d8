using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldaFen
{
    /// <summary>Maps the first segment of a URL path to its handler type (<see cref="HttpHandler.GetPath"/>).</summary>
    internal static class Assembly
    {
        static readonly Dictionary<string, Type> handlers = typeof(Assembly).Assembly.GetTypes()
            .Where(x => typeof(HttpHandler).IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters)
            .GroupBy(HttpHandler.GetPath)
            .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

        // "/" opens the program's start page, the list of businesses.
        static Assembly() => handlers[""] = typeof(HttpHandlers.Businesses.Businesses);

        public static bool ContainsHttpHandler(string path) => handlers.ContainsKey(path);

        public static Type GetHttpHandlerType(string path) => handlers[path];
    }
}
