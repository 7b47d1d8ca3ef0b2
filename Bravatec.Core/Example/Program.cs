using System;
using System.IO;
using Bravatec.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bravatec.Core.Example
{
    /// <summary>
    /// Reads one admin model from JSON (a file, or standard input for "-"), prints what it read,
    /// changes one property and prints the notifications raised, then writes the JSON back.
    /// Usage: Model file|- Property=value
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3 || !args[2].Contains("="))
            {
                Console.Error.WriteLine("usage: Model file|- Property=value   (e.g. EmployeeDetail employee.json Surname=Smith)");
                return 2;
            }

            Type type = typeof(Base).Assembly.GetType("Bravatec.Core.Models.Api.Admin." + args[0], true);
            string json = args[1] == "-" ? Console.In.ReadToEnd() : File.ReadAllText(args[1]);
            var model = (NotifyChangedProperty)JsonConvert.DeserializeObject(json, type);

            Console.WriteLine("read " + type.Name + ":");
            foreach (var p in type.GetProperties())
            {
                Console.WriteLine("  " + p.Name + " = " + (p.GetValue(model) ?? "null"));
            }

            model.PropertyChanged += (s, e) => Console.WriteLine("changed: " + e.PropertyName);
            string name = args[2].Substring(0, args[2].IndexOf('='));
            string value = args[2].Substring(name.Length + 1);
            var property = type.GetProperty(name) ?? throw new ArgumentException("no property " + name + " on " + type.Name);
            property.SetValue(model, value == "null" ? null : new JValue(value).ToObject(property.PropertyType));

            Console.WriteLine(JsonConvert.SerializeObject(model, Formatting.Indented));
            return 0;
        }
    }
}
