// Does the loading service's part and no more: fills GlobalVariables and IntegrationConsoles from
// App.config, then calls a public static method of Library.Procedures by its name, as the service
// does by reflection.
using Library;
using Library.DataAccess;
using Newtonsoft.Json;
using Serilog;
using Serilog.Core;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = ConfigurationManager.AppSettings;
            GlobalVariables.appsettings = settings;
            string work = Path.GetFullPath(settings["WorkFolder"] ?? "work");
            GlobalVariables.AppPath = Path.GetFullPath(settings["AppPath"] ?? work);
            GlobalVariables.logfile = Path.GetFullPath(settings["LogFile"] ?? Path.Combine(work, "Logs", "log.txt"));
            GlobalVariables.Errorlogfile = Path.GetFullPath(settings["ErrorLogFile"] ?? Path.Combine(work, "Logs", "error.txt"));
            GlobalVariables.EnableFileDeletion = settings["EnableFileDeletion"] == "true";

            IntegrationConsole console = new IntegrationConsole
            {
                AppPath = GlobalVariables.AppPath,
                LogFile = GlobalVariables.logfile,
                ErrorLogFile = GlobalVariables.Errorlogfile,
                EnableFileDeletion = GlobalVariables.EnableFileDeletion,
            };
            foreach (PropertyInfo folder in typeof(IntegrationConsole).GetProperties().Where(p => p.Name.EndsWith("Folder")))
                folder.SetValue(console, Path.GetFullPath(settings[folder.Name] ?? Path.Combine(work, folder.Name)).isDirectoryExist());
            IntegrationConsoles.globalVariables = console;

            using (Logger log = new LoggerConfiguration().WriteTo.Console().WriteTo.File(GlobalVariables.logfile).CreateLogger())
            {
                if (args.Length == 3 && args[0] == "sql")
                {
                    new SqlDataAccess(args[2]).ExecuteNonQuery<object>(File.ReadAllText(args[1]), null).GetAwaiter().GetResult();
                    Console.WriteLine($"Ran {args[1]}.");
                    return 0;
                }

                MethodInfo method = typeof(Procedures).GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Where(m => args.Length > 0 && m.Name == args[0] && m.GetParameters().Count(p => p.ParameterType != typeof(Logger)) == args.Length - 1)
                    .OrderBy(m => m.GetParameters().Count(p => p.ParameterType != typeof(string) && p.ParameterType != typeof(Logger)))
                    .FirstOrDefault();
                if (method == null)
                {
                    Console.Error.WriteLine("Usage: <ProcedureName> <arguments...>  |  sql <file.sql> <connection string>");
                    return 1;
                }

                int next = 1;
                object[] values = method.GetParameters()
                    .Select(p => p.ParameterType == typeof(Logger) ? log
                        : p.ParameterType == typeof(string) ? args[next++]
                        : JsonConvert.DeserializeObject(args[next++], p.ParameterType))
                    .ToArray();
                object result = method.Invoke(null, values);
                if (result is ITuple tuple)
                {
                    Console.WriteLine(tuple[0]);
                    Console.WriteLine(tuple[1]);
                }
                else
                {
                    Console.WriteLine(result);
                }
            }
            return 0;
        }
    }
}
