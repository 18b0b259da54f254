// Replacement for the gvs production database program (not to be had here). It keeps operators,
// the production plan, recorded work and test history in gvs.json beside it, and "prints" labels
// as text files into the labels folder beside it. Its answers go to standard output: JSON for the
// lists, "OK" when a record or label is done, "Command failed." for anything else.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class Program
{
    static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

    static int Main(string[] a)
    {
        string file = Path.Combine(Dir, "gvs.json");
        JObject db = JObject.Parse(File.ReadAllText(file));
        string answer = null;
        switch (a.Length == 0 ? "" : a[0])
        {
            case "-get_darbuotojai":        // -get_darbuotojai <department>
                if (a.Length == 2)
                    answer = new JObject(new JProperty("DarbList", new JArray(db["DarbList"].Where(o => (string)o["skyrius"] == a[1])))).ToString();
                break;
            case "-get_plan":               // -get_plan <product> <department>
                if (a.Length == 3)
                    answer = new JObject(new JProperty("gamPlamList", new JArray(db["gamPlamList"].Where(o => (string)o["gamName"] == a[1] && (int)o["likesKiekis"] > 0)))).ToString();
                break;
            case "-insert_work":            // -insert_work <department> <order> <product> <operator> <count>
                JToken order = a.Length == 6 ? db["gamPlamList"].FirstOrDefault(o => (string)o["lydNr"] == a[2]) : null;
                int count;
                if (order != null && int.TryParse(a[5], out count))
                {
                    order["likesKiekis"] = (int)order["likesKiekis"] - count;
                    ((JArray)db["work"]).Add(Record(a, "department", "order", "product", "operator", "count"));
                    answer = "OK";
                }
                break;
            case "-insert_history":         // -insert_history <sn> <product> <department> <version> <order> <operator> <customer> <count>
                if (a.Length == 9)
                {
                    ((JArray)db["history"]).Add(Record(a, "sn", "product", "department", "version", "order", "operator", "customer", "count"));
                    answer = "OK";
                }
                break;
            case "-print_label":            // -print_label <name> <version> <sn> <operator number>
                if (a.Length == 5)
                    answer = Print("label_" + a[3], a[1] + " " + a[2] + "\nSN: " + a[3] + "\nOp: " + a[4]);
                break;
            case "-print_error":            // -print_error <text>
                if (a.Length == 2)
                    answer = Print("error_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"), a[1]);
                break;
        }
        if (answer == null)
        {
            Console.WriteLine("Command failed.");
            return 1;
        }
        File.WriteAllText(file, db.ToString());
        Console.WriteLine(answer);
        return 0;
    }

    static JObject Record(string[] a, params string[] names)
    {
        JObject r = new JObject(new JProperty("time", DateTime.Now.ToString("s")));
        for (int i = 0; i < names.Length; i++)
            r[names[i]] = a[i + 1];
        return r;
    }

    static string Print(string name, string text)
    {
        Directory.CreateDirectory(Path.Combine(Dir, "labels"));
        File.WriteAllText(Path.Combine(Dir, "labels", name + ".txt"), text + "\n");
        return "OK";
    }
}
